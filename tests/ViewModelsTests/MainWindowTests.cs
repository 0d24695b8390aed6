/*
 * Resolves the main window's view model from the composed program and drives it as the window's
 * bindings would: its commands, its recently used list, an option setting and the language choice.
 * Each test checks the controller, the project or the registry behind the model, and that no error
 * dialog was asked for.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.ViewModels.ViewModels;
using Microsoft.Win32;
using Xunit;

namespace Draviza.Piro.ViewModels.Tests
{
    /// <summary>
    /// The main window's model as the ribbon and the application menu bind it, from the program's
    /// start.
    /// </summary>
    public class MainWindowTests : ProgramTestBase
    {
        private readonly MainWindowViewModel _window;

        public MainWindowTests()
        {
            // The view model the program binds, resolved after the base constructor has started
            // the program.
            _window = _container.GetExportedValue<MainWindowViewModel>();
        }

        [Fact]
        public void RecentlyUsedEntry_OpensThatProject()
        {
            FluidPlate plate;
            string path = Open(TestDeck.CreateProjectWithPlate(out plate)).ProjectLocation;
            _window.NewProjectCommand.Execute(null);
            // A new project replaces the opened one, so reopening it below must come from the
            // recently used list.
            Assert.NotEqual(path, _controller.GetCurrentProject().ProjectLocation);

            string entry = _window.MostRecentlyUsed.First();
            _window.OpenProjectCommand.Execute(entry);

            Assert.Equal(path, entry);
            Assert.Equal(path, _controller.GetCurrentProject().ProjectLocation);
            Assert.Empty(_errors);
        }

        [Fact]
        public void RecentlyUsedList_ShowsTheProjectJustOpenedOrSaved()
        {
            List<string> shown = null;
            _window.PropertyChanged += (sender, e) =>
            {
                // An empty property name signals that all properties changed; either it or the
                // list's own name refreshes the copy.
                if (e.PropertyName == string.Empty || e.PropertyName == "MostRecentlyUsed")
                    shown = _window.MostRecentlyUsed.ToList();
            };
            FluidPlate plate;
            string path = Open(TestDeck.CreateProjectWithPlate(out plate)).ProjectLocation;
            Assert.Equal(new[] { path }, shown);

            _fileDialog.FileName = Path.Combine(_folder, "Copy.piro");
            _window.SaveProjectCommand.Execute("SaveAs");
            // The file dialog answers Save As with Copy.piro, which goes in front of the path
            // opened before.
            Assert.Equal(new[] { _fileDialog.FileName, path }, shown);
            Assert.Empty(_errors);
        }

        [Fact]
        public void OptionCheckBox_ChangesTheProjectSetting_AndUndoGivesItBack_AsTheWindowShows()
        {
            Project project = _controller.GetCurrentProject();
            bool multidispensing = project.IsMultidispensing;
            var changed = new List<string>();
            _window.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            _window.IsMultidispensing = !multidispensing;
            Assert.Equal(!multidispensing, project.IsMultidispensing);
            Assert.Equal(!multidispensing, _window.IsMultidispensing);

            // From here on, only notifications raised by the undo are recorded.
            changed.Clear();
            Assert.True(_window.UndoCommand.CanExecute(null));
            _window.UndoCommand.Execute(null);
            Assert.Equal(multidispensing, project.IsMultidispensing);
            // The window reads its bindings again.
            Assert.Contains(string.Empty, changed);
            Assert.Empty(_errors);
        }

        [Fact]
        public void LanguageChoice_IsTheCurrentLanguage_AndIsStoredWhereAppReadsItAtStart()
        {
            string settings = Branding.RegistryRoot + @"\Settings";
            try
            {
                // Choosing language 1 must switch the text manager and write the choice under the
                // user's settings key.
                _window.LanguageID = 1;

                Assert.Equal(1, TextManager.GetInstance().CurrentLanguageID);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(settings))
                {
                    // App reads it as an int: (int)key.GetValue("LanguageID", ...).
                    Assert.Equal(1, (int)key.GetValue("LanguageID", 0));
                }
            }
            finally
            {
                // Language 0 is set back and the stored value removed, so later tests don't start
                // in language 1; false keeps DeleteValue from throwing when the value is absent.
                TextManager.GetInstance().CurrentLanguageID = 0;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(settings))
                {
                    key.DeleteValue("LanguageID", false);
                }
            }
        }
    }
}
