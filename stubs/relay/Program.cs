// Stand-in for the product's relay server (the "servidor de señalización"), which can't be had here.
// It pairs a host and a technician by PIN on ws://localhost:3020/ws and passes on what the program's
// two windows send each other: the host's screen frames to the technician, the technician's mouse
// events to the host.
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

Dictionary<string, Session> sessions = new(); // by the PIN's nine digits

HttpListener listener = new();
listener.Prefixes.Add("http://localhost:3020/ws/");
listener.Start();
Console.WriteLine("Relay listening on ws://localhost:3020/ws");

while (true)
{
    HttpListenerContext context = await listener.GetContextAsync();
    if (context.Request.IsWebSocketRequest)
    {
        _ = Serve(context);
    }
    else
    {
        context.Response.StatusCode = 400;
        context.Response.Close();
    }
}

async Task Serve(HttpListenerContext context)
{
    Peer peer = new((await context.AcceptWebSocketAsync(null)).WebSocket);
    try
    {
        string? text;
        while ((text = await peer.ReceiveAsync()) != null)
        {
            await Handle(peer, text);
        }
    }
    catch (WebSocketException)
    {
    }
    finally
    {
        Leave(peer);
        peer.Socket.Dispose();
    }
}

async Task Handle(Peer peer, string text)
{
    string? type, pin;
    try
    {
        using JsonDocument json = JsonDocument.Parse(text);
        type = json.RootElement.TryGetProperty("type", out JsonElement t) ? t.GetString() : null;
        pin = json.RootElement.TryGetProperty("pin", out JsonElement p) ? p.GetString() : null;
    }
    catch (JsonException)
    {
        return;
    }

    switch (type)
    {
        case "create-session":
            Session created;
            lock (sessions)
            {
                LeaveHosted(peer);
                string digits;
                do digits = RandomNumberGenerator.GetInt32(1_000_000_000).ToString("D9");
                while (sessions.ContainsKey(digits));
                created = new Session(digits[..3] + "-" + digits[3..6] + "-" + digits[6..], peer);
                sessions[digits] = created;
                peer.Hosted = created;
            }
            Console.WriteLine($"Session {created.Pin} created");
            await peer.SendAsync("{\"type\":\"session-created\",\"pin\":\"" + created.Pin + "\"}");
            break;

        case "join-session":
            Session? joined;
            lock (sessions)
            {
                if (!sessions.TryGetValue((pin ?? "").Replace("-", "").Replace(" ", ""), out joined)) return;
                joined.Technician = peer;
                peer.Joined = joined;
            }
            Console.WriteLine($"Session {joined.Pin} joined");
            await peer.SendAsync("{\"type\":\"session-joined\"}");
            await joined.Host.SendAsync("{\"type\":\"technician-connected\"}");
            break;

        case "screen-frame":
            Peer? technician = peer.Hosted?.Technician;
            if (technician != null) await technician.SendAsync(text);
            break;

        case "mouse-event":
            Peer? host = peer.Joined?.Host;
            if (host != null) await host.SendAsync(text);
            break;
    }
}

void Leave(Peer peer)
{
    lock (sessions)
    {
        LeaveHosted(peer);
        Session? joined = peer.Joined;
        if (joined != null && joined.Technician == peer)
        {
            joined.Technician = null;
            Console.WriteLine($"Session {joined.Pin} left by its technician");
        }
        peer.Joined = null;
    }
}

// Called under the sessions lock.
void LeaveHosted(Peer peer)
{
    Session? hosted = peer.Hosted;
    if (hosted == null) return;
    sessions.Remove(hosted.Pin.Replace("-", ""));
    peer.Hosted = null;
    if (hosted.Technician != null) hosted.Technician.Joined = null;
    Console.WriteLine($"Session {hosted.Pin} left by its host");
}

class Session(string pin, Peer host)
{
    public string Pin { get; } = pin;
    public Peer Host { get; } = host;
    public Peer? Technician { get; set; }
}

class Peer(WebSocket socket)
{
    private readonly SemaphoreSlim sending = new(1, 1);

    public WebSocket Socket { get; } = socket;
    public Session? Hosted { get; set; }
    public Session? Joined { get; set; }

    /// <summary>One whole text message, assembled from its fragments; null once the peer closes.</summary>
    public async Task<string?> ReceiveAsync()
    {
        byte[] buffer = new byte[65536];
        using MemoryStream message = new();
        WebSocketReceiveResult result;
        do
        {
            result = await Socket.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            message.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(message.ToArray());
    }

    /// <summary>Sends one message; never two at once on this socket. A peer that is gone gets nothing.</summary>
    public async Task SendAsync(string text)
    {
        await sending.WaitAsync();
        try
        {
            await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
        {
        }
        finally
        {
            sending.Release();
        }
    }
}
