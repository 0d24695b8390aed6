/*
 * Holds the values of a wait transport and builds the transport from them. Adding is allowed only
 * when the wait has something to wait for.
 */
using System;
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views.SpecialTransportCommands;

namespace Draviza.Piro.ViewModels.ViewModels.ManualTransports
{
    /// <summary>
    /// A wait of the robot: for a number of seconds, or until the user confirms.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class SpecialTransportWaitCommandViewModel : SpecialTransportAddViewModelBase<ISpecialTransportWaitCommandView>
    {
        [ImportingConstructor]
        public SpecialTransportWaitCommandViewModel(ISpecialTransportWaitCommandView view, IApplicationController appCtrl)
            : base(view, appCtrl)
        {
        }

        /// <summary>
        /// Seconds to wait.
        /// </summary>
        public int WaitDuration { get; set; }

        public bool ShouldWaitForUserConfirmation { get; set; }

        public override Boolean CanAdd
        {
            // For example, 0 seconds without confirmation cannot be added, while 30 seconds, or 0
            // with confirmation, can. A negative duration counts like 0.
            get { return ShouldWaitForUserConfirmation || WaitDuration > 0; }
        }

        protected override FluidTransportCommandBase CreateTransport()
        {
            // Both values are copied into the new transport as they stand.
            return new SpecialFluidTransportWaitCommand { WaitDuration = WaitDuration, ShouldWaitOnUserConfirmation = ShouldWaitForUserConfirmation };
        }
    }
}
