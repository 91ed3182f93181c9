// Replacement for the mod UnboundLib, which can't be had here: a small working version of the parts
// that TabStyle and TabInfo call. LeftRoom, SetGameMode, TriggerHook and SetTeamScore are how the
// host (the game) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace UnboundLib
{
    [BepInPlugin("com.willis.rounds.unbound", "Unbound", "3.2.0")]
    public class Unbound : BaseUnityPlugin
    {
        public static readonly List<string> ClientSideMods = new List<string>();
        public static readonly Dictionary<string, string[]> Credits = new Dictionary<string, string[]>();
        public static event Action OnLeftRoom;

        private void Awake()
        {
            ClientSideMods.Clear();
            Credits.Clear();
            OnLeftRoom = null;
            GameModes.GameModeManager.Clear();
        }

        public static void RegisterClientSideMod(string id) => ClientSideMods.Add(id);

        /// <summary>
        /// The link names and URLs are dropped here, while UnboundLib shows them as links in its
        /// credits menu.
        /// </summary>
        public static void RegisterCredits(string modName, string[] credits, string[] linkNames, string[] linkUrls)
            => Credits[modName] = credits;

        // Photon has told the game that this player left the room.
        public static void LeftRoom() => OnLeftRoom?.Invoke();
    }
}

namespace UnboundLib.GameModes
{
    public struct TeamScore
    {
        public int rounds, points;
        public TeamScore(int rounds, int points) { this.rounds = rounds; this.points = points; }
    }

    public interface IGameModeHandler
    {
        string Name { get; }
        Dictionary<string, object> Settings { get; }
        TeamScore GetTeamScore(int teamID);
        void SetTeamScore(int teamID, TeamScore score);
    }

    internal sealed class GameModeHandler : IGameModeHandler
    {
        private readonly Dictionary<int, TeamScore> scores = new Dictionary<int, TeamScore>();
        public GameModeHandler(string name) { Name = name; }
        public string Name { get; }
        public Dictionary<string, object> Settings { get; } = new Dictionary<string, object>();
        public TeamScore GetTeamScore(int teamID) => scores.TryGetValue(teamID, out TeamScore s) ? s : new TeamScore(0, 0);
        public void SetTeamScore(int teamID, TeamScore score) => scores[teamID] = score;
    }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookGameEnd = "GameEnd";
    }

    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static IGameModeHandler CurrentHandler { get; private set; }
        public static string CurrentHandlerID { get; private set; }

        internal static void Clear()
        {
            hooks.Clear();
            CurrentHandler = null;
            CurrentHandlerID = null;
        }

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!hooks.TryGetValue(key, out var list)) hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        // A game mode by its id, played to the rounds and points given.
        public static void SetGameMode(string id, int roundsToWinGame, int pointsToWinRound)
        {
            CurrentHandlerID = id;
            CurrentHandler = new GameModeHandler(id);
            CurrentHandler.Settings["roundsToWinGame"] = roundsToWinGame;
            CurrentHandler.Settings["pointsToWinRound"] = pointsToWinRound;
        }

        // Runs each hook of that kind to its end.
        public static void TriggerHook(string key)
        {
            if (!hooks.TryGetValue(key, out var list)) return;
            foreach (var hook in list.ToArray())
            {
                IEnumerator run = hook(CurrentHandler);
                // Every step of a hook runs now, within this call and with nothing waited for
                // between yields; UnboundLib runs hooks as coroutines, so their waits span frames.
                while (run.MoveNext()) { }
            }
        }
    }
}

namespace UnboundLib.Extensions
{
    public static class PlayerExtensions
    {
        // Unless a mod gives the player other colours, they wear their team's.
        public static int colorID(this Player player) => player.teamID;
    }
}

namespace UnboundLib.Utils
{
    public static class ExtraPlayerSkins
    {
        private static readonly string[] names = { "Orange", "Blue", "Red", "Green", "Yellow", "Purple", "Pink", "Teal" };
        private static readonly string[] colors = { "#FF8A3D", "#3D8BFF", "#E0413D", "#4CC25A", "#F2D14B", "#9A5CE6", "#F07AB8", "#3DC9C0" };

        public static PlayerSkin GetPlayerSkinColors(int colorID)
        {
            ColorUtility.TryParseHtmlString(colors[colorID % colors.Length], out Color c);
            return new PlayerSkin { winText = c };
        }

        public static string GetTeamColorName(int colorID) => names[colorID % names.Length];
    }
}
