/*
 * Checks a fresh start: the home screen shows an empty profile and only the first campaign battle
 * is open. It then runs the duel countdown into the fight and checks that pausing freezes the
 * match clock.
 */
using UnityEngine;
using Xunit;

namespace SnowballSquad.Tests
{
    public sealed class StartTests : Game
    {
        [Fact]
        public void HomePageShowsFreshProfileAndOpensCampaign()
        {
            Start();
            Assert.True(Match.InMenu);
            Assert.Contains("LV 1     /     0 COINS", Labels());
            Assert.Contains("0 / 250 XP TO NEXT LEVEL", Labels());
            Press("PLAY CAMPAIGN    >");
            Assert.True(Find("01  \nFirst snowfall").IsInteractable());
            Assert.False(Find("02  \nMoving targets\nLOCKED").IsInteractable());
        }

        [Fact]
        public void FramesRunCountdownIntoFightAndPauseStopsTimer()
        {
            Start();
            Press("SOLO PLAY");
            Press("DUEL  >");
            Assert.Equal(MatchPhase.Countdown, Match.Phase);
            // 200 frames are enough for the countdown to end.
            Frames(200);
            Assert.Equal(MatchPhase.Fighting, Match.Phase);
            float before = Match.Remaining;
            Assert.True(before < 120);
            Press("II  PAUSE");
            Frames(60);
            Assert.Equal(MatchPhase.Paused, Match.Phase);
            // Sixty paused frames leave the remaining time unchanged to three decimal places.
            Assert.Equal(before, Match.Remaining, 3);
            Press("II  PAUSE");
            Frames(60);
            // After resuming, 60 frames must take more than 0.9 seconds off the clock.
            Assert.True(Match.Remaining < before - .9f);
        }
    }
}
