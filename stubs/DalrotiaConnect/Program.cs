// Stand-in for the Dalrotia Connect backend (licensing, sign-in and billing) that DradeZo talks to:
// the /v2 HTTP API, the ACP websocket, the login, payment and dashboard pages whose URLs it hands
// out, and the telemetry /track endpoint. Tokens, users and devices are made per request and kept
// in memory. It never grants a licence: nobody here has paid.
// Start: dotnet run --project stubs/DalrotiaConnect -- --urls http://127.0.0.1:<port> --ClientId <id> --ClientSecret <secret>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
string clientId = app.Configuration["ClientId"] ?? throw new ArgumentException("--ClientId is required");
string clientSecret = app.Configuration["ClientSecret"] ?? throw new ArgumentException("--ClientSecret is required");

var tokens = new ConcurrentDictionary<string, User>();        // access token -> its user; null before sign-in
var refreshTokens = new ConcurrentDictionary<string, User>();
var users = new ConcurrentDictionary<string, User>();
var devices = new ConcurrentDictionary<string, string>();     // device id -> token that registered it
var appInstances = new ConcurrentDictionary<string, string>(); // app instance id -> device id
var sockets = new ConcurrentDictionary<string, Peer>();       // token -> backend websocket last pinged with it
var signIns = new ConcurrentDictionary<string, string>();     // token -> user-token notification, re-sent on each ping
var events = new List<JsonNode>();                            // telemetry received on /track

string NewId() => Guid.NewGuid().ToString("N");
string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}";
string Enc(string s) => WebUtility.HtmlEncode(s);
IResult Html(string body) => Results.Content($"<!doctype html><html><body>{body}</body></html>", "text/html");

bool HasBearer(HttpRequest r, out string token)
{
    string h = r.Headers.Authorization.ToString();
    token = h.StartsWith("Bearer ") ? h.Substring(7) : "";
    return tokens.ContainsKey(token);
}

bool HasClientCredentials(HttpRequest r)
{
    string h = r.Headers.Authorization.ToString();
    try { return h.StartsWith("Basic ") && Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6))) == $"dalrotia/{clientId}:{clientSecret}"; }
    catch (FormatException) { return false; }
}

async Task<JsonNode> Body(HttpRequest r)
{
    string text = await new StreamReader(r.Body).ReadToEndAsync();
    try { return JsonNode.Parse(text); } catch (JsonException) { return null; }
}

object Issue(User user, string scope, bool withRefresh)
{
    string access = NewId();
    tokens[access] = user;
    if (!withRefresh)
        return new { access_token = access, token_type = "bearer", expires_in = 3600, scope };
    string refresh = NewId();
    refreshTokens[refresh] = user;
    return new { access_token = access, refresh_token = refresh, token_type = "bearer", expires_in = 3600, scope };
}

// An ACP reply frame; written by hand so that it reads "status_code": "200", which DradeZo matches as text.
string Reply(string id, object payload) =>
    $"{{\"acp\": \"1.0\", \"id\": {id ?? "null"}, \"status_code\": \"200\", \"payload\": {JsonSerializer.Serialize(payload)}}}";

// The login and payment pages: with a first name, a new user signs in and the user token goes to
// the backend websocket pinged with the page's token; without one, only a form asking for it.
async Task<IResult> SignInPage(HttpRequest req, string heading)
{
    string token = req.Query["token"].ToString(), name = req.Query["first_name"].ToString().Trim();
    if (!tokens.ContainsKey(token))
        return Results.NotFound();
    if (name == "")
        return Html($"{heading}<form method=\"get\"><input type=\"hidden\" name=\"token\" value=\"{Enc(token)}\">" +
                    "<label>First name <input name=\"first_name\"></label> <button>Sign in</button></form>");
    var user = new User(NewId(), name);
    users[user.Id] = user;
    string notification = JsonSerializer.Serialize(new { sender = "backend", acp = "1.0", verb = "POST", path = "/v2/user-token", payload = Issue(user, "user", true) });
    signIns[token] = notification;
    if (sockets.TryGetValue(token, out var peer))
    {
        try { await peer.Send(notification); }
        catch (Exception) { } // socket gone; the client reconnects and pings, and gets it then
    }
    return Html($"{heading}<p>Signed in as {Enc(name)}.</p>");
}

app.MapPost("/v2/oauth", async (HttpRequest req) =>
{
    var body = await Body(req);
    switch (body?["grant_type"]?.ToString())
    {
        case "client_credentials":
            return HasClientCredentials(req) ? Results.Json(Issue(null, "client", false)) : Results.Unauthorized();
        case "authorization_code":
            if (!HasBearer(req, out _))
                return Results.Unauthorized();
            string anonymous = NewId();
            tokens[anonymous] = null;
            return Results.Json(new { access_token = anonymous, token_type = "bearer", expires_in = 3600, scope = "anonymous",
                                      login_url = $"{BaseUrl(req)}/login?token={anonymous}" });
        case "refresh_token":
            if (!HasClientCredentials(req) || !refreshTokens.TryGetValue(body["refresh_token"]?.ToString() ?? "", out var user))
                return Results.Unauthorized();
            return Results.Json(Issue(user, "user", true));
    }
    return Results.BadRequest();
});

app.MapPost("/v2/users", (HttpRequest req) =>
{
    if (!HasBearer(req, out _))
        return Results.Unauthorized();
    var user = new User(NewId(), null);
    users[user.Id] = user;
    return Results.Json(new { data = new { type = "users", id = user.Id } }, statusCode: 201);
});

app.MapPost("/v2/devices", (HttpRequest req) =>
{
    if (!HasBearer(req, out string token))
        return Results.Unauthorized();
    string id = NewId();
    devices[id] = token;
    return Results.Json(new { data = new { type = "devices", id } }, statusCode: 201);
});

app.MapPost("/v2/app-instances", async (HttpRequest req) =>
{
    if (!HasBearer(req, out _))
        return Results.Unauthorized();
    string device = (await Body(req))?["data"]?["relationships"]?["device"]?["data"]?["id"]?.ToString();
    if (device == null || !devices.ContainsKey(device))
        return Results.NotFound();
    string id = NewId();
    appInstances[id] = device;
    return Results.Json(new { data = new { type = "app-instances", id } }, statusCode: 201);
});

app.MapGet("/v2/payment-urls", (HttpRequest req) =>
{
    if (!HasBearer(req, out string token))
        return Results.Unauthorized();
    if (!devices.ContainsKey(req.Query["filter[device]"].ToString()))
        return Results.BadRequest();
    var attributes = new { url = $"{BaseUrl(req)}/payment?token={token}", scope = "user", operation = "buy", target = req.Query["filter[app.service]"].ToString() };
    return Results.Json(new { data = new[] { new { type = "payment-urls", id = NewId(), attributes } }, links = new { self = $"{req.Path}{req.QueryString}" } });
});

app.MapGet("/login", (HttpRequest req) => SignInPage(req, "<h1>Sign in to Dalrotia</h1>"));
app.MapGet("/payment", (HttpRequest req) => SignInPage(req, "<h1>Dalrotia payment</h1><p>Payment status: unpaid. Nothing has been paid.</p>"));
app.MapGet("/dashboard", (HttpRequest req) =>
    tokens.TryGetValue(req.Query["token"].ToString(), out var user) && user != null
        ? Html($"<h1>Dalrotia dashboard</h1><p>{Enc(user.FirstName)}</p>") : Results.NotFound());

app.MapPost("/track", async (HttpRequest req) =>
{
    var e = await Body(req);
    if (e == null)
        return Results.BadRequest();
    lock (events) events.Add(e);
    return Results.Ok();
});
app.MapGet("/track", () =>
{
    lock (events) return Results.Content(new JsonArray(events.Select(e => e.DeepClone()).ToArray()).ToJsonString(), "application/json");
});

// The ACP websocket, on any path: DradeZo connects both to its websocket URL and to its API URL.
// A request it does not answer (licences always, or a token it did not issue) closes the socket.
app.UseWebSockets();
app.Use(async (HttpContext context, RequestDelegate next) =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        await next(context);
        return;
    }
    var peer = new Peer(await context.WebSockets.AcceptWebSocketAsync());
    string baseUrl = BaseUrl(context.Request), pinged = null;
    try
    {
        for (string frame; (frame = await peer.Receive()) != null;)
        {
            var request = JsonNode.Parse(frame);
            string id = request["id"]?.ToJsonString(), path = request["path"]?.ToString() ?? "";
            string auth = request["headers"]?["Authorization"]?.ToString() ?? "";
            string token = auth.StartsWith("Bearer ") ? auth.Substring(7) : "";
            bool known = tokens.TryGetValue(token, out var user);
            if (path == "/v2/ping" && known)
            {
                sockets[pinged = token] = peer;
                await peer.Send(Reply(id, new { }));
                if (signIns.TryGetValue(token, out string notification))
                    await peer.Send(notification);
            }
            else if (path == "/v2/me" && user != null)
                await peer.Send(Reply(id, new { data = new { type = "users", id = user.Id, attributes = new { first_name = user.FirstName } } }));
            else if (path == "/v2/dashboard-urls" && user != null)
                await peer.Send(Reply(id, new { data = new { type = "dashboard-urls", id = NewId(), attributes = new { url = $"{baseUrl}/dashboard?token={token}" } } }));
            else
            {
                await peer.Refuse();
                break;
            }
        }
    }
    catch (Exception e) when (e is WebSocketException || e is JsonException || e is InvalidOperationException) { }
    if (pinged != null)
        sockets.TryRemove(new KeyValuePair<string, Peer>(pinged, peer));
});

app.Run();

record User(string Id, string FirstName);

class Peer
{
    readonly WebSocket _socket;
    readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);

    public Peer(WebSocket socket) => _socket = socket;

    // One whole text message, or null once the client closes.
    public async Task<string> Receive()
    {
        var buffer = new byte[4096];
        var text = new MemoryStream();
        while (true)
        {
            var result = await _socket.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close)
                return null;
            text.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
                return Encoding.UTF8.GetString(text.ToArray());
        }
    }

    public Task Send(string text) => Locked(() => _socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None));

    public Task Refuse() => Locked(() => _socket.CloseOutputAsync(WebSocketCloseStatus.PolicyViolation, "refused", CancellationToken.None));

    async Task Locked(Func<Task> action)
    {
        await _sending.WaitAsync();
        try { await action(); }
        finally { _sending.Release(); }
    }
}
