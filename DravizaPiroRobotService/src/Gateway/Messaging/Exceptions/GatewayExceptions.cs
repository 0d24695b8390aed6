/*
 * Exception types of the messaging gateway: a send failure that wraps its underlying exception,
 * and a failed connection that carries only a message.
 */
using System;

namespace Draviza.Piro.RobotService.Gateway.Messaging.Exceptions
{
    public class DeviceGatewaySendException : Exception
    {
        public DeviceGatewaySendException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class DeviceConnectionFailedException : Exception
    {
        public DeviceConnectionFailedException(string message) : base(message)
        {
        }
    }
}
