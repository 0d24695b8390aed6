using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.AppController.Tests;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.RobotService.Gateway.Interface.Messaging;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.RobotService.RobotExecution;
using Xunit;

namespace Draviza.Piro.RobotService.Tests
{
    /// <summary>
    /// The program composed by MEF with the robot service and the simulator as the active gateway
    /// (App.config), on the controller's current project: samples A1, A2 (group "Sample Group 1"),
    /// a reagent in A4 that makes the mix in A5 (mixed 3 times at the end), and a reaction in B1, B2
    /// of the samples (5 µl) and the mix (15 µl); a rack of 200 µl tips and a waste box beside the
    /// plate.
    /// </summary>
    public abstract class RobotTestBase : IDisposable
    {
        protected readonly CompositionContainer _container;
        protected readonly IApplicationController _controller;
        protected readonly Project _project;
        protected readonly FluidPlate _plate;
        protected readonly SampleGroup _samples;
        protected readonly Mix _mix;
        protected readonly ReactionDefinition _reaction;
        protected readonly List<StatusNotification> _notifications = new List<StatusNotification>();

        protected RobotTestBase(bool isRobotConnected = true)
        {
            _container = TestEnvironment.Compose(typeof(RobotExecutionHandler).Assembly, typeof(RobotSimulator.SimulatedRobot).Assembly);
            if (!isRobotConnected)
            {
                _container.GetExportedValue<IMessagingGatewayRegistry>().ActiveGatewayName = null;
            }
            _controller = _container.GetExportedValue<IApplicationController>();
            _controller.RobotParam.PumpResolution = 100;
            _controller.RobotParam.PumpVolume = 250000;
            _controller.NotifyStatusEvent += (sender, e) => { lock (_notifications) _notifications.Add(e.StatusNotification); };
            _project = _controller.GetCurrentProject();
            Reagent reagent;
            _reaction = TestDeck.CreateSampleAndMixReaction(_project, out _plate, out _samples, out reagent, out _mix);
            BasePlate basePlate = _project.Robot.BasePlate;
            basePlate.CreateArrestor(389000, 53000, ArrestorType.ReferencePoint);
            basePlate.CreateArrestor(507500, 53000, ArrestorType.SnapPoint);
            var wastePlate = new WastePlate(_plate.Boundaries);
            wastePlate.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            wastePlate.CreateArrestor(118500, 0, ArrestorType.SnapPoint);
            wastePlate.CreatePosition(63500, 42500, new WasteBox(60000));
            basePlate.AddPlate(wastePlate, basePlate.Arrestors[4]);

            Handler = _container.GetExportedValue<RobotExecutionHandler>();
        }

        protected RobotExecutionHandler Handler { get; private set; }

        protected RobotSimulator.SimulatedRobot Simulator
        {
            get { return _container.GetExportedValues<IMessagingGateway>().OfType<RobotSimulator.SimulatedRobot>().Single(); }
        }

        protected IRobotAPI RobotApi
        {
            get { return _container.GetExportedValue<IRobotAPI>(); }
        }

        /// <summary>
        /// What RobotStartAppCmd asks for, with the command service the program holds: a run of
        /// the current project.
        /// </summary>
        protected void StartRun()
        {
            _container.GetExportedValue<IRobotCommandService>();
            _controller.NotifyStatus(StatusNotification.Ok);
        }

        /// <summary>
        /// Waits (at most 20 s) until the run has ended: the handler reports the robot idle.
        /// </summary>
        protected void WaitForRunEnd()
        {
            Assert.True(WaitFor(StatusNotification.RobotIdle), "The run did not end.");
            Assert.Equal(State.Idling, Handler.ExecutionHandlerState);
        }

        protected bool WaitFor(StatusNotification notification)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < 20000)
            {
                lock (_notifications)
                {
                    if (_notifications.Contains(notification))
                        return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }

        public void Dispose()
        {
            _controller.NotifyStatus(StatusNotification.ShuttingDown);
            _container.Dispose();
            ExecutionParamHolder.GetInstance().Reset();
        }
    }
}
