using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Valvabex.Generics.Services
{
	/// <summary>
	/// The per-session instance contexts of the host's endpoints, kept under a lock. Mono's own provider keeps them in
	/// a Dictionary without one, so two clients opening sessions at once can corrupt it, and a request of either is
	/// then never answered. Like Mono's, a context is found by the channel's session and closed with its channel.
	/// </summary>
	public sealed class SessionInstanceContexts : IInstanceContextProvider, IServiceBehavior
	{
		private readonly Dictionary<string, InstanceContext> m_Contexts = new Dictionary<string, InstanceContext>();

		public InstanceContext GetExistingInstanceContext(Message message, IContextChannel channel)
		{
			InstanceContext found;
			lock (m_Contexts)
				return m_Contexts.TryGetValue(channel.SessionId ?? string.Empty, out found) ? found : null;
		}

		public void InitializeInstanceContext(InstanceContext instanceContext, Message message, IContextChannel channel)
		{
			string key = channel.SessionId ?? string.Empty;
			lock (m_Contexts)
				m_Contexts[key] = instanceContext;
			channel.Closed += delegate
			{
				lock (m_Contexts)
					m_Contexts.Remove(key);
				instanceContext.Close();
			};
		}

		public bool IsIdle(InstanceContext instanceContext) { return false; }

		public void NotifyIdle(InstanceContextIdleCallback callback, InstanceContext instanceContext) { }

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
			Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

		/// <summary>
		/// Takes the place of the session provider on each endpoint that has one (the metadata endpoints keep theirs).
		/// </summary>
		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher channels in serviceHostBase.ChannelDispatchers)
				foreach (EndpointDispatcher endpoint in channels.Endpoints)
					if (endpoint.DispatchRuntime.InstanceContextProvider?.GetType().Name == "SessionInstanceContextProvider")
						endpoint.DispatchRuntime.InstanceContextProvider = new SessionInstanceContexts();
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }
	}
}
