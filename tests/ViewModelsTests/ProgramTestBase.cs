using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Reports;
using Draviza.Piro.RobotService.Gateway.Interface.Messaging;
using Draviza.Piro.RobotService.RobotExecution;
using Draviza.Piro.ViewModels.Controllers;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.Tests
{
    /// <summary>
    /// The program composed by MEF from the catalogues App.SetupMefContainer uses (the view models,
    /// the controller and its services, the robot service with the simulator as the gateway, the
    /// reports, the WAF stand-in), started as App does: UseCaseController.Initialize. The windows are
    /// the test's: a main window that records being shown, a file dialog that answers with the file the
    /// test names, and the dialogs each test hands in. A folder of its own takes the files.
    /// </summary>
    public abstract class ProgramTestBase : IDisposable
    {
        protected readonly CompositionContainer _container;
        protected readonly IApplicationController _controller;
        protected readonly MainWindow _mainWindow = new MainWindow();
        protected readonly FileDialog _fileDialog = new FileDialog();
        protected readonly List<string> _errors = new List<string>();
        protected readonly List<string> _warnings = new List<string>();
        protected readonly string _folder;

        private static readonly Lazy<List<Type[]>> Types = new Lazy<List<Type[]>>(() => new[] { typeof(ApplicationController).Assembly,
            typeof(Project).Assembly, typeof(Controller).Assembly, typeof(UseCaseController).Assembly, typeof(PreRunReport).Assembly,
            typeof(RobotExecutionHandler).Assembly, typeof(RobotSimulator.SimulatedRobot).Assembly }.Select(LoadableTypes).ToList());

        static ProgramTestBase()
        {
            // WPF's Application registers the pack:// scheme the view models' icons use.
            PackUriHelper.UriSchemePack.ToString();
        }

        /// <param name="plugins">Assemblies a test adds, as App adds the filter plug-ins.</param>
        protected ProgramTestBase(params Assembly[] plugins)
        {
            var catalog = new AggregateCatalog(Types.Value.Concat(plugins.Select(LoadableTypes)).Select(types => new TypeCatalog(types)));
            // The program's file dialogs are WPF's: the test's stands in their place.
            _container = new CompositionContainer(catalog.Filter(part => !part.ExportDefinitions.Any(
                export => export.ContractName == AttributedModelServices.GetContractName(typeof(IFileDialogService)))), true);
            ApplicationContext.Context().CompositionContainer = _container;
            // The editing commands' shared RobotStateToUIBehavior keeps the controller it first finds:
            // this test's, as the program's is its one controller.
            typeof(RobotStateToUIBehavior).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var batch = new CompositionBatch();
            batch.AddExportedValue(_container);
            batch.AddExportedValue<IMainWindowView>(_mainWindow);
            batch.AddExportedValue<IFileDialogService>(_fileDialog);
            _container.Compose(batch);
            // The simulator, as App.config says: once a project is loaded (HttpUtility.HtmlDecode of its
            // remark), Mono's System.Web leaves ConfigurationManager without the app settings, so
            // containers made after that would find no gateway named.
            _container.GetExportedValue<IMessagingGatewayRegistry>().ActiveGatewayName = "RobotSimulator";
            _controller = _container.GetExportedValue<IApplicationController>();
            _container.GetExportedValue<UseCaseController>().Initialize();
            // Errors and warnings are kept, not shown: a test says which it expects.
            _controller.ShowErrorMessageDialogCommand = new DelegateCommand(info => _errors.Add(((ErrorMessageDialogInfo)info).Message + " " + ((ErrorMessageDialogInfo)info).Exception), null);
            _controller.ShowWarningMessageDialogCommand = new DelegateCommand(info => _warnings.Add(((WarningMessageDialogInfo)info).Message), null);
            _folder = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Saves the project to the test's folder and opens it as the program does; it is then the
        /// controller's current project.
        /// </summary>
        protected Project Open(Project project)
        {
            string path = Path.Combine(_folder, "Setup.piro");
            _container.GetExportedValue<IProjectService>().SaveProject(project, path);
            _controller.LoadProject(path);
            return _controller.GetCurrentProject();
        }

        /// <summary>
        /// The answer of the next message boxes (Mono's stand-in keeps it in MessageBox.Answer).
        /// </summary>
        protected static void AnswerMessageBox(string answer)
        {
            FieldInfo field = Type.GetType("System.Windows.MessageBox, PresentationFramework").GetField("Answer");
            field.SetValue(null, Enum.Parse(field.FieldType, answer));
        }

        /// <summary>
        /// The types of the assembly that load here: under Mono, those on WPF's drawing and control
        /// classes (the deck drawing, the context menus) do not, and stay out of the catalogue.
        /// </summary>
        internal static Type[] LoadableTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types;
            }
            return types.Where(type =>
            {
                try
                {
                    return type != null && new TypeCatalog(type).Parts.All(part => part.ExportDefinitions.Count() + part.ImportDefinitions.Count() >= 0);
                }
                catch (TypeLoadException)
                {
                    return false;
                }
            }).ToArray();
        }

        public void Dispose()
        {
            _controller.NewProject();
            _container.Dispose();
            Directory.Delete(_folder, true);
        }

        public class MainWindow : IMainWindowView
        {
            public object DataContext { get; set; }

            public bool IsShown { get; private set; }

            public bool UseGraphicCardAcceleration { get; set; }

            public void Show()
            {
                IsShown = true;
            }

            public void Close()
            {
            }

            public void Activate()
            {
            }
        }

        /// <summary>
        /// Answers each file dialog with FileName (none where it is null), of the type asked for first.
        /// </summary>
        public class FileDialog : IFileDialogService
        {
            public string FileName { get; set; }

            public FileDialogResult ShowOpenFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, bool isTemplate)
            {
                return Answer(fileTypes, defaultFileType);
            }

            public FileDialogResult ShowSaveFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, bool isTemplate, bool shouldShowOverwriteDialog)
            {
                return Answer(fileTypes, defaultFileType);
            }

            public string LastInitialDirectory()
            {
                return Path.GetDirectoryName(FileName);
            }

            private FileDialogResult Answer(IEnumerable<FileType> fileTypes, FileType defaultFileType)
            {
                if (FileName == null)
                {
                    return new FileDialogResult();
                }
                foreach (FileType type in fileTypes)
                {
                    return new FileDialogResult(FileName, defaultFileType ?? type);
                }
                return new FileDialogResult(FileName, defaultFileType);
            }
        }
    }
}
