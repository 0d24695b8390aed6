using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A row of a mix's components (MixComponentUpdateCommand); whether the component is dispensed
    /// by multidispensing goes through MixComponentMultidispensingUpdateCmd.
    /// </summary>
    public class DetailMixComponentViewModel : DetailComponentViewModel<MixComponent>
    {
        public DetailMixComponentViewModel(MixComponent component, IApplicationController applicationController)
            : base(component, applicationController)
        {
        }

        public MixComponent MixComponent
        {
            get { return Component; }
        }

        /// <summary>
        /// The diluent fills the mix up: its volume follows from the others.
        /// </summary>
        public bool IsReadOnly
        {
            get { return Component.IsDiluent; }
        }

        public bool IsMultidispensingEnabled
        {
            get { return Component.IsMultidispensingEnabled; }
            set { CUndoManager.GetInstance().Execute(new MixComponentMultidispensingUpdateCmd(Component, value, _applicationController)); }
        }

        protected override ValidationMessage Validate(string property, object value)
        {
            // The mix component's validator checks the volume only.
            return property == "volume" ? GetValidator<MixComponent>().ValidateProperty(property, value, Component) : null;
        }

        protected override CUndoableCommand CreateUpdateCommand(MixComponent before)
        {
            return new MixComponentUpdateCommand(before, Component, _applicationController);
        }
    }
}
