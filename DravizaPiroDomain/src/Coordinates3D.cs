/*
 * Mutable integer point in three dimensions, built from components, from another point, or from a
 * 2D point plus a height. to2D drops Z, and IsZero is true only at the origin.
 */
namespace Draviza.Piro.Domain
{
	using System;

	[Serializable]
	public class Coordinates3D
	{
		private Int32 _x;
		private Int32 _y;
		private Int32 _z;

		public Coordinates3D(Int32 x, Int32 y, Int32 z)
		{
			_x = x;
			_y = y;
			_z = z;
		}

		public Coordinates3D()
		{
		}

		/// <summary>
		/// Copies the values, so the new point can change independently of the source.
		/// </summary>
		public Coordinates3D(Coordinates3D coordinates)
		{
			_x = coordinates.X;
			_y = coordinates.Y;
			_z = coordinates.Z;
		}
		
		public Coordinates3D(Coordinates coords, Int32 z)
		{
			_x = coords.X;
			_y = coords.Y;
			_z = z;
		}

		public Coordinates to2D()
		{
			return new Coordinates(_x, _y);
		}

		public Int32 Z
		{
			get { return _z; }
			set { _z = value; }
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

		public Boolean IsZero
		{
			get { return _x == 0 && _y == 0 && _z == 0; }
		}

		public override string ToString()
		{
			return "X: " + X + ", Y: " + Y + ", Z: " + Z;
		}
	}
}
