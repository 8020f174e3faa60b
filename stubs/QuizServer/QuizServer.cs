// Stand-in for the quiz player's ASP.NET SignalR 2 server: KeypadHub over WebSockets on 127.0.0.1, files, WiFi announcement.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using CYTEVIO.DataTypes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VirtualBuzzer.Stubs;

public class QuizServerOptions
{
    public string Pin = "12345";
    public int Port = 8080;
    public int Slots = 50;
    public string[] Tickets;
    public string[] Groups;
    public string Branding;
    public string Files;
    public string Announce = "127.0.0.1";
}

public class QuizServer : IDisposable
{
    const int AnnouncePort = 50001;

    class Connection
    {
        public string Id, Token;
        public WebSocket Socket;
        public int Keypad;
        public readonly SemaphoreSlim Lock = new(1);
    }

    class Lifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    class Player
    {
        public Guid UserId;
        public string Name, Ticket, Group, Token;
        public int Keypad;
    }

    readonly QuizServerOptions _options;
    readonly ConcurrentDictionary<string, Connection> _connections = new();
    readonly List<Player> _players = new();
    readonly Dictionary<string, int> _jingleHolders = new();
    readonly List<string> _log = new();
    readonly JToken _branding;
    WebApplication _app;
    Timer _announcer;
    UdpClient _udp;
    QuestionSummary _current;
    int[] _hidden;
    KeypadSettings _settings;
    LoadBingoCardRequest _bingo;
    Jingles _jingles;
    int _connectionCount, _messageId;

    public QuizServer(QuizServerOptions options)
    {
        _options = options;
        _branding = options.Branding == null ? null : JToken.Parse(File.ReadAllText(options.Branding));
    }

    public string Url { get; private set; }

    public event Action<string> Logged;

    public void Start()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<IHostLifetime, Lifetime>();
        builder.WebHost.UseUrls($"http://127.0.0.1:{_options.Port}");
        _app = builder.Build();
        _app.UseWebSockets();
        if (_options.Files != null)
        {
            _app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetFullPath(_options.Files)), ServeUnknownFileTypes = true });
        }
        _app.Run(Handle);
        _app.StartAsync().GetAwaiter().GetResult();
        Url = _app.Urls.First().TrimEnd('/');
        _options.Port = new Uri(Url).Port;
        if (_options.Announce != null)
        {
            var target = IPEndPoint.Parse(_options.Announce);
            if (!IPAddress.IsLoopback(target.Address))
            {
                throw new ArgumentException("announce address must be a loopback address");
            }
            if (target.Port == 0)
            {
                target.Port = AnnouncePort;
            }
            var data = Encoding.UTF8.GetBytes(Url);
            _udp = new UdpClient();
            _announcer = new Timer(_ => { try { _udp.Send(data, data.Length, target); } catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { } }, null, 0, 1000);
        }
    }

    public void Command(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith('#'))
        {
            return;
        }
        if (words[0] != "send" || words.Length < 2)
        {
            Log("? unknown command: " + line);
            return;
        }
        var args = new List<JToken>();
        try
        {
            using var reader = new JsonTextReader(new StringReader(words.Length > 2 ? words[2] : "")) { SupportMultipleContent = true, DateParseHandling = DateParseHandling.None };
            while (reader.Read())
            {
                args.Add(JToken.ReadFrom(reader));
            }
            switch (words[1])
            {
                case "LoadQuestion":
                    _current = args[0].ToObject<QuestionSummary>();
                    _hidden = null;
                    args[0] = JToken.FromObject(_current);
                    break;
                case "HideAnswers":
                    if (_current?.Identity == args[0].ToObject<Guid>())
                    {
                        _hidden = args[1].ToObject<int[]>();
                    }
                    break;
                case "UpdateKeypadSettings":
                    _settings = args[0].ToObject<KeypadSettings>();
                    break;
                case "LoadBingoCard":
                    var bingo = args[0].ToObject<LoadBingoCardRequest>();
                    if (string.IsNullOrEmpty(bingo.CardUrl))
                    {
                        bingo.CardUrl = _bingo?.CardUrl;
                    }
                    _bingo = bingo;
                    break;
                case "SelectJingle":
                    lock (_jingleHolders)
                    {
                        _jingles = args[0].ToObject<Jingles>();
                        _jingleHolders.Clear();
                    }
                    break;
                case "RestartQuiz":
                    _current = null;
                    _hidden = null;
                    break;
            }
        }
        catch (Exception e) when (e is JsonException || e is ArgumentException)
        {
            Log("? " + e.Message);
            return;
        }
        Log("-> " + Format(words[1], args));
        Task.WaitAll(_connections.Values.Select(c => Push(c, c.Socket, words[1], args.ToArray())).ToArray());
    }

    public string WaitFor(string prefix, int timeoutMs = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        lock (_log)
        {
            while (true)
            {
                var line = _log.FirstOrDefault(l => l.StartsWith(prefix));
                if (line != null)
                {
                    return line;
                }
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !Monitor.Wait(_log, left))
                {
                    throw new TimeoutException("no log line " + prefix);
                }
            }
        }
    }

    public void Dispose()
    {
        _announcer?.Dispose();
        _udp?.Dispose();
        _app?.StopAsync().GetAwaiter().GetResult();
        _app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    void Log(string line)
    {
        lock (_log)
        {
            _log.Add(line);
            Monitor.PulseAll(_log);
        }
        Logged?.Invoke(line);
    }

    string Format(string method, IEnumerable<JToken> args)
    {
        return method + string.Concat(args.Select(a => " " + (a.Type == JTokenType.String ? (string)a : a.ToString(Formatting.None))));
    }

    async Task Handle(HttpContext context)
    {
        var query = context.Request.Query;
        var path = context.Request.Path.Value ?? "";
        var token = query["connectionToken"].ToString();
        _connections.TryGetValue(token, out var c);
        if (c == null && token.Length > 0 && path.EndsWith("/reconnect"))
        {
            // SignalR checks a token's signature, not a list: a keypad from before this server started reconnects too.
            c = _connections.GetOrAdd(token, t => new Connection { Id = Interlocked.Increment(ref _connectionCount).ToString(), Token = t });
        }
        switch (path.StartsWith("/signalr/") ? path.Substring(9).TrimEnd('/') : "")
        {
            case "negotiate":
                c = new Connection { Id = Interlocked.Increment(ref _connectionCount).ToString(), Token = Guid.NewGuid().ToString("N") };
                _connections[c.Token] = c;
                await Reply(context, new JObject
                {
                    ["Url"] = "/signalr", ["ConnectionToken"] = c.Token, ["ConnectionId"] = c.Id, ["KeepAliveTimeout"] = 20.0,
                    ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = true,
                    ["ProtocolVersion"] = query["clientProtocol"].ToString(), ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                });
                return;
            // Only the WebSockets transport is served: SignalR 2's other transports, or a connect
            // that is not a WebSocket request, fall through to the 404 below.
            case "connect" or "reconnect" when c != null && context.WebSockets.IsWebSocketRequest:
                await Serve(c, await context.WebSockets.AcceptWebSocketAsync(), path.EndsWith("/connect"));
                return;
            case "start":
                await Reply(context, new JObject { ["Response"] = "started" });
                return;
            case "ping":
                await Reply(context, new JObject { ["Response"] = "pong" });
                return;
            case "abort" when c != null:
                if (_connections.TryRemove(c.Token, out _))
                {
                    Log($"- connection {c.Id} closed, keypad {c.Keypad}");
                    Abort(c.Socket);
                }
                return;
        }
        context.Response.StatusCode = 404;
    }

    static Task Reply(HttpContext context, JObject body)
    {
        context.Response.ContentType = "application/json";
        return context.Response.WriteAsync(body.ToString(Formatting.None));
    }

    async Task Serve(Connection c, WebSocket socket, bool connect)
    {
        Abort(c.Socket);
        c.Socket = socket;
        Log(connect ? $"+ connection {c.Id}" : $"~ connection {c.Id} reconnected, keypad {c.Keypad}");
        if (connect)
        {
            await Send(c, socket, "{\"C\":\"s-0\",\"S\":1,\"M\":[]}");
        }
        using var keepAlive = new Timer(_ => _ = Send(c, socket, "{}"), null, 10000, 10000);
        var buffer = new byte[8192];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                var result = await socket.ReceiveAsync(buffer, _app.Lifetime.ApplicationStopping);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    await Receive(c, socket, Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                }
            }
        }
        catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
        {
        }
        if (Interlocked.CompareExchange(ref c.Socket, null, socket) == socket && _connections.ContainsKey(c.Token))
        {
            Log($"- connection {c.Id} lost, keypad {c.Keypad}");
        }
    }

    static void Abort(WebSocket socket)
    {
        try
        {
            socket?.Abort();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    async Task Send(Connection c, WebSocket socket, string text)
    {
        await c.Lock.WaitAsync();
        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is OperationCanceledException)
        {
        }
        finally
        {
            c.Lock.Release();
        }
    }

    Task Push(Connection c, WebSocket socket, string method, params object[] args)
    {
        if (socket == null)
        {
            return Task.CompletedTask;
        }
        var invocation = new JObject { ["H"] = "KeypadHub", ["M"] = method, ["A"] = JArray.FromObject(args) };
        var message = new JObject { ["C"] = "s-" + Interlocked.Increment(ref _messageId), ["M"] = new JArray(invocation) };
        return Send(c, socket, message.ToString(Formatting.None));
    }

    async Task Receive(Connection c, WebSocket socket, string text)
    {
        var message = JObject.Parse(text);
        var method = (string)message["M"];
        var args = message["A"] as JArray ?? new JArray();
        bool IsToken(JToken a)
        {
            lock (_players)
            {
                return a.Type == JTokenType.String && _players.Any(p => p.Token == (string)a);
            }
        }
        Log("<- " + Format(method, args.Where(a => !IsToken(a))));
        var reply = new JObject { ["I"] = message["I"] };
        try
        {
            reply["R"] = await Invoke(c, socket, method, args) ?? JValue.CreateNull();
        }
        catch (Exception e)
        {
            // The exception's own message always goes back in E, while SignalR 2 sends it only
            // with detailed errors turned on and sends a generic text otherwise.
            reply["E"] = e.Message;
        }
        await Send(c, socket, reply.ToString(Formatting.None));
    }

    async Task<JToken> Invoke(Connection c, WebSocket socket, string method, JArray args)
    {
        switch (method)
        {
            case "IsCompatible":
                return (int)args[0] == 21;
            case "Register":
                var (reply, replyArgs) = Register(c, args[0].ToObject<KeypadRegistration>());
                Log("-> " + (reply == "RegisteredKeypad" ? reply + " " + c.Keypad : Format(reply, replyArgs.Select(JToken.FromObject))));
                await Push(c, socket, reply, replyArgs);
                return null;
            case "Reregister":
                c.Keypad = (int)args[2];
                return JToken.FromObject(_current?.Identity ?? Guid.Empty);
            case "GetCurrentQuestion":
                return _current == null ? null : JToken.FromObject(_current);
            case "SelectJingle":
                var path = (string)args[2];
                lock (_jingleHolders)
                {
                    if (!IsFile(_jingles?.Nodes, path) || _jingleHolders.TryGetValue(path, out var holder) && holder != (int)args[1])
                    {
                        return false;
                    }
                    _jingleHolders[path] = (int)args[1];
                    return true;
                }
            case "ClaimBingo":
                return new JObject();
        }
        // Unlisted methods get a null result, and the hub name in H is never checked, while
        // SignalR 2 answers a hub or method it cannot resolve with an error.
        return null;
    }

    static bool IsFile(JingleNode[] nodes, string path)
    {
        return nodes != null && nodes.Any(n => n.Type == JingleNode.NodeType.File && n.Path == path || IsFile(n.Children, path));
    }

    (string, object[]) Register(Connection c, KeypadRegistration r)
    {
        lock (_players)
        {
            var player = _players.FirstOrDefault(p => p.UserId == r.UserId);
            var holder = _players.FirstOrDefault(p => p.UserId != r.UserId && p.Ticket != null && p.Ticket == r.Ticket);
            bool noTicket = _options.Tickets != null && string.IsNullOrEmpty(r.Ticket);
            bool noGroup = _options.Groups != null && string.IsNullOrEmpty(r.Group);
            if (r.Pin != _options.Pin && r.Pin != "00000")
                return ("UnknownPin", [r.Pin]);
            if (_players.Any(p => p.UserId != r.UserId && string.Equals(p.Name, r.NickName, StringComparison.OrdinalIgnoreCase)))
                return ("NameInUse", []);
            if (player == null && _players.Count >= _options.Slots)
                return ("NoMoreSlots", []);
            if (noTicket && noGroup)
                return ("GetTicketAndGroup", [_options.Groups]);
            if (noTicket)
                return ("GetTicket", []);
            if (noGroup)
                return ("GetGroup", [_options.Groups]);
            if (_options.Tickets != null && !_options.Tickets.Contains(r.Ticket))
                return ("InvalidTicket", []);
            if (holder != null)
                return ("TicketInUse", [holder.Name, holder.Keypad]);
            if (player == null)
            {
                _players.Add(player = new Player { UserId = r.UserId, Keypad = _players.Count + 1, Token = Guid.NewGuid().ToString("N") });
            }
            player.Name = r.NickName;
            player.Ticket = r.Ticket;
            player.Group = r.Group;
            c.Keypad = player.Keypad;
            var package = JObject.FromObject(new KeypadWelcomePackage
            {
                Token = player.Token, AssignedKeypad = player.Keypad, CurrentQuestion = _current, HiddenAnswers = _hidden, Settings = _settings,
                BingoCardUrl = _bingo?.CardUrl, BingoPatterns = _bingo?.Patterns, BingoPatternIndex = _bingo?.PatternIndex ?? 0, ConfirmBingoClaim = _bingo?.ConfirmClaim ?? false
            });
            if (_branding != null)
            {
                package["Branding"] = _branding;
            }
            return ("RegisteredKeypad", [package]);
        }
    }
}
