using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Takes the function (and so the content) off the model object given as parameter, or off the
    /// selected items without one.
    /// </summary>
    public class FunctionalAreaRemoveAppCmd : UndoableAppCmdBase
    {
        public FunctionalAreaRemoveAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        protected override CUndoableCommand CreateCommand(object parameter)
        {
            List<ModelBase> items = parameter is ModelBase ? new List<ModelBase> { (ModelBase)parameter } : _applicationController.SelectedItems.ToList();
            return new FunctionalAreaRemoveFromItems(_applicationController, items);
        }
    }
}
