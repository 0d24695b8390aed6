using System;
using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotAPI.Exceptions;

namespace Draviza.Piro.RobotService.Exceptions
{
    /// <summary>
    /// The device is not connected (any more).
    /// </summary>
    public class DeviceServiceDisconnectedException : Exception
    {
        public DeviceServiceDisconnectedException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The device did not answer a request within the timeout.
    /// </summary>
    public class DeviceServiceTimeoutException : TimeoutException
    {
        public DeviceServiceTimeoutException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The device did not report a job finished within the timeout.
    /// </summary>
    public class RobotServiceTimeoutException : TimeoutException
    {
        public RobotServiceTimeoutException(string message) : base(message)
        {
        }
    }

    public class NoTipFoundException : RobotErrorNotificationException
    {
        public NoTipFoundException(string message, DeviceErrorCode code) : base(message, code)
        {
        }
    }

    public class TipBlockedException : RobotErrorNotificationException
    {
        public TipBlockedException(string message, DeviceErrorCode code) : base(message, code)
        {
        }
    }

    /// <summary>
    /// The tip area of the deck holds no unused tip.
    /// </summary>
    public class NoTipLeftException : Exception
    {
        public NoTipLeftException(string message) : base(message)
        {
        }
    }
}
