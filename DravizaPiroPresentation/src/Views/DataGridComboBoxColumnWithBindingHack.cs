/*
 * Combo box column that copies a binding set on the column for ItemsControl.ItemsSourceProperty
 * onto each element it generates, both the display element and the editing element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Draviza.Piro.Presentation.Views
{
    public class DataGridComboBoxColumnWithBindingHack : DataGridComboBoxColumn
    {
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var element = base.GenerateEditingElement(cell, dataItem);

            CopyItemsSource(element);

            return element;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var element = base.GenerateElement(cell, dataItem);

            CopyItemsSource(element);

            return element;
        }

        private void CopyItemsSource(FrameworkElement element)
        {
            // The binding is re-applied on the generated element. A binding without its own source
            // then resolves against that element's DataContext, which in a cell is the row item.
            // The column itself is not in the visual tree.
            BindingOperations.SetBinding(element, ItemsControl.ItemsSourceProperty, BindingOperations.GetBinding(this, ItemsControl.ItemsSourceProperty));
        }
    }
}
