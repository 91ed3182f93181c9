using HarmonyLib;
using TabInfo.Utils;

namespace TabStyle
{
    internal static class Mode
    {
        /// <summary>Whether the styled menu should draw right now.</summary>
        internal static bool Styled => TabStyleUI.Ready && TabStyle.LayoutSetting.Value != LayoutKind.Original;
    }

    [HarmonyPatch(typeof(TabInfoManager), "ToggleTabFrame")]
    internal static class ToggleTabFramePatch
    {
        /// <summary>
        /// Runs ahead of other prefixes. Returning false skips TabInfo's own toggle and any later
        /// prefixes.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        static bool Prefix()
        {
            if (!Mode.Styled) return true;
            TabStyleUI.Instance.Toggle();
            return false;
        }

        /// <summary>
        /// Harmony runs this even when the prefix skipped the original. The check limits it to the
        /// Original layout, where TabInfo's frame was actually toggled.
        /// </summary>
        static void Postfix()
        {
            if (TabStyleUI.Ready && TabStyle.LayoutSetting.Value == LayoutKind.Original)
                OriginalMode.Attach();
        }
    }

    [HarmonyPatch(typeof(TabInfoManager), "IsLockingInput", MethodType.Getter)]
    internal static class IsLockingInputPatch
    {
        [HarmonyPriority(Priority.First)]
        static bool Prefix(ref bool __result)
        {
            if (!Mode.Styled) return true;
            // Locked while the menu is open, and for the frame in which Esc closed it.
            __result = TabStyleUI.Instance.IsOpen || TabStyleUI.Instance.ClosedByEscThisFrame;
            return false;
        }
    }

    [HarmonyPatch(typeof(EscapeMenuHandler), "ToggleEsc")]
    internal static class EscapeMenuPatch
    {
        [HarmonyPriority(Priority.First)]
        static bool Prefix()
        {
            // While the styled menu is open, Esc closes it instead of toggling the game's menu.
            if (TabStyleUI.Ready && TabStyleUI.Instance.IsOpen)
            {
                // Returning false keeps the same key press from also opening the escape menu.
                TabStyleUI.Instance.CloseFromEsc();
                return false;
            }
            return true;
        }
    }
}
