/*
 * Per-actor throwing state driven by one CombatCommand per tick. Holding charge while the cooldown
 * is clear builds Charge toward 1, release fires through the match's projectiles, and letting go
 * of both cancels. A successful Release starts the definition's throw interval as the cooldown.
 * Initialize must supply the actor before Tick.
 */
using UnityEngine;

namespace SnowballSquad
{
    public sealed class ThrowController : MonoBehaviour
    {
        private CharacterActor actor;
        public bool Charging { get; private set; }
        public float Charge { get; private set; }
        public float Cooldown { get; private set; }
        public Vector3 Aim { get; private set; } = Vector3.forward;
        public Vector3 Muzzle => transform.position + Vector3.up * 1.12f + Aim * .52f;

        public void Initialize(CharacterActor owner) => actor = owner;

        public void Tick(CombatCommand command, float dt)
        {
            Cooldown = Mathf.Max(0, Cooldown - dt);
            Vector3 direction = command.aim; direction.y = 0;
            if (direction.sqrMagnitude > .01f) Aim = direction.normalized;
            if (!actor.Health.Alive || actor.Motor.Dodging) { CancelCharge(); return; }

            if (command.charge && Cooldown <= 0)
            {
                if (!Charging) { Charging = true; Charge = 0; actor.Match.Feedback.ChargeStart(transform.position); }
                // maxCharge is the seconds to full charge at multiplier 1. For example, maxCharge
                // 1 with the 1.3 quick-pack multiplier fills in about .77 s.
                Charge = Mathf.Clamp01(Charge + dt * actor.Powerup.ChargeMultiplier / actor.Definition.maxCharge);
            }
            if (command.release && Charging) Release();
            else if (!command.charge && !command.release && Charging) CancelCharge();
        }

        public bool Release()
        {
            if (!Charging || Cooldown > 0 || !actor.Health.Alive) return false;
            bool fired = actor.Match.Projectiles.Fire(actor, Muzzle, Ballistics.Launch(Aim, Charge, actor.Definition), Charge);
            if (fired)
            {
                actor.Match.RecordThrow(actor);
                actor.Visual.Throw();
                actor.Match.Feedback.Throw(Muzzle, Charge);
                Cooldown = actor.Definition.throwInterval;
            }
            // The charge resets even when Fire rejects the shot, so the next throw needs a fresh
            // charge.
            CancelCharge();
            return fired;
        }

        public void CancelCharge() { Charging = false; Charge = 0; }

        public void ResetCombat() { CancelCharge(); Cooldown = 0; }

        /// <summary>
        /// Replicated state is written directly, with no feedback, cooldown or alive check.
        /// </summary>
        public void SetOnline(Vector3 aim, float charge, bool packing) { Aim = aim; Charge = charge; Charging = packing; }
    }
}
