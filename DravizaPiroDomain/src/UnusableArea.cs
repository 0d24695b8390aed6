namespace Draviza.Piro.Domain
{
	using System;

	/// <summary>
	/// A rectangle on the base plate that the robot cannot reach, given by two corners as they
	/// were handed over (Coordinates1 is taken as the lower corner).
	/// </summary>
	[Serializable]
	public class UnusableArea
	{
		private readonly Coordinates _coordinates1;
		private readonly Coordinates _coordinates2;

		internal UnusableArea(Int32 x1, Int32 y1, Int32 x2, Int32 y2)
		{
			_coordinates1 = new Coordinates(x1, y1);
			_coordinates2 = new Coordinates(x2, y2);
		}

		public Coordinates Coordinates1
		{
			get { return _coordinates1; }
		}

		public Coordinates Coordinates2
		{
			get { return _coordinates2; }
		}
	}
}
