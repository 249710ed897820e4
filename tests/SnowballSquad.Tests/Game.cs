using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SnowballSquad.Tests
{
    /// <summary>
    /// Starts the game the way the host does, in-process, with its own PlayerPrefs folder, and acts
    /// as a user: presses buttons by their label, sets input for a frame, steps frames.
    /// </summary>
    public abstract class Game : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "snowball-tests-" + Guid.NewGuid().ToString("N"));
        protected MatchManager Match;
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        static readonly string Build = Path.Combine(Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/'))), "net10.0");
        /// <summary>The built program of a project under stubs/, run as a child process with dotnet.</summary>
        protected static string Program(string project) => Path.Combine(Root, "stubs", project, "bin", Build, project + ".dll");

        protected Game()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("SNOWBALL_PREFS_DIR", Folder);
            Engine.Reset();
        }

        /// <summary>Sets what Environment.GetCommandLineArgs returns to the game, as flags on the host's command line do.</summary>
        protected static void Flags(params string[] flags) =>
            typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new[] { "Player" }.Concat(flags).ToArray());

        protected MatchManager Start(params string[] flags)
        {
            Flags(flags);
            Engine.Reset();
            Match = new GameObject("Game").AddComponent<GameBootstrap>().Match;
            Frames(1);
            Match = UnityEngine.Object.FindFirstObjectByType<GameBootstrap>().Match;
            return Match;
        }

        /// <summary>Runs frames of 1/60 s each, as the host would at 60 frames a second.</summary>
        protected static void Frames(int count, float seconds = 1f / 60) { for (int i = 0; i < count; i++) Engine.Frame(seconds); }

        protected static Text[] Texts() => UnityEngine.Object.FindObjectsByType<Text>();
        protected static string[] Labels() => Texts().Select(t => t.text).ToArray();
        protected static bool Shows(string text) => Labels().Any(l => l.Contains(text));
        protected static Button Find(string label) =>
            UnityEngine.Object.FindObjectsByType<Button>().FirstOrDefault(b => b.GetComponentInChildren<Text>()?.text == label);

        /// <summary>Clicks the visible button with this label, as a click does: nothing when it is not interactable.</summary>
        protected static void Press(string label)
        {
            var button = Find(label);
            Assert.True(button != null, "No button labelled " + label + " among: " + string.Join(" | ", Labels()));
            if (button.IsInteractable()) button.onClick.Invoke();
            Frames(1);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Flags();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
