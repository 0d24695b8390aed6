/*
 * Lets XAML attach an ICommand to a DataGridRow for the preview left-button down or up event, and
 * runs that command with the row's DataContext as its parameter when the row is pressed or
 * released. Setting either attached property fires a change callback that hooks or unhooks one
 * shared static handler on the row. That handler reads the command back from the same property
 * when the event fires, so replacing one non-null command with another needs no rehooking.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Draviza.Piro.Presentation.Views
{
    public class DataGridRowMouseClickBehavior
    {
        public static readonly DependencyProperty PreviewMouseLeftButtonDownClickProperty =
            DependencyProperty.RegisterAttached(
            "PreviewMouseLeftButtonDownClick",
            typeof(ICommand),
            typeof(DataGridRowMouseClickBehavior),
            new PropertyMetadata(OnPreviewMouseLeftButtonDownClickChanged));

        public static readonly DependencyProperty PreviewMouseLeftButtonUpClickProperty =
            DependencyProperty.RegisterAttached(
            "PreviewMouseLeftButtonUpClick",
            typeof(ICommand),
            typeof(DataGridRowMouseClickBehavior),
            new PropertyMetadata(OnPreviewMouseLeftButtonUpClickChanged));

        public static ICommand GetPreviewMouseLeftButtonDownClick(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(PreviewMouseLeftButtonDownClickProperty);
        }

        public static void SetPreviewMouseLeftButtonDownClick(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewMouseLeftButtonDownClickProperty, value);
        }

        public static ICommand GetPreviewMouseLeftButtonUpClick(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(PreviewMouseLeftButtonUpClickProperty);
        }

        public static void SetPreviewMouseLeftButtonUpClick(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewMouseLeftButtonUpClickProperty, value);
        }

        /// <summary>
        /// Subscribes only when the value changes from null to a command and unsubscribes only when
        /// it changes from a command to null, so the handler is attached at most once per row.
        /// Targets that are not a DataGridRow are ignored.
        /// </summary>
        private static void OnPreviewMouseLeftButtonDownClickChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = target as DataGridRow;
            if (element != null)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    element.PreviewMouseLeftButtonDown += DataGridRow_PreviewMouseLeftButtonDown;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    element.PreviewMouseLeftButtonDown -= DataGridRow_PreviewMouseLeftButtonDown;
                }
            }
        }

        /// <summary>
        /// Uses the same hook and unhook rule as the down-button callback, applied to the
        /// PreviewMouseLeftButtonUp event.
        /// </summary>
        private static void OnPreviewMouseLeftButtonUpClickChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = target as DataGridRow;
            if (element != null)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    element.PreviewMouseLeftButtonUp += DataGridRow_PreviewMouseLeftButtonUp;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    element.PreviewMouseLeftButtonUp -= DataGridRow_PreviewMouseLeftButtonUp;
                }
            }
        }

        /// <summary>
        /// Runs in the tunneling preview phase, so the command executes before elements inside the
        /// row see the press. The event is not marked handled.
        /// </summary>
        private static void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = (UIElement)sender;
            var command = (ICommand)element.GetValue(PreviewMouseLeftButtonDownClickProperty);
            command.Execute((element as DataGridRow).DataContext);
        }

        /// <summary>
        /// Mirrors the down handler for the button release and passes the row's DataContext to the
        /// up command.
        /// </summary>
        private static void DataGridRow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIElement element = (UIElement)sender;
            var command = (ICommand)element.GetValue(PreviewMouseLeftButtonUpClickProperty);
            command.Execute((element as DataGridRow).DataContext);
        }
    }
}
