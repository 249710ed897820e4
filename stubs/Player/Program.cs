// The host: does the engine player's part and no more. It creates one game object, adds
// GameBootstrap, and runs frames until the game calls Application.Quit, then exits with that code.
// Command-line flags reach the scripts unchanged through Environment.GetCommandLineArgs().
using UnityEngine;

Engine.Reset();
new GameObject("Game").AddComponent<SnowballSquad.GameBootstrap>();
return Engine.Run();
