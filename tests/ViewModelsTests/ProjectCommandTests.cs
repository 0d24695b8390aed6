/*
 * Tests that drive the project file commands, undo, delete and the clipboard through the
 * controller and container from ProgramTestBase. The constructor takes the controller's current
 * project, adds a 2 x 6 fluid plate on the first arrestor and creates one save command that every
 * save test reuses, choosing the save kind by its argument. The file dialog stub's FileName gives
 * each command its target path, AnswerMessageBox sets the answer to the message box, and
 * DialogView stands in for the password dialogs by running the test's User delegate when shown.
 * Most tests end by checking that no error was reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;
using Draviza.Piro.ViewModels.ViewModels.Password;
using Draviza.Piro.ViewModels.Views.Dialogs;
using Draviza.Piro.ViewModels.Views.Password;
using Xunit;

namespace Draviza.Piro.ViewModels.Tests
{
    /// <summary>
    /// The project file commands (new, new from the default project, save as, as a template, as the
    /// default project, open), undo, delete and the clipboard, executed as the ribbon and the keys
    /// execute them, on a project with a 2 x 6 plate.
    /// </summary>
    public class ProjectCommandTests : ProgramTestBase
    {
        /// <summary>
        /// The controller's current project at construction; Assert.Same against it tells whether a
        /// command replaced the project.
        /// </summary>
        private readonly Project _project;
        /// <summary>
        /// The fixture's only plate, so a loaded project with a single plate is this one saved.
        /// </summary>
        private readonly FluidPlate _plate;
        /// <summary>
        /// One instance for all saves: Execute("SaveAs") and Execute("SaveTemplate") select the
        /// kind of save.
        /// </summary>
        private readonly SaveProjectApplicationCommand _save;

        public ProjectCommandTests()
        {
            _project = _controller.GetCurrentProject();
            _plate = TestDeck.CreateFluidPlate(2, 6);
            // Without the plate on an arrestor the deck is empty, and the assertions that count
            // BasePlate.Plates (Single, Empty) could not tell the saved project from a new one.
            _project.Robot.BasePlate.AddPlate(_plate, _project.Robot.BasePlate.Arrestors.First());
            _save = new SaveProjectApplicationCommand(_controller);
        }

        [Fact]
        public void NewProject_SavesTheChangesTheUserKeeps_AndWithNoNameGivenKeepsTheProject()
        {
            string path = Path.Combine(_folder, "Setup.piro");
            var newProject = new NewProjectApplicationCommand(_controller);
            // A changed project makes New ask whether to save first; the "Yes" answer set next
            // sends it to the save dialog.
            _controller.HasChanged = true;
            AnswerMessageBox("Yes");

            // The save dialog is cancelled: nothing is saved and the project stays.
            newProject.Execute(null);
            Assert.Same(_project, _controller.GetCurrentProject());
            Assert.True(_controller.HasChanged);
            Assert.False(File.Exists(path));

            // The dialog now returns this path, so the same New saves the changes there and then
            // replaces the project.
            _fileDialog.FileName = path;
            newProject.Execute(null);
            // No plates: the current project is the new one, not _project.
            Assert.Empty(_controller.GetCurrentProject().Robot.BasePlate.Plates);
            Assert.False(_controller.HasChanged);
            // Loading the file written by New gives back the one plate, so the kept changes
            // reached the disk.
            Assert.Single(_container.GetExportedValue<IProjectService>().LoadProject(path).Robot.BasePlate.Plates);
            Assert.Empty(_errors);
            // Sets the answer back to "OK" once the Yes-answered prompts are done.
            AnswerMessageBox("OK");
        }

        [Fact]
        public void SaveAs_WritesTheProjectFile_AndOpenReadsItBack()
        {
            string path = Path.Combine(_folder, "Setup.piro");
            _fileDialog.FileName = path;
            _controller.HasChanged = true;

            // SaveAs takes the path from the dialog, stores it as ProjectLocation and clears
            // HasChanged.
            _save.Execute("SaveAs");
            Assert.Equal(path, _project.ProjectLocation);
            Assert.False(_controller.HasChanged);

            // The dialog still returns the same path, so Open after New reads the file written
            // above.
            new NewProjectApplicationCommand(_controller).Execute(null);
            new OpenProjectApplicationCommand(_controller).Execute(null);
            Project opened = _controller.GetCurrentProject();
            // A different instance: the opened project was read from the file, not reused from
            // memory.
            Assert.NotSame(_project, opened);
            Assert.Equal(path, opened.ProjectLocation);
            // The 2 x 6 plate has 12 positions; the loaded plate must have as many.
            Assert.Equal(_plate.Positions.Count, opened.Robot.BasePlate.Plates.Single().Positions.Count);
            Assert.Empty(_errors);
        }

        [FactOnMono]
        public void SaveDefaultProject_WritesTheDefaultWithoutPassword_AndNewFromTheDefaultLoadsIt()
        {
            // The application data folder is the test's folder.
            string appData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The original value is put back in the finally block so later tests see the real
            // folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            try
            {
                var newFromDefault = new DefaultProjectCreateApplicationCommand(_controller);
                // No default project has been saved in the test folder yet, so New from the
                // default is disabled.
                Assert.False(newFromDefault.CanExecute(null));
                // A template password set before saving the default; the save must strip it.
                _project.TemplatePassword = "secret";
                _controller.HasChanged = true;

                new SaveDefaultProjectApplicationCommand(_controller).Execute(null);
                Assert.Equal(string.Empty, _project.TemplatePassword);
                Assert.False(_controller.HasChanged);

                // New clears the deck; the plate counted afterwards can only come from the default
                // file.
                new NewProjectApplicationCommand(_controller).Execute(null);
                Assert.True(newFromDefault.CanExecute(null));
                newFromDefault.Execute(null);
                // The window title shows "Default Project" after loading the default.
                Assert.Equal("Default Project", _controller.AppTitle);
                Assert.Single(_controller.GetCurrentProject().Robot.BasePlate.Plates);
                Assert.Empty(_errors);
            }
            finally
            {
                // Restores the saved value; if there was none, passing null removes the variable
                // again.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            }
        }

        [Fact]
        public void ATemplateSavedWithAPassword_OpensLocked_AndUnlocksOnlyWithItsPassword()
        {
            // The ".pirot" name is the one the template save and open use here.
            string path = Path.Combine(_folder, "Setup.pirot");
            _fileDialog.FileName = path;
            // The shared main window view model: the define-password command is built with it, and
            // its DeleteCommand and enabled states are checked below.
            var main = _container.GetExportedValue<MainWindowViewModel>();
            var defineView = new DialogView<TemplateDefinePasswordViewModel>();
            // Exports the stub into the container so the define-password command finds it as its
            // view.
            _container.ComposeExportedValue<ITemplateDefinePasswordView>(defineView);
            var definePassword = new TemplateOpenDefinePasswordAppCmd(_controller, main);

            // After this first template save, defining a password is possible (asserted next).
            _save.Execute("SaveTemplate");
            Assert.True(definePassword.CanExecute(null));
            // Runs inside ShowDialog: fills both fields and presses OK; IsClosed becomes true only
            // if the view model calls Close.
            defineView.User = dialog =>
            {
                dialog.Password = dialog.ConfirmPassword = "secret";
                dialog.OkCommand.Execute(null);
            };
            definePassword.Execute(null);
            Assert.True(defineView.IsClosed);
            // Saves the template again, now with the password just defined.
            _save.Execute("SaveTemplate");

            new NewProjectApplicationCommand(_controller).Execute(null);
            // The "OpenTemplate" argument makes Open load the template; the dialog still returns
            // the .pirot path.
            new OpenProjectApplicationCommand(_controller).Execute("OpenTemplate");
            Project template = _controller.GetCurrentProject();
            Assert.True(template.IsPasswordProtected);
            // Selecting the plates of the locked template must still leave Delete disabled.
            _controller.SetSelectedItems(template.Robot.BasePlate.Plates);
            Assert.False(main.DeleteCommand.CanExecute(null));

            var changed = new List<string>();
            // Records each property name the main view model raises during the unlock.
            main.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // The dialog brings the template's password; Unlock asks for its confirmation.
            defineView.User = dialog =>
            {
                // A confirmation that differs from the template's password keeps Unlock disabled.
                dialog.ConfirmPassword = "wrong";
                Assert.False(dialog.UnlockCommand.CanExecute(null));
                dialog.ConfirmPassword = "secret";
                Assert.True(dialog.UnlockCommand.CanExecute(null));
                dialog.UnlockCommand.Execute(null);
            };
            definePassword.Execute(null);
            Assert.False(template.IsPasswordProtected);
            // Unlocking counts as a change of the project.
            Assert.True(_controller.HasChanged);
            Assert.True(main.DeleteCommand.CanExecute(null));
            // The window reads its enabled states (plate gallery, functional areas) again.
            Assert.True(main.CanUserSelectPlate && main.CanUseFunctionalAreaDropDown);
            // An empty property name is the INotifyPropertyChanged signal that all properties
            // changed, which makes bindings read every enabled state again.
            Assert.Contains(string.Empty, changed);
            Assert.Empty(_errors);
        }

        [Fact]
        public void AProtectedTemplate_IsOverwrittenOnlyWithItsPassword()
        {
            string path = Path.Combine(_folder, "Setup.pirot");
            var projectService = _container.GetExportedValue<IProjectService>();
            _project.TemplatePassword = "secret";
            // The protected template is written straight through the service, bypassing the
            // commands.
            projectService.SaveProject(_project, path);
            var passwordView = new DialogView<EnterPasswordViewModel>();
            _container.ComposeExportedValue<IEnterPasswordView>(passwordView);
            // The project being saved is a new, empty one, so a successful overwrite leaves no
            // plates in the file.
            _controller.NewProject();
            _fileDialog.FileName = path;

            // A wrong password: the dialog must stay open and the file keep its password.
            passwordView.User = dialog =>
            {
                dialog.Password = "wrong";
                dialog.OkCommand.Execute(null);
            };
            _save.Execute("SaveTemplate");
            Assert.False(passwordView.IsClosed);
            Assert.Equal("secret", projectService.LoadProject(path).TemplatePassword);
            // The current project did not take the path, so the refused save did not count as
            // saved.
            Assert.NotEqual(path, _controller.GetCurrentProject().ProjectLocation);

            passwordView.User = dialog =>
            {
                dialog.Password = "secret";
                dialog.OkCommand.Execute(null);
            };
            // With the right password the empty project overwrites the file, without any password.
            _save.Execute("SaveTemplate");
            Assert.True(passwordView.IsClosed);
            Project saved = projectService.LoadProject(path);
            Assert.Empty(saved.Robot.BasePlate.Plates);
            // The overwriting project had no password, so the file is left unprotected.
            Assert.False(saved.IsPasswordProtected);
            Assert.Empty(_errors);
        }

        [Fact]
        public void AnotherProtectedTemplate_OverwrittenWithItsPassword_KeepsNoPasswordOfTheOpenTemplate()
        {
            string path = Path.Combine(_folder, "Other.pirot");
            var projectService = _container.GetExportedValue<IProjectService>();
            _project.TemplatePassword = "secret";
            projectService.SaveProject(_project, path);
            var passwordView = new DialogView<EnterPasswordViewModel>();
            _container.ComposeExportedValue<IEnterPasswordView>(passwordView);
            _controller.NewProject();
            // The open project has a password of its own; after the overwrite the file is
            // protected by neither "secret" nor "mine".
            _controller.GetCurrentProject().TemplatePassword = "mine";
            _fileDialog.FileName = path;

            passwordView.User = dialog =>
            {
                dialog.Password = "secret";
                dialog.OkCommand.Execute(null);
            };
            _save.Execute("SaveTemplate");
            Assert.False(projectService.LoadProject(path).IsPasswordProtected);
            Assert.Empty(_errors);
        }

        [Fact]
        public void ATemplateTargetThatCannotBeRead_LeavesTheFileTheUserNamed()
        {
            // The name gets the template extension; the template of that name is held open elsewhere.
            string named = Path.Combine(_folder, "Setup.txt");
            // Content that must survive the failed save unchanged.
            File.WriteAllText(named, "notes");
            string path = Path.Combine(_folder, "Setup.pirot");
            // The existing template with the same base name as the chosen ".txt" file.
            _container.GetExportedValue<IProjectService>().SaveProject(_project, path);
            _fileDialog.FileName = named;

            // FileShare.None keeps every other open of the template failing until the using block
            // ends, so the save runs against a file it cannot read.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                _save.Execute("SaveTemplate");
            }
            Assert.Equal("notes", File.ReadAllText(named));
            // Exactly one warning is shown to the user for the failed save.
            Assert.Single(_warnings);
        }

        [Fact]
        public void DeleteKeyAndButton_RemoveTheSelectedSamples_AndUndoBringsThemBack()
        {
            // A sample area on positions 0 and 1 of the plate.
            SampleArea samples = TestDeck.CreateArea<SampleArea>(_project, _plate, 0, 1);
            // A snapshot of the contents, compared after each undo.
            Content[] contents = samples.ContentList.ToArray();
            var undo = new UndoApplicationCommand(_controller);
            var main = _container.GetExportedValue<MainWindowViewModel>();
            // The main window's Delete key; with nothing selected it does nothing.
            ICommand deleteKey = main.DeleteKeyCommand;
            // Delete with nothing selected records nothing, so Undo stays disabled.
            deleteKey.Execute(null);
            Assert.False(undo.CanExecute(null));

            _controller.SetSelectedItems(new ModelBase[] { contents[0] });
            deleteKey.Execute(null);
            // Deleting the first sample leaves only position 1 in the area.
            Assert.Equal(new[] { _plate.Positions[1] }, samples.Positions);

            Assert.True(undo.CanExecute(null));
            undo.Execute(null);
            Assert.Equal(contents, samples.ContentList);

            // Deleting every content removes the sample area itself, so FindFunctionalArea returns
            // null until Undo brings it back with the same contents.
            _controller.SetSelectedItems(contents);
            main.DeleteCommand.Execute(null);
            Assert.Null(_project.FindFunctionalArea<SampleArea>());
            undo.Execute(null);
            Assert.Equal(contents, _project.FindFunctionalArea<SampleArea>().ContentList);
            Assert.Empty(_errors);
            Assert.Empty(_warnings);
        }

        [Fact]
        public void CopyOrCutAMix_PastesItOnTheSelectedPosition_AndUndoTakesThePasteBack()
        {
            // A mix area on position 0; its only content is the Mix.
            Mix mix = (Mix)TestDeck.CreateArea<MixArea>(_project, _plate, 0).ContentList.Single();
            var main = _container.GetExportedValue<MainWindowViewModel>();
            // Positions[5] is the sixth of the 12 positions, outside the mix area.
            Position target = _plate.Positions[5];

            _controller.SetSelectedItems(new ModelBase[] { mix });
            main.CopyCommand.Execute(null);
            _controller.SetSelectedItems(new ModelBase[] { target });
            Assert.True(main.PasteCommand.CanExecute(null));
            main.PasteCommand.Execute(null);
            // A paste adds the copy at the end of the area's content list.
            Mix copy = (Mix)_project.FindFunctionalArea<MixArea>().ContentList.Last();
            Assert.NotSame(mix, copy);
            Assert.Same(target, copy.Well.Position);
            // Undo removes only the paste; the original mix stays, alone.
            new UndoApplicationCommand(_controller).Execute(null);
            Assert.Equal(new Content[] { mix }, _project.FindFunctionalArea<MixArea>().ContentList);

            _controller.SetSelectedItems(new ModelBase[] { mix });
            main.CutCommand.Execute(null);
            // Cutting the only mix empties its area, which is removed.
            Assert.Null(_project.FindFunctionalArea<MixArea>());
            _controller.SetSelectedItems(new ModelBase[] { target });
            main.PasteCommand.Execute(null);
            // Pasting after a cut puts the mix on the target as the area's only content.
            Assert.Same(target, _project.FindFunctionalArea<MixArea>().ContentList.Single().Well.Position);
            Assert.Empty(_errors);
        }

        /// <summary>
        /// Runs where the application data folder follows XDG_CONFIG_HOME (Mono), so that no user's
        /// default project is overwritten.
        /// </summary>
        private sealed class FactOnMonoAttribute : FactAttribute
        {
            public FactOnMonoAttribute()
            {
                // The Mono runtime defines the type "Mono.Runtime"; elsewhere GetType returns null
                // and the test is skipped.
                if (Type.GetType("Mono.Runtime") == null)
                {
                    Skip = "The application data folder can be the test's only under Mono.";
                }
            }
        }

        /// <summary>
        /// A password dialog: when shown, the user (the test) acts on its view model.
        /// </summary>
        public class DialogView<TViewModel> : ITemplateDefinePasswordView, IEnterPasswordView
        {
            /// <summary>
            /// ShowDialog casts this to TViewModel, so it must hold that view model when the dialog
            /// is shown.
            /// </summary>
            public object DataContext { get; set; }

            /// <summary>
            /// Must be set before ShowDialog, which calls it without a null check.
            /// </summary>
            public Action<TViewModel> User { get; set; }

            public bool IsClosed { get; private set; }

            /// <summary>
            /// Resets IsClosed, runs User synchronously and returns whether the view model called
            /// Close meanwhile, so a dialog the user left open reports false.
            /// </summary>
            public bool? ShowDialog(object owner)
            {
                IsClosed = false;
                User((TViewModel)DataContext);
                return IsClosed;
            }

            public void Close()
            {
                IsClosed = true;
            }
        }
    }
}
