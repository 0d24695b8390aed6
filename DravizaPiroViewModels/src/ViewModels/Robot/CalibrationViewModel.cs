using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    /// <summary>
    /// The calibration dialog: the robot is moved step by step from the calibration point, and
    /// the offsets it was moved by are saved as the new calibration position. The offsets are kept
    /// only by the move command; this view model shows them in mm, and saving reads them here.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class CalibrationViewModel : ViewModel<ICalibrationView>
    {
        private const double UmPerMm = 1000.0;

        private readonly RobotCalibrationMoveOffsetAppCmd _moveOffsetCommand;
        private bool _isAtLeastOneAxisChanged;
        private bool _isCalibrationPositionReached;

        [ImportingConstructor]
        public CalibrationViewModel(ICalibrationView view, IApplicationController appCtrl) : base(view)
        {
            _moveOffsetCommand = new RobotCalibrationMoveOffsetAppCmd(appCtrl, this);
            SaveSettingsCommand = new RobotCalibrationSaveSettingsAppCmd(appCtrl, this);
            CancelCommand = new DelegateCommand(Close);
        }

        /// <summary>
        /// Moves by one step; the parameter names the axis and direction, e.g. "x+".
        /// </summary>
        public ICommand MoveOffsetCommand
        {
            get { return _moveOffsetCommand; }
        }

        public ICommand SaveSettingsCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public double XOffsetMm
        {
            get { return _moveOffsetCommand.XOffset / UmPerMm; }
        }

        public double YOffsetMm
        {
            get { return _moveOffsetCommand.YOffset / UmPerMm; }
        }

        public double ZOffsetMm
        {
            get { return _moveOffsetCommand.ZOffset / UmPerMm; }
        }

        public bool IsAtLeastOneAxisChanged
        {
            get { return _isAtLeastOneAxisChanged; }
            set
            {
                _isAtLeastOneAxisChanged = value;
                RaisePropertyChanged("IsAtLeastOneAxisChanged");
            }
        }

        public bool IsCalibrationPositionReached
        {
            get { return _isCalibrationPositionReached; }
            set
            {
                _isCalibrationPositionReached = value;
                RaisePropertyChanged("IsCalibrationPositionReached");
            }
        }

        /// <summary>
        /// A position can be saved once the robot stands at the calibration point moved by an offset.
        /// </summary>
        public bool CanSaveCalibrationPosition
        {
            get { return _isCalibrationPositionReached && _isAtLeastOneAxisChanged; }
        }

        public void NotifyOffsetPropertiesChanged()
        {
            RaisePropertyChanged("XOffsetMm");
            RaisePropertyChanged("YOffsetMm");
            RaisePropertyChanged("ZOffsetMm");
        }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            ViewCore.Close();
        }
    }
}
