using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.General;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A pane of a content that may take its fluid from alternative wells (reagent, diluent,
    /// mix): the wells assigned, the empty wells of its plate that may be assigned, and the command
    /// that assigns the wells given as its parameter.
    /// </summary>
    public abstract class DetailContentViewModel<T> : DetailItemViewModel<T> where T : Content
    {
        protected DetailContentViewModel(IView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
            AssignAlternativeWellsCommand = new DelegateCommand(
                wells => Execute(new ContentAssignAlternativeWellsUCmd(((IEnumerable)wells).Cast<Well>(), Item, _applicationController)),
                wells => Item != null && wells is IEnumerable);
        }

        public ICommand AssignAlternativeWellsCommand { get; private set; }

        public IEnumerable<Well> AlternativeWells
        {
            get { return Item.AlternativeWells; }
        }

        public IEnumerable<Well> UnassignedWells
        {
            get
            {
                return Item.Well.Position.Plate.Positions.Select(position => position.Allocation as Well)
                           .Where(well => well != null && well.Content == null && !well.IsAlternativeWell).ToList();
            }
        }
    }
}
