/*
 * The view for the special transport command that resets reaction content; it adds nothing to
 * IView.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views.SpecialTransportCommands
{
	public interface ISpecialTransportCommandResetReactionContentView : IView
	{
	}
}
