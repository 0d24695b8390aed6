/*
 * Toggles the main window's development tab between shown and collapsed each time the command
 * executes.
 */
using System.Windows;
using Draviza.Piro.ViewModels.ViewModels;


namespace Draviza.Piro.ViewModels.ApplicationCommands.General
{
    public class DevelopmentTabVisibilityAppCmd : ApplicationCommandBase
    {
        #region fields

        MainWindowViewModel _viewModel;

        #endregion

        #region construction

        public DevelopmentTabVisibilityAppCmd(AppController.Interfaces.IApplicationController appCtrl, MainWindowViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        #endregion

        #region ApplicationCommand"

        public DevelopmentTabVisibilityAppCmd(MainWindowViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        #endregion

        public override void Execute(object parameter)
        {
            // Only Visible counts as shown. Collapsed and Hidden both switch to Visible, so a
            // Hidden tab becomes visible on the next toggle.
            if (_viewModel.DevelopmentTabVisibility == Visibility.Visible)
            {
                _viewModel.DevelopmentTabVisibility = Visibility.Collapsed;
            }
            else
            {
                _viewModel.DevelopmentTabVisibility = Visibility.Visible;
            }

        }
    }
}
