using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Row and column labels of a regular plate and where they are drawn; used with
    /// <see cref="PlateLabelingStrategy.PlateLabeling"/>.
    /// </summary>
    [Serializable]
    public class PlateLabelingInfo
    {
        private readonly string[] _rowLabels;
        private readonly string[] _columnLabels;
        private int _labelPositionOffsetX;
        private int _labelPositionOffsetY;
        private PlateLabelingPosition _plateLabelingPosition;
        private double _labelSize;

        /// <summary>
        /// Creates labeling info for the given number of rows and columns; all labels start
        /// unset (null).
        /// </summary>
        public PlateLabelingInfo(int rows, int columns, int labelPositionOffsetX, int labelPositionOffsetY)
        {
            _rowLabels = new string[rows];
            _columnLabels = new string[columns];
            _labelPositionOffsetX = labelPositionOffsetX;
            _labelPositionOffsetY = labelPositionOffsetY;
        }

        public string GetLabelForRow(int row)
        {
            return _rowLabels[row];
        }

        public void SetLabelForRow(int row, string label)
        {
            _rowLabels[row] = label;
        }

        public string GetLabelForColumn(int column)
        {
            return _columnLabels[column];
        }

        public void SetLabelForColumn(int column, string label)
        {
            _columnLabels[column] = label;
        }

        /// <summary>
        /// Offset of the row labels from the first position, used with
        /// <see cref="Domain.PlateLabelingPosition.Absolute"/>.
        /// </summary>
        public int LabelPositionOffsetX
        {
            get { return _labelPositionOffsetX; }
            set { _labelPositionOffsetX = value; }
        }

        /// <summary>
        /// Offset of the column labels from the first position, used with
        /// <see cref="Domain.PlateLabelingPosition.Absolute"/>.
        /// </summary>
        public int LabelPositionOffsetY
        {
            get { return _labelPositionOffsetY; }
            set { _labelPositionOffsetY = value; }
        }

        public PlateLabelingPosition PlateLabelingPosition
        {
            get { return _plateLabelingPosition; }
            set { _plateLabelingPosition = value; }
        }

        public double LabelSize
        {
            get { return _labelSize; }
            set { _labelSize = value; }
        }
    }
}
