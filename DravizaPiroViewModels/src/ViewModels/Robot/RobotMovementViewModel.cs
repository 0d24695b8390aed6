using System;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    /// <summary>
    /// Moves the robot head by hand: setting a position (in µm) moves the robot there. The dialog
    /// starts at the head's current position, and closing it sends the head to its reference.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class RobotMovementViewModel : ViewModel<IRobotMovementView>
    {
        private readonly IApplicationController _applicationController;
        private readonly IRobotAPI _robotApi;
        /// <summary>
        /// Cached axis positions in µm. They change only in ShowDialog, when connected, and after a
        /// move succeeds.
        /// </summary>
        private int _robotXPos;
        private int _robotYPos;
        private int _robotZPos;

        [ImportingConstructor]
        public RobotMovementViewModel(IRobotMovementView view, IApplicationController appCtrl, IRobotAPI robotApi) : base(view)
        {
            _applicationController = appCtrl;
            _robotApi = robotApi;
            // 1000 µm, so one jog moves 1 mm.
            StepSize = 1000;
            MoveOffsetCommand = new RobotMovementMoveOffsetAppCmd(appCtrl, robotApi, this);
            CloseCommand = new RobotMovementCloseAppCmd(appCtrl, this);
        }

        public ICommand MoveOffsetCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// The distance of one jog, in µm.
        /// </summary>
        public int StepSize { get; set; }

        public int RobotXPos
        {
            get { return _robotXPos; }
            // The other two axes keep their cached values, so setting X and then Y makes two
            // separate moves.
            set { MoveTo(value, _robotYPos, _robotZPos); }
        }

        public int RobotYPos
        {
            get { return _robotYPos; }
            set { MoveTo(_robotXPos, value, _robotZPos); }
        }

        public int RobotZPos
        {
            get { return _robotZPos; }
            set { MoveTo(_robotXPos, _robotYPos, value); }
        }

        public void ShowDialog(object owner)
        {
            // When not connected, the cached positions stay as they were. A new instance starts
            // them at 0.
            if (_robotApi.IsConnected)
            {
                _robotXPos = _robotApi.GetCurrentXAxisPosition();
                _robotYPos = _robotApi.GetCurrentYAxisPosition();
                _robotZPos = _robotApi.GetCurrentZAxisPosition();
            }
            ViewCore.ShowDialog(owner);
        }

        public void CleanUp()
        {
            // Does nothing when disconnected, so the head is not sent to its reference in that
            // case.
            if (_robotApi.IsConnected)
            {
                _robotApi.MoveToReference();
            }
        }

        public void Close()
        {
            ViewCore.Close();
        }

        /// <summary>
        /// The position shown changes only once the robot has moved there.
        /// </summary>
        private void MoveTo(int x, int y, int z)
        {
            try
            {
                // Every manual move runs at slow speed.
                _robotApi.MoveToPosition(new PositionXYZ(x, y, z), RobotSpeedDef.Slow);
                _robotXPos = x;
                _robotYPos = y;
                _robotZPos = z;
            }
            catch (Exception ex)
            {
                // On failure the cache keeps the old position. The notifications below then make a
                // binding that pushed the refused value show the old one again.
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            // Raised for all three axes on success and on failure alike.
            RaisePropertyChanged("RobotXPos");
            RaisePropertyChanged("RobotYPos");
            RaisePropertyChanged("RobotZPos");
        }
    }
}
