namespace Draviza.Piro.Domain
{
	using System;

	/// <summary>
	/// What a position holds: a well, a tip or a waste box. Sizes are in robot units (μm).
	/// </summary>
	[Serializable]
	public abstract class Allocation : ModelBase
	{
		private Int32 _diameter;
		private Int32 _length;
		private Int32 _heightTopEdge;
		private Position _position;

		/// <summary>
		/// Diameter of the allocation.
		/// </summary>
		public Int32 Diameter
		{
			get { return _diameter; }
			set { _diameter = value; }
		}

		/// <summary>
		/// Length from the top edge down to the bottom.
		/// </summary>
		public Int32 Length
		{
			get { return _length; }
			set { _length = value; }
		}

		/// <summary>
		/// Height of the top edge above the base plate.
		/// </summary>
		public Int32 HeightTopEdge
		{
			get { return _heightTopEdge; }
			set { _heightTopEdge = value; }
		}

		/// <summary>
		/// The position holding this allocation; set when the allocation is assigned to a position.
		/// </summary>
		public Position Position
		{
			get { return _position; }
			internal set { _position = value; }
		}

		/// <summary>
		/// Robot coordinates of the lower edge: X and Y of the position, Z the bottom above the base
		/// plate (tip end height) raised by offset.
		/// </summary>
		public Coordinates3D GetRobotLowerEdgeCoordinates(Int32 offset = 0)
		{
			return new Coordinates3D(Position.RobotCoordinates, HeightTopEdge - Length + Position.Plate.PositionOffset.Z + offset);
		}

		/// <summary>
		/// As <see cref="GetRobotLowerEdgeCoordinates"/>, with Z the pump height at which the tip end
		/// is there.
		/// </summary>
		public Coordinates3D GetRobotLowerEdgeCoordinatesForTip(Tip tip, Int32 offset = 0)
		{
			Coordinates3D coordinates = GetRobotLowerEdgeCoordinates(offset);
			coordinates.Z = tip.GetRobotPumpHeightForTipEndHeight(coordinates.Z);
			return coordinates;
		}

		/// <summary>
		/// Robot coordinates of the top edge, Z raised by the given height (a tip's length when the
		/// tip is not known).
		/// </summary>
		public Coordinates3D GetRobotUpperEdgeCoordinates(Int32 height)
		{
			return new Coordinates3D(Position.RobotCoordinates, HeightTopEdge + Position.Plate.PositionOffset.Z + height);
		}

		/// <summary>
		/// Robot coordinates of the top edge, Z the pump height at which the tip end is there.
		/// </summary>
		public Coordinates3D GetRobotUpperEdgeCoordinatesForTip(Tip tip)
		{
			return new Coordinates3D(Position.RobotCoordinates, tip.GetRobotPumpHeightForTipEndHeight(HeightTopEdge + Position.Plate.PositionOffset.Z));
		}

		/// <summary>
		/// Copies the sizes and the name; the position link is not copied.
		/// </summary>
		public virtual void CopyTo(Allocation allocation)
		{
			if (allocation == null)
				throw new ArgumentNullException("allocation");

			allocation.Diameter = Diameter;
			allocation.Length = Length;
			allocation.HeightTopEdge = HeightTopEdge;
			allocation.DisplayName = DisplayName;
		}
	}
}
