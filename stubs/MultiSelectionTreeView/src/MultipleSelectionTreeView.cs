// Stands in for the MultiSelectionTreeView library's MultipleSelectionTreeView (not served): a tree view in which a click selects one item and a click with Ctrl held adds an item to the selection or takes it out; SelectedItems holds the selected items.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultiSelectionTreeView
{
    public class MultipleSelectionTreeView : TreeView
    {
        private readonly List<TreeViewItem> _selectedContainers = new List<TreeViewItem>();
        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();

        public MultipleSelectionTreeView()
        {
            AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(ItemSelected));
        }

        public IList SelectedItems
        {
            get { return _selectedItems; }
        }

        public void UnselectAll()
        {
            foreach (TreeViewItem container in _selectedContainers)
            {
                container.IsSelected = false;
            }
            ClearMarks();
        }

        private void ClearMarks()
        {
            foreach (TreeViewItem container in _selectedContainers)
            {
                container.ClearValue(BackgroundProperty);
            }
            _selectedContainers.Clear();
            _selectedItems.Clear();
        }

        /// <summary>
        /// The tree's own selection has moved to the item; without Ctrl it is then the only one.
        /// </summary>
        private void ItemSelected(object sender, RoutedEventArgs e)
        {
            var container = (TreeViewItem)e.OriginalSource;
            object item = ItemsControlFromItemContainer(container).ItemContainerGenerator.ItemFromContainer(container);
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                ClearMarks();
            }
            else if (_selectedContainers.Remove(container))
            {
                container.ClearValue(BackgroundProperty);
                container.IsSelected = false;
                _selectedItems.Remove(item);
                return;
            }
            _selectedContainers.Add(container);
            _selectedItems.Add(item);
            // Keeps the item marked once the tree's own selection moves on.
            container.Background = SystemColors.HighlightBrush;
        }
    }
}
