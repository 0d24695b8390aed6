// Stands in for the WPF Toolkit's DatePicker (not served): the date picker that WPF itself took over from it.
namespace Microsoft.Windows.Controls
{
    public class DatePicker : System.Windows.Controls.DatePicker
    {
    }
}
