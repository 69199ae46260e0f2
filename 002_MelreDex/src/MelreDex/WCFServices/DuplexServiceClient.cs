using System;
using System.ServiceModel;
using System.Threading;

namespace MelreDex.WCFServices
{
	/// <summary>
	/// Base of the client wrappers: one duplex channel to a service contract at its
	/// WcfUriProvider address, with this object receiving the callbacks (on the WCF thread).
	/// Connect opens and subscribes once; a call that fails marks the channel broken and returns
	/// the default value, and the next call or Connect opens a new channel.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public abstract class DuplexServiceClient<TContract> where TContract : class
	{
		private readonly object sync = new object();
		private DuplexChannelFactory<TContract> factory;
		private TContract channel;

		protected readonly string SubscriberId = Guid.NewGuid().ToString();

		protected abstract Uri Address { get; }

		/// <summary>Subscribes this object to the service's callbacks on a fresh channel.</summary>
		protected abstract bool Subscribe(TContract service);

		public bool IsConnected
		{
			get
			{
				var communicationObject = channel as ICommunicationObject;
				return communicationObject != null && communicationObject.State == CommunicationState.Opened;
			}
		}

		public bool Connect()
		{
			lock (sync)
			{
				if (IsConnected)
					return true;
				Disconnect();
				try
				{
					factory = new DuplexChannelFactory<TContract>(new InstanceContext(this), PipeBindingFactory.Create(), new EndpointAddress(Address));
					channel = factory.CreateChannel();
					((ICommunicationObject)channel).Open();
					if (Subscribe(channel))
						return true;
				}
				catch (Exception)
				{
				}
				Disconnect();
				return false;
			}
		}

		private void Disconnect()
		{
			var communicationObject = channel as ICommunicationObject;
			channel = null;
			try
			{
				if (communicationObject != null)
					communicationObject.Abort();
				if (factory != null)
					factory.Abort();
			}
			catch (Exception)
			{
			}
			factory = null;
		}

		protected T Call<T>(Func<TContract, T> operation)
		{
			var service = channel;
			if (service == null && Connect())
				service = channel;
			if (service == null)
				return default(T);
			try
			{
				return operation(service);
			}
			catch (CommunicationException)
			{
			}
			catch (TimeoutException)
			{
			}
			lock (sync)
			{
				if (channel == service)
					Disconnect();
			}
			return default(T);
		}

		protected void Call(Action<TContract> operation)
		{
			Call<bool>(service => { operation(service); return true; });
		}

		/// <summary>
		/// Runs the work on a pool thread; an exception from it is dropped so the process survives
		/// a lost service.
		/// </summary>
		public void ExecuteAsync(Action work)
		{
			ThreadPool.QueueUserWorkItem(state => { try { work(); } catch (Exception) { } });
		}

		public void ExecuteAsync<T>(Action<T> work, T argument)
		{
			ExecuteAsync(() => work(argument));
		}

		protected static void Raise(Action handler)
		{
			if (handler != null)
				handler();
		}

		protected static void Raise<T>(Action<T> handler, T value)
		{
			if (handler != null)
				handler(value);
		}

		protected static void Raise<T1, T2>(Action<T1, T2> handler, T1 value1, T2 value2)
		{
			if (handler != null)
				handler(value1, value2);
		}
	}
}
