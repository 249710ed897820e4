/*
 * Checks movement, projectiles, dodge, snow walls, pickups, the AI and arena layout inside real
 * matches started through Start and menu presses. Duel is the common entry: it starts a solo duel,
 * runs 200 frames into the fight, turns the bot off and teleports both characters, so the asserts
 * can use exact world coordinates. With automation on, each test drives the player by writing
 * CombatCommand values and advancing frames. Throw and Wall are the two command sequences the
 * tests reuse, and Player and Rival read the match's current characters each time instead of
 * caching them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>Walking, throws and hits, dodge, snow walls, powerups, the AI and the arenas, in matches started from the menus.</summary>
    public sealed class PhysicsTests : Game
    {
        CharacterActor Player => Match.Player;
        CharacterActor Rival => Match.Opponent;
        /// <summary>
        /// A spot away from the action, for a rival that has to stay out of the way.
        /// </summary>
        static readonly Vector3 Behind = new Vector3(9, 0, 6);

        /// <summary>A solo duel on this arena, fighting, the bot idle and the player's commands set by the test.</summary>
        void Duel(Vector3 player, Vector3 rival, int arena = 0)
        {
            Start();
            Press("SOLO PLAY");
            Press(ArenaDefinition.All[arena].Name);
            Press("DUEL  >");
            // 200 frames carry the match through its countdown, and the assert stops the test at
            // once if the fight has not started.
            Frames(200);
            Assert.Equal(MatchPhase.Fighting, Match.Phase);
            Match.InputController.Automation = true;
            // With the bot off, the rival moves only when a test teleports it.
            Match.Bot.Enabled = false;
            Player.Motor.Teleport(player);
            Rival.Motor.Teleport(rival);
        }

        /// <summary>
        /// Charges for the given number of frames, then releases, so frames sets how long the
        /// charge builds; two more frames let the ball leave.
        /// </summary>
        void Throw(Vector3 aim, int frames)
        {
            Player.Command = new CombatCommand { aim = aim, charge = true };
            Frames(frames);
            Player.Command = new CombatCommand { aim = aim, release = true };
            Frames(2);
        }

        /// <summary>Faces aim, then presses E (the wall goes where the character faced the step before).</summary>
        void Wall(Vector3 aim)
        {
            Player.Command = new CombatCommand { aim = aim };
            Frames(2);
            Player.Command = new CombatCommand { aim = aim, ability = true };
            Frames(2);
        }

        [Fact]
        public void WalkRunsAtSpeedSlowerWhileChargingOnTheGroundUpToTheIceWall()
        {
            Duel(new Vector3(-2, 0, -1.2f), Behind);
            Player.Command = new CombatCommand { move = Vector2.right, aim = Vector3.right };
            Frames(30);
            // After 30 frames the walk is at full speed: ground velocity x equals movementSpeed to
            // one decimal place.
            Assert.Equal(Player.Definition.movementSpeed, Player.Motor.GroundVelocity.x, 1);
            Assert.InRange(Player.transform.position.y, 0, .05f);
            // Setting charge on the current command keeps the move, and speed drops to
            // movementSpeed times chargingMovement.
            Player.Command.charge = true;
            Frames(30);
            Assert.Equal(Player.Definition.movementSpeed * Player.Definition.chargingMovement, Player.Motor.GroundVelocity.x, 1);
            Frames(60);
            // The ice wall's west face is at x 4.2; the capsule (radius .43) stops a skin short of it.
            Assert.InRange(Player.transform.position.x, 3.7f, 3.77f);
            // The height stays within .05 of the ground, so running into the wall never lifts the
            // capsule.
            Assert.InRange(Player.transform.position.y, 0, .05f);
        }

        [Fact]
        public void ThrowFliesOnItsArcLandsInThePoolAndHitsTheRivalByCharge()
        {
            Duel(new Vector3(0, 0, -3), new Vector3(0, 0, 3));
            // The first throw aims sideways, away from the rival, with a 10-frame charge, so it
            // falls short and lands.
            Throw(Vector3.left, 10);
            var ball = Match.Projectiles.Items.Single(p => p.Active);
            // Start point and launch velocity are captured right after release, to check the
            // flight against Ballistics.
            Vector3 from = ball.transform.position, velocity = ball.Velocity;
            Frames(6);
            // Six frames at 60 per second are .1 s, so the ball must be within .01 of
            // Ballistics.Position at that time under the thrower's gravity.
            Assert.True((ball.transform.position - Ballistics.Position(from, velocity, Player.Definition.gravity, .1f)).magnitude < .01f);
            Frames(60);
            // It met the ground (at y 0) rather than falling out of the world.
            Assert.False(ball.Active);
            Assert.InRange(ball.transform.position.y, 0, .5f);

            // A 30-frame charge aimed at the rival 6 units ahead hits, and the damage must fall
            // between Ballistics.Damage at charge .36 and at .4.
            Throw(Vector3.forward, 30);
            Frames(60);
            Assert.InRange(100 - Rival.Health.Current, Ballistics.Damage(.36f, Player.Definition), Ballistics.Damage(.4f, Player.Definition));
            // The hit pushes the rival back from z 3 to beyond 3.3.
            Assert.True(Rival.transform.position.z > 3.3f);
            Assert.Equal(1, Match.PlayerHits);
            Assert.Equal(100, Player.Health.Current);
            // Both balls have landed or hit, so none is left in flight.
            Assert.DoesNotContain(Match.Projectiles.Items, p => p.Active);
        }

        [Fact]
        public void DodgeDashesAboutThreeUnitsCancelsTheChargeAndWaitsForItsCooldown()
        {
            Duel(new Vector3(0, 0, -3), Behind);
            Player.Command = new CombatCommand { aim = Vector3.forward, charge = true };
            Frames(20);
            // The dodge starts while the charge is still held, and two frames later the charge is
            // gone.
            Player.Command.dodge = true;
            Frames(2);
            Assert.False(Player.Combat.Charging);
            Player.Command = new CombatCommand { aim = Vector3.forward };
            Frames(30);
            // z + 3 is the distance from the start at z -3, so the first dash covers 2.7 to 3.3.
            Assert.InRange(Player.transform.position.z + 3, 2.7f, 3.3f);
            Player.Command.dodge = true;
            Frames(30);
            // A second dodge during the cooldown is ignored and the player stays put.
            Assert.InRange(Player.transform.position.z + 3, 2.7f, 3.3f);
            Frames(150);
            Player.Command.dodge = true;
            Frames(30);
            // By the end of the next 180 frames the cooldown has passed and a second dash has
            // added about 3 more, reaching 5.5 to 6.5.
            Assert.InRange(Player.transform.position.z + 3, 5.5f, 6.5f);
        }

        [Fact]
        public void SnowWallRisesInFrontBlocksWalkingAndSnowballsThenMelts()
        {
            Duel(new Vector3(0, 0, -3), new Vector3(0, 0, 3));
            Wall(Vector3.forward);
            // 1.65 ahead, .6 deep: its near face is at z -1.65.
            Assert.True(Physics.Raycast(new Vector3(0, 1, -3), Vector3.forward, out var face, 3, 1));
            Assert.Equal(-1.65f, face.point.z, 2);
            Player.Command = new CombatCommand { aim = Vector3.forward, move = Vector2.up };
            Frames(40);
            // Walking into the wall stops the capsule near z -2.08, the face at -1.65 minus the
            // .43 radius.
            Assert.InRange(Player.transform.position.z, -2.13f, -2.07f);
            Player.Motor.Teleport(new Vector3(0, 0, -3));
            // A full 30-frame throw from behind the wall must not reach the rival.
            Throw(Vector3.forward, 30);
            Frames(60);
            Assert.Equal(100, Rival.Health.Current);
            Assert.Equal(0, Match.PlayerHits);
            // After 150 more frames the wall has melted and the ray passes through.
            Frames(150);
            Assert.False(Physics.Raycast(new Vector3(0, 1, -3), Vector3.forward, 3, 1));
        }

        [Fact]
        public void SnowWallIsRefusedInsideACharacterOnSceneryAndOutsideTheBounds()
        {
            // The rival stands at z -1.35, exactly where a wall 1.65 ahead of a player at z -3
            // would rise.
            Duel(new Vector3(0, 0, -3), new Vector3(0, 0, -1.35f));
            void Refused(Vector3 at, Vector3 aim)
            {
                Player.Motor.Teleport(at);
                Wall(aim);
                // A refused wall starts no cooldown, so Ability.Remaining stays 0 and no wall
                // object exists.
                Assert.Equal(0, Player.Ability.Remaining);
                Assert.False(GameObject.Find("Temporary snow wall"));
            }
            Refused(new Vector3(0, 0, -3), Vector3.forward);
            // At x 3.4 facing east, the wall would reach into the ice wall scenery; at x 10 it
            // would fall outside this arena's bounds.
            Refused(new Vector3(3.4f, 0, -1.2f), Vector3.right);
            Refused(new Vector3(10, 0, 3), Vector3.right);
            // Clear of all three, it stands.
            Player.Motor.Teleport(new Vector3(0, 0, -3));
            // Facing back from z -3 puts it near z -4.65, clear of all three, and the refused
            // attempts left the ability ready.
            Wall(Vector3.back);
            Assert.True(GameObject.Find("Temporary snow wall"));
            // A larger arena's bounds are its own.
            Duel(new Vector3(12, 0, -3), Behind, 4);
            Wall(Vector3.right);
            Assert.True(GameObject.Find("Temporary snow wall"));
        }

        [Fact]
        public void CharactersCannotPassWallsBoundariesOrEachOther()
        {
            // The rival stands 3 units east on the same line.
            Duel(new Vector3(0, 0, -3), new Vector3(3, 0, -3));
            Wall(Vector3.forward);
            // A dash (17 units a second) straight into the wall stops at its face.
            Player.Command = new CombatCommand { aim = Vector3.forward, dodge = true };
            Frames(20);
            // The 20-frame dash ends at the same -2.07 to -2.13 stop as walking.
            Assert.InRange(Player.transform.position.z, -2.13f, -2.07f);
            Player.Motor.Teleport(new Vector3(0, 0, -3));
            Player.Command = new CombatCommand { aim = Vector3.right, move = Vector2.right };
            Frames(40);
            // Walking east into the rival stops .86 to .95 apart, about two .43 radii, and the
            // rival is not pushed: its x stays 3.
            Assert.InRange(Rival.transform.position.x - Player.transform.position.x, .86f, .95f);
            Assert.Equal(3, Rival.transform.position.x, 3);
            Player.Motor.Teleport(new Vector3(0, 0, -6));
            Player.Command = new CombatCommand { aim = Vector3.back, move = Vector2.down };
            // Walking south from z -6 for 90 frames reaches the boundary; -9 plus the .43 radius
            // is -8.57, inside the asserted range.
            Frames(90);
            // The south boundary's inner face is at z -9.
            Assert.InRange(Player.transform.position.z, -8.6f, -8.5f);
        }

        [Fact]
        public void CoverStopsASnowballAimedThroughIt()
        {
            // Both stand at z -1.2 on either side of the ice wall's x 4.2 face, so a 40-frame
            // throw straight east must stop against it.
            Duel(new Vector3(2, 0, -1.2f), new Vector3(7, 0, -1.2f));
            Throw(Vector3.right, 40);
            Frames(80);
            Assert.Equal(100, Rival.Health.Current);
            Assert.Equal(0, Match.PlayerHits);
            Assert.DoesNotContain(Match.Projectiles.Items, p => p.Active);
        }

        [Fact]
        public void SnowballPassesItsThrowerAndHitsARivalInsideTheMuzzleGap()
        {
            // The rival is only .9 ahead, inside the gap before a ball clears its thrower, yet the
            // 5-frame throw still hits it and not the thrower.
            Duel(new Vector3(0, 0, -3), new Vector3(0, 0, -2.1f));
            Throw(Vector3.forward, 5);
            Assert.True(Rival.Health.Current < 100);
            Assert.Equal(100, Player.Health.Current);
            Assert.Equal(1, Match.PlayerHits);
        }

        /// <summary>
        /// Finds the one active pickup child named after a PowerupBuff; Single throws if none or
        /// more than one is active.
        /// </summary>
        Vector3 Beacon() => Match.Pickups.transform.Cast<Transform>().Single(t => t.gameObject.activeSelf && PowerupBuff.Names.Contains(t.name)).position;

        [Fact]
        public void PowerupSpawnsClearAndTheNearestLivingCharacterCollectsIt()
        {
            Duel(new Vector3(0, 0, -3), Behind);
            // Ten respawns sample the spawn rule: each beacon needs ground at y 0 below it and
            // must be at least 3 units (squared, 9) from both characters.
            for (int i = 0; i < 10; i++)
            {
                Match.Pickups.Clear();
                Assert.True(Match.Pickups.Spawn());
                Vector3 p = Beacon();
                Assert.True(Physics.Raycast(p + Vector3.up * 3, Vector3.down, out var ground, 4, 1));
                Assert.Equal(0, ground.point.y, 3);
                Assert.True((p - Player.transform.position).sqrMagnitude >= 9 && (p - Rival.transform.position).sqrMagnitude >= 9);
            }
            Vector3 at = Beacon();
            // The player is .5 from the beacon and the rival .8, so one frame later the nearer
            // player takes it: the pickup is gone and only the player is buffed.
            Player.Motor.Teleport(at + Vector3.right * .5f);
            Rival.Motor.Teleport(at + Vector3.left * .8f);
            Frames(1);
            Assert.Equal(0, Match.Pickups.Count);
            Assert.False(Rival.Powerup.Active);
            var buff = Player.Powerup;
            // Any of the three multipliers changing in the buffed direction counts as an active
            // buff.
            Assert.True(buff.Active && (buff.MoveMultiplier > 1 || buff.DamageMultiplier < 1 || buff.ChargeMultiplier > 1));
        }

        [Fact]
        public void ThreeBotsAgainstThreeFinishTheirCampaignBattle()
        {
            Start();
            // Level index 5 is marked complete before battle 07 is pressed.
            LocalProgress.Complete(5, 3);
            Press("PLAY CAMPAIGN    >");
            Press("07  \nThe third mitten");
            Press("START BATTLE   >");
            Match.InputController.Automation = true;
            CharacterActor watched = null; EnemyAI ai = null;
            // For up to 7000 frames, the player is driven by its own EnemyAI aimed at the current
            // rival; a fresh AI, seeded with 70 plus the frame index, is built whenever
            // Match.Player becomes a different character.
            for (int i = 0; i < 7000 && Match.Phase != MatchPhase.Finished; i++)
            {
                if (watched != Player) { watched = Player; ai = new EnemyAI(watched, Rival, new EnemyAI.Tuning(), 70 + i); }
                ai.SetTarget(Rival);
                // Commands are set only while fighting, and the AI ticks 1/60 s per frame.
                if (Match.Phase == MatchPhase.Fighting) Player.Command = ai.Tick(1f / 60);
                Frames(1);
            }
            Assert.Equal(MatchPhase.Finished, Match.Phase);
            // Remaining above 0 means a side was wiped out before the clock ran out.
            Assert.True(Match.Remaining > 0);
            Assert.True(Match.Living(0) == 0 || Match.Living(1) == 0);
            Assert.True(Match.PlayerHits > 0 && Match.BotHits > 0);
        }

        [Fact]
        public void EveryArenaHasSolidGroundClosedBoundariesAndClearSpawns()
        {
            for (int arena = 0; arena < ArenaDefinition.All.Length; arena++)
            {
                Start();
                Press("SOLO PLAY");
                Press(ArenaDefinition.All[arena].Name);
                Press("DUEL  >");
                Vector2 half = Match.Map.HalfSize;
                foreach (var actor in new[] { Player, Rival })
                {
                    Vector3 p = actor.transform.position;
                    // No solid collider on layer mask 1 lies within .4 of the point .5 above each
                    // spawn.
                    Assert.False(Physics.CheckSphere(p + Vector3.up * .5f, .4f, 1));
                    Assert.True(Physics.Raycast(p + Vector3.up, Vector3.down, out var ground, 2, 1));
                    Assert.Equal(0, ground.point.y, 3);
                    // A ray as long as the arena's full width plus 1 must hit something in every
                    // direction, so no side is open; the failure message names the arena and the
                    // direction.
                    foreach (var way in new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back })
                        Assert.True(Physics.Raycast(p + Vector3.up, way, half.x * 2 + 1, 1), ArenaDefinition.All[arena].Name + " open " + way);
                }
                // Walking off the middle eastwards ends inside the map.
                Match.InputController.Automation = true;
                Match.Bot.Enabled = false;
                // 200 frames pass the countdown, then 600 frames of walking east must end between
                // x 0 and half.x, still on the ground.
                Frames(200);
                Player.Command = new CombatCommand { aim = Vector3.right, move = Vector2.right };
                Frames(600);
                Assert.InRange(Player.transform.position.x, 0, half.x);
                Assert.InRange(Player.transform.position.y, 0, .05f);
            }
        }
    }
}
