using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>
    /// An in-process game against the server stand-in (stubs/PvpServer), started as a child process
    /// on a free port and killed at the end. The other person is a Peer speaking the same JSON.
    /// </summary>
    public abstract class Online : Game
    {
        protected Process Server;
        protected string Address;

        /// <summary>Starts the server; the first line it prints names its address.</summary>
        protected string StartServer(string accounts = null)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in new[] { Program("PvpServer"), "0", accounts }.Where(a => a != null)) info.ArgumentList.Add(arg);
            Server = Process.Start(info);
            string first = Server.StandardOutput.ReadLine();
            var output = Server.StandardOutput; Task.Run(() => output.ReadToEnd());
            return Address = first.Substring(first.IndexOf("ws://"));
        }
        /// <summary>Starts the server with one stored account, which the game's next connect resumes.</summary>
        protected void StartServerWith(string account)
        {
            string file = Path.Combine(Folder, "accounts.json");
            File.WriteAllText(file, "[{\"id\":\"pkept\",\"token\":\"kept\",\"name\":\"Kept\",\"code\":\"KEPT22\"," + account + "}]");
            StartServer(file);
            PlayerPrefs.SetString("online.id", "pkept"); PlayerPrefs.SetString("online.token", "kept"); PlayerPrefs.Save();
        }
        protected void StopServer() { if (Server != null && !Server.HasExited) { Server.Kill(true); Server.WaitForExit(); } }

        /// <summary>Starts the in-process game pointed at the server and opens the online page.</summary>
        protected void StartOnline(params string[] flags) => Start(flags.Append("--pvp-server=" + Address).ToArray());

        /// <summary>Steps frames in real time until the condition holds.</summary>
        protected static void Until(Func<bool> condition, string what, double seconds = 8)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what + " among: " + string.Join(" | ", Labels()));
                Thread.Sleep(3); Frames(1);
            }
        }
        protected static void UntilShows(string text, double seconds = 8) => Until(() => Shows(text), text, seconds);

        /// <summary>Types into the input field with this placeholder.</summary>
        protected static void Type(string placeholder, string text) =>
            UnityEngine.Object.FindObjectsByType<InputField>().First(f => (f.placeholder as Text)?.text == placeholder).text = text;

        protected OnlineClient Client => UnityEngine.Object.FindFirstObjectByType<OnlineClient>();

        public override void Dispose() { base.Dispose(); StopServer(); Server?.Dispose(); }
    }

    /// <summary>The other person: a plain WebSocket client speaking the game's JSON, on the thread pool.</summary>
    public sealed class Peer : IDisposable
    {
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly BlockingCollection<JsonObject> inbox = new BlockingCollection<JsonObject>();
        public JsonObject Profile;

        public Peer(string address, string name = "Rival")
        {
            Task.Run(() => socket.ConnectAsync(new Uri(address), CancellationToken.None)).Wait();
            Task.Run(async () =>
            {
                var buffer = new byte[1 << 16];
                try
                {
                    while (true)
                    {
                        int used = 0; WebSocketReceiveResult r;
                        do { r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer, used, buffer.Length - used), CancellationToken.None); used += r.Count; } while (!r.EndOfMessage);
                        if (r.MessageType == WebSocketMessageType.Close) break;
                        inbox.Add((JsonObject)JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, used)));
                    }
                }
                catch (Exception) { }
            });
            Send(new JsonObject { ["type"] = "auth", ["name"] = name });
            Profile = Next("auth");
        }

        public void Send(JsonObject request) =>
            Task.Run(() => socket.SendAsync(Encoding.UTF8.GetBytes(request.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None)).Wait();
        public void Send(string type, string target = "", string code = "", int size = 1) =>
            Send(new JsonObject { ["type"] = type, ["target"] = target, ["code"] = code, ["size"] = size });

        /// <summary>The next message of this type that matches (skipping others); the game's frames go on meanwhile.</summary>
        public JsonObject Next(string type, Func<JsonObject, bool> match = null, double seconds = 8)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                if (!inbox.TryTake(out var m, 3)) { Engine.Frame(1f / 60); continue; }
                if ((string)m["type"] == type && (match == null || match(m))) return m;
            }
            throw new TimeoutException("No " + type + " message");
        }
        public string Id => (string)Profile["id"];

        public void Dispose() { socket.Abort(); socket.Dispose(); }
    }
}
