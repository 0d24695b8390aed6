namespace Draviza.Piro.Domain
{
	using System;

	/// <summary>
	/// A pipetting tip in a tip rack. Volumes are in 1/1000 μl, heights in robot units.
	/// </summary>
	[Serializable]
	public class Tip : Allocation
	{
		private Int32 _volume;
		private Int32 _humanReadableVolume;
		private Byte _manufacturerId;
		private Byte _id;
		private Int32 _headDepth;
		private Int32 _additionalHeadDepthForFetchingTip;
		private Int32 _minimumPumpVolume;
		private Int32 _additionalVolumeReserve;
		private Int32 _additionalVolumeInstantDispension;
		private TipState _tipState = TipState.Available;
		private Boolean _isUsed;

		internal Tip()
		{
			ObjectId = Guid.NewGuid();
		}

		internal Tip(Int32 volume, Int32 humanReadableVolume, Byte manufacturerId, Byte id)
			: this()
		{
			_volume = volume;
			_humanReadableVolume = humanReadableVolume;
			_manufacturerId = manufacturerId;
			_id = id;
		}

		/// <summary>
		/// Volume the tip takes up.
		/// </summary>
		public Int32 Volume
		{
			get { return _volume; }
			set { _volume = value; }
		}

		/// <summary>
		/// Volume shown to the user, e.g. 200000 for a 200 μl tip.
		/// </summary>
		public Int32 HumanReadableVolume
		{
			get { return _humanReadableVolume; }
			set { _humanReadableVolume = value; }
		}

		public Byte ManufacturerId
		{
			get { return _manufacturerId; }
			set { _manufacturerId = value; }
		}

		/// <summary>
		/// Identifies the tip type together with <see cref="ManufacturerId"/>.
		/// </summary>
		public Byte Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// How deep the pump head goes into the tip.
		/// </summary>
		public Int32 HeadDepth
		{
			get { return _headDepth; }
			set { _headDepth = value; }
		}

		public Int32 AdditionalHeadDepthForFetchingTip
		{
			get { return _additionalHeadDepthForFetchingTip; }
			set { _additionalHeadDepthForFetchingTip = value; }
		}

		public Int32 MinimumPumpVolume
		{
			get { return _minimumPumpVolume; }
			set { _minimumPumpVolume = value; }
		}

		/// <summary>
		/// Volume kept in reserve in the tip; it cannot be used for aspiration.
		/// </summary>
		public Int32 AdditionalVolumeReserve
		{
			get { return _additionalVolumeReserve; }
			set { _additionalVolumeReserve = value; }
		}

		/// <summary>
		/// Extra volume aspirated for an instant dispension; it cannot be used for aspiration.
		/// </summary>
		public Int32 AdditionalVolumeInstantDispension
		{
			get { return _additionalVolumeInstantDispension; }
			set { _additionalVolumeInstantDispension = value; }
		}

		public TipState TipState
		{
			get { return _tipState; }
			set { _tipState = value; }
		}

		/// <summary>
		/// Set while the tip is in use on the pump head.
		/// </summary>
		public Boolean IsUsed
		{
			get { return _isUsed; }
			set { _isUsed = value; }
		}

		/// <summary>
		/// The Z delta found when the tip rack holding this tip was adjusted; 0 for a tip that is
		/// not on a tip rack.
		/// </summary>
		public Int32 AdjustmentOffsetDeltaZ
		{
			get
			{
				if (Position == null)
					return 0;

				var tipPlate = Position.Plate as TipPlate;
				if (tipPlate == null)
					return 0;

				return tipPlate.TipAdjustmentDeltaZ;
			}
		}

		/// <summary>
		/// Pump head height for a given height of the tip end.
		/// </summary>
		public Int32 GetRobotPumpHeightForTipEndHeight(Int32 tipEndHeight)
		{
			return Length - HeadDepth + tipEndHeight - AdjustmentOffsetDeltaZ;
		}

		/// <summary>
		/// Height of the tip end for a given pump head height; the inverse of
		/// <see cref="GetRobotPumpHeightForTipEndHeight"/>.
		/// </summary>
		public Int32 GetRobotTipEndHeightForPumpHeight(Int32 pumpHeight)
		{
			return pumpHeight - Length + HeadDepth + AdjustmentOffsetDeltaZ;
		}

		public override void CopyTo(Allocation allocation)
		{
			base.CopyTo(allocation);

			Tip tip = allocation as Tip;

			tip.Volume = Volume;
			tip.HumanReadableVolume = HumanReadableVolume;
			tip.ManufacturerId = ManufacturerId;
			tip.Id = Id;
			tip.HeadDepth = HeadDepth;
			tip.AdditionalHeadDepthForFetchingTip = AdditionalHeadDepthForFetchingTip;
			tip.MinimumPumpVolume = MinimumPumpVolume;
			tip.AdditionalVolumeReserve = AdditionalVolumeReserve;
			tip.AdditionalVolumeInstantDispension = AdditionalVolumeInstantDispension;
			tip.TipState = TipState;
			tip.IsUsed = IsUsed;
		}

		public override object Clone()
		{
			Tip tip = new Tip();
			tip.IsClone = true;
			CopyTo(tip);

			return tip;
		}
	}
}
