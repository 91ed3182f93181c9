/*
 * Builds a one-call picture of the match for the menu: mode name and round and point counts, then
 * one PlayerInfo per player with health, team colour and name, score, cards and the visible
 * TabInfo stat rows, all read through TabInfoBridge. Each read is wrapped so that a failing one
 * leaves a default value instead of aborting the whole snapshot. Players are then tagged, sorted
 * and grouped into TeamInfo entries, and a StructureKey string is built last. The key leaves out
 * stat values, health and scores, so two snapshots whose players differ only in those values
 * produce the same key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Photon.Pun;
using TabInfo.Utils;
using UnboundLib.Extensions;
using UnityEngine;

namespace TabStyle
{
    internal sealed class StatRow { public string Name, Value; }
    internal sealed class CategoryBlock { public string Name; public bool IsBasic; public readonly List<StatRow> Stats = new List<StatRow>(); }

    internal sealed class PlayerInfo
    {
        public Player Player;
        public int Id;
        public int Team;
        public string Name;
        public string Tag;                          // label for players on this machine
        public bool Local;
        public float Hp, MaxHp;
        /// <summary>
        /// A MaxHp of zero or less gives 0 instead of dividing; otherwise the ratio is clamped, so
        /// 150 of 100 gives 1 and -20 of 100 gives 0.
        /// </summary>
        public float HpPct => MaxHp > 0f ? Mathf.Clamp01(Hp / MaxHp) : 0f;
        public Color TeamColor;
        public string TeamName;
        public int Rounds, Points;
        public string Initial
        {
            get
            {
                // The first letter or digit of their name, upper-cased, that the UI font can draw.
                string n = Name ?? "";
                for (int i = 0; i < n.Length; i++)
                {
                    char c = n[i];
                    if (!char.IsLetterOrDigit(c)) continue;
                    char upper = char.ToUpperInvariant(c);
                    // A character the font lacks is skipped, but if the font check itself throws,
                    // the character is used anyway. For "_zed" with a full font the result is "Z";
                    // a name with no usable character falls through to "?".
                    try { if (UIKit.Font != null && !UIKit.Font.HasCharacter(upper)) continue; }
                    catch { }
                    return upper.ToString();
                }
                return "?";
            }
        }
        public readonly List<CardInfo> Cards = new List<CardInfo>();
        public readonly List<CategoryBlock> Categories = new List<CategoryBlock>();
        public readonly Dictionary<string, string> Basic = new Dictionary<string, string>();  // name -> value, from the same reads
    }

    internal sealed class TeamInfo
    {
        public int Team;
        public string Name;
        public Color Color;
        public int Rounds, Points;
        public readonly List<PlayerInfo> Players = new List<PlayerInfo>();
    }

    /// <summary>
    /// Everything the menu needs from the world at one instant, gathered through TabInfo's own
    /// stat and category conditions so every mod's TabInfo stats appear without this mod knowing
    /// a single one of them.
    /// </summary>
    internal sealed class Snapshot
    {
        public int Round, Point, RoundsToWin, PointsToWin;
        public string ModeName = "";
        public readonly List<PlayerInfo> Players = new List<PlayerInfo>();   // order the menu shows them in
        public readonly List<TeamInfo> Teams = new List<TeamInfo>();
        public bool Grouped, YouFirst;
        /// <summary>
        /// Stays empty until Take fills it at the very end.
        /// </summary>
        public string StructureKey = "";

        public PlayerInfo Find(int id)
        {
            foreach (PlayerInfo p in Players) if (p.Id == id) return p;
            return null;
        }

        /// <summary>
        /// Takes the first local player in display order, otherwise the first player, and is null
        /// when the list is empty.
        /// </summary>
        public PlayerInfo FirstLocal => Players.FirstOrDefault(p => p.Local) ?? Players.FirstOrDefault();

        internal static Snapshot Take(bool youFirst)
        {
            // With no PlayerManager or player list, an empty snapshot with zero counts and no
            // players is returned.
            var snap = new Snapshot { YouFirst = youFirst };
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
                return snap;

            UnboundLib.GameModes.IGameModeHandler handler = SafeHandler();
            try { snap.ModeName = handler?.Name ?? ""; } catch { }
            try { snap.Round = TabInfoManager.CurrentRound; } catch { }
            try { snap.Point = TabInfoManager.CurrentPoint; } catch { }
            try { snap.RoundsToWin = TabInfoManager.RoundsToWin; } catch { }
            try { snap.PointsToWin = TabInfoManager.PointsToWin; } catch { }

            // Players whose data is null are dropped here, so they get no PlayerInfo, tag or team
            // entry.
            var players = pm.players.Where(p => p != null && p.data != null).ToList();
            var local = players.Where(IsLocal).ToList();
            // Prefer the local players that have input actions assigned, if any do.
            var ready = local.Where(p => p.data.playerActions != null).ToList();
            // In offline mode IsLocal is true for everyone, so this filter is what narrows the
            // local set there.
            if (ready.Count > 0) local = ready;

            // Which stats to show, how to read them and how each category groups them:
            // TabInfo's own code for every one of these.
            List<StatCategory> cats = TabInfoBridge.OrderedCategories();
            // Each category's stat order is worked out once, so every player's rows come out in
            // the same order.
            Dictionary<StatCategory, List<Stat>> catStats = cats.ToDictionary(c => c,
                                                                              TabInfoBridge.OrderedStats);
            string basicName = TabInfoBridge.BasicCategoryName;

            foreach (Player p in players)
            {
                var info = new PlayerInfo { Player = p, Id = p.playerID, Team = p.teamID, Local = local.Contains(p) };
                info.Name = PlayerName(p);
                try { info.Hp = p.data.health; info.MaxHp = p.data.maxHealth; } catch { }

                // If colorID() throws, the team id is used as the colour id instead.
                int colorId = p.teamID;
                try { colorId = p.colorID(); } catch { }
                info.TeamColor = TeamColor(colorId);
                info.TeamName = TeamName(colorId, p.teamID);

                if (handler != null)
                {
                    try { UnboundLib.GameModes.TeamScore score = handler.GetTeamScore(p.teamID);
                          info.Rounds = score.rounds; info.Points = score.points; }
                    catch { }
                }

                try { if (p.data.currentCards != null) info.Cards.AddRange(p.data.currentCards.Where(c => c != null)); }
                catch { }

                foreach (StatCategory cat in cats)
                {
                    // Categories hidden for this player are skipped, and below, a category whose
                    // stats are all hidden adds no block either.
                    if (!TabInfoBridge.CategoryVisible(cat, p)) continue;
                    var block = new CategoryBlock { Name = cat.name ?? "Stats", IsBasic = cat.name == basicName };
                    foreach (Stat stat in catStats[cat])
                    {
                        if (!TabInfoBridge.StatVisible(stat, p)) continue;
                        var row = new StatRow { Name = stat.name ?? "", Value = TabInfoBridge.StatValue(stat, p) };
                        block.Stats.Add(row);
                        // Only rows of the basic category are copied; a repeated stat name keeps
                        // the value read last.
                        if (block.IsBasic) info.Basic[row.Name] = row.Value;
                    }
                    if (block.Stats.Count > 0) info.Categories.Add(block);
                }
                snap.Players.Add(info);
            }

            // Labels for players on this machine: YOU when there is only one, otherwise P plus
            // their slot number.
            var locals = snap.Players.Where(p => p.Local).ToList();
            // With two local players of ids 0 and 2, the tags become "P1" and "P3".
            foreach (PlayerInfo p in locals)
                p.Tag = locals.Count == 1 ? "YOU" : "P" + (p.Id + 1);
            // With youFirst, local players come first; ties go by team, then by id. For a local id
            // 3 on team 1 plus id 0 on team 0 and id 1 on team 1, the order is 3, 0, 1.
            snap.Players.Sort((a, b) => youFirst && a.Local != b.Local ? (a.Local ? -1 : 1) :
                                        a.Team == b.Team ? a.Id.CompareTo(b.Id) : a.Team.CompareTo(b.Team));

            // The local team is the lowest team number among local players; without youFirst or
            // locals it is int.MinValue, and teams are then ordered by team number alone.
            int localTeam = youFirst && locals.Count > 0 ? locals.Min(p => p.Team) : int.MinValue;
            foreach (var g in snap.Players.GroupBy(p => p.Team)
                                          .OrderBy(g => g.Key == localTeam ? 0 : 1)
                                          .ThenBy(g => g.Key))
            {
                // Team name, colour and score are copied from whichever player sorts first in the
                // group.
                PlayerInfo first = g.First();
                var team = new TeamInfo { Team = g.Key, Name = first.TeamName, Color = first.TeamColor,
                                          Rounds = first.Rounds, Points = first.Points };
                team.Players.AddRange(g.OrderBy(p => youFirst && p.Local ? 0 : 1).ThenBy(p => p.Id));
                snap.Teams.Add(team);
            }
            // Grouped is false when every team has a single player, as in a one-on-one match.
            snap.Grouped = snap.Teams.Any(t => t.Players.Count > 1);
            snap.StructureKey = BuildKey(snap);
            return snap;
        }

        private static UnboundLib.GameModes.IGameModeHandler SafeHandler()
        { try { return UnboundLib.GameModes.GameModeManager.CurrentHandler; } catch { return null; } }

        /// <summary>
        /// Offline, every player counts as local; online, only players whose view belongs to this
        /// client.
        /// </summary>
        private static bool IsLocal(Player p)
        { try { return PhotonNetwork.OfflineMode || (p.data.view != null && p.data.view.IsMine); } catch { return false; } }

        private static string PlayerName(Player p)
        {
            string name = null;
            try { name = p.data.view?.Owner?.NickName; } catch { }
            // A blank nickname becomes "Player 3" for id 2; the name is then trimmed and cut to 32
            // characters.
            if (string.IsNullOrWhiteSpace(name)) name = "Player " + (p.playerID + 1);
            name = name.Trim();
            return name.Length > 32 ? name.Substring(0, 32) : name;
        }

        private static Color TeamColor(int colorId)
        {
            try
            {
                PlayerSkin skin = UnboundLib.Utils.ExtraPlayerSkins.GetPlayerSkinColors(colorId);
                // The alpha is forced to opaque; a null skin or an exception falls back to the
                // grey below.
                if (skin != null) { Color c = skin.winText; c.a = 1f; return c; }
            }
            catch { }
            return new Color(0.6f, 0.6f, 0.6f);
        }

        private static string TeamName(int colorId, int teamId)
        {
            try
            {
                string n = UnboundLib.Utils.ExtraPlayerSkins.GetTeamColorName(colorId);
                if (!string.IsNullOrEmpty(n)) return n;
            }
            catch { }
            // With no colour name, the team is named from its id, so team 0 becomes "Team 1".
            return "Team " + (teamId + 1);
        }

        private static string BuildKey(Snapshot s)
        {
            var sb = new StringBuilder(256);
            // The G/F prefix makes switching between grouped and flat layouts change the key even
            // when the players stay the same.
            sb.Append(s.Grouped ? 'G' : 'F').Append('|');
            foreach (PlayerInfo p in s.Players)
            {
                sb.Append(p.Id).Append(',').Append(p.Team).Append(',').Append(p.Name).Append(',')
                  .Append(p.Tag).Append(',').Append(p.TeamName).Append(',')
                  .Append(ColorUtility.ToHtmlStringRGB(p.TeamColor)).Append('[');
                // Cards are keyed by object instance id, so replacing a card with a different copy
                // of the same card still changes the key.
                foreach (CardInfo c in p.Cards) sb.Append(c.GetInstanceID()).Append(';');
                sb.Append("]{");
                foreach (CategoryBlock b in p.Categories)
                {
                    sb.Append(b.Name).Append(':');
                    foreach (StatRow r in b.Stats) sb.Append(r.Name).Append(';');
                    sb.Append('/');
                }
                sb.Append("}\n");
            }
            return sb.ToString();
        }
    }
}
