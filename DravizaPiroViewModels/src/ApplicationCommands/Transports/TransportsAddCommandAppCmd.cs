/*
 * Adds the selected transport list item to a manual transport list held by the inner view model,
 * then closes the outer view model if it is a pop-up. Execute and CanExecute both require the
 * inner view model to implement ISpecialTransportAddAction. Otherwise each throws internally, the
 * exception is caught and shown as an error dialog, and CanExecute then returns false.
 * SelectedTransportViewModel must be set before Execute, since that item is what gets handed over.
 */
using System;
using System.Waf.Applications;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels;
using Draviza.Piro.ViewModels.ViewModels.ManualTransports;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Transports
{
    /// <summary>
    /// ApplicationCommand which adds a transport to a list of fluids.
    /// </summary>
    public class TransportsAddCommandAppCmd : ApplicationCommandBase
    {
        /// <summary>
        /// Set by callers through SelectedTransportViewModel; Execute passes it on as is, even when
        /// null.
        /// </summary>
        private DetailTransportsListItemViewModel _selectedFluidTransportViewModel;
        
        private ViewModel _outerViewModel;
        private ViewModel _innerViewModel;

        public TransportsAddCommandAppCmd(IApplicationController appCtrl, ViewModel outerViewModel,
                                          ViewModel innerViewModel)
            : base(appCtrl)
        {
            _outerViewModel = outerViewModel;
            _innerViewModel = innerViewModel;
        }

        public DetailTransportsListItemViewModel SelectedTransportViewModel
        {
            get { return _selectedFluidTransportViewModel; }
            set { _selectedFluidTransportViewModel = value; }
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Execute does not call CanExecute, so the type check is repeated here.
                if (!(_innerViewModel is ISpecialTransportAddAction))
                {
                    throw new ArgumentException("Invalid inner view model handed over.");
                }
                (_innerViewModel as ISpecialTransportAddAction).AddToManualTransportList(_selectedFluidTransportViewModel);

                // Closing happens only after a successful add; if the add throws, the pop-up stays
                // open and the error is shown.
                if (_outerViewModel is IPopUp)
                {
                    (_outerViewModel as IPopUp).Close();
                }
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                // Robot-state gating comes first, so in a disallowed state no type check runs and
                // no error dialog appears.
                if (!_applicationController.IsEnabledForCurrentRobotState)
                {
                    return false;
                }

                if (!(_innerViewModel is ISpecialTransportAddAction))
                {
                    throw new ArgumentException("Invalid inner view model handed over.");
                }
                // Otherwise the inner view model alone decides whether adding is possible.
                return (_innerViewModel as ISpecialTransportAddAction).CanAdd;
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            // Reached only after a caught exception.
            return false;
        }

        public ViewModel InnerViewModel
        {
            get { return _innerViewModel; }
            set { _innerViewModel = value; }
        }
    }
}
