using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// How the label of a single position is drawn: offset from the position, size, visibility and
    /// an optional text replacing the display coordinate.
    /// </summary>
    [Serializable]
    public class PositionLabelingInfo
    {
        private Coordinates _offset;
        private bool _showLabel;
        private double _labelSize;
        private string _overwriteDisplayCoordinate;

        public PositionLabelingInfo(Coordinates offset, bool showLabel)
        {
            _offset = offset;
            _showLabel = showLabel;
        }

        /// <summary>
        /// Gets or sets the label's offset from the position.
        /// </summary>
        public Coordinates Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// Gets or sets whether the label is drawn.
        /// </summary>
        public bool ShowLabel
        {
            get { return _showLabel; }
            set { _showLabel = value; }
        }

        /// <summary>
        /// Gets or sets the label's text size.
        /// </summary>
        public double LabelSize
        {
            get { return _labelSize; }
            set { _labelSize = value; }
        }

        /// <summary>
        /// Gets or sets a text drawn instead of the display coordinate; null draws the display
        /// coordinate.
        /// </summary>
        public string OverwriteDisplayCoordinate
        {
            get { return _overwriteDisplayCoordinate; }
            set { _overwriteDisplayCoordinate = value; }
        }
    }
}
