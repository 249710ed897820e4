/*
 * Holds one actor's health and announces damage and elimination. Until ResetHealth sets a positive
 * maximum, Current is zero and the actor counts as not alive.
 */
using System;
using UnityEngine;

namespace SnowballSquad
{
    /// <summary>Owns one actor's damage and elimination lifecycle.</summary>
    public sealed class HealthComponent : MonoBehaviour
    {
        public event Action<float> Damaged;
        public event Action Eliminated;

        public float Current { get; private set; }
        public float Maximum { get; private set; }
        public bool Alive => Current > 0f;

        public void ResetHealth(float maximum)
        {
            Maximum = maximum;
            Current = maximum;
        }

        public bool ApplyDamage(float amount)
        {
            if (!Alive || amount <= 0f) return false;
            // Damaged reports only the health actually removed: with 30 left, a hit of 50 reports
            // 30. Later hits are rejected, so Eliminated fires once per reset.
            float applied = Mathf.Min(Current, amount);
            Current = Mathf.Max(0f, Current - amount);
            Damaged?.Invoke(applied);
            if (!Alive) Eliminated?.Invoke();
            return true;
        }
    }
}
