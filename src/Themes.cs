/*
 * Holds the static theme data that the Tab screen reads: colour palettes looked up by kind, the
 * order of layouts for the switchers, health thresholds and colours, and pairs that map stat names
 * to short labels. All of it is readonly static data built once when the class initialises. Get,
 * LayoutLabel and HpColor are pure lookups over this data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabStyle
{
    internal static class Themes
    {
        // Colour palettes the Tab screen can be switched between.
        internal static readonly Palette[] Palettes = new Palette[]
        {
            new Palette(PaletteKind.Midnight, "#0F131B", "#171C26", "#202736", "#2B3344", "#E8ECF4", "#8F99AB", "#7FA2FF", "#0F131B"),
            new Palette(PaletteKind.Ember,    "#15100D", "#1F1813", "#2A2019", "#3A2D23", "#F5EBE3", "#AE9C90", "#FF8F45", "#15100D"),
            new Palette(PaletteKind.Neon,     "#0D0A18", "#161127", "#201936", "#30264D", "#EFEAFF", "#A398C9", "#3BE8D5", "#0D0A18"),
            new Palette(PaletteKind.Crimson,  "#0D0808", "#170E0F", "#231416", "#3B1D20", "#F4E7E8", "#B5999B", "#E63946", "#0D0808"),
            new Palette(PaletteKind.Mono,     "#0B0B0B", "#151515", "#202020", "#2E2E2E", "#F2F2F2", "#969696", "#FFFFFF", "#0B0B0B"),
            new Palette(PaletteKind.Arctic,   "#F3F5F9", "#FFFFFF", "#E6ECF6", "#D6DCE6", "#131A26", "#566173", "#2459D6", "#FFFFFF"),
        };

        // Layout order shown in the top-right switcher (and in the Original window's switcher).
        // "Original" puts TabInfo's own window back - see OriginalMode.
        internal static readonly LayoutKind[] Layouts = new LayoutKind[]
        {
            LayoutKind.Split, LayoutKind.Compare, LayoutKind.Scoreboard, LayoutKind.Dock, LayoutKind.Classic, LayoutKind.Original
        };

        /// <summary>
        /// Health thresholds are fractions of full health, and HpColor compares against them; LowHp
        /// must stay below MidHp for the middle band to exist.
        /// </summary>
        internal const float LowHp = 0.25f;
        internal const float MidHp = 0.50f;

        /// <summary>
        /// These colours are parsed once, when the class initialises.
        /// </summary>
        internal static readonly Color HpGood = Palette.Hex("#3FBF7F");
        internal static readonly Color HpMid = Palette.Hex("#E5A93A");
        internal static readonly Color HpLow = Palette.Hex("#E5484D");

        // Stat name as TabInfo lists it, and the short label shown for it.
        internal static readonly KeyValuePair<string, string>[] QuickStats = new[]
        {
            new KeyValuePair<string, string>("Damage", "DMG"),
            new KeyValuePair<string, string>("Attack Speed", "ATK SPD"),
            new KeyValuePair<string, string>("Block Cooldown", "BLOCK"),
            new KeyValuePair<string, string>("Reload Time", "RELOAD"),
            new KeyValuePair<string, string>("Ammo", "AMMO"),
            new KeyValuePair<string, string>("Movespeed", "MOVE"),
        };

        /// <summary>
        /// Uses the same shape as QuickStats, mapping a TabInfo stat name to a short label, and the
        /// array keeps its entries in the order written.
        /// </summary>
        internal static readonly KeyValuePair<string, string>[] DockExtraStats = new[]
        {
            new KeyValuePair<string, string>("Bullets", "BULLETS"),
            new KeyValuePair<string, string>("Bounces", "BOUNCES"),
        };

        internal static Palette Get(PaletteKind kind)
        {
            // Runs a linear search over the palettes; a kind with no entry falls back to
            // Palettes[0], which is Midnight.
            foreach (var p in Palettes) if (p.Kind == kind) return p;
            return Palettes[0];
        }

        /// <summary>
        /// Any kind not listed here falls back to its enum name.
        /// </summary>
        internal static string LayoutLabel(LayoutKind k) => k switch
        {
            LayoutKind.Split => "Split",
            LayoutKind.Compare => "Compare",
            LayoutKind.Scoreboard => "Scoreboard",
            LayoutKind.Dock => "Dock",
            LayoutKind.Classic => "Classic",
            LayoutKind.Original => "Original TabInfo",
            _ => k.ToString()
        };

        // Green above MidHp, amber above LowHp, red at or below it.
        internal static Color HpColor(float hpPct)
        {
            // The strict comparisons place each boundary in the lower band: 0.51 gives HpGood,
            // 0.50 gives HpMid, and 0.25 gives HpLow.
            return (hpPct > MidHp) ? HpGood : (hpPct > LowHp ? HpMid : HpLow);
        }
    }
}
