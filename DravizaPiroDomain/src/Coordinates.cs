namespace Draviza.Piro.Domain
{
	using System;

	/// <summary>
	/// Mutable 2D point in robot units. X and Y can be changed after construction, so an instance
	/// shared between owners changes for all of them.
	/// </summary>
	[Serializable]
	public class Coordinates
	{
		private Int32 _x;
		private Int32 _y;

		public Coordinates(Int32 x, Int32 y)
		{
			_x = x;
			_y = y;
		}

		/// <summary>
		/// Rounds both values to the nearest whole unit.
		/// </summary>
		public Coordinates(Double x, Double y)
		{
			_x = (Int32)Math.Round(x);
			_y = (Int32)Math.Round(y);
		}

		public Int32 X
		{
			get { return _x; }
			set { _x = value; }
		}

		public Int32 Y
		{
			get { return _y; }
			set { _y = value; }
		}

		public override string ToString()
		{
			return "X: " + X + ", Y: " + Y;
		}
	}
}
