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
                Uri[] adrbase = new Uri[IPs.Count];
                for (int i = 0; i < IPs.Count; i++)
                {
                    // this address with be the future base address for the service, add more address if needed
                    adrbase[i] = new Uri(String.Format("http://{0}:8888/TelveMex", IPs[i]));
                }
                Uri[] adrbaseEx = new Uri[IPs.Count];
                for (int i = 0; i < IPs.Count; i++)
                {
                    // this address with be the future base address for the service, add more address if needed
                    adrbaseEx[i] = new Uri(String.Format("http://{0}:8888/TelveMexEx", IPs[i]));
                }

                // create service host
                object[] myWebServants = new object[]
                {
                new WebServant(),
                new WebServantEx(),
                new WebServantMicro(),
                };

                myServiceHosts = new List<ServiceHost>();
                ServiceHost myNetTcpServiceHost = null;
                ServiceHost myHttpServiceHost = null;

                // A host is kept only when the configuration file gives it endpoints.
                try
                {
                    myNetTcpServiceHost = new ServiceHost(myWebServants[0]);
                    if (myNetTcpServiceHost.Description.Endpoints.Count == 0)
                        myNetTcpServiceHost = null;
                    else
                        myServiceHosts.Add(myNetTcpServiceHost);
                }
                catch { }

                try
                {
                    myHttpServiceHost = new ServiceHost(myWebServants[1]);
                    if (myHttpServiceHost.Description.Endpoints.Count == 0)
                        myHttpServiceHost = null;
                    else
                        myServiceHosts.Add(myHttpServiceHost);
                }
                catch { }

                // The micro service has its endpoint in the configuration file only.
                try
                {
                    myServiceHosts.Add(new ServiceHost(myWebServants[2]));
                }
                catch { }

                // Only if we didn't found configuration file we try to contrsuct this service with defined HTTP base address.
                if (myNetTcpServiceHost == null)
                {
                    for (int i = 0; i < adrbase.Length; i++)
                    {
                        myNetTcpServiceHost = new ServiceHost(myWebServants[0], adrbase[i]);
                        tracer.TraceEvent(TraceEventType.Information, 0, "Found service: {0}", myNetTcpServiceHost.BaseAddresses[0].ToString());

                        myServiceHosts.Add(myNetTcpServiceHost);
                    }
                }
                if (myHttpServiceHost == null)
                {
                    for (int i = 0; i < adrbaseEx.Length; i++)
                    {
                        myHttpServiceHost = new ServiceHost(myWebServants[1], adrbaseEx[i]);
                        tracer.TraceEvent(TraceEventType.Information, 0, "Found service: {0}", myHttpServiceHost.BaseAddresses[0].ToString());

                        myServiceHosts.Add(myHttpServiceHost);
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
