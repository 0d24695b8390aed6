namespace Draviza.Piro.Domain
{
	using System;

	/// <summary>
	/// A fixing point on a base plate or a plate. Plates are put on the reference points of the
	/// base plate.
	/// </summary>
	[Serializable]
	public class Arrestor : ModelBase
	{
		private readonly ModelBase _owner;
		private readonly Coordinates _coordinates;
		private readonly ArrestorType _arrestorType;
		private Int32 _diameter;
		private String _displayCoordinate;

		internal Arrestor(ModelBase owner, Int32 x, Int32 y, ArrestorType arrestorType)
		{
			_owner = owner;
			_coordinates = new Coordinates(x, y);
			_arrestorType = arrestorType;
			ObjectId = Guid.NewGuid();
		}

		/// <summary>
		/// The base plate or plate the arrestor belongs to.
		/// </summary>
		public ModelBase Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// Coordinates relative to the owner.
		/// </summary>
		public Coordinates Coordinates
		{
			get { return _coordinates; }
		}

		public ArrestorType ArrestorType
		{
			get { return _arrestorType; }
		}

		public Int32 Diameter
		{
			get { return _diameter; }
			set { _diameter = value; }
		}

		public String DisplayCoordinate
		{
			get { return _displayCoordinate; }
			set { _displayCoordinate = value; }
		}

		/// <summary>
		/// The copy keeps the owner and gets its own coordinates object.
		/// </summary>
		public override object Clone()
		{
			var arrestor = new Arrestor(_owner, _coordinates.X, _coordinates.Y, _arrestorType);
			arrestor.IsClone = true;
			arrestor.DisplayName = DisplayName;
			arrestor._diameter = _diameter;
			arrestor._displayCoordinate = _displayCoordinate;
			return arrestor;
		}
	}
}
