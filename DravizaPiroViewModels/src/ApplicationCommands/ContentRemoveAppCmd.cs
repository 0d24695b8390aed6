using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Removes the content of type T given as parameter (a reagent or diluent of the tree) by taking
    /// its position out of the functional area. A content that fluid transports still take from
    /// must stay.
    /// </summary>
    public class ContentRemoveAppCmd<T> : UndoableAppCmdBase where T : Content
    {
        public ContentRemoveAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is T && base.CanExecute(parameter)
                && _applicationController.GetCurrentProject().FindFluidTransportsForContent((T)parameter, FluidTransportDirection.Outgoing).Count < 1;
        }

        protected override CUndoableCommand CreateCommand(object parameter)
        {
            var positions = new List<Position> { ((T)parameter).Well.Position };
            return new FunctionalAreaRemovePositionsCommand(positions.AsReadOnly(), _applicationController);
        }
    }
}
