namespace Draviza.Piro.Domain
{
	using System;
	using System.Windows;

	/// <summary>
	/// The allocation of a waste plate's position: a box that used tips are dropped into,
	/// optionally only within a drop tip area (relative to the box, in μm).
	/// </summary>
	[Serializable]
	public class WasteBox : Allocation
	{
		private static readonly Random Random = new Random();
		private Rect _dropTipArea = Rect.Empty;

		public WasteBox(Int32 diameter)
		{
			Diameter = diameter;
		}

		public Rect DropTipArea
		{
			get { return _dropTipArea; }
		}

		public Boolean HasDropTipArea
		{
			get { return !_dropTipArea.IsEmpty; }
		}

		/// <summary>
		/// A random point of the drop tip area in robot coordinates, or the box's own coordinates
		/// when it has no such area.
		/// </summary>
		public Coordinates GetRobotRandomDropTipCoordinate()
		{
			Coordinates center = Position.RobotCoordinates;
			if (!HasDropTipArea)
				return center;
			return new Coordinates(center.X + (Int32)(_dropTipArea.X + Random.NextDouble() * _dropTipArea.Width),
				center.Y + (Int32)(_dropTipArea.Y + Random.NextDouble() * _dropTipArea.Height));
		}

		public void CreateWasteBoxDropTipRect(Int32 x, Int32 y, Int32 width, Int32 height)
		{
			_dropTipArea = new Rect(x, y, width, height);
		}
	}
}
