/*
 * Drives whole battles through the menus and checks what they leave behind: stars, unlocks, coins,
 * XP, arena choice and throw cosmetics. Each test starts the game with `Start`, moves through the
 * screens with `Press` using exact button labels, and runs the match with `Frames`. `Seed` writes
 * stored values before `Start`, so a test can begin past the fresh profile. `Fight` waits out the
 * countdown and `KnockOut` ends fights without aiming, so the results come from the match's own
 * rules.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>Battles started from the menus and ended by the game's own rules; what they pay and unlock.</summary>
    public sealed class ProgressionTests : Game
    {
        /// <summary>
        /// Saves at once so the value is already stored when the next `Start` runs; every call in
        /// this file comes before `Start`.
        /// </summary>
        static void Seed(string key, int value) { PlayerPrefs.SetInt(key, value); PlayerPrefs.Save(); }
        /// <summary>
        /// Steps one frame at a time while the countdown runs, capped at 400 frames so a countdown
        /// that never ends fails the assert instead of hanging the test.
        /// </summary>
        void Fight() { for (int i = 0; i < 400 && Match.Phase == MatchPhase.Countdown; i++) Frames(1); Assert.Equal(MatchPhase.Fighting, Match.Phase); }
        /// <summary>Knocks out the actor as a snowball would, then lets the match settle the result.</summary>
        static void KnockOut(params CharacterActor[] actors) { foreach (var a in actors) a.Hit(1000f, Vector3.forward, 1f); Frames(6); }
        /// <summary>
        /// `Match.Allies` and `Match.Enemies` also hold inactive actors; only active ones take part
        /// in the current battle. A one-character battle gives length 1 here, and a squad battle
        /// gives 3.
        /// </summary>
        static CharacterActor[] Active(System.Collections.Generic.List<CharacterActor> team) => team.Where(a => a.gameObject.activeSelf).ToArray();

        [Fact]
        public void CampaignWinStoresStarsPaysAndUnlocksAndNextBattleGoesOn()
        {
            Start();
            Press("PLAY CAMPAIGN    >");
            Press("01  \nFirst snowfall");
            Press("START BATTLE   >");
            // Battle 01 is campaign index 0 in arena 0, one against one, and the menu is closed.
            Assert.Equal((0, ArenaDefinition.All[0], 1, 1, false), (Match.CampaignIndex, Match.Map, Active(Match.Allies).Length, Active(Match.Enemies).Length, Match.InMenu));
            Fight();
            KnockOut(Active(Match.Enemies));
            Assert.Equal("YOU WIN!", Match.Result);
            // A three-star win on index 0 raises `Unlocked` to 1 and pays 40 coins and 120 XP.
            Assert.Equal((3, 1, 40, 120), (LocalProgress.Stars(0), LocalProgress.Unlocked, PlayerEconomy.Coins, PlayerEconomy.XP));
            Press("NEXT BATTLE");
            Assert.Equal((1, MatchPhase.Countdown), (Match.CampaignIndex, Match.Phase));

            // Starting again shows the home screen, so the coins, XP and stars checked below must
            // have been kept from the first run.
            Start();
            Assert.Contains("LV 1     /     40 COINS", Labels());
            Assert.Contains("120 / 250 XP TO NEXT LEVEL", Labels());
            Press("PLAY CAMPAIGN    >");
            // Stars appear in the button label, so three stars turn "01  " into "01  ***".
            // `Unlocked` is 1, so indices 0 and 1 can be pressed and battle 03 stays locked.
            Assert.True(Find("01  ***\nFirst snowfall").IsInteractable());
            Assert.True(Find("02  \nMoving targets").IsInteractable());
            Assert.False(Find("03  \nQuick feet\nLOCKED").IsInteractable());
        }

        [Fact]
        public void SquadBattleStarsFollowSquadHealthAndOnlyRise()
        {
            // An `Unlocked` value of 6 opens battle 07 (index 6) without playing the earlier
            // battles.
            Seed("SnowballSquad.v1.unlocked", 6);
            Start();
            Press("PLAY CAMPAIGN    >");
            Press("07  \nThe third mitten");
            Press("START BATTLE   >");
            // Battle 07 is played in arena 2 as a three-against-three squad battle.
            Assert.Equal((6, ArenaDefinition.All[2], 3, 3), (Match.CampaignIndex, Match.Map, Active(Match.Allies).Length, Active(Match.Enemies).Length));
            Fight();
            KnockOut(Match.Allies[1]); // Moss falls
            KnockOut(Active(Match.Enemies));
            // One fallen ally still gives a win but only one star, and `Unlocked` moves on to 7.
            Assert.Equal(("YOU WIN!", 1, 7), (Match.Result, LocalProgress.Stars(6), LocalProgress.Unlocked));
            Press("MAIN MENU");
            Press("PLAY CAMPAIGN    >");
            Press("07  *\nThe third mitten");
            Press("START BATTLE   >");
            Fight();
            foreach (var ally in Match.Allies) ally.Hit(50f, Vector3.forward, 0f); // all standing, 150 HP of 300
            KnockOut(Active(Match.Enemies));
            // With the squad at half of its total health and nobody down, the same battle now
            // gives 2 stars, up from 1.
            Assert.Equal(2, LocalProgress.Stars(6));
            Press("MAIN MENU");
            Press("PLAY CAMPAIGN    >");
            Assert.True(Find("07  **\nThe third mitten").IsInteractable());
            // Back to a one-character battle: the squad's resting actors don't count against a flawless win.
            Press("01  \nFirst snowfall");
            Press("START BATTLE   >");
            Fight();
            KnockOut(Active(Match.Enemies));
            // Only the active actor counts here, so the inactive squad members do not stop a
            // three-star result.
            Assert.Equal(3, LocalProgress.Stars(0));
        }

        [Fact]
        public void LossesAndDrawsPayTheSmallRewardShownOnHomeAndPass()
        {
            Start();
            Press("SOLO PLAY");
            Press("DUEL  >");
            Fight();
            KnockOut(Match.Player);
            // A loss pays 10 coins and 40 XP.
            Assert.Equal(("ROOK WINS", 10, 40), (Match.Result, PlayerEconomy.Coins, PlayerEconomy.XP));
            Press("REMATCH   /   R");
            Fight();
            KnockOut(Match.Player, Match.Opponent);
            // A draw pays the same as a loss, so the totals double to 20 coins and 80 XP.
            Assert.Equal(("SNOW DRAW", 20, 80), (Match.Result, PlayerEconomy.Coins, PlayerEconomy.XP));
            Press("MAIN MENU");
            Assert.Contains("LV 1     /     20 COINS", Labels());
            Assert.Contains("80 / 250 XP TO NEXT LEVEL", Labels());
            Press("WINTER PASS");
            // The pass screen shows what is left to the next level: 250 - 80 = 170 XP.
            Assert.Contains("Level 1  /  80 XP  /  170 XP to your next level", Labels());
        }

        [Fact]
        public void SoloPlayStartsEachModeInTheChosenArenaAndRematchKeepsThem()
        {
            Start();
            Press("SOLO PLAY");
            // Every defined arena must have a button on the solo screen.
            Assert.True(ArenaDefinition.All.All(a => Find(a.Name) != null));
            Press("Lantern Market");
            Assert.Contains("Lantern Market / 32 x 24m", Labels());
            Press("DUEL  >");
            // Lantern Market is arena 1. A duel runs 120 seconds, and -1 marks a match that is not
            // part of the campaign.
            Assert.Equal((ArenaDefinition.All[1], SoloMode.Duel, 120f, -1), (Match.Map, Match.Solo, Match.Remaining, Match.CampaignIndex));
            Fight();
            Press("II  PAUSE");
            Press("MAIN MENU");
            Press("SOLO PLAY");
            Press("Frostline Station");
            Assert.Contains("Frostline Station / 48 x 36m", Labels());
            Press("SURVIVAL  >");
            // Survival runs 90 seconds against two enemies.
            Assert.Equal((ArenaDefinition.All[3], SoloMode.Survival, 90f, 2), (Match.Map, Match.Solo, Match.Remaining, Active(Match.Enemies).Length));
            Fight();
            Press("II  PAUSE");
            Press("MAIN MENU");
            Press("SOLO PLAY");
            Press("Aurora Harbour");
            Assert.Contains("Aurora Harbour / 56 x 40m", Labels());
            Press("SNOWSTORM  >");
            Assert.Equal((ArenaDefinition.All[4], SoloMode.Waves, 180f, 1), (Match.Map, Match.Solo, Match.Remaining, Active(Match.Enemies).Length));
            Fight();
            // Knocking out the only enemy does not end a waves match; it starts wave 2, which
            // begins with a countdown, so `Fight` is needed again.
            KnockOut(Match.Opponent); // wave 2 comes
            Assert.Equal(2, Match.Wave);
            Fight();
            KnockOut(Match.Player);
            Assert.Equal("ROOK WINS", Match.Result);
            Press("REMATCH   /   R");
            // A rematch keeps the arena and mode but starts again from wave 1 with one enemy, in a
            // fresh countdown.
            Assert.Equal((ArenaDefinition.All[4], SoloMode.Waves, 1, 1, MatchPhase.Countdown), (Match.Map, Match.Solo, Match.Wave, Active(Match.Enemies).Length, Match.Phase));
        }

        [Fact]
        public void LockerCharacterPlaysPracticeAndEquippedCosmeticsTintOnlyOwnThrows()
        {
            // 200 coins pays for the two 100-coin purchases below.
            Seed("SnowballSquad.economy.v1.coins", 200);
            Start();
            Press("LOCKER");
            Press("MOSS");
            Press("SNOWBALLS"); Press("BUY 100");
            Press("TRAILS"); Press("BUY 100");
            Press("< HOME");
            Press("SOLO PLAY");
            Press("DUEL  >");
            Fight();
            Frames(1);
            Assert.Contains("MOSS / YOU", Labels());
            // Holding the left button for 20 frames and then releasing it throws at the screen
            // point below.
            Input.mousePosition = new Vector3(800, 520);
            Input.SetKey(KeyCode.Mouse0, true); Frames(20);
            Input.SetKey(KeyCode.Mouse0, false); Frames(2);
            // `Single` also checks that exactly one of the player's snowballs is in flight.
            var own = Match.Projectiles.Items.Single(p => p.Owner == Match.Player);
            var block = new MaterialPropertyBlock();
            own.transform.Find("Snowball blue underside").GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(ThrowCosmetics.Tints[1], block.GetColor("_Color"));
            Assert.Equal(ThrowCosmetics.Tints[1], own.GetComponent<TrailRenderer>().startColor);
            // Waits up to 900 frames for the bot's first throw, so the rival's snowball can be
            // checked.
            for (int i = 0; i < 900 && Match.BotThrows == 0; i++) Frames(1);
            var rival = Match.Projectiles.Items.Single(p => p.Owner == Match.Opponent);
            rival.transform.Find("Snowball blue underside").GetComponent<Renderer>().GetPropertyBlock(block);
            // The bot's snowball gets no property-block override and a different trail colour, so
            // cosmetics bought in the locker affect only the owner's throws.
            Assert.True(block.isEmpty);
            Assert.NotEqual(ThrowCosmetics.Tints[1], rival.GetComponent<TrailRenderer>().startColor);
        }

        // Rule fault

        [Fact]
        public void LockedBattlesCannotStartFromTheMenuOrAfterALoss()
        {
            Start();
            Press("PLAY CAMPAIGN    >");
            Press("02  \nMoving targets\nLOCKED");
            Press("BATTLES 11 - 18  >");
            // Pressing locked buttons, including one on the second page, must not select a battle,
            // so no start button appears.
            Press("18  \nAurora champions\nLOCKED");
            Assert.False(Shows("START BATTLE   >"));
            Assert.True(Match.InMenu);
            Press("<  BATTLES 1 - 10");
            Press("01  \nFirst snowfall");
            Press("START BATTLE   >");
            Fight();
            KnockOut(Match.Player);
            // A loss unlocks nothing and offers no next battle, and a rematch stays on index 0.
            Assert.Equal(0, LocalProgress.Unlocked);
            Assert.Null(Find("NEXT BATTLE"));
            Press("REMATCH   /   R");
            Assert.Equal(0, Match.CampaignIndex);
        }
    }
}
