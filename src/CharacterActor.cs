/*
 * Builds a character from its definition by adding health, movement, throwing, ability, visual and
 * power-up components, then steps them each frame from a CombatCommand. Simulate applies the
 * command's actions only while the character is alive. Hit turns accepted damage into knockback
 * and match feedback, and ResetActor restores a fresh round state.
 */
using UnityEngine;

namespace SnowballSquad
{
    public sealed class CharacterActor : MonoBehaviour
    {
        public CharacterDefinition Definition { get; private set; }
        public CharacterMotor Motor { get; private set; }
        public ThrowController Combat { get; private set; }
        public HealthComponent Health { get; private set; }
        public AbilityController Ability { get; private set; }
        public CharacterVisual Visual { get; private set; }
        public PowerupBuff Powerup { get; private set; }
        public CombatCommand Command;
        public MatchManager Match { get; private set; }
        public Color Tint { get; private set; }
        public int Team { get; private set; }

        public void Initialize(MatchManager match,CharacterDefinition definition,int team,Color tint)
        {
            Match=match; Definition=definition; Team=team; Tint=tint;
            // AbilityController's overlap mask includes layer 8, so characters on it block wall
            // placement.
            gameObject.layer=8;
            Health=gameObject.AddComponent<HealthComponent>();
            Health.ResetHealth(definition.maxHealth);
            gameObject.AddComponent<CharacterController>();
            Motor=gameObject.AddComponent<CharacterMotor>(); Motor.Initialize(this);
            Combat=gameObject.AddComponent<ThrowController>(); Combat.Initialize(this);
            Ability=gameObject.AddComponent<AbilityController>(); Ability.Initialize(this);
            Visual=gameObject.AddComponent<CharacterVisual>(); Visual.Initialize(this);
            Powerup=gameObject.AddComponent<PowerupBuff>();
            Health.Eliminated+=()=>{Combat.CancelCharge();Motor.Body.enabled=false;Visual.Eliminate();};
        }

        public void Simulate(float dt)
        {
            // Power-up timers run only while alive; any buff is dropped once the character is
            // eliminated.
            if(Health.Alive)Powerup.Tick(dt);else Powerup.Clear();
            if(Health.Alive)
            {
                if(Command.dodge)Motor.TryDodge(Command.move,Command.aim);
                if(Command.ability)Ability.TryUse();
                Combat.Tick(Command,dt);
            }
            // The motor still ticks with zero input while the character is dead, and the ability
            // cooldown keeps counting.
            Motor.Tick(Health.Alive?Vector2.ClampMagnitude(Command.move,1):Vector2.zero,dt);
            Ability.Tick(dt);
            // Ability, dodge and release are one-shot flags cleared here so each command fires
            // them once; move, aim and charge persist until overwritten.
            Command.ability=Command.dodge=Command.release=false;
        }
        public void Hit(float damage,Vector3 direction,float power)
        {
            // Incoming damage is scaled by the power-up multiplier; if ApplyDamage returns false,
            // no knockback, flash or feedback follows.
            if(!Health.ApplyDamage(damage*Powerup.DamageMultiplier))return;
            // Knockback grows with power: 0 gives 3, 0.5 gives 5.5 and 1 gives 8.
            Motor.Knockback(direction,Mathf.Lerp(3,8,power));Visual.Hit();
            Match.Feedback.Hit(transform.position+Vector3.up,power,Tint,Team==0);
        }
        public void ResetActor(Vector3 position)
        {
            Powerup.Clear();
            Health.ResetHealth(Definition.maxHealth);Motor.Teleport(position);
            // The default aim faces +Z for team 0 and -Z for every other team.
            Combat.ResetCombat();Ability.ResetCooldown();Command=new CombatCommand{aim=Team==0?Vector3.forward:Vector3.back};
            Visual.ResetVisual();
        }
    }
}
