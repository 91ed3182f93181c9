using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using TabInfo.Utils;
using TMPro;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TabStyle.Tests
{
    /// <summary>
    /// A game with the plug-ins loaded as BepInEx loads them (Unbound, TabInfo, CatInfo, then TabStyle),
    /// driven as a player drives it: players join, Tab is pressed, objects are clicked by name.
    /// </summary>
    internal sealed class Game : IDisposable
    {
        internal readonly EscapeMenuHandler EscMenu;

        internal Game()
        {
            // Tests share static state, which is why the assembly turns off parallel runs and each
            // Game starts from a reset engine.
            Engine.Reset();
            // As in a new process, CatInfoBridge has not looked for CatInfo yet.
            typeof(CatInfoBridge).GetField("searched", AccessTools.all).SetValue(null, false);
            ((IList)typeof(CatInfoBridge).GetField("flagHolders", AccessTools.all).GetValue(null)).Clear();
            // TabStyle loads last, after the plug-ins it reads from.
            Chainloader.Load(typeof(Unbound), typeof(TabInfo.TabInfo), typeof(CatInfo.CatInfo), typeof(TabStyle));
            // Without a PlayerManager, TabInfo's window lists no players.
            new GameObject("PlayerManager").AddComponent<PlayerManager>();
            EscMenu = new GameObject("Escape Menu").AddComponent<EscapeMenuHandler>();
            Engine.RunFrame();
        }

        /// <summary>
        /// TabStyle's patches are removed so the next Game patches afresh and they do not pile up.
        /// </summary>
        public void Dispose() => new Harmony(TabStyle.ModId).UnpatchAll(TabStyle.ModId);

        internal static TabStyleUI UI => TabStyleUI.Instance;

        internal Player Join(string name, int team, bool local = false) => PlayerManager.instance.AddPlayer(name, team, local);

        /// <summary>
        /// The defaults of 5 rounds and 2 points are what the "x/5 Rounds    y/2 Points" lines in
        /// the tests come from.
        /// </summary>
        internal void Start(string mode = "Deathmatch", int rounds = 5, int points = 2)
        {
            GameModeManager.SetGameMode(mode, rounds, points);
            GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
        }

        // Ann (local) and Bob on team 0, Cleo on team 1, in a running game.
        internal Player[] Match()
        {
            var players = new[] { Join("Ann", 0, true), Join("Bob", 0), Join("Cleo", 1) };
            players[0].data.numbers["Damage"] = "55";
            players[1].data.health = 30f;
            players[2].data.numbers["Bullets"] = "3";
            Start();
            return players;
        }

        /// <summary>
        /// Tab goes through TabInfo's toggle, as the key does, so whatever TabStyle hooks onto it
        /// decides which window opens.
        /// </summary>
        internal void Tab() => TabInfoManager.ToggleTabFrame();

        internal void Frames(int n = 1)
        {
            for (int i = 0; i < n; i++) Engine.RunFrame();
        }

        internal static GameObject Find(string path) => GameObject.Find(path);

        internal void Click(string path) => Pointer(path, ExecuteEvents.pointerClickHandler);
        internal void Hover(string path) => Pointer(path, ExecuteEvents.pointerEnterHandler);
        internal void Unhover(string path) => Pointer(path, ExecuteEvents.pointerExitHandler);

        // The pointer on the named object, then a frame for the screen to catch up.
        private void Pointer<T>(string path, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            GameObject target = Find(path);
            // This fails with the path instead of a null reference further on.
            Assert.True(target != null, "nothing named " + path);
            // ExecuteHierarchy passes the event up to the first parent that handles it, so a path
            // may name a label inside a button.
            ExecuteEvents.ExecuteHierarchy(target, new PointerEventData(EventSystem.current), handler);
            Frames();
        }

        internal static string Text(string path) => Find(path).GetComponent<TextMeshProUGUI>().text;

        // Every text shown under the object (by default, the whole styled screen).
        internal static List<string> Texts(string path = "TabStyle")
        {
            GameObject root = Find(path);
            // An absent root gives an empty list, so DoesNotContain also passes when the section
            // was never built.
            return root == null ? new List<string>() : root.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToList();
        }
    }
}
