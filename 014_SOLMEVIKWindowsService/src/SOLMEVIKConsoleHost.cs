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
                Close();

                List<IPAddress> localEndPoint = new List<IPAddress>(Dns.GetHostAddresses(Dns.GetHostName()));
                if (IPAddress.Loopback != null) localEndPoint.Add(IPAddress.Loopback);

                const string SERVICE_TEST = "TelveMex";
                const string SERVICE_TEST_EX = "TelveMexEx";

                localEndPoint.RemoveAll(i => i.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork);


                Uri[] baseAddresses = new Uri[localEndPoint.Count];
                for (int i = 0; i < localEndPoint.Count; i++)
                {
                    baseAddresses[i] = new Uri(string.Format("http://{0}:8888/{1}", localEndPoint[i], SERVICE_TEST));
                }

                Uri[] baseAddressesEx = new Uri[localEndPoint.Count];
                for (int i = 0; i < localEndPoint.Count; i++)
                {
                    baseAddressesEx[i] = new Uri(string.Format("http://{0}:8888/{1}", localEndPoint[i], SERVICE_TEST_EX));
                }

                object[] serviceTypes = { Activator.CreateInstance<DalbeNix.WebServant>(), Activator.CreateInstance<DalbeNix.WebServantEx>(), Activator.CreateInstance<DalbeNix.WebServantMicro>() };

                myServiceHosts = new List<ServiceHost>();

                ServiceHost template = null;
                ServiceHost templateEx = null;

                // A host is kept only when the configuration file gives it endpoints.
                try
                {
                    template = new ServiceHost(serviceTypes[0]);
                    if (template.Description.Endpoints.Count == 0)
                        template = null;
                    else
                        myServiceHosts.Add(template);
                }
                catch { }
                try
                {
                    templateEx = new ServiceHost(serviceTypes[1]);
                    if (templateEx.Description.Endpoints.Count == 0)
                        templateEx = null;
                    else
                        myServiceHosts.Add(templateEx);
                }
                catch { }

                // The micro service has its endpoint in the configuration file only.
                try
                {
                    myServiceHosts.Add(new ServiceHost(serviceTypes[2]));
                }
                catch { }

                if (template == null)
                {
                    for (int i = 0; i < baseAddresses.Length; i++)
                    {
                        template = new ServiceHost(serviceTypes[0], baseAddresses[i]);
                        tracer.TraceEvent(TraceEventType.Information, 0, "Found service: {0}", template.BaseAddresses[0].ToString());
                        myServiceHosts.Add(template);
                    }
                }

                if (templateEx == null)
                {
                    for (int i = 0; i < baseAddressesEx.Length; i++)
                    {
                        templateEx = new ServiceHost(serviceTypes[1], baseAddressesEx[i]);
                        tracer.TraceEvent(TraceEventType.Information, 0, "Found service: {0}", templateEx.BaseAddresses[0].ToString());
                        myServiceHosts.Add(templateEx);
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
                myServiceHosts = null;
            }
        }
    }
}
