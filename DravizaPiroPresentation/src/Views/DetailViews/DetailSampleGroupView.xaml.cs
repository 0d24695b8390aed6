/*
 * Code-behind for the sample-group detail view, exported through MEF under its view interface.
 * Pressing Enter in the group-name box pushes the text to the view model's Name at once. A left
 * click on a cell that is not being edited focuses the cell and selects its row. Both handlers
 * pass any exception to the application controller's error dialog through ShowError.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// The selected sample group (the code-behind of DetailSampleGroupView.xaml).
    /// </summary>
    [Export(typeof(IDetailSampleGroupView))]
    public partial class DetailSampleGroupView : UserControl, IDetailSampleGroupView
    {
        public DetailSampleGroupView()
        {
            InitializeComponent();
        }

        private void GroupNameTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                DetailSampleGroupViewModel viewModel = this.DataContext as DetailSampleGroupViewModel;
                // Only Return commits the name; other keys are not marked handled and reach the
                // text box as usual, while Handled keeps Return from being processed further.
                if (e.Key == Key.Return)
                {
                    viewModel.Name = textBox.Text;
                    textBox.SelectionStart = textBox.Text.Length;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Runs in the tunnelling preview phase, before the cell's own handling of the click, so
        /// one click both focuses the cell and selects its row; a cell that is already editing is
        /// left alone, so clicks inside its editor are not disturbed.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGridCell cell = sender as DataGridCell;
                if (!cell.IsEditing)
                {
                    if (!cell.IsFocused)
                    {
                        cell.Focus();
                    }
                    DataGridRow row = FindVisualParent<DataGridRow>(cell);
                    if (row != null)
                    {
                        if (!row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Walks up the visual tree starting at element itself, so element is returned if it
        /// already is a T; returns null once it passes the root or meets a parent that is not a
        /// UIElement.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        /// <summary>
        /// The application controller is looked up in the composition container on each call
        /// instead of being held in a field.
        /// </summary>
        private static void ShowError(Exception ex)
        {
            var container = Domain.ApplicationContext.Context().CompositionContainer;
            AppController.Interfaces.IApplicationController controller = container.GetExportedValue<AppController.Interfaces.IApplicationController>();
            controller.ShowErrorMessageDialog(ex.Message, ex);
        }
    }
}
