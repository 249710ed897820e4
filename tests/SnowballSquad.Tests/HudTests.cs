/*
 * Drives a local duel or the first campaign battle frame by frame and reads the on-screen labels
 * back to check the HUD: timer, health bars, name tags, countdown overlay, result panel and pause
 * toggles. Each test sets up a match, changes match state directly through Match (damage,
 * teleports) or by pressing labelled buttons, and advances frames so the HUD can catch up. It then
 * compares labels and component values with the live match state, so the expected text is often
 * derived from Match at that moment rather than fixed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SnowballSquad.Tests
{
    public sealed class HudTests : Play
    {
        /// <summary>
        /// Rounds the remaining seconds up before splitting them into minutes and two-digit
        /// seconds, so 75.3 becomes 76 and reads "1:16"; the HUD label must use the same rounding
        /// for the comparison to hold.
        /// </summary>
        static string Clock(float remaining) { int t = Mathf.CeilToInt(remaining); return t / 60 + ":" + (t % 60).ToString("00"); }

        [Fact]
        public void TimerHealthNamesAndBuffPanelFollowTheMatch()
        {
            Duel();
            Assert.Contains("PIP / YOU", Labels());
            Assert.Contains("ROOK / BOT", Labels());
            Assert.False(Shows("POWERUP BEACON"));
            Match.Opponent.Health.ApplyDamage(25);
            // Enough frames pass for the clock to fall below 110 and for the beacon notice to
            // appear; the clock label is then compared with Match.Remaining as it stands.
            Frames(620);
            Assert.Contains(Clock(Match.Remaining), Labels());
            Assert.True(Match.Remaining < 110);
            Assert.Contains("75", Labels());
            // The fill follows current over maximum health: 25 damage from 100 leaves 75, so the
            // bar sits at 0.75.
            Assert.Equal(.75f, GameObject.Find("Bot health").transform.Find("Health track/Fill").GetComponent<Image>().fillAmount, 3);
            Assert.True(Shows("POWERUP BEACON ON THE MAP"));
        }

        [Fact]
        public void NameTagsFollowActorsAndPointToARivalOffScreen()
        {
            Duel();
            Text you = Texts().Single(t => t.text == "YOU");
            // The tag must sit within a pixel of the screen point 2.6 units above the player's
            // position At.
            Vector3 head = Match.Camera.View.WorldToScreenPoint(At + Vector3.up * 2.6f);
            Assert.True(Vector2.Distance(you.transform.position, head) < 1, "YOU sits over the player: " + you.transform.position + " vs " + head);
            Match.Opponent.Motor.Teleport(new Vector3(60, 0, 0));
            Frames(2);
            Text rival = Texts().Single(t => t.text.Contains("RIVAL"));
            Assert.StartsWith("> RIVAL ", rival.text);
            // Once the rival is moved far along x, its tag no longer sits over the actor; it is
            // pinned inside a narrow horizontal band and prefixed with an arrow.
            Assert.InRange(rival.transform.position.x, 1520, 1540);
        }

        [Fact]
        public void CountdownOverlayCountsIntoTheFight()
        {
            Start();
            Press("SOLO PLAY");
            Press("DUEL  >");
            Frames(1);
            Assert.Contains("3", Labels());
            Assert.True(Shows("Lead your throws."));
            Assert.Null(Find("MAIN MENU"));
            Frames(70);
            Assert.True(Match.Countdown < 2);
            Assert.Contains(Mathf.CeilToInt(Match.Countdown).ToString(), Labels());
            Frames(120);
            Assert.False(Shows("Lead your throws."));
        }

        [Fact]
        public void WonBattleShowsHitsAccuracyAndRewardsThenTheNextBattle()
        {
            FirstBattle();
            // Three close throws should end the fight; the loop stops early once the phase leaves
            // Fighting, so no throw is made after the win.
            for (int i = 0; i < 3 && Match.Phase == MatchPhase.Fighting; i++) { ThrowAtCloseRival(); Frames(20); }
            Assert.Equal(MatchPhase.Finished, Match.Phase);
            Assert.Contains("YOU WIN!", Labels());
            Assert.True(Shows("3 hits from 3 throws\n100% accuracy. Another round?\n+40 coins  /  +120 XP"));
            Press("NEXT BATTLE");
            Assert.Equal(1, Match.CampaignIndex);
            Assert.Equal(MatchPhase.Countdown, Match.Phase);
            Assert.True(LocalProgress.Stars(0) > 0);
        }

        [Fact]
        public void RematchRestartsAndMainMenuLeavesTheMatch()
        {
            Duel();
            Match.Opponent.Health.ApplyDamage(1000);
            Frames(2);
            Press("REMATCH   /   R");
            Assert.Equal(MatchPhase.Countdown, Match.Phase);
            Assert.Equal(100, Match.Opponent.Health.Current);
            // Lets the countdown run out so the pause button is live before it is pressed.
            Frames(190);
            Press("II  PAUSE");
            Press("MAIN MENU");
            Assert.True(Match.InMenu);
            Assert.NotNull(Find("SOLO PLAY"));
            Assert.Null(Find("II  PAUSE"));
        }

        [Fact]
        public void SoundAndHapticsTogglesPersist()
        {
            Duel();
            Press("II  PAUSE");
            Press("SOUND ON");
            Press("HAPTICS ON");
            Assert.Contains("SOUND OFF", Labels());
            Assert.Contains("HAPTICS OFF", Labels());
            Assert.False(Match.Feedback.SoundEnabled);
            // A second duel, with the pause page reopened by the P key, still shows both toggles
            // off, so they outlive the match that set them.
            Duel();
            Key(KeyCode.P);
            Assert.Contains("SOUND OFF", Labels());
            Assert.Contains("HAPTICS OFF", Labels());
            Assert.False(Match.Feedback.HapticsEnabled);
        }
    }
}
