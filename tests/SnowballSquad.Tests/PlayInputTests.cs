/*
 * Play holds the helpers the three input fixtures share. Duel and FirstBattle reach a fighting
 * match from the menus in 190 frames, while Key, Point and Finger feed keyboard, cursor and touch
 * input through the Input class for the game to read on the next frames. KeyboardMouseTests,
 * SquadTests and TouchTests each start a match, inject input through these helpers, and assert on
 * the match phase, the player's command and combat values, or the labels on screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>A match started from the menus, played by keyboard, mouse and touch.</summary>
    public abstract class Play : Game
    {
        /// <summary>SOLO PLAY, an arena, DUEL, then through the countdown into the fight.</summary>
        protected void Duel(string arena = null, params string[] flags)
        {
            // Start receives the flags, such as --touch-preview; a null arena skips the arena
            // press.
            Start(flags);
            Press("SOLO PLAY");
            if (arena != null) Press(arena);
            Press("DUEL  >");
            // 190 frames cover the countdown, and the assert stops the test here if the fight has
            // not begun.
            Frames(190);
            Assert.Equal(MatchPhase.Fighting, Match.Phase);
        }
        /// <summary>PLAY CAMPAIGN, battle 1 (a rival that never dodges), START BATTLE, into the fight.</summary>
        protected void FirstBattle()
        {
            Start();
            Press("PLAY CAMPAIGN    >");
            Press("01  \nFirst snowfall");
            Press("START BATTLE   >");
            Frames(190);
            Assert.Equal(MatchPhase.Fighting, Match.Phase);
        }
        /// <summary>Packs a full snowball, then, with the rival 3.5 m ahead, aims at it and lets go.</summary>
        protected void ThrowAtCloseRival()
        {
            // Holding for 90 frames packs the charge fully; only then is the rival moved 3.5 ahead
            // along z and the cursor put .8 above its feet, so the release one frame later aims
            // straight at it.
            Input.SetKey(KeyCode.Mouse0, true);
            Frames(90);
            Match.Opponent.Motor.Teleport(At + new Vector3(0, 0, 3.5f));
            Point(Match.Opponent.transform.position + Vector3.up * .8f);
            Frames(1);
            Input.SetKey(KeyCode.Mouse0, false);
        }
        /// <summary>
        /// Holds a key for the given frames, releases it and runs one more frame, so the release is
        /// read before the caller goes on.
        /// </summary>
        protected static void Key(KeyCode key, int frames = 1) { Input.SetKey(key, true); Frames(frames); Input.SetKey(key, false); Frames(1); }
        /// <summary>Puts the cursor over a point of the world, as the match camera shows it.</summary>
        protected void Point(Vector3 world) => Input.mousePosition = Match.Camera.View.WorldToScreenPoint(world);
        /// <summary>
        /// Each call passes a single finger to SetTouches; calling SetTouches with no touches is
        /// how a finger vanishes in the touch tests.
        /// </summary>
        protected static void Finger(int id, float x, float y, TouchPhase phase) => Input.SetTouches(new Touch { fingerId = id, position = new Vector2(x, y), phase = phase });
        protected Vector3 At => Match.Player.transform.position;
    }

    public sealed class KeyboardMouseTests : Play
    {
        [Fact]
        public void WasdAndArrowsMove()
        {
            Duel();
            Vector3 from = At;
            // 30 frames of W must move more than 1 unit toward +z, which is up the screen.
            Key(KeyCode.W, 30);
            Assert.True(At.z > from.z + 1, "W moves up the screen");
            from = At;
            Key(KeyCode.LeftArrow, 30);
            Assert.True(At.x < from.x - 1, "the left arrow moves left");
        }

        [Fact]
        public void CursorAimsOnThrowHeightPlane()
        {
            Duel();
            // The point is 4 units east of the player at height .8; the aim must come out as
            // nearly pure +x, so the cursor is read on that plane.
            Point(At + new Vector3(4, 0, 0) + Vector3.up * (.8f - At.y));
            Frames(2);
            Vector3 aim = Match.Player.Combat.Aim;
            Assert.True(aim.x > .999f, "aims at the point under the cursor on the 0.8 plane, not " + aim);
        }

        [Fact]
        public void HoldingTheButtonChargesAndReleasingThrows()
        {
            Duel();
            Point(At + new Vector3(0, 0, 6));
            // After 30 frames of holding, the charge is above .2 and the charge label and ring
            // hint show; the release then gives exactly one throw within 2 frames.
            Input.SetKey(KeyCode.Mouse0, true);
            Frames(30);
            Assert.True(Match.Player.Combat.Charging);
            Assert.True(Match.Player.Combat.Charge > .2f);
            Assert.Contains(Labels(), l => l.EndsWith("%") && l.Contains("m  /  "));
            Assert.True(Shows("RING = APPROXIMATE GROUND LANDING"));
            Input.SetKey(KeyCode.Mouse0, false);
            Frames(2);
            Assert.Equal(1, Match.PlayerThrows);
            Assert.False(Match.Player.Combat.Charging);
        }

        [Fact]
        public void PressOnHudButtonNeitherChargesNorThrows()
        {
            Duel();
            var dodge = (RectTransform)Find("DODGE\nSPACE").transform;
            // The cursor sits on the centre of the DODGE button, so the press belongs to the HUD
            // and not to the throw.
            Input.mousePosition = dodge.TransformPoint(dodge.rect.center);
            Input.SetKey(KeyCode.Mouse0, true);
            Frames(20);
            Assert.False(Match.Player.Combat.Charging);
            Input.SetKey(KeyCode.Mouse0, false);
            Frames(2);
            Assert.Equal(0, Match.PlayerThrows);
        }

        [Fact]
        public void SpaceOrLeftShiftDodgesAndCoolsDown()
        {
            Duel();
            Key(KeyCode.Space);
            Assert.True(Match.Player.Motor.DodgeRemaining > 0);
            Frames(1);
            // One frame after the dodge, the button shows its remaining seconds and cannot be
            // clicked; after dodgeCooldown times 60 frames plus 5, it reads its SPACE label again.
            Assert.Contains(Labels(), l => l.StartsWith("DODGE\n") && l.EndsWith("s"));
            Assert.False(Find(Labels().First(l => l.StartsWith("DODGE\n"))).IsInteractable());
            Frames(Mathf.CeilToInt(Match.Player.Definition.dodgeCooldown * 60) + 5);
            Assert.Contains("DODGE\nSPACE", Labels());
            Key(KeyCode.LeftShift);
            Assert.True(Match.Player.Motor.DodgeRemaining > 0);
        }

        [Fact]
        public void EBuildsAWallAndCoolsDown()
        {
            Duel();
            Key(KeyCode.E);
            Assert.NotNull(GameObject.Find("Temporary snow wall"));
            Assert.True(Match.Player.Ability.Remaining > 0);
            Assert.Contains(Labels(), l => l.StartsWith("WALL\n") && l.EndsWith("s"));
        }

        [Fact]
        public void EscapeOrPPausesAndResumes()
        {
            Duel();
            // Escape and P each toggle the pause, in either order.
            Key(KeyCode.Escape);
            Assert.Equal(MatchPhase.Paused, Match.Phase);
            Assert.True(Shows("TAKE A BREATHER"));
            Key(KeyCode.P);
            Assert.Equal(MatchPhase.Fighting, Match.Phase);
            Key(KeyCode.P);
            Assert.Equal(MatchPhase.Paused, Match.Phase);
            Key(KeyCode.Escape);
            Assert.Equal(MatchPhase.Fighting, Match.Phase);
        }

        [Fact]
        public void RRestartsOnlyAFinishedMatch()
        {
            Duel();
            // R during the fight changes nothing; once the rival takes 1000 damage the match
            // finishes, and R then restarts it into the countdown with 120 on the clock.
            Key(KeyCode.R);
            Assert.Equal(MatchPhase.Fighting, Match.Phase);
            Match.Opponent.Health.ApplyDamage(1000);
            Frames(2);
            Assert.Equal(MatchPhase.Finished, Match.Phase);
            Key(KeyCode.R);
            Assert.Equal(MatchPhase.Countdown, Match.Phase);
            Assert.Equal(120, Match.Remaining);
        }

        [Fact]
        public void LosingFocusOrSuspendingDropsTheChargeAndPauses()
        {
            Duel();
            Input.SetKey(KeyCode.Mouse0, true);
            Frames(10);
            Assert.True(Match.Player.Combat.Charging);
            // Losing focus pauses and drops the held charge, so releasing the still-held button
            // after resuming must not throw.
            Engine.Focus(false);
            Frames(1);
            Assert.Equal(MatchPhase.Paused, Match.Phase);
            Assert.False(Match.Player.Combat.Charging);
            Engine.Focus(true);
            Press("BACK TO THE FIGHT");
            Input.SetKey(KeyCode.Mouse0, false);
            Frames(3);
            Assert.Equal(0, Match.PlayerThrows);
            // Suspending pauses at once, with no frame in between.
            Engine.Suspend(true);
            Assert.Equal(MatchPhase.Paused, Match.Phase);
        }

        [Fact]
        public void CameraShakesOnHits()
        {
            FirstBattle();
            Transform camera = Match.Camera.View.transform;
            Vector3 still = camera.position;
            ThrowAtCloseRival();
            float shake = 0;
            // The largest distance from the resting position over 20 frames measures the shake; 30
            // frames later the camera must be back exactly at rest.
            for (int i = 0; i < 20; i++) { Frames(1); shake = Mathf.Max(shake, Vector3.Distance(camera.position, still)); }
            Assert.Equal(1, Match.PlayerHits);
            Assert.True(shake > .01f, "the camera shakes on the hit: " + shake);
            Frames(30);
            Assert.Equal(still, camera.position);
        }

        [Fact]
        public void CameraFollowsThePlayerWithinTheMap()
        {
            // Holding D for 90 frames plus 60 of settling moves the camera right by more than 2;
            // after 240 more frames of D its x must stay at or below 24 - 12, with .05 of slack.
            Duel("Frostline Station");
            Transform camera = Match.Camera.View.transform;
            float before = camera.position.x;
            Key(KeyCode.D, 90);
            Frames(60);
            Assert.True(camera.position.x > before + 2, "the camera follows to the right: " + before + " to " + camera.position.x);
            Key(KeyCode.D, 240);
            Frames(120);
            Assert.True(camera.position.x <= 24 - 12 + .05f, "the view stays over the map: " + camera.position.x);
        }
    }
}

namespace SnowballSquad.Tests
{
    public sealed class SquadTests : Play
    {
        /// <summary>Campaign battle 6, the first with a squad, opened from the menus with battles 1-5 won.</summary>
        void Battle6()
        {
            Start();
            // Levels 0 to 4 are each completed with 3 before battle 06 is pressed.
            for (int level = 0; level < 5; level++) LocalProgress.Complete(level, 3);
            Press("PLAY CAMPAIGN    >");
            Press("06  \nBetter together");
            Press("START BATTLE   >");
            Frames(190);
            Assert.Equal(MatchPhase.Fighting, Match.Phase);
        }

        [Fact]
        public void NumberKeysAndSquadCardsSwitchToLivingMembers()
        {
            Battle6();
            // Alpha2 moves control to the second ally, whose card then reads MOSS / YOU; PIP's
            // card switches back, and Alpha1 keeps control on Allies[0].
            Assert.Same(Match.Allies[0], Match.Player);
            Key(KeyCode.Alpha2);
            Assert.Same(Match.Allies[1], Match.Player);
            Assert.Contains("MOSS / YOU", Labels());
            Press("PIP\n100 HP");
            Assert.Same(Match.Allies[0], Match.Player);
            Key(KeyCode.Alpha1);
            Assert.Same(Match.Allies[0], Match.Player);
        }

        [Fact]
        public void FallenMemberCannotBeSwitchedTo()
        {
            Battle6();
            // After the second ally falls, both Alpha2 and its MOSS OUT card leave control with
            // Allies[0].
            Match.Allies[1].Health.ApplyDamage(1000);
            Frames(2);
            Key(KeyCode.Alpha2);
            Assert.Same(Match.Allies[0], Match.Player);
            Press("MOSS\nOUT");
            Assert.Same(Match.Allies[0], Match.Player);
        }
    }
}

namespace SnowballSquad.Tests
{
    public sealed class TouchTests : Play
    {
        [Fact]
        public void LeftFingerIsMoveStickScaledBySensitivity()
        {
            Duel();
            Input.touchSupported = true;
            Finger(0, 300, 300, TouchPhase.Began);
            Frames(1);
            // The finger moves 47.25 px (900 × .105 / 2) right of where it landed, and move.x
            // reads .5; the stick pad centres on the touch-down point at (300, 300).
            Finger(0, 300 + 900 * .105f / 2, 300, TouchPhase.Moved);
            Frames(1);
            Assert.Equal(.5f, Match.Player.Command.move.x, 3);
            var pad = (RectTransform)GameObject.Find("Movement stick").transform;
            Assert.Equal(new Vector3(300, 300), pad.TransformPoint(pad.rect.center));
            float x = At.x;
            Frames(30);
            Assert.True(At.x > x + .5f);
            // Raising MoveSensitivity to 1.5 scales the same offset to .75 without moving the
            // finger.
            GamePreferences.MoveSensitivity = 1.5f;
            Frames(1);
            Assert.Equal(.75f, Match.Player.Command.move.x, 3);
            // Lifting the finger zeroes the move at once.
            Finger(0, 347, 300, TouchPhase.Ended);
            Frames(1);
            Assert.Equal(Vector2.zero, Match.Player.Command.move);
        }

        [Fact]
        public void RightFingerSteersAimAndThrowsOnCleanLift()
        {
            Duel();
            Input.touchSupported = true;
            // A right-side touch starts charging at once; dragging 100 px right for 20 frames
            // turns the aim to +x, and lifting there throws once.
            Finger(1, 1100, 450, TouchPhase.Began);
            Frames(1);
            Assert.True(Match.Player.Command.charge);
            Finger(1, 1200, 450, TouchPhase.Moved);
            Frames(20);
            Assert.True(Match.Player.Combat.Aim.x > .99f, "the drag to the right turns the aim right: " + Match.Player.Combat.Aim);
            Finger(1, 1200, 450, TouchPhase.Ended);
            Frames(2);
            Assert.Equal(1, Match.PlayerThrows);
        }

        [Fact]
        public void CancelledOrVanishedFingerDropsTheChargeWithoutThrowing()
        {
            Duel();
            Input.touchSupported = true;
            Finger(1, 1100, 450, TouchPhase.Began);
            Frames(20);
            Assert.True(Match.Player.Combat.Charging);
            // A cancelled touch and a touch that simply disappears both drop the charge, and
            // neither counts as a throw.
            Finger(1, 1100, 450, TouchPhase.Canceled);
            Frames(2);
            Assert.False(Match.Player.Combat.Charging);
            Finger(2, 1100, 450, TouchPhase.Began);
            Frames(20);
            Assert.True(Match.Player.Combat.Charging);
            Input.SetTouches();
            Frames(2);
            Assert.False(Match.Player.Combat.Charging);
            Assert.Equal(0, Match.PlayerThrows);
        }

        [Fact]
        public void TouchPreviewLayoutButtonsTakeTheirFingers()
        {
            Duel(null, "--touch-preview");
            Assert.True(Shows("LEFT THUMB  MOVE     RIGHT THUMB  DRAG, HOLD, RELEASE"));
            Assert.Contains("DODGE", Labels());
            Input.touchSupported = true;
            // The mobile DODGE button, scaled with the 1280 x 720 reference to 900 high, spans x 1142-1302, y 177-317.
            Finger(1, 1220, 250, TouchPhase.Began);
            Frames(10);
            // The button takes the finger, so no right-thumb charge starts.
            Assert.False(Match.Player.Combat.Charging);
        }
    }
}
