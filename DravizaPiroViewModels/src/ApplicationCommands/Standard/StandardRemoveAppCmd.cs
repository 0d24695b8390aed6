using System.Collections.Generic;
using Draviza.Piro.AppController.DeleteItemCommands;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard
{
    /// <summary>
    /// Deletes the standard given as parameter (the tree's remove entry), with its standard groups,
    /// while its delete rules allow it: standards that reactions use stay.
    /// </summary>
    public class StandardRemoveAppCmd : DeleteButtonAppCmd
    {
        public StandardRemoveAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override bool CanExecute(object parameter)
        {
            StandardDefinition standard = parameter as StandardDefinition;
            return standard != null && !(standard is StandardGroup) && base.CanExecute(parameter)
                && DeleteItemFactory.GetDeleteCommandForItem(standard, new List<ModelBase> { standard }).CanDelete();
        }
    }
}
