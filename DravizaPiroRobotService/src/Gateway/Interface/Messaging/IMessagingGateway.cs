/*
 * A named byte transport with init, teardown and connection control; its Connect returns success
 * as a bool.
 */
namespace Draviza.Piro.RobotService.Gateway.Interface.Messaging
{
    public interface IMessagingGateway
    {
        void Init();

        void UnInit();

        string RegisteredName { get; }

        void Send(byte[] bytesToSend);

        bool IsConnected { get; }

        bool Connect();

        int ConnectedDeviceCount { get; }

        void Disconnect();
    }
}
