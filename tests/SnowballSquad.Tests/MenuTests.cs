/*
 * Starts the game from stored PlayerPrefs, presses menu buttons by their visible labels and checks
 * the pages, the economy, the cosmetics and the settings they change. Values are seeded under the
 * economy, settings and campaign keys before Start, so each test begins from a known earlier
 * session, and a later Start reloads only what was saved. Small helpers find buttons by label
 * text, press a repeated label by index and read the artwork textures on screen. The last three
 * tests also call the rule methods directly, so refusals are shown not to depend on buttons being
 * disabled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>Menu pages pressed by their labels; what they store is read back after a restart.</summary>
    public sealed class MenuTests : Game
    {
        /// <summary>
        /// Key prefixes: coins, xp and the settings entries are stored under these, while campaign
        /// stars and the unlock value use their own prefix, seeded directly in the campaign test.
        /// </summary>
        const string Economy = "SnowballSquad.economy.v1.", Settings = "SnowballSquad.settings.v1.";

        /// <summary>Stores a value in the PlayerPrefs file before the game starts, as an earlier session would have.</summary>
        static void Seed(string key, int value) { PlayerPrefs.SetInt(key, value); PlayerPrefs.Save(); }
        /// <summary>
        /// Matches on the first Text found under each button, so a button without one never
        /// matches; the array keeps the order the finder returns, and PressAt indexes into that
        /// order.
        /// </summary>
        static Button[] All(string label) => Object.FindObjectsByType<Button>().Where(b => b.GetComponentInChildren<Text>()?.text == label).ToArray();
        /// <summary>Clicks the n-th button with this label (settings repeat "-" and "+").</summary>
        static void PressAt(string label, int n) { var b = All(label)[n]; if (b.IsInteractable()) b.onClick.Invoke(); Frames(1); }
        /// <summary>
        /// Lists the texture name of every image called Character artwork, or null where no texture
        /// is set; the locker shows one portrait and the story squad page shows three.
        /// </summary>
        static string[] Portraits() => Object.FindObjectsByType<RawImage>().Where(r => r.name == "Character artwork").Select(r => r.texture?.name).ToArray();
        /// <summary>
        /// If no button carries the label, the call on the missing button throws, so the test fails
        /// instead of reading the button as disabled.
        /// </summary>
        static bool Enabled(string label) => Find(label).IsInteractable();

        [Fact]
        public void SoloPlayShowsTheChosenArenasPreview()
        {
            Start();
            Press("SOLO PLAY");
            // The preview follows the selected arena: the first arena at start, then Arena3 after
            // pressing the fourth entry of ArenaDefinition.All.
            Assert.Equal("Arena0", Object.FindObjectsByType<RawImage>().Single(r => r.name == "Map artwork").texture.name);
            Press(ArenaDefinition.All[3].Name);
            Assert.Equal("Arena3", Object.FindObjectsByType<RawImage>().Single(r => r.name == "Map artwork").texture.name);
        }

        [Fact]
        public void HomeShowsLevelCoinsXpBarAndEveryButtonOpensItsPage()
        {
            // 620 XP reads as level 3 with 120 of 250 XP toward the next level; 120/250 is 0.48 of
            // the bar, and the earned bar is expected at 192 wide.
            Seed(Economy + "coins", 75); Seed(Economy + "xp", 620);
            Start();
            Assert.Contains("LV 3     /     75 COINS", Labels());
            Assert.Contains("120 / 250 XP TO NEXT LEVEL", Labels());
            Assert.Equal(192f, Object.FindObjectsByType<RectTransform>().First(r => r.name == "XP earned").sizeDelta.x, 3);
            // Each tuple holds the home button, the eyebrow text its page must show and the label
            // of that page's back button; back labels differ in spacing and wording from page to
            // page, and the home header is checked after every return.
            var pages = new[] {
                ("PLAY CAMPAIGN    >", "CAMPAIGN / 18 BATTLES / FIVE LOCATIONS", "<  HOME"),
                ("ONLINE PVP", "ONLINE  /  FRIEND ROOMS + RANKED PREVIEW", "< HOME"),
                ("SOLO PLAY", "SOLO PLAY / FIVE ARENAS / THREE MODES", "< HOME"),
                ("LOCKER", "LOCKER / CAMPAIGN EARNINGS", "< HOME"),
                ("RANKED", "RANKED / SEPARATE 1V1 + 2V2 LADDERS", "< HOME / CANCEL"),
                ("SHOP", "75 COINS  /  COSMETIC SHOP", "<  HOME"),
                ("WINTER PASS", "WINTER CLUB  /  FREE REWARD TRACK", "<  HOME"),
                ("FRIENDS", "FRIENDS / PRIVATE 2V2", "< HOME"),
                ("SETTINGS", "SETTINGS / SAVED ON THIS DEVICE", "< HOME") };
            foreach (var (button, eyebrow, back) in pages)
            {
                Press(button);
                Assert.True(Shows(eyebrow), button + " did not open " + eyebrow);
                Press(back);
                Assert.Contains("LV 3     /     75 COINS", Labels());
            }
        }

        [Fact]
        public void CampaignShowsTwoPagesOfCardsAndTheBattlePage()
        {
            // Battle 1 has three stars and battle 11 (index 10) has two; the unlocked value 11
            // opens battles up to 12, so 13 onward stay locked.
            Seed("SnowballSquad.v1.stars.0", 3); Seed("SnowballSquad.v1.stars.10", 2); Seed("SnowballSquad.v1.unlocked", 11);
            Start();
            Press("PLAY CAMPAIGN    >");
            // Counts how many of the card numbers 01 to 10 begin some label, so the first page
            // must show exactly those ten cards.
            Assert.Equal(10, Enumerable.Range(1, 10).Count(n => Labels().Any(l => l.StartsWith(n.ToString("00") + "  "))));
            // A card label carries one star per earned star after its number, nothing when none
            // are earned, and a LOCKED line when the battle is closed.
            Assert.True(Enabled("01  ***\nFirst snowfall"));
            Assert.True(Enabled("10  \nThe park champions"));
            Press("BATTLES 11 - 18  >");
            Assert.False(Shows("01  "));
            Assert.True(Enabled("11  **\nAll aboard"));
            Assert.True(Enabled("12  \nLast departure"));
            Assert.False(Enabled("13  \nPlatform patrol\nLOCKED"));
            Assert.False(Enabled("18  \nAurora champions\nLOCKED"));
            Press("12  \nLast departure");
            Assert.True(Shows("BATTLE 12  /  FROSTLINE STATION"));
            Assert.Contains("Last departure", Labels());
            Assert.Contains("Keep one squad member standing for 90 seconds. Rivals return.", Labels());
            Assert.Contains("3 squad members  /  2 opponents\nSurvive 90 seconds. Rivals return.", Labels());
            Press("<  CAMPAIGN");
            Press("<  BATTLES 1 - 10");
            Press("01  ***\nFirst snowfall");
            Assert.Contains("1 squad member  /  1 opponent\n2 minutes. Highest team HP wins if time runs out.", Labels());
            Assert.True(Find("START BATTLE   >").IsInteractable());
        }

        [Fact]
        public void ShopBuysCoatsOnceTintsTheCoatAndSellsSnowballsTrailsAndShowsConcepts()
        {
            Seed(Economy + "coins", 400);
            Start();
            Press("SHOP");
            Press("BUY & EQUIP"); // Berry frost, 150
            // 400 minus 150 leaves 250 in the header.
            Assert.True(Shows("250 COINS  /  COSMETIC SHOP"));
            Assert.Equal(1, PlayerEconomy.Equipped);
            Assert.Equal(PlayerEconomy.Colors[1], WorldArt.PlayerCoat.color);
            // In list order: the old coat owned but not worn, the new coat worn, and two not yet
            // bought; Contains("EQUIP") also matches EQUIPPED.
            Assert.Equal(new[] { "EQUIP", "EQUIPPED", "BUY & EQUIP", "BUY & EQUIP" }, Labels().Where(l => l.Contains("EQUIP")));
            Press("EQUIP"); // back to Glacier
            Assert.Equal(PlayerEconomy.Colors[0], WorldArt.PlayerCoat.color);
            Press("EQUIP"); // Berry frost again: owned, so free
            Assert.Equal(250, PlayerEconomy.Coins);
            Assert.Equal(1, PlayerEconomy.Equipped);

            Press("SNOWBALLS");
            Assert.True(Shows("CAMPAIGN SHOP / 250 COINS"));
            Press("BUY & EQUIP"); // Frost blue, 100
            // Equipped(false) reads the snowball slot and Equipped(true) the trail slot; two buys
            // of 100 take the 250 down to 50.
            Assert.Equal(1, ThrowCosmetics.Equipped(false));
            Press("TRAILS");
            Press("BUY & EQUIP"); // Frost ribbon, 100
            Assert.Equal(1, ThrowCosmetics.Equipped(true));
            Assert.True(Shows("CAMPAIGN SHOP / 50 COINS"));
            Press("CONCEPTS");
            Assert.True(Shows("WINTER ONE / CONCEPT ART") && Shows("The next winter wardrobe."));
            Press("SNOWBALL + TRAIL ART");
            Assert.True(Shows("Frost. Lantern. Aurora."));
            Press("< SHOP");

            Start(); // restart: only what was saved survives
            // The coat colour is restored at startup, before any menu is opened.
            Assert.Equal(PlayerEconomy.Colors[1], WorldArt.PlayerCoat.color);
            Press("SHOP");
            Assert.True(Shows("50 COINS  /  COSMETIC SHOP"));
            // The button of the owned, worn coat is disabled, so that coat cannot be pressed
            // again.
            Assert.False(Enabled("EQUIPPED"));
            Press("SNOWBALLS");
            Assert.Equal(1, ThrowCosmetics.Equipped(false));
            Assert.Equal(1, ThrowCosmetics.Equipped(true));
            Press("< HOME");
            Press("SOLO PLAY");
            Press("DUEL  >");
            // The saved coat tint must reach the player's mesh in a match, where it is read
            // through the material property block under _CoatTint.
            var coat = new MaterialPropertyBlock();
            Match.Player.GetComponentInChildren<SkinnedMeshRenderer>().GetPropertyBlock(coat);
            Assert.Equal(PlayerEconomy.Colors[1], coat.GetColor("_CoatTint"));
        }

        [Fact]
        public void WinterPassClaimsUnlockedTiersAndTheirCosmetics()
        {
            // 1500 XP reaches tiers 1, 2, 4 and 6, which are claimed below, but not tier 7 at
            // 1750; four claims of 50 coins give 200.
            Seed(Economy + "xp", 1500);
            Start();
            Press("WINTER PASS");
            Assert.Contains("Level 7  /  1500 XP  /  250 XP to your next level", Labels());
            Press("TIER 1\nCLAIM\n50 COINS");
            Assert.Equal(50, PlayerEconomy.Coins);
            // A claimed tier keeps its button, relabelled CLAIMED and disabled.
            Assert.False(Enabled("TIER 1\nCLAIMED\n50 COINS"));
            Press("TIER 2\nCLAIM\n50C + FROST BALL");
            Press("TIER 4\nCLAIM\n50C + FROST TRAIL");
            Press("TIER 6\nCLAIM\n50C + TRAIL PACK");
            Assert.Equal(200, PlayerEconomy.Coins);
            Assert.False(Enabled("TIER 7\n1750 XP\n50 COINS"));
            Press("PREVIEW SEASON ART");
            Assert.True(Shows("WINTER ONE / CONCEPT ART"));
            Press("FREE PASS");

            Start();
            Press("WINTER PASS");
            // The claim survives a restart, and the cosmetics it granted show as owned in the
            // locker, so EQUIP costs nothing.
            Assert.False(Enabled("TIER 6\nCLAIMED\n50C + TRAIL PACK"));
            Press("<  HOME");
            Press("LOCKER");
            Press("SNOWBALLS");
            Press("EQUIP"); // Frost blue, earned from tier 2
            Assert.Equal(1, ThrowCosmetics.Equipped(false));
            Press("TRAILS");
            Press("EQUIP"); // Frost ribbon, tier 4
            Assert.Equal(1, ThrowCosmetics.Equipped(true));
            Press("PACKS");
            Press("EQUIP"); // Trail pack, tier 6
            Assert.Equal(1, Wearables.Pack);
            Assert.Equal(200, PlayerEconomy.Coins);
        }

        [Fact]
        public void LockerTabsBuyAndEquipCharactersTurnAndStorySquadOpens()
        {
            // Coins traced through the test: 700, minus 250 for the coat, 180 for the ball and 100
            // for the trail leaves 170, too few for the 180 trail; the 150 pack then leaves 20.
            Seed(Economy + "coins", 700);
            Start();
            Press("LOCKER");
            Assert.True(Shows("700 COINS / COSMETICS ONLY"));
            Assert.All(new[] { "Original coat", "Berry frost", "EQUIPPED", "150 EARNED COINS", "BUY 150", "250 EARNED COINS", "350 EARNED COINS" }, l => Assert.Contains(l, Labels()));
            Press("BUY 250"); // Golden hour
            // Buying a coat also equips it, and with 450 coins left the other unowned coats stay
            // buyable.
            Assert.Equal(2, PlayerEconomy.Equipped);
            Assert.True(Enabled("BUY 150") && Enabled("BUY 350") && Enabled("EQUIP"));
            Press("SNOWBALLS");
            Assert.True(Enabled("BUY 100") && Enabled("BUY 180"));
            Press("BUY 180"); // Aurora pearl
            Assert.Equal(2, ThrowCosmetics.Equipped(false));
            Press("TRAILS");
            Press("BUY 100"); // Frost ribbon
            Assert.Equal(1, ThrowCosmetics.Equipped(true));
            Assert.False(Enabled("BUY 180")); // 170 coins left
            Press("PACKS");
            Assert.Contains("FRONT VIEW", Labels()); // packs show from behind
            // The 250 pack costs more than the 170 coins left at this point.
            Assert.False(Enabled("BUY 250"));
            Press("BUY 150"); // Trail pack
            Assert.Equal(1, Wearables.Pack);
            Assert.Equal(20, PlayerEconomy.Coins);
            Assert.Contains("EQUIPPED", Labels());
            Press("FRONT VIEW");
            Assert.Contains("REAR VIEW", Labels());
            // Picking a character sets Wearables.Character and changes the single locker portrait.
            Press("MOSS");
            Assert.Equal(1, Wearables.Character);
            Assert.Equal(new[] { "Squad portrait 1" }, Portraits());
            Press("STORY SQUAD");
            Assert.True(Shows("YOUR SQUAD") && Shows("Three mittens. One team."));
            Assert.True(new[] { "PIP", "MOSS", "FERN" }.All(n => Labels().Contains(n)));
            Assert.Equal(new[] { "Squad portrait 0", "Squad portrait 1", "Squad portrait 2" }, Portraits());

            Start();
            Assert.Equal(1, Wearables.Character);
            Press("LOCKER");
            Assert.True(Shows("20 COINS / COSMETICS ONLY"));
            Press("FERN");
            Assert.Equal(2, Wearables.Character);
            // The coat, ball, trail and pack choices all come back unchanged after the restart.
            Assert.Equal((2, 2, 1, 1), (PlayerEconomy.Equipped, ThrowCosmetics.Equipped(false), ThrowCosmetics.Equipped(true), Wearables.Pack));
        }

        [Fact]
        public void SettingsStepApplyAndResetAndAreKeptAcrossARestart()
        {
            Start();
            Press("SETTINGS");
            // Defaults in screen order: music, effects, aim and movement.
            Assert.Equal(new[] { "35%", "80%", "100%", "100%" }, Labels().Where(l => l.EndsWith("%")));
            Press("LOW");
            // LOW applies at once: a 30 fps target, no anti-aliasing and shadows off.
            Assert.Equal((30, 0, ShadowQuality.Disable), (Application.targetFrameRate, QualitySettings.antiAliasing, QualitySettings.shadows));
            Assert.Contains("30 fps target / no dynamic shadows", Labels());
            Press("HAPTICS: ON");
            Assert.False(Match.Feedback.HapticsEnabled);
            PressAt("+", 0); // music
            PressAt("-", 1); // effects
            PressAt("+", 2); PressAt("+", 2); // aim up to its limit
            // Aim moves by 25 from 100 to a cap of 150, so its plus button is disabled after two
            // presses; movement stops at 50 the same way.
            Assert.False(All("+")[2].IsInteractable());
            PressAt("-", 3); PressAt("-", 3); // movement down to its limit
            Assert.False(All("-")[3].IsInteractable());

            Start();
            Assert.Equal((30, false), (Application.targetFrameRate, Match.Feedback.HapticsEnabled));
            Press("SETTINGS");
            // Read back after the restart: one 10-point step each for music and effects, and two
            // 25-point steps each for aim and movement.
            Assert.Equal(new[] { "45%", "70%", "150%", "50%" }, Labels().Where(l => l.EndsWith("%")));
            // Stored as fractions, so 45% is 0.45 and 150% is 1.5.
            Assert.Equal((.45f, .7f, 1.5f, .5f), (GamePreferences.MusicVolume, GamePreferences.SfxVolume, GamePreferences.AimSensitivity, GamePreferences.MoveSensitivity));
            Assert.Contains("HAPTICS: OFF", Labels());
            Press("HIGH");
            Assert.Equal((60, 4, ShadowQuality.All), (Application.targetFrameRate, QualitySettings.antiAliasing, QualitySettings.shadows));
            // Reset returns the sliders to their defaults, graphics to a 60 fps target with 2x
            // anti-aliasing, and haptics to on.
            Press("RESET SETTINGS");
            Assert.Equal(new[] { "35%", "80%", "100%", "100%" }, Labels().Where(l => l.EndsWith("%")));
            Assert.Equal((60, 2, true), (Application.targetFrameRate, QualitySettings.antiAliasing, Match.Feedback.HapticsEnabled));

            Start();
            Press("SETTINGS");
            Assert.Equal(new[] { "35%", "80%", "100%", "100%" }, Labels().Where(l => l.EndsWith("%")));
            Assert.Contains("HAPTICS: ON", Labels());
            // Graphics index 1 is what the reset stored.
            Assert.Equal(1, GamePreferences.Graphics);
        }

        // Rule faults

        [Fact]
        public void PurchasesNeedTheCoinsAndOwnedItemsAreNeverChargedAgain()
        {
            Seed(Economy + "coins", 300);
            Start();
            Press("SHOP");
            Press("BUY & EQUIP"); // Berry frost, 150
            Press("EQUIP"); Press("EQUIP"); // Glacier, then Berry frost again
            Assert.Equal((150, 1), (PlayerEconomy.Coins, PlayerEconomy.Equipped));
            Press("BUY & EQUIP"); // Golden hour, 250: short of coins
            // Short of coins, the coat stays unowned and the worn coat is unchanged.
            Assert.Equal((150, 1, false), (PlayerEconomy.Coins, PlayerEconomy.Equipped, PlayerEconomy.Owned(2)));
            // The rules refuse too, not only the buttons.
            Assert.False(PlayerEconomy.BuyOrEquip(2) || ThrowCosmetics.BuyOrEquip(false, 2) || ThrowCosmetics.BuyOrEquip(true, 2) || Wearables.BuyOrEquip(2));
            Assert.Equal(150, PlayerEconomy.Coins);
            Assert.False(PlayerEconomy.Owned(2) || ThrowCosmetics.Owned(false, 2) || ThrowCosmetics.Owned(true, 2) || Wearables.Owned(2));
            Press("SNOWBALLS");
            Press("BUY & EQUIP"); // Frost blue, 100
            Press("EQUIP"); Press("EQUIP"); // Classic, then Frost blue again
            // 150 minus 100 leaves 50, and re-equipping the owned ball charged nothing.
            Assert.Equal((50, 1), (PlayerEconomy.Coins, ThrowCosmetics.Equipped(false)));
        }

        [Fact]
        public void PassTiersCannotBeClaimedEarlyOrTwice()
        {
            // 300 XP is enough for tier 1 but not for tier 2, whose button shows its 500 XP
            // requirement instead of CLAIM.
            Seed(Economy + "xp", 300);
            Start();
            Press("WINTER PASS");
            Press("TIER 2\n500 XP\n50C + FROST BALL");
            Assert.Equal((0, false), (PlayerEconomy.Coins, ThrowCosmetics.Owned(false, 1)));
            Press("TIER 1\nCLAIM\n50 COINS");
            // Pressing the claimed tier again adds nothing.
            Press("TIER 1\nCLAIMED\n50 COINS");
            Assert.Equal(50, PlayerEconomy.Coins);
            Start();
            // After a restart the rule itself refuses a second claim of tier 1, tier 2 without its
            // XP, and the tier numbers 0 and 11.
            Assert.False(PlayerEconomy.Claim(1) || PlayerEconomy.Claim(2) || PlayerEconomy.Claim(0) || PlayerEconomy.Claim(11));
            Assert.Equal((50, false), (PlayerEconomy.Coins, ThrowCosmetics.Owned(false, 1)));
        }

        [Fact]
        public void SettingsStoredPastTheirLimitsReadClamped()
        {
            // Out-of-range stored values: music 3 reads as 100%, aim -4 as 50%, and graphics -3 as
            // LOW.
            PlayerPrefs.SetFloat(Settings + "music", 3f); PlayerPrefs.SetFloat(Settings + "aim", -4f); Seed(Settings + "graphics", -3);
            Start();
            Assert.Equal((30, 0), (Application.targetFrameRate, QualitySettings.antiAliasing));
            Press("SETTINGS");
            Assert.Contains("30 fps target / no dynamic shadows", Labels());
            Assert.Equal(new[] { "100%", "80%", "50%", "100%" }, Labels().Where(l => l.EndsWith("%")));
            // At the clamped limits, the music plus button and the aim minus button are disabled.
            Assert.False(All("+")[0].IsInteractable() || All("-")[2].IsInteractable());
            PressAt("-", 0);
            // One step down from the clamped 1.0 gives 0.9, so the stored value itself was
            // clamped, not only its label.
            Assert.Equal(.9f, GamePreferences.MusicVolume, 4);
        }
    }
}
