/*
 * Talks to the backend over HTTP and WebSockets. The HTTP methods handle OAuth grants, anonymous
 * user, device and app-instance registration, and payment URLs; each builds a disposable
 * HttpClient on _apiUrl and throws on a non-success status. License, user-info and dashboard
 * queries each open a short-lived WebSocket to _apiUrl, send one JSON request and scan the frames
 * that come back. A long-lived backend socket at _webSocketUrl is shared through fields:
 * OpenBackendWebSocketAndSendPing must run before RegisterToBackendNotifications.
 * CloseConnectionWithBackendSocketAsync stops the listening loop and disposes the socket.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DradeZo.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninja.WebSockets;

namespace DradeZo
{
  public class DalrotiaConnectApiProxy
  {
	  private readonly string _apiUrl;
	  private readonly string _webSocketUrl;
	  /// <summary>
	  /// Set by the notification loop once it sees cancellation, so the close routine can wait for
	  /// the loop to stop before disposing the socket.
	  /// </summary>
	  private AutoResetEvent _waitCloseBackendSocket = new AutoResetEvent(false);
	  /// <summary>
	  /// These three fields are replaced on every open, including reconnects started by the loop.
	  /// The anonymous token is kept so that a reconnect can reuse it.
	  /// </summary>
	  private WebSocket _backendWebSocket;
	  private CancellationTokenSource _ctsBackend;
	  private string _anonymousToken;
	  /// <summary>
	  /// The backend socket's receive buffer, and a receive on it that outlived its wait.
	  /// </summary>
	  private readonly ArraySegment<Byte> _receiveBuffer = new ArraySegment<Byte>(new Byte[1024 * 10]);
	  private Task<WebSocketReceiveResult> _pendingReceive;

	  public DalrotiaConnectApiProxy(string apiUrl, string webSocketUrl)
	  {
		  _apiUrl = apiUrl;
		  _webSocketUrl = webSocketUrl;
	  }

	  /// <summary>
	  /// Runs on the thread pool. It returns the text of the first reply that arrives within 10
	  /// seconds, or null. If connecting throws, the task faults, and the token and cancellation
	  /// source have already been replaced.
	  /// </summary>
	  public Task<string> OpenBackendWebSocketAndSendPing(string anonymousToken)
	  {
		  return Task.Run(async () =>
		  {
			  _anonymousToken = anonymousToken;
			  _ctsBackend = new CancellationTokenSource();
			  var webSocket = await new WebSocketClientFactory().ConnectAsync(new Uri(_webSocketUrl));
			  _backendWebSocket = webSocket;
			  // Drops any receive still pending on the previous socket, so the first read starts a
			  // fresh receive on the new one.
			  _pendingReceive = null;

			  await SendPingRequestToBackend(_backendWebSocket, anonymousToken);
			  // This read is synchronous inside the task and blocks it for up to 10000 ms.
			  return ReadFromBackendWebSocket(10000);
		  });

	  }

	  /// <summary>
	  /// Starts the listening loop in the background and returns at once. Each read waits at most 5
	  /// seconds, so a cancellation is noticed within about 5 seconds of the read that was in
	  /// progress.
	  /// </summary>
	  public void RegisterToBackendNotifications(Action<string> onNotificationReceived)
	  {
		  if (_backendWebSocket == null)
		  {
			  throw new ObjectDisposedException("The backend socket is null. Please call the proper method to open it and retry!");
		}

		  Task.Run(() =>
		  {
			  while (true)
			{
					try
				{

						// Cancellation is only checked between reads; a read already in progress
						// runs to its timeout first.
						if (_ctsBackend.IsCancellationRequested == false)
					{
								// Null means a timeout or a non-text frame, and the loop simply
								// reads again.
								var notification = ReadFromBackendWebSocket(5000);

						if (notification != null)
						{
								// The callback runs on the loop's thread. An exception it throws
								// lands in the catch below and is ignored while the socket is
								// open.
								onNotificationReceived(notification);
						}
							
					}
					else
					{
						// Wakes CloseConnectionWithBackendSocketAsync, which is waiting up to 7
						// seconds on this event.
						_waitCloseBackendSocket.Set();
						break;
					}
				}
					catch
				{
						// Any failure while the socket is still open is swallowed and the loop
						// continues; only a socket that is no longer open triggers a reconnect.
						// A reconnect that fails, as while the backend is unreachable, is tried
						// again 5 seconds on.
						if (_backendWebSocket.State != WebSocketState.Open)
					{
						try
						{
							// Reopens and pings through the same fields. The ping reply it returns
							// is discarded, and a failure surfaces from Wait as an exception.
							OpenBackendWebSocketAndSendPing(_anonymousToken).Wait();
						}
						catch
						{
							Thread.Sleep(5000);
						}
					}
				}

			}

		  });
	  }

	  /// <summary>
	  /// Fire-and-forget: returns before the socket is disposed. The socket is disposed after the
	  /// loop signals or after 7 seconds, whichever comes first. Seven seconds exceeds the loop's
	  /// 5-second read wait, so a running loop normally signals first. Any exception, such as the
	  /// one thrown when no socket was ever opened, is swallowed.
	  /// </summary>
	  public void CloseConnectionWithBackendSocketAsync()
	  {
		  Task.Run(() =>
		  {

			  try
			{
					_ctsBackend?.Cancel();
					_waitCloseBackendSocket.WaitOne(7000);
					_backendWebSocket.Dispose();
			}
			  catch
			{
			}
		  });
	  }


	  /// <summary>
	  /// Sends the ping as one text frame. It is an ACP-style JSON envelope with id, acp, host,
	  /// verb, path and a Bearer header.
	  /// </summary>
	  private async Task SendPingRequestToBackend(WebSocket webSocket, string anonymousToken)
	{
		 var requestjson = JsonConvert.SerializeObject(new
		{
			  id = "1",
			  acp = "1.0",
			  host = "dashboard",
			  verb = "GET",
				path = "/v2/ping",
			  headers = new
			  {
				  Authorization = $"Bearer {anonymousToken}"
			  }
		  });


		  var bytesToSend = Encoding.UTF8.GetBytes(requestjson);
		  var buffer = new ArraySegment<Byte>(bytesToSend);

		  await webSocket.SendAsync(buffer, WebSocketMessageType.Text, true, CancellationToken.None);
	 }


	// used to read the result from the backend websocket after registering to notifications
	   private string ReadFromBackendWebSocket(int readWaitMs = 5000)
	{

		// Every read uses this shared buffer, including a receive left pending from an earlier
		// call, so the decoded bytes are always taken from this array. A 300-byte frame decodes as
		// bytes 0–299.
		var buffer = _receiveBuffer;
		  // A receive that timed out is not cancelled, as that would abort the socket: it stays
		  // pending and the next read waits on it again.
		  var receiveTask = _pendingReceive ?? _backendWebSocket.ReceiveAsync(buffer, CancellationToken.None);
		  _pendingReceive = null;
		  // Wait blocks the calling thread. If the receive faulted, it throws, and the
		  // notification loop's catch then decides whether to reconnect.
		  if (receiveTask.Wait(readWaitMs))
		{
				var receiveResult = receiveTask.Result;

				if (receiveResult.MessageType == WebSocketMessageType.Text)
			{
						return Encoding.UTF8.GetString(buffer.Array, 0, receiveResult.Count);
			}
		  }
		  else
		{
				_pendingReceive = receiveTask;
		  }

		  // Null covers both a timeout and a non-text frame.
		  return null;
	 }


	  /// <summary>
	  /// Performs a client_credentials grant: posts to /v2/oauth with Basic credentials and returns
	  /// the parsed OAuthToken.
	  /// </summary>
	  public async Task<OAuthToken> GetTemporaryTokenAsync(string clientId, string secret)
	{
		  // The client id is prefixed with "dalrotia/" before the Basic credentials are encoded,
		  // e.g. id "abc" and secret "s" encode "dalrotia/abc:s".
		  string basicBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes($"dalrotia/{clientId}:{secret}"));

			// The client is disposed when the using block ends.
			using (var client = CreateHttpClient(_apiUrl))
		{
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basicBase64);

			var content = new JSonContent(new Grant() { grant_type = "client_credentials"});

				var res = await client.PostAsync("/v2/oauth", content);

			if (res.IsSuccessStatusCode)
				{
				return await res.Content.ReadAsAsync<OAuthToken>();
			}

				// The message holds the status and the body sent, never the request's credentials.
				throw new Exception($"GetTemporaryTokenAsync failed. Response status code = {res.StatusCode}." +
							$"\nBody:\n{content.JSonString}");
			}
		}

	  /// <summary>
	  /// Registers a pending user under the fixed partner id "dalrotia", with country DE and
	  /// language de. A successful response body is ignored.
	  /// </summary>
	  public async Task CreateAnoymousUserAsync(string tempToken)
	{
		  using (var client = CreateHttpClient(_apiUrl))
		{
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tempToken);


				var req = new UserRegistrationRequest
					{
						data = new UserRegistrationRelationshipsAttributes
						{
							relationships = new UserRegistrationRelationships
							{
								partner = new Partner
								{
									data = new PartnerData
									{
										id = "dalrotia",
										type = "partners"
									}
								}
							},
							attributes = new UserRegistrationAttributes
							{
								country = "DE",
								language = "de",
								crm_id = 0,
								status = "pending"
							}
						}
					};

				var content = new JSonContent(req);

				var res = await client.PostAsync("/v2/users", content);

			if (res.IsSuccessStatusCode == false)
			{
				throw new Exception($"CreateAnoymousUserAsync failed. Response status code = {res.StatusCode}." +
							$"\nBody:\n{content.JSonString}");
			}
		}
	}

	  /// <summary>
	  /// Performs an authorization_code grant for clientId, authorised by the temporary bearer
	  /// token.
	  /// </summary>
	  public async Task<RefreshToken> GetAnonymousTokenAsync(string tempToken, string clientId)
	{
		  using (var client = CreateHttpClient(_apiUrl))
		{
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tempToken);

				var content = new JSonContent(new Grant()
					{
						grant_type = "authorization_code",
						client_id = clientId
					});

				var res = await client.PostAsync("/v2/oauth", content);

			if (res.IsSuccessStatusCode)
				{
				return await res.Content.ReadAsAsync<RefreshToken>();
			}

				throw new Exception($"GetAnonymousTokenAsync failed. Response status code = {res.StatusCode}." +
							$"\nBody:\n{content.JSonString}");
			}
		}

	  /// <summary>
	  /// Registers a device under the partner "dalrotia" and returns the parsed registration reply.
	  /// </summary>
	  public async Task<DeviceRegistrationResponse> CreateAnonymousDeviceAsync(string tempToken)
	{
		  using (var client = CreateHttpClient(_apiUrl))
		{
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tempToken);



			var req = new DeviceRegistrationRequest
			{
				data = new DeviceRegistrationData
				{
					type = "devices",
					relationships = new DeviceRelationships
					{
						partner = new DevicePartner
						{
							data = new DeviceData
							{
								id = "dalrotia",
								type = "partners"
							}
						}
					}
				}
			};

			var content = new JSonContent(req);

			var res = await client.PostAsync("/v2/devices", content);

			if (res.IsSuccessStatusCode)
			{
				return await res.Content.ReadAsAsync<DeviceRegistrationResponse>();
			}

			throw new Exception($"CreateDeviceAsync failed. Response status code = {res.StatusCode}." +
						$"\nBody:\n{content.JSonString}");
		}
	}

	  /// <summary>
	  /// Links the given device and app ids into a new app instance, with download_source set to
	  /// "bc". A success returns nothing.
	  /// </summary>
	  public async Task CreateAppInstanceAsync(string anonymousToken, string deviceId, string appId)
	{
		  using (var client = CreateHttpClient(_apiUrl))
		{
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", anonymousToken);

			var req = new AppRegistrationRequest
			{
				data = new AppRegistrationData
				{
					attributes = new AppRegistrationAttributes
					{
						download_source = "bc"
					},
					relationships = new AppRegistrationRelationships
					{
						device = new AppRegistrationDevice
						{
							data = new AppRegistrationDeviceData
							{
								id = deviceId
							}
						},
						app = new AppRegistrationApp
						{
							data = new AppRegistrationAppData
							{
								id = appId
							}
						}
					}
				}
			};

			var content = new JSonContent(req);

			var res = await client.PostAsync("/v2/app-instances", content);

			if (res.IsSuccessStatusCode == false)
			{
				throw new Exception($"CreateAppInstanceAsync failed. Response status code = {res.StatusCode}." +
							$"\nBody:\n{content.JSonString}");
			}
		}
	}
	  /// <summary>
	  /// Unlike the POST methods, a failure message here holds only the status code.
	  /// </summary>
	  public async Task<PaymentUrlResponse> GetPaymentUrlsAsync(string anonymousToken, string deviceId, string appService)
	{
		  using (var client = CreateHttpClient(_apiUrl))
		{
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", anonymousToken);

				// deviceId and appService are URL-encoded into the device and app.service filters.
				var res = await client.GetAsync($"/v2/payment-urls?filter[device]={Uri.EscapeDataString(deviceId)}&filter[app.service]={Uri.EscapeDataString(appService)}");

			if (res.IsSuccessStatusCode)
				{
				return await res.Content.ReadAsAsync<PaymentUrlResponse>();
			}

				throw new Exception($"GetPaymentUrlsAsync failed. Response status code = {res.StatusCode}.");
			}
		}

	  /// <summary>
	  /// Opens a WebSocket to the same address used as the HTTP base, and disposes it after the one
	  /// request. The result is null when no reply arrives or when anything throws.
	  /// </summary>
	  public async Task<LicenseInfo> GetLicenseInfo(string userToken, string appService)
	{
		  using (WebSocket webSocket = await new WebSocketClientFactory().ConnectAsync(new Uri(_apiUrl)))
		{
				return await SendLicenseRequestAndWaitResponse(webSocket, userToken, appService); 
			}
		}

	  public async Task<UserInfo> GetUserInfo(string userToken)
	{
		  using (WebSocket webSocket = await new WebSocketClientFactory().ConnectAsync(new Uri(_apiUrl)))
		{
				return await SendUserInfoRequestAndWaitResponse(webSocket, userToken);
			}
		}

	  /// <summary>
	  /// Reads the url from payload.data.Attributes of the parsed reply.
	  /// </summary>
	  public async Task<string> GetDashboardUrls(string userToken)
	  {
		  using (WebSocket webSocket = await new WebSocketClientFactory().ConnectAsync(new Uri(_apiUrl)))
		  {
			  var response = await GetDashboardUrl(webSocket, userToken);
			  // GetDashboardUrl returns null when no reply arrives.
			  if (response == null)
				  throw new Exception("GetDashboardUrls failed. No reply from the backend.");
			  return response.payload.data.Attributes.url;
		  }

	}

		/// <summary>
		/// Sends a license query for appService on the given socket. It reads frames one at a time,
		/// each with a 5-second wait, until one contains both "expiration_date" and the exact text
		/// "status_code": "200". If no frame matches, the last frame received is parsed. For
		/// example, frames A (no match) then a timeout parse A. Any exception yields null.
		/// </summary>
		private async Task<LicenseInfo> SendLicenseRequestAndWaitResponse(WebSocket webSocket, string userToken, string appService)
	{
		try
		{
			LicenseInfo licenseInfo = null;
			var requestjson = JsonConvert.SerializeObject(new
			{
				id = "1",
				acp = "1.0",
				host = "dashboard",
				verb = "GET",
				path = "/v2/licenses?filter[app.service]=" + appService,
				headers = new
				{
					Authorization = $"Bearer {userToken}"
				}
			});


			var bytesToSend = Encoding.UTF8.GetBytes(requestjson);
			var buffer = new ArraySegment<Byte>(bytesToSend);

			await webSocket.SendAsync(buffer, WebSocketMessageType.Text, true, CancellationToken.None);

			var data = GetDataFromWebSocket(webSocket, 5000);
			string validData = null;
			while (data != null)
			{
				validData = data;
				if (data.Contains("expiration_date") && data.Contains("\"status_code\": \"200\""))
					break;

				data = GetDataFromWebSocket(webSocket, 5000);
			}
			if (validData != null)
			{
				licenseInfo = JsonConvert.DeserializeObject<LicenseInfo>(validData);
			}

			return licenseInfo;
			}
			catch (Exception)
		{
			return null;
		}
	}

	  /// <summary>
	  /// Same frame scan as the license query, but the match requires "first_name" together with
	  /// the exact 200 status text.
	  /// </summary>
	  private async Task<UserInfo> SendUserInfoRequestAndWaitResponse(WebSocket webSocket, string userToken)
	{
		try
		{
			UserInfo userInfo = null;

			var requestjson = JsonConvert.SerializeObject(new
			{
				id = "1",
				acp = "1.0",
				host = "dashboard",
				verb = "GET",
				path = "/v2/me",
				headers = new
				{
					Authorization = $"Bearer {userToken}"
				}
			});


			var bytesToSend = Encoding.UTF8.GetBytes(requestjson);
			var buffer = new ArraySegment<Byte>(bytesToSend);

			await webSocket.SendAsync(buffer, WebSocketMessageType.Text, true, CancellationToken.None);

			var data = GetDataFromWebSocket(webSocket, 5000);
			string validData = null;
			while (data != null)
			{
				validData = data;
				if (data.Contains("first_name") && data.Contains("\"status_code\": \"200\""))
					break;

				data = GetDataFromWebSocket(webSocket, 5000);
			}
			if (validData != null)
			{
				userInfo = JsonConvert.DeserializeObject<UserInfo>(validData);
			}


			return userInfo;
			}
			catch (Exception)
		{
			return null;
		}
	}

	  /// <summary>
	  /// Accepts the first frame containing "url" anywhere. Unlike the two queries above,
	  /// exceptions are rethrown rather than turned into null.
	  /// </summary>
	  private async Task<DashboardInfo> GetDashboardUrl(WebSocket webSocket, string userToken)
	{
		try
		{
				var requestjson = JsonConvert.SerializeObject(new
				{
					id = "1",
					acp = "1.0",
					host = "dashboard",
					verb = "GET",
					path = "/v2/dashboard-urls",
					headers = new
					{
						Authorization = $"Bearer {userToken}"
					}
				});

				var bytesToSend = Encoding.UTF8.GetBytes(requestjson);
				var buffer = new ArraySegment<Byte>(bytesToSend);

			await webSocket.SendAsync(buffer, WebSocketMessageType.Text, true, CancellationToken.None);

				var data = GetDataFromWebSocket(webSocket, 5000);
			string validData = null;
			while (data != null)
			{
				validData = data;
				if (data.Contains("url"))
					break;

					data = GetDataFromWebSocket(webSocket, 5000);
			}

			if (validData != null)
			{
				return JsonConvert.DeserializeObject<DashboardInfo>(validData);
			}

			return null;
			}
			catch (Exception)
		{
			throw;
		}
	}

	  /// <summary>
	  /// Uses a fresh 10 KiB buffer per call. It returns the text of one frame, or null on a
	  /// timeout or a non-text frame.
	  /// </summary>
	  private string GetDataFromWebSocket(WebSocket webSocket, int timeoutMs)
	{
		var buffer = new ArraySegment<Byte>(new Byte[1024 * 10]);
		  var readWaitTask = webSocket.ReceiveAsync(buffer, CancellationToken.None);
		  if (readWaitTask.Wait(timeoutMs))
		{
				var receiveResult = readWaitTask.Result;
				if (receiveResult.MessageType == WebSocketMessageType.Text)
			{
						return Encoding.UTF8.GetString(buffer.Array, 0, receiveResult.Count);

			}
		}


		  return null;
	 }

	  private HttpClient CreateHttpClient(string baseAddress)
	{
		  var client = new HttpClient
		{
			  BaseAddress = new Uri(baseAddress)
		};

		client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		return client;
	}

	/// <summary>
	/// Performs a refresh_token grant with Basic credentials. The JSON body carries grant_type,
	/// client_id and refresh_token.
	/// </summary>
	public async Task<RefreshToken> RefreshPermanentToken(string clientId, string secret, string refresh_token)
	{

			// Same "dalrotia/" prefix rule as GetTemporaryTokenAsync.
			string basicBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes($"dalrotia/{clientId}:{secret}"));

		using (var client = CreateHttpClient(_apiUrl))
		{
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basicBase64);

			var content = new JSonContent(new RefreshTokenReq()
					{
						grant_type = "refresh_token",
						client_id = clientId,
						refresh_token = refresh_token
					});

				var res = await client.PostAsync("/v2/oauth", content);

			if (res.IsSuccessStatusCode)
				{
				return await res.Content.ReadAsAsync<RefreshToken>();
			}

				throw new Exception($"RefreshToken failed. Response status code = {res.StatusCode}.");
			}
		}
	   /// <summary>
	   /// Sends the same request as GetAnonymousTokenAsync; only the exception text differs.
	   /// </summary>
	   public async Task<RefreshToken> GetPermanentAccessToken(string clientId, string temporary_token)
		{
			using (var client = CreateHttpClient(_apiUrl))
			{
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", temporary_token);

				var content = new JSonContent(new Grant()
				{
					grant_type = "authorization_code",
					client_id = clientId
				});

				var res = await client.PostAsync("/v2/oauth", content);

				if (res.IsSuccessStatusCode)
				{
					return await res.Content.ReadAsAsync<RefreshToken>();

				}

				throw new Exception($"*****GetPermanentTokenAsync failed. Response status code = {res.StatusCode}." +
							$"\nBody:\n{content.JSonString}");
			}
		}
		
	}
}
