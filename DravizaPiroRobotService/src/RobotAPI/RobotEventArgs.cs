using System;
using System.Collections.Generic;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.DeviceObjects;

namespace Draviza.Piro.RobotService.RobotAPI
{
    public class RobotConnectionStateEventArgs : EventArgs
    {
        public RobotConnectionStateEventArgs(RobotConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public RobotConnectionState ConnectionState { get; private set; }
    }

    /// <summary>
    /// A message the device sent on its own: a changed parameter, a finished job, an error or a
    /// keep-alive signal.
    /// </summary>
    public class RobotEventNotificationEventArgs : EventArgs
    {
        public RobotEventNotificationEventArgs(RobotResponse message)
        {
            DeviceObject = message.ResponseObject;
            ParameterId = message.ParameterId;
            Values = message.ParameterValues;
        }

        public DeviceObject DeviceObject { get; private set; }

        public int ParameterId { get; private set; }

        public IList<object> Values { get; private set; }
    }
}
