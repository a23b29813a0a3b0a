using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using DalbeNix;
using IxriTec.Aldario.FENMETRO.VTImpl.Proxy.TelveMex;

namespace IxriTec.Aldario.FENMETRO.VTImpl.Proxy
{
	internal partial class VTImplProxy
	{
		/// <summary>
		/// Opens a duplex client, with this object receiving the callbacks, on the endpoint that the
		/// configuration gives for the service's contract, addressed to the remote machine of
		/// newInfo. The connection is not used: the remote terminal keeps the data. A proxy to
		/// "localhost" would call back into the service of its own machine, so it is refused.
		/// </summary>
		public bool Configure(SQLiteConnection newConn, VTInfo newInfo)
		{
			WebServiceExClient client = null;
			try
			{
				tracer.TraceInformation("VTImplProxy.Configure(ip={0}, port={1})", newInfo.ip, newInfo.port);
				if (string.IsNullOrEmpty(newInfo.ip) || newInfo.ip == "localhost")
					throw new Exception("A proxy needs the address of another machine");

				client = new WebServiceExClient(new InstanceContext(this));
				UriBuilder address = new UriBuilder(client.Endpoint.Address.Uri) { Host = newInfo.ip };
				if (newInfo.port != 0)
					address.Port = newInfo.port;
				client.Endpoint.Address = new EndpointAddress(address.Uri);

				// The service calls back at this machine's address: the public one, unless the
				// service is in the public network of this machine.
				WSDualHttpBinding dualBinding = client.Endpoint.Binding as WSDualHttpBinding;
				string publicIp = Properties.Settings.Default.PublicIp;
				if (dualBinding != null && !string.IsNullOrEmpty(publicIp))
				{
					string callbackHost = CheckWhetherInSameNetwork(publicIp, Properties.Settings.Default.PublicMask, newInfo.ip)
						? Dns.GetHostName() : publicIp;
					dualBinding.ClientBaseAddress = new Uri(string.Format("http://{0}/Temporary_Listen_Addresses/{1}/", callbackHost, Guid.NewGuid()));
				}

				remoteDevice = client.GetRemoteDevice("driver=vtlite");
				if (!client.AttachFor(new[] { Notification.Identification, Notification.EnrollProgress, Notification.EnrollSuccess, Notification.NewEvents }))
					throw new Exception("AttachFor failed");

				webServiceClient = client;
				return true;
			}
			catch (Exception e)
			{
				tracer.TraceEvent(TraceEventType.Error, 0, "VTImplProxy.Configure error: {0}", e.ToString());
				if (client != null)
					client.Abort();
				return false;
			}
		}
	}
}
