using System;
using System.ServiceModel;

namespace MelreDex.WCFServices
{
	/// <summary>
	/// The client side of the named-pipe binding the service hosts use (009 PipeServiceDescriptor):
	/// no security, unlimited reader quotas, long receive timeout so the callback channel stays open.
	/// </summary>
	public static class PipeBindingFactory
	{
		public static NetNamedPipeBinding Create()
		{
			var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
			binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
			binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
			binding.MaxReceivedMessageSize = int.MaxValue;
			binding.MaxBufferSize = int.MaxValue;
			binding.ReceiveTimeout = TimeSpan.FromHours(4);
			return binding;
		}
	}
}
