/*
 * Builds the pre-run report as a PDF in a product-specific temporary folder and opens it with the
 * system's associated viewer. Execute first notifies a project settings change with the continuous
 * mode hint and shows a wait cursor while the report renders. In Itest mode the file is created
 * but not opened. Any failure is logged and reported to the user as a warning rather than an
 * error, and the cursor is restored in every case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.Reports.Interfaces;
using Draviza.Piro.ViewModels.ViewModels.Robot;
using C1.Win.C1Report;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
  public class PreRunReportShowAppCmd : ApplicationCommandBase
  {
    /// <summary>
    /// Optional wizard view model; when set, it is told to refresh IsCheckAllFocused after the
    /// report has been opened.
    /// </summary>
    RobotStartWizardViewModel _viewModel;

    public PreRunReportShowAppCmd(IApplicationController appCtrl) : base(appCtrl) {}
    public PreRunReportShowAppCmd(IApplicationController appCtrl, RobotStartWizardViewModel viewModel) : base(appCtrl)
    {
      _viewModel = viewModel;
    }

    public override void Execute(object parameter)
    {
      try
      {
        CheckCanExecute(parameter);
        _applicationController.NotifyDataChanged(DataChangedEvents.ProjectSettingsChanged,
                  DataChangedHint.ContinuousModeChange, null, null, this, false);
        Mouse.OverrideCursor = Cursors.Wait;

        string tempfile = CreatePreRunReportPdf();
        
        if (!ApplicationContext.Context().ItestMode)
        {
            // Process.Start with a file path lets the shell open it in whatever application is
            // registered for PDF files.
            Process.Start(tempfile);
        }

        Mouse.OverrideCursor = null;

        if (_viewModel != null)
        {
          _viewModel.NotifyPropertyChanged("IsCheckAllFocused");
        }
      }
      catch (Exception e)
      {
        var logger = new Logger(this, "PreRunReportShowAppCmd");
        logger.ErrorException(e.Message, e);

        var moduleTexts = new ModuleTexts("Piro", "PreRunReportShowAppCmd");
        String text = moduleTexts.GetText("UnableToShowPreRunReport",
                                    "There was a problem opening the pre-run report. " +
                                    "Please verify that the file isn't already opened or see the " +
                                    "logfile for details.");
        _applicationController.ShowWarningMessageDialog(text, noCancelButton: false);
      }
      finally
      {
        // Resets the cursor again here, because an exception thrown before the earlier reset would
        // otherwise leave the wait cursor in place.
        Mouse.OverrideCursor = null;
      }
    }
    private String CreatePreRunReportPdf()
    {
      IPreRunReport report = null;
      try
      {
        ApplicationContext applicationContext = ApplicationContext.Context();
        report = applicationContext.GetInstance<IPreRunReport>();

        //Creation temp file
        string tempdir = Path.GetTempPath();
        string tempfiledir = tempdir + BrandingService.Branding.ProductName + Path.DirectorySeparatorChar + "PreRunReport" +
                             Path.DirectorySeparatorChar;
        if (!Directory.Exists(tempfiledir))
        {
          Directory.CreateDirectory(tempfiledir);
        }

        // First delete all report files
        var diDocs = new DirectoryInfo(tempfiledir);
        // Old PDFs are removed so the folder holds only the latest report. A file that cannot be
        // deleted, for example because it is still open, is logged and skipped.
        foreach (var fiInfo in diDocs.GetFiles("*.pdf"))
        {
          try
          {
            fiInfo.Delete();
          }
          catch(Exception ex)
          {
            var logger = new Logger(this, "PreRunReportShowAppCmd");
            logger.ErrorException(ex.Message, ex);
          }
        }

        String tempfile;
        // The file is named after the project file without its extension, so a project saved as
        // Plan.prj gives Plan.pdf. A project with no location yet uses the application title
        // instead.
        if (String.IsNullOrEmpty(_applicationController.GetCurrentProject().ProjectLocation))
        {
          tempfile = tempfiledir + _applicationController.AppTitle + ".pdf";  
        }
        else
        {
          tempfile = tempfiledir + Path.GetFileNameWithoutExtension(_applicationController.GetCurrentProject().ProjectLocation) + ".pdf";
        }
        
        report.CreateReport();
        report.Report.RenderToFile(tempfile, FileFormatEnum.PDFEmbedFonts);

        return tempfile;
      } 
      finally
      {
        // Disposes the report's Report object even when creation or rendering fails; the returned
        // path stays usable because the PDF has already been written to disk.
        if (report != null)
        {
          report.Report.Dispose();
        }
      }
    }
  }
}
