/*
 * Places a snow wall in front of its character. TryUse requires a ready, living, non-dodging
 * character, a free spot and a position inside the arena, then has the match build the wall and
 * restarts the cooldown. Tick counts the cooldown down to zero.
 */
using UnityEngine;

namespace SnowballSquad
{
    public sealed class AbilityController : MonoBehaviour
    {
        private readonly Collider[] overlaps=new Collider[12];
        public float Remaining{get;private set;}
        private CharacterActor actor;
        public void Initialize(CharacterActor owner)=>actor=owner;
        public void Tick(float dt)=>Remaining=Mathf.Max(0,Remaining-dt);

        public bool TryUse()
        {
            AbilityDefinition ability=actor.Definition.ability;
            if(!ability||Remaining>0||!actor.Health.Alive||actor.Motor.Dodging)return false;
            Vector3 direction=actor.Combat.Aim;
            Vector3 position=transform.position+direction*1.65f+Vector3.up*(ability.size.y*.5f);
            Quaternion rotation=Quaternion.LookRotation(direction);
            // These are half extents, widened .04 sideways and shortened .04 in height so the box
            // bottom sits just above the actor's height; the default size gives (1.34,.86,.34).
            Vector3 overlapTestSize=ability.size*.5f+new Vector3(.04f,-.04f,.04f);
            // Mask 257 covers layers 0 and 8, the layer CharacterActor puts characters on, so any
            // overlap blocks placement.
            int found=Physics.OverlapBoxNonAlloc(position,overlapTestSize,overlaps,rotation,257,QueryTriggerInteraction.Ignore);
            if(found>0)return false;
            // Walls are kept inside the current arena's bounds.
            if(Mathf.Abs(position.x)>actor.Match.Map.HalfSize.x-1.3f||Mathf.Abs(position.z)>actor.Match.Map.HalfSize.y-1.5f)return false;
            actor.Match.CreateWall(position,rotation,ability);
            Remaining=ability.cooldown;return true;
        }

        public void ResetCooldown()=>Remaining=0;
    }
}
