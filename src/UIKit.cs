using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TabStyle
{
    /// <summary>
    /// The pieces every part of the screen is built from: boxes, texts, layout groups, buttons and
    /// scroll areas.
    /// </summary>
    internal static class UIKit
    {
        /// <summary>
        /// Sets the bar's thickness, the gap of BarWidth + 2 kept free beside the viewport, and the
        /// handle's corner radius.
        /// </summary>
        private const int BarWidth = 6;

        /// <summary>
        /// Read only when a text is made, so texts made before this is set keep TextMeshPro's
        /// default font.
        /// </summary>
        internal static TMP_FontAsset Font { get; set; }

        // One rounded sprite per radius, shared by every box with that radius.
        private static readonly Dictionary<int, Sprite> rounded = new Dictionary<int, Sprite>();

        internal static RectTransform Rect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // With worldPositionStays false, the new object sits at the parent's origin at scale
            // 1, whatever the parent's world transform.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        internal static void Stretch(RectTransform rt, float left, float right, float top, float bottom)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            // Right and top are insets, so they are negated: Stretch(rt, 4, 4, 4, 4) leaves 4 px
            // free on every side.
            rt.offsetMax = new Vector2(-right, -top);
        }

        internal static Image Box(Transform parent, Color color, int radius, string name, bool raycast)
        {
            Image img = Rect(parent, name).gameObject.AddComponent<Image>();
            img.color = color;
            img.raycastTarget = raycast;
            // A radius of 0 leaves a plain square with no sprite.
            if (radius > 0)
            {
                img.sprite = Rounded(radius);
                img.type = Image.Type.Sliced;
            }
            return img;
        }

        /// <summary>
        /// A box of the border colour holding a box of the fill colour; returns the inner one. The outer
        /// one wraps the inner one, so it is as large as what the inner one holds.
        /// </summary>
        internal static Image Bordered(Transform parent, Color fill, Color border, int radius, int width, string name)
        {
            Image outer = Box(parent, border, radius, name + " Border", false);
            // The padding of width on every side is what shows as the border ring around the inner
            // box.
            VL(outer, 0f, width, width, width, width, TextAnchor.UpperLeft, true, true);
            // The inner corners follow the outer curve. For example, radius 8 with width 2 gives
            // 6; radius 1 with width 2 clamps to 0, a square.
            return Box(outer.transform, fill, Mathf.Max(0, radius - width), name, false);
        }

        internal static void HL(Component target, float spacing, int left, int right, int top, int bottom, TextAnchor align,
            bool expandWidth, bool expandHeight)
        {
            Group(target.gameObject.AddComponent<HorizontalLayoutGroup>(), spacing, left, right, top, bottom, align, expandWidth, expandHeight);
        }

        internal static void VL(Component target, float spacing, int left, int right, int top, int bottom, TextAnchor align,
            bool expandWidth, bool expandHeight)
        {
            Group(target.gameObject.AddComponent<VerticalLayoutGroup>(), spacing, left, right, top, bottom, align, expandWidth, expandHeight);
        }

        private static void Group(HorizontalOrVerticalLayoutGroup g, float spacing, int left, int right, int top, int bottom,
            TextAnchor align, bool expandWidth, bool expandHeight)
        {
            g.spacing = spacing;
            g.padding = new RectOffset(left, right, top, bottom);
            g.childAlignment = align;
            // The group sizes its children from their layout elements; without this, sizes set
            // through LE would have no effect.
            g.childControlWidth = true;
            g.childControlHeight = true;
            g.childForceExpandWidth = expandWidth;
            g.childForceExpandHeight = expandHeight;
        }

        /// <summary>Sets the target's layout sizes; -1 leaves one unset, as in Unity's LayoutElement.</summary>
        internal static LayoutElement LE(Component target, float minWidth, float preferredWidth, float flexibleWidth,
            float minHeight, float preferredHeight, float flexibleHeight)
        {
            // An existing LayoutElement is reused, so a second call overwrites the sizes instead
            // of adding another component.
            LayoutElement le = target.GetComponent<LayoutElement>() ?? target.gameObject.AddComponent<LayoutElement>();
            le.minWidth = minWidth;
            le.preferredWidth = preferredWidth;
            le.flexibleWidth = flexibleWidth;
            le.minHeight = minHeight;
            le.preferredHeight = preferredHeight;
            le.flexibleHeight = flexibleHeight;
            return le;
        }

        internal static TextMeshProUGUI Text(Transform parent, string text, float size, Color color, FontStyles style,
            TextAlignmentOptions align, bool ellipsis, string name)
        {
            TextMeshProUGUI t = Rect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
            if (Font != null) t.font = Font;
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.fontStyle = style;
            t.alignment = align;
            t.raycastTarget = false; // the box behind it takes the clicks
            // Text in a narrow cell is cut short rather than wrapped or widening the cell.
            t.enableWordWrapping = !ellipsis;
            t.overflowMode = ellipsis ? TextOverflowModes.Ellipsis : TextOverflowModes.Overflow;
            return t;
        }

        internal static void MakeButton(Image target, Action onClick, Color normal, Color hover, Action onEnter = null,
            Action onExit = null)
        {
            target.gameObject.AddComponent<Button>().onClick.AddListener(() =>
            {
                // The click sound plays before onClick, so it is heard even if onClick throws.
                TabStyleUI.PlayClick();
                onClick();
            });
            target.gameObject.AddComponent<HoverTint>().Init(target, normal, hover, onEnter, onExit);
        }

        /// <summary>A "v" of two strokes, turned by the angle.</summary>
        internal static void Chevron(Transform parent, float size, Color color, float angle)
        {
            RectTransform rt = Rect(parent, "Chevron");
            LE(rt, size, size, 0f, size, size, 0f);
            // Unity turns positive z angles anticlockwise, so the angle is negated to turn the
            // chevron clockwise.
            rt.localEulerAngles = new Vector3(0f, 0f, -angle);
            // For size 14, arm is 4.2, each stroke is 6.72 long, and width is clamped up to 2.
            float arm = size * 0.3f, width = Mathf.Max(2f, size / 7f);
            Stroke(rt, color, arm * 1.6f, width, new Vector2(-arm / 2f, 0f), -45f);
            Stroke(rt, color, arm * 1.6f, width, new Vector2(arm / 2f, 0f), 45f);
        }

        internal static RectTransform Cross(Transform parent, float size, Color color)
        {
            RectTransform rt = Rect(parent, "Cross");
            rt.sizeDelta = new Vector2(size, size);
            // The strokes are 1.3 times the size, a little under the square's diagonal of about
            // 1.41, so their ends stay inside the corners.
            Stroke(rt, color, size * 1.3f, 2f, Vector2.zero, 45f);
            Stroke(rt, color, size * 1.3f, 2f, Vector2.zero, -45f);
            return rt;
        }

        private static void Stroke(RectTransform parent, Color color, float length, float width, Vector2 at, float angle)
        {
            RectTransform s = Box(parent, color, 0, "Stroke", false).rectTransform;
            // Centre anchors make sizeDelta the stroke's real size and place it relative to the
            // parent's centre.
            s.anchorMin = s.anchorMax = new Vector2(0.5f, 0.5f);
            s.sizeDelta = new Vector2(length, width);
            s.anchoredPosition = at;
            s.localEulerAngles = new Vector3(0f, 0f, angle);
        }

        /// <summary>A box over the given fractions of its parent.</summary>
        internal static Image Block(RectTransform parent, Color color, float xMin, float yMin, float xMax, float yMax, int radius)
        {
            Image img = Box(parent, color, radius, "Block", false);
            img.rectTransform.anchorMin = new Vector2(xMin, yMin);
            img.rectTransform.anchorMax = new Vector2(xMax, yMax);
            // Zero offsets make the box exactly the anchored fraction: 0, 0, 0.5, 1 covers the
            // left half.
            img.rectTransform.offsetMin = img.rectTransform.offsetMax = Vector2.zero;
            return img;
        }

        internal static void Spacer(Transform parent, float flexibleWidth, float flexibleHeight)
        {
            // Zero min and preferred sizes mean the spacer takes only space left over by its
            // siblings.
            LE(Rect(parent, "Spacer"), 0f, 0f, flexibleWidth, 0f, 0f, flexibleHeight);
        }

        /// <summary>
        /// A scroll area, with a bar for each way it scrolls. Returns the content, which sits in the
        /// viewport, which sits in the area that holds the SmartScroll.
        /// </summary>
        internal static RectTransform Scroll(Transform parent, bool vertical, bool horizontal, Color barColor,
            out SmartScroll scroll, string name)
        {
            RectTransform area = Rect(parent, name);
            // Clear, but it catches the mouse, so the wheel scrolls over the gaps and the unclickable
            // parts of the content too, not only over its buttons.
            RectTransform viewport = Box(area, new Color(0f, 0f, 0f, 0f), 0, "Viewport", true).rectTransform;
            // Keeps BarWidth + 2 = 8 px free on the side of each bar, so the bar never covers the
            // content.
            Stretch(viewport, 0f, vertical ? BarWidth + 2 : 0f, 0f, horizontal ? BarWidth + 2 : 0f);
            viewport.gameObject.AddComponent<RectMask2D>();

            // Pinned to the top left and as large as what it holds; along a way it doesn't scroll, as
            // large as the view.
            RectTransform content = Rect(viewport, "Content");
            // Along a way it scrolls, both anchors meet at the top or left edge, so the fitter
            // alone sets the size there.
            content.anchorMin = new Vector2(0f, vertical ? 1f : 0f);
            content.anchorMax = new Vector2(horizontal ? 0f : 1f, 1f);
            content.pivot = new Vector2(0f, 1f);
            // A zero sizeDelta makes the content exactly as large as the viewport along a way it
            // doesn't scroll.
            content.sizeDelta = Vector2.zero;
            ContentSizeFitter fit = content.gameObject.AddComponent<ContentSizeFitter>();
            fit.horizontalFit = horizontal ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;
            fit.verticalFit = vertical ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;

            scroll = area.gameObject.AddComponent<SmartScroll>();
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.vertical = vertical;
            scroll.horizontal = horizontal;
            scroll.scrollSensitivity = 40f;
            // The bars are added after the viewport, so they draw over it.
            if (vertical) scroll.verticalScrollbar = Bar(area, barColor, true);
            if (horizontal) scroll.horizontalScrollbar = Bar(area, barColor, false);
            return content;
        }

        private static Scrollbar Bar(RectTransform area, Color color, bool vertical)
        {
            RectTransform rt = Rect(area, vertical ? "Vertical Bar" : "Horizontal Bar");
            rt.anchorMin = vertical ? new Vector2(1f, 0f) : Vector2.zero;
            rt.anchorMax = vertical ? Vector2.one : new Vector2(1f, 0f);
            rt.pivot = vertical ? new Vector2(1f, 0.5f) : new Vector2(0.5f, 0f);
            // A vertical bar is BarWidth wide along the right edge at full height; a horizontal
            // one is BarWidth tall along the bottom.
            rt.sizeDelta = vertical ? new Vector2(BarWidth, 0f) : new Vector2(0f, BarWidth);
            Scrollbar bar = rt.gameObject.AddComponent<Scrollbar>();
            bar.direction = vertical ? Scrollbar.Direction.BottomToTop : Scrollbar.Direction.LeftToRight;
            // With integer division the radius is 3, half the bar's 6 px, so the handle's ends are
            // fully round.
            Image handle = Box(rt, TabStyleUI.Alpha(color, 0.5f), BarWidth / 2, "Handle", true);
            Stretch(handle.rectTransform, 0f, 0f, 0f, 0f);
            bar.handleRect = handle.rectTransform;
            return bar;
        }

        /// <summary>
        /// A white square whose corners are rounded to the radius, sliced so the corners keep their size
        /// whatever the size of the box.
        /// </summary>
        private static Sprite Rounded(int radius)
        {
            // A cached sprite that Unity has destroyed compares equal to null, so it is built
            // again instead of reused.
            if (rounded.TryGetValue(radius, out Sprite sprite) && sprite != null) return sprite;
            // For radius 4 this is 10 by 10: two corners of 4 px with a 2 px middle that the
            // slicing stretches.
            int n = radius * 2 + 2;
            float half = n / 2f;
            var pixels = new Color[n * n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // How far the pixel's centre lies outside the corner's circle, smoothed over one pixel.
                    float dx = Mathf.Max(0f, Mathf.Abs(x + 0.5f - half) - (half - radius));
                    float dy = Mathf.Max(0f, Mathf.Abs(y + 0.5f - half) - (half - radius));
                    // A pixel centred exactly on the circle gets alpha 0.5; alpha reaches 1 half a
                    // pixel inside it and 0 half a pixel outside.
                    pixels[y * n + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(radius - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f));
                }
            }
            var tex = new Texture2D(n, n);
            tex.SetPixels(pixels);
            tex.Apply();
            // The border of radius on each side keeps the corners from being stretched when the
            // box is sliced.
            sprite = Sprite.Create(tex, new UnityEngine.Rect(0f, 0f, n, n), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(radius, radius, radius, radius));
            return rounded[radius] = sprite;
        }
    }
}
