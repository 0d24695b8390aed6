/*
 * Lists the connection and request states a device gateway reports through NotifyStateChanged.
 */
using Draviza.Piro.RobotService.Gateway.Interface;
using Draviza.Piro.RobotService.Gateway.Interface.Messaging;

namespace Draviza.Piro.RobotService.Gateway
{
    public enum DeviceGatewayStateEvent
    {
        NotifyRequestFromDeviceReceived,
        Connected,
        Disconnected
    }
}
