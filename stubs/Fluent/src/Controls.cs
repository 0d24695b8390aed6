// Stands in for the Fluent ribbon's window and plain controls (not served): RibbonWindow, Button, ToggleButton, CheckBox, ComboBox, TextBox and MenuItem are the WPF controls of the same names.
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
    }
}
