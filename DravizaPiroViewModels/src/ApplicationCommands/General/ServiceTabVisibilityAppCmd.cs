using System.Windows;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands.General
{
    /// <summary>
    /// ApplicationCommand which changes the status of the service tab.
    /// </summary>
    public class ServiceTabVisibilityAppCmd : ApplicationCommandBase
    {
        private MainWindowViewModel _viewModel;

        /// <summary>
        /// Creates a new instance of ServiceTabVisibilityAppCmd.
        /// </summary>
        /// <param name="appCtrl">Associated ApplicationController.</param>
        /// <param name="viewModel">Associated MainWindowViewModel.</param>
        public ServiceTabVisibilityAppCmd(IApplicationController appCtrl, MainWindowViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Creates a new instance of ServiceTabVisibilityAppCmd.
        /// </summary>
        /// <param name="viewModel">Associated MainWindowViewModel.</param>
        public ServiceTabVisibilityAppCmd(MainWindowViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Executes the ApplicationCommand.
        /// </summary>
        /// <param name="parameter">This parameter is not used!</param>
        public override void Execute(object parameter)
        {
            // Toggles: any state other than Visible, including Hidden, becomes Visible.
            if (_viewModel.ServiceTabVisibility == Visibility.Visible)
            {
                _viewModel.ServiceTabVisibility = Visibility.Collapsed;
            }
            else
            {
                _viewModel.ServiceTabVisibility = Visibility.Visible;
            }
        }
    }
}
