/*
 * Provides a WSHttpBinding that turns off HTTP keep-alive, so each request opens a new connection
 * instead of reusing a persistent one.
 */
using System.ServiceModel.Channels;

namespace OnvifCamera
{
    internal class WSHttpBindingNoKeepAlive : System.ServiceModel.WSHttpBinding
    {
        public WSHttpBindingNoKeepAlive(System.ServiceModel.SecurityMode securityMode) : base(securityMode) { }
        protected override System.ServiceModel.Channels.TransportBindingElement GetTransport() {
            System.ServiceModel.Channels.TransportBindingElement transport = base.GetTransport();
            // HTTPS transports derive from HttpTransportBindingElement, so they are covered too;
            // any other transport is returned unchanged.
            if (transport is System.ServiceModel.Channels.HttpTransportBindingElement) {
                ((System.ServiceModel.Channels.HttpTransportBindingElement)(transport)).KeepAliveEnabled = false;
            }
            return transport;
        }
    }
}
