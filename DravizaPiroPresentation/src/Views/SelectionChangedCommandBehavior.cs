using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.Presentation.Views
{
    /// <summary>
    /// Attached to a list (a pane's grid): a change of its selection that the rows' view models do not
    /// show yet (the user's) marks them selected or not and then runs Command with CommandParameter
    /// (the pane's SelectionChangedCommand with the pane or list whose rows these are). The rows show
    /// their view models' state one way: rows made again for the same state, and changes made while
    /// the command runs (the pane refilling its rows), run nothing.
    /// </summary>
    public static class SelectionChangedCommandBehavior
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(SelectionChangedCommandBehavior), new PropertyMetadata(OnCommandChanged));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached(
            "CommandParameter", typeof(object), typeof(SelectionChangedCommandBehavior));

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        private static void OnCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var selector = target as Selector;
            if (selector != null)
            {
                selector.SelectionChanged -= SelectorSelectionChanged;
                selector.SelectionChanged += SelectorSelectionChanged;
            }
        }

        private static bool _isRunning;

        private static void SelectorSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A combo box in a cell raises its own SelectionChanged, which bubbles up to the grid.
            if (_isRunning || e.OriginalSource != sender)
            {
                return;
            }
            var selector = (Selector)sender;
            List<ViewModelBase> changed = e.AddedItems.OfType<ViewModelBase>().Where(item => !item.IsSelected)
                .Concat(e.RemovedItems.OfType<ViewModelBase>().Where(item => item.IsSelected && selector.Items.Contains(item))).ToList();
            if (changed.Count == 0)
            {
                return;
            }
            foreach (ViewModelBase item in changed)
            {
                item.IsSelected = !item.IsSelected;
            }
            ICommand command = GetCommand(selector);
            object parameter = GetCommandParameter(selector);
            if (command != null && command.CanExecute(parameter))
            {
                _isRunning = true;
                try
                {
                    command.Execute(parameter);
                }
                finally
                {
                    _isRunning = false;
                }
            }
        }
    }
}
