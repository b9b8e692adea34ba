// Stand-in for the Ninja.WebSockets package (not served by the registry): only the client
// factory that DradeZo calls, over System.Net.WebSockets.ClientWebSocket.
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ninja.WebSockets
{
    public class WebSocketClientFactory
    {
        /// <summary>
        /// Connects to the given URI; http and https become ws and wss, since DradeZo also
        /// connects to its API URL.
        /// </summary>
        public async Task<WebSocket> ConnectAsync(Uri uri)
        {
            var builder = new UriBuilder(uri);
            if (builder.Scheme == Uri.UriSchemeHttp)
                builder.Scheme = "ws";
            else if (builder.Scheme == Uri.UriSchemeHttps)
                builder.Scheme = "wss";

            var webSocket = new ClientWebSocket();
            await webSocket.ConnectAsync(builder.Uri, CancellationToken.None);
            return webSocket;
        }
    }
}
