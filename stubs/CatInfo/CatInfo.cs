// Replacement for the mod CatInfo, which can't be had here: a small working version in an assembly of
// its own. It adds a category of stats to TabInfo, each hidden while the player's value is the
// default, unless "Always Show Stats" was set when the stat was made.
using System;
using BepInEx;
using BepInEx.Configuration;
using TabInfo.Utils;

namespace CatInfo
{
    [BepInDependency("com.willuwontu.rounds.tabinfo")]
    [BepInPlugin("com.rounds.catinfo", "CatInfo", "1.0.0")]
    public class CatInfo : BaseUnityPlugin
    {
        private static ConfigEntry<bool> alwaysShow;

        public static bool AllwaysShowStats
        {
            get => alwaysShow.Value;
            set => alwaysShow.Value = value;
        }

        private void Awake()
        {
            alwaysShow = Config.Bind("Stats", "Always Show Stats", false, "Show every stat, even where it is the default.");
            StatCategory category = TabInfoManager.RegisterCategory("CatInfo", 5);
            Add(category, "Max HP", 100f, p => p.data.maxHealth);
            Add(category, "Cards Held", 0f, p => p.data.currentCards.Count);
        }

        private static void Add(StatCategory category, string name, float defaultValue, Func<Player, float> read)
        {
            var condition = new StatCondition { ASS = AllwaysShowStats, defaultValue = defaultValue, read = read };
            TabInfoManager.RegisterStat(category, name, condition.Show, p => read(p).ToString("0.##"));
        }
    }

    internal sealed class StatCondition
    {
        public bool ASS;
        public float defaultValue;
        public Func<Player, float> read;

        public bool Show(Player player) => ASS || Math.Abs(read(player) - defaultValue) > 0.0001f;
    }
}
