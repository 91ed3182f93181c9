/*
 * Reads commands from standard input, one per line, and turns each into a call on the loaded mods
 * or the engine, so the TabStyle screens can be driven and inspected as text. Main loads the
 * plug-ins and creates the player manager and escape menu. It runs one frame so that each
 * behaviour's Start has run, then loops: a line is cut at '#', split on spaces and handed to Run,
 * and one frame passes after it. Run reports a command it can't carry out by returning a message.
 * A line with too few arguments, or a number that won't parse, is caught in Main and reported as
 * malformed.
 */
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using TabInfo.Utils;
using TMPro;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Does the host's part, so TabStyle can be used without the game: loads the plug-ins as BepInEx
    /// does, runs the engine's frames, sets up the match, takes the player's keys and mouse from typed
    /// lines (one frame passes after each), and prints the screen as text.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Kept from Main so that the esc and show commands reach the menu made at start-up.
        /// </summary>
        private static EscapeMenuHandler escMenu;

        private static void Main()
        {
            // The plug-ins' Awake runs during this call, before the player manager and escape menu
            // below exist.
            Chainloader.Load(typeof(Unbound), typeof(TabInfo.TabInfo), typeof(CatInfo.CatInfo), typeof(TabStyle.TabStyle));
            new GameObject("PlayerManager").AddComponent<PlayerManager>();
            escMenu = new GameObject("Escape Menu").AddComponent<EscapeMenuHandler>();
            AudioSource.Played += clip => Console.WriteLine("(sound: " + clip.name + ")");
            // One frame runs before any input is read, so Start has run on every behaviour before
            // the first command.
            Engine.RunFrame();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Text after a '#' is dropped, and repeated spaces give no empty words: "hp P1 50
                // 100 # hurt" gives hp, P1, 50 and 100.
                string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // A blank or comment-only line is skipped without running a frame.
                if (words.Length == 0) continue;
                try
                {
                    string error = Run(words[0], words.Skip(1).ToArray());
                    if (error != null) Console.WriteLine("error: " + error + ": " + line.Trim());
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    // A missing argument (an index past the end), a word that is not a number, or
                    // a number too big for its type ends up here.
                    Console.WriteLine("error: malformed line: " + line.Trim());
                }
                // This runs after every non-blank line, failed or not, so the UI has reacted
                // before the next command is read.
                Engine.RunFrame();
            }
        }

        // Carries out one command; returns what is wrong with it, or null.
        private static string Run(string command, string[] a)
        {
            Player p;
            switch (command)
            {
                case "player":
                    // Arguments: nick name, a whole number, then optionally the word local, which
                    // must match exactly; anything else there, or nothing, gives false.
                    PlayerManager.instance.AddPlayer(a[0], Int(a[1]), a.Length > 2 && a[2] == "local");
                    return null;
                case "hp":
                    // Named matches by nick name, so when two players share a name, the first in
                    // the manager's list is changed.
                    if ((p = Named(a[0])) == null) return "no player named " + a[0];
                    p.data.health = Float(a[1]);
                    p.data.maxHealth = Float(a[2]);
                    return null;
                case "card":
                    if ((p = Named(a[0])) == null) return "no player named " + a[0];
                    // The rarity word matches an enum member name regardless of case; every word
                    // after it, joined by single spaces, is the card's name.
                    if (!Enum.TryParse(a[1], true, out CardInfo.Rarity rarity)) return "no rarity " + a[1];
                    p.data.currentCards.Add(CardInfo.Create(string.Join(" ", a.Skip(2)), rarity));
                    return null;
                case "stat":
                    if ((p = Named(a[0])) == null) return "no player named " + a[0];
                    string rest = string.Join(" ", a.Skip(1));
                    // Stat names may hold spaces, and one may begin another, so the longest name
                    // that, followed by a space, starts the rest is taken: with stats A and A B,
                    // "stat P1 A B 5" picks A B and stores 5.
                    string stat = TabInfoManager.BasicStatNames.Where(s => rest.StartsWith(s + " ")).OrderBy(s => s.Length).LastOrDefault();
                    if (stat == null) return "no such stat among the Basic Stats";
                    // The value is kept as text: everything after the stat name and one space.
                    p.data.numbers[stat] = rest.Substring(stat.Length + 1);
                    return null;
                case "game":
                    // Arguments: mode id, rounds to win the game, points to win a round; the
                    // game-start hooks then run before the command returns.
                    GameModeManager.SetGameMode(a[0], Int(a[1]), Int(a[2]));
                    GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
                    return null;
                case "score":
                    // Scores go to the handler that the game command set up, so there must be one
                    // first.
                    if (GameModeManager.CurrentHandler == null) return "no game is running";
                    // Arguments: team id, rounds won, points won.
                    GameModeManager.CurrentHandler.SetTeamScore(Int(a[0]), new TeamScore(Int(a[1]), Int(a[2])));
                    return null;
                case "round":
                    TabInfoManager.CurrentRound = Int(a[0]);
                    TabInfoManager.CurrentPoint = Int(a[1]);
                    return null;
                case "end":
                    GameModeManager.TriggerHook(GameModeHooks.HookGameEnd);
                    return null;
                case "leave":
                    // Acts as if the local player left the room; whatever subscribed to
                    // Unbound.OnLeftRoom reacts.
                    Unbound.LeftRoom();
                    return null;
                case "hidemode":
                    TabInfoManager.hiddenGameModes.Add(a[0]);
                    return null;
                case "tab":
                    TabInfoManager.ToggleTabFrame();
                    return null;
                case "esc":
                    escMenu.ToggleEsc();
                    return null;
                case "click":
                    return Pointer(a, ExecuteEvents.pointerClickHandler);
                case "hover":
                    return Pointer(a, ExecuteEvents.pointerEnterHandler);
                case "unhover":
                    return Pointer(a, ExecuteEvents.pointerExitHandler);
                case "wait":
                    // Runs the given seconds at 60 frames each, less one because Main runs a frame
                    // after every command: "wait 0.5" gives 29 frames here and one after, 30 in
                    // all; zero or less leaves only Main's frame.
                    for (int i = 1; i < Mathf.RoundToInt(Float(a[0]) * 60f); i++) Engine.RunFrame();
                    return null;
                case "show":
                    // Each active canvas prints its tree; inactive canvases are left out.
                    foreach (Canvas c in Resources.FindObjectsOfTypeAll<Canvas>().Where(c => c.gameObject.activeInHierarchy))
                        Print(c.transform, 0);
                    Console.WriteLine("input locked: " + (TabInfoManager.IsLockingInput ? "yes" : "no"));
                    Console.WriteLine("esc menu: " + (escMenu.isOpen ? "open" : "closed"));
                    return null;
                case "config":
                    // Lists every setting TabStyle has bound, in the order bound, with its current
                    // value.
                    foreach (var entry in Chainloader.Plugins[TabStyle.TabStyle.ModId].Config)
                        Console.WriteLine("[" + entry.Section + "] " + entry.Key + " = " + entry.BoxedValue);
                    return null;
                default:
                    return "unknown command";
            }
        }

        /// <summary>
        /// Gives null when no player has that nick name.
        /// </summary>
        private static Player Named(string name)
            => PlayerManager.instance.players.FirstOrDefault(p => p.data.view.Owner.NickName == name);

        /// <summary>
        /// Invariant culture keeps the decimal mark '.' whatever the machine's locale; bad input
        /// throws, and Main reports the line as malformed.
        /// </summary>
        private static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        private static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static string Pointer<T>(string[] a, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            // The arguments are rejoined, so a name or path with spaces works: "click A/B C" looks
            // for an object named B C under A.
            string path = string.Join(" ", a);
            GameObject target = GameObject.Find(path);
            if (target == null) return "nothing named " + path;
            // The event goes to the nearest object, from the target up through its parents, that
            // handles it, so naming a child of a clickable object still reaches that object.
            ExecuteEvents.ExecuteHierarchy(target, new PointerEventData(EventSystem.current), handler);
            return null;
        }

        private static void Print(Transform t, int depth)
        {
            // An inactive object is left out with everything below it.
            if (!t.gameObject.activeSelf) return;
            // Two spaces of indent per level.
            string line = new string(' ', depth * 2) + t.name;
            if (t.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text) line += " \"" + text.text + "\"";
            // The image colour is printed as eight hex digits, red, green, blue, alpha: opaque
            // white prints #FFFFFFFF.
            if (t.GetComponent<Image>() is Image image) line += " #" + ColorUtility.ToHtmlStringRGBA(image.color);
            Console.WriteLine(line);
            // Children are printed in sibling order, depth first.
            for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1);
        }
    }
}
