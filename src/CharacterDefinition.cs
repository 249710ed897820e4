/*
 * Asset of per-character tuning: movement, throwing and damage ranges, health, dodging, the wall
 * ability and the visual prefab.
 */
using UnityEngine;

namespace SnowballSquad
{
    [CreateAssetMenu(menuName="Snowball Squad/Character")]
    public sealed class CharacterDefinition : ScriptableObject
    {
        [Header("Movement")]
        [Min(1)] public float movementSpeed=5.8f;
        [Min(1)] public float acceleration=42f;
        [Range(.2f,1)] public float chargingMovement=.76f;
        [Header("Combat")]
        [Min(1)] public float maxHealth=100;
        [Min(.1f)] public float maxCharge=1.35f;
        [Min(.1f)] public float throwInterval=.48f;
        /// <summary>
        /// EnemyAI treats charge as a blend between minVelocity and maxVelocity; with 12 and 24,
        /// charge 0.5 means speed 18.
        /// </summary>
        public float minVelocity=12,maxVelocity=24,projectileVelocityModifier=1;
        [Range(0,45)] public float throwAngle=12;
        public float minDamage=16,maxDamage=34,gravity=18;
        [Header("Ability")] public AbilityDefinition ability;
        public GameObject visualPrefab;
        [Header("Dodge")] public float dodgeCooldown=2.8f,dodgeDuration=.18f,dodgeSpeed=17;
    }
}
