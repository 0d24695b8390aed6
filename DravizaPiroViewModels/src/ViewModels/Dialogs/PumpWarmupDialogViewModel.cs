/*
 * Runs the pump reference move five times on a background thread while a dialog shows the
 * progress. When the cycle ends without cancellation, the worker closes the dialog through the UI
 * thread's dispatcher. CancelPumpWarmupCycle only sets a flag, which the loop checks before each
 * run. A failure in a run is reported through the controller's error dialog and ends the cycle.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Waf.Applications;
using System.Windows.Input;
using System.Windows.Threading;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox;
using Draviza.Piro.ViewModels.Views.Dialogs;

namespace Draviza.Piro.ViewModels.ViewModels.Dialogs
{
    /// <summary>
    /// Warms the pump up by running it to its reference several times, showing the progress; the
    /// dialog closes when the cycle ends, Cancel stops it after the current run.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class PumpWarmupDialogViewModel : ViewModel<IPumpWarmupDialogView>
    {
        private const int WarmupRuns = 5;

        private readonly IApplicationController _applicationController;
        private readonly IRobotAPI _robotApi;
        /// <summary>
        /// Written by the cancel command and read by the worker thread; volatile makes the worker
        /// see the change.
        /// </summary>
        private volatile bool _isCancelled;
        private int _progress;

        [ImportingConstructor]
        public PumpWarmupDialogViewModel(IPumpWarmupDialogView view, IApplicationController appCtrl, IRobotAPI robotApi) : base(view)
        {
            _applicationController = appCtrl;
            _robotApi = robotApi;
            CancelCommand = new PumpWarmupDialogCancelAppCmd(this);
        }

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// The share of the cycle done, in percent.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            private set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public void ShowDialog(object owner)
        {
            // Taken on the calling thread before the worker starts, so the worker can post Close
            // back to that thread.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            new Thread(() =>
            {
                RunWarmupCycle();
                // After a cancel, the worker does not close the dialog.
                if (!_isCancelled)
                {
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(Close));
                }
            }) { IsBackground = true }.Start();
            ViewCore.ShowDialog(owner);
        }

        public void CancelPumpWarmupCycle()
        {
            _isCancelled = true;
        }

        public void Close()
        {
            ViewCore.Close();
        }

        private void RunWarmupCycle()
        {
            try
            {
                for (int run = 1; run <= WarmupRuns && !_isCancelled; run++)
                {
                    _robotApi.PumpReference();
                    // Progress is an integer percent set after each finished run: run 3 gives 3 *
                    // 100 / 5 = 60, and the last run gives 100. The change is raised on the worker
                    // thread.
                    Progress = run * 100 / WarmupRuns;
                }
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
