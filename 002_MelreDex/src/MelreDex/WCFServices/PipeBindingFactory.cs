using System;
using System.ServiceModel;

namespace MelreDex.WCFServices
{
	/// <summary>
	/// The client side of the named-pipe binding the service hosts use (PipeServiceDescriptor):
	/// no security (transport security for the activation and update services), unlimited reader
	/// quotas, long receive timeout so the callback channel stays open.
	/// </summary>
	public static class PipeBindingFactory
	{
		public static NetNamedPipeBinding Create(NetNamedPipeSecurityMode securityMode = NetNamedPipeSecurityMode.None)
		{
			var binding = new NetNamedPipeBinding(securityMode);
			binding.Security.Transport.ProtectionLevel = securityMode == NetNamedPipeSecurityMode.None ? System.Net.Security.ProtectionLevel.None : System.Net.Security.ProtectionLevel.EncryptAndSign;
			binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
			binding.MaxReceivedMessageSize = int.MaxValue;
			binding.MaxBufferSize = int.MaxValue;
			binding.ReceiveTimeout = TimeSpan.FromHours(4);
			return binding;
		}
	}
}
