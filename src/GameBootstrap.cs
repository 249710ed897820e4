/*
 * Builds and runs a self-contained snowball-fight prototype. The bootstrap creates a MatchManager,
 * and its Initialize sets up the arena, lights, camera, feedback, music, projectile pool, the
 * first two actors, input, HUD and pickups, then calls Restart. During offline play FixedUpdate
 * drives Step, which runs the countdown, ticks pickups, lets each non-player actor's EnemyAI brain
 * chase the nearest living target, ticks projectiles, expires walls and decides the result.
 * Campaign, solo and online modes all reuse the same Allies and Enemies lists. Online play turns
 * off local stepping: ApplyOnline mirrors server snapshots, and LateUpdate smooths positions
 * toward them.
 */
using System.Linq;
using UnityEngine;

namespace SnowballSquad
{
    /// <summary>
    /// One component creates the whole runnable prototype so the project can
    /// be opened and played without undocumented scene wiring.
    /// </summary>
    public sealed class GameBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Optional asset. When it is left unassigned, Start builds CharacterDefinition and
        /// AbilityDefinition instances in memory so the match still has definitions to read.
        /// </summary>
        public CharacterDefinition character;

        public MatchManager Match { get; private set; }

        /// <summary>
        /// OpenMenu uses InputController, Projectiles, Hud and Pickups, all created by
        /// Match.Initialize, so Initialize must run before the menu opens or other components
        /// receive the match. In headless mode the menu is never opened and CombatSmokeTests takes
        /// over instead.
        /// </summary>
        private void Start()
        {
            // IndexOf returns -1 when the flag is absent, so a result of zero or more means
            // "--smoke-test" appears anywhere on the command line.
            bool headless = System.Array.IndexOf(
                System.Environment.GetCommandLineArgs(), "--smoke-test") >= 0;
            if (headless) Application.runInBackground = true;

            // Unity's boolean check on an Object treats both an unassigned reference and a
            // destroyed asset as false.
            if (!character)
            {
                character = ScriptableObject.CreateInstance<CharacterDefinition>();
                character.ability = ScriptableObject.CreateInstance<AbilityDefinition>();
            }

            Match = gameObject.AddComponent<MatchManager>();
            Match.Initialize(character);

            gameObject.AddComponent<FrontEnd>().Initialize(Match);
            if (!headless) Match.OpenMenu();
            if (headless) gameObject.AddComponent<CombatSmokeTests>()
                .Initialize(Match);
        }
    }

    /// <summary>
    /// Owns match state. Rendering and input read from this object, and
    /// computer-controlled actors use the same CombatCommand values.
    /// </summary>
    public sealed class MatchManager : MonoBehaviour
    {
        public CharacterActor Player { get; private set; }
        /// <summary>
        /// Invoked at the end of OpenMenu. The null-conditional call makes having no subscriber
        /// harmless.
        /// </summary>
        public System.Action ReturnToMenu;
        public GameObject Arena { get; private set; }
        public CharacterActor Opponent { get; private set; }
        public ProjectilePool Projectiles { get; private set; }
        public CombatFeedback Feedback { get; private set; }
        public CameraController Camera { get; private set; }
        public PlayerInputController InputController { get; private set; }
        public ArenaHud Hud { get; private set; }
        public PowerupSpawns Pickups { get; private set; }
        public EnemyAI Bot { get; private set; }
        /// <summary>
        /// Starts as the first arena, although Initialize builds its arena with a null definition.
        /// StartBattle rebuilds the scenery only when the requested arena differs from Map.
        /// </summary>
        public ArenaDefinition Map { get; private set; } = ArenaDefinition.All[0];
        /// <summary>
        /// When true, FixedUpdate advances the match at the fixed step. BeginOnline clears it, so
        /// after that Step runs only when called directly and state otherwise changes through
        /// ApplyOnline.
        /// </summary>
        public bool AutoSimulation { get; set; } = true;

        public MatchPhase Phase { get; private set; }
        public float Remaining { get; private set; }
        public float Countdown { get; private set; }
        public string Result { get; private set; }
        /// <summary>
        /// Shared by every enemy brain built in Restart and in solo respawns. StartBattle replaces
        /// it with the battle's settings or with a fresh default.
        /// </summary>
        public EnemyAI.Tuning botTuning = new EnemyAI.Tuning();
        /// <summary>
        /// -1 means practice, solo or online. Otherwise it indexes Campaign.Battles, and Finish
        /// records progress only when it is zero or more.
        /// </summary>
        public int CampaignIndex { get; private set; } = -1;
        /// <summary>
        /// These lists only grow. EnsureTeam deactivates surplus actors instead of removing them,
        /// so every loop over Allies or Enemies checks activeSelf. Restart takes Player from index
        /// 0 of Allies.
        /// </summary>
        public readonly System.Collections.Generic.List<CharacterActor>
            Allies = new System.Collections.Generic.List<CharacterActor>();
        public readonly System.Collections.Generic.List<CharacterActor>
            Enemies = new System.Collections.Generic.List<CharacterActor>();
        /// <summary>
        /// Maps each actor to its AI. SimulateTeam indexes this directly for every active, living
        /// non-player actor, so each of them needs an entry before Step runs; a missing key would
        /// throw KeyNotFoundException.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<CharacterActor, EnemyAI>
            brains = new System.Collections.Generic.Dictionary<CharacterActor, EnemyAI>();
        /// <summary>
        /// Expiry is stored in Elapsed seconds, not real time, so pauses, countdowns and hit stop
        /// do not use up a wall's lifetime.
        /// </summary>
        private readonly System.Collections.Generic.List<TemporaryWall> walls =
            new System.Collections.Generic.List<TemporaryWall>();
        public int Wave { get; private set; } = 1;
        private float roundLength = 120f;
        /// <summary>
        /// Match-clock time used so far. For example, with roundLength 120 and Remaining 95.5,
        /// Elapsed is 24.5.
        /// </summary>
        public float Elapsed => roundLength - Remaining;
        public int PlayerThrows { get; private set; }
        public int PlayerHits { get; private set; }
        public int BotThrows { get; private set; }
        public int BotHits { get; private set; }
        public bool InMenu { get; private set; }

        private struct TemporaryWall
        {
            public GameObject item;
            public float expires;
        }

        /// <summary>
        /// Lets TogglePause resume into whichever of Countdown or Fighting was interrupted.
        /// </summary>
        private MatchPhase phaseBeforePause;
        /// <summary>
        /// Seconds of frozen fight simulation still owed. Step burns this down before it does
        /// anything else.
        /// </summary>
        private float hitStop;
        /// <summary>
        /// Increased once per Restart when Bot is built, so the integer passed to each new EnemyAI
        /// differs from one match to the next.
        /// </summary>
        private int matchNumber;
        /// <summary>
        /// Keeps FixedUpdate from stepping the match until Initialize has completed its first
        /// Restart.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Online bookkeeping. Server player ids map to local actors, the latest snapshot entry per
        /// id is kept for LateUpdate smoothing, server snowball ids map to spawned spheres, and the
        /// wall list is rebuilt whenever the server's walls change.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, CharacterActor>
            onlineActors = new System.Collections.Generic.Dictionary<string, CharacterActor>();
        private readonly System.Collections.Generic.Dictionary<string, OnlinePlayer>
            onlineTargets = new System.Collections.Generic.Dictionary<string, OnlinePlayer>();
        private readonly System.Collections.Generic.Dictionary<int, GameObject>
            onlineBalls = new System.Collections.Generic.Dictionary<int, GameObject>();
        private readonly System.Collections.Generic.List<GameObject>
            onlineWalls = new System.Collections.Generic.List<GameObject>();
        private CharacterDefinition character;
        /// <summary>
        /// Team 0 reads Allies and any other value reads Enemies. It sums Current health over
        /// active actors, dead ones included. For example, active allies at 80 and 45 give 125.
        /// </summary>
        public float TeamHealth(int team)
        {
            float value = 0f;
            foreach (var actor in team == 0 ? Allies : Enemies)
                if (actor.gameObject.activeSelf) value += actor.Health.Current;
            return value;
        }
        /// <summary>
        /// Counts actors that are both active and alive, using the same team mapping as TeamHealth.
        /// </summary>
        public int Living(int team)
        {
            int value = 0;
            foreach (var actor in team == 0 ? Allies : Enemies)
                if (actor.gameObject.activeSelf && actor.Health.Alive) value++;
            return value;
        }

        /// <summary>
        /// Sets application-wide engine state: 60 fps target, vsync off, a 1/60 physics step and
        /// gravity from the definition. Components are created before Restart because Restart
        /// resets Pickups, Projectiles, Feedback and InputController. The initialized flag is set
        /// last so FixedUpdate stays idle until all of this exists.
        /// </summary>
        public void Initialize(CharacterDefinition definition)
        {
            character = definition;
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 0;
            Time.fixedDeltaTime = 1f / 60f;
            // A definition gravity of 20 gives Physics.gravity (0, -20, 0).
            Physics.gravity = Vector3.down * definition.gravity;
            WorldArt.Initialize();

            Transform arenaParent = new GameObject(
                "Pocket Park / Original Arena").transform;
            arenaParent.SetParent(transform);
            Arena = arenaParent.gameObject;
            WorldArt.BuildArena(arenaParent, null);

            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.56f, 0.68f, 0.81f);
            RenderSettings.ambientEquatorColor = new Color(0.38f, 0.48f, 0.60f);
            RenderSettings.ambientGroundColor = new Color(0.20f, 0.28f, 0.38f);
            RenderSettings.fog = false;

            GameObject sun = new GameObject("Winter afternoon sun");
            sun.transform.SetParent(transform);
            var light = sun.AddComponent<Light>();
            light.type = LightType.Directional;
            light.intensity = 1.08f;
            light.color = new Color(1f, 0.95f, 0.84f);
            light.shadows = LightShadows.Soft;
            sun.transform.rotation = Quaternion.Euler(52f, -32f, 0f);

            GameObject fill = new GameObject("Blue winter fill");
            fill.transform.SetParent(transform);
            var fillLight = fill.AddComponent<Light>();
            fillLight.type = LightType.Directional;
            fillLight.color = new Color(0.66f, 0.83f, 1f);
            fillLight.intensity = 0.32f;
            fillLight.shadows = LightShadows.None;
            fill.transform.rotation = Quaternion.Euler(28f, 160f, 0f);
            QualitySettings.shadowDistance = 60f;
            QualitySettings.shadows = ShadowQuality.All;
            QualitySettings.shadowResolution = ShadowResolution.High;
            QualitySettings.shadowCascades = 2;
            QualitySettings.antiAliasing = 4;
            // Runs after the hard-coded quality values, so any of those values it assigns are the
            // ones that remain in effect.
            GamePreferences.ApplyGraphics();

            GameObject camera = new GameObject("Arena camera");
            camera.transform.SetParent(transform);
            Camera = camera.AddComponent<CameraController>();
            Camera.Initialize(this);

            Feedback = gameObject.AddComponent<CombatFeedback>();
            Feedback.Initialize(this);
            gameObject.AddComponent<WinterMusic>().Initialize(this);

            Projectiles = new ProjectilePool(
                transform, WorldArt.White, WorldArt.Trail, 32);
            // The first two actors are placed at index 0 of Allies and Enemies, where Restart and
            // StartBattle look for Player and Opponent.
            Player = CreateActor("PIP / You", 0,
                new Color(0.06f, 0.68f, 0.67f));
            Opponent = CreateActor(
                "ROOK / Bot", 1, new Color(0.99f, 0.38f, 0.27f));
            Allies.Add(Player);
            Enemies.Add(Opponent);

            InputController = gameObject.AddComponent<PlayerInputController>();
            InputController.Initialize(this);
            Hud = gameObject.AddComponent<ArenaHud>();
            Hud.Initialize(this);
            Pickups = gameObject.AddComponent<PowerupSpawns>();
            Pickups.Initialize(this);

            Restart();
            initialized = true;
        }

        /// <summary>
        /// Each actor becomes a child of the manager and shares the one character definition. Team
        /// 0 is the player's side and team 1 the rivals.
        /// </summary>
        private CharacterActor CreateActor(
            string label, int team, Color color)
        {
            GameObject actorObject = new GameObject(label);
            actorObject.transform.SetParent(transform);
            var actor = actorObject.AddComponent<CharacterActor>();
            actor.Initialize(this, character, team, color);
            return actor;
        }

        /// <summary>
        /// When online, this leaves the session and opens the menu instead. Otherwise ResetSolo
        /// runs first because in Waves mode it can shrink Enemies before actors are placed. Allies
        /// spawn at x = -5.5 + 2.2i and z = -3.5, shifted by -2 for odd i, so i = 1 gives (-3.3,
        /// 0.02, -5.5). Enemies mirror this, so i = 1 gives (3.3, 0.02, 5.5).
        /// </summary>
        public void Restart()
        {
            if (Online)
            {
                GetComponent<OnlineClient>().Leave();
                OpenMenu();
                return;
            }
            InMenu = false;
            ResetSolo();
            Pickups.Reset();
            Time.timeScale = 1f;
            AudioListener.pause = false;
            hitStop = 0f;
            Projectiles.Clear();
            Feedback.Clear();
            // Destroy takes effect only at the end of the frame, so each wall is deactivated first
            // to remove its collider at once.
            foreach (var wall in walls)
            {
                wall.item.SetActive(false);
                Destroy(wall.item);
            }
            walls.Clear();
            Player = Allies[0];
            Opponent = Enemies[0];
            brains.Clear();
            // Every active ally, Player included, gets a brain targeting Opponent with default
            // tuning. That way any ally can become AI-driven after SwitchTo hands control to
            // another.
            for (int i = 0; i < Allies.Count; i++)
                if (Allies[i].gameObject.activeSelf)
                {
                    Allies[i].ResetActor(
                        new Vector3(-5.5f + i * 2.2f, 0.02f, -3.5f - (i % 2) * 2f));
                    brains[Allies[i]] = new EnemyAI(
                        Allies[i], Opponent, new EnemyAI.Tuning(),
                        3900 + i + matchNumber);
                }
            for (int i = 0; i < Enemies.Count; i++)
                if (Enemies[i].gameObject.activeSelf)
                {
                    Enemies[i].ResetActor(
                        new Vector3(5.5f - i * 2.2f, 0.02f, 3.5f + (i % 2) * 2f));
                    brains[Enemies[i]] = new EnemyAI(
                        Enemies[i], Player, botTuning, 1543 + i + matchNumber);
                }
            InputController.Clear();
            // This overwrites the brain the loop made for Opponent. The post-increment means this
            // match uses the current matchNumber: with 4, both enemy 0's loop brain and Bot get
            // 1547, and the next Restart uses 5.
            Bot = new EnemyAI(Opponent, Player, botTuning, 1543 + matchNumber++);
            brains[Opponent] = Bot;
            BotThrows = BotHits = PlayerHits = PlayerThrows = 0;
            Result = "";
            Remaining = roundLength;
            Countdown = 3f;
            Phase = MatchPhase.Countdown;
            // Actors were teleported, so physics queries must see the new positions before the
            // next simulation step.
            Physics.SyncTransforms();
        }

        private void FixedUpdate()
        {
            if (initialized && AutoSimulation) Step(Time.fixedDeltaTime);
        }

        /// <summary>
        /// Nothing advances in the menu, while paused or once finished. The countdown step returns
        /// even on the tick it reaches zero, so fighting begins on the next call. Hit stop freezes
        /// the match clock, pickups, actors, projectiles and walls together.
        /// </summary>
        public void Step(float dt)
        {
            if (InMenu || Phase == MatchPhase.Paused ||
                Phase == MatchPhase.Finished) return;
            if (Phase == MatchPhase.Countdown)
            {
                Countdown -= dt;
                if (Countdown <= 0f) Phase = MatchPhase.Fighting;
                return;
            }
            if (hitStop > 0f) { hitStop -= dt; return; }

            Remaining = Mathf.Max(0f, Remaining - dt);
            Pickups.Tick(dt);
            // Allies move before Enemies each step, so enemies choose targets from the positions
            // allies reached this step.
            SimulateTeam(Allies, Enemies, dt);
            SimulateTeam(Enemies, Allies, dt);
            // Actors have moved, so syncing lets physics queries made later in this step see their
            // new positions.
            Physics.SyncTransforms();
            Projectiles.Tick(dt);
            // The loop runs backwards because RemoveAt shifts later entries down.
            for (int i = walls.Count - 1; i >= 0; i--)
                if (Elapsed >= walls[i].expires)
                {
                    walls[i].item.SetActive(false);
                    Destroy(walls[i].item);
                    walls.RemoveAt(i);
                }

            // Non-duel modes settle everything in ResolveSolo, which returns true, so the duel
            // rules below are skipped.
            if (ResolveSolo()) return;
            // If either side has no one left standing, the match is a draw when both are empty and
            // otherwise the side with survivors wins. On time-out the summed health decides, with
            // Approximately for float equality; for example 70 against 55 gives "YOU WIN!". If the
            // player alone is down, control passes to the first ally SwitchTo accepts.
            if (Living(0) == 0 || Living(1) == 0)
                Finish(Living(0) == 0 && Living(1) == 0 ? "SNOW DRAW"
                    : Living(0) > 0 ? "YOU WIN!" : "ROOK WINS");
            else if (Remaining <= 0f)
                Finish(Mathf.Approximately(TeamHealth(0), TeamHealth(1))
                    ? "SNOW DRAW" : TeamHealth(0) > TeamHealth(1)
                    ? "YOU WIN!" : "ROOK WINS");
            else if (!Player.Health.Alive)
                for (int i = 0; i < Allies.Count; i++)
                    if (SwitchTo(i)) break;
            // This keeps Opponent on an enemy that is still fighting. It also runs after Finish,
            // since Finish does not return from Step.
            if (!Opponent.Health.Alive)
                foreach (var actor in Enemies)
                    if (actor.gameObject.activeSelf && actor.Health.Alive)
                    { Opponent = actor; break; }
        }

        /// <summary>
        /// For each active, living actor other than Player, this picks the nearest active living
        /// target by squared distance, which orders the same as true distance. It hands that target
        /// to the actor's brain, which may be null when none remain, and stores the returned
        /// command. Player's Command is left untouched. Every active actor, dead or
        /// player-controlled, still gets Simulate.
        /// </summary>
        private void SimulateTeam(System.Collections.Generic.List<CharacterActor> team,
            System.Collections.Generic.List<CharacterActor> targets, float dt)
        {
            foreach (CharacterActor actor in team)
            {
                if (!actor.gameObject.activeSelf) continue;
                if (actor != Player && actor.Health.Alive)
                {
                    CharacterActor best = null;
                    float bestDistance = float.MaxValue;
                    foreach (var target in targets)
                        if (target.gameObject.activeSelf && target.Health.Alive)
                        {
                            float distance = (actor.transform.position
                                - target.transform.position).sqrMagnitude;
                            if (distance < bestDistance)
                            { bestDistance = distance; best = target; }
                        }
                    brains[actor].SetTarget(best);
                    actor.Command = brains[actor].Tick(dt);
                }
                actor.Simulate(dt);
            }
        }

        /// <summary>
        /// Returns true only when control actually moves. It refuses outside Fighting, for
        /// out-of-range indices, inactive or dead actors, or the current Player. The new actor's
        /// charge is cancelled and its command reduced to its current aim so no leftover AI order
        /// carries on. The previous Player then falls back to its brain from Restart.
        /// </summary>
        public bool SwitchTo(int index)
        {
            if (InMenu || Phase != MatchPhase.Fighting || index < 0 ||
                index >= Allies.Count) return false;
            CharacterActor next = Allies[index];
            if (!next.gameObject.activeSelf || !next.Health.Alive ||
                next == Player) return false;
            InputController.Clear();
            next.Combat.CancelCharge();
            next.Command = new CombatCommand { aim = next.Combat.Aim };
            Player = next;
            InputController.Clear();
            return true;
        }

        /// <summary>
        /// A level outside Campaign.Battles means practice, and an out-of-range practiceMap is
        /// clamped into ArenaDefinition.All. Solo is set before Restart because ResetSolo reads it.
        /// Team sizes come from the battle, or one per side in practice. Campaign allies use their
        /// slot index as the character, while practice allies all use the chosen one.
        /// </summary>
        public void StartBattle(int level, int practiceMap = 0)
        {
            if (Online) GetComponent<OnlineClient>().Leave();
            CampaignIndex = level >= 0 && level < Campaign.Battles.Length ? level : -1;
            CampaignBattle battle = CampaignIndex >= 0 ? Campaign.Battles[CampaignIndex] : null;
            Solo = battle == null ? SoloMode.Duel : battle.Mode;
            ArenaDefinition next = CampaignIndex < 0
                ? ArenaDefinition.All[Mathf.Clamp(practiceMap, 0, ArenaDefinition.All.Length - 1)]
                : ArenaDefinition.ForBattle(CampaignIndex);
            if (Map != next)
            {
                // The old arena is deactivated before its deferred Destroy so its colliders stop
                // affecting this frame's physics.
                Arena.SetActive(false);
                Destroy(Arena);
                Map = next;
                Arena = new GameObject(Map.Name);
                Arena.transform.SetParent(transform, false);
                WorldArt.BuildArena(Arena.transform, Map);
            }
            botTuning = battle == null ? new EnemyAI.Tuning() : battle.AI;
            EnsureTeam(Allies, battle == null ? 1 : battle.Allies, 0);
            EnsureTeam(Enemies, battle == null ? 1 : battle.Enemies, 1);
            Restart();
            Hud.SetVisible(true);
            for (int i = 0; i < Allies.Count; i++)
                if (Allies[i].gameObject.activeSelf)
                    Allies[i].Visual.SetOnlineCharacter(
                        CampaignIndex < 0 ? Wearables.Character : i,
                        PlayerEconomy.Equipped, Wearables.Pack);
            foreach (var enemy in Enemies)
                if (enemy.gameObject.activeSelf) enemy.Visual.ResetOfflineRival();
        }

        /// <summary>
        /// Creates actors until the team reaches count, naming each from a three-name list by its
        /// position, then activates exactly the first count. For example, one enemy and count 3
        /// creates FLINT and EMBER; a later count of 1 keeps all three but deactivates the last
        /// two.
        /// </summary>
        private void EnsureTeam(
            System.Collections.Generic.List<CharacterActor> team, int count, int side)
        {
            string[] names = side == 0 ? new[] { "PIP", "MOSS", "FERN" }
                : new[] { "ROOK", "FLINT", "EMBER" };
            while (team.Count < count)
                team.Add(CreateActor(names[team.Count], side,
                    side == 0
                        ? new Color(0.06f, 0.68f, 0.67f)
                        : new Color(0.99f, 0.38f, 0.27f)));
            for (int i = 0; i < team.Count; i++)
                team[i].gameObject.SetActive(i < count);
        }

        /// <summary>
        /// Pause stops time and audio, then this restores timeScale 1 and unpauses audio, so the
        /// menu animates at normal speed while Phase stays Paused. InMenu blocks Step regardless.
        /// </summary>
        public void OpenMenu()
        {
            if (Online) GetComponent<OnlineClient>().Leave();
            Pause();
            InMenu = true;
            InputController.Clear();
            Projectiles.Clear();
            Feedback.Clear();
            Hud.SetVisible(false);
            Pickups.Clear();
            Time.timeScale = 1f;
            AudioListener.pause = false;
            ReturnToMenu?.Invoke();
        }

        /// <summary>
        /// Campaign stars: if every active ally survives, 3 are awarded when total health exceeds
        /// 60 per active ally and 2 otherwise; any loss of an ally gives 1. For example, two living
        /// allies at 70 and 60 total 130, which is over 120, so 3 stars. Automated runs skip both
        /// progress and reward.
        /// </summary>
        private void Finish(string result)
        {
            Pickups.Clear();
            Result = result;
            Phase = MatchPhase.Finished;
            Player.Combat.CancelCharge();
            Opponent.Combat.CancelCharge();
            InputController.Clear();
            Projectiles.Clear();
            foreach (CharacterActor actor in Allies) actor.Combat.CancelCharge();
            foreach (CharacterActor actor in Enemies) actor.Combat.CancelCharge();
            if (CampaignIndex >= 0 && result == "YOU WIN!" && !InputController.Automation)
                LocalProgress.Complete(CampaignIndex, Living(0) == Allies.Count(actor => actor.gameObject.activeSelf)
                    ? (TeamHealth(0) > 60f * Allies.Count(actor => actor.gameObject.activeSelf) ? 3 : 2) : 1);
            if (!InputController.Automation) PlayerEconomy.Reward(result == "YOU WIN!");
        }

        /// <summary>
        /// Online, this only clears input. Offline, only Countdown or Fighting can be paused. A
        /// timeScale of 0 also stops FixedUpdate, so Step stops being called.
        /// </summary>
        public void Pause()
        {
            if (Online)
            {
                InputController.Clear();
                return;
            }
            if (Phase != MatchPhase.Fighting && Phase != MatchPhase.Countdown) return;
            phaseBeforePause = Phase;
            Phase = MatchPhase.Paused;
            InputController.Clear();
            foreach (CharacterActor actor in Allies) actor.Combat.CancelCharge();
            foreach (CharacterActor actor in Enemies) actor.Combat.CancelCharge();
            Opponent.Combat.CancelCharge();
            Time.timeScale = 0f;
            AudioListener.pause = true;
        }

        /// <summary>
        /// Online, toggling pause opens the menu instead. The menu itself cannot be toggled.
        /// </summary>
        public void TogglePause()
        {
            if (Online) { OpenMenu(); return; }
            if (InMenu) return;
            if (Phase == MatchPhase.Paused)
            {
                Phase = phaseBeforePause;
                InputController.Clear();
                Time.timeScale = 1f;
                AudioListener.pause = false;
            }
            else Pause();
        }

        /// <summary>
        /// Requests do not stack; the longer one wins. With 0.05 s left, a request for 0.08 s
        /// leaves 0.08 s.
        /// </summary>
        public void HitStop(float seconds)
        {
            hitStop = Mathf.Max(hitStop, seconds);
        }

        /// <summary>
        /// The wall's size comes from the ability and a flattened cap sits on top as a child. It
        /// expires on match-clock time: created at Elapsed 30 with duration 6, it is removed on the
        /// first Step where Elapsed reaches 36. SyncTransforms makes the new collider visible to
        /// physics queries immediately.
        /// </summary>
        public void CreateWall(Vector3 center, Quaternion rotation,
            AbilityDefinition definition)
        {
            GameObject wall = WorldArt.Shape("Temporary snow wall",
                PrimitiveType.Cube, transform, center, definition.size,
                WorldArt.Ice, true);
            wall.transform.rotation = rotation;
            WorldArt.Shape("Fresh powder cap", PrimitiveType.Cube, wall.transform,
                Vector3.up * 0.52f, new Vector3(1.06f, 0.10f, 1.1f),
                WorldArt.White, false);
            walls.Add(new TemporaryWall
            {
                item = wall,
                expires = Elapsed + definition.duration
            });
            Physics.SyncTransforms();
            Feedback.Wall(center);
        }

        /// <summary>
        /// Every team-0 actor, AI-driven allies included, counts toward the player's throw and hit
        /// tallies.
        /// </summary>
        public void RecordThrow(CharacterActor owner)
        {
            if (owner.Team == 0) PlayerThrows++;
            else BotThrows++;
        }

        public void RecordHit(CharacterActor owner)
        {
            if (owner.Team == 0) PlayerHits++;
            else BotHits++;
        }

        public SoloMode Solo { get; private set; }
        /// <summary>
        /// For example, Waves mode on wave 2 reads "SNOWSTORM / WAVE 2 OF 3".
        /// </summary>
        public string SoloTitle => Solo == SoloMode.Survival ? "SURVIVAL / STAY STANDING"
            : Solo == SoloMode.Waves ? "SNOWSTORM / WAVE " + Wave + " OF 3" : "PRACTICE DUEL";
        /// <summary>
        /// StartBattle(-1) resets Solo to Duel and restarts. This then sets the real mode, resizes
        /// the enemy team, two for Survival and one otherwise, and restarts again so ResetSolo
        /// applies the chosen mode's timer.
        /// </summary>
        public void StartSolo(SoloMode mode, int map)
        {
            StartBattle(-1, map);
            Solo = mode;
            EnsureTeam(Enemies, mode == SoloMode.Survival ? 2 : 1, 1);
            Restart();
        }
        /// <summary>
        /// Round lengths are 90 s for Survival, 180 s for Waves and 120 s for Duel. Waves always
        /// begins again with one enemy.
        /// </summary>
        private void ResetSolo()
        {
            Wave = 1;
            roundLength = Solo == SoloMode.Survival ? 90f : Solo == SoloMode.Waves ? 180f : 120f;
            if (Solo == SoloMode.Waves) EnsureTeam(Enemies, 1, 1);
        }
        /// <summary>
        /// Tries 16 points 22.5° apart on an ellipse inset 3 units from the arena's half-size. It
        /// skips points whose sphere overlaps the layer-mask-1 collider layer and points within 2
        /// units (squared 4) of a living enemy, then keeps the point farthest from Player. If every
        /// point is rejected, it uses the fixed duel-style slot for this index.
        /// </summary>
        private Vector3 SoloSpawn(int index)
        {
            Vector3 fallback = new Vector3(5.5f - index * 2.2f, 0.02f, 3.5f + index % 2 * 2);
            float bestDistance = -1f;
            for (int i = 0; i < 16; i++)
            {
                float angle = i * Mathf.PI / 8f;
                Vector3 candidate = new Vector3(Mathf.Cos(angle) *
                    (Map.HalfSize.x - 3f), 0.02f, Mathf.Sin(angle) * (Map.HalfSize.y - 3f));
                if (Physics.CheckSphere(candidate + Vector3.up * 0.65f, 0.65f, 1))
                    continue;
                bool crowded = false;
                for (int j = 0; j < Enemies.Count; j++)
                    if (Enemies[j].gameObject.activeSelf && Enemies[j].Health.Alive &&
                        (Enemies[j].transform.position - candidate).sqrMagnitude < 4f)
                        crowded = true;
                if (crowded) continue;
                float distance = (candidate - Player.transform.position).sqrMagnitude;
                if (distance > bestDistance) { bestDistance = distance; fallback = candidate; }
            }
            return fallback;
        }
        /// <summary>
        /// Survival is won by outlasting the clock, and any enemy that falls respawns at once with
        /// a new brain. In Waves, clearing waves 1 and 2 adds one enemy and restarts the countdown,
        /// clearing wave 3 wins, and running out of time loses. Losing every ally loses in either
        /// mode.
        /// </summary>
        private bool ResolveSolo()
        {
            if (Solo == SoloMode.Duel) return false;
            if (Living(0) == 0) { Finish("ROOK WINS"); return true; }
            if (Solo == SoloMode.Survival)
            {
                if (Remaining <= 0f) { Finish("YOU WIN!"); return true; }
                for (int i = 0; i < Enemies.Count; i++)
                    if (Enemies[i].gameObject.activeSelf && !Enemies[i].Health.Alive)
                    {
                        Enemies[i].ResetActor(SoloSpawn(i));
                        // Adding PlayerHits makes each respawned brain's integer differ from the
                        // previous one in the same match.
                        brains[Enemies[i]] = new EnemyAI(Enemies[i], Player, botTuning,
                            matchNumber + i + PlayerHits);
                    }
            }
            else if (Living(1) == 0)
            {
                if (Wave >= 3) { Finish("YOU WIN!"); return true; }
                Wave++;
                Projectiles.Clear();
                // Wave n fields n enemies, so wave 2 activates two.
                EnsureTeam(Enemies, Wave, 1);
                for (int i = 0; i < Wave; i++)
                {
                    Enemies[i].ResetActor(SoloSpawn(i));
                    brains[Enemies[i]] = new EnemyAI(Enemies[i], Player, botTuning,
                        matchNumber + Wave * 10 + i);
                }
                Opponent = Enemies[0];
                Countdown = 3f;
                Phase = MatchPhase.Countdown;
                InputController.Clear();
            }
            // In Survival a time-out has already finished the match above, so only Waves reaches a
            // loss here.
            if (Remaining <= 0f && Phase != MatchPhase.Finished) Finish("ROOK WINS");
            if (!Player.Health.Alive)
                for (int i = 0; i < Allies.Count; i++) if (SwitchTo(i)) break;
            foreach (var enemy in Enemies)
                if (enemy.gameObject.activeSelf && enemy.Health.Alive)
                { Opponent = enemy; break; }
            Physics.SyncTransforms();
            return true;
        }

        public bool Online { get; private set; }
        /// <summary>
        /// The local player always drives Allies[0]; teammates fill Allies from index 1 and rivals
        /// fill Enemies from 0. A four-player snapshot borrows campaign battle 5's team sizes and
        /// arena, otherwise a practice duel on arena 0. Online is set only after StartBattle, so
        /// its Restart performs an offline reset instead of leaving. CampaignIndex is then cleared
        /// so the session is not treated as a campaign battle.
        /// </summary>
        public void BeginOnline(OnlineMessage snapshot, string localId)
        {
            int localTeam = 0;
            foreach (var player in snapshot.players)
                if (player.id == localId) localTeam = player.team;

            StartBattle(snapshot.players.Length == 4 ? 5 : -1, 0);
            CampaignIndex = -1;
            AutoSimulation = false;
            Online = true;
            onlineActors.Clear();
            onlineTargets.Clear();
            int allyIndex = 1, enemyIndex = 0;
            foreach (var player in snapshot.players)
            {
                CharacterActor actor = player.id == localId ? Allies[0]
                    : player.team == localTeam ? Allies[allyIndex++] : Enemies[enemyIndex++];
                onlineActors[player.id] = actor;
                actor.Motor.SetOnlinePosition(new Vector3(player.x, 0.02f, player.z), 0);
                actor.Visual.SetOnlineCharacter(player.character, player.skin, player.pack);
            }
            Player = onlineActors[localId];
            InMenu = false;
            Hud.SetVisible(true);
        }

        /// <summary>
        /// Ids with no mapped actor are ignored. A rise in a player's throw count plays the throw
        /// animation once. Health only moves down here, by the difference: local 80 against server
        /// 65 applies 15 damage. A negative snapshot time is countdown, so -1.5 gives Countdown
        /// 1.5; time 30 gives Remaining 90. The winner is read relative to the local team, and a
        /// negative winner means a draw.
        /// </summary>
        public void ApplyOnline(OnlineMessage snapshot, string localId)
        {
            if (!Online) return;
            int localTeam = 0;
            foreach (var player in snapshot.players)
            {
                if (player.id == localId) localTeam = player.team;
                if (!onlineActors.TryGetValue(player.id, out CharacterActor actor)) continue;
                if (onlineTargets.TryGetValue(player.id, out OnlinePlayer previous) &&
                    player.throws > previous.throws) actor.Visual.Throw();
                onlineTargets[player.id] = player;
                if (player.hp < actor.Health.Current)
                { actor.Health.ApplyDamage(actor.Health.Current - player.hp); actor.Visual.Hit(); }
                actor.Combat.SetOnline(new Vector3(player.ax, 0, player.az),
                    player.charge, player.packing);
            }
            Countdown = Mathf.Max(0, -snapshot.time);
            Remaining = Mathf.Max(0, 120 - Mathf.Max(0, snapshot.time));
            Phase = snapshot.done ? MatchPhase.Finished
                : snapshot.time < 0 ? MatchPhase.Countdown : MatchPhase.Fighting;
            if (snapshot.done)
                Result = snapshot.winner < 0 ? "SNOW DRAW"
                    : snapshot.winner == localTeam ? "YOU WIN!" : "RIVALS WIN";

            // Spheres are created the first time a snowball id appears, moved on every snapshot,
            // and destroyed once the id is missing. The keys are copied to a list because removing
            // from a Dictionary while enumerating it throws.
            var alive = new System.Collections.Generic.HashSet<int>();
            foreach (var snowball in snapshot.balls)
            {
                alive.Add(snowball.id);
                if (!onlineBalls.TryGetValue(snowball.id, out GameObject item))
                {
                    item = WorldArt.Shape("Online snowball", PrimitiveType.Sphere,
                        transform, Vector3.zero, Vector3.one * 0.30f,
                        WorldArt.White, false);
                    var trail = item.AddComponent<TrailRenderer>();
                    trail.sharedMaterial = WorldArt.Trail;
                    trail.time = 0.13f;
                    trail.startWidth = 0.19f;
                    trail.endWidth = 0.015f;
                    // The trail uses the team colour unless a trail cosmetic is set; cosmetic
                    // indices are clamped to 0..2 and also lengthen the trail.
                    Color color = snowball.team == localTeam
                        ? new Color(0.025f, 0.47f, 0.65f, 0.9f)
                        : new Color(0.98f, 0.34f, 0.12f, 0.9f);
                    trail.startColor = snowball.trail > 0
                        ? ThrowCosmetics.Tints[Mathf.Clamp(snowball.trail, 0, 2)] : color;
                    trail.endColor = new Color(trail.startColor.r,
                        trail.startColor.g, trail.startColor.b, 0f);
                    if (snowball.trail > 0) trail.time = 0.30f;
                    if (snowball.ball > 0)
                    {
                        var tint = new MaterialPropertyBlock();
                        tint.SetColor("_Color", ThrowCosmetics.Tints[Mathf.Clamp(snowball.ball, 0, 2)]);
                        item.GetComponent<Renderer>().SetPropertyBlock(tint);
                    }
                    WorldArt.Shape("Bright snow crown", PrimitiveType.Sphere,
                        item.transform, new Vector3(0, .15f, 0), Vector3.one * .82f, WorldArt.White, false);
                    onlineBalls[snowball.id] = item;
                }
                item.transform.position = new Vector3(snowball.x, snowball.y, snowball.z);
            }
            foreach (int id in new System.Collections.Generic.List<int>(onlineBalls.Keys))
                if (!alive.Contains(id)) { Destroy(onlineBalls[id]); onlineBalls.Remove(id); }
            // Walls are compared in order by position within 0.01 only; any mismatch, including a
            // count change, rebuilds every wall from the snapshot.
            bool sameWalls = onlineWalls.Count == snapshot.walls.Length;
            if (sameWalls)
                for (int i = 0; i < onlineWalls.Count; i++)
                    sameWalls &= Vector3.Distance(onlineWalls[i].transform.position,
                        new Vector3(snapshot.walls[i].x, .75f, snapshot.walls[i].z)) < .01f;
            if (!sameWalls)
            {
                foreach (var item in onlineWalls) Destroy(item);
                onlineWalls.Clear();
                foreach (var wall in snapshot.walls)
                    onlineWalls.Add(WorldArt.Shape("Online snow wall", PrimitiveType.Cube,
                        transform, new Vector3(wall.x, .75f, wall.z), new Vector3(wall.w, 1.5f, wall.d),
                        WorldArt.Ice, false));
            }
        }

        /// <summary>
        /// Exponential smoothing toward the server position. At 60 fps, dt ≈ 0.0167 gives a factor
        /// of 1 - e^(-0.367) ≈ 0.31 per frame, and because the factor is derived from dt the speed
        /// of convergence does not depend on frame rate.
        /// </summary>
        private void LateUpdate()
        {
            if (!Online) return;
            foreach (var entry in onlineTargets)
            {
                CharacterActor actor = onlineActors[entry.Key];
                OnlinePlayer target = entry.Value;
                actor.Motor.SetOnlinePosition(Vector3.Lerp(actor.transform.position,
                    new Vector3(target.x, 0.02f, target.z),
                    1f - Mathf.Exp(-22f * Time.deltaTime)), target.dodge);
            }
        }

        /// <summary>
        /// Actors stay in Allies and Enemies. Only the online spheres, walls and id mappings are
        /// dropped, and local stepping is re-enabled.
        /// </summary>
        public void EndOnline()
        {
            Online = false;
            AutoSimulation = true;
            foreach (var item in onlineBalls.Values) Destroy(item);
            onlineBalls.Clear();
            foreach (var item in onlineWalls) Destroy(item);
            onlineWalls.Clear();
            onlineActors.Clear();
            onlineTargets.Clear();
        }

        /// <summary>
        /// Pause can leave timeScale at 0 and audio paused, and both are global, so they are
        /// restored when the manager goes away.
        /// </summary>
        private void OnDestroy()
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;
        }
    }

    /// <summary>
    /// Plays a looped, non-spatial clip from Resources that ignores AudioListener.pause, so music
    /// continues while the match is paused. It starts silent and fades in through Update.
    /// </summary>
    public sealed class WinterMusic : MonoBehaviour
    {
        private AudioSource source;
        private MatchManager match;
        private bool suspended;

        public void Initialize(MatchManager owner)
        {
            match = owner;
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.clip = Resources.Load<AudioClip>("Music/WinterCourtyard");
            source.loop = true;
            source.spatialBlend = 0;
            source.ignoreListenerPause = true;
            source.volume = 0;
            // Playback starts only if the clip loaded; without it, Update still adjusts the volume
            // of a silent source.
            if (source.clip) source.Play();
        }

        private void Update()
        {
            // Volume moves toward the music setting, at full level in the menu and 55% during a
            // match, at 0.5 per real second. It uses unscaled time so fading continues while
            // timeScale is 0. For example, rising from 0 to 0.8 takes 1.6 s.
            if (source && !suspended) source.volume = Mathf.MoveTowards(source.volume,
                GamePreferences.MusicVolume * (match.InMenu ? 1f : .55f), Time.unscaledDeltaTime * .5f);
        }

        /// <summary>
        /// While the application is suspended the source is paused and the fade in Update is
        /// frozen, so volume resumes from where it stopped.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            suspended = paused;
            if (!source) return;
            if (paused) source.Pause(); else source.UnPause();
        }
    }
}
