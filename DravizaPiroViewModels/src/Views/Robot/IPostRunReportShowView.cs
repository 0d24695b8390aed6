/*
 * WAF view contract for the post-run report dialog, with a settable zoom value.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views.Robot
{
	public interface IPostRunReportShowView : IView
	{
		bool? ShowDialog(object owner);
		void Close();
		void SetZoomValue(double zoomValue);
	}
}
