/*
 * Mediates between callers and the device gateway. Request numbers each outgoing request under a
 * lock, marshals it, sends it block by block and then waits on a monitor until the receive handler
 * has queued an answer with the same transport number. Incoming gateway data is reassembled block
 * by block in OnDeviceGatewayDataReceived, unmarshalled, put into the shared response list and
 * signalled with PulseAll. RunJob waits twice on one transport number: first for the direct
 * answer, then for the event reporting the job finished or failed. The gateway is injected by MEF,
 * and no data is received until OnImportsSatisfied has subscribed the handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Draviza.Common.Utils;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.DeviceObjects;
using Draviza.Piro.RobotService.Exceptions;
using Draviza.Piro.RobotService.Gateway;
using Draviza.Piro.RobotService.Gateway.Interface;
using Draviza.Piro.RobotService.Gateway.Messaging;
using Draviza.Piro.RobotService.Gateway.Messaging.Exceptions;
using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotAPI.Exceptions;

namespace Draviza.Piro.RobotService.DeviceService
{
    /// <summary>
    /// Talks to the device through the device gateway: keeps the device objects, sends requests
    /// split into blocks, matches the answers by transport number and runs jobs until the device
    /// reports them finished. Messages the device sends on its own are passed on as
    /// DeviceEventReceived.
    /// </summary>
    [Export]
    public class DeviceService : IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Time to wait for a request's direct answer, in milliseconds (5 seconds); Request throws
        /// a timeout exception when it runs out.
        /// </summary>
        private const int ResponseTimeout = 5000;
        /// <summary>
        /// Time to wait for a job's finished or error event (120 seconds), counted from when the
        /// direct answer arrived.
        /// </summary>
        private const int JobTimeout = 120000;

        /// <summary>
        /// Filled in by MEF composition, so it is null until composition runs.
        /// </summary>
        [Import]
        private IDeviceGateway _deviceGateway;

        /// <summary>
        /// Holds one instance per device object type, so GetDeviceObject&lt;T&gt; always returns
        /// that single instance.
        /// </summary>
        private readonly List<DeviceObject> _deviceObjects = new List<DeviceObject>
        {
            new Mainboard(), new RobotAxes(), new RobotPump(), new RobotTip(), new RobotLights(), new RobotLid()
        };
        /// <summary>
        /// Answers and events the receive handler has queued that no waiting request has taken yet;
        /// read and written only under _lock.
        /// </summary>
        private readonly List<RobotResponse> _receivedResponses = new List<RobotResponse>();
        private readonly object _lock = new object();
        /// <summary>
        /// Keeps the message being reassembled from gateway blocks across several handler calls;
        /// replaced when a first block arrives.
        /// </summary>
        private BlockTransfer _blockTransfer = new BlockTransfer();
        /// <summary>
        /// This is a byte, so the counter wraps from 255 to 0 and numbers repeat after 256
        /// requests.
        /// </summary>
        private byte _transportNumber;
        /// <summary>
        /// Changed only through Interlocked, so concurrent RunJob calls keep an exact count.
        /// </summary>
        private int _runningJobs;

        public event Action<RobotResponse> DeviceEventReceived;

        public void OnImportsSatisfied()
        {
            _deviceGateway.DeviceGatewayDataReceived += OnDeviceGatewayDataReceived;
        }

        /// <summary>
        /// Returns null when no device object has the id.
        /// </summary>
        public DeviceObject GetDeviceObjectForId(int objectId)
        {
            return _deviceObjects.FirstOrDefault(o => o.ObjectId == objectId);
        }

        public T GetDeviceObject<T>() where T : DeviceObject
        {
            // Throws InvalidOperationException if no object of type T is in the list.
            return _deviceObjects.OfType<T>().First();
        }

        /// <summary>
        /// Connects when a device is present and not yet connected.
        /// </summary>
        public bool IsConnected
        {
            // Reading this property has a side effect: with a device attached but not connected,
            // it tries Connect, ignores a connection failure and reports the gateway's state
            // afterwards.
            get
            {
                if (!_deviceGateway.IsConnected && _deviceGateway.ConnectedDeviceCount > 0)
                {
                    try
                    {
                        _deviceGateway.Connect();
                    }
                    catch (DeviceConnectionFailedException)
                    {
                    }
                }
                return _deviceGateway.IsConnected;
            }
        }

        public int ConnectedDeviceCount { get { return _deviceGateway.ConnectedDeviceCount; } }

        /// <summary>
        /// True while a job sent from this program has not been reported finished.
        /// </summary>
        public bool IsProcessingJob { get { return _runningJobs > 0; } }

        /// <summary>
        /// Reads a parameter; the answer holds its values (or its matrix).
        /// </summary>
        public RobotResponse GetParameter(DeviceObject deviceObject, int parameterId)
        {
            // A Get sends no values.
            return Request(ActionType.Get, deviceObject, parameterId, new object[0]);
        }

        public void SetParameter(DeviceObject deviceObject, int parameterId, params object[] values)
        {
            Request(ActionType.Set, deviceObject, parameterId, values);
        }

        /// <summary>
        /// Starts a job on the device and waits until the device reports it finished; an error
        /// the device reports is thrown as the exception for its error code.
        /// </summary>
        public void RunJob(Job job, params int[] arguments)
        {
            // The count goes up before the request, so IsProcessingJob is already true during the
            // send; the finally block undoes it on success, timeout or error.
            Interlocked.Increment(ref _runningJobs);
            try
            {
                // The direct answer only confirms that the job was accepted; its transport number
                // identifies the later completion event.
                RobotResponse ack = Request(ActionType.Job, GetDeviceObject<Mainboard>(), (int)job, arguments.Cast<object>());
                // Completion comes as an event with the same transport number; the ack has already
                // been taken from the queue, so only the event can match.
                RobotResponse finished = WaitForResponse(ack.TransportNumber, true, JobTimeout);
                if (finished == null)
                    throw new RobotServiceTimeoutException("The robot did not finish job " + job + " in time.");
                if (finished.ActionType == ActionType.ErrorOccured)
                    throw RobotErrorNotificationException.Create((DeviceErrorCode)finished.ErrorCode);
            }
            finally
            {
                Interlocked.Decrement(ref _runningJobs);
            }
        }

        private RobotResponse Request(ActionType actionType, DeviceObject deviceObject, int parameterId, IEnumerable<object> values)
        {
            // This may try to connect first, as the IsConnected getter does.
            if (!IsConnected)
                throw new DeviceServiceDisconnectedException("The robot is not connected.");

            // When GetParameter returns null, the request is typed Tp_int32.
            DeviceParameter parameter = deviceObject.GetParameter(parameterId);
            RobotRequest request = new RobotRequest
            {
                ActionType = actionType,
                Label = TransportProtocollLabel.Request,
                RequestObject = deviceObject,
                DeviceObjectId = deviceObject.ObjectId,
                ParameterId = parameterId,
                DeviceDataType = parameter == null ? DeviceDataType.Tp_int32 : parameter.DataType
            };
            request.SetParameterValueList(values);
            // Numbering and cleanup share the lock with the receive handler, so concurrent
            // requests get distinct numbers and no answer is added halfway through.
            lock (_lock)
            {
                request.TransportNumber = ++_transportNumber;
                // Drops a leftover response with the same number, which would otherwise be taken
                // as this answer. Example: request 3 times out, its late answer stays queued, the
                // counter wraps after 256 requests, and the next request 3 removes it here.
                _receivedResponses.RemoveAll(r => r.TransportNumber == request.TransportNumber);
            }

            // The request is sent outside the lock, so the receive handler can queue the answer in
            // the meantime.
            Send(request);
            RobotResponse response = WaitForResponse(request.TransportNumber, false, ResponseTimeout);
            if (response == null)
                throw new DeviceServiceTimeoutException("The robot did not answer request " + request.TransportNumber + ".");
            // A NACK answer carries the device's error code and becomes the matching exception.
            if (response.Label == TransportProtocollLabel.NACK)
                throw RobotErrorNotificationException.Create((DeviceErrorCode)response.ErrorCode);
            return response;
        }

        private void Send(RobotRequest message)
        {
            // The marshalled message is split into blocks and sent in order; a gateway send
            // failure is rethrown as a disconnection, with the original as the inner exception.
            BlockTransfer blocks = new BlockTransfer(TransportProtocolMarshaller.Marshal(message));
            try
            {
                while (blocks.HasNext)
                    _deviceGateway.Send(blocks.GetNextBlock());
            }
            catch (DeviceGatewaySendException e)
            {
                throw new DeviceServiceDisconnectedException(e.Message, e);
            }
        }

        /// <summary>
        /// Waits for the answer (isEvent false) or the job-finished or error event (isEvent true)
        /// with the transport number; null after the timeout.
        /// </summary>
        private RobotResponse WaitForResponse(byte transportNumber, bool isEvent, int timeout)
        {
            // The deadline is fixed once, so wake-ups for other responses do not extend the total
            // wait.
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            lock (_lock)
            {
                while (true)
                {
                    // A job's direct answer and its completion event share one transport number,
                    // so the Event label decides which of the two this call takes.
                    RobotResponse response = _receivedResponses.FirstOrDefault(r =>
                        r.TransportNumber == transportNumber && (r.Label == TransportProtocollLabel.Event) == isEvent);
                    if (response != null)
                    {
                        _receivedResponses.Remove(response);
                        return response;
                    }
                    // Example: with a 5000 ms timeout and a pulse for another request at 3200 ms,
                    // the next wait is about 1800 ms.
                    int remaining = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (remaining <= 0)
                        return null;
                    // Releases the lock while waiting, which lets the receive handler add a
                    // response and pulse.
                    Monitor.Wait(_lock, remaining);
                }
            }
        }

        private void OnDeviceGatewayDataReceived(object sender, DeviceGatewayDataReceivedEventArgs eArgs)
        {
            RobotResponse message;
            lock (_lock)
            {
                // The first block of a message carries the block count and starts a new message.
                if (eArgs.ReceivedBytes[1].GetBit(6))
                    _blockTransfer = new BlockTransfer();
                _blockTransfer.AddBlock(eArgs.ReceivedBytes);
                // Returns until every block of the message has arrived; the partial message stays
                // in _blockTransfer.
                if (_blockTransfer.IsBlockMissing)
                    return;
                message = new TransportProtocolUnmarshaller(_blockTransfer.GetTransferBytes(), this).UnmarshalResponse();
                // Notifications and keep-alive signals are never queued, so WaitForResponse can
                // never take them.
                if (message.ActionType != ActionType.Notification && message.ActionType != ActionType.KeepAliveSignal)
                {
                    _receivedResponses.Add(message);
                    // Wakes all waiting requests; each one rechecks the queue for its own
                    // transport number.
                    Monitor.PulseAll(_lock);
                }
            }

            // Each notification is acknowledged with an ACK that carries its transport number,
            // sent after the lock is released.
            if (message.ActionType == ActionType.Notification)
                Send(new RobotRequest { ActionType = ActionType.Notification, Label = TransportProtocollLabel.ACK, TransportNumber = message.TransportNumber });
            // Events are both queued for RunJob and raised here; notifications are only raised.
            if ((message.Label == TransportProtocollLabel.Event || message.ActionType == ActionType.Notification) && DeviceEventReceived != null)
                DeviceEventReceived(message);
        }
    }

    public enum DeviceServiceStateEvent
    {
        NotifySetJobState,
        NotifySetParameter,
        NotifySetParameterSent,
        NotifyGetParameter,
        NotifyGetParameterResponseReceived,
        NotifyTimeout,
        NotifySetParameterResponseReceived,
        NotifySetJobStateResponseReceived,
        NotifyJobDone,
        NotifyError,
        NotifyErrorHandled,
        NotifyMessageFromDeviceReceived,
        NotifyProcessDeviceOriginatedRequest,
        NotifyDeviceOriginatedRequestProcessed,
        NotifyWaitForJobFinishedResponse,
    }

    /// <summary>
    /// RunJob sends a member's int value as the parameter id of a Job request to the Mainboard.
    /// </summary>
    public enum Job
    {
        MoveToPosition = 133,
        Calibrate = 134,

        FetchTip = 128,
        LevelSensing = 129,
        AspirateFluid = 130,
        DispenseFluid = 131,
        DisposeTip = 132,
        MoveToReference = 136,
        CleanTip = 139,
        AspirateFluidNoPumpReset = 144,
        Mix = 138,
        DispenseAll = 137,
        PumpReset = 140,
        TipAdjustmentLevelSensing = 141,

        UpdatePumpMemory = 66,

        PumpReference = 142,

        MoveRelative = 143,

        MoveToArrestor = 33,

        SaveCalibrationPosition = 67,

        SaveAllMainboardParameters = 65,
        GetAllMainboardParameters = 81,
    }
}
