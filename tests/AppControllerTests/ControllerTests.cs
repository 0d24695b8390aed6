/*
 * Tests run the composed application controller and project service against files in a working
 * folder that the base class provides. The first test saves one project twice, once with two PDF
 * reports and once without. It then reads the reports back by path and reloads the file with
 * reports. The second test drives a small undoable command through the shared undo manager
 * singleton and follows notifications, the change flag, undo, redo, save, load and a new project.
 * The third covers the selected, marked, highlighted and transport lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services.ProjectService;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// The application controller and the project service as the program composes them (MEF over
    /// the controller's assembly): saving with the post-run report, editing through the undo
    /// manager, and the selection.
    /// </summary>
    public class ControllerTests : ProgramTestBase
    {
        [Fact]
        public void SaveProjectAndPostRunReport_StoresBothReportsInTheProjectFile()
        {
            // Both saves below write this same project, so the two files differ only in whether
            // reports are attached.
            Project project = _applicationController.GetCurrentProject();
            // The two reports get different contents so that the byte comparisons can tell which
            // report came back for each report type.
            string fullReport = WriteFile("full.pdf", "%PDF full report");
            string shortReport = WriteFile("short.pdf", "%PDF errors and warnings");
            string executed = Path.Combine(_folder, "executed.piro");
            string plain = Path.Combine(_folder, "plain.piro");

            _projectService.SaveProjectAndPostRunReport(project, executed, fullReport, shortReport);
            _projectService.SaveProject(project, plain);

            // Report presence and bytes are read from the saved files by path, not from the
            // project in memory.
            Assert.True(_projectService.HasPdfPostRunReport(executed));
            Assert.Equal(File.ReadAllBytes(fullReport), _projectService.GetPdfPostRunReportBytes(executed, PostRunReportType.Normal));
            Assert.Equal(File.ReadAllBytes(shortReport), _projectService.GetPdfPostRunReportBytes(executed, PostRunReportType.OnlyErrorsAndWarnings));
            // A file saved without reports answers false here, and the byte getter returns null
            // for it instead of throwing.
            Assert.False(_projectService.HasPdfPostRunReport(plain));
            Assert.Null(_projectService.GetPdfPostRunReportBytes(plain, PostRunReportType.Normal));

            // The project stays the archive's first entry, so the file opens as a project.
            _applicationController.LoadProject(executed);
            // After loading, the current project is a new object that records the path it was read
            // from.
            Assert.Equal(executed, _applicationController.GetCurrentProject().ProjectLocation);
            Assert.NotNull(_applicationController.GetCurrentProject().Robot.BasePlate);
        }

        [Fact]
        public void UndoableCommand_ChangesTheProjectNotifiesAndUndoes_HasChangedUntilSavedAndLoaded()
        {
            Project project = _applicationController.GetCurrentProject();
            // Every notification the controller raises is collected: one is expected per execute
            // and one per undo.
            var events = new List<DataChangedEventArgs>();
            _applicationController.NotifyDataChangedEvent += (sender, args) => events.Add(args);
            Assert.False(_applicationController.HasChanged);

            var command = new ForceTipChangeCommand(_applicationController, project);
            // The manager calls the command's Execute, which sets the flag and notifies, and that
            // notification is what turns HasChanged true.
            CUndoManager.GetInstance().Execute(command);

            Assert.True(project.ShouldForceTipChange);
            // Assert.Single fails if the command raised no notification or more than one.
            DataChangedEventArgs changed = Assert.Single(events);
            Assert.Equal(DataChangedEvents.DataChanged, changed.EventName);
            Assert.Equal(DataChangedHint.ProjectSettingsUpdated, changed.Hint);
            Assert.Same(project, changed.DataObject);
            // The command passes itself as sender, so the event tells which command caused the
            // change.
            Assert.Same(command, changed.Sender);
            Assert.True(_applicationController.HasChanged);

            // Undo through the controller calls UndoExecute, which restores the value captured at
            // construction (false here) and raises the second notification.
            _applicationController.ExecuteUndo();
            Assert.False(project.ShouldForceTipChange);
            Assert.Equal(2, events.Count);

            // Saved and opened again: the change is in the file, and the project counts as unchanged.
            CUndoManager.GetInstance().Redo();
            // Redo sets the flag again before saving, so the saved file holds true.
            string file = Path.Combine(_folder, "edited.piro");
            _projectService.SaveProject(project, file);
            _applicationController.LoadProject(file);
            Assert.True(_applicationController.GetCurrentProject().ShouldForceTipChange);
            // Loading leaves the controller unchanged and empties the undo history, even though
            // the file carries the edited value.
            Assert.False(_applicationController.HasChanged);
            Assert.False(CUndoManager.GetInstance().UndoPossible);

            // A notification with shouldNotifyParent false (as the tip commands send) changes the
            // project only through the undo history; a selection change does not change it.
            _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, project);
            Assert.False(_applicationController.HasChanged);
            // The command is built on the loaded project, because LoadProject replaced the earlier
            // project object.
            CUndoManager.GetInstance().Execute(new ForceTipChangeCommand(_applicationController, _applicationController.GetCurrentProject(), false));
            Assert.True(_applicationController.HasChanged);

            // A new project resets the change flag and gives the default false setting.
            _applicationController.NewProject();
            Assert.False(_applicationController.HasChanged);
            Assert.False(_applicationController.GetCurrentProject().ShouldForceTipChange);
        }

        [Fact]
        public void Selection_KeepsEachItemOnce_AndANewProjectClearsIt()
        {
            Project project = _applicationController.GetCurrentProject();
            // A plate with two positions, so First and Last are distinct wells.
            FluidPlate plate = TestDeck.CreateFluidPlate(1, 2);
            project.Robot.BasePlate.AddPlate(plate, project.Robot.BasePlate.Arrestors.First());
            Position first = plate.Positions.First();
            Position second = plate.Positions.Last();
            var transport = new FluidTransport();

            _applicationController.AddSelectedItem(first);
            _applicationController.AddSelectedItem(plate);
            // Adding an item already in the list leaves it unchanged and keeps the first insertion
            // order.
            _applicationController.AddSelectedItem(first);
            Assert.Equal(new ModelBase[] { first, plate }, _applicationController.SelectedItems);
            // Selected plates expand into their positions, merged with the selected position once:
            // {first, plate} gives {first, second}, with no duplicate first.
            Assert.Equal(new[] { first, second }, _applicationController.SelectedItemsToPositions);
            _applicationController.RemoveSelectedItem(first);
            Assert.Equal(new ModelBase[] { plate }, _applicationController.SelectedItems);
            _applicationController.ClearSelectedItems();
            Assert.Empty(_applicationController.SelectedItems);

            _applicationController.AddMarkedItem(first);
            _applicationController.AddMarkedItem(second);
            _applicationController.RemoveMarkedItem(first);
            Assert.Equal(new ModelBase[] { second }, _applicationController.MarkedItems);
            _applicationController.ClearMarkedItems();
            Assert.Empty(_applicationController.MarkedItems);

            _applicationController.AddHighlightedItem(second);
            // A second add of the same highlighted item is ignored.
            _applicationController.AddHighlightedItem(second);
            Assert.Equal(new ModelBase[] { second }, _applicationController.HighlightedItems);
            _applicationController.ClearHighlightedItems();
            Assert.Empty(_applicationController.HighlightedItems);

            _applicationController.AddSelectedTransport(transport);
            // Transports are kept once too.
            _applicationController.AddSelectedTransport(transport);
            Assert.Equal(new[] { transport }, _applicationController.SelectedTransports);
            _applicationController.ClearSelectedTransports();
            Assert.Empty(_applicationController.SelectedTransports);

            _applicationController.AddSelectedItem(plate);
            _applicationController.AddMarkedItem(first);
            _applicationController.AddHighlightedItem(second);
            _applicationController.AddSelectedTransport(transport);
            // A new project empties all four lists at once.
            _applicationController.NewProject();
            Assert.Empty(_applicationController.SelectedItems);
            Assert.Empty(_applicationController.MarkedItems);
            Assert.Empty(_applicationController.HighlightedItems);
            Assert.Empty(_applicationController.SelectedTransports);
        }

        /// <summary>
        /// Writes the text as ASCII bytes into the test folder, overwriting any file of that name,
        /// and returns the full path.
        /// </summary>
        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(text));
            return path;
        }

        /// <summary>
        /// Does what the program's undoable commands do: changes the project, then tells the
        /// controller; undo puts the old value back and tells it again.
        /// </summary>
        private class ForceTipChangeCommand : CUndoableCommand
        {
            private readonly IApplicationController _applicationController;
            private readonly Project _project;
            private readonly bool _shouldNotifyParent;
            /// <summary>
            /// Captured once at construction, so every undo restores the value the project had when
            /// the command was built, however often it is redone.
            /// </summary>
            private readonly bool _oldValue;

            public ForceTipChangeCommand(IApplicationController applicationController, Project project, bool shouldNotifyParent = true)
            {
                _applicationController = applicationController;
                _project = project;
                _shouldNotifyParent = shouldNotifyParent;
                _oldValue = project.ShouldForceTipChange;
            }

            public override void Execute()
            {
                // Execute always sets true; if the old value was already true, execute and undo
                // both leave the flag true.
                SetAndNotify(true);
            }

            public override void UndoExecute()
            {
                SetAndNotify(_oldValue);
            }

            private void SetAndNotify(bool value)
            {
                _project.ShouldForceTipChange = value;
                // The project goes in a one-item list, yet the test expects the event's DataObject
                // to be the project itself; the last argument decides whether the parent is
                // notified.
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ProjectSettingsUpdated,
                                                         new List<object> { _project }, null, this, _shouldNotifyParent);
            }
        }
    }
}
