/*
 * Builds named menu palettes by converting eight hex colour strings each into Unity colours,
 * alongside the layout and palette kinds they are chosen by.
 */
using UnityEngine;

namespace TabStyle
{
    // In the order of Themes.Layouts and Themes.Palettes.
    internal enum LayoutKind { Split, Compare, Scoreboard, Dock, Classic, Original }
    internal enum PaletteKind { Midnight, Ember, Neon, Crimson, Mono, Arctic }

    /// <summary>
    /// A named set of menu colours, parsed from hex strings.
    /// </summary>
    internal sealed class Palette
    {
        public PaletteKind Kind;
        public string Name;
        public Color Bg, Surf, Surf2, Line, Text, Muted, Accent, AccText;

        public Palette(PaletteKind kind, string bg, string surf, string surf2, string line, string text, string muted, string accent, string accText)
        {
            // The name is the enum member's text, so PaletteKind.Ember gives "Ember".
            Kind = kind; Name = kind.ToString();
            Bg = Hex(bg); Surf = Hex(surf); Surf2 = Hex(surf2); Line = Hex(line);
            Text = Hex(text); Muted = Hex(muted); Accent = Hex(accent); AccText = Hex(accText);
        }

        /// <summary>
        /// A string that TryParseHtmlString rejects comes back as magenta, so one bad colour shows
        /// up on screen instead of stopping the palette from being built.
        /// </summary>
        internal static Color Hex(string hex)
        { return ColorUtility.TryParseHtmlString(hex, out Color c) ? c : Color.magenta; }
    }
}
