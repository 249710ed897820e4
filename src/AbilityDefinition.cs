/*
 * Asset holding a wall ability's tunables: its name, its cooldown in seconds, its duration and the
 * wall's dimensions.
 */
using UnityEngine;

namespace SnowballSquad
{
    [CreateAssetMenu(menuName="Snowball Squad/Ability")]
    public sealed class AbilityDefinition : ScriptableObject
    {
        public string displayName="SNOW WALL";
        [Min(1)] public float cooldown=9;
        [Min(.5f)] public float duration=4;
        public Vector3 size=new Vector3(2.6f,1.8f,.6f);
    }
}
