/*
 * Drives the online client through the base class's helpers: a test starts the local server with
 * StartServer, opens the game with StartOnline, presses labelled buttons and waits on shown text
 * or a condition. The smoke test instead launches two separate player processes, each writing its
 * verdict to a file under Folder. The match tests share RankedMatch, which queues a Peer as the
 * rival before the player searches, so the server pairs the two. The rival then sends input and
 * reads the server's state messages to check what the local client sent.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>Issue 8: connect, resume, the online match and a lost connection, against the server stand-in.</summary>
    public sealed class OnlineTests : Online
    {
        /// <summary>
        /// Binds a listener to port 0 so the operating system picks an unused loopback port, reads
        /// the port back and releases it; nothing listens there afterwards, and the first connect
        /// attempt in the resume test relies on that.
        /// </summary>
        static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return port; }

        [Fact]
        public void PvpSmokePairPassesAgainstServer()
        {
            StartServer();
            Directory.CreateDirectory(Path.Combine(Folder, "Artifacts"));
            // Both hosts are started before either is awaited, so the pair runs at the same time;
            // ToList forces Select to start them here rather than lazily inside the wait loop.
            var hosts = new[] { "1a", "1b" }.Select(name =>
            {
                var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true };
                foreach (var arg in new[] { Program("Player"), "--pvp-smoke=" + name, "--pvp-server=" + Address }) info.ArgumentList.Add(arg);
                // Each host gets its own preferences folder, so the two processes never read or
                // write the same stored data.
                info.Environment["SNOWBALL_PREFS_DIR"] = Path.Combine(Folder, "prefs-" + name);
                var host = Process.Start(info);
                // Standard output is redirected, so it is drained on a background task; a full
                // pipe buffer could otherwise block the child until the 60-second wait runs out.
                var output = host.StandardOutput; Task.Run(() => output.ReadToEnd());
                return host;
            }).ToList();
            foreach (var host in hosts)
            {
                bool exited = host.WaitForExit(60000);
                // A host still running after 60 seconds is killed along with its process tree
                // before the assertion fails, so it does not outlive the test.
                if (!exited) host.Kill(true);
                Assert.True(exited, "a smoke host did not finish");
                Assert.Equal(0, host.ExitCode);
            }
            // Each host writes its result to Artifacts/pvp-name.txt, and the check is only that
            // the text begins with PASS followed by that host's name.
            foreach (var name in new[] { "1a", "1b" })
                Assert.StartsWith("PASS " + name, File.ReadAllText(Path.Combine(Folder, "Artifacts", "pvp-" + name + ".txt")));
        }

        [Fact]
        public void ConnectStoresAccountAndNextConnectResumesIt()
        {
            // The address points at a free port with no server behind it yet, so this first
            // attempt must fail and show the retry message.
            Address = "ws://127.0.0.1:" + FreePort() + "/pvp";
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Could not connect. Try again.");

            // The same address is now served: a fresh StartOnline and CONNECT succeed and report
            // both ranked ratings at 1000 for the new account.
            StartServer();
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Connected. Ranked 1v1: 1000 / 2v2: 1000");
            string id = Client.AccountId;
            Assert.StartsWith("p", id);

            // A third start must reuse the stored account, so the id from the second connect is
            // compared again after reconnecting.
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Connected. Ranked 1v1:");
            Assert.Equal(id, Client.AccountId);
            // The server stays silent past the handshake's 15-second receive timeout; the
            // connection holds.
            System.Threading.Thread.Sleep(16000);
            // Two frames let the client notice a close before Connected is read; Status supplies
            // the failure message.
            Frames(2);
            Assert.True(Client.Connected, Client.Status);
        }

        /// <summary>A rival queues, then the player finds a ranked 1v1 from the RANKED page; returns the rival once the match is on.</summary>
        Peer RankedMatch()
        {
            // The rival queues first with size 1, so the server already has an opponent waiting
            // when the player presses FIND 1V1 MATCH.
            var rival = new Peer(Address);
            rival.Send("queue", size: 1);
            Press("RANKED");
            Press("CONNECT TO RANKED");
            UntilShows("FIND 1V1 MATCH");
            Press("FIND 1V1 MATCH");
            Until(() => Match.Online, "the match");
            return rival;
        }

        [Fact]
        public void RankedMatchFollowsServerUntilConnectionIsLost()
        {
            StartServer();
            StartOnline();
            // The using declaration disposes the rival Peer when the test ends.
            using var rival = RankedMatch();
            Assert.Same(Match.Allies[0], Match.Player);
            Assert.Equal(MatchPhase.Countdown, Match.Phase);
            var enemy = Match.Enemies[0];
            Until(() => Match.Phase == MatchPhase.Fighting, "the fight", 5);
            // Both positions come from the server: the player stands at x ±8 and the enemy mirrors
            // it across x 0, each checked to one decimal place.
            Assert.Equal(8, Mathf.Abs(Match.Player.transform.position.x), 1);   // placed where the server puts them
            Assert.Equal(-Match.Player.transform.position.x, enemy.transform.position.x, 1);

            // The local player walks up to the rival, charges and throws; the rival raises a wall.
            Match.InputController.Automation = true;
            // side is +1 or -1, pointing from the player toward the enemy; it drives both the walk
            // and the aim.
            float side = Mathf.Sign(enemy.transform.position.x - Match.Player.transform.position.x);
            Match.Player.Command = new CombatCommand { move = new Vector2(side, 0), aim = new Vector3(side, 0, 0) };
            // The player walks until it is within 6 units, charges for 10 frames and releases for
            // one frame; the last command keeps the aim but clears release, so only one throw goes
            // out.
            Until(() => Mathf.Abs(enemy.transform.position.x - Match.Player.transform.position.x) < 6, "the player closing in");
            Match.Player.Command = new CombatCommand { aim = new Vector3(side, 0, 0), charge = true };
            Frames(10);
            Match.Player.Command = new CombatCommand { aim = new Vector3(side, 0, 0), release = true };
            Frames(1);
            Match.Player.Command = new CombatCommand { aim = new Vector3(side, 0, 0) };
            Until(() => enemy.Health.Current < 100, "the rival hit");
            // The player takes no damage, and the clock has already counted down from its 120
            // start.
            Assert.Equal(100, Match.Player.Health.Current);
            Assert.True(Match.Remaining < 120);
            // The rival steps away from the player (ax is -side) with its ability held; the check
            // then waits for an object named Online snow wall in the local scene.
            rival.Send(new JsonObject { ["type"] = "input", ["ax"] = -side, ["ability"] = true });
            Until(() => Object.FindObjectsByType<Transform>().Any(t => t.name == "Online snow wall"), "the rival's wall");

            // Stopping the server drops the connection mid-match, so the client must fall back to
            // the menu and leave online mode.
            StopServer();
            Until(() => Match.InMenu && !Match.Online, "the menu");
            Press("ONLINE PVP");
            Frames(10);                                          // a closed socket reports no second loss
            // The shown labels are joined into the failure message, so a failure shows what the
            // screen had instead.
            Assert.True(Shows("Connection lost. Reconnect from Online."), string.Join(" | ", Labels()));
        }

        [Fact]
        public void OneClickThrowsOnceAndOneSpaceDodgesOnce()
        {
            StartServer();
            StartOnline();
            using var rival = RankedMatch();
            Until(() => Match.Phase == MatchPhase.Fighting, "the fight", 5);
            // Me picks the local player's entry out of a server state message by matching its id
            // to the client's account id.
            JsonNode Me(JsonObject state) => state["players"].AsArray().First(p => (string)p["id"] == Client.AccountId);
            // Waiting for a state past 0.2 s means the server is already ticking the fight before
            // the button goes down.
            rival.Next("state", m => (float)m["time"] > 0.2f);
            // The cursor is put over the enemy so the charge aims at it.
            Input.mousePosition = Match.Camera.View.WorldToScreenPoint(Match.Enemies[0].transform.position);
            Input.SetKey(KeyCode.Mouse0, true);
            // The button is held until the server reports a charge above 0.1, then released; the
            // server's throw count for the player must then reach 1.
            rival.Next("state", m => (float)Me(m)["charge"] > 0.1f);
            Input.SetKey(KeyCode.Mouse0, false);
            rival.Next("state", m => (int)Me(m)["throws"] == 1);
            // Space is held for a single frame, and a later state must show the dodge running.
            Input.SetKey(KeyCode.Space, true); Frames(1); Input.SetKey(KeyCode.Space, false);
            rival.Next("state", m => (float)Me(m)["dodge"] > 0);
            // Held one-shots would throw every half second and dodge again the moment the cooldown ends.
            var after = rival.Next("state", m => (float)Me(m)["dodge"] == 0 || (int)Me(m)["throws"] > 1, 5);
            // The wait above ends at the first state where the dodge has run out or a second throw
            // appears, with 5 as its limit; exactly one throw must remain.
            Assert.Equal(1, (int)Me(after)["throws"]);
        }
    }
}
