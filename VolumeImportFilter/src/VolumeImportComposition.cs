using System.Collections.Generic;

using Draviza.Piro.Domain;

namespace VolumeImportFilter
{
    /// <summary>
    /// groups available information about volumecompositions relative to a specific Position/well 
    /// </summary>
    public class VolumeImportComposition
    {
        // the targetposition
        Position _targetPosition;
        // list of the contentvolume pairs to be added to the targetposition
        List<ContentVolumePair> _sourceContents = new List<ContentVolumePair>();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="targetPosition">the targetposition</param>
        public VolumeImportComposition(Position targetPosition)
        {
            // The target position is fixed for the life of the composition; a null position is not
            // checked.
            this._targetPosition = targetPosition;
        }

        /// <summary>
        /// add Source Content to the list.
        /// </summary>
        /// <param name="content">the content</param>
        /// <param name="volumeNanoLiter">volume in nLiter</param>
        public void AddSourceContent(Content content, int volumeNanoLiter)
        {
            // Duplicates are kept: adding the same content twice gives two pairs, and volumes are
            // not summed.
            this._sourceContents.Add(new ContentVolumePair(content, volumeNanoLiter));
        }

        /// <summary>
        /// the targetregion specified within the composition relative to the holder
        /// </summary>
        public Position TargetPosition
        {
            get { return this._targetPosition; }
        }

        /// <summary>
        /// the list of contentvolumepairs
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<ContentVolumePair> Composition
        {
            get
            {
                // Returns a read-only wrapper over the live list, so later AddSourceContent calls
                // show up in a collection already handed out.
                return this._sourceContents.AsReadOnly();
            }
        }
    }
}
