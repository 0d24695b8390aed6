/*
 * Makes the cells of a combo box column take their DataContext from whatever binding is set on the
 * column itself. Both the display and the editing element get the copied binding when they are
 * generated.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Draviza.Piro.Presentation.Views
{
    public class DataGridTextColumnWithBindigHack : DataGridComboBoxColumn
    {
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // The editing element also gets the copy, so it sees the same DataContext source as
            // the display element while the cell is being edited.
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);
            CopyItemsSource(element);

            return element;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            CopyItemsSource(element);

            return element;
        }

        private void CopyItemsSource(FrameworkElement element)
        {
            // Despite the method's name, this copies the column's DataContext binding rather than
            // ItemsSource. Relative bindings inside the generated element then resolve against
            // that source instead of the row item.
            BindingOperations.SetBinding(element, FrameworkElement.DataContextProperty, BindingOperations.GetBinding(this, FrameworkElement.DataContextProperty));

        }
    }
}
