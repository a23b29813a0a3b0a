using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using DalbeNix;
using System.Diagnostics;

namespace SOLMEVIKConsoleHost
{
    class SOLMEVIKConsoleHost
    {
        internal static List<ServiceHost> myServiceHosts = new List<ServiceHost>();

        TraceSource tracer = new TraceSource("SOLMEVIKConsoleHost");

        public SOLMEVIKConsoleHost()
        {
            tracer.TraceInformation("SOLMEVIKConsoleHost.ctor");
        }

        public void Open()
        {
            tracer.TraceInformation("SOLMEVIKConsoleHost.OnStart");
            try
            {
                // Stop and dispose existing service host.
                Close();

                // findout our local IP
                var IPs = new List<IPAddress>(Dns.GetHostAddresses(Dns.GetHostName()));
                if (IPAddress.Loopback != null)
                    IPs.Add(IPAddress.Loopback);
                IPs.RemoveAll(i => i.AddressFamily != AddressFamily.InterNetwork);

                // Prepare the dynamic base address
                Uri[] baseAddresses = new Uri[IPs.Count];
                for (int i = 0; i < IPs.Count; i++)
                {
                    // this address with be the future base address for the service, add more address if needed
                    baseAddresses[i] = new Uri(String.Format("http://{0}:8888/TelveMex", IPs[i]));
                }
                Uri[] baseAddressesEx = new Uri[IPs.Count];
                for (int i = 0; i < IPs.Count; i++)
                {
                    // this address with be the future base address for the service, add more address if needed
                    baseAddressesEx[i] = new Uri(String.Format("http://{0}:8888/TelveMexEx", IPs[i]));
                }

                // create service host
                object[] myWebServants = new object[]
                {
                new WebServant(),
                new WebServantEx(),
                new WebServantMicro(),
                };

                myServiceHosts = new List<ServiceHost>();
                ServiceHost webServantHost = null;
                ServiceHost webServantExHost = null;

                // A host is kept only when the configuration file gives it endpoints.
                try
                {
                    webServantHost = new ServiceHost(myWebServants[0]);
                    if (webServantHost.Description.Endpoints.Count == 0)
                        webServantHost = null;
                    else
                        myServiceHosts.Add(webServantHost);
                }
                catch { }

                try
                {
                    webServantExHost = new ServiceHost(myWebServants[1]);
                    if (webServantExHost.Description.Endpoints.Count == 0)
                        webServantExHost = null;
                    else
                        myServiceHosts.Add(webServantExHost);
                }
                catch { }

                // The micro service has its endpoint in the configuration file only.
                try
                {
                    myServiceHosts.Add(new ServiceHost(myWebServants[2]));
                }
                catch { }

                // Only if we didn't found configuration file we try to contrsuct this service with defined HTTP base address.
                if (webServantHost == null)
                {
                    for (int i = 0; i < baseAddresses.Length; i++)
                    {
                        webServantHost = new ServiceHost(myWebServants[0], baseAddresses[i]);
                        tracer.TraceEvent(TraceEventType.Information, 0, "Found service: {0}", webServantHost.BaseAddresses[0].ToString());

                        myServiceHosts.Add(webServantHost);
                    }
                }
                if (webServantExHost == null)
                {
                    for (int i = 0; i < baseAddressesEx.Length; i++)
                    {
                        webServantExHost = new ServiceHost(myWebServants[1], baseAddressesEx[i]);
                        tracer.TraceEvent(TraceEventType.Information, 0, "Found service: {0}", webServantExHost.BaseAddresses[0].ToString());

                        myServiceHosts.Add(webServantExHost);
                    }
                }

                for (int i = 0; i < myServiceHosts.Count; i++)
                {
                    try
                    {
                        myServiceHosts[i].Open();
                    }
                    catch
                    {
                        tracer.TraceEvent(TraceEventType.Information, 0, "Couldn't open the service for the baseAddres: {0}", string.Join(", ", myServiceHosts[i].BaseAddresses));
                    }
                }
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Critical, 0, "ConsoleHost start error: {0}", ex.ToString());
            }
        }


        public void Close()
        {
            tracer.TraceInformation("SOLMEVIKConsoleHost.OnStop");

            if (myServiceHosts != null)
            {
                foreach (var service in myServiceHosts)
                {
                    // A host that failed to open is faulted, and only Abort releases it.
                    if (service != null && service.State == CommunicationState.Faulted)
                        service.Abort();
                    else if (service != null)
                        service.Close();
                }
                myServiceHosts = null;
            }
        }
    }
}
