/*
 * Snowballs are drawn from a fixed pool, flown under gravity, and resolved by sphere casts.
 * ProjectilePool builds every projectile inactive up front, and Fire reuses the first idle one.
 * Each Tick sweeps the step a snowball is about to take. The nearest hit either damages a living
 * opponent and is recorded, or plays impact feedback, and the snowball then despawns. Launch also
 * sweeps from the thrower's chest to the spawn point, so point-blank targets are not skipped.
 */
using UnityEngine;

namespace SnowballSquad {
public sealed class SnowballProjectile:MonoBehaviour{
/// <summary>
/// Shared result buffer so casts allocate nothing; at most 24 hits are considered per cast.
/// </summary>
readonly RaycastHit[] hits=new RaycastHit[24];
float power,age;
public bool Active{get;private set;}
public CharacterActor Owner{get;private set;}
public Vector3 Velocity{get;private set;}
TrailRenderer trail;Transform shadow;Renderer underside;MaterialPropertyBlock cosmetic;
public void Initialize(Material snow,Material trailMaterial){
    cosmetic=new MaterialPropertyBlock();
    var snowball=WorldArt.Shape("Snowball blue underside",PrimitiveType.Sphere,transform,Vector3.zero,Vector3.one*.43f,WorldArt.Ice,false);
    // A contrasting snow cap makes the free-flying snowball readable against
    // snow, sky, and impact smoke.
    WorldArt.Shape("Bright snowball crown",PrimitiveType.Sphere,transform,new Vector3(-.025f,.055f,-.015f),Vector3.one*.355f,snow,false);
    snowball.GetComponent<Renderer>().shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
    // The underside renderer receives the per-throw tint through the property block.
    underside=snowball.GetComponent<Renderer>();
    trail=gameObject.AddComponent<TrailRenderer>();trail.sharedMaterial=trailMaterial;trail.startWidth=.24f;trail.endWidth=.045f;
    trail.time=.23f;trail.startColor=new Color(.85f,.98f,1,.8f);trail.endColor=new Color(1,1,1,0);trail.numCornerVertices=2;trail.emitting=false;
    // The shadow makes speed readable when the snowball is above the player/head.
    shadow=WorldArt.Shape("Snowball ground shadow",PrimitiveType.Cylinder,transform.parent,Vector3.zero,new Vector3(.32f,.008f,.32f),WorldArt.Shadow,false).transform;shadow.gameObject.SetActive(false);
    // Projectiles start hidden until Launch activates them.
    gameObject.SetActive(false);
}
public void Launch(CharacterActor owner,Vector3 origin,Vector3 velocity,float charge){
    Owner=owner;power=charge;Velocity=velocity;age=0;transform.position=origin;Active=true;gameObject.SetActive(true);
    trail.Clear();trail.emitting=true;trail.startColor=owner.Team==0?new Color(.025f,.47f,.65f,.9f):new Color(.98f,.34f,.12f,.9f);
    // Equipped throw cosmetics apply only to team 0 in offline matches; other throws keep the
    // defaults.
    bool ownBullet=owner.Team==0&&!owner.Match.Online;
    int bullet=ownBullet?ThrowCosmetics.Equipped(false):0,effect=ownBullet?ThrowCosmetics.Equipped(true):0;
    cosmetic.Clear();
    // The block is cleared each launch so a previous throw's tint does not carry over.
    if(bullet>0){cosmetic.SetColor("_BaseColor",ThrowCosmetics.Tints[bullet]);cosmetic.SetColor("_Color",ThrowCosmetics.Tints[bullet]);}underside.SetPropertyBlock(cosmetic);
    if(effect>0)trail.startColor=ThrowCosmetics.Tints[effect];
    trail.time=effect>0?.30f:.23f;
    // The trail fades to transparent in its own start color.
    trail.endColor=new Color(trail.startColor.r,trail.startColor.g,trail.startColor.b,0);
    // Charge 0 to 1 scales the ball from 1 to 1.5; charge .5 gives 1.25.
    shadow.gameObject.SetActive(true);transform.localScale=Vector3.one*Mathf.Lerp(1f,1.5f,charge);
    // The sweep from 1.12 above the thrower to the spawn point catches targets between them; a hit
    // despawns the ball before its first Tick.
    Vector3 shooter=owner.transform.position+Vector3.up*1.12f;Sweep(shooter,origin-shooter);
}

bool Sweep(Vector3 origin,Vector3 delta){
 // Zero-length steps are skipped because their direction cannot be normalized.
 if(delta.sqrMagnitude<.000001f)return false;
 int count=Physics.SphereCastNonAlloc(origin,.14f,delta.normalized,hits,delta.magnitude,257,QueryTriggerInteraction.Ignore);
 float best=float.MaxValue;int bestIndex=-1;
 // Cast results are not sorted, so this picks the nearest hit that is not the thrower's own
 // controller.
 for(int i=0;i<count;i++){if(hits[i].collider==Owner.Motor.Body)continue;if(hits[i].distance<best){bestIndex=i;best=hits[i].distance;}}
 if(bestIndex<0)return false;RaycastHit hit=hits[bestIndex];
 CharacterActor other=hit.collider.GetComponent<CharacterActor>();
 // Same-team or dead characters fall through to impact feedback only; the ball despawns either
 // way.
 if(other&&other.Team!=Owner.Team&&other.Health.Alive){other.Hit(Ballistics.Damage(power,Owner.Definition),Velocity,power);Owner.Match.RecordHit(Owner);}
 else Owner.Match.Feedback.Impact(hit.point,hit.normal);
 Despawn();return true;
}
public void Tick(float dt){
    if(!Active)return;
    // Gravity is integrated every frame.
    Vector3 delta=Velocity*dt+Vector3.down*(.5f*Owner.Definition.gravity*dt*dt);
    // Sweeping before moving stops a hit ball at its old position instead of inside the target.
    if(Sweep(transform.position,delta))return;
    transform.position+=delta;
    Velocity+=Vector3.down*(Owner.Definition.gravity*dt);
    age+=dt;shadow.position=new Vector3(transform.position.x,.022f,transform.position.z);
    // The projected decal grows as the snowball climbs.
    float altitude=Mathf.Clamp01(transform.position.y/3.0f);float radius=Mathf.Lerp(.28f,.5f,altitude);shadow.localScale=new Vector3(radius,.008f,radius);
    // Balls expire after 4 seconds or once below -0.5.
    if(age>4||transform.position.y<-.5f)Despawn();
}
public void Despawn(){Active=false;trail.emitting=false;shadow.gameObject.SetActive(false);gameObject.SetActive(false);}
}

public sealed class ProjectilePool{
public SnowballProjectile[] Items{get;}
/// <summary>
/// The pool never grows; capacity defaults to 32.
/// </summary>
public ProjectilePool(Transform parent,Material snow,Material trailMaterial,int capacity=32){
    Items=new SnowballProjectile[capacity];
    for(int i=0;i<capacity;i++){var go=new GameObject("Pooled snowball "+i);go.transform.SetParent(parent);Items[i]=go.AddComponent<SnowballProjectile>();Items[i].Initialize(snow,trailMaterial);}
}
public bool Fire(CharacterActor owner,Vector3 position,Vector3 velocity,float power){
    // Returns false when every snowball is in flight, and the throw is dropped.
    for(int i=0;i<Items.Length;i++)if(!Items[i].Active){Items[i].Launch(owner,position,velocity,power);return true;}
    return false;
}
public void Tick(float dt){foreach(var item in Items)if(item.Active)item.Tick(dt);}
/// <summary>
/// Hides every active snowball, along with its trail and shadow.
/// </summary>
public void Clear(){foreach(var item in Items)if(item.Active)item.Despawn();}
}}
