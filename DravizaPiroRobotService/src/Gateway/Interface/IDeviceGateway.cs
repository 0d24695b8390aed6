/*
 * Describes the byte-level device link that DeviceService sends blocks through and receives data
 * events from, together with connection control.
 */
namespace Draviza.Piro.RobotService.Gateway.Interface
{
    public interface IDeviceGateway
    {
        void Send(byte[] bytesToSend);

        void NotifyDataReceived(byte[] receivedBytes);
        event DeviceGateway.DeviceGatewayDataReceivedHandler DeviceGatewayDataReceived;

        bool IsConnected { get; }

        void NotifyStateChanged(DeviceGatewayStateEvent stateEvent);

        void Connect();

        int ConnectedDeviceCount { get; }

        void Disconnect();
    }
}
