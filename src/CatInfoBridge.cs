using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TabInfo.Utils;

namespace TabStyle
{
    /// <summary>
    /// CatInfo has a public, saved-to-disk "Always Show Stats" switch. CatInfo doesn't register its
    /// stats or its categories anywhere you can see, so this module goes and finds the switch on its own.
    ///
    /// The switch is a plain public static C# property, and CatInfo's display conditions are delegates
    /// over instances that carry their own copy of it in a bool field. So: find the switch by name,
    /// collect those instances from the stats' display conditions, and write the switch's value onto
    /// their field whenever it changes. Nobody's DisplayCondition method is ever patched.
    ///
    /// Nothing here survives CatInfo not being installed: the property is found by name and simply not
    /// found.
    /// </summary>
    internal static class CatInfoBridge
    {
        private static PropertyInfo setting;
        private static FieldInfo flagField;
        private static readonly List<object> flagHolders = new List<object>();
        private static bool searched;

        /// <summary>
        /// Runs Find on each read until the search has settled. True only when the property was
        /// found and at least one holder was collected.
        /// </summary>
        internal static bool Available { get { Find(); return setting != null && flagHolders.Count > 0; } }

        internal static bool Value
        {
            get
            {
                if (!Available) return false;
                // A read that throws reports false, the same as when CatInfo is absent.
                try { return (bool)setting.GetValue(null, null); } catch { return false; }
            }
        }

        internal static void Set(bool value)
        {
            if (!Available) return;
            // Apply runs even if saving threw, so the shown stats still follow the toggle until
            // the next restart.
            try { setting.SetValue(null, value, null); }
            catch (Exception e) { TabStyle.Log.LogWarning("Couldn't save CatInfo's setting: " + e.Message); }
            Apply(value);
        }

        internal static void Sync() { if (Available) Apply(Value); }

        private static void Apply(bool value)
        {
            foreach (var holder in flagHolders)
            {
                try { flagField.SetValue(holder, value); } catch { }
            }
        }

        private static void Find()
        {
            // Once settled, the search never runs again, so holders from later-registered stats
            // are never picked up.
            if (searched) return;
            try
            {
                Type catInfo = AccessTools.TypeByName("CatInfo.CatInfo");
                if (catInfo == null)
                {
                    searched = true;  // really gone, not just not looked through yet
                    return;
                }
                setting = AccessTools.Property(catInfo, "AllwaysShowStats");
                if (setting == null || setting.PropertyType != typeof(bool))
                {
                    setting = null;
                    searched = true;
                    return;
                }
                FieldInfo delegateField = AccessTools.Field(typeof(Stat), "displayCondition");
                if (delegateField == null)
                {
                    searched = true;
                    return;
                }
                Assembly assembly = catInfo.Assembly;
                var seen = new HashSet<object>();
                bool foundCondition = false;
                foreach (StatCategory category in TabInfoManager.Categories.Values)
                {
                    foreach (Stat stat in category.Stats.Values)
                    {
                        if (!(delegateField.GetValue(stat) is Delegate cond)) continue;
                        object target = cond.Target;
                        // Only delegates bound to an object from CatInfo's own assembly count. A
                        // static method's delegate has a null Target and is skipped.
                        if (target == null || target.GetType().Assembly != assembly) continue;
                        // This is set before the field check. A CatInfo condition without a usable
                        // "ASS" field still ends the search, and leads to the log line below.
                        foundCondition = true;
                        FieldInfo f = AccessTools.Field(target.GetType(), "ASS");
                        if (f == null || f.FieldType != typeof(bool) || f.IsStatic) continue;
                        flagField = f;
                        // Several stats can share one target, so seen keeps each holder once.
                        // flagField is overwritten by every match, and Apply uses the last one on
                        // all holders.
                        if (seen.Add(target)) flagHolders.Add(target);
                    }
                }
                // Only settle for good once there is something there to find, or CatInfo may simply
                // not have loaded its stats yet.
                if (foundCondition) searched = true;
                if (foundCondition && flagHolders.Count == 0)
                    TabStyle.Log.LogInfo("CatInfo found, but its 'Always Show Stats' switch couldn't be reached." +
                        " The ALL STATS toggle is hidden.");
            }
            catch (Exception e)
            {
                // Any exception ends the search for good and leaves Available false.
                searched = true;
                setting = null;
                flagHolders.Clear();
                TabStyle.Log.LogWarning("CatInfo hookup skipped: " + e.Message);
            }
        }
    }
}
