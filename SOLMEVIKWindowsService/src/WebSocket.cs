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
        private WebSocketServer webSocketServer = null;
        private Monitoring monitoring = null;

        //-------------------------------------------------------------------------------------------------------------
        public void StartWebSocket()
        {
            tracer.TraceInformation("WebSocket.StartWebSocket");

            // The console host uses the same fixed port 4649, so this and it cannot listen at once
            // on one machine.
            webSocketServer = new WebSocketServer(4649);

            webSocketServer.AddWebSocketService<Monitoring>("/Monitoring");

            // The listening port and service paths are traced only when Start leaves the server
            // listening.
            webSocketServer.Start();

            if (webSocketServer.IsListening)
            {
                tracer.TraceEvent(TraceEventType.Information, 0, "Listening on Port {0}, and providing WebSocket services:", webSocketServer.Port);
                foreach (var path in webSocketServer.WebSocketServices.Paths)
                    tracer.TraceEvent(TraceEventType.Information, 0, "- {0}", path);
            }
        }

        //-------------------------------------------------------------------------------------------------------------
        public void StopWebSocket()
        {
            tracer.TraceInformation("WebSocket.StopWebSocket");

            if (webSocketServer != null)
            {
                webSocketServer.Stop();
                // Clearing the field makes a repeated OnStop do nothing here.
                webSocketServer = null;
            }
        }
    }
}
