/*
 * Builds and animates a character's look: a rigged model when one loads, otherwise a procedural
 * body, plus a ground shade, a team ring and aim guides for the local player. LateUpdate turns the
 * rig toward the aim and poses it from speed, charge and short hit and throw timers, then squashes
 * it once eliminated. Throw, Hit, Eliminate and ResetVisual only set that state.
 * SetOnlineCharacter swaps the rigged model at runtime.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SnowballSquad
{
    public sealed class CharacterVisual : MonoBehaviour
    {
        private CharacterActor actor;
        private Transform rig,body,arm,leftFoot,rightFoot,heldBall;
        private LineRenderer ring,aimLine,landingZone,directionArrow;
        private float hitTime,throwTime,gait;
        private bool eliminated;
        private SkinnedPipVisual imported;

        public void Initialize(CharacterActor owner)
        {
            actor=owner;
            rig=new GameObject("Animated visual").transform;rig.SetParent(transform,false);
            Material coat=owner.Team==0?WorldArt.PlayerCoat:WorldArt.Coral;
            Material shade=owner.Team==0?WorldArt.PlayerSeams:WorldArt.CoralShade;
            // Only team 0 characters whose names start with MOSS or FERN get those models; every
            // other character uses the Pip model.
            string importedPath=owner.Team==0&&owner.name.StartsWith("MOSS")?"Moss/MossRigged":owner.Team==0&&owner.name.StartsWith("FERN")?"Fern/FernRigged":"Pip/PipRigged";
            imported=SkinnedPipVisual.Create(rig,coat,importedPath);
            if(imported)heldBall=imported.HeldBall;
            else PipModel.Build(rig,coat,shade,out body,out arm,out leftFoot,out rightFoot,out heldBall);
            WorldArt.GroundShade(transform,new Vector3(0,.025f,0),1.6f);
            ring=WorldArt.Ring("Team marker",transform,Vector3.up*.03f,.67f,owner.Tint,.065f,40);
            GameObject lineObject=new GameObject("Partial trajectory");lineObject.transform.SetParent(transform,false);
            aimLine=lineObject.AddComponent<LineRenderer>();aimLine.sharedMaterial=WorldArt.Trail;aimLine.positionCount=9;
            aimLine.startWidth=.11f;aimLine.endWidth=.035f;aimLine.startColor=new Color(.025f,.37f,.40f,1);aimLine.endColor=new Color(.025f,.37f,.40f,.4f);
            aimLine.shadowCastingMode=ShadowCastingMode.Off;
            landingZone=WorldArt.Ring("Approximate landing zone",transform,Vector3.up*.04f,.95f,new Color(.03f,.39f,.43f,.65f),.065f,40);
            GameObject arrowObject=new GameObject("Ground aim arrow");arrowObject.transform.SetParent(transform,false);
            directionArrow=arrowObject.AddComponent<LineRenderer>();directionArrow.sharedMaterial=WorldArt.Trail;directionArrow.positionCount=5;
            directionArrow.startWidth=directionArrow.endWidth=.09f;
            directionArrow.startColor=directionArrow.endColor=new Color(.025f,.37f,.40f,.85f);
            directionArrow.shadowCastingMode=ShadowCastingMode.Off;
        }

        private void LateUpdate()
        {
            if(!actor)return;
            // A zero delta while paused freezes the timers, the gait and the smoothing.
            float dt=actor.Match.Phase==MatchPhase.Paused?0:Time.deltaTime;
            hitTime=Mathf.Max(0,hitTime-dt);throwTime=Mathf.Max(0,throwTime-dt);
            // dt*speed is the distance travelled, so the gait phase advances 2.8 radians per unit
            // and steps quicken with movement.
            float speed=actor.Motor.GroundVelocity.magnitude;gait+=dt*speed*2.8f;
            Quaternion targetRotation=Quaternion.LookRotation(actor.Combat.Aim);
            // The factor 1-exp(-18dt) turns the rig at the same rate at any frame rate.
            rig.localRotation=Quaternion.Slerp(rig.localRotation,targetRotation,1-Mathf.Exp(-18*dt));
            float charge=actor.Combat.Charge;
            // Bob height caps at .075, reached at speed 6.25.
            float step=Mathf.Abs(Mathf.Sin(gait))*Mathf.Min(speed*.012f,.075f);
            if(imported)imported.Pose(gait,speed,charge,throwTime,hitTime,eliminated,rig.InverseTransformDirection(actor.Motor.GroundVelocity));
            else
            {
                body.localPosition=new Vector3(0,step,0);
                body.localRotation=Quaternion.Euler(hitTime>0?-17:-charge*13+throwTime*75,0,charge*-9);
                // Full charge winds the arm back 115 degrees; the .22 s throw timer starts by
                // swinging it forward 61.6 degrees (.22×280).
                arm.localRotation=Quaternion.Euler(-charge*115+throwTime*280,0,-charge*18);
                // Stride is speed×.045, capped at .18 from speed 4 on, and the two feet move in
                // opposite phase.
                leftFoot.localPosition=new Vector3(-.24f,.23f+Mathf.Max(0,Mathf.Sin(gait))*.1f,.07f+Mathf.Sin(gait)*Mathf.Min(speed*.045f,.18f));
                rightFoot.localPosition=new Vector3(.24f,.23f+Mathf.Max(0,-Mathf.Sin(gait))*.1f,.07f-Mathf.Sin(gait)*Mathf.Min(speed*.045f,.18f));
            }
            heldBall.gameObject.SetActive(actor.Combat.Charging);
            heldBall.localScale=Vector3.one*Mathf.Lerp(.24f,.5f,charge);
            ring.startWidth=ring.endWidth=actor.Motor.Dodging?.15f:.065f;
            // Guides appear only for the match's player while fighting and not eliminated, and the
            // landing ring also needs an active charge.
            bool showGuides=actor==actor.Match.Player&&!eliminated&&actor.Match.Phase==MatchPhase.Fighting;
            aimLine.enabled=showGuides;directionArrow.enabled=showGuides;landingZone.enabled=showGuides&&actor.Combat.Charging;
            if(aimLine.enabled)
            {
                Vector3 velocity=Ballistics.Launch(actor.Combat.Aim,actor.Combat.Charging?charge:.2f,actor.Definition);
                // Nine samples .0225 s apart cover the first .18 s of flight, so the line shows
                // only the start of the arc; without a charge the preview uses charge .2.
                for(int i=0;i<9;i++)aimLine.SetPosition(i,Ballistics.Position(actor.Combat.Muzzle,velocity,actor.Definition.gravity,i*.0225f));
                Vector3 forward=actor.Combat.Aim,side=Vector3.Cross(forward,Vector3.up);
                Vector3 root=transform.position+Vector3.up*.045f,tip=root+forward*2.7f;
                directionArrow.SetPosition(0,root+forward*.85f);directionArrow.SetPosition(1,tip);
                directionArrow.SetPosition(2,tip-forward*.55f+side*.34f);directionArrow.SetPosition(3,tip);
                directionArrow.SetPosition(4,tip-forward*.55f-side*.34f);
                // The range is snapped to the nearest multiple of 1.5, e.g. 7.1 becomes 7.5, so
                // the ring moves in steps.
                float estimatedRange=Mathf.Round(Ballistics.GroundRange(charge,actor.Definition,1.12f)/1.5f)*1.5f;
                Vector3 predicted=root+forward*(estimatedRange+.52f);
                landingZone.transform.position=predicted;
                // The ring is also hidden when its point falls within .2 of the arena edge.
                landingZone.enabled&=Mathf.Abs(predicted.x)<actor.Match.Map.HalfSize.x-.2f&&Mathf.Abs(predicted.z)<actor.Match.Map.HalfSize.y-.2f;
            }
            if(eliminated)
            {
                rig.localScale=Vector3.Lerp(rig.localScale,new Vector3(1.15f,.42f,1.15f),dt*8);
                // body stays null with a rigged model, hence the check.
                if(body)body.localRotation=Quaternion.Euler(0,0,35);
            }
            else rig.localScale=hitTime>0?new Vector3(1.08f,.89f,1.08f):Vector3.one;
        }

        public void Throw()=>throwTime=.22f;
        public void SetOnlineCharacter(int index,int skin=0,int pack=0)
        {
            // Deactivating first hides the old model at once, since Object.Destroy takes effect
            // only later in the frame.
            if(imported){imported.gameObject.SetActive(false);Object.Destroy(imported.gameObject);}
            string[] paths={"Pip/PipRigged","Moss/MossRigged","Fern/FernRigged"};
            imported=SkinnedPipVisual.Create(rig,actor.Team==0?WorldArt.PlayerCoat:WorldArt.Coral,paths[Mathf.Clamp(index,0,2)]);
            heldBall=imported.HeldBall;
            Color[] fallback={new Color(.06f,.61f,.60f),new Color(.24f,.31f,.17f),new Color(.44f,.22f,.42f)};
            // A positive skin picks an economy colour clamped to index 0–3; otherwise the colour
            // follows the character index.
            imported.SetOnlineTint(skin>0?PlayerEconomy.Colors[Mathf.Clamp(skin,0,3)]:fallback[Mathf.Clamp(index,0,2)]);
            imported.SetOnlinePack(pack);
        }
        public void Hit()=>hitTime=.16f;

        public void ResetOfflineRival()
        {
            SetOnlineCharacter(0,0,0);
            imported.SetOnlineTint(WorldArt.Coral.color);
        }
        public void Eliminate()
        {
            eliminated=true;aimLine.enabled=false;
        }

        public void ResetVisual()
        {
            eliminated=false;hitTime=throwTime=0;rig.localScale=Vector3.one;
        }
    }
}
