using IDS.WebSockets.Server;
using IDS.WebSockets;

namespace SOLMEVIKConsoleHost
{
    class Monitoring : WebSocketBehavior
    {
        protected override void OnOpen()
        {
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            base.Sessions.Broadcast(e.Data);
        }

        protected override void OnClose(CloseEventArgs e)
        {
        }
    }
}
