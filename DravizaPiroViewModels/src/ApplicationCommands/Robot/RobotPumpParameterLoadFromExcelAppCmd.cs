/*
 * Offers an .xlsx file in the open dialog, starting from the value stored under the registry key
 * built from the branding root and the name given at construction, or from My Documents when that
 * key is absent. After a valid choice it writes the chosen path back under that key. It then
 * passes the path to the view model's OpenExcelFileAndWritePumpParametersToE2Prom.
 */
using System;
using System.Waf.Applications.Services;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.Robot;
using Microsoft.Win32;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
  /// <summary>
  /// Reads the pump parameters from an Excel file chosen by the user and writes them to the pump;
  /// the file's path is remembered in the current user's registry, as the save command does.
  /// </summary>
  public class RobotPumpParameterLoadFromExcelAppCmd : RobotPumpParameterSaveToExcelAppCmd
  {
    /// <summary>
    /// These are kept here as well as passed to the base constructor, because Execute reads them
    /// directly.
    /// </summary>
    readonly RobotPumpParameterServiceViewModel _viewModel;
    readonly string _registryKeyName;

    public RobotPumpParameterLoadFromExcelAppCmd(IApplicationController appCtrl,
      RobotPumpParameterServiceViewModel viewModel, String registryKeyName) : base(appCtrl, viewModel, registryKeyName)
    {
      _viewModel = viewModel;
      _registryKeyName = registryKeyName;
    }

    public override void Execute(object parameter)
    {
      try
      {
        var fileService = ApplicationContext.Context().CompositionContainer.GetExportedValue<Draviza.Piro.AppController.Services.IFileDialogService>();
        // OpenSubKey returns null when the key does not exist yet, for example on first use, which
        // selects My Documents below.
        RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + _registryKeyName);
        String initialDir = registryKey != null ? registryKey.GetValue("LastUsedDirectory").ToString() : BrandingService.Branding.MyDocumentsDir;
        FileDialogResult result = fileService.ShowOpenFileDialog(new FileType("Excel File", ".xlsx"), initialDir);

        if (result.IsValid && !String.IsNullOrEmpty(result.FileName))
        {
          // The stored value is the full file name. CreateSubKey opens or creates the key, and the
          // path is saved before the pump is written, so it is kept even if that step fails.
          Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + _registryKeyName)
            .SetValue("LastUsedDirectory", result.FileName, RegistryValueKind.String);
          _viewModel.OpenExcelFileAndWritePumpParametersToE2Prom(result.FileName);
        }
      }
      catch (Exception e)
      {
        // Dialog, registry and pump errors all end here and show the exception's own message.
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
    }
  }
}
