/*
 * Saves the current project, with the string parameter choosing the path. "PreRobotRun" saves
 * under a time-stamped name. "SaveTemplate" saves as a template with password checks. "SaveAs"
 * forces the save dialog. "fromMenu" refuses projects that have a post-run report. "robotFinished"
 * also stores two rendered post-run report PDFs. A quick save to the known location is tried
 * first; otherwise the flow falls through to the template or project save dialog. Every successful
 * write sets the controller's AppTitle and clears HasChanged. The date-stamp helpers share the
 * offset constants for the "yyyy-MM-dd_HH-mm-ss" suffix.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Waf.Applications.Services;
using C1.Win.C1Report;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Reports.Interfaces;
using IFileDialogService = Draviza.Piro.AppController.Services.IFileDialogService;
using ProjectService = Draviza.Piro.AppController.Services.ProjectService;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// ApplicationCommand which saves current project.
    /// </summary>
    public class SaveProjectApplicationCommand : ApplicationCommandBase
    {
        /// <summary>
        /// Length of the "yyyy-MM-dd_HH-mm-ss" suffix: 10 date characters, one underscore and 8
        /// time characters make 19.
        /// </summary>
        private const int AMOUNT_OF_CHARS_FOR_DATE_AND_TIME = 19;
        /// <summary>
        /// Zero-based offsets inside that 19-character suffix: the dashes sit at 4, 7, 13 and 16,
        /// and the underscore sits at 10.
        /// </summary>
        private const int POSITION_OF_SEPARATOR_BETWEEN_YEAR_AND_MONTH = 4;
        private const int POSITION_OF_SEPARATOR_BETWEEN_MONTH_AND_DAY = 7;
        private const int POSITION_OF_SEPARATOR_BETWEEN_DATE_AND_TIME = 10;
        private const int POSITION_OF_SEPARATOR_BETWEEN_HOURS_AND_MINUTES = 13;
        private const int POSITION_OF_SEPARATOR_BETWEEN_MINUTES_AND_SECONDS = 16;

        /// <summary>
        /// Creates a new instance of SaveProjectApplicationCommand.
        /// </summary>
        /// <param name="appCtrl">Associated ApplicationController.</param>
        public SaveProjectApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// Creates a new instance of SaveProjectApplicationCommand.
        /// </summary>
        public SaveProjectApplicationCommand()
        {
        }

        /// <summary>
        /// Texts are looked up by key with an English fallback; the CryptographicException handlers
        /// also use the exception message as the key.
        /// </summary>
        private ModuleTextsCache _moduleTexts =
            new ModuleTextsCache("Piro", "SaveProjectApplicationCommand");

        /// <summary>
        /// Executes the save command. This method saves the project either under the
        /// last given name/location or asks the user to enter a name/location.
        /// </summary>
        /// <param name="parameter">Executable parameter. Can be "SaveAs" or "fromMenu".</param>
        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            // One outer try covers the whole method. FileSaveAbortedException is rethrown to the
            // caller, IOException becomes the permissions/disk warning, and anything else becomes
            // an error dialog showing the exception message.
            try
            {
                // Notify all dialog boxes (like the EndeffectorSelection dialog) to update.
                _applicationController.NotifyDataChanged(DataChangedEvents.Undo,
                                                         DataChangedHint.KitchenAffected,
                                                         null, null, this, false);
                // Set only by the exact string "SaveTemplate". It routes to the template branch
                // and also blocks both the forced save-as for changed post-run projects and the
                // quick save.
                bool saveTemplateMode = false;

                // defines if the current function call should be handled in save as mode or in save mode 
                bool saveAsMode = false;

                // check if Save -> SaveAs (Save As)
                ApplicationContext currentContext = ApplicationContext.Context();

                // Both services come from the composition container; GetExportedValue throws if no
                // single matching export exists, and the outer catch turns that into an error
                // dialog.
                IFileDialogService fileDialogService =
                    currentContext.CompositionContainer.GetExportedValue<IFileDialogService>();
                var projectService =
                    currentContext.CompositionContainer.GetExportedValue<IProjectService>();
                Project project = _applicationController.GetCurrentProject();

                // Parameters are compared through ToString with ordinal, case-sensitive Equals, so
                // only exact strings switch modes; a null parameter leaves every mode off.
                if (parameter != null && parameter.ToString().Equals("SaveAs"))
                {
                    saveAsMode = true;
                }

                if ((parameter != null) && (parameter.ToString().Equals("SaveTemplate")))
                {
                    saveTemplateMode = true;
                }

                // This refusal happens before any dialog or write and only for "fromMenu"; other
                // callers with a post-run report reach the later post-run handling instead.
                if (parameter != null && parameter.ToString().Equals("fromMenu") &&
                    project.HasPostRunReport)
                {
                    string message =
                        _moduleTexts.GetText("msgSaveNotPossible_HasPostRunReport",
                                             "You cannot save an already executed project " +
                                             "having a post-run report. Please use the " +
                                             "SaveAs command to save the project under a " +
                                             "different name.");
                    _applicationController.ShowWarningMessageDialog(message, false);
                    return;
                }

                // Keeps the caller's SaveAs request, because saveAsMode may later be switched on
                // for other reasons: a changed post-run project or a missing folder.
                bool forceSaveAsDialogShow = saveAsMode;
                
                // this variable thelps us to prevent deleting the postRunReport, because
                // the user had changed a project which had a postRunReport.
                bool createNewProjectForChangedPostRunReport = false;

                // An empty value rules out the quick save and leaves the save dialog without a
                // suggested name. It stays empty when the location is null, when a changed
                // post-run project forces save-as, or when the name is the default project or a
                // template.
                string lastProjectName = "";
                // Pre-run copy: always shows a save dialog prefilled with a time-stamped name. It
                // always leaves the method, either by return after a successful write or by
                // throwing FileSaveAbortedException.
                if ((parameter != null) && (parameter.ToString().Equals("PreRobotRun")))
                {
                    // All of this is just done so that an eventually selected custom folder
                    // for project files is still reopened.
                    string filename = project.ProjectLocation;

                    // Example: ...\Mix plus any extension becomes ...\Mix_<now stamp> plus the
                    // project file type; a null or empty location becomes the dialog's last
                    // directory plus the bare stamp.
                    CreateFilenameWithDateTime(fileDialogService, ref filename);

                    FileType projectType =
                        new FileType(BrandingService.Branding.GetInstance().ProjectFileTypeName,
                                     BrandingService.Branding.ProjectFileType);

                    FileDialogResult result =
                        fileDialogService.ShowSaveFileDialog(new[] { projectType }, filename, true);
                    if (result.IsValid && !result.FileName.Equals(""))
                    {
                        string lastFilename = result.FileName;

                        // A name typed without a stamp gets one appended; a name whose tail
                        // already looks like a stamp is kept exactly as chosen.
                        if (!IsDateTimeAddedToFilename(lastFilename))
                        {
                            CreateFilenameWithDateTime(fileDialogService, ref lastFilename);
                        }
                        try
                        {
                            // Save the project.
                            projectService.SaveProject(_applicationController.GetCurrentProject(),
                                                       lastFilename);
                            // The location and title change only after SaveProject returned
                            // without throwing.
                            project.ProjectLocation = lastFilename;

                            _applicationController.AppTitle =
                                Path.GetFileName(project.ProjectLocation);
                            _applicationController.HasChanged = false;
                        }
                        catch (IOException)
                        {
                            // ShowDiskFullMessage gets null, so it deletes nothing itself. The
                            // partial file is deleted explicitly, and the abort exception then
                            // passes through the outer rethrow.
                            ShowDiskFullMessage(null);
                            DeletePartlyWrittenFile(lastFilename);
                            throw new FileSaveAbortedException();
                        }
                        catch (CryptographicException ex)
                        {
                            // The exception message is both the text key and its fallback, so a
                            // message without a translation is shown unchanged.
                            _applicationController
                                .ShowWarningMessageDialog(_moduleTexts.GetText(ex.Message,
                                                                               ex.Message),
                                                          false);
                            throw new FileSaveAbortedException();
                        }
                    }
                    else
                    {
                        // A cancelled dialog or an empty name reaches the caller as
                        // FileSaveAbortedException rather than as a silent return.
                        throw new FileSaveAbortedException();
                    }
                    return;
                }

                // With a known location, this decides whether a quick save is possible or save-as
                // is needed.
                if ((project.ProjectLocation != null))
                {
                    // A loaded post-run report plus unsaved changes forces save-as unless the
                    // caller already chose SaveAs or SaveTemplate. lastProjectName stays empty
                    // here, so the dialog opens without a suggested name.
                    if (!saveAsMode && !saveTemplateMode &&
                        (project.PostRunReportLoaded &&
                         _applicationController.HasChanged))
                    {
                        saveAsMode = true;
                        // Marks that execution events are to be cleared, but only once the user
                        // completes the save dialog.
                        createNewProjectForChangedPostRunReport = true;
                        ModuleTextsCache projectChangedTexts =
                            new ModuleTextsCache("Piro", "ApplicationController");
                        string message =
                            projectChangedTexts.GetText("ProjectChangedButAlreadyExecuted",
                                                        "You have changed an already executed project which " +
                                                        "has a PostRunReport. Saving is not possible because it " +
                                                        "would change the PostRunReport. Please save it under a different name.");
                        _applicationController.ShowWarningMessageDialog(message, false);
                    }
                    else
                    {
                        lastProjectName = project.ProjectLocation;
                        // Captures the text after the last backslash, e.g. C:\Data\Mix.ext yields
                        // Mix.ext. A path without a backslash does not match, and lastProjectName
                        // keeps the whole path.
                        const string regex = @"^.*\\([^\\]+)$";
                        Match m = Regex.Match(lastProjectName, regex);
                        if (m.Success)
                        {
                            lastProjectName = m.Groups[1].Value;
                            // Blanking the name of the default project file or of any template
                            // file rules out the quick save below and opens the dialog with no
                            // suggestion.
                            if ((lastProjectName.Equals(
                                "DefaultProject" + BrandingService.Branding.ProjectFileType)) ||
                                (lastProjectName.EndsWith(BrandingService.Branding.TemplateFileType)))

                            {
                                lastProjectName = "";
                            }
                            // If the folder of the stored location no longer exists, the dialog is
                            // forced; the file name is still offered as a suggestion.
                            if (!new FileInfo(project.ProjectLocation).Directory.Exists)
                            {
                                saveAsMode = true;
                            }
                        }
                    }
                }
                // A quick save needs a known location, a non-empty name, neither save-as nor
                // template mode, and the project's CanSave. Failing any of these falls through to
                // the dialog paths below.
                if ((project.ProjectLocation != null) && !lastProjectName.Equals("") &&
                    !saveAsMode && !saveTemplateMode &&
                    _applicationController.GetCurrentProject().CanSave)
                {
                    // Save the project.
                    try
                    {
                        // when changing a project which has a post run report, delete the
                        // executionEvents, so that the postRunReport is not shown any more.
                        // When the parameter robotFinished is given, the postRunReport will
                        // be saved in the project, so we cannot delete the postRunReport in this case.
                        if (project.HasPostRunReport && _applicationController.HasChanged)
                        {
                            if ((parameter == null) ||
                                !(parameter.ToString() == "robotFinished"))
                            {
                                // An executed project is refused with a warning and nothing is
                                // written. Otherwise the execution events are cleared, so the file
                                // written below carries no stale report.
                                if (project.ProjectExecutionInfo.IsExecuted)
                                {
                                    ModuleTextsCache projectChangedTexts =
                                        new ModuleTextsCache("Piro", "ApplicationController");
                                    string message =
                                        projectChangedTexts.GetText("ProjectChangedButAlreadyExecuted",
                                                                    "You have changed an already executed project which has " +
                                                                    "a PostRunReport. Saving is not possible because it " +
                                                                    "would change the PostRunReport. Please save it under a different name.");
                                    _applicationController.ShowWarningMessageDialog(message, false);
                                    return;
                                }
                                project.ClearExecutionEvents();
                            }
                        }
                        // if the post run report button is pressed, we can save the postRunReport
                        // inside the project.
                        try
                        {
                            // With "robotFinished", both report variants are rendered to temporary
                            // PDFs and saved together with the project at its current location.
                            if (parameter != null && parameter.ToString() == "robotFinished")
                            {
                                // Both names start empty so the finally block compiles and runs
                                // even when the first render throws before any assignment.
                                string reportFilename = String.Empty;
                                string configReportFilename = String.Empty;
                                
                                try
                                {
                                    reportFilename =
                                        CreatePostRunReportPdf(ProjectService.PostRunReportType.Normal);
                                    configReportFilename =
                                        CreatePostRunReportPdf(ProjectService.PostRunReportType.OnlyErrorsAndWarnings);

                                    //// Save the project.
                                    projectService.SaveProjectAndPostRunReport(
                                        _applicationController.GetCurrentProject(),
                                        project.ProjectLocation,
                                        reportFilename,
                                        configReportFilename);
                                }
                                finally
                                {
                                    // The temporary PDFs are removed whether or not saving
                                    // succeeded; delete errors are swallowed, including the one
                                    // for an empty name left by a failed render.
                                    try
                                    {
                                        File.Delete(reportFilename);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    try
                                    {
                                        File.Delete(configReportFilename);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            else
                            {
                                // Plain quick save to the existing location, overwriting that
                                // file.
                                projectService.SaveProject(_applicationController.GetCurrentProject(),
                                                          project.ProjectLocation);
                            }

                            _applicationController.AppTitle = Path.GetFileName(project.ProjectLocation);
                            _applicationController.HasChanged = false;
                            // HasChangedMessageSeen is reset together with HasChanged here; the
                            // pre-run path resets only HasChanged.
                            _applicationController.HasChangedMessageSeen = false;
                        }
                        catch (CryptographicException ex)
                        {
                            // Shows a warning and stops; unlike the pre-run path, nothing is
                            // rethrown.
                            _applicationController
                                .ShowWarningMessageDialog(_moduleTexts.GetText(ex.Message,
                                                                               ex.Message),
                                                          false);
                            return;
                        }
                        catch (IOException)
                        {
                            // Passing null means the file at the project's own location is not
                            // deleted after an IOException.
                            ShowDiskFullMessage(null);
                        }

                        // Every quick save ends here, so none of the dialog code below runs after
                        // it.
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure in the quick save, such as one from report rendering,
                        // is shown as a generic error with the exception attached.
                        string errorMessage =
                            _moduleTexts.GetText("UnableToSaveProject",
                                                 "Cannot save current project.");
                        _applicationController.ShowErrorMessageDialog(errorMessage, ex);
                        return;
                    }
                }

                // Template save: asks for a target of the template file type, corrects the
                // extension, checks the password of an existing target, clears execution events,
                // then writes.
                if (saveTemplateMode)
                {
                    FileType templateType =
                        new FileType(BrandingService.Branding.GetInstance().TemplateFileTypeName,
                                     BrandingService.Branding.TemplateFileType);

                    // The template dialog always starts with an empty name.
                    FileDialogResult result =
                        fileDialogService.ShowSaveFileDialog(templateType, "", true);
                    if (result.IsValid && !result.FileName.Equals(""))
                    {
                        string targetFilename = result.FileName;
                        bool targetWriteStarted = false;
                        try
                        {
                            // The regex takes the text after the last dot, e.g. for Mix.abc the
                            // ".abc" is replaced by the template file type. A name with no dot is
                            // kept as chosen.
                            if (!result.FileName.ToLower().EndsWith(
                                BrandingService.Branding.TemplateFileType))
                            {
                                // File extension correction
                                Regex regex = new Regex(@"\.([^\.]+)$");
                                Match match = regex.Match(result.FileName);
                                if (match.Success)
                                {
                                    string badExtension = match.Groups[1].Value;
                                    targetFilename = targetFilename.Replace("." + badExtension,
                                                                            BrandingService
                                                                                .Branding.TemplateFileType);
                                }
                            }

                            // overwriting protected template handling, using the "TemplatePassword"
                            bool skipOverwriteTemplateCtrl = false;
                            // An existing target is loaded only to read its TemplatePassword; a
                            // LoadProject failure goes to the outer handlers.
                            if (File.Exists(targetFilename))
                            {
                                Project targetProject =
                                    projectService.LoadProject(targetFilename);
                                if (!string.IsNullOrEmpty(targetProject.TemplatePassword))
                                {
                                    // The user tries to overwrite an existing template file
                                    // which is password protected.
                                    // It is only allowed if he can proof that he is permitted
                                    // to overwrite this file (he knows the password)

                                    string infoText =
                                        _moduleTexts.GetText(
                                            "errorTargetFileIsPasswordProtected_EnterPassword",
                                            "The selected file is password protected. To be able "
                                            +
                                            "to overwrite the file you have to enter the password."
                                            );
                                    // Writing over a different protected file means the current
                                    // template's password is dropped. So the prompt gets an extra
                                    // warning, and the later overwrite confirmation is skipped.
                                    if (targetFilename !=
                                        _applicationController.GetCurrentProject().
                                            ProjectLocation)
                                    // It is allowed if the user overwrites the current template
                                    // (edit current template).
                                    {
                                        skipOverwriteTemplateCtrl = true;

                                        // in this case (if the original template file still
                                        // exists) password will be removed.
                                        infoText = infoText + "\n\n" +
                                                   _moduleTexts.GetText(
                                                       "warningPasswordWillBeRemovedFromTemplate",
                                                       "Please be aware that the password of " +
                                                       "your currently opened template will be removed after saving.");
                                    }

                                    ApplicationContext ctx =
                                        ApplicationContext.Context();
                                    ViewModels.MainWindowViewModel mainView = ctx.GetInstance
                                        <ViewModels.MainWindowViewModel>();
                                    ViewModels.Password.EnterPasswordViewModel
                                        enterPasswordModel = ctx.GetInstance
                                            <ViewModels.Password.EnterPasswordViewModel>();
                                    // The dialog receives the expected password, and the entered
                                    // value is compared again after the dialog closes.
                                    enterPasswordModel.ExpectedPassword = targetProject.TemplatePassword;
                                    enterPasswordModel.OptionalInfoText = infoText;
                                    enterPasswordModel.OptionalTextVisibility =
                                        System.Windows.Visibility.Visible;
                                    enterPasswordModel.ShowDialog(mainView.View,
                                                                  ViewModels.Password.PasswordTargetDialog.
                                                                      OverwriteTemplateWithPassword);
                                    // A wrong or cancelled entry returns without writing; nothing
                                    // on the project has been changed up to this point.
                                    if (enterPasswordModel.Password != targetProject.TemplatePassword)
                                    {
                                        // return without saving template, if wrong password was enterd.
                                        return;
                                    }
                                    if (skipOverwriteTemplateCtrl)
                                    {
                                        // The current password is cleared only when overwriting a
                                        // different protected file; rewriting the template's own
                                        // protected file keeps its password.
                                        project.TemplatePassword = string.Empty;
                                    }
                                }

                                // Every existing target reaches this check. A different,
                                // unprotected file needs a confirmation and then clears the
                                // current password. The template's own file is rewritten without
                                // asking.
                                if ((targetFilename !=
                                     _applicationController.GetCurrentProject().
                                         ProjectLocation) && !skipOverwriteTemplateCtrl)
                                {
                                    // User is editing an exiting template and has shown that he knows the
                                    // password.
                                    // Inform the user to rename the target or cancel the process.
                                    
                                    string warningComment =
                                        _moduleTexts.GetText(
                                            "warningTemplateFileToOverwriteAlreadyExists",
                                            "You are going to overwrite an existing " +
                                            "template file. Do you really want to proceed?");
                                    string okText = _moduleTexts.GetText("btnYesLabel", "Ok");
                                    string cancelText = _moduleTexts.GetText("btnNoLabel", "No");

                                    WarningMessageDialogWithTwoButtonsInfo
                                        info =
                                            new WarningMessageDialogWithTwoButtonsInfo
                                                (warningComment, okText, cancelText);

                                    _applicationController.
                                        ShowWarningMessageDialogWithTwoButtons(info);

                                    // Button2 is the "No" button built above; any other result
                                    // continues with the overwrite.
                                    if (info.ButtonClicked ==
                                        ButtonClicked.Button2)
                                    {
                                        return;
                                    }

                                    // remove the template password on a case of overwriting another
                                    // template (existing one).
                                    project.TemplatePassword = string.Empty;
                                }
                            }
                            else
                            {
                                // remove the template password on a case of saving as a new file.
                                project.TemplatePassword = string.Empty;
                            }

                            // Save the project.
                            // clear execution events so that the project contains the report description
                            project.ClearExecutionEvents();
                            // The old location is recorded as the origin before ProjectLocation
                            // switches to the new target.
                            project.ProjectExecutionInfo.BasedOnProjectName = project.ProjectLocation;
                            // Set just before the write, so an IOException raised earlier, e.g.
                            // while loading the existing target, does not delete that file.
                            targetWriteStarted = true;
                            projectService.SaveProject(_applicationController.GetCurrentProject(),
                                                       targetFilename);
                            project.ProjectLocation = targetFilename;
                            // Listeners are told about the new file path only after the write
                            // succeeded.
                            _applicationController.NotifyDataChanged(DataChangedEvents.Update,
                                                                     DataChangedHint.
                                                                         ProjectFilePathAffected,
                                                                     null, null, this, false);
                            _applicationController.AppTitle = Path.GetFileName(targetFilename);
                            _applicationController.HasChanged = false;
                            _applicationController.HasChangedMessageSeen = false;
                        }
                        catch (CryptographicException ex)
                        {
                            _applicationController
                                .ShowWarningMessageDialog(_moduleTexts.GetText(ex.Message,
                                                                               ex.Message),
                                                          false);
                            return;
                        }
                        catch (IOException)
                        {
                            // Here the partial file is deleted directly, and only once writing had
                            // begun.
                            ShowDiskFullMessage(null);
                            if (targetWriteStarted)
                            {
                                DeletePartlyWrittenFile(targetFilename);
                            }
                        }
                    }
                }
                else
                {
                    FileDialogResult result = new FileDialogResult();
                    // Re-prompts while a loaded post-run report would be saved over the project's
                    // current location. Each repeat after a valid result first warns the user to
                    // choose a different name.
                    do
                    {
                        if (result.IsValid)
                        {
                            ModuleTextsCache projectChangedTexts =
                                new ModuleTextsCache("Piro", "ApplicationController");
                            string message =
                                projectChangedTexts.GetText("ChooseDifferentName",
                                                            "Please choose a different name.");
                            _applicationController.ShowWarningMessageDialog(message, false);
                        }

                        FileType projectType =
                            new FileType(BrandingService.Branding.GetInstance().ProjectFileTypeName,
                                         BrandingService.Branding.ProjectFileType);
                        // Suggests lastProjectName, which is empty for the default project, for
                        // templates and for a changed post-run project.
                        result = fileDialogService.ShowSaveFileDialog(new[] { projectType },
                                                                      lastProjectName, true);
                    } while (project.PostRunReportLoaded &&
                             _applicationController.GetCurrentProject().ProjectLocation == result.FileName);

                    // A cancelled dialog or an empty name goes to the else branch without writing.
                    if (result.IsValid && !result.FileName.Equals(""))
                    {
                        // Any of the three checks below clears the execution events, so the
                        // written file carries no post-run report when any of them holds.
                        if (createNewProjectForChangedPostRunReport)
                        {
                            // postRunReport should only be deleted when the user changes a
                            // project after it was executed and have chosen to save it under a different
                            // name.
                            project.ClearExecutionEvents();
                        }
                        if (forceSaveAsDialogShow && project.PostRunReportLoaded)
                        {
                            project.ClearExecutionEvents();
                        }
                        if (saveAsMode && project.HasPostRunReport)
                        {
                            project.ClearExecutionEvents();
                        }

                        try
                        {
                            // Save the project.
                            project.ProjectExecutionInfo.BasedOnProjectName = project.ProjectLocation;
                            // Any template password is dropped on this path; only the template
                            // branch keeps or checks passwords.
                            project.TemplatePassword = string.Empty;
                            projectService.SaveProject(_applicationController.GetCurrentProject(),
                                                       result.FileName);
                            project.ProjectLocation = result.FileName;
                            _applicationController.NotifyDataChanged(DataChangedEvents.Update,
                                                                     DataChangedHint.
                                                                         ProjectFilePathAffected,
                                                                     null, null, this, false);
                            _applicationController.AppTitle = Path.GetFileName(result.FileName);
                            // Only this dialog path adds the saved file to the most-recently-used
                            // list.
                            _applicationController.AddMostRecentlyUsed(result.FileName);
                            _applicationController.HasChanged = false;
                            _applicationController.HasChangedMessageSeen = false;
                        }
                        catch (CryptographicException ex)
                        {
                            _applicationController
                                .ShowWarningMessageDialog(_moduleTexts.GetText(ex.Message,
                                                                               ex.Message),
                                                          false);
                            return;
                        }
                        catch (IOException)
                        {
                            // Passing the dialog result makes ShowDiskFullMessage delete the
                            // partial file at the chosen name.
                            ShowDiskFullMessage(result);
                        }
                    }
                    else
                    {
                        // On cancel nothing is written, and listeners get an Undo notification
                        // with the workload-and-service hint.
                        _applicationController.NotifyDataChanged(DataChangedEvents.Undo,
                                                                 DataChangedHint.WorkloadAndServiceAffected,
                                                                 null, null, this, false);
                    }
                }
            }
            catch (FileSaveAbortedException)
            {
                // Don't change appTitle - do nothing.
                // Preventing Exception from being caught in final catch block
                throw;
            }
            catch (IOException)
            {
                // Catches IOExceptions not handled by the inner blocks, such as from LoadProject,
                // and shows the same permissions/disk warning that ShowDiskFullMessage uses.
                _applicationController.ShowWarningMessageDialog(
                    _moduleTexts.GetText("UnableToSaveProjectIOException",
                                         "Unable to save the project at the given target. " +
                                         "Please make sure you have the propper permissions " +
                                         "and the disk is not full."), false);
            }
            catch (Exception ex)
            {
                // Any remaining exception is shown with its raw message, not a translated text.
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Shows the permissions/disk warning and, when given a dialog result, deletes the file at
        /// that name. Callers pass null either to leave files untouched or to delete them
        /// separately.
        /// </summary>
        private void ShowDiskFullMessage(FileDialogResult result)
        {
            _applicationController.ShowWarningMessageDialog(
                _moduleTexts.GetText("UnableToSaveProjectIOException",
                                     "Unable to save the project at the given target. " +
                                     "Please make sure you have the propper permissions " +
                                     "and the disk is not full."), false);
            if (result != null)
            {
                DeletePartlyWrittenFile(result.FileName);
            }
        }

        /// <summary>
        /// Deletes the given file if it exists; a failed delete is reported.
        /// </summary>
        private void DeletePartlyWrittenFile(string filename)
        {
            // A missing file is skipped. A failed delete is shown as an error but not rethrown, so
            // the caller's flow continues.
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Builds a name that ends in a fresh stamp plus the project file type and replaces a stamp
        /// already in the name. E.g. C:\P\Mix.ext becomes C:\P\Mix_&lt;now&gt;, and
        /// C:\P\Mix_&lt;old stamp&gt;.ext also becomes C:\P\Mix_&lt;now&gt;, each followed by the
        /// project file type.
        /// </summary>
        private static void CreateFilenameWithDateTime(IFileDialogService fileDialogService, ref string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                // With no name, the stamp alone is placed in the dialog's last initial directory.
                filename = fileDialogService.LastInitialDirectory() + @"\" +
                           DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") +
                           BrandingService.Branding.ProjectFileType;
            }
            else
            {
                // remove file extension
                filename = filename.Substring(0, filename.Length -
                                                 GetLengthOfFileExtension(filename));

                // Am I already having a datetime appended to the name?
                if (filename.Length > AMOUNT_OF_CHARS_FOR_DATE_AND_TIME-1)
                {
                    // The length check above guarantees at least 19 characters, so this tail
                    // Substring cannot go out of range.
                    string buf = filename.Substring(filename.Length -
                                                    AMOUNT_OF_CHARS_FOR_DATE_AND_TIME);

                    // Only the separator positions are tested, so any 19-character tail with
                    // dashes at 4, 7, 13 and 16 and an underscore at 10 counts as a stamp.
                    if ((buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_YEAR_AND_MONTH, 1) == "-")
                        && (buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_MONTH_AND_DAY, 1) == "-") &&
                        (buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_HOURS_AND_MINUTES, 1) == "-")
                        &&
                        (buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_MINUTES_AND_SECONDS, 1) ==
                         "-")
                        &&
                        (buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_DATE_AND_TIME, 1) == "_"))
                    {
                        // Is already having a date
                        filename = filename.Substring(0,
                                                      filename.Length -
                                                      AMOUNT_OF_CHARS_FOR_DATE_AND_TIME);
                    }
                }

                // need an underline in case there is text before
                if (filename.Length > 0 && filename.Substring(filename.Length - 1) != "\\" &&
                    filename.Substring(filename.Length - 1) != "_")
                {
                    // An underscore is added unless the name is empty or already ends with a
                    // backslash or an underscore. So C:\P\ gives C:\P\<stamp>, and Mix gives
                    // Mix_<stamp>.
                    filename = filename + "_";
                }

                filename = filename + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") +
                           BrandingService.Branding.ProjectFileType;
            }
        }

        /// <summary>
        /// Runs the same tail test as CreateFilenameWithDateTime after the extension is cut; a base
        /// name shorter than 19 characters is never treated as stamped.
        /// </summary>
        private bool IsDateTimeAddedToFilename(string filename)
        {
            // remove file extension
            filename = filename.Substring(0, filename.Length - GetLengthOfFileExtension(filename));

            // Am I already having a datetime appended to the name?
            if (filename.Length > AMOUNT_OF_CHARS_FOR_DATE_AND_TIME - 1)
            {
                string buf =
                    filename.Substring(filename.Length - AMOUNT_OF_CHARS_FOR_DATE_AND_TIME);

                if ((buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_YEAR_AND_MONTH, 1) == "-") &&
                    (buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_MONTH_AND_DAY, 1) == "-") &&
                    (buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_HOURS_AND_MINUTES, 1) == "-") &&
                    (buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_MINUTES_AND_SECONDS, 1) == "-")
                    && (buf.Substring(POSITION_OF_SEPARATOR_BETWEEN_DATE_AND_TIME, 1) == "_"))
                {
                    // Is already having a date
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the extension length including the dot. With no extension it returns the project
        /// file type's length, so callers cut that many characters from the end either way.
        /// </summary>
        private static int GetLengthOfFileExtension(string filename)
        {
            string ext = Path.GetExtension(filename);
            return string.IsNullOrEmpty(ext)
                       ? BrandingService.Branding.ProjectFileType.Length
                       : ext.Length;
        }

        /// <summary>
        /// Renders the requested report variant as a PDF with embedded fonts into a new temporary
        /// file and returns its path for the caller to delete. The report is disposed even when
        /// rendering throws; the exception then propagates and no path is returned.
        /// </summary>
        private string CreatePostRunReportPdf(ProjectService.PostRunReportType reportType)
        {
            string filename;
            C1Report report = null;

            try
            {
                ApplicationContext currentContext = ApplicationContext.Context();

                var reportService = currentContext.GetInstance<IPostRunReport>();
                filename = Path.GetTempFileName();
                report = reportService.GetReport(reportType);
                report.RenderToFile(filename, FileFormatEnum.PDFEmbedFonts);
            }
            finally
            {
                if (report != null)
                {
                    report.Dispose();
                }
            }
            return filename;
        }
    }
}
