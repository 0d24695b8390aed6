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

		public void CreateWasteBoxDropTipRect(Int32 x, Int32 y, Int32 width, Int32 height)
		{
			_dropTipArea = new Rect(x, y, width, height);
		}
	}
}
