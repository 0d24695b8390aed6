using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Common.Configuration;
using Draviza.Piro.RobotService.Gateway.Interface.Messaging;

namespace Draviza.Piro.RobotService.Gateway.Messaging
{
    /// <summary>
    /// Holds the messaging gateways the container supplies. The active one is named by code or,
    /// by default, by the app setting "ActiveMessagingGateway"; with none named no device is
    /// reached.
    /// </summary>
    [Export(typeof(IMessagingGatewayRegistry))]
    public class MessagingGatewayRegistry : IMessagingGatewayRegistry, IPartImportsSatisfiedNotification
    {
        [ImportMany]
        private IEnumerable<IMessagingGateway> _messagingGateways = new IMessagingGateway[0];

        public MessagingGatewayRegistry()
        {
            ActiveGatewayName = AppSettings.GetValue("ActiveMessagingGateway");
        }

        public string ActiveGatewayName { get; set; }

        public void OnImportsSatisfied()
        {
            Init();
        }

        public void Init()
        {
            foreach (IMessagingGateway gateway in _messagingGateways)
                gateway.Init();
        }

        public IMessagingGateway GetActiveGateway()
        {
            return GetGatewayForName(ActiveGatewayName);
        }

        public IMessagingGateway GetGatewayForName(string name)
        {
            return _messagingGateways.FirstOrDefault(g => g.RegisteredName == name);
        }
    }
}
