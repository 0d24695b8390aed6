/*
 * Keeps a DataGrid's rows in step with view-model selection bound through two dependency
 * properties that bind two-way by default. Setting SelectedItem scrolls the matching row into
 * view. Setting SelectedRows clears every item's selection, then selects and scrolls to each
 * listed Model in a Background dispatcher operation. Rows that virtualization has not generated
 * yet are forced into existence through reflection on non-public WPF members: the items host
 * panel, its generator, and bringing an index into view. Both handlers skip the row work while the
 * mouse is over the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Waf.Foundation;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.ViewModels.ViewModels;
using System.Windows.Interactivity;
using System.Windows.Threading;
using Draviza.Common.Utils;

namespace Draviza.Piro.Presentation.Views
{
    public class DataGridSelectionBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// Only a non-null Model triggers scrolling; setting it to null leaves the grid alone.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(Model), typeof(DataGridSelectionBehavior), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));
        /// <summary>
        /// Registered under the name SelectedRows, matching the CLR property rather than the field
        /// name. Any IList may be bound; entries that are not a Model are ignored when the
        /// selection is applied.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedRows", typeof(IList), typeof(DataGridSelectionBehavior), new FrameworkPropertyMetadata(new List<Model>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemsChanged));

        /// <summary>
        /// Reflection handles to non-public members, resolved once when the type is initialized.
        /// They let the behavior reach the panel hosting the rows and drive it by index.
        /// </summary>
        private static readonly PropertyInfo ItemsHostPropertyInfo = typeof(ItemsControl).GetProperty("ItemsHost", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly MethodInfo EnsureGeneratorMethodInfo = typeof(Panel).GetMethod("EnsureGenerator", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly MethodInfo BringIndexIntoViewMethodInfo = typeof(VirtualizingPanel).GetMethod("BringIndexIntoView", BindingFlags.NonPublic | BindingFlags.Instance);

        public Model SelectedItem
        {
            get { return (Model)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Selected rows of the Grid
        /// </summary>
        public IList SelectedRows
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vm = e.NewValue as Model;
            if (vm == null)
            {
                return;
            }
            var behavior = (DataGridSelectionBehavior)d;
            var dataGrid = behavior.AssociatedObject;
            var items = dataGrid;

            //if mouse is over, this means, that this code block was called via property changed... don't care of this!
            if (dataGrid.IsMouseOver)
            {
                return;
            }

            //get the corresponding row...
            var dataGridRow  = items.ItemContainerGenerator.ContainerFromItem(vm) as DataGridRow;
            //if the row was not generated, we must create them by ourselves...
            if (dataGridRow == null)
            {
                //ApplyTemplate fixes a problem with the first call...
                var itemsPresenter = (ItemsPresenter)items.Template.FindName("ItemsHost", items);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    items.UpdateLayout();
                }

                // The host is cast to VirtualizingPanel, and the reflected EnsureGenerator and
                // BringIndexIntoView calls are made on it before ContainerFromIndex is asked
                // again.
                var virtualizingPanel = GetItemsHost(items) as VirtualizingPanel;
                CallEnsureGenerator(virtualizingPanel);
                var index = dataGrid.Items.IndexOf(vm);
                if (index < 0)
                {
                    // Here an item that is not in the grid's Items is an error, unlike the
                    // SelectedRows path, which skips such items.
                    throw new InvalidOperationException("Index '" + index + "' cannot be fount in container");
                }

                CallBringIndexIntoView(virtualizingPanel, index);

                dataGridRow = items.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            }

            if (dataGridRow == null)
            {
                // Reached when the reflected scroll call failed, since its exceptions are
                // swallowed, and the row is still not realized.
                throw new InvalidOperationException("Tree view item cannot be found or created for NavigationItemBaseViewModel '" + vm + "'");
            }

            //fixing errors in scrolling...
            dataGridRow.BringIntoView();
            // This handler scrolls and re-lays out only; it leaves the grid's selection as it is.
            items.UpdateLayout();
        }

        /// <summary>
        /// Index-based form of the same row lookup. It returns the realized row at index, realizing
        /// it through the reflection steps when needed. A negative index throws only after the
        /// direct lookup has failed, and the result may still be null.
        /// </summary>
        private static DataGridRow GetDataGridRow(int index, ItemsControl dataGridControl)
        {
            //get the corresponding row...
            var dataGridRow = dataGridControl.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            //if the row was not generated, we must create them by ourselves...
            if (dataGridRow == null)
            {
                //ApplyTemplate fixes a problem with the first call...
                var itemsPresenter = (ItemsPresenter)dataGridControl.Template.FindName("ItemsHost", dataGridControl);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    dataGridControl.UpdateLayout();
                }

                var virtualizingPanel = GetItemsHost(dataGridControl) as VirtualizingPanel;
                CallEnsureGenerator(virtualizingPanel);
                if (index < 0)
                {
                    throw new InvalidOperationException("Index '" + index + "' cannot be fount in container");
                }

                CallBringIndexIntoView(virtualizingPanel, index);

                dataGridRow = dataGridControl.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            }
            return dataGridRow;
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // this disables trying to select items in design mode which leads to a crash
            if (!WPFUtils.IsInDesignModeStatic)
            {
                // CurrentDispatcher belongs to the thread raising the change. Background priority
                // runs the update after higher-priority work such as layout and rendering. The
                // callback's return value is not used.
                var dsp = Dispatcher.CurrentDispatcher;

                dsp.BeginInvoke(
                    new DispatcherOperationCallback(
                        param =>
                        {
                            OnSelectedItemsChangedBackend(d, e);
                            return true;
                        }),
                    DispatcherPriority.Background,
                    new Object[] {null});
            }
        }

        private static void OnSelectedItemsChangedBackend(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null list leaves the current selection untouched, while an empty list clears it
            // below before returning.
            if (e.NewValue == null )
            {
                return;
            }
            var list = new List<Model>();
            foreach (var item in (e.NewValue as IList))
            {
                if (item is Model)
                {
                    list.Add(item as Model);
                }
            }

            var behavior = (DataGridSelectionBehavior)d;
            var dataGrid = behavior.AssociatedObject;
            var items = dataGrid;

            //if mouse is over, this means, that this code block was called via property changed... don't care of this!
            var mouseOver = dataGrid.IsMouseOver;

            // Every item is deselected first, in the grid and through DoSelect(false) on its view
            // model, so the result is exactly the listed items. Each grid item must be a
            // ViewModelBase, or the cast in the loop throws.
            if(dataGrid != null)
            {
                dataGrid.UnselectAll();
                foreach (ViewModelBase vm in dataGrid.Items)
                {
                    vm.DoSelect(false);
                }
            }

            if (list.Count == 0)
            {
                return;
            }

            foreach (Model modelItem in list)
            {
                ((modelItem as ViewModelBase)).IsSelected = true;
                // The view-model flag is set for every listed item even while the mouse is over
                // the grid. Only row realization and scrolling are skipped then.
                if (!mouseOver)
                {
                    //get the corresponding row...
                    var dataGridRow = items.ItemContainerGenerator.ContainerFromItem(modelItem) as DataGridRow;

                    //if the row was not generated, we must create them by ourselves...
                    if (dataGridRow == null)
                    {
                        //ApplyTemplate fixes a problem with the first call...
                        var itemsPresenter = (ItemsPresenter)items.Template.FindName("ItemsHost", items);
                        if (itemsPresenter != null)
                        {
                            itemsPresenter.ApplyTemplate();
                        }
                        else
                        {
                            items.UpdateLayout();
                        }

                        var virtualizingPanel = GetItemsHost(items) as VirtualizingPanel;
                        CallEnsureGenerator(virtualizingPanel);
                        var index = dataGrid.Items.IndexOf(modelItem);
                        // Items missing from the grid are skipped here instead of throwing.
                        if (index >= 0)
                        {
                            CallBringIndexIntoView(virtualizingPanel, index);
                            dataGridRow = items.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
                        }
                    }

                    if (dataGridRow != null)
                    {
                        // The grid row is marked selected as well, and each row is brought into
                        // view in list order.
                        dataGridRow.IsSelected = true;

                        //fixing errors in scrolling...
                        dataGridRow.BringIntoView();
                    }
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        /// <summary>
        /// Maps a grid selection change to SelectedItem. It takes the last added item, for example
        /// b when a and b are added together. It sets null when the change only removed rows or the
        /// added item is not a Model.
        /// </summary>
        private void AssociatedObjectOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            if (selectionChangedEventArgs.AddedItems.Count > 0)
            {
                SelectedItem = (selectionChangedEventArgs.AddedItems[selectionChangedEventArgs.AddedItems.Count - 1]) as Model;
            }
            else
            {
                SelectedItem = null;
            }
        }

        private static Panel GetItemsHost(ItemsControl itemsControl)
        {
            // Returns null when the host is not a Panel.
            return ItemsHostPropertyInfo.GetValue(itemsControl, null) as Panel;
        }

        private static void CallEnsureGenerator(Panel panel)
        {
            // Unlike the scroll call below, exceptions from this call are not caught.
            EnsureGeneratorMethodInfo.Invoke(panel, null);
        }

        private static void CallBringIndexIntoView(VirtualizingPanel virtualizingPanel, int index)
        {
            try
            {
                // Any exception is discarded, including one caused by a null panel. Callers then
                // check ContainerFromIndex themselves.
                BringIndexIntoViewMethodInfo.Invoke(virtualizingPanel, new object[] { index });
            }
            catch (Exception)
            {
            }
        }
    }
}
