// Replacement for the mod TabInfo, which can't be had here: a small working version. Mods register
// categories and stats in it; its own "Basic Stats" read each player's numbers from the game; Tab
// (ToggleTabFrame) opens and closes its window, which lists each player's stats where they show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using TMPro;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;

namespace TabInfo
{
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInPlugin("com.willuwontu.rounds.tabinfo", "TabInfo", "1.0.0")]
    public class TabInfo : BaseUnityPlugin
    {
        public static TabInfo instance;
        public List<AudioClip> click;

        private void Awake()
        {
            instance = this;
            click = Enumerable.Range(1, 3).Select(i => new AudioClip { name = "Click " + i }).ToList();
            Utils.TabInfoManager.Setup();
        }
    }
}

namespace TabInfo.Utils
{
    public static class TabInfoManager
    {
        public static readonly string[] BasicStatNames =
            { "Damage", "Attack Speed", "Block Cooldown", "Reload Time", "Ammo", "Movespeed", "Bullets", "Bounces" };

        public static Dictionary<string, StatCategory> Categories = new Dictionary<string, StatCategory>();
        public static StatCategory basicStats;
        public static TabFrame tabFrame;
        public static GameObject canvas, cardHolderTemplate, statObjectTemplate;
        public static List<string> hiddenGameModes = new List<string>();
        private static TMP_FontAsset font;

        public static int CurrentRound { get; set; }
        public static int CurrentPoint { get; set; }
        public static int RoundsToWin => Setting("roundsToWinGame");
        public static int PointsToWin => Setting("pointsToWinRound");

        private static int Setting(string key)
            => GameModeManager.CurrentHandler?.Settings.TryGetValue(key, out object v) == true ? (int)v : 0;

        internal static void Setup()
        {
            Categories = new Dictionary<string, StatCategory>();
            hiddenGameModes = new List<string>();
            tabFrame = null;
            CurrentRound = CurrentPoint = 0;
            // Latin letters, digits and signs, as TabInfo's font has them.
            font = new TMP_FontAsset("TabInfo Font", Enumerable.Range(32, 224).Where(c => c < 127 || c > 159).Select(c => (char)c));
            canvas = new GameObject("TabInfo Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            statObjectTemplate = new GameObject("Stat Object", typeof(RectTransform));
            statObjectTemplate.AddComponent<TextMeshProUGUI>().font = font;
            cardHolderTemplate = new GameObject("Card Holder", typeof(RectTransform));

            basicStats = RegisterCategory("Basic Stats", 0);
            RegisterStat(basicStats, "HP", p => true, p => $"{p.data.health:0}/{p.data.maxHealth:0}");
            foreach (string name in BasicStatNames)
                RegisterStat(basicStats, name, p => p.data.numbers.ContainsKey(name), p => p.data.numbers[name]);
        }

        public static StatCategory RegisterCategory(string name, int priority)
            => Categories[name] = new StatCategory { name = name, priority = priority };

        public static Stat RegisterStat(StatCategory category, string name, Func<Player, bool> displayCondition, Func<Player, string> displayValue)
            => category.Stats[name] = new Stat { name = name, displayCondition = displayCondition, displayValue = displayValue };

        public static bool IsLockingInput
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => tabFrame != null && tabFrame.toggled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ToggleTabFrame()
        {
            if (tabFrame != null)
            {
                UnityEngine.Object.Destroy(tabFrame.gameObject);
                tabFrame = null;
                return;
            }
            if (hiddenGameModes.Contains(GameModeManager.CurrentHandlerID ?? "")) return;

            var window = new GameObject("TabFrame", typeof(RectTransform));
            window.transform.SetParent(canvas.transform, false);
            tabFrame = window.AddComponent<TabFrame>();
            tabFrame.toggled = true;
            RectTransform bar = Part(window.transform, "Title Bar", 0f, 40f);
            Text(bar, "Title", GameModeManager.CurrentHandler?.Name ?? "TabInfo");
            RectTransform close = Part(bar, "Close", 40f, 40f);
            close.gameObject.AddComponent<Button>().onClick.AddListener(ToggleTabFrame);
            Text(close, "X", "X");
            foreach (Player p in PlayerManager.instance != null ? PlayerManager.instance.players : new List<Player>())
            {
                Transform block = Text(window.transform, "Player " + p.playerID, p.data.view?.Owner?.NickName ?? "Player " + (p.playerID + 1));
                foreach (StatCategory c in Categories.Values.OrderBy(c => c.priority).Where(c => c.DisplayCondition(p)))
                {
                    Transform cat = Text(block, c.name, c.name);
                    foreach (Stat s in c.Stats.Values.Where(s => s.DisplayCondition(p)))
                        Text(cat, s.name, s.name + ": " + s.DisplayValue(p));
                }
            }
        }

        private static RectTransform Part(Transform parent, string name, float width, float height)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform), typeof(Image)).transform;
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(width, height);
            return rt;
        }

        private static Transform Text(Transform parent, string name, string text)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            t.font = font;
            t.text = text;
            return go.transform;
        }
    }

    public class StatCategory
    {
        public string name;
        public int priority;
        public Dictionary<string, Stat> Stats = new Dictionary<string, Stat>();
        public bool DisplayCondition(Player player) => Stats.Values.Any(s => s.DisplayCondition(player));
    }

    public class Stat
    {
        public string name;
        internal Func<Player, bool> displayCondition;
        internal Func<Player, string> displayValue;
        public bool DisplayCondition(Player player) => displayCondition(player);
        public string DisplayValue(Player player) => displayValue(player);
    }

    public class TabFrame : MonoBehaviour
    {
        public bool toggled;
    }
}
