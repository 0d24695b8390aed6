using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.Presentation.Views
{
    /// <summary>
    /// Attached to a list (a pane's grid): a change of its selection marks the rows' view models
    /// selected or not and then runs Command with CommandParameter (the pane's SelectionChangedCommand
    /// with the pane or list whose rows these are).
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

        private static void SelectorSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A combo box in a cell raises its own SelectionChanged, which bubbles up to the grid.
            if (e.OriginalSource != sender)
            {
                return;
            }
            foreach (ViewModelBase item in e.RemovedItems.OfType<ViewModelBase>())
            {
                item.IsSelected = false;
            }
            foreach (ViewModelBase item in e.AddedItems.OfType<ViewModelBase>())
            {
                item.IsSelected = true;
            }
            var selector = (Selector)sender;
            ICommand command = GetCommand(selector);
            object parameter = GetCommandParameter(selector);
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
