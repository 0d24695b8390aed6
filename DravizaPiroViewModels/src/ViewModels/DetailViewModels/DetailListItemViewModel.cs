using System;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.General;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A row of a detail list: the item's name and, for a content, the properties of its well (the
    /// volume in it and whether its level is measured), which are changed through
    /// WellUpdatePropertiesUCmd. A reserved well's name is changed through
    /// UpdateReservedPropertiesCommand.
    /// </summary>
    public class DetailListItemViewModel : ViewModelBase
    {
        protected readonly IApplicationController _applicationController;

        public DetailListItemViewModel(ModelBase model, IApplicationController applicationController)
        {
            _wrappedObject = model;
            _applicationController = applicationController;
        }

        public string Name
        {
            get { return _wrappedObject.DisplayName; }
            set
            {
                var reserved = _wrappedObject as Reserved;
                if (reserved == null)
                {
                    throw new InvalidOperationException("Only the name of a reserved well is changed in its list.");
                }
                CUndoManager.GetInstance().Execute(new UpdateReservedPropertiesCommand(
                    DetailPaneViewModel.Edit(reserved, r => r.DisplayName = value), reserved, _applicationController));
            }
        }

        public Well Well
        {
            get
            {
                var content = _wrappedObject as Content;
                return content == null ? null : content.Well;
            }
        }

        /// <summary>
        /// The volume in the well; refused when it is not between 0 and the well's capacity.
        /// </summary>
        public int Volume
        {
            get { return Well.RemainingVolume; }
            set
            {
                if (!ObjectValidatorBase.ValidateIntegerField(value, 0, Well.TotalCapacity))
                {
                    DetailPaneViewModel.Refuse(_applicationController, Notification.MaxInputVolumeExceeded);
                    RaisePropertyChanged("Volume");
                    return;
                }
                UpdateWell(well => well.RemainingVolume = value);
            }
        }

        public bool ShouldDoLevelsensing
        {
            get { return Well.ShouldDoLevelsensing; }
            set { UpdateWell(well => well.ShouldDoLevelsensing = value); }
        }

        private void UpdateWell(Action<Well> change)
        {
            Well well = Well;
            CUndoManager.GetInstance().Execute(new WellUpdatePropertiesUCmd(well, DetailPaneViewModel.Edit(well, change), _applicationController));
        }
    }
}
