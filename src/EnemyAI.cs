/*
 * Produces a CombatCommand each step for a computer-controlled character. At each reaction
 * interval it re-plans its movement, its aim with lead and random error, dodges, ability use and
 * the charge to throw at. Between those moments the same plan repeats while the strafe and rest
 * timers run. A throw is released once the charge reaches the planned value, and a rest follows
 * that shrinks as Aggression grows.
 */
using System;
using UnityEngine;

namespace SnowballSquad
{
    public sealed class EnemyAI
    {
        private readonly CharacterActor actor;
        private CharacterActor target;
        private readonly Tuning tuning;
        private readonly System.Random random;
        private float think,rest=.8f,desiredCharge,strafeTimer,strafe=1;
        private Vector2 move;
        private Vector3 aim=Vector3.back;
        private bool dodging;
        private bool ability;
        public void SetTarget(CharacterActor next){target=next;}

        [Serializable]
        public sealed class Tuning
        {
            [Range(0,1)] public float AimAccuracy=.68f;
            [Range(0,1)] public float TargetPrediction=.65f;
            public float ReactionTime=.24f;
            [Range(0,1)] public float Aggression=.65f;
            [Range(0,1)] public float MovementSkill=.75f;
            [Range(0,1)] public float DodgeProbability=.18f;
            [Range(0,1)] public float AbilityUsage=.14f;
            [Range(0,.5f)] public float ThrowPowerVariance=.13f;
        }

        public bool Enabled=true;
        public EnemyAI(CharacterActor owner,CharacterActor opponent,Tuning settings,int seed)
        {
            actor=owner;target=opponent;tuning=settings;random=new System.Random(seed);
        }

        private float Random(float low,float high)=>Mathf.Lerp(low,high,(float)random.NextDouble());
        public CombatCommand Tick(float dt)
        {
            // With no live target the character idles but keeps its last aim.
            if(!Enabled||!target||!target.Health.Alive)return new CombatCommand{aim=aim};
            think-=dt;rest-=dt;
            strafeTimer-=dt;
            if(strafeTimer<=0)
            {
                strafe*=-1;
                strafeTimer=Random(1.2f,2.8f);
            }
            if(think<=0)
            {
                think=tuning.ReactionTime+Random(0,.1f);
                Vector3 offset=target.transform.position-actor.transform.position;offset.y=0;
                float dist=offset.magnitude;Vector3 forward=offset.normalized;
                Vector3 sidestep=new Vector3(forward.z,0,-forward.x)*strafe;
                // The character approaches at .8 beyond 9 units, backs away at .9 inside 5, drifts
                // slightly forward in between, and sidesteps at .62×MovementSkill.
                Vector3 desired=sidestep*(.62f*tuning.MovementSkill)+forward*(dist>9?.8f:dist<5?-.9f:.05f);
                Vector3 origin=actor.transform.position+Vector3.up*.65f;
                // If a layer 0 obstacle lies within 1.5 ahead, the character slides along it in
                // the strafe direction and pushes off its normal.
                if(Physics.SphereCast(origin,.5f,desired.normalized,out RaycastHit hit,1.5f,1))
                {
                    Vector3 escape=Vector3.Cross(hit.normal,Vector3.up)*strafe;
                    desired=escape+hit.normal*.65f;
                }
                Vector3 p=actor.transform.position;
                if(Mathf.Abs(p.x)>actor.Match.Map.HalfSize.x-2.2f)desired.x-=Mathf.Sign(p.x)*1.6f;
                if(Mathf.Abs(p.z)>actor.Match.Map.HalfSize.y-2.3f)desired.z-=Mathf.Sign(p.z)*1.6f;
                // True when a layer 0 collider lies on the line to the target.
                bool enemyVisible=Physics.Linecast(origin,target.transform.position+Vector3.up*.8f,1);
                // When that line is blocked while low on health and resting, movement drops to a
                // quarter; when it is blocked otherwise, the character heads for a lane with a
                // clear line.
                if(enemyVisible&&actor.Health.Current<35&&rest>0)desired*=.25f;
                else if(enemyVisible)
                {
                    Vector3 lane=FindFiringLane(origin,target.transform.position+Vector3.up*.8f);
                    if(lane.sqrMagnitude>.01f)desired=lane;
                }
                move=Vector2.ClampMagnitude(new Vector2(desired.x,desired.z),1)*Mathf.Clamp01(tuning.MovementSkill*2);
                float speed=Mathf.Lerp(actor.Definition.minVelocity,actor.Definition.maxVelocity,Mathf.Max(.2f,desiredCharge));
                // Lead is flight time times TargetPrediction: 9 units at speed 18 is .5 s, times
                // .65 gives .325 s of target velocity.
                Vector3 prediction=offset+target.Motor.Velocity*(dist/speed*tuning.TargetPrediction);
                // Yaw error in degrees: accuracy .68 gives ±5.44.
                float miss=(1-tuning.AimAccuracy)*17;
                aim=Quaternion.Euler(0,Random(-miss,miss),0)*prediction.normalized;
                dodging=false;
                foreach(SnowballProjectile projectile in actor.Match.Projectiles.Items)
                {
                    if(!projectile.Active||projectile.Owner.Team==actor.Team)continue;
                    Vector3 incoming=actor.transform.position-projectile.transform.position;
                    // Each hostile projectile within 5 units and moving toward the actor gets one
                    // roll against DodgeProbability.
                    if(incoming.sqrMagnitude<25&&Vector3.Dot(projectile.Velocity,incoming)>0&&Random(0,1)<tuning.DodgeProbability)
                    {dodging=true;break;}
                }
                ability=actor.Health.Current<65&&!enemyVisible&&Random(0,1)<tuning.AbilityUsage;
                if(!actor.Combat.Charging)
                {
                    // Inverts range = v²·sin(2θ)/g: 10 units with g 18 at 12 degrees needs v≈21.0,
                    // i.e. charge (21.0-12)/12≈.75 before variance. It is set only while not
                    // charging, so the goal stays fixed through a charge.
                    float equationSpeed=Mathf.Sqrt(Mathf.Max(1,offset.magnitude)*actor.Definition.gravity/Mathf.Sin(actor.Definition.throwAngle*2*Mathf.Deg2Rad));
                    desiredCharge=Mathf.Clamp((equationSpeed-actor.Definition.minVelocity)/(actor.Definition.maxVelocity-actor.Definition.minVelocity)+Random(-tuning.ThrowPowerVariance,tuning.ThrowPowerVariance),.1f,1);
                }
            }
            bool release=actor.Combat.Charging&&actor.Combat.Charge>=desiredCharge;
            // Aggression .65 gives a rest of about .62–1.69 s; the .3 floor on the divisor caps it
            // near 3.7 s.
            if(release)rest=Random(.4f,1.1f)/Mathf.Max(.3f,tuning.Aggression);
            CombatCommand command=new CombatCommand{move=move,aim=aim,charge=!release&&rest<=0,release=release,dodge=dodging,ability=ability};
            dodging=ability=false;return command;
        }

        /// <summary>
        /// Tries 12 directions, 30 degrees apart, at 3.2 and 6.4 units, skipping points outside the
        /// arena, points whose path is blocked and points with no clear line to the target. The
        /// score is move length plus .8 times the distance's gap from 7.5, so a point 3.2 away that
        /// ends 9 from the target scores 4.4. Returns zero when no point qualifies.
        /// </summary>
        private Vector3 FindFiringLane(Vector3 from,Vector3 targetPoint)
        {
            float best=float.MaxValue;Vector3 direction=Vector3.zero;
            for(int ring=1;ring<=2;ring++)for(int i=0;i<12;i++)
            {
                float angle=i*Mathf.PI*2/12;
                Vector3 candidate=from+new Vector3(Mathf.Cos(angle),0,Mathf.Sin(angle))*(ring*3.2f);
                if(Mathf.Abs(candidate.x)>actor.Match.Map.HalfSize.x-1.5f||Mathf.Abs(candidate.z)>actor.Match.Map.HalfSize.y-1.6f)continue;
                Vector3 offset=candidate-from;
                if(Physics.SphereCast(from,.48f,offset.normalized,out _,offset.magnitude,1))continue;
                if(Physics.Linecast(candidate,targetPoint,1))continue;
                float score=offset.magnitude+Mathf.Abs(Vector3.Distance(candidate,targetPoint)-7.5f)*.8f;
                if(score<best){best=score;direction=offset.normalized;}
            }
            return direction;
        }
    }
}
