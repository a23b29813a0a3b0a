using System;
using System.Diagnostics;
using System.ServiceProcess;

using DalbeNix;

namespace SOLMEVIKWindowsService
{
    public partial class SOLMEVIKWindowsService : ServiceBase
    {
        private TraceSource tracer = new TraceSource("SOLMEVIKWindowsService");
        private SOLMEVIKConsoleHost SOLMEVIKHost =null;
        private WebSocket ws = null;

        public SOLMEVIKWindowsService()
        {
            tracer.TraceInformation("SOLMEVIKWindowsService.ctor");
            InitializeComponent();
            // Built once here and reused across every OnStart and OnStop.
            SOLMEVIKHost = new SOLMEVIKConsoleHost();
            ws = new WebSocket();
        }

        protected override void OnStart(string[] args)
        {
            tracer.TraceInformation("SOLMEVIKWindowsService.OnStart");
            try
            {
                // Open traps its own errors, so this catch mostly sees failures from
                // StartWebSocket.
                SOLMEVIKHost.Open();
                ws.StartWebSocket();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Critical, 0, "Service start error: {0}", e.ToString());
            }
        }

        protected override void OnStop()
        {
            tracer.TraceInformation("SOLMEVIKWindowsService.OnStop");
            try
            {
                // If Close throws, StopWebSocket is skipped and the WebSocket server keeps
                // running.
                SOLMEVIKHost.Close();
                ws.StopWebSocket();
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Critical, 0, "Service stop error: {0}", e.ToString());
            }
        }
        
    }
}
