using WebSocketSharp;
using WebSocketSharp.Server;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace SOLMEVIKWindowsService
{
    class Monitoring :  WebSocketBehavior
    {
        protected override void OnOpen()
        {
        }
        protected override void OnMessage(MessageEventArgs e)
        {
            // Each message from a client is relayed to every connected session, the sender
            // included.
            Sessions.Broadcast(e.Data);
        }
        protected override void OnClose(CloseEventArgs e)
        {
        }
    }
}
