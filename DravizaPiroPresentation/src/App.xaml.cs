/*
 * Starts the WPF application as a single instance. Main runs the app only when this process is the
 * first to claim the unique name, and later launches pass their command-line arguments to
 * SignalExternalCommandLineArgs on the running instance. OnStartup builds a MEF composition
 * container from fixed assemblies plus optional filter plug-in folders. It stores the container in
 * the shared ApplicationContext and hands control to the UseCaseController with any file path from
 * the command line. A background thread deletes old log files, and the running version is logged.
 * The save prompts reach the application controller through that shared container, so they depend
 * on SetupMefContainer having run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using Draviza.Common.MEFCustomCatalog;
using Draviza.Common.Services;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController;
using Draviza.Piro.Domain;
using Draviza.Piro.Reports;
using Draviza.Piro.RobotService;
using Draviza.Piro.StandardExportFilters.TextExportFilter;
using Draviza.Piro.StandardImportFilters.TextImportFilter;
using Draviza.Piro.ViewModels;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.Controllers;
using Draviza.Piro.ViewModels.Services;
using Draviza.Piro.ViewModels.ViewModels;
using Microsoft.Win32;

namespace Draviza.Piro.Presentation
{
	/// <summary>
	/// Interaction logic for App.
	/// </summary>
	public partial class App : ISingleInstanceApp 
	{
		/// <summary>
		/// Processes that use the same name count as one application, so a second launch defers to
		/// the first. Changing the value makes the check treat them as separate applications.
		/// </summary>
		private const string Unique = "Brivetia_LTF_Piro_2";

		/// <summary>
		/// Created in SetupMefContainer, also published through ApplicationContext, and disposed in
		/// OnExit.
		/// </summary>
		private CompositionContainer container;
		private Logger _logger;

		[STAThread]
		public static void Main()
		{
			// In a second process this returns false, so no App is created; that launch's
			// arguments are delivered to the first instance instead.
			if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
			{
				try
				{
					var application = new App();
					application.InitializeComponent();
					application.Run();
				}
				catch (Exception ex)
				{
					// A new logger is built here because the instance field _logger is only
					// assigned in OnStartup.
					Logger logger = new Logger("App.xaml.cs");
					logger.ErrorException(ex.Message, ex);
				}
				finally
				{
					// Releases the single-instance claim whether Run returned or threw, so a later
					// launch can become the first instance.
					SingleInstance<App>.Cleanup();
				}
			}
		}


		static App()
		{
			// Runs once before any element exists, so WPF binding and formatting use the current
			// culture's language for every FrameworkElement.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
					new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(
							System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
		}

		/// <summary>
		/// Calls to this method are removed from builds without the DEBUG symbol; in DEBUG it
		/// limits binding trace output to errors.
		/// </summary>
		[Conditional("DEBUG")]
		internal static void SuppressFalseDataBindingTraceEvents()
		{
			PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Error;
		}

		private void SetupMefContainer()
		{
			// Registered before composition, so exceptions raised while composing or running the
			// use-case controller on the dispatcher are logged by the handler below.
			Current.DispatcherUnhandledException += PiroDispatcherUnhandledException;

			string directory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			// The translation file is added before the stored language is read, so
			// CurrentLanguageID selects among the loaded texts.
			TextManager.GetInstance().AddTranslationFile(directory + @"\Languages\Languages.xml", "Piro");

			RegistryKey key = Registry.CurrentUser.OpenSubKey(Draviza.Piro.AppController.Services.BrandingService.Branding.RegistryRoot + @"\Settings");
			if (key != null)
			{
				// Falls back to the current ID when the value is absent; the cast expects an
				// integer value under the branding's Settings key.
				TextManager.GetInstance().CurrentLanguageID = (int)key.GetValue("LanguageID", TextManager.GetInstance().CurrentLanguageID);
			}

			// Every source is wrapped in CustomCatalog before aggregation, and the container
			// resolves parts across all of them together.
			var catalog = new AggregateCatalog();
			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(typeof(Controller).Assembly)));
			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(System.Reflection.Assembly.GetExecutingAssembly())));

			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(typeof(Draviza.Piro.AppController.ApplicationController).Assembly)));
			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(typeof(UseCaseController).Assembly)));
			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(typeof(PositionXYZ).Assembly)));

			// Reports
			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(typeof(PreRunReport).Assembly)));

			// The robot device behind the messaging gateway: here the simulator the app config names.
			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(typeof(RobotSimulator.SimulatedRobot).Assembly)));

			// Plug-in folders next to the executable are optional and scanned only if present.
			// Only DLLs whose names end in ImportFilter or ExportFilter are loaded from them.
			if (Directory.Exists(directory + @"\SampleImportFilters"))
			{
				catalog.Catalogs.Add(new CustomCatalog(new DirectoryCatalog(directory + @"\SampleImportFilters", "*ImportFilter.dll")));
			}

			if (Directory.Exists(directory + @"\ImportFilters"))
			{
				catalog.Catalogs.Add(new CustomCatalog(new DirectoryCatalog(directory + @"\ImportFilters", "*ImportFilter.dll")));
			}

			if (Directory.Exists(directory + @"\ReactionExportFilters"))
			{
				catalog.Catalogs.Add(new CustomCatalog(new DirectoryCatalog(directory + @"\ReactionExportFilters", "*ExportFilter.dll")));
			}

			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(typeof(CsvSampleImportFilter).Assembly)));

			catalog.Catalogs.Add(new CustomCatalog(new AssemblyCatalog(typeof(CSVExportFilter).Assembly)));

			// The true argument requests a thread-safe container.
			container = new CompositionContainer(catalog, true);

			// Exports the container as a value of itself, so composed parts can import the
			// CompositionContainer.
			var batch = new CompositionBatch();
			batch.AddExportedValue(container);
			container.Compose(batch);

			// Stored globally so code outside composition, such as the session-ending and
			// single-instance handlers below, can resolve exports.
			ApplicationContext context = ApplicationContext.Context();
			context.CompositionContainer = container;

			UseCaseController useCaseController;
			useCaseController = container.GetExportedValue<UseCaseController>();
			// Initialize must come before Run; Run receives an empty string when no file path was
			// passed.
			useCaseController.Initialize();
			
			String filePath = "";
			// Index 0 is the executable itself, so index 1 is the first real argument, such as a
			// project file opened from the shell.
			if (System.Environment.GetCommandLineArgs().Length > 1)
			{
				filePath = System.Environment.GetCommandLineArgs()[1];
			}
			useCaseController.Run(filePath);
		}

		protected override void OnStartup(StartupEventArgs e)
		{


			// In ITest mode normal startup must not happen, and throwing stops it before any
			// composition.
			if (ApplicationContext.Context().ItestMode)
			{
				System.InvalidOperationException ex = new System.InvalidOperationException("OnStartup called in ITest mode!");
				throw ex;
			}

			_logger = new Logger(this, "App");

			SetupMefContainer();

			// A background thread does not keep the process alive at exit, so an unfinished
			// cleanup is simply abandoned.
			Thread cleanupThread = new Thread(this.CleanupApplicationLogs);
			cleanupThread.IsBackground = true;
			cleanupThread.Start();

			base.OnStartup(e);

			#region log software version

			AppDomain currentDomain = AppDomain.CurrentDomain;
			Assembly[] assems = currentDomain.GetAssemblies();

			// Picks the first loaded assembly whose name matches the branding's assembly name.
			// With Major 1, Minor 2, Build 34 and Revision 5, the log line reads version
			// 01.02.0034 Build: 5.
			IEnumerable<Assembly> assemblies = (from a in assems
												where a.GetName().Name.Equals(Draviza.Piro.AppController.Services.BrandingService.Branding.AssemblyName)
												select a);
			String major = assemblies.ElementAt(0).GetName().Version.Major.ToString("00");
			String minor = assemblies.ElementAt(0).GetName().Version.Minor.ToString("00");
			String revision = assemblies.ElementAt(0).GetName().Version.Revision.ToString();
			String build = assemblies.ElementAt(0).GetName().Version.Build.ToString("0000");

			String info = "Starting " + Draviza.Piro.AppController.Services.BrandingService.Branding.CapitalProductName +" Software version: " + major + "." + minor + "." + build + " Build: " + revision;
			_logger.Info(info);

			#endregion log software version

		}

		protected override void OnExit(ExitEventArgs e)
		{
			DetailTransportsListViewModel detailTransportsListViewModel = this.container.GetExportedValue<DetailTransportsListViewModel>();
			detailTransportsListViewModel.Dispose();

			if (container != null)
			{
				container.Dispose();
			}

			base.OnExit(e);
		}

		private void PiroDispatcherUnhandledException(Object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{

			_logger.Error("UnhandledException happened: " + e.Exception.Message);
			_logger.Error(e.Exception.StackTrace);
			// Marking the exception handled keeps the application running after it is logged.
			e.Handled = true;
		}

		private void CleanupApplicationLogs()
		{
			Logger logger = new Logger(this, "App");
			try
			{

				String appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				// LogfileDir is joined by plain concatenation, so it has to begin with a separator
				// to form a valid path.
				String logFilePath = appDataPath + Draviza.Piro.AppController.Services.BrandingService.Branding.LogfileDir;

				String[] logFiles = Directory.GetFiles(logFilePath, "*.log", SearchOption.AllDirectories);
				foreach (String file in logFiles)
				{
					DateTime creation = File.GetCreationTime(file);
					TimeSpan diff = DateTime.Now - creation;
					// Days counts whole days, so a file created 14 days and 23 hours ago is kept;
					// deletion starts at 15 full days.
					if (diff.Days > 14)
					{
						File.Delete(file);
					}
				}

			}
			catch (Exception e)
			{
				// Any exception, for example a missing log folder, ends the loop for all remaining
				// files and is only logged.
				logger.Error("Error while cleaning up application logfile: " + e.Message + "\n" + e.StackTrace);
			}
		}

		private void Piro_SessionEnding(object sender, SessionEndingCancelEventArgs e)
		{

			try
			{
				ApplicationContext context = ApplicationContext.Context();

				ModuleTextsCache textsFileCache = new ModuleTextsCache("Piro", "Application");
				var applicationController =
						context.CompositionContainer.GetExportedValue<AppController.Interfaces.IApplicationController>();
				if (applicationController.HasChanged)
				{
					var result = MessageBox.Show(textsFileCache.GetText("AskSaveChangesText", "Do you want to save changes?"),
							ApplicationInfo.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

					if (result == MessageBoxResult.Yes)
					{
						var command = new SaveProjectApplicationCommand(applicationController);
						// The save runs only if the command allows it; otherwise the changes are
						// dropped without saving.
						if (command.CanExecute(null))
						{
							command.Execute(null);
						}
					}

					// Cleared whether or not the user saved, so this handler reports the changes
					// only once.
					applicationController.HasChanged = false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception happened:\n" + ex.Message + "\n" + ex.StackTrace);
			}
			finally
			{
				// Unsubscribes after the first session-end event, so the prompt appears at most
				// once.
				this.SessionEnding -= Piro_SessionEnding;
			}
		}

		#region ISingleInstanceApp Members

		public bool SignalExternalCommandLineArgs(IList<String> args)
		{

			// The existing window is brought forward on every call, even when no file argument
			// came along.
			MainWindow.Activate();

			// args[0] belongs to the second launch's executable, so a project path is present only
			// from index 1.
			if (args.Count > 1)
			{
				ApplicationContext context = ApplicationContext.Context();
				AppController.Interfaces.IApplicationController applicationController = context.CompositionContainer.GetExportedValue<AppController.Interfaces.IApplicationController>();

				// Loading is refused while the robot is past Unplanned or its start pop-up is
				// shown. Returning true still reports the arguments as handled.
				if (applicationController.RobotState != RobotState.Unplanned ||
						applicationController.IsShowingRobotStartPopUp)
				{
					ModuleTexts moduleTexts = new ModuleTexts("Piro", "Application");
					String message = moduleTexts.GetText("File.UnableToLoadProject.RobotRunning",
							"Unable to load selected project because " +
							"the software is currently in a state which does not allow loading of projects.");
					applicationController.ShowWarningMessageDialog(message, false);

					return true;
				}

				// Verify what to do with the latest project
				if (CheckSaveProject(applicationController) != true)
				{
					return true;
				}

				// For some reason, a new window is not opening. So we need to tell application controller to
				// load the new project and ask MainWindow to reload itself.
				applicationController.LoadProject(args[1]);
			}

			return true;
		}

		#endregion ISingleInstanceApp Members

		/// <summary>
		/// Checks if current project hasn't been saved. If so, shows a dialog with options.
		/// </summary>
		/// <returns>True if there are no unsaved changes, if user doesn't want to save them
		/// or if they were just saved. False if user chose to save and the save failed. Null if user
		/// cancelled the operation</returns>
		private Boolean? CheckSaveProject(AppController.Interfaces.IApplicationController applicationController)
		{
			if (!applicationController.HasChanged)
			{
				return true;
			}

			ModuleTextsCache textsFileCache = new ModuleTextsCache("Piro", "MainWindow");
			String saveChangesText = textsFileCache.GetText("SaveChanges", "Do you want to save changes?");

			MessageBoxResult result = MessageBox.Show(saveChangesText,
					ApplicationInfo.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
					MessageBoxResult.Yes);

			if (result == MessageBoxResult.Yes)
			{
				var command = new SaveProjectApplicationCommand(applicationController);
				// Success is judged from state after the save. An empty ProjectLocation or a
				// HasChanged still true means nothing was saved, which gives false.
				command.Execute(applicationController.GetCurrentProject().ProjectLocation);
				if (String.IsNullOrEmpty(applicationController.GetCurrentProject().ProjectLocation) ||
					applicationController.HasChanged)
				{
					return false;
				}
			}

			// Answering No falls through to true, so the caller goes ahead and the unsaved changes
			// are left behind.
			if (result == MessageBoxResult.Cancel)
			{
				return null;
			}

			return true;
		}
	}
}
