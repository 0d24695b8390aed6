using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// One transport of the project's command list, at its place (Index, counted from 1); special
    /// transports (wait, reset reaction content) included.
    /// </summary>
    public class DetailTransportsListItemViewModel : ViewModelBase
    {
        private int _index;

        public DetailTransportsListItemViewModel(FluidTransport transport, int index)
        {
            _wrappedObject = transport;
            _index = index;
        }

        public int Index
        {
            get { return _index; }
        }

        public FluidTransport Transport
        {
            get { return _wrappedObject as FluidTransport; }
        }

        public bool IsSpecialFluidTransportCommand
        {
            get { return Transport is FluidTransportCommandBase; }
        }

        /// <summary>
        /// Puts the new items in the list's place; a transport selected before stays selected.
        /// </summary>
        internal static void Refill(ObservableCollection<DetailTransportsListItemViewModel> items, IEnumerable<DetailTransportsListItemViewModel> newItems)
        {
            var selected = new HashSet<FluidTransport>(items.Where(item => item.IsSelected).Select(item => item.Transport));
            items.Clear();
            foreach (DetailTransportsListItemViewModel item in newItems)
            {
                item.IsSelected = selected.Contains(item.Transport);
                items.Add(item);
            }
        }
    }
}
