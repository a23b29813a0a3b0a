using WebSocketSharp;
using WebSocketSharp.Server;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace SOLMEVIKWindowsService
{
    class WebSocket
    {
        private TraceSource tracer = new TraceSource("SOLMEVIKWindowsService");
        private WebSocketServer wssv = null;
        private Monitoring monitoring = null;

        //-------------------------------------------------------------------------------------------------------------
        public void StartWebSocket()
        {
            tracer.TraceInformation("WebSocket.StartWebSocket");

            wssv = new WebSocketServer(4649);

            wssv.AddWebSocketService<Monitoring>("/Monitoring");

            wssv.Start();

            if (wssv.IsListening)
            {
                tracer.TraceEvent(TraceEventType.Information, 0, "Listening on Port {0}, and providing WebSocket services:", wssv.Port);
                foreach (var path in wssv.WebSocketServices.Paths)
                    tracer.TraceEvent(TraceEventType.Information, 0, "- {0}", path);
            }
        }

        //-------------------------------------------------------------------------------------------------------------
        public void StopWebSocket()
        {
            tracer.TraceInformation("WebSocket.StopWebSocket");

            if (wssv != null)
            {
                wssv.Stop();
                wssv = null;
            }
        }
    }
}
