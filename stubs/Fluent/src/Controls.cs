// Stands in for the Fluent ribbon's window and plain controls (not served): RibbonWindow, Button, ToggleButton, CheckBox, ComboBox, TextBox and MenuItem are the WPF controls of the same names; a MenuItem with items runs its command too when clicked, as the ribbon's menu does.
using System.Windows.Input;

namespace Fluent
{
    public class RibbonWindow : System.Windows.Window
    {
    }

    public class Button : System.Windows.Controls.Button
    {
    }

    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
    }

    public class CheckBox : System.Windows.Controls.CheckBox
    {
    }

    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }

    public class TextBox : System.Windows.Controls.TextBox
    {
    }

    public class MenuItem : System.Windows.Controls.MenuItem
    {
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (HasItems && Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
