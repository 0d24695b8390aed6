/*
 * Code-behind of the navigation tree. Preview mouse handlers find the clicked TreeViewItem by
 * walking up the visual tree from the event's original source. A right click then selects that
 * item, and a left click also expands it or collapses it. Each handler, and the bring-into-view
 * handler, catches any exception and passes it to ShowError. ShowError gets the application
 * controller from the composition container and opens an error dialog. The ViewModel property only
 * stores and returns the view model.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.ShellWindow
{
    /// <summary>
    /// The navigation tree (the code-behind of NavigationView.xaml).
    /// </summary>
    [Export(typeof(INavigationView))]
    public partial class NavigationView : UserControl, INavigationView
    {
        private NavigationViewModel _viewModel;

        public NavigationView()
        {
            InitializeComponent();
        }

        private void NavigationView_NotifyDataChangedEvent(object sender, AppController.DataChangedEventArgs e)
        {
        }

        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A click on an inner element, such as the header text, still resolves to the
                // enclosing item; if the click is outside every item, nothing is done and the
                // event passes on.
                TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;

                if (item != null)
                {
                    // Only a click on an item that is both selected and expanded collapses it. Any
                    // other click expands it, so the first click on a closed, unselected node
                    // selects it and opens it at once.
                    if (item.IsExpanded && item.IsSelected)
                    {
                        item.IsExpanded = false;
                    }
                    else
                    {
                        item.IsExpanded = true;
                    }

                    // The tree takes focus before the item is selected. Marking the event handled
                    // keeps the TreeViewItem's own mouse-down handling from acting on the same
                    // click.
                    tvNavigation.Focus();
                    item.IsSelected = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;

                if (item != null)
                {
                    // A right click selects the item under the pointer without touching its
                    // expansion state.
                    item.IsSelected = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Compares exact runtime types, so a subclass of T is not matched. Returns null once
            // the walk passes the root without a match. The return type is DependencyObject, so
            // callers cast with as.
            while (source != null && source.GetType() != typeof(T))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source;
        }

        /// <summary>
        /// Zeile in welcher sich der Benutzer letztendlich selektiert hat in TreeView in den sichtbaren Bereich holen
        /// </summary>
        public void TreeViewRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                TreeViewItem item = VisualUpwardSearch<TreeViewItem>(args.OriginalSource as DependencyObject) as TreeViewItem;

                item.BringIntoView();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// NavigationView-ViewModel
        /// </summary>
        public NavigationViewModel ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; }
        }

        /// <summary>
        /// The controller is resolved from the application's composition container anew on every
        /// call.
        /// </summary>
        private static void ShowError(Exception ex)
        {
            var container = Domain.ApplicationContext.Context().CompositionContainer;
            AppController.Interfaces.IApplicationController controller = container.GetExportedValue<AppController.Interfaces.IApplicationController>();
            controller.ShowErrorMessageDialog(ex.Message, ex);
        }
    }
}
