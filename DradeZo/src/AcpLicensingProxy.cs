/*
 * Fetches license information over a WebSocket by sending one hand-built JSON request and parsing
 * the first reply. Each GetLicenseInfo call opens its own socket to the licensing URL and disposes
 * it afterwards. It starts Receive first, then runs Send, then awaits the reply. The bearer token
 * given to the constructor goes into the request headers.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DradeZo.Internal;
using Newtonsoft.Json;
using Ninja.WebSockets;

namespace DradeZo
{
  public class AcpLicensingProxy
  {
	private Uri _licensingUrl;
	private string _token;
	  

	public AcpLicensingProxy(Uri licensingUrl, string token)
	{
	  _licensingUrl = licensingUrl;
	  _token = token;
	}

	public async Task<LicenseInfo> GetLicenseInfo()
	{
	  using (WebSocket webSocket = await new WebSocketClientFactory().ConnectAsync(_licensingUrl))
		{
			// The receive is started before the request is sent, so a read is already waiting on
			// this socket when the reply arrives.
			Task<LicenseInfo> readTask = Receive(webSocket);

			await Send(webSocket);

			return await readTask;
	  }
	}

	private async Task<LicenseInfo> Receive(WebSocket webSocket)
	{
	  // One 10 KiB buffer gets a single receive. Only the Count bytes that receive reports are
	  // decoded.
	  var buffer = new ArraySegment<Byte>(new Byte[1024 * 10]);

	  var receiveResult = await webSocket.ReceiveAsync(buffer, CancellationToken.None);

	  if (receiveResult.MessageType == WebSocketMessageType.Text)
	  {
		string responseString =Encoding.UTF8.GetString(buffer.Array, 0, receiveResult.Count);

		return JsonConvert.DeserializeObject<LicenseInfo>(responseString);
	  }

	  // Any non-text frame, such as a close frame, yields null rather than a parsed object.
	  return null;
	}

	private async Task Send(WebSocket webSocket)
	{
	  var stringToSend = $"{{\"acp\":\"1.0\",\"id\":\"327\",\"path\":\"/v2/licenses?filter[app.service]=updater&filter[best_expiration]=1\",\"host\":\"backend\",\"verb\":\"GET\",\"headers\":{{\"Cache-Control\":\"no-cache\",\"Via\":\"acp/1.0 updater, acp/1.0 launcher\",\"Authorization\":\"Bearer {_token}\"}}}}";

	  var bytesToSend = Encoding.UTF8.GetBytes(stringToSend);

	  var buffer = new ArraySegment<Byte>(bytesToSend);

	  await webSocket.SendAsync(buffer, WebSocketMessageType.Text, true, CancellationToken.None);
	}
  }
}
