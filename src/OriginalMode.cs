/*
 * Reads TabInfo's window from a private static field by reflection, with the field handles
 * resolved lazily and cached. OpenTabInfo opens that window if it is not already active and then
 * attaches an OriginalSwitcher to it. CloseTabInfo clears the frame's toggled flag, hides the
 * frame and destroys it.
 */
using System;
using System.Reflection;
using HarmonyLib;
using TabInfo.Utils;

namespace TabStyle
{
    // The "Original" layout - put TabInfo's own, unrestyled window back up instead of
    // drawing ours. A switcher is attached to that window for switching back.
    internal static class OriginalMode
    {
        private static FieldInfo tabFrameField;
        private static FieldInfo toggledField;

        /// <summary>
        /// A field that cannot be found stays null, and later uses go through null-conditional
        /// calls, so they yield null or do nothing.
        /// </summary>
        private static void Init()
        {
            if (tabFrameField == null) tabFrameField = AccessTools.Field(typeof(TabInfoManager), "tabFrame");
            if (toggledField == null) toggledField = AccessTools.Field(typeof(TabFrame), "toggled");
        }

        internal static TabFrame CurrentFrame
        {
            get
            {
                Init();
                try
                {
                    var frame = tabFrameField?.GetValue(null) as TabFrame;
                    // Unity's equality treats a destroyed frame as null, so this returns a real
                    // null instead of a dead object.
                    return frame != null ? frame : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        internal static bool TabInfoOpen
        {
            get
            {
                var frame = CurrentFrame;
                return frame != null && frame.gameObject.activeSelf;
            }
        }

        internal static void OpenTabInfo()
        {
            try
            {
                // Toggles only when no active frame exists, so a window that is already open stays
                // open.
                if (!TabInfoOpen) TabInfoManager.ToggleTabFrame();
                Attach();
            }
            catch (Exception e)
            {
                TabStyle.Log.LogWarning($"Couldn't open TabInfo's window: {e.Message}");
            }
        }

        internal static void CloseTabInfo()
        {
            Init();
            var frame = CurrentFrame;
            if (frame == null) return;
            try { toggledField?.SetValue(frame, false); }
            catch { }
            // Hides the window at once, since Destroy only takes effect later in the frame.
            frame.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(frame.gameObject);
        }

        internal static void Attach()
        {
            var frame = CurrentFrame;
            if (frame == null || !frame.gameObject.activeSelf) return;
            if (frame.GetComponent<OriginalSwitcher>() != null) return;
            frame.gameObject.AddComponent<OriginalSwitcher>();
        }
    }
}
