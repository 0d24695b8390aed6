/*
 * Holds the rows of the manually sorted transport list, numbered by their place in the order given
 * to Refresh, and reports which rows are selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Foundation;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The transports of the project's manually sorted list, in the user's order, with the special
    /// transports the user inserted; the transports list (DetailTransportsListViewModel) fills it.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailTransportsManualSortedListViewModel : Model, ISelectable
    {
        private readonly ObservableCollection<DetailTransportsListItemViewModel> _items = new ObservableCollection<DetailTransportsListItemViewModel>();

        public ObservableCollection<DetailTransportsListItemViewModel> Items
        {
            get { return _items; }
        }

        public void Refresh(IEnumerable<FluidTransport> transports)
        {
            // Rows are numbered from 1 in the order given, so transports A, B and C become 1, 2
            // and 3; Refill keeps previously selected transports selected.
            DetailTransportsListItemViewModel.Refill(_items, transports.Select((transport, i) => new DetailTransportsListItemViewModel(transport, i + 1)));
        }

        public void RemoveItem(DetailTransportsListItemViewModel item)
        {
            // Only the row is removed and the project's transports are not touched, so the next
            // Refresh brings the row back if the transport is still listed.
            _items.Remove(item);
        }

        public IEnumerable<Object> SelectedItems()
        {
            return _items.Where(item => item.IsSelected).ToList();
        }

        public IEnumerable<Object> DeSelectedItems()
        {
            return _items.Where(item => !item.IsSelected).ToList();
        }
    }
}
