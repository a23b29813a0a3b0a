using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ServiceModel;
using System.Net;

using DalbeNix;
using SOLMEVIKWindowsService.Properties;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SOLMEVIKWindowsService
{
    internal class SOLMEVIKConsoleHost
    {
        /// <summary>
        /// Static, so every instance shares one host list.
        /// </summary>
        static internal List<ServiceHost> myServiceHosts = new List<ServiceHost>();
        private TraceSource tracer = new TraceSource("SOLMEVIKWindowsService");

        public SOLMEVIKConsoleHost()
        {
            tracer.TraceInformation("SOLMEVIKConsoleHost.ctor");
        }
        public void Open()
        {
            tracer.TraceInformation("SOLMEVIKConsoleHost.OnStart");
            try
            {
                // Close runs first so that a repeated Open releases the hosts from an earlier call
                // before new ones are built.
                Close();

                List<IPAddress> localAddresses = new List<IPAddress>(Dns.GetHostAddresses(Dns.GetHostName()));
                if (IPAddress.Loopback != null) localAddresses.Add(IPAddress.Loopback);

                const string SERVICE_PATH = "TelveMex";
                const string SERVICE_PATH_EX = "TelveMexEx";

                // Only IPv4 addresses remain, including those returned by DNS.
                localAddresses.RemoveAll(i => i.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork);


                Uri[] baseAddresses = new Uri[localAddresses.Count];
                for (int i = 0; i < localAddresses.Count; i++)
                {
                    // Both services share port 8888 and differ only in path, TelveMex or
                    // TelveMexEx.
                    baseAddresses[i] = new Uri(string.Format("http://{0}:8888/{1}", localAddresses[i], SERVICE_PATH));
                }

                Uri[] baseAddressesEx = new Uri[localAddresses.Count];
                for (int i = 0; i < localAddresses.Count; i++)
                {
                    baseAddressesEx[i] = new Uri(string.Format("http://{0}:8888/{1}", localAddresses[i], SERVICE_PATH_EX));
                }

                // Hosts built from an object reuse that one instance, which WCF allows only for
                // single-instance services; Open throws otherwise.
                object[] webServants = { Activator.CreateInstance<DalbeNix.WebServant>(), Activator.CreateInstance<DalbeNix.WebServantEx>(), Activator.CreateInstance<DalbeNix.WebServantMicro>() };

                myServiceHosts = new List<ServiceHost>();

                ServiceHost webServantHost = null;
                ServiceHost webServantExHost = null;

                // A host is kept only when the configuration file gives it endpoints.
                try
                {
                    webServantHost = new ServiceHost(webServants[0]);
                    if (webServantHost.Description.Endpoints.Count == 0)
                        webServantHost = null;
                    else
                        myServiceHosts.Add(webServantHost);
                }
                catch { }
                try
                {
                    webServantExHost = new ServiceHost(webServants[1]);
                    if (webServantExHost.Description.Endpoints.Count == 0)
                        webServantExHost = null;
                    else
                        myServiceHosts.Add(webServantExHost);
                }
                catch { }

                // The micro service has its endpoint in the configuration file only.
                try
                {
                    // Added without an endpoint check; with no configured endpoint its Open throws
                    // and is traced below.
                    myServiceHosts.Add(new ServiceHost(webServants[2]));
                }
                catch { }

                // Fallback: one host per IPv4 address, each with a single base address, and WCF
                // adds default endpoints for it.
                if (webServantHost == null)
                {
                    for (int i = 0; i < baseAddresses.Length; i++)
                    {
                        webServantHost = new ServiceHost(webServants[0], baseAddresses[i]);
                        // Each fallback host has exactly one base address, so index 0 is that
                        // address.
                        tracer.TraceEvent(TraceEventType.Information, 0, "Found service: {0}", webServantHost.BaseAddresses[0].ToString());
                        myServiceHosts.Add(webServantHost);
                    }
                }

                if (webServantExHost == null)
                {
                    for (int i = 0; i < baseAddressesEx.Length; i++)
                    {
                        webServantExHost = new ServiceHost(webServants[1], baseAddressesEx[i]);
                        tracer.TraceEvent(TraceEventType.Information, 0, "Found service: {0}", webServantExHost.BaseAddresses[0].ToString());
                        myServiceHosts.Add(webServantExHost);
                    }
                }

                for (int i = 0; i < myServiceHosts.Count; i++)
                {
                    try
                    {
                        // A failed Open leaves that host faulted in the list for Close to abort,
                        // and the remaining hosts still open.
                        myServiceHosts[i].Open();
                    }
                    catch
                    {
                        tracer.TraceEvent(TraceEventType.Information, 0, "Couldn't open the service for the baseAddres: {0}", string.Join(", ", myServiceHosts[i].BaseAddresses));
                    }
                }
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Critical, 0, "ConsoleHost start error: {0}", e.ToString());
            }
        }

        public void Close()
        {
            tracer.TraceInformation("SOLMEVIKConsoleHost.OnStop");
            if (myServiceHosts != null)
            {
                // A host that failed to open is faulted, and only Abort releases it.
                foreach (ServiceHost myServiceHost in myServiceHosts) if (myServiceHost != null && myServiceHost.State == CommunicationState.Faulted) myServiceHost.Abort(); else if (myServiceHost != null) myServiceHost.Close();
                // Open assigns a new list, so the null here lasts only until the next Open.
                myServiceHosts = null;
            }
        }
    }
}
