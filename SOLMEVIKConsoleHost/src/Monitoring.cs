/*
 * Rebroadcasts the data of each message received on this service to every session of the service,
 * the sender included. Opening and closing a connection do nothing.
 */
using WebSocketSharp.Server;
using WebSocketSharp;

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
