using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Waf.Applications;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A pane that shows one item of type T: the selected one. While no such item is selected
    /// (the pane is not shown) its values are not read again.
    /// </summary>
    public abstract class DetailItemViewModel<T> : DetailPaneViewModel where T : ModelBase
    {
        protected DetailItemViewModel(IView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
            Refresh();
        }

        protected virtual T Item
        {
            get { return Selected<T>(); }
        }

        protected override void Refresh()
        {
            if (Item != null)
            {
                base.Refresh();
            }
        }

        /// <summary>
        /// Puts the new rows in the list's place; a row whose item was selected before stays
        /// selected.
        /// </summary>
        protected static void Refill<TRow>(ObservableCollection<TRow> rows, IEnumerable<TRow> newRows) where TRow : ViewModelBase
        {
            var selected = new HashSet<ModelBase>(rows.Where(row => row.IsSelected).Select(row => row.WrappedObject));
            rows.Clear();
            foreach (TRow row in newRows)
            {
                row.IsSelected = selected.Contains(row.WrappedObject);
                rows.Add(row);
            }
        }
    }
}
