/*
 * Hosts the ribbon shell window and connects it to the application controller taken from the
 * composition container. The constructor subscribes to the controller's data-changed and status
 * events, and the data-changed handler moves keyboard focus when the model or view is replaced. On
 * load the window size, state and render mode are read from the per-user registry key, and on
 * closing they are written back, after the robot-state and unsaved-project checks have let the
 * close go ahead. Plate gallery selections are passed to the view model's plate command.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ViewModels;
using Microsoft.Win32;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.Presentation.Views.ShellWindow
{
    using System.ComponentModel.Composition;

    using Draviza.Piro.ViewModels.Views;
    using Fluent;

   [Export(typeof(IMainWindowView))]
   public partial class MainWindow : RibbonWindow, IMainWindowView
    {        
        /// <summary>
        /// Holds the first MainWindow ever constructed; later instances do not replace it, so
        /// Instance keeps returning that first window.
        /// </summary>
        private static MainWindow _mainWindow;
        private IApplicationController _applicationController;
        private FunctionalAreaEnabledApplicationCommand _functionalAreaEnabledCommand;
        private IApplicationContext _applicationContext;
        private bool _isDisposed;
        /// <summary>
        /// Counts plate gallery selection events so that the plate command runs only on every other
        /// event; it cycles 0, 1, then back to 0.
        /// </summary>
        private int _plateSelectedEventCount;
        [Import]
        private IRobotAPI _robotApi;

        public void Show()
        {
            base.Show();
        }

        public void Activate()
        {
            base.Activate();
        }

        /// <summary>
        /// ApplicationContext.Context() must already have a composition container exporting
        /// IApplicationController, because the constructor resolves the controller from it and
        /// subscribes to its events before the window is shown.
        /// </summary>
        public MainWindow()
        {
            if (_mainWindow == null)
                _mainWindow = this;


            InitializeComponent();

            Loaded += new RoutedEventHandler(WindowLoaded);
            _applicationContext = ApplicationContext.Context();

            _applicationController = _applicationContext.CompositionContainer.GetExportedValue<IApplicationController>();
            _applicationController.NotifyDataChangedEvent += NotifyDataChangedEventHappened;

            // The command is built with the controller just resolved, so it shares that
            // controller's state.
            _functionalAreaEnabledCommand = new FunctionalAreaEnabledApplicationCommand(_applicationController);
            
            _applicationController.NotifyStatusEvent += NotifyStatusEvent;
        }

        public void Dispose()
        {
            // Finalization is suppressed because the dispose logic only does work when called
            // explicitly.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <param name="isCalledExplicitely"></param>
        protected virtual void Dispose(bool isCalledExplicitely)
        {
            // The flag makes repeated calls no-ops; any exception from Close is swallowed so that
            // the references are still cleared.
            if (!_isDisposed)
            {
                if (isCalledExplicitely)
                {
                    try
                    {
                        Close();
                    }
                    catch (Exception) {}

                    _applicationController = null;
                    _functionalAreaEnabledCommand = null;
                }

                _isDisposed = true;
            }
        }

        void IMainWindowView.Close()
        {
            base.Close();
        }

        private void NotifyStatusEvent(object sender, NotifyStatusEventArgs e)
        {
            try
            {
                StatusNotification statusNotification = e.StatusNotification;                
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }

        }

        /// <summary>
        /// Handle key down events
        /// </summary>
        /// <param name="e">Event handler args</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Whatever the base handler does, Return is then checked below.
            base.OnPreviewKeyDown(e);
            switch (e.Key)
            {
                case Key.Return:
                {
                    IInputElement eltFocused = Keyboard.FocusedElement;

                    // Return inside a data grid cell is left alone, so focus stays in the grid.
                    if (eltFocused is DataGridCell)
                    {
                        return;
                    }

                    // For any other focused element, focus goes to focusControl, taking it off the
                    // element that had it.
                    if (eltFocused != null)
                    {
                        //Set focus to another control
                        Keyboard.Focus(focusControl);
                    }
                    break;
                }
            }
        }

        private void NotifyDataChangedEventHappened(object sender, DataChangedEventArgs e)
        {
            /////<summary>During UI-Testing we don't want the automatic changing of focus from the software but it's part of the thests.</summary>
            if (ApplicationContext.Context().ItestMode)
                return;

            // Only application-level ModelReplaced or ViewReplaced hints move focus to
            // focusControl; the UIOkCancelHelpClick hint instead focuses the window itself, and
            // all other events are ignored.
            if (e.EventName == DataChangedEvents.Application && (e.Hint == DataChangedHint.ModelReplaced || e.Hint == DataChangedHint.ViewReplaced))
            {
                try
                {
                    IInputElement eltFocused = Keyboard.FocusedElement;
                    if (eltFocused != null)
                    {
                        //Set focus to another control
                        Keyboard.Focus(focusControl);
                    }
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
            }
            else if (e.EventName == DataChangedEvents.Application && e.Hint == DataChangedHint.UIOkCancelHelpClick)
            {
                 //When OK button was presed then set focus to MainWindow

                Keyboard.Focus(this);
                this.Focus();
            }
        }

        /// <summary>
        /// Reads the values that RibbonWindow_Closing writes under HKCU\&lt;RegistryRoot&gt;\UI. A
        /// missing key or value leaves the size and state from the XAML. The column and row sizes
        /// that are also stored are not read back here.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + @"\UI");
            if (key != null)
            {
                if (key.GetValue("WindowHeight") != null)
                {
                    Height = Double.Parse(key.GetValue("WindowHeight").ToString());
                }
                if (key.GetValue("WindowWidth") != null)
                {
                    Width = Double.Parse(key.GetValue("WindowWidth").ToString());
                }
                if (key.GetValue("WindowState") != null)
                {
                    // WindowState is stored as an int DWord, so the boxed value is cast straight
                    // to the enum.
                    WindowState = (WindowState) key.GetValue("WindowState");
                }
                if (key.GetValue("UseGraphicCardAcceleration") != null)
                {
                    // The flag is stored as a string such as "True", hence Boolean.Parse.
                    UseGraphicCardAcceleration = Boolean.Parse(key.GetValue("UseGraphicCardAcceleration").ToString());
                }
            }
        }

        public bool UseGraphicCardAcceleration
        {
            get
            {
                // Before the window has an HwndSource, for example before it is shown, the getter
                // reports false.
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                if (source != null)
                {
                    HwndTarget target = source.CompositionTarget;
                    return !(target.RenderMode == RenderMode.SoftwareOnly);
                }
                return false;
            }

            set
            {
                // The setter needs the window's HwndSource to exist, which is why it is called
                // only from the Loaded handler.
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                HwndTarget target = source.CompositionTarget;
                if (value)
                {
                    target.RenderMode = RenderMode.Default;
                }
                else
                {
                    target.RenderMode = RenderMode.SoftwareOnly;
                }
                // The choice is also passed to the controller, so other parts see the same render
                // mode setting.
                _applicationController.ShouldUseGraphicCardAcceleration = value;
            }
        }

        public static MainWindow Instance
        {
            get
            {
                return _mainWindow;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: notify a model replacement, refuse to close while the
        /// robot is busy, ask about unsaved changes, then save the UI parameters and the layout.
        /// IsShuttingDown is set only when no step cancelled the close. An exception shows an error
        /// dialog without cancelling the close, and IsShuttingDown then stays unset.
        /// </summary>
        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                ///<summary>During UI-Testing we don't want the automatic teset data source selection.</summary>
                if (!ApplicationContext.Context().ItestMode)
                {
                    this._applicationController.NotifyDataChanged(DataChangedEvents.Application, DataChangedHint.ModelReplaced,
                        null, null, this, false);
                }

                // While a run, pause, stop or UV program is under way the window stays open and
                // nothing is saved.
                if (!_applicationController.IsEnabledForCurrentRobotState)
                {
                    // The warning text comes from the "MainWindow" module texts and uses its key
                    // as the fallback text.
                    ModuleTextsCache cache = new ModuleTextsCache("Piro", "MainWindow");
                    _applicationController.ShowWarningMessageDialog(cache.GetText("UnableToExitRobotIsRunning", "UnableToExitRobotIsRunning"), false);
                    e.Cancel = true;
                    return;
                }

                if (DataContext is MainWindowViewModel)
                {
                    // A false result (Cancel chosen, or the save did not complete) keeps the
                    // window open.
                    if (CheckSaveProject())
                    {
                        (DataContext as MainWindowViewModel).OnWindowClosing();
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                _applicationController.NotifyStatus(StatusNotification.SaveUIParameters, new StatusNotificationObjectBase());

                int windowState;

                // Store a minimized window as normal
                windowState = (int)WindowState;
                // WindowState.Minimized is 1 and Normal is 0, so a minimized window is stored as
                // normal and does not reopen minimized; Maximized (2) is kept.
                if (windowState == 1)
                {
                    windowState = 0;
                }

                // These are the raw Width/Height values of the layout's grid columns and rows.
                double treeColumnWidth = treeColumn.Width.Value;
                double platesColumnWidth = platesColumn.Width.Value;
                double treeRowHeight = treeRow.Height.Value;
                double detailRowHeight = detailRow.Height.Value;
                double windowHeight = Height;
                double windowWidth = Width;

                RegistryKey key = Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + @"\UI");
                key.SetValue("TreeColumnWidth", treeColumnWidth, RegistryValueKind.DWord);
                key.SetValue("PlatesColumnWidth", platesColumnWidth, RegistryValueKind.DWord);
                key.SetValue("TreeRowHeight", treeRowHeight, RegistryValueKind.DWord);
                key.SetValue("DetailRowHeight", detailRowHeight, RegistryValueKind.DWord);
                key.SetValue("WindowHeight", windowHeight, RegistryValueKind.DWord);
                key.SetValue("WindowWidth", windowWidth, RegistryValueKind.DWord);
                key.SetValue("WindowState", windowState, RegistryValueKind.DWord);
                key.SetValue("UseGraphicCardAcceleration", UseGraphicCardAcceleration, RegistryValueKind.String);
                _applicationController.IsShuttingDown = true;
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true when closing may continue. Nothing to ask happens when there are no changes
        /// or in test mode. Yes saves and then checks the result, Cancel returns false, and No
        /// returns true without saving.
        /// </summary>
        private bool CheckSaveProject()
        {
            if (!_applicationController.HasChanged || _applicationContext.ItestMode)
                return true;

            ModuleTextsCache cache = new ModuleTextsCache("Piro", "OpenProjectApplicationCommand");
            string messageBoxText = cache.GetText("SaveChanges", "Do you want to save changes?");
            var result = MessageBox.Show(messageBoxText, ApplicationInfo.ProductName, MessageBoxButton.YesNoCancel,
                                     MessageBoxImage.Question, MessageBoxResult.Yes);
            if (result == MessageBoxResult.Yes)
            {
                SaveProjectApplicationCommand command = new SaveProjectApplicationCommand(_applicationController);
                // For a project whose location ends with the template file type, for example
                // "x.TPL" lower-cased to "x.tpl", the command gets "SaveTemplate". Otherwise it
                // gets the location, which may be null for a project never saved.
                command.Execute(_applicationController.GetCurrentProject().ProjectLocation != null && _applicationController.GetCurrentProject().ProjectLocation.ToLower().EndsWith(BrandingService.Branding.TemplateFileType) ? "SaveTemplate" : _applicationController.GetCurrentProject().ProjectLocation);

                // Check if project was saved
                if (String.IsNullOrEmpty(_applicationController.GetCurrentProject().ProjectLocation) ||
                    _applicationController.HasChanged)
                    return false;
            }

            if (result == MessageBoxResult.Cancel)
            {
                return false;
            }

            return true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            // The hyperlink's URI is handed to the shell, which opens it with the associated
            // program.
            if (hyperlink != null) 
                System.Diagnostics.Process.Start(hyperlink.NavigateUri.ToString());
        }
        
        /// <summary>
        /// This hides FrameworkElement.DataContext rather than overriding it, so the extra steps
        /// run only when the property is set through a MainWindow-typed reference.
        /// </summary>
        public object DataContext
        {
            get { return base.DataContext; }
            set
            {
                base.DataContext = value;
                ApplicationContext ac = ApplicationContext.Context();
                ///<summary>During UI-Testing we don't want the automatic teset data source selection.</summary>
                if (!ac.ItestMode)
                {
                    // Outside test mode, a MainWindowViewModel context gets OnWindowLoading. The
                    // ribbon application menu is then bound to the instance resolved from the
                    // application context, not necessarily this DataContext.
                    if (DataContext is MainWindowViewModel)
                    {
                        ((MainWindowViewModel)this.DataContext).OnWindowLoading();

                        ribbonApplicationMenu.DataContext = ac.GetInstance<MainWindowViewModel>();
                    }
                }
            }
        }

        private void plateGallery_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void rbbRibbon_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

        }

        private void plateGallery_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, such as one caused by the item resets below, does not count
            // toward the counter.
            if (plateGallery.SelectedItem == null)
                return;

            // Trace: the first event runs the command and sets the count to 1; the second skips it
            // and reaches 2, which resets it to 0; the third runs the command again.
            if (_plateSelectedEventCount == 0)
                (DataContext as MainWindowViewModel).PlateSelectedCommand.Execute(plateGallery.SelectedItem);

            _plateSelectedEventCount++;

            // one time execute only...
            if (_plateSelectedEventCount == 2)
                _plateSelectedEventCount = 0;

            // Mini-HACK: to avoid that the GalleryItem keeps the highlight colors when it is still selected
            int x = plateGallery.Items.Count;
            // Every generated container has IsSelected cleared so that no item keeps its selected
            // look.
            for (int i = 0; i < x; i++)
            {
                GalleryItem l_galleryItem = plateGallery.ItemContainerGenerator.ContainerFromIndex(i) as GalleryItem;
                l_galleryItem.IsSelected = false;
            }

            // Marking the event handled stops it from bubbling to ancestor handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Any mouse press on the ribbon moves keyboard focus to focusControl; failures are ignored
        /// so the ribbon click still proceeds.
        /// </summary>
        private void rbbRibbon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                IInputElement eltFocused = Keyboard.FocusedElement;
                if (eltFocused != null)
                {
                    //Set focus to another control
                    Keyboard.Focus(focusControl);
                }
            }
            catch (Exception)
            {}
        }

        private void OpenUserManualClick(object sender, RoutedEventArgs e)
        {
            // The manual is expected at Help\Help_9.pdf under the application's base directory and
            // is opened through the shell with the program associated with PDF files.
            string helpFile = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + "Help" + Path.DirectorySeparatorChar + "Help_9.pdf";
            System.Diagnostics.Process.Start(helpFile);
        }
        
    }
}
