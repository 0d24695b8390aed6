// Stands in for the Fluent ribbon's gallery (not served): InRibbonGallery is a combo box whose items drop down as GalleryItems; its filters are kept as given.
// A choice raises SelectionChanged twice, as the main window's handler expects of Fluent's gallery, and is then cleared; unselecting a GalleryItem only takes its highlight.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    public class InRibbonGallery : System.Windows.Controls.ComboBox
    {
        private readonly ObservableCollection<GalleryGroupFilter> _filters = new ObservableCollection<GalleryGroupFilter>();

        public ObservableCollection<GalleryGroupFilter> Filters
        {
            get { return _filters; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GalleryItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GalleryItem;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null)
            {
                RaiseEvent(new SelectionChangedEventArgs(e.RoutedEvent, e.RemovedItems, e.AddedItems));
                SelectedItem = null;
            }
        }
    }

    public class GalleryItem : ComboBoxItem
    {
        protected override void OnUnselected(RoutedEventArgs e)
        {
        }
    }

    public class GalleryGroupFilter : DependencyObject
    {
    }
}
