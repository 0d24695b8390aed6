// Stands in for the WpfPropertyGrid library's PropertyGrid (not served): a read-only grid of the selected object's properties, one row each with its name (Key) and value (Value).
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace System.Windows.Controls.WpfPropertyGrid
{
    public class PropertyGrid : DataGrid
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid), new PropertyMetadata(OnSelectedObjectChanged));

        public PropertyGrid()
        {
            IsReadOnly = true;
        }

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyGrid)d).ItemsSource = e.NewValue == null ? null : TypeDescriptor.GetProperties(e.NewValue).Cast<PropertyDescriptor>()
                .Select(property => new KeyValuePair<string, object>(property.DisplayName, property.GetValue(e.NewValue))).ToList();
        }
    }
}
