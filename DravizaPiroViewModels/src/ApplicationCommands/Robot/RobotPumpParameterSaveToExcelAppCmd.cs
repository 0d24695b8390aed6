/*
 * Saves the pump parameters shown in the service view model to an Excel file chosen in a save
 * dialog. The dialog opens in the directory stored under the branding registry root plus the given
 * key name, falling back to the documents folder, and the chosen path is written back there. The
 * view model is closed once a path has been accepted. The command is enabled only while the robot
 * API reports a connection.
 */
using System;
using System.Waf.Applications.Services;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ViewModels.Robot;
using Microsoft.Win32;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
  public class RobotPumpParameterSaveToExcelAppCmd : ApplicationCommandBase
  {
    readonly RobotPumpParameterServiceViewModel _viewModel;
    readonly string _registryKeyName;
    /// <summary>
    /// Static, so the robot API instance is resolved once by the first constructor and shared by
    /// every instance of this command.
    /// </summary>
    static IRobotAPI _robotApi;

    public RobotPumpParameterSaveToExcelAppCmd(IApplicationController appCtrl,
      RobotPumpParameterServiceViewModel viewModel, String registryKeyName = @"\Settings\PumpParameterService") : base(appCtrl)
    {
      _viewModel = viewModel;
      _registryKeyName = registryKeyName;

      // load robot api
      if (_robotApi == null)
      {
        _robotApi = ApplicationContext.Context().GetInstance<IRobotAPI>();
      }
    }

    public override void Execute(object parameter)
    {
      bool success = false;
      try
      {
        ApplicationContext applicationContext = ApplicationContext.Context();
        var fileService = applicationContext.CompositionContainer.GetExportedValue<Draviza.Piro.AppController.Services.IFileDialogService>();
        var excelFileType = new FileType("Excel File", ".xlsx");
        RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + _registryKeyName);
        String initialDir = registryKey != null ? registryKey.GetValue("LastUsedDirectory").ToString() : BrandingService.Branding.MyDocumentsDir;
        FileDialogResult result = fileService.ShowSaveFileDialog(excelFileType, initialDir, true);

        // A cancelled dialog or an empty file name ends the command without saving or closing.
        if (result.IsValid && !String.IsNullOrEmpty(result.FileName))
        {
          registryKey = Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + _registryKeyName);
          if (registryKey != null)
          {
            registryKey.SetValue("LastUsedDirectory", result.FileName, RegistryValueKind.String);
          }

          success = true;
          _viewModel.SavePumpParamsToExcelFile(result.FileName);
        }
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
      finally
      {
        // Runs after the catch, so if saving throws, the error dialog appears first and the view
        // model is then still closed, because success was set before the save call.
        if (success)
        {
          _viewModel.Close();
        }
      }
    }
    public override bool CanExecute(object parameter)
    {
      if (_robotApi.IsConnected)
        return true;

      return false;
    }
  }
}
