/*
 * One timed buff slot per actor. Grant replaces any current buff with a fresh 8-second one and
 * shows a colored ring, and Tick counts it down. The multiplier properties read 1 unless the
 * matching kind is still active.
 */
using UnityEngine;

namespace SnowballSquad
{
    public sealed class PowerupBuff : MonoBehaviour
    {
        public static readonly string[] Names = { "SNOW SPRINT", "FROST GUARD", "QUICK PACK" };
        /// <summary>
        /// These colors are indexed by (int)kind, so their order must follow PowerupKind.
        /// </summary>
        public static readonly Color[] Colors = { new Color(.14f, .88f, .72f), new Color(.28f, .64f, 1), new Color(1, .70f, .16f) };
        private LineRenderer ring;
        public PowerupKind Kind { get; private set; }
        public float Remaining { get; private set; }
        public bool Active => Remaining > 0;
        public float MoveMultiplier => Active && Kind == PowerupKind.Speed ? 1.25f : 1;
        public float DamageMultiplier => Active && Kind == PowerupKind.Shield ? .65f : 1;
        public float ChargeMultiplier => Active && Kind == PowerupKind.QuickPack ? 1.3f : 1;

        public void Grant(PowerupKind kind)
        {
            Kind = kind; Remaining = 8;
            if (!ring) ring = WorldArt.Ring("Temporary buff aura", transform, Vector3.up * .09f, .9f, Colors[(int)kind], .080f, 40);
            ring.startColor = ring.endColor = Colors[(int)kind]; ring.enabled = true;
        }

        public void Tick(float dt)
        {
            Remaining = Mathf.Max(0, Remaining - dt);
            // FloorToInt(Remaining * 6) changes parity every 1/6 second, so in the last 2 seconds
            // the ring blinks about three times a second.
            if (ring) ring.enabled = Active && (Remaining > 2 || Mathf.FloorToInt(Remaining * 6) % 2 == 0);
        }

        public void Clear() { Remaining = 0; if (ring) ring.enabled = false; }
    }
}
