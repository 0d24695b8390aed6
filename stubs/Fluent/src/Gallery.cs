// Stands in for the Fluent ribbon's gallery (not served): InRibbonGallery is a combo box whose items drop down as GalleryItems; its filters are kept as given.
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
    }

    public class GalleryItem : ComboBoxItem
    {
    }

    public class GalleryGroupFilter : DependencyObject
    {
    }
}
