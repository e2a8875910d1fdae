using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Valvabex.ProtocolManager.Impl
{
    /// <summary>
    /// Sends each fault under its operation's reply action. Mono's duplex client channel only hands
    /// a message back to the waiting call when the action is a reply action of the contract; a
    /// fault under the default fault action is thrown on its receive thread instead, which stops
    /// the channel and leaves the call waiting until it times out.
    /// </summary>
    public class FaultReplyBehavior : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var faultException = error as FaultException;
            if (faultException == null || OperationContext.Current == null)
                return;
            fault = Message.CreateMessage(version, faultException.CreateMessageFault(),
                OperationContext.Current.IncomingMessageHeaders.Action + "Response");
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
