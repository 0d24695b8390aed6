using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    /// <summary>
    /// Asks for the service code that opens the calibration dialog.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class CalibrationEnterServiceCodeViewModel : ViewModel<ICalibrationEnterServiceCodeView>
    {
        private readonly IApplicationController _applicationController;
        /// <summary>
        /// Texts are looked up under the module "Piro" and this class's name.
        /// </summary>
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "CalibrationEnterServiceCodeViewModel");
        /// <summary>
        /// Kept so the calibration dialog opens over the same owner after this dialog has closed.
        /// The NonShared policy gives each import a new instance, so the owner does not carry over.
        /// </summary>
        private object _owner;

        [ImportingConstructor]
        public CalibrationEnterServiceCodeViewModel(ICalibrationEnterServiceCodeView view, IApplicationController appCtrl) : base(view)
        {
            _applicationController = appCtrl;
            OkCommand = new DelegateCommand(OpenCalibration);
            CancelCommand = new DelegateCommand(Close);
        }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public string ServiceCode { get; set; }

        /// <summary>
        /// No service code is known to the program, so the check cannot verify an entry and refuses
        /// every one.
        /// </summary>
        public bool IsServiceCodeValid
        {
            get { return false; }
        }

        public void ShowDialog(object owner)
        {
            _owner = owner;
            ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            ViewCore.Close();
        }

        private void OpenCalibration()
        {
            // A refused code leaves this dialog open with its entry, so the user can try again.
            if (!IsServiceCodeValid)
            {
                _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("InvalidServiceCode", "The service code you have entered is invalid."));
                return;
            }
            // This dialog closes first, so it is gone before the calibration dialog shows over the
            // owner.
            Close();
            ApplicationContext.Context().GetInstance<CalibrationViewModel>().ShowDialog(_owner);
        }
    }
}
