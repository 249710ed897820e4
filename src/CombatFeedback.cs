/*
 * Pooled combat effects. Initialize builds fixed pools of particle bursts, 2D audio voices and
 * ground splat marks, plus five synthesized clips. The public event methods then reuse pool slots
 * round-robin instead of allocating. Initialize must run before any event method or Update,
 * because it also stores the MatchManager. Splats carry a countdown that Update runs outside the
 * paused phase, and Clear stops and hides everything at once.
 */
using UnityEngine;

namespace SnowballSquad
{
    public sealed class CombatFeedback : MonoBehaviour
    {
        public bool SoundEnabled { get; set; } = true;
        public bool HapticsEnabled { get; set; } = true;

        /// <summary>
        /// Pool sizes cap how many effects overlap. Once they are exceeded, the oldest slot is
        /// reused and its effect is cut off or overwritten.
        /// </summary>
        private readonly ParticleSystem[] bursts = new ParticleSystem[12];
        private readonly AudioSource[] voices = new AudioSource[8];
        private readonly Transform[] splats = new Transform[24];
        private readonly float[] splatAges = new float[24];
        private int nextBurst, nextVoice, nextSplat;
        private AudioClip throwSound, hitSound, dodgeSound, chargeSound, wallSound;
        private MatchManager match;

        public void Initialize(MatchManager owner)
        {
            match = owner;
            for (int index = 0; index < bursts.Length; index++)
            {
                GameObject burst = new GameObject("Pooled powder burst");
                burst.transform.SetParent(transform);
                ParticleSystem system = burst.AddComponent<ParticleSystem>();
                // The system is stopped here and its emission is disabled below, so it only
                // produces particles through the explicit Emit calls in Burst.
                system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                ParticleSystem.MainModule main = system.main;
                main.loop = false; main.playOnAwake = false; main.duration = .5f;
                main.startLifetime = new ParticleSystem.MinMaxCurve(.18f, .48f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(1f, 4f);
                main.startSize = new ParticleSystem.MinMaxCurve(.045f, .14f);
                // World simulation space keeps already emitted particles in place when the pooled
                // system is moved to the next burst position.
                main.gravityModifier = .8f; main.maxParticles = 40; main.simulationSpace = ParticleSystemSimulationSpace.World;
                ParticleSystem.EmissionModule emission = system.emission; emission.enabled = false;
                ParticleSystem.ShapeModule shape = system.shape; shape.shapeType = ParticleSystemShapeType.Sphere; shape.radius = .14f;
                ParticleSystemRenderer renderer = system.GetComponent<ParticleSystemRenderer>();
                renderer.sharedMaterial = WorldArt.Trail;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                bursts[index] = system;
            }
            // A spatialBlend of 0 makes each voice plain 2D, so loudness does not depend on where
            // the effect happened.
            for (int index = 0; index < voices.Length; index++) { voices[index] = gameObject.AddComponent<AudioSource>(); voices[index].playOnAwake = false; voices[index].spatialBlend = 0; }
            for (int i = 0; i < splats.Length; i++) { splats[i] = WorldArt.Shape("Pooled powder splat", PrimitiveType.Cylinder, transform, Vector3.zero, new Vector3(.55f, .009f, .55f), WorldArt.White, false).transform; splats[i].gameObject.SetActive(false); }

            throwSound = Synthesize("Original snow swoosh", .18f, 520, 110, .8f, 1);
            hitSound = Synthesize("Original powder thump", .23f, 175, 45, .7f, 2);
            dodgeSound = Synthesize("Original boot skid", .17f, 320, 100, .9f, 3);
            chargeSound = Synthesize("Original snow pack", .10f, 850, 400, .65f, 4);
            wallSound = Synthesize("Original wall crunch", .32f, 110, 50, .82f, 5);
        }

        private static AudioClip Synthesize(string name, float duration, float startHz, float endHz, float noise, int seed)
        {
            int count = Mathf.CeilToInt(duration * 22050); float[] data = new float[count]; System.Random rng = new System.Random(seed); float phase = 0, smooth = 0;
            for (int i = 0; i < count; i++)
            {
                // The phase advances by a frequency swept linearly from startHz to endHz, which
                // gives a pitch glide rather than a fixed tone.
                float progress = i / (float)count; phase += Mathf.Lerp(startHz, endHz, progress) / 22050 * Mathf.PI * 2;
                // Each sample moves 40% toward a fresh random value, a simple smoothing of white
                // noise. The fixed seed makes each clip come out the same on every run.
                smooth = Mathf.Lerp(smooth, (float)rng.NextDouble() * 2 - 1, .4f);
                // The attack reaches full level within the first 1/45 of the clip, then (1 −
                // progress)^2.5 decays it to silence. For example, halfway through the envelope is
                // about .18.
                float envelope = Mathf.Min(1, progress * 45) * Mathf.Pow(1 - progress, 2.5f);
                // noise weights filtered noise against the tone, so .8 is mostly noise. The .6
                // factor keeps peaks below full scale.
                data[i] = (Mathf.Sin(phase) * (1 - noise) + smooth * noise) * envelope * .6f;
            }
            AudioClip clip = AudioClip.Create(name, count, 1, 22050, false); clip.SetData(data, 0); return clip;
        }

        private void Play(AudioClip clip, float volume, float pitch = 1)
        {
            // Voices are taken in turn whether or not they are still playing, so a ninth
            // overlapping sound cuts off the oldest one.
            if (!SoundEnabled) return; AudioSource voice = voices[nextVoice++ % voices.Length];
            voice.clip = clip; voice.volume = volume * GamePreferences.SfxVolume; voice.pitch = pitch; voice.Play();
        }

        private void Burst(Vector3 position, Color color, int count)
        {
            ParticleSystem system = bursts[nextBurst++ % bursts.Length];
            system.transform.position = position;
            ParticleSystem.EmitParams emit = new ParticleSystem.EmitParams { startColor = color };
            system.Emit(emit, count);
        }

        /// <summary>
        /// The .025 offset along the normal lifts the mark just off the surface. FromToRotation
        /// lays the flat cylinder's up axis along the normal, and the age of 3 seconds lets Update
        /// hide it later.
        /// </summary>
        public void Impact(Vector3 position, Vector3 normal) { Burst(position, Color.white, 18); Play(hitSound, .34f, 1.3f); int index = nextSplat++ % splats.Length; Transform mark = splats[index]; mark.position = position + normal * .025f; mark.rotation = Quaternion.FromToRotation(Vector3.up, normal); mark.localScale = new Vector3(.6f, .009f, .6f); mark.gameObject.SetActive(true); splatAges[index] = 3; }
        /// <summary>
        /// Power acts as a clamped lerp factor, so harder hits play lower and shake harder. Above
        /// .75 they also trigger a brief hit stop.
        /// </summary>
        public void Hit(Vector3 position, float power, Color team, bool playerHit) { Burst(position, Color.white, 28); Burst(position, team, 8); Play(hitSound, .8f, Mathf.Lerp(1.2f, .8f, power)); match.Camera.Shake(Mathf.Lerp(.055f, .15f, power)); if (power > .75f) match.HitStop(.035f); }
        public void Throw(Vector3 position, float power) { Play(throwSound, .65f, Mathf.Lerp(1.35f, .9f, power)); Burst(position, Color.white, 4); }
        public void ChargeStart(Vector3 position) => Play(chargeSound, .25f, 1);
        public void Dodge(Vector3 position, Color tint) { Burst(position + Vector3.up * .2f, Color.white, 14); Play(dodgeSound, .5f, 1); }
        public void Wall(Vector3 position) { Burst(position, Color.white, 32); Play(wallSound, .65f, 1); }

        public void Clear()
        {
            foreach (ParticleSystem system in bursts) system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            foreach (AudioSource voice in voices) voice.Stop();
            for (int i = 0; i < splats.Length; i++) { splats[i].gameObject.SetActive(false); splatAges[i] = 0; }
        }

        private void Update()
        {
            // Pausing freezes splat countdowns, so marks do not vanish while the game is paused.
            if (match.Phase == MatchPhase.Paused) return;
            for (int i = 0; i < splats.Length; i++) if (splatAges[i] > 0) { splatAges[i] -= Time.deltaTime; if (splatAges[i] <= 0) splats[i].gameObject.SetActive(false); }
        }
    }
}
