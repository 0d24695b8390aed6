/*
 * Dialog view for CSV export settings, shown with an owner window and closable.
 */
using System.Waf.Applications;
namespace Draviza.Piro.StandardExportFilters.TextExportFilter.View.Interface
{
	public interface ICSVExportView : IView
	{
        bool? ShowDialog(object owner);
        void Close();
	}
}
