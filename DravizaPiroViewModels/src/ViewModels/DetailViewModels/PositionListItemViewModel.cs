using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Waf.Foundation;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StorageViewModels
{
    /// <summary>
    /// A row of a pane's positions: the position, the content in its well, and whether the row is
    /// highlighted.
    /// </summary>
    public class PositionListItemViewModel : Model
    {
        private bool _isHighlighted;

        public PositionListItemViewModel(Position position)
        {
            Position = position;
        }

        public Position Position { get; private set; }

        public Content Content
        {
            get
            {
                var well = Position.Allocation as Well;
                return well == null ? null : well.Content;
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                RaisePropertyChanged("IsHighlighted");
            }
        }

        /// <summary>
        /// Makes the rows stand for the positions given; rows kept when the positions are the same
        /// keep their highlighting.
        /// </summary>
        internal static void Refill<TRow>(ObservableCollection<TRow> rows, IEnumerable<Position> positions, Func<Position, TRow> createRow)
            where TRow : PositionListItemViewModel
        {
            if (rows.Select(row => row.Position).SequenceEqual(positions))
            {
                return;
            }
            rows.Clear();
            foreach (Position position in positions)
            {
                rows.Add(createRow(position));
            }
        }
    }
}
