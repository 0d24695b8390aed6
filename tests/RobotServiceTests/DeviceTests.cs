/*
 * Tests robot commands end to end through a MEF-composed program, where the active messaging
 * gateway is the simulated robot. Two tests check the transport layer: a request is marshalled to
 * bytes, split into blocks and rebuilt, and then decoded against the device service. The others
 * call IRobotAPI and read the answers back, sometimes after writing device values straight into
 * the simulator through its indexer. Tests that read state rely on earlier calls in the same test,
 * such as a tip fetched before a second fetch.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Draviza.Piro.AppController.Tests;
using Draviza.Piro.RobotService;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.DeviceObjects;
using Draviza.Piro.RobotService.DeviceService;
using Draviza.Piro.RobotService.Gateway.Interface.Messaging;
using Draviza.Piro.RobotService.Gateway.Messaging;
using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotAPI.Exceptions;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using RobotSimulator;
using Xunit;

namespace Draviza.Piro.RobotService.Tests
{
    /// <summary>
    /// The wire and the robot service calls of the robot commands, through the program composed
    /// by MEF with the simulated robot as the active gateway (set by the app config).
    /// </summary>
    public class DeviceTests
    {
        private readonly IRobotAPI _robot;
        private readonly SimulatedRobot _simulator;

        /// <summary>
        /// xUnit runs this constructor before each test, so every test composes again and gets the
        /// robot and simulator from that container.
        /// </summary>
        public DeviceTests()
        {
            CompositionContainer container = TestEnvironment.Compose(typeof(RobotAPI.RobotAPI).Assembly, typeof(SimulatedRobot).Assembly);
            _robot = container.GetExportedValue<IRobotAPI>();
            // The cast throws InvalidCastException if the active gateway is anything but the
            // simulator.
            _simulator = (SimulatedRobot)container.GetExportedValue<IMessagingGatewayRegistry>().GetActiveGateway();
        }

        [Fact]
        public void RequestSplitIntoBlocksAndPutBackTogetherDecodesAsSent()
        {
            RobotRequest request = new RobotRequest { ActionType = ActionType.Job, TransportNumber = 7, DeviceObjectId = Mainboard.Id,
                ParameterId = (int)Job.MoveToPosition, DeviceDataType = DeviceDataType.Tp_int32 };
            // Range(-20, 40) gives the 40 values -20 through 19, so negative int32 values cross
            // the wire too.
            request.SetParameterValueList(Enumerable.Range(-20, 40).Cast<object>());

            BlockTransfer sent = new BlockTransfer(TransportProtocolMarshaller.Marshal(request));
            BlockTransfer received = new BlockTransfer();
            // Blocks are moved one at a time until the sender has none left. The received block
            // set is then joined back into the full byte array.
            while (sent.HasNext)
                received.AddBlock(sent.GetNextBlock());
            RobotRequest decoded = new TransportProtocolUnmarshaller(received.GetTransferBytes(), _robot.DeviceService).UnmarshalRequest();

            // The 40 values make the message large enough to need three blocks.
            Assert.Equal(3, sent.BlockCount);
            Assert.Equal(new object[] { ActionType.Job, TransportProtocollLabel.Request, (byte)7, (int)Job.MoveToPosition, DeviceDataType.Tp_int32 },
                new object[] { decoded.ActionType, decoded.Label, decoded.TransportNumber, decoded.ParameterId, decoded.DeviceDataType });
            Assert.IsType<Mainboard>(decoded.RequestObject);
            Assert.Equal(request.ParameterValues, decoded.ParameterValues);

            // A byte changed on the way no longer matches the checksum.
            byte[] corrupted = TransportProtocolMarshaller.Marshal(request);
            // Flips the lowest bit of the last byte.
            corrupted[corrupted.Length - 1] ^= 1;
            Assert.Throws<InvalidDataException>(() => new TransportProtocolUnmarshaller(corrupted, _robot.DeviceService).UnmarshalRequest());
        }

        [Fact]
        public void AMessageWhoseMiddleBlockIsLost_StillMissesABlock()
        {
            RobotRequest request = new RobotRequest { ActionType = ActionType.Job, TransportNumber = 7, DeviceObjectId = Mainboard.Id,
                ParameterId = (int)Job.MoveToPosition, DeviceDataType = DeviceDataType.Tp_int32 };
            request.SetParameterValueList(Enumerable.Range(-20, 40).Cast<object>());
            BlockTransfer sent = new BlockTransfer(TransportProtocolMarshaller.Marshal(request));
            BlockTransfer received = new BlockTransfer();

            received.AddBlock(sent.GetNextBlock());
            // The second block is taken from the sender and dropped, so the receiver gets blocks
            // one and three.
            sent.GetNextBlock();
            received.AddBlock(sent.GetNextBlock());

            Assert.True(received.IsBlockMissing);
        }

        [Fact]
        public void RobotCommandCallsReachTheDeviceAndItsAnswersComeBack()
        {
            Assert.True(_robot.IsConnected);
            _robot.MoveToPosition(new PositionXYZ(275100, 95000, 117000), RobotSpeedDef.Slow);
            // The X position the device reports is the X that was sent.
            Assert.Equal(275100, _robot.GetCurrentXAxisPosition());

            PositionXYZ calibration = _robot.CalibrationPosition;
            // Calibrating 250 further along X moves the stored calibration X by exactly 250.
            _robot.CalibrateAtPosition(new PositionXYZ(calibration.X + 250, calibration.Y, calibration.Z));
            Assert.Equal(calibration.X + 250, _robot.CalibrationPosition.X);

            _robot.SetPumpCorrectionValuesForArea(new ushort[,] { { 1, 2, 3 }, { 4, 5, 6 } });
            _robot.SetPumpReferencePositions(new List<ushort> { 10, 20 });
            _robot.SetPumpSerialNumber("P-42");
            _robot.SetRobotSerialNumber("ES1234");
            // The 2×3 array and the other values come back as they were set.
            Assert.Equal(new ushort[,] { { 1, 2, 3 }, { 4, 5, 6 } }, _robot.GetPumpCorrectionValuesForArea());
            Assert.Equal(new ushort[] { 10, 20 }, _robot.GetPumpReferencePositions());
            Assert.Equal("P-42", _robot.GetPumpSerialNumber());
            Assert.Equal("ES1234", _robot.GetRobotSerialNumber());

            // The well characteristic: level sensing stops at the fluid, or finds too little.
            _robot.FetchTip(new PositionXYZ(1000, 1000, 50000));
            _simulator.FluidLevelZ = 30000;
            // The fluid level lies between the start Z and the second argument, so sensing stops
            // at the fluid.
            _robot.DoLevelSensing(new PositionXYZ(5000, 5000, 60000), 20000);
            Assert.Equal(30000, _robot.GetCurrentZAxisPosition());
            _simulator.FluidLevelZ = 10000;
            // A fluid level at 10000, below the second argument, ends in
            // NotEnoughFluidLeftException.
            Assert.Throws<NotEnoughFluidLeftException>(() => _robot.DoLevelSensing(new PositionXYZ(5000, 5000, 60000), 20000));
            // The tip fetched earlier is still attached, so a second fetch fails with
            // TipAlreadyAttached. ThrowsAny also accepts subclasses of the exception type.
            RobotErrorNotificationException error = Assert.ThrowsAny<RobotErrorNotificationException>(() => _robot.FetchTip(new PositionXYZ(1000, 1000, 50000)));
            Assert.Equal(DeviceErrorCode.TipAlreadyAttached, error.DeviceErrorCode);
        }

        [Fact]
        public void PumpExpiryFirmwareAndDeviceTypeChecksCompareWhatTheDeviceAnswers()
        {
            // The simulated device starts with an uncalibrated pump, no firmware revision and an
            // unknown device type: every check refuses.
            Assert.True(_robot.IsPumpServiceCycleDateExpired());
            Assert.False(_robot.IsFirmwareCompatible("1.0.7.0"));
            Assert.False(_robot.IsDeviceTypeCompatible());

            // Today's date as a yyyyMMdd number counts as not expired, and a date from 2000 does.
            _simulator[RobotPump.Id, RobotPump.CalibrationDate] = new object[] { int.Parse(System.DateTime.Today.ToString("yyyyMMdd")) };
            Assert.False(_robot.IsPumpServiceCycleDateExpired());
            _simulator[RobotPump.Id, RobotPump.CalibrationDate] = new object[] { 20000101 };
            Assert.True(_robot.IsPumpServiceCycleDateExpired());

            _simulator[Mainboard.Id, Mainboard.FirmwareRevision] = new object[] { "1.0.0" };
            Assert.True(_robot.IsFirmwareCompatible("1.0.7.0"));
            Assert.False(_robot.IsFirmwareCompatible("2.0.0.0"));

            _robot.SetDeviceType(OemBranding.ES);
            Assert.True(_robot.IsDeviceTypeCompatible());
            // The type set through SetDeviceType passes. Writing 7 straight into the simulator
            // makes the check refuse.
            _simulator[Mainboard.Id, Mainboard.DeviceType] = new object[] { 7 };
            Assert.False(_robot.IsDeviceTypeCompatible());
        }
    }
}
