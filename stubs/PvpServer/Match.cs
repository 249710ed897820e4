// Part of the plain stand-in of the game's online server: the match. Players move, aim, charge,
// throw, dodge and raise snow walls from their input in an arena the size of the first one
// (half size 12 x 9); the server sends `state` snapshots and settles ratings, XP and coins.
namespace PvpServer;

public sealed class Match
{
    sealed class Player
    {
        public Client client; public Account account; public int team, character, throws; public bool packing, left;
        public float x, z, hp = 100, ax, az, charge, dodge, ability, cooldown, dash, dx, dz;
        public Request input = new(); public bool release, dodgeNow, abilityNow;
    }
    sealed class Ball { public int id, team, ball, trail; public float x, y, z, vx, vy, vz, power; }
    sealed class Wall { public float x, z, w, d, life; }

    const float HalfX = 12, HalfZ = 9, Radius = .45f, Speed = 5.8f, FullCharge = 1.35f, ThrowInterval = .48f;
    const float DodgeSpeed = 17, DodgeTime = .18f, DodgeCooldown = 2.8f, WallLife = 5, AbilityCooldown = 8, HitRange = .6f;
    static readonly List<Match> live = new();
    readonly List<Player> players = new();
    readonly List<Ball> balls = new();
    readonly List<Wall> walls = new();
    string id; int size, ballIds, doneSends, winner = -1; float time = -3; bool done;

    public static void Start(List<Client>[] teams, int size, bool ranked)
    {
        var m = new Match { id = "m" + Guid.NewGuid().ToString("N")[..8], size = size };
        for (int team = 0; team < 2; team++)
            for (int i = 0; i < teams[team].Count; i++)
            {
                var c = teams[team][i];
                float side = team == 0 ? -1 : 1;
                m.players.Add(new Player { client = c, account = c.account, team = team, character = Math.Clamp(c.character, 0, 2), x = 8 * side, z = teams[team].Count == 1 ? 0 : i == 0 ? -2.5f : 2.5f, ax = -side });
                c.match = m;
            }
        live.Add(m);
        Console.WriteLine($"Match {m.id} {size}v{size} ({(ranked ? "ranked" : "room")}): " + string.Join(", ", m.players.Select(p => $"{p.account.name} team {p.team}")));
        m.Snapshot();
    }

    public static void Input(Client client, Request r)
    {
        var p = client.match?.players.Find(x => x.client == client);
        if (p == null) return;
        p.input = r;
        // One-shot presses wait for the next step.
        p.release |= r.release; p.dodgeNow |= r.dodge; p.abilityNow |= r.ability;
    }

    /// <summary>Leaving, or losing the connection, forfeits the player's character.</summary>
    public void Forfeit(Client client)
    {
        var p = players.Find(x => x.client == client);
        if (p != null) { p.client = null; p.left = true; if (!done) { p.hp = 0; p.packing = false; p.charge = 0; } }
        client.match = null;
    }

    public static void StepAll(float dt, bool snapshot)
    {
        foreach (var m in live.ToList())
        {
            if (!m.done) m.Step(dt);
            if (!snapshot) continue;
            m.Snapshot();
            if (m.done && ++m.doneSends >= 10)
            {
                live.Remove(m);
                foreach (var p in m.players) if (p.client != null && p.client.match == m) p.client.match = null;
            }
        }
    }

    void Step(float dt)
    {
        time += dt;
        foreach (var w in walls) w.life -= dt;
        walls.RemoveAll(w => w.life <= 0);
        foreach (var p in players)
        {
            var input = p.input;
            p.dodge = Math.Max(0, p.dodge - dt); p.ability = Math.Max(0, p.ability - dt); p.cooldown = Math.Max(0, p.cooldown - dt);
            float aim = MathF.Sqrt(input.ax * input.ax + input.az * input.az);
            if (aim > .1f) { p.ax = input.ax / aim; p.az = input.az / aim; }
            if (time < 0 || p.hp <= 0) { p.release = p.dodgeNow = p.abilityNow = p.packing = false; p.charge = 0; continue; }
            float mx = input.mx, mz = input.mz, move = MathF.Sqrt(mx * mx + mz * mz);
            if (move > 1) { mx /= move; mz /= move; move = 1; }
            if (p.dodgeNow && p.dodge <= 0)
            {
                // The dash goes along the stick, or along the aim when the stick is idle.
                (p.dx, p.dz) = move > .2f ? (mx / move, mz / move) : (p.ax, p.az);
                p.dash = DodgeTime; p.dodge = DodgeCooldown; p.packing = false; p.charge = 0;
            }
            if (p.dash > 0) { p.dash -= dt; Move(p, p.dx * DodgeSpeed * dt, p.dz * DodgeSpeed * dt); }
            else Move(p, mx * Speed * dt, mz * Speed * dt);
            if (p.abilityNow && p.ability <= 0)
            {
                // A snow wall across the aim, 1.6 in front of the player.
                bool acrossX = MathF.Abs(p.ax) >= MathF.Abs(p.az);
                walls.Add(new Wall { x = Math.Clamp(p.x + p.ax * 1.6f, -HalfX, HalfX), z = Math.Clamp(p.z + p.az * 1.6f, -HalfZ, HalfZ), w = acrossX ? .6f : 2.8f, d = acrossX ? 2.8f : .6f, life = WallLife });
                p.ability = AbilityCooldown;
            }
            if (p.dash <= 0)
            {
                if (p.release && p.cooldown <= 0) Throw(p);
                else if (input.charge && p.cooldown <= 0) { p.packing = true; p.charge = Math.Min(1, p.charge + dt / FullCharge); }
                else if (!input.charge) { p.packing = false; p.charge = 0; }
            }
            p.release = p.dodgeNow = p.abilityNow = false;
        }
        foreach (var b in balls.ToList())
        {
            b.x += b.vx * dt; b.z += b.vz * dt; b.vy -= 9.8f * dt; b.y += b.vy * dt;
            bool gone = b.y <= 0 || MathF.Abs(b.x) > HalfX + 1 || MathF.Abs(b.z) > HalfZ + 1 || walls.Any(w => b.y < 1.5f && Inside(w, b.x, b.z, .15f));
            var target = gone ? null : players.Find(p => p.team != b.team && p.hp > 0 && p.dash <= 0 && (p.x - b.x) * (p.x - b.x) + (p.z - b.z) * (p.z - b.z) < HitRange * HitRange);
            if (target != null) { target.hp = Math.Max(0, target.hp - (16 + 18 * b.power)); gone = true; }
            if (gone) balls.Remove(b);
            // The first ball to knock out a team decides the match, so there is no double knockout.
            if (target != null && !players.Any(p => p.team == target.team && p.hp > 0)) break;
        }
        bool alive0 = players.Any(p => p.team == 0 && p.hp > 0), alive1 = players.Any(p => p.team == 1 && p.hp > 0);
        if (time < 0 || (alive0 && alive1 && time < 120)) return;
        float health0 = players.Where(p => p.team == 0).Sum(p => p.hp), health1 = players.Where(p => p.team == 1).Sum(p => p.hp);
        winner = health0 > health1 ? 0 : health1 > health0 ? 1 : -1;
        time = Math.Min(time, 120); done = true;
        Settle();
    }

    static bool Inside(Wall w, float x, float z, float margin) => MathF.Abs(x - w.x) < w.w / 2 + margin && MathF.Abs(z - w.z) < w.d / 2 + margin;

    /// <summary>Moves within the arena; a wall or another player stops the player (unless a wall
    /// rose on top of them or they already overlap).</summary>
    void Move(Player p, float dx, float dz)
    {
        float x = Math.Clamp(p.x + dx, -HalfX + Radius, HalfX - Radius), z = Math.Clamp(p.z + dz, -HalfZ + Radius, HalfZ - Radius);
        if (!Blocked(p, x, p.z)) p.x = x;
        if (!Blocked(p, p.x, z)) p.z = z;
    }
    bool Blocked(Player p, float x, float z) =>
        walls.Any(w => Inside(w, x, z, Radius) && !Inside(w, p.x, p.z, Radius)) ||
        players.Any(o => o != p && o.hp > 0 && Near(o, x, z) < 4 * Radius * Radius && Near(o, x, z) < Near(o, p.x, p.z));
    static float Near(Player o, float x, float z) => (o.x - x) * (o.x - x) + (o.z - z) * (o.z - z);

    /// <summary>A ball flies along the aim, faster and higher with charge (range about 8 to 20).</summary>
    void Throw(Player p)
    {
        float speed = 11 + 9 * p.charge;
        balls.Add(new Ball { id = ++ballIds, team = p.team, ball = p.account.ball, trail = p.account.trail, x = p.x + p.ax * .6f, y = 1.1f, z = p.z + p.az * .6f, vx = p.ax * speed, vy = 2 + 2 * p.charge, vz = p.az * speed, power = p.charge });
        p.throws++; p.cooldown = ThrowInterval; p.packing = false; p.charge = 0;
    }

    /// <summary>Elo with K 32 against the rival team's average rating on the ladder of the match size;
    /// a win gives 120 XP and 40 coins, anything else 40 XP and 10 coins (as PlayerEconomy.Reward).</summary>
    void Settle()
    {
        int Rating(Account a) => size == 1 ? a.r1 : a.r2;
        var before = players.ToDictionary(p => p, p => Rating(p.account));
        foreach (var p in players)
        {
            var a = p.account;
            double rival = players.Where(o => o.team != p.team).Average(o => before[o]);
            double expected = 1 / (1 + Math.Pow(10, (rival - before[p]) / 400)), score = winner < 0 ? .5 : winner == p.team ? 1 : 0;
            int delta = (int)Math.Round(32 * (score - expected));
            bool win = score == 1;
            if (size == 1) { a.r1 = Math.Max(0, a.r1 + delta); a.delta1 = delta; a.games1++; if (win) a.wins1++; }
            else { a.r2 = Math.Max(0, a.r2 + delta); a.delta2 = delta; a.games2++; if (win) a.wins2++; }
            a.xp = Math.Min(1000000, a.xp + (win ? 120 : 40)); a.coins = Math.Min(1000000, a.coins + (win ? 40 : 10));
        }
        Server.Dirty = true;
        Console.WriteLine($"Match {id} ended at {time:0.0} s, winner {winner}");
    }

    void Snapshot()
    {
        var state = new Message
        {
            type = "state", match = id, map = 0, time = R(time), done = done, winner = winner,
            players = players.Select(p => new PlayerView { id = p.account.id, name = p.account.name, team = p.team, character = p.character, skin = p.account.equipped, pack = p.account.pack, x = R(p.x), z = R(p.z), hp = R(p.hp), ax = R(p.ax), az = R(p.az), charge = R(p.charge), dodge = R(p.dodge), ability = R(p.ability), packing = p.packing, throws = p.throws }).ToArray(),
            balls = balls.Select(b => new BallView { id = b.id, team = b.team, ball = b.ball, trail = b.trail, x = R(b.x), y = R(b.y), z = R(b.z) }).ToArray(),
            walls = walls.Select(w => new WallView { x = R(w.x), z = R(w.z), w = w.w, d = w.d }).ToArray(),
        };
        foreach (var p in players) if (p.client != null && p.client.match == this) p.client.Send(state);
    }
    static float R(float v) => MathF.Round(v, 3);
}
