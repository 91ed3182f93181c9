using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TabInfo.Utils;
using TMPro;
using UnityEngine;

namespace TabStyle
{
    /// <summary>
    /// Everything TabStyle knows about TabInfo comes through here: which stats a player has, what
    /// they're worth, what a player's "Basic Stats" look like, and the pieces of TabInfo's own
    /// scene it borrows - the Canvas to draw the menu on and the font its text comes from.
    /// </summary>
    internal static class TabInfoBridge
    {
        private static Func<Stat, Player, bool> statVisible;
        private static Func<Stat, Player, string> statValue;
        private static Func<StatCategory, Player, bool> categoryVisible;
        private static FieldInfo canvasField, cardHolderField, statObjectField, hiddenModesField;
        private static bool initialized;

        internal static bool Ready { get; private set; }

        /// <summary>
        /// Hooks TabInfo's stat and category methods and fields once; if that fails, Ready stays
        /// false and TabInfo's own UI is left in place.
        /// </summary>
        internal static void Init()
        {
            if (initialized) return;
            // This is set before the try, so a failed Init is never retried.
            initialized = true;
            try
            {
                statVisible      = MakeDelegate<Func<Stat, Player, bool>>(typeof(Stat), "DisplayCondition");
                statValue        = MakeDelegate<Func<Stat, Player, string>>(typeof(Stat), "DisplayValue");
                categoryVisible  = MakeDelegate<Func<StatCategory, Player, bool>>(typeof(StatCategory), "DisplayCondition");
                canvasField      = AccessTools.Field(typeof(TabInfoManager), "canvas");
                cardHolderField  = AccessTools.Field(typeof(TabInfoManager), "cardHolderTemplate");
                statObjectField  = AccessTools.Field(typeof(TabInfoManager), "statObjectTemplate");
                hiddenModesField = AccessTools.Field(typeof(TabInfoManager), "hiddenGameModes");
                // Ready depends only on the three delegates. A missing field just makes its getter
                // return null.
                Ready = statVisible != null && statValue != null && categoryVisible != null;
                if (!Ready)
                    TabStyle.Log.LogError("Could not hook TabInfo's stat methods. TabStyle will leave TabInfo's own UI in place.");
            }
            catch (Exception e)
            {
                Ready = false;
                TabStyle.Log.LogError("Failed to read TabInfo. TabStyle will leave TabInfo's own UI in place.\n" + e);
            }
        }

        private static T MakeDelegate<T>(Type type, string name) where T : class
        {
            // Only the overload that takes a single Player.
            MethodInfo m = AccessTools.Method(type, name, new[] { typeof(Player) });
            if (m == null) return null;
            // CreateDelegate throws when the method's signature doesn't bind to T.
            try { return Delegate.CreateDelegate(typeof(T), m) as T; }
            catch
            {
                // Fall back to invoking through reflection.
                if (typeof(T) == typeof(Func<Stat, Player, bool>))
                    return new Func<Stat, Player, bool>((s, p) => (bool)m.Invoke(s, new object[] { p })) as T;
                if (typeof(T) == typeof(Func<Stat, Player, string>))
                    return new Func<Stat, Player, string>((s, p) => (string)m.Invoke(s, new object[] { p })) as T;
                if (typeof(T) == typeof(Func<StatCategory, Player, bool>))
                    return new Func<StatCategory, Player, bool>((c, p) => (bool)m.Invoke(c, new object[] { p })) as T;
                // Only the three delegate types used here have a fallback. Any other T gives null.
                return null;
            }
        }

        internal static GameObject Canvas => Get<GameObject>(canvasField);
        internal static GameObject CardHolderTemplate => Get<GameObject>(cardHolderField);

        private static T Get<T>(FieldInfo f) where T : class
        {
            // A missing field yields null. These are static fields, so they are read with a null
            // target.
            try { return f?.GetValue(null) as T; } catch { return null; }
        }

        /// <summary>
        /// A font for the menu: TabInfo's own stat template's, then whatever TMP made the default
        /// font asset, then the first one loaded anywhere.
        /// </summary>
        internal static TMP_FontAsset FindFont()
        {
            try
            {
                GameObject go = Get<GameObject>(statObjectField);
                // Inactive children are included, since a template object is normally kept
                // inactive.
                TextMeshProUGUI t = go != null ? go.GetComponentInChildren<TextMeshProUGUI>(true) : null;
                if (t != null && t.font != null) return t.font;
            }
            catch { }
            if (TMP_Settings.defaultFontAsset != null) return TMP_Settings.defaultFontAsset;
            return Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
        }

        internal static bool IsHiddenGameMode()
        {
            try
            {
                List<string> hidden = Get<List<string>>(hiddenModesField);
                string current = UnboundLib.GameModes.GameModeManager.CurrentHandlerID;
                // Any failure, or a missing list or mode id, counts as not hidden.
                return hidden != null && current != null && hidden.Contains(current);
            }
            catch { return false; }
        }

        /// <summary>
        /// An exception from any mod's condition hides that stat instead of stopping the snapshot.
        /// </summary>
        internal static bool StatVisible(Stat s, Player p)
        { try { return statVisible(s, p); } catch { return false; } }
        internal static string StatValue(Stat s, Player p)
        { try { return statValue(s, p) ?? ""; } catch { return ""; } }
        internal static bool CategoryVisible(StatCategory c, Player p)
        { try { return categoryVisible(c, p); } catch { return false; } }

        /// <summary>The name of TabInfo's Basic Stats category.</summary>
        internal static string BasicCategoryName
        { get { try { return TabInfoManager.basicStats?.name ?? "Basic Stats"; } catch { return "Basic Stats"; } } }

        internal static List<StatCategory> OrderedCategories()
        {
            try
            {
                // Categories are ordered by priority, then by name ignoring case. A null name
                // sorts as empty.
                return TabInfoManager.Categories.Values.Where(c => c != null)
                                     .OrderBy(c => c.priority)
                                     .ThenBy(c => (c.name ?? "").ToLowerInvariant()).ToList();
            }
            catch { return new List<StatCategory>(); }
        }

        internal static List<Stat> OrderedStats(StatCategory c)
        {
            // Stats are ordered by name only, with a null name sorting as empty. A failure gives
            // an empty list, so the category shows nothing.
            try { return c.Stats.Values.Where(s => s != null).OrderBy(s => s.name ?? "").ToList(); }
            catch { return new List<Stat>(); }
        }
    }
}
