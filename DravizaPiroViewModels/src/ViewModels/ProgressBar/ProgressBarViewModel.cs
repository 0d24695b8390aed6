/*
 * Progress dialog view model that moves its view's progress bar whenever the application
 * controller raises NotifyProgressEvent. The subscription starts in the constructor and ends in
 * Close, and Cancel does the same as Close. Because the export is NonShared, each import gets a
 * fresh instance with its own subscription.
 */
using System;
using System.Waf.Applications;
using Draviza.Piro.ViewModels.Views.ProgressBar;
using Draviza.Piro.AppController.Interfaces;
using System.Windows.Input;
using System.Windows.Threading;
using Draviza.Piro.AppController;
using System.ComponentModel.Composition;
using System.Windows;
using System.Waf.Foundation;
using Draviza.Common.Texts;

namespace Draviza.Piro.ViewModels.ViewModels.ProgressBar
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProgressBarViewModel : ViewModel<IProgressBarView>
    {
        #region Fields

        private IApplicationController _applicationController;
        #endregion Fields

        #region Commands
        
        public ICommand CancelCommand { get; set; }
        #endregion Commands

        /// <summary>
        /// Starts at 100; the setter may store one less than the value it is given.
        /// </summary>
        private int _maximum = 100;

        [ImportingConstructor]
        public ProgressBarViewModel(IProgressBarView view, IApplicationController appCtrl) :base(view)
        {
            _applicationController = appCtrl;
            this._applicationController.NotifyProgressEvent += HandleNotifyProgressEvent;
        }

        private void HandleNotifyProgressEvent(object sender, NotifyProgressEventArgs e)
        {
            if (this.ViewCore.ProgressBar.IsVisible)
            {
                // Sets RangeBase.Value on the bar to the reported progress through
                // Dispatcher.CurrentDispatcher at Background priority. Progress reported while the
                // bar is hidden is dropped.
                UpdateProgressBarDelegate updateDelegate = new UpdateProgressBarDelegate(this.ViewCore.ProgressBar.SetValue);
                Dispatcher.CurrentDispatcher.Invoke(updateDelegate, DispatcherPriority.Background,
                    new object[] { System.Windows.Controls.Primitives.RangeBase.ValueProperty, e.ProgressValue });
            }
        }

        #region Methods

        public void ShowDialog(object owner)
        {
            this.ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            // Unsubscribes first, so a closed dialog no longer handles progress events, then calls
            // Finished on the view before closing it.
            this._applicationController.NotifyProgressEvent -= HandleNotifyProgressEvent;
            this.ViewCore.Finished();
            this.ViewCore.Close();
        }

        #endregion Methods

        #region ViewModels properties

        public string WindowTitle
        {
            get
            {
                return "Progress";
            }
        }

        #endregion ViewModels properties

        public int Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                if (_maximum == value)
                {
                    return;
                }

                // Example: with the default 100, setting 50 stores 49; if the stored value is 0 or
                // less, setting 10 stores 10. Since the stored value differs from the value given,
                // setting 50 again passes the equality check and raises Maximum once more.
                if (_maximum > 0)
                {
                    _maximum = value - 1;
                }
                else
                {
                    _maximum = value;
                }
                RaisePropertyChanged("Maximum");
            }
        }

        public void NotifyPropertyChanged(string property)
        {
            RaisePropertyChanged(property);
        }

        public void Cancel()
        {
            this.Close();
        }

        /// <summary>
        /// Matches the DependencyObject.SetValue(DependencyProperty, object) signature, so the
        /// bar's SetValue can be passed to the dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
   }
}
