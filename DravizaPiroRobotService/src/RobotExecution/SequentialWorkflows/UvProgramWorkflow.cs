/*
 * Runs a timed UV lamp program. It switches the lamp on, moves the head to a start point and then
 * steps the head across a grid while the lamp stays on. Its own states and events extend the base
 * types through nested subclasses holding extra integer constants. A System.Timers.Timer polls
 * every 100 ms and, each time a tenth of the program duration has passed, raises IsMoveHead. The
 * move handler moves the head and then advances the target coordinates. Once the loop counter
 * reaches 10, the timer raises IsStop instead, which stops the timer, switches the lamp off and
 * reports IsStopped to the parent.
 */
using System;
using System.Timers;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.Communication;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
  public class UvProgramWorkflow : StateEventQueueProcessorBase
  {
    public class UvProgramState : State
    {
      protected UvProgramState(int value, String name)
        : base(value, name)
      { }

      public class UvProgramStateEnum : State.Enum
      {
        public const int WaitingForTimerTrigger = 1;
        public const int MovingHead = 2;
        public const int InitializingUvProgram = 3;
      }

      public static readonly UvProgramState WaitingForTimerTrigger     = new UvProgramState(UvProgramStateEnum.WaitingForTimerTrigger,     "WaitingForTimerTrigger");
      public static readonly UvProgramState MovingHead     = new UvProgramState(UvProgramStateEnum.MovingHead,     "MovingHead");
      public static readonly UvProgramState InitializingUvProgram = new UvProgramState(UvProgramStateEnum.InitializingUvProgram, "InitializingUvProgram");
    }

    public class UvProgramNotificationEvent : NotificationEvent
    {
      protected UvProgramNotificationEvent(int value, String name)
        : base(value, name)
      { }

      public class UvProgramEnum : NotificationEvent.Enum
      {
        public const int IsWaitForTimerTrigger = 1;
        public const int IsMoveHead = 2;
      }

      public static readonly UvProgramNotificationEvent IsWaitForTimerTrigger          = new UvProgramNotificationEvent(UvProgramEnum.IsWaitForTimerTrigger, "IsWaitForTimerTrigger");
      public static readonly UvProgramNotificationEvent IsMoveHead          = new UvProgramNotificationEvent(UvProgramEnum.IsMoveHead, "IsMoveHead");
    }

    private int _uvProgramDurationInSeconds;
    private Timer _uvTimer;
    private int _xMoveTo = 43000;
    private int _yMoveTo = 47500;
    private int _zMoveTo = 228000;
    private int _stepX = 43000;
    private int _stepY = 47500;
    private int _stepZ = 12000;
    private DateTime _nextActionTime;
    /// <summary>
    /// Starting at 1 makes the first move's increment reach 2, so Y advances after the first move
    /// and then after every second move.
    /// </summary>
    private int _movesSinceYIncrease = 1;
    /// <summary>
    /// Starts at 1 and grows by one per move, and the timer stops the program at 10. Nine timed
    /// moves therefore follow the initial positioning.
    /// </summary>
    private int _loopCounter = 1;
    /// <summary>
    /// Seconds between moves: one tenth of the program duration, using integer division.
    /// </summary>
    private int _interval;
    private bool _isDisposed;

    #region Init Logger

    protected override void InitLogger()
    {
      Logger = new Logger(this, "UvProgramWorkflow");
    }

    #endregion

    #region Handle State Transitions

    protected override void HandleStateTransition(EventCommand eventCommand)
    {
      switch ((int)eventCommand.NotificationEvent)
      {
        // Pause requests are ignored; the timer keeps running.
        case NotificationEvent.Enum.IsPause:
          break;
        case NotificationEvent.Enum.IsStop:
          // A second IsStop, for example from the timer firing again, is ignored once the workflow
          // is Stopping.
          if (CurrentState == State.Stopping) return;
          SwitchState(State.Stopping);

          StopUvProgram();

          if (ParentListener != null)
            ParentListener.NotifyEvent(NotificationEvent.IsStopped);
          else
            NotifyDispose();
          break;

        case NotificationEvent.Enum.IsExecute:
          if (CurrentState == State.Idling)
            StartUvProgram();
          else
            LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
          break;

        case UvProgramNotificationEvent.UvProgramEnum.IsWaitForTimerTrigger:
          SwitchState(UvProgramState.WaitingForTimerTrigger);
          break;
        case UvProgramNotificationEvent.UvProgramEnum.IsMoveHead:
          // A move runs only from WaitingForTimerTrigger. An IsMoveHead that arrives while a move
          // is in progress is logged, not performed.
          if (CurrentState != UvProgramState.WaitingForTimerTrigger)
            LogInvalidStateTransition(eventCommand.NotificationEvent, UvProgramState.WaitingForTimerTrigger);
          else
            MoveHead();
          break;

        case NotificationEvent.Enum.IsFinished:
          SwitchState(State.Finished);

          if (ParentListener != null)
            ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
          else
            NotifyDispose();
          break;
      }
    }

    private void StopUvProgram()
    {
      if (_uvTimer != null)
      {
        _uvTimer.Stop();
        _uvTimer.Enabled = false;
        _uvTimer.Elapsed -= UvTimerOnElapsed;
        _uvTimer.Dispose();
      }

      RobotApi.SetUVLampState(false);
    }

    private void MoveHead()
    {
      SwitchState(UvProgramState.MovingHead);

      _loopCounter++;

      // The head moves to the current target, and the target advances only after a successful
      // move: X grows by 43000 and Z drops by 12000.
      var position = new PositionXYZ(_xMoveTo, _yMoveTo, _zMoveTo);
      try
      {
        RobotApi.MoveToPosition(position, RobotSpeedDef.Fast);
      }
      catch (Exception ex)
      {
        // On a failed move the parent gets the error, the timer and lamp are shut down, and the
        // workflow disposes itself.
        if (ParentListener != null)
          ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError, new RobotErrorNotification(ex)));
        StopUvProgram();
        NotifyDispose();
        return;
      }

      _xMoveTo += _stepX;
      _zMoveTo -= _stepZ;

      _movesSinceYIncrease++;
      if (_movesSinceYIncrease >= 2)
      {
        _movesSinceYIncrease = 0;
        _yMoveTo += _stepY;
      }

      SwitchState(UvProgramState.WaitingForTimerTrigger);
    }

    private void StartUvProgram()
    {
      SwitchState(UvProgramState.InitializingUvProgram);

      RobotApi.SetUVLampState(true);

      var uvProgramTCmd = TransportCommand as UVProgramTCmd;
      // The command's Duration is multiplied by 60 to get seconds. For example, 5 gives 300 s, so
      // _interval is 30 s.
      _uvProgramDurationInSeconds = uvProgramTCmd.Duration * 60;

      try
      {
        var position = new PositionXYZ(_xMoveTo, _yMoveTo, _zMoveTo);
        RobotApi.MoveToPosition(position, RobotSpeedDef.Fast);
      }
      catch (Exception ex)
      {
        if (ParentListener != null)
          ParentListener.NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(ex));
        else
          NotifyDispose();
        // If the initial move fails, the lamp is switched off again and no timer is created.
        RobotApi.SetUVLampState(false);
        return;
      }

      ApplicationController.NotifyStatus(StatusNotification.RunningUvProgram);

      // The first timed target reuses the start X, the actual Y, and the actual Z minus one step,
      // so later steps build on the position the robot really reached.
      _zMoveTo = RobotApi.GetCurrentZAxisPosition() - _stepZ;
      _yMoveTo = RobotApi.GetCurrentYAxisPosition();

      _interval = _uvProgramDurationInSeconds / 10;

      _nextActionTime = DateTime.Now;
      // The first move is due one interval after the start. With 30 s intervals, the moves fall at
      // 30 s through 270 s and the stop at 300 s.
      _nextActionTime = _nextActionTime.AddSeconds(_interval);

      _uvTimer = new Timer();
      // The timer polls every 100 ms rather than firing once per interval. The due time is
      // compared on each tick.
      _uvTimer.Interval = 100;
      _uvTimer.Elapsed += UvTimerOnElapsed;
      _uvTimer.Enabled = true;
      _uvTimer.Start();

      NotifyEvent(UvProgramNotificationEvent.IsWaitForTimerTrigger);
    }

    private void UvTimerOnElapsed(Object sender, ElapsedEventArgs e)
    {
      // Runs on a timer thread and affects the workflow only by raising events. The next due time
      // is advanced from the previous due time rather than from now, so intervals do not drift.
      if (DateTime.Now.CompareTo(_nextActionTime) >= 0)
      {
        if (_loopCounter >= 10)
        {
          NotifyEvent(NotificationEvent.IsStop);
          return;
        }
        _nextActionTime = _nextActionTime.AddSeconds(_interval);

        NotifyEvent(UvProgramNotificationEvent.IsMoveHead);
      }
    }

    #endregion


    #region Dispose

    /// <summary>
    /// Explicit disposal stops and releases the timer only once, while base.Dispose is called every
    /// time.
    /// </summary>
    protected override void Dispose(Boolean isCalledExplicitely)
    {
      if (!_isDisposed)
      {
        if (isCalledExplicitely)
        {
          if (_uvTimer != null)
          {
            _uvTimer.Stop();
            _uvTimer.Enabled = false;
            _uvTimer.Elapsed -= UvTimerOnElapsed;
            _uvTimer.Dispose();
          }

          _isDisposed = true;
        }
      }
      base.Dispose(isCalledExplicitely);
    }

    #endregion

    /// <summary>
    /// A request to dispense everything and move home is handled as a stop of the UV program.
    /// </summary>
    public override void IsDispenseAllAndMoveToHomePosition()
    {
      NotifyEvent(NotificationEvent.IsStop);
    }
  }
}
