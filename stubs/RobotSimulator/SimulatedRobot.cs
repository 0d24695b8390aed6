// Stands in for the robot device, which the program reaches over USB through a messaging gateway
// (not served here). It is that gateway: it puts the blocks it is sent together, decodes the
// request with the program's own unmarshaller, applies it to the robot's state and answers with
// the program's encoder, in blocks, through the device gateway, as the device does.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Common.Utils;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.DeviceObjects;
using Draviza.Piro.RobotService.DeviceService;
using Draviza.Piro.RobotService.Gateway.Interface;
using Draviza.Piro.RobotService.Gateway.Interface.Messaging;
using Draviza.Piro.RobotService.Gateway.Messaging;
using Draviza.Piro.RobotService.RobotAPI;

namespace RobotSimulator
{
    [Export(typeof(IMessagingGateway))]
    public class SimulatedRobot : IMessagingGateway
    {
        private const int UpperZ = 200000;

        [Import]
        private Lazy<IDeviceGateway> _deviceGateway;

        private readonly DeviceService _deviceObjects = new DeviceService();
        private readonly Dictionary<int, IList<object>> _parameters = new Dictionary<int, IList<object>>();
        private readonly object _lock = new object();
        private BlockTransfer _blockTransfer = new BlockTransfer();
        private bool _isConnected;

        public SimulatedRobot()
        {
            object[] none = new object[0];
            foreach (DeviceObject deviceObject in Enumerable.Range(Mainboard.Id, RobotLid.Id).Select(_deviceObjects.GetDeviceObjectForId))
                foreach (DeviceParameter parameter in deviceObject.Parameters)
                    this[deviceObject.ObjectId, parameter.ParameterId] = parameter.DataType == DeviceDataType.Tp_string ? new object[] { "" } : new object[] { 0 };
            this[Mainboard.Id, Mainboard.SerialNumber] = new object[] { "PIRO0001" };
            this[Mainboard.Id, Mainboard.CalibrationPosition] = new object[] { 275000, 95000, 117000 };
            this[Mainboard.Id, Mainboard.UpperZPosition] = new object[] { UpperZ };
            this[RobotAxes.Id, RobotAxes.Z] = new object[] { UpperZ };
            this[RobotPump.Id, RobotPump.SerialNumber] = new object[] { "PUMP0001" };
            this[RobotPump.Id, RobotPump.ServiceCycle] = new object[] { 12 };
            this[RobotPump.Id, RobotPump.MaxUsageTime] = new object[] { 24 };
            this[RobotPump.Id, RobotPump.AxesOffsets] = none;
            this[RobotPump.Id, RobotPump.ReferencePositions] = none;
            this[RobotPump.Id, RobotPump.CorrectionValuesForArea] = new object[] { 0, 0 };
            this[RobotPump.Id, RobotPump.CorrectionValuesForVolume] = new object[] { 0, 0 };
            // No firmware revision, no device type the program knows and an uncalibrated pump: the
            // program's checks refuse until a test gives the device other values.
            this[Mainboard.Id, Mainboard.DeviceType] = new object[] { byte.MaxValue };
            FluidLevelZ = int.MaxValue;
        }

        /// <summary>
        /// The values of a parameter as the device holds them (a correction table as its row and
        /// column count, then its values).
        /// </summary>
        public IList<object> this[int objectId, int parameterId]
        {
            get { return _parameters[objectId * 256 + parameterId]; }
            set { _parameters[objectId * 256 + parameterId] = value; }
        }

        /// <summary>
        /// Z of the fluid surface that level sensing finds; below a well's lower boundary the well
        /// holds too little.
        /// </summary>
        public int FluidLevelZ { get; set; }

        /// <summary>
        /// An error the next job reports instead of running.
        /// </summary>
        public DeviceErrorCode NextJobError { get; set; }

        /// <summary>
        /// The jobs run so far, in order.
        /// </summary>
        public List<Job> ExecutedJobs { get; } = new List<Job>();

        /// <summary>
        /// Called as each job starts, before it runs (what a user does meanwhile, in a test).
        /// </summary>
        public Action<Job> JobStarting { get; set; }

        public string RegisteredName { get { return "RobotSimulator"; } }

        public bool IsConnected { get { return _isConnected; } }

        public int ConnectedDeviceCount { get { return 1; } }

        public void Init()
        {
        }

        public void UnInit()
        {
            _isConnected = false;
        }

        public bool Connect()
        {
            return _isConnected = true;
        }

        public void Disconnect()
        {
            _isConnected = false;
        }

        public void Send(byte[] bytesToSend)
        {
            lock (_lock)
            {
                if (bytesToSend[1].GetBit(6))
                    _blockTransfer = new BlockTransfer();
                _blockTransfer.AddBlock(bytesToSend);
                if (_blockTransfer.IsBlockMissing)
                    return;
                RobotRequest request = new TransportProtocolUnmarshaller(_blockTransfer.GetTransferBytes(), _deviceObjects).UnmarshalRequest();
                if (request.Label == TransportProtocollLabel.Request)
                    Process(request);
            }
        }

        private void Process(RobotRequest request)
        {
            RobotResponse response = new RobotResponse { ActionType = request.ActionType, Label = TransportProtocollLabel.ACK, TransportNumber = request.TransportNumber,
                DeviceObjectId = request.DeviceObjectId, ParameterId = request.ParameterId, DeviceDataType = request.DeviceDataType };
            int key = request.DeviceObjectId * 256 + request.ParameterId;
            if (request.ActionType == ActionType.Job)
            {
                Answer(response);
                Job job = (Job)request.ParameterId;
                DeviceErrorCode error = RunJob(job, request.ParameterValues.Select(Convert.ToInt32).ToList());
                response.Label = TransportProtocollLabel.Event;
                response.ActionType = error == DeviceErrorCode.NoError ? ActionType.JobFinished : ActionType.ErrorOccured;
                response.ErrorCode = (int)error;
                Answer(response);
                if (Convert.ToBoolean(this[Mainboard.Id, Mainboard.KeepAlive][0]))
                    Answer(new RobotResponse { ActionType = ActionType.KeepAliveSignal, Label = TransportProtocollLabel.Event, RobotEventObject = new KeepAliveEvent { JobId = (ushort)job } });
            }
            else if (!_parameters.ContainsKey(key))
            {
                response.Label = TransportProtocollLabel.NACK;
                response.ErrorCode = (int)DeviceErrorCode.ParamNotFound;
                Answer(response);
            }
            else if (request.ActionType == ActionType.Set)
            {
                _parameters[key] = request.ParameterValues.ToList();
                Answer(response);
            }
            else
            {
                IList<object> values = _parameters[key];
                if (request.DeviceObjectId == RobotPump.Id && request.ParameterId >= RobotPump.CorrectionValuesForArea && request.ParameterId <= RobotPump.CorrectionValuesForVolume)
                {
                    object[,] matrix = new object[Convert.ToInt32(values[0]), Convert.ToInt32(values[1])];
                    for (int i = 0; i < matrix.Length; i++)
                        matrix[i / matrix.GetLength(1), i % matrix.GetLength(1)] = values[i + 2];
                    response.MatrixParameters = matrix;
                }
                Answer(response, values.ToArray());
            }
        }

        private DeviceErrorCode RunJob(Job job, IList<int> a)
        {
            ExecutedJobs.Add(job);
            JobStarting?.Invoke(job);
            this[Mainboard.Id, Mainboard.CurrentJobId] = new object[] { (int)job };
            DeviceErrorCode error = NextJobError;
            NextJobError = DeviceErrorCode.NoError;
            if (error != DeviceErrorCode.NoError)
                return error;

            bool tip = Convert.ToBoolean(this[RobotTip.Id, RobotTip.Loaded][0]);
            int volume = Convert.ToInt32(this[RobotPump.Id, RobotPump.Volume][0]);
            int n = a.Count;
            switch (job)
            {
                case Job.MoveToPosition:
                    MoveTo(a[n - 3], a[n - 2], a[n - 1]);
                    break;
                case Job.MoveToReference:
                    MoveTo(0, 0, UpperZ);
                    break;
                case Job.MoveRelative:
                    MoveTo(Axis(RobotAxes.X) + a[0], Axis(RobotAxes.Y) + a[1], Axis(RobotAxes.Z) + a[2]);
                    break;
                case Job.Calibrate:
                    this[Mainboard.Id, Mainboard.CalibrationPosition] = new object[] { a[0], a[1], a[2] };
                    break;
                case Job.FetchTip:
                    if (tip)
                        return DeviceErrorCode.TipAlreadyAttached;
                    MoveTo(a[0], a[1], a[2]);
                    SetTip(true, a[3], a[4]);
                    break;
                case Job.DisposeTip:
                    if (!tip)
                        return DeviceErrorCode.NoTipAttached;
                    if (n == 2)
                        MoveTo(a[0], a[1], Axis(RobotAxes.Z));
                    SetTip(false, 0, 0);
                    volume = 0;
                    break;
                case Job.LevelSensing:
                    if (!tip)
                        return DeviceErrorCode.NoTipAttached;
                    MoveTo(a[n - 3], a[n - 2], Math.Max(a[0], Math.Min(FluidLevelZ, a[n - 1])));
                    if (FluidLevelZ < a[0])
                        return DeviceErrorCode.LevelsensingNoFluidDetected;
                    break;
                case Job.TipAdjustmentLevelSensing:
                    MoveTo(a[0], a[1], a[n - 1]);
                    break;
                case Job.AspirateFluid:
                    if (!tip)
                        return DeviceErrorCode.NoTipAttached;
                    volume += a[0];
                    break;
                case Job.DispenseFluid:
                    if (!tip)
                        return DeviceErrorCode.NoTipAttached;
                    if (a[0] > volume)
                        return DeviceErrorCode.PumpCapacityTooLow;
                    volume -= a[0];
                    break;
                case Job.Mix:
                    if (!tip)
                        return DeviceErrorCode.NoTipAttached;
                    break;
                case Job.DispenseAll:
                case Job.CleanTip:
                case Job.PumpReset:
                case Job.PumpReference:
                    volume = 0;
                    break;
            }
            this[RobotPump.Id, RobotPump.Volume] = new object[] { volume };
            return DeviceErrorCode.NoError;
        }

        private int Axis(int axis)
        {
            return Convert.ToInt32(this[RobotAxes.Id, axis][0]);
        }

        private void MoveTo(int x, int y, int z)
        {
            this[RobotAxes.Id, RobotAxes.X] = new object[] { x };
            this[RobotAxes.Id, RobotAxes.Y] = new object[] { y };
            this[RobotAxes.Id, RobotAxes.Z] = new object[] { z };
        }

        private void SetTip(bool loaded, int tipId, int manufacturerId)
        {
            this[RobotTip.Id, RobotTip.Loaded] = new object[] { loaded };
            this[RobotTip.Id, RobotTip.TipId] = new object[] { tipId };
            this[RobotTip.Id, RobotTip.ManufacturerId] = new object[] { manufacturerId };
        }

        private void Answer(RobotResponse response, params object[] values)
        {
            response.SetParameterValueList(values);
            BlockTransfer blocks = new BlockTransfer(TransportProtocolMarshaller.Marshal(response));
            while (blocks.HasNext)
                _deviceGateway.Value.NotifyDataReceived(blocks.GetNextBlock());
        }
    }
}
