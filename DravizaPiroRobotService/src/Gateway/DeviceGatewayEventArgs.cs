/*
 * Event argument types of the device gateway. DeviceGatewayDataReceivedEventArgs hands the
 * received raw bytes to subscribers through a read-only property.
 */
using System;

namespace Draviza.Piro.RobotService.Gateway
{
    public class DeviceGatewayDataReceivedEventArgs : EventArgs
    {
        public DeviceGatewayDataReceivedEventArgs(byte[] receivedBytes)
        {
            ReceivedBytes = receivedBytes;
        }

        public byte[] ReceivedBytes { get; private set; }
    }

    public class DeviceGatewayStateChangedEventArgs : EventArgs
    {
        public DeviceGatewayStateChangedEventArgs(DeviceGatewayStateEvent stateEvent, object data)
        {
        }
    }
}
