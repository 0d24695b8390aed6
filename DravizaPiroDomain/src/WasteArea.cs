using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the positions of the waste plates, into which used tips are
    /// dropped.
    /// </summary>
    [Serializable]
    public class WasteArea : FunctionalArea
    {
        public WasteArea()
        {
            this.ObjectId = Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            WasteArea wasteArea = new WasteArea();
            wasteArea.IsClone = true;
            CopyTo(wasteArea);
            return wasteArea;
        }
        #endregion
    }
}
