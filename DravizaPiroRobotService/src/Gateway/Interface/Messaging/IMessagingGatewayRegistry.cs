/*
 * Looks up messaging gateways by registered name and tracks which one is active.
 */
namespace Draviza.Piro.RobotService.Gateway.Interface.Messaging
{
    public interface IMessagingGatewayRegistry
    {
        IMessagingGateway GetActiveGateway();

        IMessagingGateway GetGatewayForName(string name);
        string ActiveGatewayName { get; set; }

        void Init();
    }
}
