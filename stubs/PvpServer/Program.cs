// Plain stand-in of the game's online server: one WebSocket endpoint, ws://127.0.0.1:PORT/pvp,
// that reads the OnlineRequest JSON of src/OnlineClient.cs and answers with OnlineMessage JSON:
// accounts (auth, profile, rename), friends and 2v2 invites, rooms, ranked queues, the online
// economy and a simple match simulated from the players' input (Match.cs).
// Usage: PvpServer [PORT=7777] [ACCOUNTS.json]  (accounts live in memory, and in that file when
// given; port 0 picks a free port, printed on the first line).
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Channels;

namespace PvpServer;

// Message shapes: the public field names of OnlineRequest, OnlineMessage, OnlinePlayer,
// OnlineBall, OnlineWall and OnlineFriend in src/OnlineClient.cs.
public sealed class Request
{
    public string type, id, token, name, code, target, slot; public int character, seq, skin, tier, item, size = 1;
    public float mx, mz, ax, az; public bool charge, release, dodge, ability;
}
public sealed class Friend { public string id, name, code; public bool online; }
public sealed class PlayerView { public string id, name; public int team, character, skin, throws, pack; public float x, z, hp, ax, az, charge, dodge, ability; public bool packing; }
public sealed class BallView { public int id, team, ball, trail; public float x, y, z; }
public sealed class WallView { public float x, z, w, d; }
public sealed class Message
{
    public string type, id, token, name, message, code, match; public int map, winner, count, capacity, xp, coins, r1, r2; public float time; public bool done;
    public PlayerView[] players; public BallView[] balls; public WallView[] walls;
    public int[] owned, claimed; public int equipped;
    public Friend[] friends, requests, sent, invites;
    public int[] ballOwned, trailOwned, packOwned; public int ball, trail, pack;
    public int games1, games2, wins1, wins2, delta1, delta2;
}

public sealed class Account
{
    public string id, token, name, code;
    public int r1 = 1000, r2 = 1000, xp, coins, equipped, ball, trail, pack, games1, games2, wins1, wins2, delta1, delta2;
    public List<int> owned = new() { 0 }, claimed = new(), ballOwned = new() { 0 }, trailOwned = new() { 0 }, packOwned = new() { 0 };
    public List<string> friends = new(), incoming = new(), outgoing = new();
    [JsonIgnore] public Client client;
    [JsonIgnore] public Dictionary<string, (DateTime until, Room room)> invites = new();  // inviter id -> invite
}

public sealed class Room { public string code; public int size; public List<Client>[] teams = { new(), new() }; public int Count => teams[0].Count + teams[1].Count; }

public sealed class Client
{
    public readonly WebSocket socket; public readonly Channel<string> outbox = Channel.CreateUnbounded<string>();
    public Account account; public Room room; public int queued; public Match match; public int character;
    public Client(WebSocket ws) { socket = ws; }
    public void Send(Message message) => outbox.Writer.TryWrite(JsonSerializer.Serialize(message, Server.Json));
    public async Task WriteLoop()
    {
        try
        {
            await foreach (string text in outbox.Reader.ReadAllAsync())
                await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        catch (Exception) { }
    }
}

public static partial class Server
{
    public static readonly JsonSerializerOptions Json = new() { IncludeFields = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    public static readonly object Gate = new();
    static readonly Dictionary<string, Account> accounts = new();
    static readonly Dictionary<string, Room> rooms = new();
    static readonly List<Client>[] queues = { null, new(), new() };
    static readonly int[] coatPrices = { 0, 150, 250, 350 };  // PlayerEconomy.Prices
    const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    static string storePath;
    public static bool Dirty;

    public static async Task Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 7777;
        storePath = args.Length > 1 ? args[1] : null;
        if (storePath != null && File.Exists(storePath))
            foreach (var a in JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(storePath), Json)) accounts[a.id] = a;
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"PvpServer listening on ws://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/pvp");  // port 0: a free one
        new Thread(Loop) { IsBackground = true, Name = "matches" }.Start();
        while (true) _ = Serve(await listener.AcceptTcpClientAsync());
    }

    /// <summary>The HTTP upgrade by hand (RFC 6455 section 4.2), then the framework's WebSocket.</summary>
    static async Task Serve(TcpClient tcp)
    {
        using var owned = tcp;
        tcp.NoDelay = true;
        var stream = tcp.GetStream();
        var head = new StringBuilder();
        var one = new byte[1];
        using (var timeout = new CancellationTokenSource(10000))
            try { while (head.Length < 8192 && !head.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one, timeout.Token) == 1) head.Append((char)one[0]); }
            catch (Exception) { return; }
        string[] lines = head.ToString().Split("\r\n");
        string[] start = lines[0].Split(' ');
        string Header(string name) => lines.Skip(1).Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)).Select(l => l[(name.Length + 1)..].Trim()).FirstOrDefault() ?? "";
        string path = start.Length > 1 ? start[1].Split('?')[0] : "", key = Header("Sec-WebSocket-Key");
        string reply = start[0] != "GET" || path != "/pvp" ? "404 Not Found" : !Header("Upgrade").Equals("websocket", StringComparison.OrdinalIgnoreCase) || key == "" ? "400 Bad Request" : null;
        if (reply != null) { await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {reply}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n")); return; }
        string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));
        var client = new Client(WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true, KeepAliveInterval = TimeSpan.Zero }));
        var writer = Task.Run(client.WriteLoop);
        var buffer = new byte[65536];
        try
        {
            while (true)
            {
                int used = 0; ValueWebSocketReceiveResult result;
                do
                {
                    if (used == buffer.Length) throw new InvalidDataException("Request too large");
                    result = await client.socket.ReceiveAsync(buffer.AsMemory(used), CancellationToken.None);
                    used += result.Count;
                } while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
                if (result.MessageType == WebSocketMessageType.Close) break;
                string text = Encoding.UTF8.GetString(buffer, 0, used);
                lock (Gate)
                    try { Handle(client, text); }
                    catch (Exception error) { Console.WriteLine("Request failed: " + error.Message); client.Send(Error("The server could not do that.")); }
            }
        }
        catch (Exception) { }
        lock (Gate) Disconnect(client);
        client.outbox.Writer.TryComplete();
        await writer;
    }

    static Message Error(string text) => new() { type = "error", message = text };
    static string Random(int length) => new(RandomNumberGenerator.GetItems<char>(Alphabet, length));
    static Account Find(string id) => id != null && accounts.TryGetValue(id, out var a) ? a : null;

    static void Handle(Client client, string text)
    {
        Request r;
        try { r = JsonSerializer.Deserialize<Request>(text, Json); } catch (JsonException) { r = null; }
        if (r?.type == null) { client.Send(Error("Unreadable request.")); return; }
        if (r.type == "input") { Match.Input(client, r); return; }
        Account a = client.account;
        if (r.type != "auth" && a == null) { client.Send(Error("Sign in first.")); return; }
        Dirty = true;
        switch (r.type)
        {
            case "auth": Auth(client, r); break;
            case "profile": client.Send(Profile(a, "profile")); break;
            case "social": client.Send(Social(a)); break;
            case "rename": Rename(client, string.IsNullOrWhiteSpace(r.name) ? r.code : r.name); break;
            case "friend_add": case "friend_accept": case "friend_remove": case "friend_invite": case "accept_invite": Friends(client, r); break;
            case "create":
                Leave(client); client.character = r.character;
                var room = new Room { code = UniqueCode(5, c => rooms.ContainsKey(c)), size = r.size == 2 ? 2 : 1 };
                rooms[room.code] = room; room.teams[0].Add(client); client.room = room;
                RoomChanged(room);
                break;
            case "join":
                string code = (r.code ?? "").Trim().ToUpperInvariant();
                if (!rooms.TryGetValue(code, out room)) { client.Send(Error($"No room with code {code}.")); break; }
                if (client.room != room)
                {
                    Leave(client); client.character = r.character;
                    room.teams[room.teams[1].Count < room.size ? 1 : 0].Add(client); client.room = room;
                }
                RoomChanged(room);
                break;
            case "queue": Queue(client, r.size == 2 ? 2 : 1, r.character); break;
            case "leave": Leave(client); break;
            case "buy": case "equip": case "claim": case "item_buy": case "item_equip":
                string fault = Economy(a, r);
                client.Send(fault == null ? Profile(a, "profile") : Error(fault));
                break;
            default: client.Send(Error("Unknown request " + r.type + ".")); break;
        }
    }

    static void Auth(Client client, Request r)
    {
        var a = Find(r.id);
        if (a == null || a.token != r.token)
        {
            a = new Account { id = "p" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant(), token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(), name = CleanName(r.name) ?? "Snowballer" };
            a.code = UniqueCode(6, c => accounts.Values.Any(x => x.code == c));
            accounts[a.id] = a;
            Console.WriteLine($"New account {a.id} ({a.name})");
        }
        if (client.account != null && client.account != a) Disconnect(client);
        client.account = a; a.client = client;
        client.Send(Profile(a, "auth"));
        Related(a).ForEach(PushSocial);
    }

    /// <summary>Leaves the queue, the room or (as a forfeit) the match.</summary>
    public static void Leave(Client client)
    {
        if (client.queued > 0) { var queue = queues[client.queued]; queue.Remove(client); client.queued = 0; QueueChanged(queue); }
        if (client.room is Room room)
        {
            room.teams[0].Remove(client); room.teams[1].Remove(client); client.room = null;
            if (room.Count == 0) rooms.Remove(room.code); else RoomChanged(room);
        }
        client.match?.Forfeit(client);
    }

    static void Disconnect(Client client)
    {
        Leave(client);
        if (client.account is Account a && a.client == client) { a.client = null; Related(a).ForEach(PushSocial); }
        client.account = null;
    }

    static void RoomChanged(Room room)
    {
        var members = room.teams[0].Concat(room.teams[1]).ToList();
        foreach (var c in members) c.Send(new Message { type = "room", code = room.code, count = room.Count, capacity = room.size * 2 });
        if (room.Count < room.size * 2) return;
        rooms.Remove(room.code);
        foreach (var c in members) c.room = null;
        Match.Start(room.teams, room.size, false);
    }

    static void Queue(Client client, int size, int character)
    {
        Leave(client);
        client.character = character; client.queued = size;
        var queue = queues[size];
        queue.Add(client);
        if (queue.Count < size * 2) { QueueChanged(queue); return; }
        // Strongest first, dealt out 0, 1, 1, 0 so the teams are even.
        var players = queue.Take(size * 2).OrderByDescending(c => size == 1 ? c.account.r1 : c.account.r2).ToList();
        queue.RemoveRange(0, size * 2);
        List<Client>[] teams = { new(), new() };
        for (int i = 0; i < players.Count; i++) { teams[i % 4 is 0 or 3 ? 0 : 1].Add(players[i]); players[i].queued = 0; }
        Match.Start(teams, size, true);
        QueueChanged(queue);
    }

    static void QueueChanged(List<Client> queue)
    {
        int size = queue == queues[1] ? 1 : 2;
        foreach (var c in queue) c.Send(new Message { type = "queue", message = $"Searching ranked {size}v{size}… {queue.Count} of {size * 2} players" });
    }

    static string UniqueCode(int length, Func<string, bool> taken)
    {
        string code;
        do code = Random(length); while (taken(code));
        return code;
    }
    static string CleanName(string name)
    {
        name = string.Join(' ', (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        return name.Length == 0 ? null : name.Length > 20 ? name[..20].Trim() : name;
    }

    public static Message Profile(Account a, string type) => new()
    {
        type = type, id = a.id, token = type == "auth" ? a.token : null, name = a.name, code = a.code, r1 = a.r1, r2 = a.r2, xp = a.xp, coins = a.coins,
        owned = a.owned.ToArray(), claimed = a.claimed.ToArray(), equipped = a.equipped,
        ballOwned = a.ballOwned.ToArray(), trailOwned = a.trailOwned.ToArray(), packOwned = a.packOwned.ToArray(), ball = a.ball, trail = a.trail, pack = a.pack,
        games1 = a.games1, games2 = a.games2, wins1 = a.wins1, wins2 = a.wins2, delta1 = a.delta1, delta2 = a.delta2,
    };

    /// <summary>Prices and rules as PlayerEconomy (coats, winter tiers), ThrowCosmetics and Wearables.</summary>
    static string Economy(Account a, Request r)
    {
        switch (r.type)
        {
            case "buy":
            case "equip":
                if (r.skin < 0 || r.skin > 3) return "Unknown coat.";
                bool have = a.owned.Contains(r.skin);
                if (r.type == "equip" && !have) return "Buy that coat first.";
                if (r.type == "buy" && have) return "You already own that coat.";
                if (!have && a.coins < coatPrices[r.skin]) return $"Not enough coins: {coatPrices[r.skin]} needed.";
                if (!have) { a.coins -= coatPrices[r.skin]; a.owned.Add(r.skin); }
                a.equipped = r.skin;
                return null;
            case "claim":
                if (r.tier < 1 || r.tier > 10) return "Unknown tier.";
                if (a.claimed.Contains(r.tier)) return $"Tier {r.tier} is already claimed.";
                if (a.xp < r.tier * 250) return $"Tier {r.tier} needs {r.tier * 250} XP.";
                a.claimed.Add(r.tier); a.coins = Math.Min(1000000, a.coins + 50);
                return null;
            default:
                var list = r.slot switch { "ball" => a.ballOwned, "trail" => a.trailOwned, "pack" => a.packOwned, _ => null };
                if (list == null || r.item < 0 || r.item > 2) return "Unknown item.";
                int price = r.item == 0 ? 0 : r.slot == "pack" ? (r.item == 1 ? 150 : 250) : (r.item == 1 ? 100 : 180);
                bool owns = list.Contains(r.item);
                if (r.type == "item_equip" && !owns) return "Buy that item first.";
                if (r.type == "item_buy" && owns) return "You already own that item.";
                if (!owns && a.coins < price) return $"Not enough coins: {price} needed.";
                if (!owns) { a.coins -= price; list.Add(r.item); }
                if (r.slot == "ball") a.ball = r.item; else if (r.slot == "trail") a.trail = r.item; else a.pack = r.item;
                return null;
        }
    }

    // Friends: requests by friend code, both sides get their new social state.
    static Friend View(Account a) => new() { id = a.id, name = a.name, code = a.code, online = a.client != null };
    static Friend[] Views(IEnumerable<string> ids) => ids.Select(Find).Where(x => x != null).Select(View).ToArray();
    static List<Account> Related(Account a) => a.friends.Concat(a.incoming).Concat(a.outgoing).Concat(a.invites.Keys).Distinct().Select(Find).Where(x => x != null).ToList();
    static void PushSocial(Account a) => a.client?.Send(Social(a));
    static Message Social(Account a)
    {
        PruneInvites(a);
        return new Message { type = "social", id = a.id, name = a.name, code = a.code, friends = Views(a.friends), requests = Views(a.incoming), sent = Views(a.outgoing), invites = Views(a.invites.Keys) };
    }
    /// <summary>Drops invites that are older than 2 minutes or whose room has started or closed.</summary>
    static bool PruneInvites(Account a)
    {
        var stale = a.invites.Where(i => i.Value.until < DateTime.UtcNow || !rooms.ContainsKey(i.Value.room.code) || Find(i.Key)?.client?.room != i.Value.room).Select(i => i.Key).ToList();
        stale.ForEach(k => a.invites.Remove(k));
        return stale.Count > 0;
    }
    public static void Tidy()
    {
        foreach (var a in accounts.Values) if (a.invites.Count > 0 && PruneInvites(a)) PushSocial(a);
        if (!Dirty || storePath == null) return;
        Dirty = false;
        File.WriteAllText(storePath + ".tmp", JsonSerializer.Serialize(accounts.Values, Json));
        File.Move(storePath + ".tmp", storePath, true);
    }

    static void Rename(Client client, string name)
    {
        var a = client.account;
        if (CleanName(name) is not string clean) { client.Send(Error("Enter a name.")); return; }
        a.name = clean;
        client.Send(Profile(a, "profile"));
        PushSocial(a);
        Related(a).ForEach(PushSocial);
    }

    static void Friends(Client client, Request r)
    {
        var a = client.account;
        var t = r.type == "friend_add" ? accounts.Values.FirstOrDefault(x => x.code == (r.code ?? "").Trim().ToUpperInvariant()) : Find(r.target);
        if (t == null) { client.Send(Error(r.type == "friend_add" ? "No player has that friend code." : "That player was not found.")); return; }
        if (t == a) { client.Send(Error("That is your own code.")); return; }
        switch (r.type)
        {
            case "friend_add":
                if (a.friends.Contains(t.id)) { client.Send(Error($"{t.name} is already your friend.")); return; }
                if (a.outgoing.Contains(t.id)) { client.Send(Error($"Request already sent to {t.name}.")); return; }
                if (a.incoming.Contains(t.id)) Befriend(a, t);  // they asked first
                else { a.outgoing.Add(t.id); t.incoming.Add(a.id); }
                break;
            case "friend_accept":
                if (!a.incoming.Contains(t.id)) { client.Send(Error($"No friend request from {t.name}.")); return; }
                Befriend(a, t);
                break;
            case "friend_remove":  // unfriends, declines a request or cancels a sent one
                a.friends.Remove(t.id); t.friends.Remove(a.id); a.incoming.Remove(t.id); t.outgoing.Remove(a.id);
                a.outgoing.Remove(t.id); t.incoming.Remove(a.id); a.invites.Remove(t.id); t.invites.Remove(a.id);
                break;
            case "friend_invite":
                if (!a.friends.Contains(t.id)) { client.Send(Error($"{t.name} is not your friend.")); return; }
                if (t.client == null) { client.Send(Error($"{t.name} is offline.")); return; }
                var room = client.room;
                if (room == null || room.size != 2) { client.Send(Error("Host a 2v2 room first.")); return; }
                if (room.teams[room.teams[0].Contains(client) ? 0 : 1].Count >= 2) { client.Send(Error("Your team is full.")); return; }
                t.invites[a.id] = (DateTime.UtcNow.AddMinutes(2), room);
                PushSocial(t);
                return;
            case "accept_invite":
                PruneInvites(a);
                if (!a.invites.TryGetValue(t.id, out var invite)) { client.Send(Error("That invite has expired.")); PushSocial(a); return; }
                int team = invite.room.teams[0].Contains(t.client) ? 0 : 1;
                if (invite.room.teams[team].Count >= invite.room.size) { client.Send(Error($"{t.name}'s team is full.")); return; }
                a.invites.Remove(t.id);
                Leave(client);
                client.character = r.character; client.room = invite.room;
                invite.room.teams[team].Add(client);
                PushSocial(a);
                RoomChanged(invite.room);
                return;
        }
        PushSocial(a); PushSocial(t);
    }

    static void Befriend(Account a, Account t)
    {
        a.incoming.Remove(t.id); a.outgoing.Remove(t.id); t.incoming.Remove(a.id); t.outgoing.Remove(a.id);
        if (!a.friends.Contains(t.id)) a.friends.Add(t.id);
        if (!t.friends.Contains(a.id)) t.friends.Add(a.id);
    }

    /// <summary>Steps every match at 60 Hz and sends snapshots at 20 Hz.</summary>
    static void Loop()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        const double step = 1.0 / 60;
        long tick = 0;
        while (true)
        {
            double wait = (tick + 1) * step - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            else if (wait < -.25) tick = (long)(clock.Elapsed.TotalSeconds / step) - 1;  // fell far behind: skip ahead
            tick++;
            lock (Gate)
                try
                {
                    Match.StepAll((float)step, tick % 3 == 0);
                    if (tick % 60 == 0) Tidy();
                }
                catch (Exception error) { Console.WriteLine("Tick failed: " + error); }
        }
    }
}
