namespace Draviza.Piro.RobotService.Gateway
{
    using System;
    using System.ComponentModel.Composition;

    using global::Draviza.Piro.RobotService.Gateway.Interface;
    using global::Draviza.Piro.RobotService.Gateway.Interface.Messaging;
    using global::Draviza.Piro.RobotService.Gateway.Messaging.Exceptions;

    using global::Draviza.Piro.RobotService.PathFinder;

    /// <summary>
    /// General device gateway.
    /// </summary>
    [Export(typeof(IDeviceGateway))]
    public class DeviceGateway : IDeviceGateway
    {
        /// <summary>
        /// Handle for DeviceGatewayDataReceived event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="eArgs">Event arguments.</param>
        public delegate void DeviceGatewayDataReceivedHandler(object sender, DeviceGatewayDataReceivedEventArgs eArgs);

        /// <summary>
        /// Handle for DeviceGatewayStateChanged event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="eArgs">Event arguments.</param>
        public delegate void DeviceGatewayStateChangedHandler(object sender, DeviceGatewayStateChangedEventArgs eArgs);

        /// <summary>
        /// Fires when data is received on the gateway.
        /// </summary>
        public event DeviceGatewayDataReceivedHandler DeviceGatewayDataReceived;

        /// <summary>
        /// Fires when the state of the device gateway changes.
        /// </summary>
        internal event DeviceGatewayStateChangedHandler DeviceGatewayStateChanged;

        /// <summary>
        /// Supplied by MEF composition; it is null if the class is created with new instead of
        /// through the container, and then every member throws.
        /// </summary>
        [Import]
        private IMessagingGatewayRegistry _messagingGatewayRegistry;

        /// <summary>
        /// Gets a value indicating whether the device is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // The active gateway can change between calls, so it is looked up on each access
                // instead of being cached.
                IMessagingGateway activeGateway = this._messagingGatewayRegistry.GetActiveGateway();

                if (activeGateway == null)
                {
                    return false;
                }

                return activeGateway.IsConnected;
            }
        }

        /// <summary>
        /// Send a message to the device gateway.
        /// </summary>
        /// <param name="bytesToSend">Bytes to be send to the device gateway.</param>
        public void Send(byte[] bytesToSend)
        {

            // Any failure, including a missing active gateway (NullReferenceException), is wrapped
            // as DeviceGatewaySendException, so callers handle one exception type.
            try
            {
                IMessagingGateway activeGateway = this._messagingGatewayRegistry.GetActiveGateway();
                activeGateway.Send(bytesToSend);

            }
            catch (Exception e)
            {

                throw new DeviceGatewaySendException(e.Message, e);
            }

        }

        /// <summary>
        /// Notifies the gateway that data is received.
        /// </summary>
        /// <param name="receivedBytes">Received bytes.</param>
        public void NotifyDataReceived(byte[] receivedBytes)
        {

            // Without subscribers the received bytes are discarded.
            if (DeviceGatewayDataReceived == null)
            {
                return;
            }

            DeviceGatewayDataReceivedEventArgs eventArgs = new DeviceGatewayDataReceivedEventArgs(receivedBytes);
            DeviceGatewayDataReceived(this, eventArgs);
        }

        /// <summary>
        /// Notifies the gateway that the state changed.
        /// </summary>
        /// <param name="stateEvent">Summary of event.</param>
        public void NotifyStateChanged(DeviceGatewayStateEvent stateEvent)
        {

            if (DeviceGatewayStateChanged != null)
            {

                // No additional data is attached to the state event; only the state summary is
                // forwarded.
                DeviceGatewayStateChanged(this, new DeviceGatewayStateChangedEventArgs(stateEvent, null));

            }
        }

        /// <summary>
        /// Connects the active messaging gateway.
        /// </summary>
        public void Connect()
        {
            IMessagingGateway activeGateway = this._messagingGatewayRegistry.GetActiveGateway();

            // Without an active gateway Connect does nothing and throws nothing, so callers should
            // check IsConnected afterwards.
            if (activeGateway != null)
            {
                bool wasConnected = activeGateway.Connect();
                if (!wasConnected)
                {
                    throw new DeviceConnectionFailedException("unableToConnect");
                }
            }
        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        public void Disconnect()
        {
            IMessagingGateway activeGateway = this._messagingGatewayRegistry.GetActiveGateway();
            // Unlike Send, a missing active gateway is silently ignored here.
            activeGateway?.Disconnect();
        }

        /// <summary>
        /// Gets the number of devices connected to the gateway, 0 if no gateway is active.
        /// </summary>
        public int ConnectedDeviceCount
        {
            get
            {
                IMessagingGateway activeGateway = this._messagingGatewayRegistry.GetActiveGateway();

                if (activeGateway != null)
                {
                    return activeGateway.ConnectedDeviceCount;
                }


                return 0;
            }
        }
    }
}
