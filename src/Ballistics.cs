/*
 * Projectile math for throws. A flat aim and a 0–1 charge become a launch velocity at the
 * definition's throw angle. Gravity is a positive downward magnitude in both the position formula
 * and the range estimate.
 */
using UnityEngine;

namespace SnowballSquad
{
    public static class Ballistics
    {
        public static Vector3 Launch(Vector3 aim, float charge, CharacterDefinition definition)
        {
            aim.y = 0;
            // Flattening a straight-up or straight-down aim leaves a near-zero vector, so it falls
            // back to world forward instead of normalizing zero.
            if (aim.sqrMagnitude < .001f) aim = Vector3.forward;
            float angle = definition.throwAngle * Mathf.Deg2Rad, speed = Mathf.Lerp(definition.minVelocity, definition.maxVelocity, Mathf.Clamp01(charge)) * definition.projectileVelocityModifier;
            return (aim.normalized * Mathf.Cos(angle) + Vector3.up * Mathf.Sin(angle)) * speed;
        }

        public static Vector3 Position(Vector3 start, Vector3 velocity, float gravity, float time) =>
            start + velocity * time + Vector3.down * (.5f * gravity * time * time);

        public static float Damage(float charge, CharacterDefinition definition) =>
            Mathf.Lerp(definition.minDamage, definition.maxDamage, Mathf.Clamp01(charge));

        public static float GroundRange(float charge, CharacterDefinition definition, float launchHeight = 1.12f)
        {
            Vector3 velocity = Launch(Vector3.forward, charge, definition);
            // The landing time is the positive root of launchHeight + vy·t − g·t²/2 = 0. With
            // forward aim, z is the horizontal speed.
            float landing = (velocity.y + Mathf.Sqrt(velocity.y * velocity.y + 2f * definition.gravity * launchHeight)) / definition.gravity;
            return velocity.z * landing;
        }
    }
}
