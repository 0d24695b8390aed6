/*
 * Removes the selected special transports from the project after a Yes/No confirmation. Each
 * selected list item is taken out of the shared sorted list view model, and its transport out of
 * the project's manual fluid transport repository. A single data-changed notification is then
 * raised for the whole batch. CanExecute requires a non-empty selection, the robot state gates,
 * and that every selected item is a special fluid transport command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Transports
{
  public class TransportsRemoveSelectedSpecialTransportsAppCmd : ApplicationCommandBase
  {
    private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "TransportsRemoveSelectedSpecialTransportsAppCmd");

    public TransportsRemoveSelectedSpecialTransportsAppCmd(IApplicationController appCtrl) : base(appCtrl) { }

    public override void Execute(Object parameter)
    {
      try
      {
        var args = parameter as IEnumerable<Object>;
        if (args == null || args.Count() == 0)
        {
          throw new ArgumentException("Invalid parameter handed over. Must be of type IEnumerabl<DetailTransportsListItemViewModel>.");
        }

        // The default button is No, so pressing Enter removes nothing.
        var dr = MessageBox.Show(_moduleTexts.GetText("SpecialTransportsRemoveConfirmationMsg", "Do you really want to remove the selected special transports?"),
                          ApplicationInfo.ProductName,
                          MessageBoxButton.YesNo,
                          MessageBoxImage.Question,
                          MessageBoxResult.No);
        if (dr == MessageBoxResult.Yes)
        {
          var applicationContext = ApplicationContext.Context();
          var manualFluidTransportsVM = applicationContext.CompositionContainer.GetExportedValue<DetailTransportsManualSortedListViewModel>();
          var transportCommandRepository = _applicationController.GetCurrentProject().ManualFluidTransportRepository;

          // Copies the arguments first, so the removals below cannot disturb the enumeration if
          // the parameter is a live selection that shrinks as items leave the list.
          foreach (var item in args.ToList())
          {
            manualFluidTransportsVM.RemoveItem(item as DetailTransportsListItemViewModel);
            transportCommandRepository.Remove((item as DetailTransportsListItemViewModel).Transport);
          }

          // Raised once after the loop rather than per item, so listeners refresh a single time
          // however many transports were removed.
          _applicationController.NotifyDataChanged(DataChangedEvents.MultipleEventsOccurred,
            DataChangedHint.TransportSelected, null, null, this, false);
        }
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
    }

    public override Boolean CanExecute(Object parameter)
    {
      try
      {
        var args = parameter as IEnumerable<Object>;
        if (args == null || args.Count() == 0)
        {
          return false;
        }

        if (!_applicationController.IsEnabledForCurrentRobotState) return false;

        if (!ViewModels.RobotStateToUIBehavior.Instance.IsEnabled) return false;

        // The first item that is not a special transport disables the command. For example, a
        // selection of three special transports and one ordinary transport returns false.
        Boolean hasNotSpecialTransport = false;
        foreach(var o in args)
        {
          DetailTransportsListItemViewModel vm = o as DetailTransportsListItemViewModel;
          if (!vm.IsSpecialFluidTransportCommand)
          {
            hasNotSpecialTransport = true;
            break;
          }
        }

        if (hasNotSpecialTransport)
        {
          return false;          
        }

        return true;
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e); 
      }
      return false;
    }
  }
}
