/*
 * Serves as the BepInEx plugin entry point. Awake binds the config entries that other code reads
 * and applies every Harmony patch in the assembly. Start registers the mod with Unbound, adds the
 * TabStyleUI component to the plugin's own GameObject, and hooks game start, game end and leaving
 * a room so that each of them closes the Tab screen.
 */
using System.Collections;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnboundLib;
using UnboundLib.GameModes;

namespace TabStyle
{
    /// <summary>
    /// BepInEx loads Unbound and TabInfo before this plugin and skips this plugin if either one is
    /// absent; BepInProcess limits it to the Rounds executable.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInDependency(TabInfoGuid)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class TabStyle : BaseUnityPlugin
    {
        public const string ModId = "com.example.rounds.tabstyle";
        public const string ModName = "TabStyle";
        public const string Version = "1.0.5";
        public const string ModInitials = "TS";
        /// <summary>
        /// This value must match TabInfo's plugin GUID for the dependency attribute above to
        /// resolve.
        /// </summary>
        internal const string TabInfoGuid = "com.willuwontu.rounds.tabinfo";

        internal static TabStyle Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }

        /// <summary>
        /// These are null until Awake runs, and each one is backed by the plugin's BepInEx config
        /// file.
        /// </summary>
        internal static ConfigEntry<LayoutKind> LayoutSetting;
        internal static ConfigEntry<PaletteKind> PaletteSetting;
        internal static ConfigEntry<bool> ShowCardsSetting;
        internal static ConfigEntry<bool> YouFirstSetting;
        internal static ConfigEntry<string> CollapsedSetting;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // Bind returns the value already saved in the config file if there is one, and
            // otherwise the default given here.
            LayoutSetting = Config.Bind("Theme", "Layout", LayoutKind.Split,
                "Which layout the Tab screen uses. You can also change this with the buttons in the top right of the Tab screen.");
            PaletteSetting = Config.Bind("Theme", "Colors", PaletteKind.Midnight,
                "Which color palette the Tab screen uses. You can also change this with the color dots in the top right of the Tab screen.");
            ShowCardsSetting = Config.Bind("Theme", "ShowCards", false,
                "Show each player's cards. Toggle it with the CARDS button in the top right of the Tab screen.");
            YouFirstSetting = Config.Bind("Theme", "YouFirst", true,
                "Put you at the top (or left) of every list so you never have to scroll to find yourself. Toggle it with the YOU FIRST button in the top right of the Tab screen.");
            CollapsedSetting = Config.Bind("Theme", "CollapsedSections", "",
                "Stat sections you collapsed (remembered between games). Managed by the mod.");

            new Harmony(ModId).PatchAll(typeof(TabStyle).Assembly);
        }

        private void Start()
        {
            Unbound.RegisterClientSideMod(ModId);
            Unbound.RegisterCredits(ModName, new[] { ModInitials, "Built on TabInfo by tabinfo-author" }, new[] { "Thunderstore" }, new[] { "https://thunderstore.io/c/rounds/p/ExampleAuthor/" });

            gameObject.AddComponent<TabStyleUI>();

            GameModeManager.AddHook(GameModeHooks.HookGameStart, CloseHook);
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, CloseHook);
            Unbound.OnLeftRoom += delegate { TabStyleUI.Instance?.Close(); };
        }

        // The scoreboard is only useful for the game you're in; pop it shut the
        // moment a game starts or ends.
        private static IEnumerator CloseHook(IGameModeHandler gm)
        {
            TabStyleUI.Instance?.Close();
            // The coroutine ends at once, so the game mode has nothing to wait on.
            yield break;
        }
    }
}
