/*
 * WAF view contract for the simple error dialog with a move-home checkbox, shown over an owner and
 * closable.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
	public interface ISimpleErrorMessageDialogWithMoveHomeCheckboxView : IView
	{
		void ShowDialog(object owner);
		void Close();
	}
}
