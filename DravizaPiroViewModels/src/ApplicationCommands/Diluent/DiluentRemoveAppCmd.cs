using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Diluent
{
    /// <summary>
    /// Removes the diluent given as parameter, unless standards or dilutions still take from it.
    /// </summary>
    public class DiluentRemoveAppCmd : ContentRemoveAppCmd<Domain.Diluent>
    {
        public DiluentRemoveAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }
    }
}
