/*
 * Runs the dialog for adding a special transport. The user picks a kind, which selects one of two
 * inner view models, and the dialog shows that model's view. The add command is handed the
 * selected inner view model. ShowDialog must come first, so that the command and every inner view
 * model know which transport the new one goes before. Choosing a kind afterwards swaps the inner
 * view model, and Add or Cancel end the dialog.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands.Transports;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels;
using Draviza.Piro.ViewModels.Views.SpecialTransportCommands;

namespace Draviza.Piro.ViewModels.ViewModels.ManualTransports
{
    /// <summary>
    /// The dialog that adds a special transport before the chosen transport: the user picks the kind,
    /// whose inner view takes its values.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class SpecialTransportCommandAddViewModel : ViewModel<ISpecialTransportCommandAddView>, IPopUp
    {
        /// <summary>
        /// Maps each offered kind to its inner view model. Its keys are the only kinds the user can
        /// pick.
        /// </summary>
        private readonly Dictionary<SpecialTransportType, ViewModel> _innerViewModels;
        private readonly TransportsAddCommandAppCmd _addCommand;
        private SpecialTransportType _selectedSpecialTransportType;

        [ImportingConstructor]
        public SpecialTransportCommandAddViewModel(ISpecialTransportCommandAddView view, IApplicationController appCtrl,
                                                   SpecialTransportWaitCommandViewModel waitViewModel,
                                                   SpecialTransportCommandResetReactionContentViewModel resetReactionContentViewModel)
            : base(view)
        {
            _innerViewModels = new Dictionary<SpecialTransportType, ViewModel>
            {
                { SpecialTransportType.Wait, waitViewModel },
                { SpecialTransportType.ResetReactionContent, resetReactionContentViewModel }
            };
            // The add command, not this class, holds the current inner view model, and
            // InnerViewModel reads it back from there.
            _addCommand = new TransportsAddCommandAppCmd(appCtrl, this, waitViewModel);
            CancelCommand = new DelegateCommand(Close);
        }

        public OperationType OperationType { get; set; }

        public ICommand AddCommand
        {
            get { return _addCommand; }
        }

        public ICommand CancelCommand { get; private set; }

        public IEnumerable<SpecialTransportType> SpecialTransportTypes
        {
            get { return _innerViewModels.Keys; }
        }

        public SpecialTransportType SelectedSpecialTransportType
        {
            get { return _selectedSpecialTransportType; }
            set
            {
                _selectedSpecialTransportType = value;
                // The dictionary indexer throws for a kind that is not in it. Both notifications
                // follow, so the view swaps to the new inner view.
                _addCommand.InnerViewModel = _innerViewModels[value];
                RaisePropertyChanged("SelectedSpecialTransportType");
                RaisePropertyChanged("InnerViewModel");
            }
        }

        /// <summary>
        /// The inner view model of the chosen kind; its View is shown in the dialog.
        /// </summary>
        public ViewModel InnerViewModel
        {
            get { return _addCommand.InnerViewModel; }
        }

        /// <summary>
        /// Shows the dialog; the special transport goes before the preset transport.
        /// </summary>
        public void ShowDialog(object owner, DetailTransportsListItemViewModel preset)
        {
            _addCommand.SelectedTransportViewModel = preset;
            // Every inner view model gets the preset, not only the selected one, so switching kind
            // afterwards keeps the same target. The cast holds because both kinds derive from the
            // add base class, which implements the interface.
            foreach (ISpecialTransportAddAction innerViewModel in _innerViewModels.Values)
            {
                innerViewModel.SelectedFluidTransportViewModel = preset;
            }
            ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            ViewCore.Close();
        }
    }
}
