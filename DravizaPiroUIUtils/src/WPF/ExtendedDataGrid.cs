using System.Windows.Controls;

namespace Draviza.Piro.UIUtils.WPF
{
    /// <summary>
    /// The data grid of the detail views. The views set it up with the members of DataGrid only.
    /// </summary>
    public class ExtendedDataGrid : DataGrid
    {
    }
}
