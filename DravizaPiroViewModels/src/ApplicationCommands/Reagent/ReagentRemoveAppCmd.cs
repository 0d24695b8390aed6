using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Reagent
{
    /// <summary>
    /// Removes the reagent given as parameter, unless mixes still take from it.
    /// </summary>
    public class ReagentRemoveAppCmd : ContentRemoveAppCmd<Domain.Reagent>
    {
        public ReagentRemoveAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }
    }
}
