/*
 * Builds a row of layout pills once, when the component starts, inside the title bar of the window
 * it sits on, just left of that bar's close button. Every layout in Themes.Layouts gets a pill
 * showing its icon. The Original pill is lit and has no click action, and every other pill asks
 * TabStyleUI to switch to its layout.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TabStyle
{
    // Adds a row of layout pills to the title bar of TabInfo's own window, so the
    // player can switch back to one of TabStyle's layouts.
    internal class OriginalSwitcher : MonoBehaviour
    {
        void Start()
        {
            try { Build(); }
            catch (Exception e) { TabStyle.Log.LogWarning($"Couldn't add theme buttons to TabInfo: {e.Message}"); }
        }

        // A dim row just left of TabInfo's close button in its title bar, the
        // "Original" pill lit.
        private void Build()
        {
            var title = transform.Find("Title Bar") as RectTransform;
            if (title == null) return;
            var close = title.Find("Close") as RectTransform;

            // Everything is sized from the title bar height, with a floor of 16: a bar 40 high
            // gives s = 31.2, and a bar 15 high gives 16.
            var s = Mathf.Max(16f, title.rect.height * 0.78f);
            float closeW = close != null ? close.rect.width : s;

            var strip = UIKit.Box(title, Bg, Mathf.RoundToInt(s * 0.22f), "TabStyle Themes", true);
            var rt = strip.rectTransform;
            rt.anchorMax = rt.anchorMin = new Vector2(1f, 0.5f);
            rt.pivot = new Vector2(1f, 0.5f);
            // The strip's right edge sits left of the close button by that button's width plus
            // 0.4s, and with no close button the width is taken as s; for example, a close button
            // 30 wide with s = 31.2 gives x = -42.48.
            rt.anchoredPosition = new Vector2(-(closeW + s * 0.4f), 0f);
            var fitter = strip.gameObject.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var pad = Mathf.RoundToInt(s * 0.1f);
            UIKit.HL(strip, pad, pad, pad, pad, pad, TextAnchor.MiddleCenter, false, false);

            // The pill height fills the strip minus its padding: s = 31.2 gives pad = 3 and h =
            // 25.2, so each pill is 31.5 wide.
            var h = s - pad * 2;

            foreach (var layout in Themes.Layouts)
            {
                bool active = layout == LayoutKind.Original;
                var pill = UIKit.Box(strip.transform, active ? Hover : new Color(0, 0, 0, 0), Mathf.RoundToInt(h * 0.2f), "Layout " + layout, true);
                UIKit.LE(pill, h * 1.25f, h * 1.25f, 0, h, h, 0);
                var icon = UIKit.Rect(pill.transform, "Icon");
                icon.anchorMax = icon.anchorMin = new Vector2(0.5f, 0.5f);
                icon.sizeDelta = new Vector2(h * 0.75f, h * 0.53f);
                TabStyleUI.LayoutIcon(icon, layout, active ? ActiveIcon : Icon);
                // Each foreach iteration captures its own layout variable, so every button
                // switches to the layout it was built for.
                if (!active)
                    UIKit.MakeButton(pill, () =>
                    {
                        var ui = TabStyleUI.Instance;
                        if (ui != null) ui.SwitchFromOriginal(layout);
                    }, pill.color, Hover);
            }

            strip.transform.SetAsLastSibling(); // drawn over the rest of the title bar
        }

        private static readonly Color Bg = new Color(0.16f, 0.16f, 0.16f, 0.92f);
        private static readonly Color Hover = new Color(0.32f, 0.32f, 0.32f, 1f);
        private static readonly Color Icon = new Color(0.86f, 0.86f, 0.86f, 1f);
        private static readonly Color ActiveIcon = new Color(1f, 0.62f, 0.35f, 1f);
    }
}
