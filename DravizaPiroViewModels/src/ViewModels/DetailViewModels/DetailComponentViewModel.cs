using System;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A row of the components of a mix or a reaction: where the fluid comes from, how much, and
    /// how often it is mixed. A change goes through the component's update command; a value the
    /// component's validator rejects is refused.
    /// </summary>
    public abstract class DetailComponentViewModel<T> : ViewModelBase where T : FluidTransport
    {
        protected readonly IApplicationController _applicationController;

        protected DetailComponentViewModel(T component, IApplicationController applicationController)
        {
            _wrappedObject = component;
            _applicationController = applicationController;
        }

        protected T Component
        {
            get { return (T)_wrappedObject; }
        }

        public ITransportSource Source
        {
            get { return Component.Source; }
            set { Update(null, value, component => component.Source = value); }
        }

        public int Volume
        {
            get { return Component.Volume; }
            set { Update("volume", value, component => component.Volume = value); }
        }

        public int CountMixingAtAspiration
        {
            get { return Component.CountMixingAtAspiration; }
            set { Update("countmixataspiration", value, component => component.CountMixingAtAspiration = value); }
        }

        public int CountMixingAtDispension
        {
            get { return Component.CountMixingAtDispension; }
            set { Update("countmixatdispension", value, component => component.CountMixingAtDispension = value); }
        }

        /// <summary>
        /// The validator's message for the value of the property; null when it is right.
        /// </summary>
        protected abstract ValidationMessage Validate(string property, object value);

        /// <summary>
        /// The command that records the change; before is the component as it was.
        /// </summary>
        protected abstract CUndoableCommand CreateUpdateCommand(T before);

        private void Update(string property, object value, Action<T> change)
        {
            if (property != null && DetailPaneViewModel.IsRefused(_applicationController, Validate(property, value)))
            {
                RaisePropertyChanged(string.Empty);
                return;
            }
            CUndoManager.GetInstance().Execute(CreateUpdateCommand(DetailPaneViewModel.Edit(Component, change)));
        }

        protected IValidator GetValidator<TModel>()
        {
            return _applicationController.GetCurrentProject().GetValidationEngine().GetValidator<TModel>();
        }
    }
}
