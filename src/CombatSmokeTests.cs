/*
 * Drives a live MatchManager through a fixed script of gameplay, physics, asset, menu and economy
 * checks, then writes screenshots, rendered images and a JSON report into an "Artifacts" folder
 * under the current directory. Initialize must be called with the match before the first frame
 * ends, because Start dereferences the match after yielding one frame. Each named check goes
 * through Run, which counts a pass unless some Check (or any other call) throws. Simulation time
 * moves only through Tick, in fixed 1/60 s steps, since automatic simulation is switched off.
 * Errors, exceptions and asserts written to the Unity log are collected as well, and any failed
 * check or logged error makes the process quit with exit code 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SnowballSquad
{
    /// <summary>
    /// All checks share one match instance and run one after another, so each check first resets
    /// what it depends on with Restart, Fresh, StartBattle or StartSolo instead of relying on the
    /// state the previous check left behind.
    /// </summary>
    public sealed class CombatSmokeTests : MonoBehaviour
    {
        /// <summary>
        /// The match under test, assigned by Initialize and used by every check and capture method.
        /// </summary>
        private MatchManager match;
        /// <summary>
        /// Absolute path of the Artifacts directory, set in Start before any capture or report file
        /// is written.
        /// </summary>
        private string folder;

        /// <summary>
        /// Serializable with public fields so JsonUtility.ToJson can write it as the
        /// combat-smoke.json report at the end of Start.
        /// </summary>
        [Serializable]
        public sealed class Report
        {
            /// <summary>
            /// Incremented once per Run whose action returns without throwing.
            /// </summary>
            public int passed;
            /// <summary>
            /// Incremented once per Run whose action throws, whether from a Check or from any other
            /// exception.
            /// </summary>
            public int failed;
            /// <summary>
            /// Platform enum name plus Unity version, filled in at the start of Start.
            /// </summary>
            public string platform;
            /// <summary>
            /// One "PASS name" or "FAIL name: message" line per Run, in execution order.
            /// </summary>
            public List<string> checks = new List<string>();
            /// <summary>
            /// Messages and stack traces of logged errors, exceptions and asserts gathered by Log;
            /// blank entries are dropped before the report is written.
            /// </summary>
            public List<string> errors = new List<string>();
            /// <summary>
            /// One summary line per autonomous duel and per campaign battle, recording result,
            /// duration and hit or survivor counts.
            /// </summary>
            public List<string> matches = new List<string>();
        }
        /// <summary>
        /// A single report instance collects results from every Run for the whole session.
        /// </summary>
        private readonly Report report = new Report();

        /// <summary>
        /// Gives input control to the test and stops the match from advancing on its own, so only
        /// Tick and the scripted commands move it.
        /// </summary>
        public void Initialize(MatchManager owner)
        {
            match = owner;
            match.InputController.Automation = true;
            match.AutoSimulation = false;
        }

        /// <summary>
        /// Runs as a coroutine so it can yield frames between steps; screenshots need a real
        /// rendered frame, while the checks themselves run synchronously inside single frames.
        /// </summary>
        private IEnumerator Start()
        {
            // Waits one frame so other components have started before the match is touched.
            yield return null;
            folder = Path.Combine(Directory.GetCurrentDirectory(), "Artifacts");
            Directory.CreateDirectory(folder);
            // Subscribed before any check runs so that errors logged during every test end up in
            // the report; it is removed again just before quitting.
            Application.logMessageReceived += Log;
            // Set again here, after the first frame, so the tests hold even if these flags changed
            // after Initialize.
            match.AutoSimulation = false;
            match.InputController.Automation = true;
            // Keeps the hundreds of simulated steps per check from playing audio.
            match.Feedback.SoundEnabled = false;
            report.platform = Application.platform + " / Unity " + Application.unityVersion;
            // The checks run in this order on the shared match, so a check that leaves state
            // behind affects only checks that do not reset it first.
            Run("Ballistics: analytic gravity, charge clamp, damage bounds", BallisticChecks);
            Run("Movement: acceleration, strafing and charging slowdown", MovementChecks);
            Run("Cover: character cannot walk through ice wall", MovementCover);
            Run("Dodge: movement burst, cooldown, charge cancellation", DodgeChecks);
            Run("Throws: move while charging, release once, rapid input cooldown", ThrowChecks);
            Run("Projectile: real character hit, knockback and owner exclusion", ProjectileHit);
            Run("Projectile: solid cover blocks damage", ProjectileCover);
            Run("Projectile: ground impact returns object to pool", ProjectileGround);
            Run("Ability: cooldown, expiration and overlap rejection", AbilityChecks);
            Run("Pause: freezes timer, charge and input; resume clears stale throw", PauseChecks);
            Run("Results: victory, defeat, same-tick draw and restart", ResultChecks);
            Run("AI: moving opponent throws under shared rules", BotChecks);
            Run("Timer: tied HP gives draw at 120 seconds", TimeoutCheck);
            Run("Pool: simultaneous projectiles have bounded capacity", PoolChecks);
            Run("Three complete autonomous duels", SimulatedMatches);
            Run("Powerups: spawn clearance, collection, effects, expiry and pause", PowerupChecks);
            // Restarts, runs out the 181-step countdown (about 3.02 s), spawns a pickup and grants
            // the player a shield so the next screenshot shows powerups in play.
            match.Restart();
            Tick(181);
            match.Pickups.Spawn();
            match.Player.Powerup.Grant(PowerupKind.Shield);
            // Each capture follows the same pattern: one frame so the new state is rendered, the
            // capture request, the end of that frame, and one more frame before the script
            // continues.
            yield return null;
            // ScreenCapture.CaptureScreenshot writes the file at the end of the frame, which is
            // why the script waits for end of frame before changing the scene again.
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "powerups-gameplay.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            Run("Settings: independent volumes, clamping, graphics and reset", () =>
            {
                string oldPrefix = GamePreferences.Prefix;
                // A fresh random prefix isolates these preference keys from the player's real
                // settings and from earlier runs.
                GamePreferences.Prefix = "smoke.settings." + Guid.NewGuid() + ".";
                try
                {
                    // Setting music to zero and effects to 0.6 must not change each other, which
                    // shows the two volumes are stored apart.
                    GamePreferences.MusicVolume = 0f; GamePreferences.SfxVolume = 0.6f;
                    Check(GamePreferences.MusicVolume == 0f && Mathf.Approximately(GamePreferences.SfxVolume, 0.6f), "Volumes coupled");
                    // Out-of-range inputs must be clamped: 99 becomes the upper bound 1.5 and -2
                    // becomes the lower bound 0.5.
                    GamePreferences.AimSensitivity = 99f; GamePreferences.MoveSensitivity = -2f;
                    Check(GamePreferences.AimSensitivity == 1.5f && GamePreferences.MoveSensitivity == 0.5f, "Sensitivity limits failed");
                    // Graphics preset 0 must drop the frame rate to 30 with shadows off, and
                    // preset 2 must give 60 fps with 4x antialiasing.
                    GamePreferences.Graphics = 0; Check(Application.targetFrameRate == 30 && QualitySettings.shadows == ShadowQuality.Disable, "Low preset failed");
                    GamePreferences.Graphics = 2; Check(Application.targetFrameRate == 60 && QualitySettings.antiAliasing == 4, "High preset failed");
                    // After Reset the defaults must be preset 1 and aim sensitivity 1.
                    GamePreferences.Reset(); Check(GamePreferences.Graphics == 1 && GamePreferences.AimSensitivity == 1f, "Reset failed");
                    // The music asset must load from Resources and be longer than 40 seconds.
                    var music = Resources.Load<AudioClip>("Music/WinterCourtyard");
                    Check(music && music.length > 40f, "Music absent");
                }
                finally { GamePreferences.Prefix = oldPrefix; GamePreferences.ApplyGraphics(); }
            });
            // SteerTouchAim is a static function, so this check needs no match state; it compares
            // outputs for the same drag at two sensitivities.
            Run("Touch aim: lower sensitivity reduces turn rate and filters small drags", () =>
            {
                var forward = Vector3.forward;
                // The same 100-unit horizontal drag is applied at sensitivity 0.5 and 1.5; the
                // higher setting must turn the aim further away from forward.
                var low = PlayerInputController.SteerTouchAim(forward, new Vector2(100f, 0f), 900f, .5f, .016f);
                var high = PlayerInputController.SteerTouchAim(forward, new Vector2(100f, 0f), 900f, 1.5f, .016f);
                Check(Vector3.Angle(forward, low) < Vector3.Angle(forward, high), "Sensitivity ineffective");
                // A 12-unit drag at low sensitivity must leave the aim exactly equal to forward,
                // which shows small drags are filtered out entirely.
                Check(PlayerInputController.SteerTouchAim(forward, new Vector2(12f, 0f), 900f, .5f, .016f) == forward, "Deadzone failed");
            });
            // Sets up the arena screenshot: bot disabled, countdown run out, then the player
            // charges while moving diagonally for 35 steps.
            match.Restart();
            match.Bot.Enabled = false;
            Tick(181);
            match.Player.Command = new CombatCommand { aim = Vector3.right, charge = true, move = new Vector2(.5f, .6f) };
            Tick(35);
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "arena-smoke.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            // Releasing on the next steps fires the charged throw; 11 steps later the projectile
            // is in flight for the second capture.
            match.Player.Command = new CombatCommand { aim = Vector3.right, release = true };
            Tick(11);
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "projectile-smoke.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            Run("Detailed model preview renders", CaptureModelPreview);
            Run("Campaign: eighteen complete battles and team switching", CampaignChecks);
            Run("Solo: survival, waves, timeout and rematch rules", SoloChecks);
            // Practice battles (campaign index -1) on arenas 3 and 4, each checked for clear
            // spawns and a boundary, then captured from above and in play.
            for (int index = 3; index < 5; index++)
            {
                match.StartBattle(-1, index); Tick(181);
                // Gives the lambda its own copy of the loop value for the overview file name and
                // the message.
                int capturedIndex = index;
                Run("Adventure arena " + capturedIndex + ": collision, spawn and overview", () =>
                {
                    // Each active ally must have no layer-0 collider within 0.4 units of a point
                    // 0.5 units above its position.
                    foreach (var ally in match.Allies) if (ally.gameObject.activeSelf) Check(!Physics.CheckSphere(ally.transform.position + Vector3.up * .5f, .4f, 1), "Blocked spawn");
                    // A ray east from the arena centre at height 1 must hit a layer-0 collider
                    // within HalfSize.x + 1, which shows an east boundary exists.
                    Check(Physics.Raycast(new Vector3(0, 1, 0), Vector3.right, out var wall, match.Map.HalfSize.x + 1f, 1), "No boundary");
                    CaptureArenaOverview(capturedIndex);
                });
                yield return null;
                ScreenCapture.CaptureScreenshot(Path.Combine(folder, "adventure-play-" + index + ".png"));
                yield return new WaitForEndOfFrame();
                yield return null;
            }
            // Campaign battles 0, 3 and 6 are started so that iteration i is expected to land on
            // arena i, for example battle 3 on ArenaDefinition.All[1].
            for (int index = 0; index < 3; index++)
            {
                match.StartBattle(index == 0 ? 0 : index == 1 ? 3 : 6, 0); Tick(181);
                int expected = index;
                Run("Arena " + index + ": bounds, boundary and spawn clearance", () =>
                {
                    Check(match.Map == ArenaDefinition.All[expected], "Wrong campaign map");
                    Check(Physics.Raycast(new Vector3(0, 1, 0), Vector3.right, out var hit, match.Map.HalfSize.x + 1f, 1), "Missing east collision boundary");
                    // The boundary hit must also lie no farther than the map's half width, so the
                    // wall sits inside the map bounds.
                    Check(hit.distance <= match.Map.HalfSize.x, "Boundary lies outside map");
                    foreach (var actor in match.Allies) if (actor.gameObject.activeSelf) Check(!Physics.CheckSphere(actor.transform.position + Vector3.up * .5f, .4f, 1), "Blocked ally spawn");
                });
                yield return null;
                ScreenCapture.CaptureScreenshot(Path.Combine(folder, "map-" + index + ".png"));
                yield return new WaitForEndOfFrame();
                yield return null;
                // The HUD is hidden for a clean arena preview capture and shown again before the
                // next iteration.
                match.Hud.SetVisible(false);
                yield return null;
                ScreenCapture.CaptureScreenshot(Path.Combine(folder, "arena-preview-" + index + ".png"));
                yield return new WaitForEndOfFrame();
                yield return null;
                match.Hud.SetVisible(true);
            }
            // For every arena, a practice start and a Restart must both keep that arena, leave
            // campaign index at -1 and spawn just one active ally.
            Run("Practice: map choice survives restart without campaign progress", () =>
            {
                for (int index = 0; index < ArenaDefinition.All.Length; index++)
                {
                    match.StartBattle(-1, index);
                    Check(match.CampaignIndex == -1 && match.Map == ArenaDefinition.All[index], "Practice map selection failed");
                    match.Restart();
                    Check(match.Map == ArenaDefinition.All[index], "Rematch lost practice map");
                    Check(match.Allies.FindAll(actor => actor.gameObject.activeSelf).Count == 1, "Practice spawned campaign squad");
                }
            });
            // Campaign battle 6 is started here for a squad screenshot; it is the battle whose
            // three allies are checked for distinct models in CampaignChecks.
            match.StartBattle(6, 0);
            Tick(181);
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "squad-arena.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            // Runs under its own temporary economy prefix, so the player's real wallet is
            // untouched.
            Run("Economy: XP, coins, purchases and single-claim rewards", EconomyChecks);
            // The menu screenshots below open each front-end screen in turn and capture it after
            // one rendered frame.
            match.OpenMenu();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "main-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            // FrontEnd lives on the same GameObject as the match.
            var front = match.GetComponent<FrontEnd>();
            front.ShowSquad();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "squad-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowCampaign();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "campaign-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowPractice();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "practice-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowShop();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "shop-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowPass();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "pass-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowThrowShop(true);
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "trail-shop.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowCollection(false);
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "collection-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowFriends();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "friends-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowSettings();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "settings-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowRanked();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "ranked-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            front.ShowLocker();
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "locker-menu.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            // Swaps in a temporary economy prefix with 400 coins so the pack can be bought. Its keys
            // are deleted and the prefix restored after the pack screenshot.
            string oldLockerPrefix = PlayerEconomy.Prefix;
            PlayerEconomy.Prefix = "smoke.pack.preview.";
            PlayerPrefs.SetInt(PlayerEconomy.Prefix + "coins", 400);
            Run("Backpack: equip ownership and repeated purchase", () =>
            {
                // Pack 9 must be rejected, pack 2 must be bought and equipped, and a second
                // request for pack 2 must equip without charging again.
                Check(!Wearables.BuyOrEquip(9), "Invalid pack accepted");
                Check(Wearables.BuyOrEquip(2) && Wearables.Pack == 2, "Pack not equipped");
                int coins = PlayerEconomy.Coins; Check(Wearables.BuyOrEquip(2) && PlayerEconomy.Coins == coins, "Pack charged twice");
            });
            front.ShowLocker();
            yield return null;
            // Finds the locker tab button whose child text reads "PACKS" and clicks it from code
            // so the pack tab is captured.
            foreach (var button in front.GetComponentsInChildren<UnityEngine.UI.Button>())
                if (button.GetComponentInChildren<UnityEngine.UI.Text>().text == "PACKS") { button.onClick.Invoke(); break; }
            yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "locker-pack.png"));
            yield return new WaitForEndOfFrame();
            yield return null;
            foreach (string key in new[] { "coins", "pack.equipped", "pack.owned.2" }) PlayerPrefs.DeleteKey(PlayerEconomy.Prefix + key);
            PlayerEconomy.Prefix = oldLockerPrefix;
            // Returns to the home screen so the next check starts from an open menu.
            front.ShowHome();
            Run("Menu: exit to menu and start fresh practice", () =>
            {
                // While the menu is open the match must report itself as in the menu.
                Check(front.IsOpen && match.InMenu, "Menu did not suspend combat");
                // Play(-1) starts a practice match; it must close the menu and begin a countdown
                // with one living character on each side, with no squad left over from battle 6.
                front.Play(-1);
                Check(!front.IsOpen && !match.InMenu && match.Phase == MatchPhase.Countdown && match.Living(0) == 1 && match.Living(1) == 1, "Menu start leaked squad state");
            });
            // Removes empty messages so they do not count as runtime errors in the exit code.
            report.errors.RemoveAll(string.IsNullOrWhiteSpace);
            File.WriteAllText(Path.Combine(folder, "combat-smoke.json"), JsonUtility.ToJson(report, true));
            // A single line with a fixed prefix so the totals can be found in the player log.
            Debug.Log("SNOWBALL_SMOKE_RESULT " + report.passed + " passed / " + report.failed + " failed / " + report.errors.Count + " runtime errors");
            Application.logMessageReceived -= Log;
            // Exit code 0 only when no check failed and no error was logged; otherwise 1.
            Application.Quit(report.failed == 0 && report.errors.Count == 0 ? 0 : 1);
        }

        /// <summary>
        /// Records only error, exception and assert log entries; Run reports failures through
        /// Debug.Log, so a failed check counts in failed but not also in errors.
        /// </summary>
        private void Log(string message, string stack, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) report.errors.Add(message + "\n" + stack);
        }

        /// <summary>
        /// Renders the player character alone from several angles into an offscreen 1000x1000
        /// texture, checks its meshes, skinning and charge deformation, writes a geometry summary,
        /// and then puts back every object and setting it changed.
        /// </summary>
        private void CaptureModelPreview()
        {
            var arena = match.Arena;
            // Clears projectiles and feedback effects so they do not appear in the character
            // renders.
            match.Projectiles.Clear();
            match.Feedback.Clear();
            // Remembers which line renderers under the player were on, so only those are
            // re-enabled at the end.
            var indicatorLines = match.Player.GetComponentsInChildren<LineRenderer>();
            var wasEnabled = new bool[indicatorLines.Length];
            for (int index = 0; index < indicatorLines.Length; index++) { wasEnabled[index] = indicatorLines[index].enabled; indicatorLines[index].enabled = false; }
            // The arena and opponent are hidden so the solid background colour surrounds the
            // character alone.
            arena.SetActive(false);
            match.Opponent.gameObject.SetActive(false);
            var camera = new GameObject("Model review camera").AddComponent<Camera>();
            // Focus point 1.05 units above the player's feet; the camera sits above, to the right
            // and in front of it.
            Vector3 focus = match.Player.transform.position + Vector3.up * 1.05f;
            camera.transform.position = focus + new Vector3(2.6f, 1.9f, 3.5f);
            camera.transform.LookAt(focus);
            // An orthographic size of 1.4 shows 2.8 units vertically, which frames the character
            // without perspective distortion.
            camera.orthographic = true; camera.orthographicSize = 1.4f;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = new Color(.17f, .24f, .30f);
            var target = new RenderTexture(1000, 1000, 24);
            camera.targetTexture = target; camera.Render();
            // ReadPixels reads from the active RenderTexture, so the target is made active and the
            // previous one kept for restoring at the end.
            var previous = RenderTexture.active; RenderTexture.active = target;
            var image = new Texture2D(1000, 1000, TextureFormat.RGB24, false);
            // Apply is needed after ReadPixels before EncodeToPNG sees the copied pixels.
            image.ReadPixels(new Rect(0, 0, 1000, 1000), 0, 0); image.Apply();
            File.WriteAllBytes(Path.Combine(folder, "model-preview.png"), image.EncodeToPNG());
            // Find returns null when no child has this name, and the next line would then throw;
            // Run records that as a failure.
            var visual = match.Player.transform.Find("Animated visual");
            Quaternion oldRotation = visual.localRotation;
            // Resets the visual's rotation so the front, side and rear offsets below (+z, +x and
            // -z at 4 units) match the model's own facing.
            visual.localRotation = Quaternion.identity;
            string[] names = { "front", "side", "rear" };
            Vector3[] offsets = { new Vector3(0, .2f, 4f), new Vector3(4, .2f, 0), new Vector3(0, .2f, -4) };
            for (int index = 0; index < names.Length; index++)
            {
                Vector3 look = match.Player.transform.position + Vector3.up * 1.2f;
                camera.transform.position = look + offsets[index];
                camera.transform.LookAt(look);
                camera.Render(); RenderTexture.active = target;
                image.ReadPixels(new Rect(0, 0, 1000, 1000), 0, 0); image.Apply();
                File.WriteAllBytes(Path.Combine(folder, "pip-" + names[index] + ".png"), image.EncodeToPNG());
            }
            visual.localRotation = oldRotation;
            // Counts vertices, triangles and renderers only for mesh renderers that are present,
            // enabled and active in the hierarchy.
            int visibleVertices = 0, triangles = 0, renderers = 0;
            foreach (var filter in visual.GetComponentsInChildren<MeshFilter>())
            {
                var renderer = filter.GetComponent<MeshRenderer>();
                if (!renderer || !renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;
                var mesh = filter.sharedMesh;
                visibleVertices += mesh.vertexCount;
                // The index list holds three entries per triangle, so dividing its length by 3
                // gives the triangle count.
                triangles += mesh.triangles.Length / 3;
                renderers++;
                foreach (var vertex in mesh.vertices) Check(float.IsFinite(vertex.x) && float.IsFinite(vertex.y) && float.IsFinite(vertex.z), "Nonfinite character geometry");
            }
            // Exactly one skinned mesh renderer is required under the visual; skins[0] is used
            // below as that model.
            var skins = visual.GetComponentsInChildren<SkinnedMeshRenderer>();
            Check(skins.Length == 1, "Approved Pip skinned model was not loaded");
            foreach (var skin in skins)
            {
                var mesh = skin.sharedMesh;
                visibleVertices += mesh.vertexCount;
                triangles += mesh.triangles.Length / 3;
                renderers++;
                // The rig needs at least 10 bones and one bind pose per bone.
                Check(skin.bones.Length >= 10 && mesh.bindposes.Length == skin.bones.Length, "Skin binding is incomplete");
                // BakeMesh gives the current skinned pose as a plain mesh, so the deformed
                // vertices themselves can be checked for NaN or infinity; the temporary mesh is
                // destroyed afterwards.
                var baked = new Mesh(); skin.BakeMesh(baked);
                foreach (var vertex in baked.vertices) Check(float.IsFinite(vertex.x) && float.IsFinite(vertex.y) && float.IsFinite(vertex.z), "Nonfinite skinned geometry");
                UnityEngine.Object.Destroy(baked);
            }
            // The total visible vertex count must fall between 1 and 49,999.
            Check(visibleVertices > 0 && visibleVertices < 50000, "Unexpected character geometry budget");
            var skinned = visual.GetComponentInChildren<SkinnedPipVisual>();
            Check(skinned != null, "Missing Pip animation driver");
            var skinnedBall = skinned.HeldBall;
            // The held ball must be its own object with an enabled renderer, not part of the
            // character mesh.
            Check(skinnedBall && skinnedBall.GetComponent<MeshRenderer>().enabled, "Charging ball was baked into the static character");
            var restMesh = new Mesh();
            var chargeMesh = new Mesh();
            visual.localRotation = Quaternion.identity;
            // Bakes the model in the all-zero pose and in a charge pose, then measures the largest
            // distance any single vertex moved between the two.
            skinned.Pose(0f, 0f, 0f, 0f, 0f, false, Vector3.zero);
            skins[0].BakeMesh(restMesh);
            skinned.Pose(1f, 5f, 1f, 0f, 0f, false, Vector3.zero);
            skins[0].BakeMesh(chargeMesh);
            float maxDeformation = 0;
            Vector3[] restVertices = restMesh.vertices;
            Vector3[] chargeVertices = chargeMesh.vertices;
            // Vertices are compared index by index, so this relies on both baked meshes having the
            // same vertex order and count.
            for (int index = 0; index < restVertices.Length; index++) maxDeformation = Mathf.Max(maxDeformation, Vector3.Distance(restVertices[index], chargeVertices[index]));
            // The largest movement must exceed 0.02 units, so the skin visibly deforms, and stay
            // below 3 units, so no vertex flies off.
            Check(maxDeformation > .02f && maxDeformation < 3f, "Skin failed to deform within character bounds");
            skinnedBall.gameObject.SetActive(true);
            // A child of the skinned renderer shows the baked charge mesh, so the charge pose can
            // be rendered as static geometry.
            var bakedPose = new GameObject("Baked pose review", typeof(MeshFilter), typeof(MeshRenderer));
            bakedPose.transform.SetParent(skins[0].transform, false);
            var parentScale = skins[0].transform.lossyScale;
            // Dividing by the parent's world scale makes the baked mesh draw without that scale
            // applied a second time.
            bakedPose.transform.localScale = new Vector3(1f / parentScale.x, 1f / parentScale.y, 1f / parentScale.z);
            bakedPose.GetComponent<MeshFilter>().sharedMesh = chargeMesh;
            bakedPose.GetComponent<MeshRenderer>().sharedMaterial = skins[0].sharedMaterial;
            var bakedPoseProperties = new MaterialPropertyBlock();
            // Copies the skinned renderer's per-renderer material properties so the baked copy
            // looks the same.
            skins[0].GetPropertyBlock(bakedPoseProperties);
            bakedPose.GetComponent<MeshRenderer>().SetPropertyBlock(bakedPoseProperties);
            // The live skin is hidden so only the baked charge pose shows in pip-charge.png.
            skins[0].enabled = false;
            camera.transform.position = focus + new Vector3(-2, 1f, 4);
            camera.transform.LookAt(focus);
            camera.Render(); RenderTexture.active = target;
            image.ReadPixels(new Rect(0, 0, 1000, 1000), 0, 0); image.Apply();
            File.WriteAllBytes(Path.Combine(folder, "pip-charge.png"), image.EncodeToPNG());
            // Destroy only takes effect at the end of the frame, so the object is also deactivated
            // to hide it at once.
            bakedPose.SetActive(false);
            UnityEngine.Object.Destroy(bakedPose);
            skins[0].enabled = true;
            // Returns the model to the rest pose and hides the held ball again before the scene is
            // restored.
            skinned.Pose(0f, 0f, 0f, 0f, 0f, false, Vector3.zero);
            skinnedBall.gameObject.SetActive(false);
            visual.localRotation = oldRotation;
            UnityEngine.Object.Destroy(restMesh);
            UnityEngine.Object.Destroy(chargeMesh);
            File.WriteAllText(Path.Combine(folder, "pip-geometry.txt"), "Visible vertices: " + visibleVertices + "\nTriangles: " + triangles + "\nMesh renderers: " + renderers + "\nThese are asset counts, not Android performance measurements.\n");
            // Restores the previously active RenderTexture before releasing and destroying the
            // target, the image and the temporary camera.
            RenderTexture.active = previous; camera.targetTexture = null; target.Release();
            UnityEngine.Object.Destroy(target); UnityEngine.Object.Destroy(image); UnityEngine.Object.Destroy(camera.gameObject);
            arena.SetActive(true);
            match.Opponent.gameObject.SetActive(true);
            // Re-enables only the indicator lines that were on before the captures.
            for (int index = 0; index < indicatorLines.Length; index++) indicatorLines[index].enabled = wasEnabled[index];
        }

        /// <summary>
        /// Any exception from the action, not only a failed Check, marks that test as failed and
        /// lets the script continue; state a failed test left half-changed stays until the next
        /// reset.
        /// </summary>
        private void Run(string name, Action action)
        {
            Debug.Log("SMOKE RUN " + name);
            try { action(); report.passed++; report.checks.Add("PASS " + name); Debug.Log("SMOKE PASS " + name); }
            catch (Exception error) { report.failed++; report.checks.Add("FAIL " + name + ": " + error.Message); Debug.Log("SMOKE FAIL " + name + ": " + error.Message); }
        }
        /// <summary>
        /// Turns a false condition into an exception carrying the message, which Run then records
        /// in the report.
        /// </summary>
        private static void Check(bool condition, string message) { if (!condition) throw new Exception(message); }
        /// <summary>
        /// Advances the match by exact 1/60 s steps regardless of real frame time; for example
        /// Tick(181) simulates about 3.02 s and Tick(7210) about 120.17 s.
        /// </summary>
        private void Tick(int count) { for (int i = 0; i < count; i++) match.Step(1f / 60); }
        /// <summary>
        /// Gives a check a clean duel: restart, bot off, countdown run out, then both characters
        /// placed at the given positions.
        /// </summary>
        private void Fresh(Vector3 player, Vector3 enemy)
        {
            match.Restart();
            match.Bot.Enabled = false;
            Tick(181);
            match.Player.Motor.Teleport(player);
            match.Opponent.Motor.Teleport(enemy);
            // Pushes the teleported transforms into the physics scene at once, so raycasts and
            // overlap checks in the same frame see the new positions.
            Physics.SyncTransforms();
        }

        private void BallisticChecks()
        {
            // With velocity (10, 5, 0), gravity 10 and time 1, the closed form gives x = 10·1 = 10
            // and y = 5·1 − 0.5·10·1² = 0, so the result must be (10, 0, 0) within 0.001.
            Vector3 analytic = Ballistics.Position(Vector3.zero, new Vector3(10, 5, 0), 10f, 1f);
            Check((analytic - new Vector3(10, 0, 0)).magnitude < .001f, "Gravity integration differs from analytic solution");
            var definition = match.Player.Definition;
            // A charge of 2, above the valid range, must still produce a launch speed equal to
            // maxVelocity.
            Check(Mathf.Abs(Ballistics.Launch(Vector3.forward, 2f, definition).magnitude - definition.maxVelocity) < .01f, "Charge not clamped");
            // Damage for charges −2 and 2 must equal the definition's minimum and maximum damage
            // exactly.
            Check(Ballistics.Damage(-2, definition) == definition.minDamage && Ballistics.Damage(2, definition) == definition.maxDamage, "Damage out of bounds");
            // Ground range at full charge must exceed range at zero charge by more than 8 units,
            // from the same launch height of 1.12.
            Check(Ballistics.GroundRange(1, definition, 1.12f) > Ballistics.GroundRange(0, definition, 1.12f) + 8, "Range feedback does not track power");
        }

        private void MovementChecks()
        {
            // The player starts at x = 0, so its x position after 20 steps (about 0.33 s) equals
            // the distance it travelled to the right.
            Fresh(new Vector3(0, 0, -2), new Vector3(9, 0, 6));
            match.Player.Command = new CombatCommand { move = Vector2.right, aim = Vector3.forward };
            Tick(20);
            float unimpaired = match.Player.transform.position.x;
            Check(unimpaired > 1.4f, "Movement is unresponsive");
            Fresh(new Vector3(0, 0, -2), new Vector3(9, 0, 6));
            match.Player.Command = new CombatCommand { move = Vector2.right, aim = Vector3.forward, charge = true };
            Tick(20);
            // The same run while charging must cover under 86% of the free distance; for example
            // 2.0 unimpaired allows at most 1.72.
            Check(match.Player.transform.position.x < unimpaired * .86f, "Charging does not slow movement");
            Check(match.Player.Combat.Charging, "Cannot charge while moving");
        }
        private void MovementCover()
        {
            // The player starts at x = 2 beside an ice wall and walks right for 2 s; ending
            // between x = 3.0 and 3.9 shows it reached the wall and stopped there.
            Fresh(new Vector3(2, 0, -1.2f), new Vector3(-9, 0, 6));
            match.Player.Command = new CombatCommand { move = Vector2.right, aim = Vector3.right };
            Tick(120);
            Check(match.Player.transform.position.x < 3.9f && match.Player.transform.position.x > 3.0f, "Walked through wall or never approached it");
        }

        private void DodgeChecks()
        {
            Fresh(new Vector3(0, 0, -2), new Vector3(9, 0, 6));
            match.Player.Command = new CombatCommand { aim = Vector3.forward, charge = true };
            Tick(20);
            // After 20 steps of charging, the first dodge must be accepted and must cancel the
            // charge, while an immediate second dodge must be refused.
            Check(match.Player.Motor.TryDodge(Vector2.up, Vector3.forward), "First dodge rejected");
            Check(!match.Player.Combat.Charging, "Dodge did not cancel charge");
            Check(!match.Player.Motor.TryDodge(Vector2.up, Vector3.forward), "Dodge can be spammed");
            match.Player.Command = new CombatCommand { aim = Vector3.forward };
            Tick(12);
            // Twelve steps after the dodge the player must be past z = 0.5, more than 2.5 units
            // from its start at z = −2.
            Check(match.Player.transform.position.z > .5f, "Dodge burst too short");
            // The 170 further steps bring the wait to 182 steps, about 3.03 s, after which a new
            // dodge must be allowed.
            Tick(170);
            Check(match.Player.Motor.TryDodge(Vector2.down, Vector3.back), "Dodge did not recharge");
        }

        private void ThrowChecks()
        {
            Fresh(new Vector3(0, 0, -3), new Vector3(9, 0, 6));
            // Charging for 35 steps while moving left, then releasing for one step, must produce
            // exactly one throw and end the charge.
            match.Player.Command = new CombatCommand { aim = Vector3.forward, charge = true, move = Vector2.left };
            Tick(35);
            match.Player.Command = new CombatCommand { aim = Vector3.forward, release = true };
            Tick(1);
            Check(match.PlayerThrows == 1 && !match.Player.Combat.Charging, "Release did not fire exactly once");
            // Eight steps that each press charge and release together must add no throw, since the
            // cooldown is still running.
            for (int i = 0; i < 8; i++) { match.Player.Command = new CombatCommand { aim = Vector3.forward, charge = true, release = true }; Tick(1); }
            Check(match.PlayerThrows == 1, "Rapid input bypasses cooldown");
            Tick(40);
            match.Player.Motor.TryDodge(Vector2.right, Vector3.right);
            Tick(15);
            match.Player.Command = new CombatCommand { aim = Vector3.forward, charge = true };
            Tick(25);
            // Sets release on the current command, which keeps charge and aim from the line above,
            // to fire after the dodge.
            match.Player.Command.release = true;
            Tick(1);
            Check(match.PlayerThrows == 2, "Cannot throw after dodge");
        }

        private void ProjectileHit()
        {
            // The player and opponent face each other 6 units apart on the z axis, and a
            // 0.35-charge snowball is fired straight forward.
            Fresh(new Vector3(0, 0, -3), new Vector3(0, 0, 3));
            match.Projectiles.Fire(match.Player, match.Player.Combat.Muzzle, Ballistics.Launch(Vector3.forward, .35f, match.Player.Definition), .35f);
            Tick(65);
            // After about 1.08 s the opponent must have lost health, been pushed past z = 3.1, and
            // the thrower must still be at 100.
            Check(match.Opponent.Health.Current < 100, "Projectile missed the actual collider");
            Check(match.Opponent.transform.position.z > 3.1f, "Hit did not knock back opponent");
            Check(match.Player.Health.Current == 100, "Owner damaged by own snowball");
        }

        private void ProjectileCover()
        {
            // Elevate the muzzle over the top-left edge of the east cover block.
            Fresh(new Vector3(2f, 0, -1.2f), new Vector3(7f, 0, -1.2f));
            // The snowball starts 1.12 units up and 0.52 units in front of the player, aimed
            // toward the opponent 5 units east.
            Vector3 muzzle = match.Player.transform.position + Vector3.up * 1.12f + Vector3.right * .52f;
            match.Projectiles.Fire(match.Player, muzzle, Ballistics.Launch(Vector3.right, .6f, match.Player.Definition), .6f);
            Tick(80);
            // Both an untouched opponent and a zero hit count are required, so a hit that somehow
            // dealt no damage still fails.
            Check(match.Opponent.Health.Current == 100 && match.PlayerHits == 0, "Projectile passed through cover");
        }

        private void ProjectileGround()
        {
            Fresh(new Vector3(0, 0, -3), new Vector3(9, 0, 6));
            // A snowball fired straight down at speed 3 from 1 unit up must hit the ground well
            // within 30 steps (0.5 s).
            match.Projectiles.Fire(match.Player, new Vector3(0, 1, 0), Vector3.down * 3, .1f);
            Tick(30);
            // Every pooled projectile is checked, not just the one fired, so none may stay active.
            foreach (var projectile in match.Projectiles.Items) Check(!projectile.Active, "Ground impact left active projectile");
        }

        private void AbilityChecks()
        {
            Fresh(new Vector3(0, 0, -3), new Vector3(9, 0, 6));
            // One step after reset lets the teleported positions take effect before the wall is
            // placed.
            Tick(1);
            Check(match.Player.Ability.TryUse(), "Valid wall placement rejected");
            Check(!match.Player.Ability.TryUse(), "Ability has no cooldown");
            // The wall must block a 3-unit ray forward from the player at height 1 on layer 0, and
            // after 250 steps (about 4.17 s) the ray must pass.
            Check(Physics.Raycast(new Vector3(0, 1, -3), Vector3.forward, 3, 1), "Wall has no collider");
            Tick(250);
            Check(!Physics.Raycast(new Vector3(0, 1, -3), Vector3.forward, 3, 1), "Wall did not expire");
            // With the opponent placed 1.65 units in front of the player, the wall's spot is
            // occupied, so placing it must fail.
            Fresh(new Vector3(0, 0, -3), new Vector3(0, 0, -1.35f));
            Check(!match.Player.Ability.TryUse(), "Wall spawned inside another character");
        }

        private void PauseChecks()
        {
            Fresh(new Vector3(0, 0, -3), new Vector3(9, 0, 6));
            match.Player.Command = new CombatCommand { aim = Vector3.forward, charge = true };
            Tick(20);
            // Remaining is compared with exact equality, so a paused step must not change it at
            // all.
            float time = match.Remaining;
            match.Pause();
            Tick(120);
            Check(match.Remaining == time && !match.Player.Combat.Charging, "Pause advanced simulation or retained charge");
            // The command still says charge without release; after resuming, one step must show
            // fighting with zero throws.
            match.TogglePause();
            Tick(1);
            Check(match.Phase == MatchPhase.Fighting && match.PlayerThrows == 0, "Resume fired stale input");
        }

        private void ResultChecks()
        {
            Fresh(new Vector3(0, 0, -3), new Vector3(0, 0, 3));
            // A 100-point hit on either side, settled by one step, must end the duel with that
            // side's win message.
            match.Opponent.Hit(100, Vector3.forward, 0);
            Tick(1);
            Check(match.Result == "YOU WIN!", "Enemy elimination did not win");
            Fresh(new Vector3(0, 0, -3), new Vector3(0, 0, 3));
            match.Player.Hit(100, Vector3.back, 0);
            Tick(1);
            Check(match.Result == "ROOK WINS", "Player elimination did not lose");
            Fresh(new Vector3(0, 0, -3), new Vector3(0, 0, 3));
            // Both characters are eliminated before the same step, so the result must be a draw,
            // not a win for whichever is checked first.
            match.Player.Hit(100, Vector3.back, 0);
            match.Opponent.Hit(100, Vector3.forward, 0);
            Tick(1);
            Check(match.Result == "SNOW DRAW", "Simultaneous elimination is biased");
            // Restart must bring both back to full health, return to the countdown and reset the
            // throw count.
            match.Restart();
            Check(match.Player.Health.Current == 100 && match.Opponent.Health.Current == 100 && match.Phase == MatchPhase.Countdown && match.PlayerThrows == 0, "Restart state incomplete");
        }

        private void BotChecks()
        {
            // Unlike Fresh, this does not disable the bot after Restart; the opponent must move
            // more than 1 unit and throw more than once within 600 steps (10 s).
            match.Restart();
            Tick(181);
            Vector3 start = match.Opponent.transform.position;
            Tick(600);
            Check(Vector3.Distance(start, match.Opponent.transform.position) > 1, "Bot is stationary");
            Check(match.BotThrows > 1, "Bot never attacks");
        }

        private void TimeoutCheck()
        {
            Fresh(new Vector3(0, 0, -3), new Vector3(9, 0, 6));
            // 7210 steps is about 120.17 s, just past the 120-second duel timer; nobody is hit, so
            // the timeout must give a draw.
            Tick(7210);
            Check(match.Phase == MatchPhase.Finished && match.Result == "SNOW DRAW", "Timer failed to finish tied match");
        }

        private void PoolChecks()
        {
            Fresh(new Vector3(0, 0, -3), new Vector3(9, 0, 6));
            int fired = 0;
            // Forty shots are attempted within the same step, and exactly 32 may succeed, which
            // fixes the pool size.
            for (int i = 0; i < 40; i++) if (match.Projectiles.Fire(match.Player, new Vector3(0, 3, -2), Vector3.up, .5f)) fired++;
            Check(fired == 32, "Projectile pool unbounded or undersized");
            // After 200 steps (about 3.33 s) the upward shots have come down and freed slots, so
            // one more shot must succeed.
            Tick(200);
            Check(match.Projectiles.Fire(match.Player, new Vector3(0, 3, -2), Vector3.up, .5f), "Projectiles did not recycle");
        }

        private void SimulatedMatches()
        {
            for (int seed = 0; seed < 3; seed++)
            {
                match.Restart();
                Tick(181);
                // The player is steered by its own seeded EnemyAI (seeds 900, 901, 902) against
                // the match bot, so each duel is repeatable.
                var ai = new EnemyAI(match.Player, match.Opponent, new EnemyAI.Tuning(), 900 + seed);
                // The 7400-step cap (about 123.3 s) is longer than the 120-second timer, so any
                // duel that does not stall ends inside it.
                for (int i = 0; i < 7400 && match.Phase == MatchPhase.Fighting; i++)
                {
                    match.Player.Command = ai.Tick(1f / 60);
                    match.Step(1f / 60);
                }
                Check(match.Phase == MatchPhase.Finished, "Autonomous duel did not end");
                report.matches.Add(match.Result + "; duration=" + match.Elapsed.ToString("0.0") + "; P1=" + match.PlayerHits + "/" + match.PlayerThrows + "; bot=" + match.BotHits + "/" + match.BotThrows);
            }
        }

        private void CampaignChecks()
        {
            // Starts each of the eighteen battles in turn.
            for (int index = 0; index < Campaign.Battles.Length; index++)
            {
                match.StartBattle(index, 0);
                // Runs out the countdown before the teams are counted.
                Tick(181);
                // Right after the countdown the living counts must equal the battle's configured
                // allies and enemies.
                Check(match.Living(0) == Campaign.Battles[index].Allies && match.Living(1) == Campaign.Battles[index].Enemies, "Incorrect team size at battle " + index);
                // From battle index 5 on, the check expects a second ally to switch to.
                if (index >= 5)
                {
                    var leader = match.Player;
                    // The leader takes 10 damage first, so switching away and back must keep that
                    // exact lower health instead of healing it.
                    leader.Hit(10, Vector3.forward, 0);
                    float injured = leader.Health.Current;
                    Check(match.SwitchTo(1) && match.Player != leader, "Control transfer failed");
                    Check(leader.Health.Current == injured, "Switch healed previous character");
                    Check(match.SwitchTo(0) && leader.Health.Current == injured, "Switch back reset health");
                }
                // The AI steering the player is seeded from the battle index, so each campaign
                // battle plays out the same way each run.
                var ai = new EnemyAI(match.Player, match.Opponent, new EnemyAI.Tuning(), 7000 + index);
                CharacterActor watched = match.Player;
                // A three-versus-three round can legitimately use over 75 simulated
                // seconds, plus the fixed opening and resolving intervals; the cap
                // still protects against stalls and infinite loops.
                for (int i = 0; i < 12000 && (match.Phase == MatchPhase.Fighting || match.Phase == MatchPhase.Countdown); i++)
                {
                    // When control moves to another ally, a new AI is built for that character,
                    // seeded from the step number.
                    if (watched != match.Player) { watched = match.Player; ai = new EnemyAI(watched, match.Opponent, new EnemyAI.Tuning(), 8000 + i); }
                    // The target is set again every step because the current opponent can change
                    // as enemies fall.
                    ai.SetTarget(match.Opponent); match.Player.Command = ai.Tick(1f / 60); match.Step(1f / 60);
                }
                Check(match.Phase == MatchPhase.Finished, "Campaign battle never ended: " + index);
                report.matches.Add("Campaign " + (index + 1) + ": " + match.Result + "; allies=" + match.Living(0) + "; enemies=" + match.Living(1));
            }
            match.StartBattle(6, 0);
            Tick(181);
            // Killing the controlled character in squad battle 6 must hand control to a living
            // ally while the fight goes on.
            var first = match.Player; first.Hit(100, Vector3.zero, 0);
            Tick(1);
            Check(match.Player != first && match.Player.Health.Alive && match.Phase == MatchPhase.Fighting, "Eliminated member did not transfer control");
            // Allies 0, 1 and 2 must each carry a differently named skin object.
            Check(match.Allies[0].GetComponentInChildren<SkinnedPipVisual>().gameObject.name == "Pip skin" && match.Allies[1].GetComponentInChildren<SkinnedPipVisual>().gameObject.name == "Moss skin" && match.Allies[2].GetComponentInChildren<SkinnedPipVisual>().gameObject.name == "Fern skin", "Squad members did not load distinct models");
            // Leaves the match in a practice battle on arena 0 for the checks that follow.
            match.StartBattle(-1, 0);
        }

        // A bounded offscreen camera gives a reproducible full-arena image even
        // when the single Android app owns the display.
        private void CaptureArenaOverview(int index)
        {
            // The camera is disabled so it renders only on the explicit Render call below, never
            // into the screen.
            var go = new GameObject("Arena overview camera");
            var camera = go.AddComponent<Camera>();
            camera.enabled = false;
            camera.orthographic = true;
            // Orthographic size is half the visible height, so the view covers the map's half
            // depth plus an 8-unit margin above and below its centre.
            camera.orthographicSize = match.Map.HalfSize.y + 8f;
            camera.farClipPlane = 150f;
            // Placed high and behind the arena, looking down toward a point just north of the
            // centre.
            camera.transform.position = new Vector3(0f, 48f, -42f);
            camera.transform.LookAt(new Vector3(0f, 0f, 2f));
            camera.backgroundColor = new Color(.08f, .18f, .24f);
            camera.clearFlags = CameraClearFlags.SolidColor;
            var target = new RenderTexture(1200, 800, 24);
            camera.targetTexture = target;
            camera.Render();
            var previous = RenderTexture.active;
            RenderTexture.active = target;
            var image = new Texture2D(1200, 800, TextureFormat.RGB24, false);
            image.ReadPixels(new Rect(0, 0, 1200, 800), 0, 0);
            image.Apply();
            File.WriteAllBytes(Path.Combine(folder, "adventure-overview-" + index + ".png"), image.EncodeToPNG());
            RenderTexture.active = previous;
            camera.targetTexture = null; target.Release(); UnityEngine.Object.Destroy(target); UnityEngine.Object.Destroy(image); UnityEngine.Object.Destroy(go);
        }

        private void SoloChecks()
        {
            // Starts a solo survival round on arena 3.
            match.StartSolo(SoloMode.Survival, 3);
            Tick(181);
            // Keeps the player alive so the 90-second survival round goes on; the test should
            // exercise ordinary respawn behavior.
            match.Player.Health.ResetHealth(100000);
            // Killing the only rival must bring it back: two steps later two living enemies are
            // expected.
            match.Opponent.Hit(1000, Vector3.forward, 0);
            Tick(2);
            Check(match.Living(1) == 2, "Survival failed to respawn rival");
            // 5600 steps is about 93.3 s, enough for the 90-second survival round to end in a
            // player win.
            Tick(5600);
            Check(match.Phase == MatchPhase.Finished && match.Result == "YOU WIN!", "Survival timer did not win");
            match.Restart();
            // Right after Restart the round must again be survival with the full 90 seconds.
            Check(match.Solo == SoloMode.Survival && match.Remaining == 90, "Survival rematch lost rules");

            match.StartSolo(SoloMode.Waves, 4);
            Tick(181);
            for (int wave = 1; wave <= 3; wave++)
            {
                // Wave n must have exactly n living enemies; all of them are killed and 190 steps
                // let the next wave arrive.
                Check(match.Wave == wave && match.Living(1) == wave, "Wave size mismatch");
                foreach (var enemy in match.Enemies) if (enemy.gameObject.activeSelf) enemy.Hit(1000, Vector3.forward, 0);
                Tick(190);
            }
            // Clearing the third wave must finish the round as a player win.
            Check(match.Phase == MatchPhase.Finished && match.Result == "YOU WIN!", "Third wave did not win");
            match.Restart();
            Check(match.Wave == 1 && match.Living(1) == 1, "Wave restart leaked enemies");
            Tick(181);
            // Makes the player and every enemy effectively unkillable so the waves round can only
            // end on its timer.
            match.Player.Health.ResetHealth(100000);
            foreach (var enemy in match.Enemies) enemy.Health.ResetHealth(100000);
            // 11,100 steps is 185 s; with no side eliminated the wave timeout must count as a
            // loss.
            Tick(11100);
            Check(match.Phase == MatchPhase.Finished && match.Result == "ROOK WINS", "Wave timeout did not lose");
            match.StartBattle(-1, 0);
            // Returning to practice must clear solo rules, giving a duel with the 120-second
            // timer.
            Check(match.Solo == SoloMode.Duel && match.Remaining == 120, "Duel retained solo rules");
        }

        private void PowerupChecks()
        {
            match.StartBattle(-1, 0);
            Tick(181);
            match.Bot.Enabled = false;
            // A pickup must spawn, and a sphere of radius 0.9 centred 1 unit above it must touch
            // no layer-0 collider.
            Check(match.Pickups.Spawn(), "No valid spawn");
            Vector3 position = match.Pickups.FirstPosition;
            Check(!Physics.CheckSphere(position + Vector3.up, .9f, 1), "Pickup inside solid geometry");
            // Standing on the pickup for one step must collect it, activate a powerup and leave no
            // pickups.
            match.Player.Motor.Teleport(position);
            Tick(1);
            Check(match.Player.Powerup.Active && match.Pickups.Count == 0, "Pickup not consumed");

            var powerup = match.Player.Powerup;
            powerup.Grant(PowerupKind.Speed);
            // Speed gives a 1.25 movement multiplier; granting Shield afterwards must replace it,
            // so the multiplier returns to 1.
            Check(powerup.MoveMultiplier == 1.25f, "Speed modifier absent");
            powerup.Grant(PowerupKind.Shield);
            Check(powerup.MoveMultiplier == 1f, "Buffs stacked");
            float before = match.Player.Health.Current;
            match.Player.Hit(20, Vector3.zero, 0);
            // With the shield, a 20-point hit must remove exactly 13 health.
            Check(Mathf.Approximately(before - match.Player.Health.Current, 13), "Shield reduction incorrect");
            powerup.Grant(PowerupKind.QuickPack);
            match.Player.Combat.ResetCombat();
            // With QuickPack, 0.5 s of charging must give the same charge as 0.65 s normally, that
            // is 1.3 times the rate, divided by maxCharge.
            match.Player.Combat.Tick(new CombatCommand { charge = true, aim = Vector3.forward }, .5f);
            Check(Mathf.Abs(match.Player.Combat.Charge - .65f / match.Player.Definition.maxCharge) < .001f, "Quick pack ineffective");
            match.Pause();
            float remaining = powerup.Remaining;
            // Sixty paused steps must leave the buff's remaining time unchanged.
            Tick(60);
            Check(powerup.Remaining == remaining, "Pause consumed buff");
            match.TogglePause();
            // Ticking the buff directly by 9 s must expire it and return the charge and damage
            // multipliers to 1.
            powerup.Tick(9f);
            Check(!powerup.Active && powerup.ChargeMultiplier == 1 && powerup.DamageMultiplier == 1, "Buff failed to expire");
            // With none on the field, two spawns must succeed and a third must be refused.
            Check(match.Pickups.Spawn() && match.Pickups.Spawn() && !match.Pickups.Spawn(), "Pickup cap failed");
            powerup.Grant(PowerupKind.Speed);
            // Restart must remove an active buff and every pickup.
            match.Restart();
            Check(!powerup.Active && match.Pickups.Count == 0, "Restart retained buff or pickup");
        }

        private void EconomyChecks()
        {
            string oldPrefix = PlayerEconomy.Prefix;
            // A random prefix gives a brand-new wallet, so the first checks can expect zero coins
            // and level 1.
            PlayerEconomy.Prefix = "SnowballSquad.smoke." + Guid.NewGuid().ToString("N") + ".";
            try
            {
                Check(PlayerEconomy.Coins == 0 && PlayerEconomy.Level == 1, "New wallet not empty");
                Check(!PlayerEconomy.BuyOrEquip(1), "Purchase allowed without coins");
                // Four wins must give 160 coins and 480 XP, 40 coins and 120 XP each, and reach
                // level 2.
                for (int win = 0; win < 4; win++) PlayerEconomy.Reward(true);
                Check(PlayerEconomy.Coins == 160 && PlayerEconomy.XP == 480 && PlayerEconomy.Level == 2, "Match reward calculation failed");
                // Item 1 costs 150 here: 160 coins drop to 10, and buying it again must equip
                // without charging.
                Check(PlayerEconomy.BuyOrEquip(1) && PlayerEconomy.Coins == 10 && PlayerEconomy.Owned(1), "Cosmetic purchase failed");
                Check(PlayerEconomy.BuyOrEquip(1) && PlayerEconomy.Coins == 10, "Owned item charged twice");
                // Claiming reward tier 1 adds 50 coins (10 to 60); claiming it again must fail,
                // and tier 2 must not be claimable yet.
                Check(PlayerEconomy.Claim(1) && PlayerEconomy.Coins == 60, "Earned reward not claimable");
                Check(!PlayerEconomy.Claim(1) && !PlayerEconomy.Claim(2) && PlayerEconomy.Coins == 60, "Reward duplicated or claimed early");
                // A loss still pays 10 coins and 40 XP, bringing the totals to 70 and 520.
                PlayerEconomy.Reward(false);
                Check(PlayerEconomy.Coins == 70 && PlayerEconomy.XP == 520, "Completion reward failed");
                // Trail 2 must be refused at 70 coins, and ball index −1 must be refused as out of
                // range.
                Check(!ThrowCosmetics.BuyOrEquip(true, 2) && !ThrowCosmetics.BuyOrEquip(false, -1), "Throw cosmetic bypassed price or bounds");
                // Claiming tier 2 must unlock ball 1, which then equips without charging any
                // coins.
                Check(PlayerEconomy.Claim(2) && ThrowCosmetics.Owned(false, 1), "Free tier did not unlock snowball");
                int coins = PlayerEconomy.Coins;
                Check(ThrowCosmetics.BuyOrEquip(false, 1) && PlayerEconomy.Coins == coins, "Free snowball charged coins");
                // Four more wins add 480 XP, so tier 4 can be claimed, unlocking trail 1 and
                // enough coins to buy trail 2.
                for (int win = 0; win < 4; win++) PlayerEconomy.Reward(true);
                Check(PlayerEconomy.Claim(4) && ThrowCosmetics.Owned(true, 1), "Free tier did not unlock trail");
                Check(ThrowCosmetics.BuyOrEquip(true, 2), "Earned trail purchase failed");
                coins = PlayerEconomy.Coins;
                Check(ThrowCosmetics.BuyOrEquip(true, 2) && PlayerEconomy.Coins == coins, "Trail charged twice");
                // Reuses the first pooled projectile: each Launch must apply its owner's trail,
                // 0.3 s for the player with trail 2 and 0.23 s for the opponent.
                var pooled = match.Projectiles.Items[0];
                pooled.Despawn();
                pooled.Launch(match.Player, new Vector3(0, 10, 0), Vector3.forward, 0f);
                Check(Mathf.Approximately(pooled.GetComponent<TrailRenderer>().time, .3f), "Equipped trail not applied");
                pooled.Despawn();
                pooled.Launch(match.Opponent, new Vector3(0, 10, 0), Vector3.forward, 0f);
                Check(Mathf.Approximately(pooled.GetComponent<TrailRenderer>().time, .23f), "Pooled projectile leaked ally cosmetics to enemy");
                pooled.Despawn();
            }
            finally
            {
                // Deletes every key these checks could have written under the temporary prefix.
                foreach (var key in new[] { "coins", "xp", "equipped" }) PlayerPrefs.DeleteKey(PlayerEconomy.Prefix + key);
                for (int i = 1; i <= 10; i++)
                {
                    PlayerPrefs.DeleteKey(PlayerEconomy.Prefix + "skin." + i);
                    PlayerPrefs.DeleteKey(PlayerEconomy.Prefix + "winter1.tier." + i);
                }
                foreach (var prefix in new[] { "ball.", "trail." })
                {
                    PlayerPrefs.DeleteKey(PlayerEconomy.Prefix + prefix + "equipped");
                    for (int item = 0; item < 3; item++) PlayerPrefs.DeleteKey(PlayerEconomy.Prefix + prefix + "owned." + item);
                }
                PlayerPrefs.Save();
                // Restores the real prefix and reapplies its cosmetics, since the purchases above
                // changed what was equipped.
                PlayerEconomy.Prefix = oldPrefix; PlayerEconomy.ApplyLook();
            }
        }
    }
}
