/*
 * Opens the dialog for adding a special transport, pre-filled from the selected transport list
 * items. The parameter must be a non-empty sequence of DetailTransportsListItemViewModel, and the
 * item with the lowest Index becomes the preset. The shared add view model from the composition
 * container is switched to Add mode and shown over the main window. CanExecute checks the robot
 * state gates and the same parameter shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.AppController;
using Draviza.Piro.ViewModels.ViewModels.ManualTransports;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Transports
{
  public class TransportsOpenAddCommandViewAppCmd : ApplicationCommandBase
  {
    public TransportsOpenAddCommandViewAppCmd(IApplicationController appCtrl) : base(appCtrl) { }

    public TransportsOpenAddCommandViewAppCmd() { }

    public override void Execute(Object parameter)
    {
      try
      {
        var args = parameter as IEnumerable<Object>;
        if (args == null || args.Count() == 0)
        {
          throw new ArgumentException("Invalid parameter handed over. Must be of type IEnumerabl<DetailTransportsListItemViewModel>.");
        }
        
        // Selecting oure sample by sorting index.
        var preset = args.Cast<DetailTransportsListItemViewModel>().OrderBy(vm => vm.Index).FirstOrDefault();

        ApplicationContext applicationContext = ApplicationContext.Context();
        var mainWindowViewModel = applicationContext.CompositionContainer.GetExportedValue<MainWindowViewModel>();
        var transportCommandAddVM = applicationContext.CompositionContainer.GetExportedValue<SpecialTransportCommandAddViewModel>();

        transportCommandAddVM.OperationType = OperationType.Add;
        transportCommandAddVM.ShowDialog(mainWindowViewModel.View, preset);
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
    }

    public override bool CanExecute(Object parameter)
    {
      try
      {
        if (!_applicationController.IsEnabledForCurrentRobotState) return false;

        if (!ViewModels.RobotStateToUIBehavior.Instance.IsEnabled) return false;

        var args = parameter as IEnumerable<Object>;
        if (args == null || args.Count() == 0)
        {
          return false;
        }

        // Requires every element to be a list item view model, so a mixed selection disables the
        // command.
        return args.All(vm => vm is DetailTransportsListItemViewModel);
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e); 
      }

      return false;
    }
  }
}
