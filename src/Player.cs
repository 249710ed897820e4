/*
 * CharacterMotor moves one character through a CharacterController each tick, and
 * PlayerInputController turns keyboard, mouse or touch input into the CombatCommand stored on the
 * match's player. The motor eases Velocity toward an input-scaled target speed. An active dash
 * replaces that velocity, and a decaying knockback impulse plus a constant downward push are added
 * before Body.Move. GroundVelocity is measured from the distance actually travelled. The input
 * controller rebuilds the command every frame, splitting the touch screen into a move side and an
 * aim side. Setting Automation, or being in a menu, leaves the command alone.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SnowballSquad {

[RequireComponent(typeof(CharacterController))]
public sealed class CharacterMotor:MonoBehaviour{
/// <summary>
/// impulse is knockback that decays in Tick, dashDirection is fixed when a dodge starts, and
/// dashTime counts down the seconds of dash left.
/// </summary>
Vector3 impulse,dashDirection;float dashTime;CharacterActor actor;
public Vector3 Velocity{get;private set;}
public Vector3 GroundVelocity{get;private set;}
public CharacterController Body{get;private set;}
public float DodgeRemaining{get;private set;}
public bool Dodging=>dashTime>0;
public void Initialize(CharacterActor owner){actor=owner;Body=GetComponent<CharacterController>();
 // Initialize must run before Tick or Teleport because Body is assigned here; minMoveDistance 0
 // keeps tiny per-frame moves from being ignored.
 Body.height=1.9f;Body.radius=.43f;Body.center=Vector3.up*.95f;Body.stepOffset=.12f;Body.skinWidth=.035f;Body.minMoveDistance=0;}
/// <summary>Starts a committed dash in the player's movement direction (or the
/// aim direction when standing still), cancelling any charge in progress.</summary>
public bool TryDodge(Vector2 move,Vector3 aim){
 // DodgeRemaining is also the cooldown, so a new dodge is refused until Tick has run it down to
 // zero.
 if(DodgeRemaining>0||!actor.Health.Alive)return false;
 // A squared length of .05 is a stick length of about .22; for example, move (0.1,0.1) has a
 // squared length of .02, so the dash uses the aim direction.
 dashDirection=move.sqrMagnitude>.05f?new Vector3(move.x,0,move.y).normalized:aim.normalized;
 // Falls back to facing when aim is also near zero.
 if(dashDirection.sqrMagnitude<.1f)dashDirection=transform.forward;
 dashTime=actor.Definition.dodgeDuration;DodgeRemaining=actor.Definition.dodgeCooldown;
 actor.Combat.CancelCharge();
 actor.Match.Feedback.Dodge(transform.position,actor.Tint);
 return true;
}
public void Tick(Vector2 input,float dt){
 DodgeRemaining=Mathf.Max(0,DodgeRemaining-dt);
 // For example, input (0.5,0) with movementSpeed 6, multiplier 1 and no charge gives a target of
 // (3,0,0); charging scales it by chargingMovement.
 CharacterDefinition d=actor.Definition;Vector3 target=new Vector3(input.x,0,input.y)*(d.movementSpeed*actor.Powerup.MoveMultiplier*(actor.Combat.Charging?d.chargingMovement:1));
 // Speed changes by at most acceleration*dt per tick, so starts and stops ramp rather than snap.
 Velocity=Vector3.MoveTowards(Velocity,target,d.acceleration*dt);
 Vector3 move=Velocity;
 // The dash overrides the displacement only; Velocity keeps easing underneath and resumes when
 // dashTime runs out.
 if(dashTime>0){move=dashDirection*d.dodgeSpeed;dashTime-=dt;}
 // Dead characters lose their own movement but still receive knockback and the downward push.
 if(!actor.Health.Alive)move=Vector3.zero;
 Vector3 before=transform.position;
 // The constant downward 4 keeps the controller pressed to the ground; nothing moves while Body is
 // disabled.
 if(Body.enabled)Body.Move((move+impulse+Vector3.down*4)*dt);
 // Measured from the real displacement, so a wall hit lowers GroundVelocity; dt 0 yields zero
 // instead of dividing.
 GroundVelocity=dt>0?Vector3.ProjectOnPlane(transform.position-before,Vector3.up)/dt:Vector3.zero;
 // Impulse decays by 24 units per second; from its cap of 12 it is gone in half a second.
 impulse=Vector3.MoveTowards(impulse,Vector3.zero,24*dt);
}
/// <summary>
/// Height is dropped so knockback stays horizontal, and stacked hits are capped at a magnitude of
/// 12.
/// </summary>
public void Knockback(Vector3 direction,float force){direction.y=0;impulse+=direction.normalized*force;impulse=Vector3.ClampMagnitude(impulse,12);}
/// <summary>
/// The controller is disabled around the write so the new position sticks, and all motion, dash and
/// cooldown state is zeroed.
/// </summary>
public void Teleport(Vector3 position){Body.enabled=false;transform.position=position;Body.enabled=true;GroundVelocity=Velocity=impulse=Vector3.zero;dashTime=DodgeRemaining=0;}
/// <summary>Follows an authoritative online transform while retaining visual
/// velocity for the animator; this instance is a remote puppet, not a second
/// physics authority.</summary>
public void SetOnlinePosition(Vector3 position,float dodge){var previous=transform.position;Body.enabled=false;transform.position=position;GroundVelocity=Vector3.ProjectOnPlane(position-previous,Vector3.up)/Mathf.Max(.001f,Time.deltaTime);Velocity=GroundVelocity;DodgeRemaining=dodge;}
}

public sealed class PlayerInputController:MonoBehaviour{
/// <summary>
/// A finger id of -1 means no finger is tracked; aim persists across frames so a released stick
/// keeps the last direction.
/// </summary>
MatchManager match;int moveFinger=-1,aimFinger=-1;Vector2 aimOrigin;bool charge;Vector3 aim=Vector3.forward;
public bool Automation{get;set;}
public Vector2 MoveOrigin{get;private set;}
public Vector2 MoveTouch{get;private set;}
public bool MovingTouch=>moveFinger>=0;
public bool AimingTouch=>aimFinger>=0;
/// <summary>
/// Turning off mouse simulation stops touches from also driving the mouse branch.
/// </summary>
public void Initialize(MatchManager owner){match=owner;Input.simulateMouseWithTouches=false;}
public static Vector3 SteerTouchAim(Vector3 current,Vector2 drag,float screenHeight,float sensitivity,float dt){
 // The drag picks a direction and the aim turns toward it at a fixed rate;
 // a drag displacement is not itself the turn rate.
 float deadZone=Mathf.Max(6f,screenHeight*.012f)/sensitivity;
 // The dead zone is in pixels scaled by sensitivity; at screen height 1080 and sensitivity 1 it is
 // max(6,12.96)=12.96, so shorter drags keep the current aim.
 if(drag.sqrMagnitude<=deadZone*deadZone)return current;
 Vector3 target=new Vector3(drag.x,0,drag.y).normalized;
 // At sensitivity 1 and dt 1/60 this is 18 degrees per frame; a negative dt is treated as zero.
 float turn=1080f*Mathf.Deg2Rad*sensitivity*Mathf.Max(0,dt);
 return Vector3.RotateTowards(current,target,turn,0).normalized;
}
/// <summary>
/// Sends a command holding only the aim, so movement, charge and release stop together.
/// </summary>
public void Clear(){moveFinger=aimFinger=-1;charge=false;if(match.Player){match.Player.Command=new CombatCommand{aim=aim};match.Player.Combat.CancelCharge();}}
void Update(){
 if(!match||Automation)return;if(match.InMenu)return;
 if(Input.GetKeyDown(KeyCode.Alpha1))match.SwitchTo(0);
 if(Input.GetKeyDown(KeyCode.Alpha2))match.SwitchTo(1);
 if(Input.GetKeyDown(KeyCode.Alpha3))match.SwitchTo(2);
 if(Input.GetKeyDown(KeyCode.Escape)||Input.GetKeyDown(KeyCode.P))match.TogglePause();
 // Returns after a restart so no command is built against the new match this frame.
 if(Input.GetKeyDown(KeyCode.R)&&match.Phase==MatchPhase.Finished){match.Restart();return;}
 if(match.Phase!=MatchPhase.Fighting)return;

 // Starting from the stored command lets dodge and ability flags set on earlier frames accumulate
 // until read elsewhere, while move is rebuilt each frame.
 CombatCommand command=match.Player.Command;command.move=Vector2.zero;
 command.dodge|=Input.GetKeyDown(KeyCode.Space)||Input.GetKeyDown(KeyCode.LeftShift);
 command.ability|=Input.GetKeyDown(KeyCode.E);
 // Touch is used on mobile, or on touch-capable devices while any finger is down or still tracked.
 if(Application.isMobilePlatform||(Input.touchSupported&&(Input.touchCount>0||moveFinger>=0||aimFinger>=0))){UpdateTouch(ref command);}
 else{
  // Clamping to length 1 keeps diagonals from being faster: (1,1) becomes about (.707,.707).
  command.move=Vector2.ClampMagnitude(new Vector2((Input.GetKey(KeyCode.D)||Input.GetKey(KeyCode.RightArrow)?1:0)-(Input.GetKey(KeyCode.A)||Input.GetKey(KeyCode.LeftArrow)?1:0),(Input.GetKey(KeyCode.W)||Input.GetKey(KeyCode.UpArrow)?1:0)-(Input.GetKey(KeyCode.S)||Input.GetKey(KeyCode.DownArrow)?1:0)),1);
  Ray ray=match.Camera.View.ScreenPointToRay(Input.mousePosition);
  // Aim points at where the cursor ray meets a horizontal plane at height .8.
  if(new Plane(Vector3.up,Vector3.up*.8f).Raycast(ray,out float distance)){
   Vector3 point=ray.GetPoint(distance);Vector3 to=point-match.Player.transform.position;to.y=0;
   if(to.sqrMagnitude>.05f)aim=to.normalized;
  }
  // A press that starts over blocking HUD never begins a charge, so its release throws nothing.
  if(Input.GetMouseButtonDown(0)&&!match.Hud.BlocksGameplay(Input.mousePosition))charge=true;
  if(Input.GetMouseButtonUp(0)){command.release|=charge;charge=false;}
 }
 command.aim=aim;command.charge=charge;
 match.Player.Command=command;
}
/// <summary>
/// Touches left of 43% of screen width start the move stick, and touches right of it start aiming
/// and charging; each side tracks one finger.
/// </summary>
void UpdateTouch(ref CombatCommand command){
 // Complete final touch sets on every frame, including frames where no finger
 // remains.
 bool movementSeen=false,aimSeen=false;
 for(int index=0;index<Input.touchCount;index++){
  Touch touch=Input.GetTouch(index);Vector2 pos=touch.position;
  if(touch.phase==TouchPhase.Began){
   // Touches that begin on blocking HUD are never tracked.
   if(match.Hud.BlocksGameplay(pos))continue;
   if(pos.x<Screen.width*.43f&&moveFinger<0){moveFinger=touch.fingerId;MoveOrigin=pos;MoveTouch=pos;}
   else if(pos.x>Screen.width*.43f&&aimFinger<0){aimFinger=touch.fingerId;aimOrigin=pos;charge=true;}
  }
  bool ended=touch.phase==TouchPhase.Ended||touch.phase==TouchPhase.Canceled;
  // Move is the drag divided by 10.5% of screen height; at height 1000 and sensitivity 1, a 52.5
  // px drag gives magnitude .5.
  if(touch.fingerId==moveFinger){movementSeen=true;MoveTouch=pos;if(ended)moveFinger=-1;else command.move=Vector2.ClampMagnitude((pos-MoveOrigin)*GamePreferences.MoveSensitivity/(Screen.height*.105f),1);}
  if(touch.fingerId==aimFinger){aimSeen=true;
   Vector2 drag=pos-aimOrigin;
   aim=SteerTouchAim(aim,drag,Screen.height,GamePreferences.AimSensitivity,Time.unscaledDeltaTime);
   // Only an Ended touch throws; a Canceled touch drops the charge without releasing.
   if(ended){command.release=touch.phase==TouchPhase.Ended;aimFinger=-1;charge=false;}
  }
 }
 // A tracked finger missing from this frame's touches is forgotten.
 if(!movementSeen)moveFinger=-1;
 // An aim finger that vanished without an Ended phase cancels the charge and suppresses any throw.
 if(!aimSeen&&aimFinger>=0){aimFinger=-1;charge=false;command.release=false;}
}
/// <summary>
/// Losing focus or being paused clears held input and pauses the match, except under automation.
/// </summary>
void OnApplicationFocus(bool focus){if(!focus&&match&&!Automation){Clear();match.Pause();}}
void OnApplicationPause(bool paused){if(paused&&match&&!Automation){Clear();match.Pause();}}
}}
