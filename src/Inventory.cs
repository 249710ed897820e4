/*
 * Keeps the ownership and selection of ball skins, throw trails and wearable packs in PlayerPrefs,
 * under keys that begin with PlayerEconomy.Prefix. Index 0 of each group is always owned. An
 * equipped index that is no longer owned reads back as 0. BuyOrEquip charges coins for an unowned
 * item before equipping it and saving.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SnowballSquad
{
    public static class ThrowCosmetics
    {
        public static readonly string[] Balls = { "Classic snow", "Frost blue", "Aurora pearl" };
        public static readonly string[] Trails = { "Team streak", "Frost ribbon", "Aurora ribbon" };
        public static readonly Color[] Tints = { new Color(.60f, .86f, .96f), new Color(.18f, .85f, .92f), new Color(.66f, .48f, .91f) };
        /// <summary>
        /// Index 0 is always owned, so only indices 1 and 2 ever reach a charge.
        /// </summary>
        public static int Price(int index) => index == 1 ? 100 : 180;
        private static string Key(bool trail, string part) => PlayerEconomy.Prefix + (trail ? "trail." : "ball.") + part;
        /// <summary>
        /// Index 1 also counts as owned without a stored flag when PlayerEconomy.Claimed returns
        /// true for 4 (trail) or 2 (ball).
        /// </summary>
        public static bool Owned(bool trail, int index) => index == 0 || (index > 0 && index < 3 && (PlayerPrefs.GetInt(Key(trail, "owned." + index)) == 1 || (index == 1 && PlayerEconomy.Claimed(trail ? 4 : 2))));
        /// <summary>
        /// An unset key reads as 0, and a stored index that fails Owned, such as 5, also yields 0.
        /// </summary>
        public static int Equipped(bool trail) { int e = PlayerPrefs.GetInt(Key(trail, "equipped")); return Owned(trail, e) ? e : 0; }
        public static bool BuyOrEquip(bool trail, int index)
        {
            if (index < 0 || index > 2) return false;
            // Example: with 250 coins, buying ball 2 leaves 70, while with fewer than 180 coins
            // nothing is written.
            if (!Owned(trail, index)) { if (PlayerEconomy.Coins < Price(index)) return false; PlayerPrefs.SetInt(PlayerEconomy.Prefix + "coins", PlayerEconomy.Coins - Price(index)); PlayerPrefs.SetInt(Key(trail, "owned." + index), 1); }
            PlayerPrefs.SetInt(Key(trail, "equipped"), index); PlayerPrefs.Save(); return true;
        }
    }
    public static class Wearables
    {
        public static readonly string[] Packs = { "Original kit", "Trail pack", "Rescue pack" };
        /// <summary>
        /// Clamped on both read and write, so a stored 7 reads as 2.
        /// </summary>
        public static int Character { get => Mathf.Clamp(PlayerPrefs.GetInt(PlayerEconomy.Prefix + "character"), 0, 2); set { PlayerPrefs.SetInt(PlayerEconomy.Prefix + "character", Mathf.Clamp(value, 0, 2)); PlayerPrefs.Save(); } }
        public static bool Owned(int item) => item == 0 || (item > 0 && item <= 2 && (PlayerPrefs.GetInt(PlayerEconomy.Prefix + "pack.owned." + item) == 1 || (item == 1 && PlayerEconomy.Claimed(6))));
        public static int Pack { get { int e = PlayerPrefs.GetInt(PlayerEconomy.Prefix + "pack.equipped"); return Owned(e) ? e : 0; } }
        public static int Price(int item) => item == 1 ? 150 : 250;
        public static bool BuyOrEquip(int item)
        {
            if (item < 0 || item > 2) return false;
            if (!Owned(item)) { if (PlayerEconomy.Coins < Price(item)) return false; PlayerPrefs.SetInt(PlayerEconomy.Prefix + "coins", PlayerEconomy.Coins - Price(item)); PlayerPrefs.SetInt(PlayerEconomy.Prefix + "pack.owned." + item, 1); }
            PlayerPrefs.SetInt(PlayerEconomy.Prefix + "pack.equipped", item); PlayerPrefs.Save(); return true;
        }
    }
}
