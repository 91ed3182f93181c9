// Stand-in for TextMeshPro (TMPro), Unity's text package, part of the Unity host; not rebuilt here.
// Plain: a text's settings are held in fields and nothing is drawn; a font asset knows which
// characters it has.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextAlignmentOptions { MidlineLeft, Midline, MidlineRight, Center }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : Object
    {
        private readonly HashSet<char> characters;
        public TMP_FontAsset(string name, IEnumerable<char> characters) { this.name = name; this.characters = new HashSet<char>(characters); }
        public bool HasCharacter(char character) => characters.Contains(character);
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public float characterSpacing { get; set; }
        public Vector4 margin { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }

        // Nothing is measured here: a rough size from the number of characters.
        public Vector2 GetPreferredValues(string s) => new Vector2(s.Length * fontSize * 0.6f, fontSize * 1.2f);
    }
}
