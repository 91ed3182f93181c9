/*
 * Draws an in-game overlay with players, teams, HP, cards and stats in one of five layouts
 * (Classic, Split, Compare, Scoreboard, Dock), plus a choice of palettes. Open checks the game
 * state, takes a Snapshot and calls Rebuild, which destroys the Content subtree and recreates it
 * under a frame scaled from a 1920x1080 design. Every 0.2 seconds Update takes a fresh snapshot.
 * If the view key has changed it rebuilds; otherwise UpdateValues rewrites the bound text fields
 * in place and retargets the HP bars, which Update then eases each frame. Every player action
 * changes a setting or view-state field and sets dirty, so the next Update rebuilds. Scroll
 * positions are saved by string key before each teardown and restored after layout is forced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TabStyle
{
    /// <summary>
    /// Builds and refreshes the whole screen, on TabInfo's Canvas when it has one and on a Canvas of our own otherwise.
    /// </summary>
    internal class TabStyleUI : MonoBehaviour
    {
        /// <summary>
        /// Seconds between snapshot polls, measured in unscaled time, so polling continues while
        /// the game's time scale is zero.
        /// </summary>
        private const float RefreshInterval = 0.2f;
        /// <summary>
        /// The design resolution; UpdateScale derives one uniform scale factor from these two
        /// numbers.
        /// </summary>
        private const float DesignW = 1920f, DesignH = 1080f;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; PlayClick and Ready read it statically.
        /// </summary>
        internal static TabStyleUI Instance { get; private set; }

        /// <summary>
        /// The Canvas GameObject that currently hosts root; EnsureCanvas builds a new root whenever
        /// the host differs from this.
        /// </summary>
        internal GameObject CanvasObject { get; private set; }
        internal bool IsOpen { get; private set; }

        /// <summary>
        /// Created at most once and kept across scene loads; it is used only while
        /// TabInfoBridge.Canvas is null.
        /// </summary>
        private GameObject ownCanvas;

        // The screen is laid out in design units based on 1920x1080 and then scaled as one piece,
        // so it looks the same at every window size.
        private RectTransform root;
        /// <summary>
        /// Centered child of root that UpdateScale scales and resizes; content is recreated under
        /// it on every Rebuild.
        /// </summary>
        private RectTransform frame;
        /// <summary>
        /// Parent of everything a layout builds; ClearContent destroys it and Rebuild makes a fresh
        /// one.
        /// </summary>
        private RectTransform content;
        /// <summary>
        /// Its alpha runs from 0 to 1 during the open fade in Update.
        /// </summary>
        private CanvasGroup frameGroup;
        /// <summary>
        /// The frame's size in design units after scaling. It starts at 1920x1080, feeds panel
        /// widths, and is part of ViewKey, so a change forces a rebuild.
        /// </summary>
        private Vector2 designSize = new Vector2(DesignW, DesignH);

        /// <summary>
        /// Plays the click clips; it is non-spatial so volume does not depend on camera position.
        /// </summary>
        private AudioSource audioSource;
        /// <summary>
        /// The latest Snapshot, replaced on Open and on every Refresh; the builders and
        /// UpdateValues read only this.
        /// </summary>
        private Snapshot snap;
        private Palette pal;
        /// <summary>
        /// Unscaled time at which the next Refresh is due.
        /// </summary>
        private float nextRefresh;
        /// <summary>
        /// Set by every action and by UpdateScale; it forces a Rebuild on the next Update
        /// regardless of the timer.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// ViewKey as it was at the last Rebuild; Refresh rebuilds when the current key differs.
        /// </summary>
        private string builtKey;
        /// <summary>
        /// Unscaled time of the last Open, the start point of the fade curve.
        /// </summary>
        private float openTime;
        /// <summary>
        /// Ensures local players are auto-expanded only on the first FixState, so a row the player
        /// later collapses stays collapsed.
        /// </summary>
        private bool expandedInitialized = false;

        // Text fields that can be updated in place, so live values can change without rebuilding.
        private readonly Dictionary<string, List<TextMeshProUGUI>> texts =
            new Dictionary<string, List<TextMeshProUGUI>>();
        /// <summary>
        /// One entry per HP bar in the current build; Update animates them, and ClearContent
        /// empties the list with the rest of the bindings.
        /// </summary>
        private readonly List<HpBind> hpBinds = new List<HpBind>();
        /// <summary>
        /// Scroll views of the current build by key, filled by VList, CardsSection and
        /// BuildCompare.
        /// </summary>
        private readonly Dictionary<string, SmartScroll> scrolls = new Dictionary<string, SmartScroll>();
        /// <summary>
        /// Outlives rebuilds and Close, so reopening or rebuilding puts each keyed scroll back
        /// where it was.
        /// </summary>
        private readonly Dictionary<string, Vector2> scrollMemory = new Dictionary<string, Vector2>();

        // State the player changes while the screen is open.
        private int selectedId = int.MinValue;
        /// <summary>
        /// Player ids whose Scoreboard row shows details; FixState seeds it with local players once
        /// and prunes ids that have left.
        /// </summary>
        private readonly HashSet<int> expanded = new HashSet<int>();
        /// <summary>
        /// Only one Dock row can be open at a time; int.MinValue means none.
        /// </summary>
        private int dockOpenId = int.MinValue;
        /// <summary>
        /// Whether the Dock shows the local player's full category cards.
        /// </summary>
        private bool dockAllStats;
        /// <summary>
        /// Classic cards start open; an id in this set means that player's card is folded.
        /// </summary>
        private readonly HashSet<int> classicCollapsed = new HashSet<int>();
        /// <summary>
        /// Category names folded in every layout and for every player; persisted as a '|'-joined
        /// string in CollapsedSetting.
        /// </summary>
        private readonly HashSet<string> collapsed = new HashSet<string>();

        /// <summary>
        /// The header text that buttons write hover descriptions into; it is null from ClearContent
        /// until Header builds a new one.
        /// </summary>
        private TextMeshProUGUI hint;
        private string hintDefault = "";

        // Scoreboard column widths.
        private const float SbHp = 230f, SbStat = 118f, SbCards = 120f;

        /// <summary>
        /// Picks which click clip PlayClick plays.
        /// </summary>
        private static readonly System.Random rng = new System.Random();
        // Dark text drawn on team-colored backgrounds, such as the avatar's initial.
        private static readonly Color AvatarText = new Color(0.07f, 0.07f, 0.07f, 1f);

        /// <summary>
        /// Links one HP bar to its player id. Current is the fraction drawn now and Target is the
        /// fraction from the latest snapshot.
        /// </summary>
        private sealed class HpBind
        {
            public int Id;
            public RectTransform Fill;
            public Image FillImage;
            public TextMeshProUGUI Text;
            /// <summary>
            /// Used directly as the fill's anchorMax.x, so 1 means a full bar.
            /// </summary>
            public float Current;
            public float Target;
        }

        /// <summary>
        /// Loads the persisted folded categories. For example, "A||B" adds "A" and "B"; empty
        /// pieces, including the lone piece from an empty setting, are skipped.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            // The bridge is initialised before anything asks TabInfoBridge.Ready.
            TabInfoBridge.Init();
            foreach (string c in (TabStyle.CollapsedSetting.Value ?? "").Split('|'))
                if (!string.IsNullOrEmpty(c)) collapsed.Add(c);
        }

        /// <summary>
        /// Only clears Instance if it still points here, so destroying a second copy does not
        /// detach the live one.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// True once this component exists and the TabInfo bridge has initialised.
        /// </summary>
        internal static bool Ready => Instance != null && TabInfoBridge.Ready;

        internal void Toggle()
        {
            if (IsOpen) Close();
            else Open();
        }

        /// <summary>
        /// Each guard returns before IsOpen is set, so a refused open leaves the screen fully
        /// closed.
        /// </summary>
        internal void Open()
        {
            if (!TabInfoBridge.Ready || IsOpen) return;
            // The Original layout is TabInfo's own screen, so this overlay never opens for it.
            if (TabStyle.LayoutSetting.Value == LayoutKind.Original) return;
            if (!GameIsRunning() || TabInfoBridge.IsHiddenGameMode()) return;
            if (!EnsureCanvas()) return;
            EnsureEventSystem();
            // The font is looked up once, the first time it is needed.
            if (UIKit.Font == null) UIKit.Font = TabInfoBridge.FindFont();
            // Synced before the snapshot so CatInfoBridge.Value, which is part of the view key, is
            // current.
            CatInfoBridge.Sync();

            snap = Snapshot.Take(TabStyle.YouFirstSetting.Value);
            // With no players there is nothing to draw, and the screen stays closed.
            if (snap.Players.Count == 0) return;

            IsOpen = true;
            root.gameObject.SetActive(true);
            // Moves root after its siblings so it draws above anything else on a shared canvas.
            root.SetAsLastSibling();
            openTime = Time.unscaledTime;
            // Starts transparent; Update fades it in.
            frameGroup.alpha = 0f;
            // Scaling runs before Rebuild so the builders size panels from the current designSize.
            UpdateScale();
            Rebuild();
            // The first Refresh comes one interval after opening, because Rebuild has just drawn
            // fresh data.
            nextRefresh = Time.unscaledTime + RefreshInterval;
        }

        /// <summary>
        /// CardPreview.Hide runs before the IsOpen check, so calling Close while already closed
        /// still hides a preview.
        /// </summary>
        internal void Close()
        {
            CardPreview.Hide();
            if (!IsOpen) return;
            IsOpen = false;
            if (root != null)
            {
                // Saves scroll positions before ClearContent destroys the scroll views, so the
                // next Open can restore them.
                RememberScrolls();
                ClearContent();
                root.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// True only during the frame in which CloseFromEsc ran, found by comparing stored and
        /// current frame counts.
        /// </summary>
        internal bool ClosedByEscThisFrame => escCloseFrame == Time.frameCount;
        private int escCloseFrame = -1;

        internal void CloseFromEsc() { escCloseFrame = Time.frameCount; Close(); }

        /// <summary>
        /// The game counts as running only with at least one player and an active game-mode
        /// handler; any exception while reading them counts as not running.
        /// </summary>
        private static bool GameIsRunning()
        {
            try
            {
                PlayerManager pm = PlayerManager.instance;
                return pm != null && pm.players != null && pm.players.Count > 0
                       && UnboundLib.GameModes.GameModeManager.CurrentHandler != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Work is done only while open: auto-close checks, scaling, fade, periodic refresh, then
        /// HP easing.
        /// </summary>
        private void Update()
        {
            if (!IsOpen) return;
            // Closes itself when its canvas or root is gone, the game ends, or a hidden game mode
            // starts.
            if (root == null || CanvasObject == null || !GameIsRunning() || TabInfoBridge.IsHiddenGameMode())
            {
                Close();
                return;
            }

            // Rescaling every frame catches window resizes; a real size change sets dirty for the
            // refresh below.
            UpdateScale();

            // Quadratic ease-out over 0.14 s. At 0.07 s, t = 0.5 and alpha = 1 − 0.25 = 0.75.
            float t = Mathf.Clamp01((Time.unscaledTime - openTime) / 0.14f);
            frameGroup.alpha = 1f - (1f - t) * (1f - t);

            // The next time is set before Refresh, so a refresh that throws waits a full interval
            // instead of retrying every frame.
            if (dirty || Time.unscaledTime >= nextRefresh)
            {
                nextRefresh = Time.unscaledTime + RefreshInterval;
                try { Refresh(); }
                catch (Exception e) { TabStyle.Log.LogError("Refresh failed: " + e); }
            }

            float dt = Time.unscaledDeltaTime;
            // Eases each bar toward its target at ten times the remaining gap per second, with a
            // floor of 0.02. For example, with a gap of 0.5 and dt = 0.016 the first step is 0.08.
            // The floor keeps small gaps closing at 0.2 per second, and MoveTowards never
            // overshoots.
            for (int i = 0; i < hpBinds.Count; i++)
            {
                HpBind b = hpBinds[i];
                // A bar whose fill was destroyed is skipped.
                if (b.Fill == null || Mathf.Approximately(b.Current, b.Target)) continue;
                b.Current = Mathf.MoveTowards(b.Current, b.Target,
                    Mathf.Max(0.02f, Mathf.Abs(b.Target - b.Current)) * dt * 10f);
                b.Fill.anchorMax = new Vector2(b.Current, 1f);
                // The color follows the animated fraction, not the target, so it shifts along with
                // the bar.
                b.FillImage.color = Themes.HpColor(b.Current);
            }
        }

        // ------------------------------------------------------------------ canvas

        /// <summary>
        /// Uses TabInfo's Canvas when it has one, and otherwise a Canvas of our own.
        /// </summary>
        private bool EnsureCanvas()
        {
            // TabInfo's canvas wins whenever it exists, even if a private canvas was made earlier.
            GameObject host = TabInfoBridge.Canvas;
            if (host == null)
            {
                if (ownCanvas == null)
                {
                    // GraphicRaycaster is what makes clicking and hovering work: with no raycaster on
                    // the Canvas, nothing under it ever receives or even sees the mouse, so every
                    // button and tooltip in the screen silently does nothing.
                    ownCanvas = new GameObject("TabStyle Canvas", typeof(RectTransform),
                        typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
                    Canvas c = ownCanvas.GetComponent<Canvas>();
                    c.renderMode = RenderMode.ScreenSpaceOverlay;
                    // A high sorting order keeps the private overlay canvas above overlay canvases
                    // with lower orders.
                    c.sortingOrder = 30000;
                    CanvasScaler s = ownCanvas.GetComponent<CanvasScaler>();
                    // Constant pixel size leaves all resolution scaling to UpdateScale.
                    s.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
                    // Survives scene loads, so the null check above reuses this canvas instead of
                    // making another.
                    UnityEngine.Object.DontDestroyOnLoad(ownCanvas);
                }
                host = ownCanvas;
            }

            // A new root is built when the host changes or the old root has been destroyed. The
            // old root is destroyed first, so only one root exists at a time.
            if (CanvasObject != host || root == null)
            {
                if (root != null) Destroy(root.gameObject);
                CanvasObject = host;
                BuildRoot();
            }
            // Callers treat false as "cannot open".
            return root != null;
        }

        /// <summary>
        /// Root stretches over the whole canvas and carries the click AudioSource. Frame sits
        /// centered at design size with a CanvasGroup for fading. Root starts inactive until Open
        /// shows it.
        /// </summary>
        private void BuildRoot()
        {
            root = UIKit.Rect(CanvasObject.transform, "TabStyle");
            UIKit.Stretch(root, 0f, 0f, 0f, 0f);
            audioSource = root.gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;

            frame = UIKit.Rect(root, "Frame");
            frame.anchorMin = frame.anchorMax = new Vector2(0.5f, 0.5f);
            frame.pivot = new Vector2(0.5f, 0.5f);
            frame.sizeDelta = new Vector2(DesignW, DesignH);
            frameGroup = frame.gameObject.AddComponent<CanvasGroup>();

            root.gameObject.SetActive(false);
        }

        /// <summary>
        /// Buttons need an EventSystem to get pointer events; one is created only when none is
        /// current and none exists in the scene.
        /// </summary>
        private static void EnsureEventSystem()
        {
            if (EventSystem.current != null) return;
            if (UnityEngine.Object.FindObjectOfType<EventSystem>() != null) return;
            GameObject go = new GameObject("TabStyle EventSystem",
                typeof(EventSystem), typeof(StandaloneInputModule));
            // Kept across scene loads like the private canvas.
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        private void UpdateScale()
        {
            // Does nothing until root and frame exist.
            if (root == null || frame == null) return;
            Vector2 size = root.rect.size;
            // Skips a root that has not been laid out yet, whose near-zero size would give a
            // useless factor.
            if (size.x < 2f || size.y < 2f) return;

            // Scale by the height on screens at least 16:9 wide and by the width on narrower ones,
            // so the design never overflows the display.
            float f = size.x / size.y >= 16f / 9f ? size.y / DesignH : size.x / DesignW;
            // Guards the divisions below against a factor too small to use.
            if (f <= 0.0001f) return;

            // The frame fills the screen in design units along the axis that was not fitted. For
            // example, 2560x1080 gives f = 1 and a 2560x1080 design, while 1280x1024 gives f =
            // 0.667 and a 1920x1536 design.
            Vector2 s = new Vector2(Mathf.Round(size.x / f), Mathf.Round(size.y / f));
            frame.localScale = new Vector3(f, f, 1f);
            frame.sizeDelta = s;

            // sqrMagnitude above 4 means the size moved by more than two design units, which
            // ignores rounding jitter between frames.
            if ((s - designSize).sqrMagnitude > 4f)
            {
                designSize = s;
                dirty = true;
            }
        }

        // ------------------------------------------------------------------ refresh

        private string ViewKey()
        {
            // Joins everything that changes the structure of the screen: settings, view state,
            // design size and the snapshot's structure key. The sets are sorted so that insertion
            // order does not change the key. Live values such as HP are left out so they can
            // update in place.
            return TabStyle.LayoutSetting.Value + "|" + TabStyle.PaletteSetting.Value + "|"
                   + TabStyle.ShowCardsSetting.Value + "|" + TabStyle.YouFirstSetting.Value + "|"
                   + CatInfoBridge.Value + "|" + selectedId + "|"
                   + string.Join(",", expanded.OrderBy(x => x)) + "|" + dockOpenId + "|" + dockAllStats + "|"
                   + string.Join(",", classicCollapsed.OrderBy(x => x)) + "|"
                   + string.Join(",", collapsed.OrderBy(x => x)) + "|"
                   + designSize.x + "x" + designSize.y + "|" + snap.StructureKey;
        }

        /// <summary>
        /// Takes a fresh snapshot, closes when no players remain, then chooses between a full
        /// Rebuild and an in-place value update.
        /// </summary>
        private void Refresh()
        {
            snap = Snapshot.Take(TabStyle.YouFirstSetting.Value);
            if (snap.Players.Count == 0)
            {
                Close();
                return;
            }

            // Cleans up view state before ViewKey reads it, so a departed player's id cannot keep
            // the key changing.
            FixState();

            if (dirty || ViewKey() != builtKey)
            {
                Rebuild();
                return;
            }
            UpdateValues();
        }

        /// <summary>
        /// Keeps the view state consistent with the current snapshot: the selection falls back to
        /// the first local player, and ids of players no longer present are dropped.
        /// </summary>
        private void FixState()
        {
            if (snap.Find(selectedId) == null) selectedId = snap.FirstLocal.Id;

            if (!expandedInitialized)
            {
                expandedInitialized = true;
                // Expands every local player in the Scoreboard on first use only.
                foreach (PlayerInfo p in snap.Players.Where(p => p.Local)) expanded.Add(p.Id);
            }
            expanded.RemoveWhere(id => snap.Find(id) == null);
            // An open Dock row closes when its player leaves.
            if (dockOpenId != int.MinValue && snap.Find(dockOpenId) == null) dockOpenId = int.MinValue;
            classicCollapsed.RemoveWhere(id => snap.Find(id) == null);
        }

        /// <summary>
        /// Overwrites each saved position with the live one; views without content are skipped.
        /// </summary>
        private void RememberScrolls()
        {
            foreach (KeyValuePair<string, SmartScroll> p in scrolls)
                if (p.Value != null && p.Value.content != null)
                    scrollMemory[p.Key] = p.Value.content.anchoredPosition;
        }

        /// <summary>
        /// Bindings are cleared before content is destroyed, so UpdateValues and the HP loop never
        /// touch destroyed objects.
        /// </summary>
        private void ClearContent()
        {
            CardPreview.Hide();
            texts.Clear();
            hpBinds.Clear();
            scrolls.Clear();
            hint = null;
            if (content != null)
            {
                // Deactivates first so the old content vanishes this frame, because Unity's
                // Destroy takes effect later.
                content.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(content.gameObject);
                content = null;
            }
        }

        /// <summary>
        /// Order matters: clear dirty, fix state, save scrolls, tear down, pick the palette, build
        /// the chosen layout (Split for any other value), record the key, force layout, then
        /// restore scrolls.
        /// </summary>
        private void Rebuild()
        {
            dirty = false;
            FixState();
            RememberScrolls();
            ClearContent();
            // The palette is chosen before building because every builder colors from pal.
            pal = Themes.Get(TabStyle.PaletteSetting.Value);

            content = UIKit.Rect(frame, "Content");
            UIKit.Stretch(content, 0f, 0f, 0f, 0f);

            try
            {
                switch (TabStyle.LayoutSetting.Value)
                {
                    case LayoutKind.Compare: BuildCompare(); break;
                    case LayoutKind.Scoreboard: BuildScoreboard(); break;
                    case LayoutKind.Dock: BuildDock(); break;
                    case LayoutKind.Classic: BuildClassic(); break;
                    default: BuildSplit(); break;
                }
            }
            catch (Exception e)
            {
                // A failed build is logged. builtKey is still recorded below, so Refresh updates
                // values until the key changes or dirty is set.
                TabStyle.Log.LogError("Building the Tab screen failed: " + e);
            }

            builtKey = ViewKey();

            // Layout has to settle before the scroll positions are put back, otherwise they
            // restore against empty content and land on the wrong place.
            Canvas.ForceUpdateCanvases();
            // Forces a layout pass on the new content so the scroll content sizes used below are
            // real.
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            foreach (KeyValuePair<string, SmartScroll> p in scrolls)
            {
                SmartScroll sc = p.Value;
                if (sc == null || !scrollMemory.TryGetValue(p.Key, out Vector2 pos)) continue;
                Vector2 view = sc.viewport.rect.size;
                Vector2 size = sc.content.rect.size;
                // Clamps a saved position to the new content. For example, with content 1200 high
                // and a viewport of 800, y is limited to 0..400, so a saved 600 becomes 400.
                // Content shorter than its view clamps to 0.
                pos.x = Mathf.Clamp(pos.x, -Mathf.Max(0f, size.x - view.x), 0f);
                pos.y = Mathf.Clamp(pos.y, 0f, Mathf.Max(0f, size.y - view.y));
                sc.content.anchoredPosition = pos;
            }
        }

        /// <summary>
        /// Pushes current snapshot values into the bound text fields. Keys the current layout never
        /// bound are skipped by SetText.
        /// </summary>
        private void UpdateValues()
        {
            SetText("title", TitleText());
            SetText("subtitle", SubtitleText());

            foreach (TeamInfo t in snap.Teams)
                SetText("tscore|" + t.Team, ScoreText(t.Rounds, t.Points, false));

            foreach (PlayerInfo p in snap.Players)
            {
                SetText("pscore|" + p.Id, ScoreText(p.Rounds, p.Points, true));
                SetText("pteam|" + p.Id, TeamLine(p));
                // Every stat of every category is pushed, including the quick-stat tiles and
                // Scoreboard cells that were bound under the basic category's name.
                foreach (CategoryBlock c in p.Categories)
                    foreach (StatRow s in c.Stats)
                        SetText(StatKey(p.Id, c.Name, s.Name), s.Value);
            }

            foreach (HpBind b in hpBinds)
            {
                PlayerInfo p = snap.Find(b.Id);
                if (p == null) continue;
                // Only the target changes here; Update eases the drawn fill toward it.
                b.Target = p.HpPct;
                if (b.Text != null) SetTmp(b.Text, HpText(p));
            }
        }

        /// <summary>
        /// For example, player 3, category "Offense" and stat "Damage" give "3|Offense|Damage".
        /// </summary>
        private static string StatKey(int id, string cat, string stat) => id + "|" + cat + "|" + stat;

        /// <summary>
        /// One key can feed several text fields, such as a stat shown both on a tile and in a
        /// category card.
        /// </summary>
        private void Bind(string key, TextMeshProUGUI tmp)
        {
            if (!texts.TryGetValue(key, out List<TextMeshProUGUI> list))
                texts[key] = list = new List<TextMeshProUGUI>();
            list.Add(tmp);
        }

        private void SetText(string key, string value)
        {
            if (!texts.TryGetValue(key, out List<TextMeshProUGUI> list)) return;
            foreach (TextMeshProUGUI t in list) SetTmp(t, value);
        }

        /// <summary>
        /// Assigns only on change, which avoids needless text updates; null becomes an empty
        /// string.
        /// </summary>
        private static void SetTmp(TextMeshProUGUI t, string value)
        {
            if (t != null && t.text != value) t.text = value ?? "";
        }

        /// <summary>
        /// Uses "Game" when the mode name is empty, always upper-cased.
        /// </summary>
        private string TitleText() => (string.IsNullOrEmpty(snap.ModeName) ? "Game" : snap.ModeName).ToUpperInvariant();

        /// <summary>
        /// For example, round 3, point 2, 4 players and RoundsToWin 5 give "Round 3     Point 2
        /// 4 players     First to 5 rounds". The "First to" part is omitted when RoundsToWin is 0
        /// or less.
        /// </summary>
        private string SubtitleText()
        {
            string s = "Round " + snap.Round + "     Point " + snap.Point + "     "
                       + snap.Players.Count + (snap.Players.Count == 1 ? " player" : " players");
            if (snap.RoundsToWin > 0) s += "     First to " + snap.RoundsToWin + " rounds";
            return s;
        }

        /// <summary>
        /// Compact form for player rows, such as "2R  1P". The full form is "2/5 Rounds    1/2
        /// Points" when the targets are 5 and 2.
        /// </summary>
        private string ScoreText(int rounds, int points, bool compact)
        {
            if (compact) return rounds + "R  " + points + "P";
            return rounds + "/" + snap.RoundsToWin + " Rounds    " + points + "/" + snap.PointsToWin + " Points";
        }

        private string TeamLine(PlayerInfo p) => p.TeamName + "     " + ScoreText(p.Rounds, p.Points, false);

        /// <summary>
        /// Negative values show as 0, and F0 rounds. For example, 37.6 and 100 give "38 / 100".
        /// </summary>
        private static string HpText(PlayerInfo p)
            => string.Format("{0:F0} / {1:F0}", Mathf.Max(0f, p.Hp), Mathf.Max(0f, p.MaxHp));

        /// <summary>
        /// Static so any button can call it. It plays a random clip from TabInfo's click list at
        /// volume 0.8 through this screen's AudioSource, does nothing until everything exists, and
        /// swallows errors.
        /// </summary>
        internal static void PlayClick()
        {
            try
            {
                TabStyleUI ui = Instance;
                List<AudioClip> clips = TabInfo.TabInfo.instance != null ? TabInfo.TabInfo.instance.click : null;
                if (ui == null || ui.audioSource == null || clips == null || clips.Count == 0) return;
                AudioClip c = clips[rng.Next(clips.Count)];
                if (c != null) ui.audioSource.PlayOneShot(c, 0.8f);
            }
            catch { }
        }

        // ------------------------------------------------------------------ actions

        private void SetLayout(LayoutKind k)
        {
            // Choosing the current layout does nothing. Original closes this screen and opens
            // TabInfo's own; the others rebuild.
            if (TabStyle.LayoutSetting.Value == k) return;
            TabStyle.LayoutSetting.Value = k;
            if (k == LayoutKind.Original)
            {
                Close();
                OriginalMode.OpenTabInfo();
                return;
            }
            dirty = true;
        }

        /// <summary>Switches to another layout while TabInfo's own screen is open.</summary>
        internal void SwitchFromOriginal(LayoutKind k)
        {
            // The layout is stored before Open, which would otherwise return at once while the
            // setting is still Original.
            TabStyle.LayoutSetting.Value = k;
            OriginalMode.CloseTabInfo();
            Open();
        }

        private void SetPalette(PaletteKind k)
        {
            // Re-selecting the current palette does nothing.
            if (TabStyle.PaletteSetting.Value == k) return;
            TabStyle.PaletteSetting.Value = k;
            dirty = true;
        }

        private void ToggleCards()
        {
            // Stored in the setting, so the choice persists; ShowCardsSetting is in the view key,
            // so the next Update rebuilds.
            TabStyle.ShowCardsSetting.Value = !TabStyle.ShowCardsSetting.Value;
            dirty = true;
        }

        private void ToggleAllStats()
        {
            // The flag lives in CatInfo and is read back through CatInfoBridge.Value, which is
            // part of the view key.
            CatInfoBridge.Set(!CatInfoBridge.Value);
            dirty = true;
        }

        private void ToggleYouFirst()
        {
            // Snapshot.Take reads this setting on the next refresh, so the order changes then.
            TabStyle.YouFirstSetting.Value = !TabStyle.YouFirstSetting.Value;
            dirty = true;
        }

        /// <summary>
        /// Flips one category's folded state and persists the full sorted set, in the same '|' form
        /// that Awake reads back.
        /// </summary>
        private void ToggleCollapsed(string category)
        {
            if (!collapsed.Remove(category)) collapsed.Add(category);
            TabStyle.CollapsedSetting.Value = string.Join("|", collapsed.OrderBy(x => x));
            dirty = true;
        }

        private void Select(int id)
        {
            // Read by BuildSplit for the details pane and by ViewKey.
            selectedId = id;
            dirty = true;
        }

        private void ToggleExpanded(int id)
        {
            // Remove returns false when the id is absent, so the same line either expands or
            // collapses.
            if (!expanded.Remove(id)) expanded.Add(id);
            dirty = true;
        }

        private void ToggleDockOpen(int id)
        {
            // Clicking the open row closes it; clicking another row opens that one and closes the
            // first.
            dockOpenId = dockOpenId == id ? int.MinValue : id;
            dirty = true;
        }

        private void ToggleDockAllStats()
        {
            dockAllStats = !dockAllStats;
            dirty = true;
        }

        private void ToggleClassic(int id)
        {
            // The same remove-or-add flip as ToggleExpanded, for Classic cards.
            if (!classicCollapsed.Remove(id)) classicCollapsed.Add(id);
            dirty = true;
        }

        // ================================================================== Classic

        private void BuildClassic()
        {
            // Classic is one scrolling list: a colored banner per team followed by that team's
            // player cards.
            RectTransform panel = CenteredPanel(1560f, 1010f, out float width, out _);
            Header(panel, false);
            Divider(panel);

            RectTransform list = VList(panel, "classic", 22, 22, 18, 26, 12f);
            // Category grids inside the cards use four columns on a panel at least 1300 units
            // wide, else three.
            int columns = width >= 1300f ? 4 : 3;
            foreach (TeamInfo t in snap.Teams)
            {
                ClassicTeamBanner(list, t);
                foreach (PlayerInfo p in t.Players) ClassicPlayer(list, p, columns);
            }
        }

        /// <summary>
        /// Dark text sits on the team color. The score text is bound under the team key so
        /// UpdateValues rewrites it.
        /// </summary>
        private void ClassicTeamBanner(Transform parent, TeamInfo team)
        {
            Image banner = UIKit.Box(parent, team.Color, 12, "Team " + team.Team, false);
            UIKit.HL(banner, 14f, 22, 22, 12, 12, TextAnchor.MiddleLeft, false, false);
            TextMeshProUGUI name = UIKit.Text(banner.transform, team.Name.ToUpperInvariant(), 26f, AvatarText,
                FontStyles.Bold, TextAlignmentOptions.MidlineLeft, false, "Name");
            name.characterSpacing = 4f;
            UIKit.LE(name, 60f, -1f, 1f, -1f, -1f, -1f);
            TextMeshProUGUI score = UIKit.Text(banner.transform, ScoreText(team.Rounds, team.Points, false), 18f,
                AvatarText, FontStyles.Bold, TextAlignmentOptions.MidlineRight, false, "Score");
            UIKit.LE(score, 60f, -1f, 0f, -1f, -1f, -1f);
            Bind("tscore|" + team.Team, score);
        }

        /// <summary>
        /// A bordered card whose header row toggles it. Local players get an accent border two
        /// units wide, and the body is built only while the card is open.
        /// </summary>
        private void ClassicPlayer(Transform parent, PlayerInfo p, int columns)
        {
            bool open = !classicCollapsed.Contains(p.Id);
            Image card = UIKit.Bordered(parent, pal.Surf, p.Local ? pal.Accent : pal.Line,
                14, p.Local ? 2 : 1, "Player " + p.Id);
            UIKit.VL(card, 0f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);

            Image head = UIKit.Box(card.transform, Alpha(pal.Surf2, 0f), 12, "Head", true);
            UIKit.HL(head, 16f, 16, 20, 12, 12, TextAnchor.MiddleLeft, false, false);
            Avatar(head.transform, p, 48f);
            NameLine(head.transform, p, 26f);

            RectTransform hp = UIKit.Rect(head.transform, "Hp");
            UIKit.HL(hp, 12f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
            UIKit.LE(hp, 300f, 300f, 0f, -1f, -1f, -1f);
            TextMeshProUGUI hpText = UIKit.Text(hp, HpText(p), 16f, pal.Muted, FontStyles.Normal,
                TextAlignmentOptions.MidlineRight, false, "HpText");
            HpBar(hp, p, 7f, hpText);
            UIKit.LE(hpText, 96f, 96f, 0f, -1f, -1f, -1f);
            // HpBar adds its track after the text, so moving the text to the end puts the numbers
            // to the right of the bar.
            hpText.transform.SetAsLastSibling();

            TextMeshProUGUI cards = Muted(head.transform, p.Cards.Count + (p.Cards.Count == 1 ? " card" : " cards"), 16f);
            cards.alignment = TextAlignmentOptions.MidlineRight;
            UIKit.LE(cards, 80f, 80f, 0f, -1f, -1f, -1f);
            UIKit.Chevron(head.transform, 16f, pal.Muted, open ? 180f : 0f);

            // Copied to a local so the click lambda captures this player's id.
            int id = p.Id;
            // The hover text reflects the open state at build time; every toggle rebuilds, so it
            // stays right.
            UIKit.MakeButton(head, () => ToggleClassic(id), head.color, Alpha(pal.Surf2, 0.8f),
                () => SetHint(open ? "Collapse player" : "Expand player"), ResetHint);

            if (!open) return;

            RectTransform body = UIKit.Rect(card.transform, "Body");
            UIKit.VL(body, 14f, 20, 20, 2, 20, TextAnchor.UpperLeft, true, false);
            CardsSection(body, p, "classic|" + p.Id);
            CategoryGrid(body, p, p.Categories, columns, pal.Surf2);
        }

        // ================================================================== Split

        private void BuildSplit()
        {
            // A fixed 420-unit player list on the left and a scrolling details pane for one player
            // on the right, split by a vertical divider.
            RectTransform panel = CenteredPanel(1720f, 960f, out _, out _);
            Header(panel, false);
            Divider(panel);

            RectTransform body = UIKit.Rect(panel, "Body");
            UIKit.HL(body, 0f, 0, 0, 0, 0, TextAnchor.UpperLeft, false, true);
            UIKit.LE(body, 0f, -1f, 1f, 0f, -1f, 1f);

            RectTransform left = UIKit.Rect(body, "Players");
            UIKit.LE(left, 420f, 420f, 0f, 0f, -1f, 1f);
            UIKit.VL(left, 0f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, true);

            RectTransform list = VList(left, "split.list", 14, 8, 14, 14, 4f);
            // Grouped snapshots show team headers carrying the score; otherwise each row shows its
            // own score.
            if (snap.Grouped)
            {
                foreach (TeamInfo t in snap.Teams)
                {
                    TeamHeader(list, t);
                    foreach (PlayerInfo p in t.Players) SplitRow(list, p);
                }
            }
            else
                foreach (PlayerInfo p in snap.Players) SplitRow(list, p);

            // Applies a margin to the hint line so it sits apart from the last player row.
            Muted(list, "Click a player to see their stats", 14f).margin = new Vector4(10f, 10f, 0f, 0f);

            Divider(body, true);

            RectTransform detailOuter = UIKit.Rect(body, "Details");
            UIKit.LE(detailOuter, 0f, -1f, 1f, 0f, -1f, 1f);
            UIKit.VL(detailOuter, 0f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, true);
            // The key includes selectedId, so each player's details keep their own scroll
            // position.
            RectTransform detail = VList(detailOuter, "split.detail|" + selectedId, 30, 22, 26, 30, 22f);

            // Falls back to the first local player, and builds nothing more when neither exists.
            PlayerInfo me = snap.Find(selectedId) ?? snap.FirstLocal;
            if (me == null) return;

            RectTransform head = UIKit.Rect(detail, "Head");
            UIKit.HL(head, 18f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
            Avatar(head, me, 72f);
            RectTransform who = UIKit.Rect(head, "Who");
            UIKit.VL(who, 6f, 0, 0, 0, 0, TextAnchor.MiddleLeft, true, false);
            UIKit.LE(who, 120f, -1f, 1f, -1f, -1f, -1f);
            NameLine(who, me, 38f);
            Muted(who, TeamLine(me), 17f, "pteam|" + me.Id);
            RectTransform hpHolder = UIKit.Rect(head, "HpHolder");
            UIKit.VL(hpHolder, 0f, 0, 0, 0, 0, TextAnchor.MiddleLeft, true, false);
            UIKit.LE(hpHolder, 300f, 320f, 0f, -1f, -1f, -1f);
            HpBlock(hpHolder, me, 10f, 20f);

            CardsSection(detail, me, "split|" + me.Id);
            CategoryGrid(detail, me, me.Categories, 3, pal.Surf);
        }

        /// <summary>
        /// A colored dot, the team name and a right-aligned score bound under the team key.
        /// </summary>
        private void TeamHeader(Transform parent, TeamInfo team)
        {
            RectTransform row = UIKit.Rect(parent, "Team");
            UIKit.HL(row, 10f, 10, 10, 12, 4, TextAnchor.MiddleLeft, false, false);
            UIKit.LE(UIKit.Box(row, team.Color, 5, "Dot", false), 10f, 10f, 0f, 10f, 10f, 0f);
            UIKit.LE(Label(row, team.Name), 20f, -1f, 1f, -1f, -1f, -1f);
            TextMeshProUGUI score = Muted(row, ScoreText(team.Rounds, team.Points, false), 13f, "tscore|" + team.Team);
            score.alignment = TextAlignmentOptions.MidlineRight;
        }

        /// <summary>
        /// The selected row gets the second surface color and an accent border; other rows blend
        /// into the background until hovered.
        /// </summary>
        private void SplitRow(Transform parent, PlayerInfo p)
        {
            bool selected = p.Id == selectedId;
            Image btn = UIKit.Bordered(parent, selected ? pal.Surf2 : pal.Bg, selected ? pal.Accent : pal.Bg,
                12, 2, "Player " + p.Id);
            UIKit.HL(btn, 14f, 12, 14, 10, 10, TextAnchor.MiddleLeft, false, false);

            Avatar(btn.transform, p, 46f);

            RectTransform mid = UIKit.Rect(btn.transform, "Mid");
            UIKit.VL(mid, 8f, 0, 0, 0, 0, TextAnchor.MiddleLeft, true, false);
            UIKit.LE(mid, 60f, -1f, 1f, -1f, -1f, -1f);
            NameLine(mid, p, 21f);
            HpBar(mid, p, 6f);

            RectTransform right = UIKit.Rect(btn.transform, "Right");
            UIKit.VL(right, 4f, 0, 0, 0, 0, TextAnchor.MiddleRight, true, false);
            UIKit.LE(right, 70f, -1f, 0f, -1f, -1f, -1f);
            TextMeshProUGUI cards = Muted(right, p.Cards.Count + (p.Cards.Count == 1 ? " card" : " cards"), 14f);
            cards.alignment = TextAlignmentOptions.MidlineRight;
            // The per-player score is shown only when there are no team headers to carry it.
            if (!snap.Grouped)
            {
                TextMeshProUGUI sc = Muted(right, ScoreText(p.Rounds, p.Points, true), 14f, "pscore|" + p.Id);
                sc.alignment = TextAlignmentOptions.MidlineRight;
            }

            int id = p.Id;
            UIKit.MakeButton(btn, () => Select(id), btn.color, selected ? pal.Surf2 : pal.Surf);
        }

        // ================================================================== Compare

        private void BuildCompare()
        {
            // Compare puts one column per player side by side inside a board that scrolls both
            // ways.
            RectTransform panel = CenteredPanel(1860f, 1010f, out float width, out _);
            Header(panel, false);
            Divider(panel);

            RectTransform scrollArea = UIKit.Scroll(panel, true, true, pal.Muted, out SmartScroll board, "Board");
            UIKit.LE(board, 0f, -1f, 1f, 0f, -1f, 1f);
            scrolls["compare"] = board;
            UIKit.HL(scrollArea, 14f, 16, 16, 16, 20, TextAnchor.UpperLeft, false, false);

            int n = snap.Players.Count;
            // Subtracts the border, side padding and gaps from the panel width. For example, at
            // width 1840 with four players: 1840 − 48 − 42 = 1750, so each column is 437. With
            // more than four players each column is 400, and no column is narrower than 330.
            float avail = width - 2f - 32f - 14f - 14f * (n - 1);
            float col = n <= 4 ? Mathf.Floor(avail / Mathf.Max(1, n)) : 400f;
            col = Mathf.Max(330f, col);

            foreach (PlayerInfo p in snap.Players)
            {
                Image column = UIKit.Bordered(scrollArea, pal.Surf, p.Local ? pal.Accent : pal.Line,
                    14, p.Local ? 2 : 1, "Column " + p.Id);
                // The fixed width goes on the outer bordered element, the parent of the returned
                // inner image, which is what the board lays out.
                UIKit.LE(column.transform.parent.GetComponent<Image>(), col, col, 0f, -1f, -1f, -1f);
                UIKit.VL(column, 14f, 18, 18, 16, 18, TextAnchor.UpperLeft, true, false);

                RectTransform head = UIKit.Rect(column.transform, "Head");
                UIKit.HL(head, 12f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
                Avatar(head, p, 50f);
                RectTransform who = UIKit.Rect(head, "Who");
                UIKit.VL(who, 4f, 0, 0, 0, 0, TextAnchor.MiddleLeft, true, false);
                UIKit.LE(who, 60f, -1f, 1f, -1f, -1f, -1f);
                NameLine(who, p, 24f);
                Muted(who, TeamLine(p), 14f, "pteam|" + p.Id);

                HpBlock(column.transform, p, 7f, 16f);
                CardsSection(column.transform, p, "compare|" + p.Id);

                // Shows a note in place of an empty column.
                if (p.Categories.Count == 0) Muted(column.transform, "No stats to show", 15f);
                foreach (CategoryBlock c in p.Categories) CategoryCard(column.transform, p, c, pal.Surf2, 16f);
            }
        }

        // ================================================================== Scoreboard

        private void BuildScoreboard()
        {
            // A header row of fixed-width columns (player, HP, each quick stat, cards) over a
            // scrolling list of rows that use the same widths, so the values line up under their
            // headings.
            RectTransform panel = CenteredPanel(1860f, 1010f, out _, out _);
            Header(panel, false);
            Divider(panel);

            // Keeps only the quick stats at least one player has, so there are no empty columns.
            List<KeyValuePair<string, string>> quick = PresentQuickStats(Themes.QuickStats, snap.Players);

            RectTransform cols = UIKit.Rect(panel, "Columns");
            UIKit.HL(cols, 0f, 36, 56, 14, 8, TextAnchor.MiddleLeft, false, false);
            UIKit.LE(Label(cols, "Player", 13f), 280f, -1f, 1f, -1f, -1f, -1f);
            UIKit.LE(Label(cols, "HP", 13f), SbHp, SbHp, 0f, -1f, -1f, -1f);
            foreach (KeyValuePair<string, string> q in quick)
            {
                TextMeshProUGUI h = Label(cols, q.Value, 13f);
                h.alignment = TextAlignmentOptions.MidlineRight;
                UIKit.LE(h, SbStat, SbStat, 0f, -1f, -1f, -1f);
            }
            TextMeshProUGUI ch = Label(cols, "Cards", 13f);
            ch.alignment = TextAlignmentOptions.MidlineRight;
            UIKit.LE(ch, SbCards, SbCards, 0f, -1f, -1f, -1f);

            RectTransform list = VList(panel, "board", 18, 18, 4, 22, 6f);
            if (snap.Grouped)
            {
                foreach (TeamInfo t in snap.Teams)
                {
                    BoardTeamHeader(list, t);
                    foreach (PlayerInfo p in t.Players) BoardRow(list, p, quick);
                }
            }
            else
                foreach (PlayerInfo p in snap.Players) BoardRow(list, p, quick);

            Muted(list, "Click a row to show cards and every stat", 14f).margin = new Vector4(14f, 10f, 0f, 0f);
        }

        // Teams show as a header over a line in the team color.
        private void BoardTeamHeader(Transform parent, TeamInfo team)
        {
            // Name and score on one row, with a two-unit line in the team color beneath.
            RectTransform wrap = UIKit.Rect(parent, "Team");
            UIKit.VL(wrap, 6f, 0, 0, 12, 4, TextAnchor.UpperLeft, true, false);
            RectTransform row = UIKit.Rect(wrap, "Row");
            UIKit.HL(row, 12f, 14, 14, 0, 0, TextAnchor.MiddleLeft, false, false);
            TextMeshProUGUI name = UIKit.Text(row, team.Name.ToUpperInvariant(), 18f, pal.Text,
                FontStyles.Bold, TextAlignmentOptions.MidlineLeft, false, "Name");
            name.characterSpacing = 4f;
            UIKit.LE(name, 40f, -1f, 0f, -1f, -1f, -1f);
            UIKit.LE(Muted(row, ScoreText(team.Rounds, team.Points, false), 15f, "tscore|" + team.Team),
                40f, -1f, 1f, -1f, -1f, -1f);
            UIKit.LE(UIKit.Box(wrap, team.Color, 1, "Line", false), 0f, -1f, 1f, 2f, 2f, 0f);
        }

        /// <summary>
        /// The main strip toggles the row open. When open, it adds cards and every stat not already
        /// shown in the columns.
        /// </summary>
        private void BoardRow(Transform parent, PlayerInfo p, List<KeyValuePair<string, string>> quick)
        {
            bool open = expanded.Contains(p.Id);
            Image row = UIKit.Bordered(parent, p.Local ? pal.Surf2 : pal.Surf, p.Local ? pal.Accent : pal.Surf,
                12, 2, "Row " + p.Id);
            UIKit.VL(row, 0f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);

            Image main = UIKit.Box(row.transform, Alpha(pal.Line, 0f), 10, "Main", true);
            UIKit.HL(main, 0f, 16, 26, 10, 10, TextAnchor.MiddleLeft, false, false);

            RectTransform who = UIKit.Rect(main.transform, "Who");
            UIKit.HL(who, 12f, 0, 12, 0, 0, TextAnchor.MiddleLeft, false, false);
            UIKit.LE(who, 280f, -1f, 1f, -1f, -1f, -1f);
            Avatar(who, p, 38f);
            NameLine(who, p, 20f);
            // Per-player score only when ungrouped; team headers carry it otherwise.
            if (!snap.Grouped) Muted(who, ScoreText(p.Rounds, p.Points, true), 14f, "pscore|" + p.Id);

            RectTransform hp = UIKit.Rect(main.transform, "Hp");
            UIKit.HL(hp, 10f, 0, 18, 0, 0, TextAnchor.MiddleLeft, false, false);
            UIKit.LE(hp, SbHp, SbHp, 0f, -1f, -1f, -1f);
            TextMeshProUGUI hpText = UIKit.Text(hp, HpText(p), 15f, pal.Muted, FontStyles.Normal,
                TextAlignmentOptions.MidlineRight, false, "HpText");
            HpBar(hp, p, 6f, hpText);
            UIKit.LE(hpText, 86f, 86f, 0f, -1f, -1f, -1f);
            hpText.transform.SetAsLastSibling();

            string basicName = TabInfoBridge.BasicCategoryName;
            foreach (KeyValuePair<string, string> q in quick)
            {
                // A player without this stat shows "-".
                p.Basic.TryGetValue(q.Key, out string val);
                TextMeshProUGUI stat = UIKit.Text(main.transform, val ?? "-", 19f, pal.Text, FontStyles.Bold,
                    TextAlignmentOptions.MidlineRight, true, "Stat");
                UIKit.LE(stat, SbStat, SbStat, 0f, -1f, -1f, -1f);
                // Bound under the basic category's name, so UpdateValues, which walks the
                // categories, refreshes this cell too.
                Bind(StatKey(p.Id, basicName, q.Key), stat);
            }

            RectTransform cards = UIKit.Rect(main.transform, "Cards");
            UIKit.HL(cards, 10f, 0, 0, 0, 0, TextAnchor.MiddleRight, false, false);
            UIKit.LE(cards, SbCards, SbCards, 0f, -1f, -1f, -1f);
            TextMeshProUGUI ct = Muted(cards, p.Cards.Count.ToString(), 17f);
            ct.alignment = TextAlignmentOptions.MidlineRight;
            UIKit.Chevron(cards, 14f, pal.Muted, open ? 180f : 0f);

            int id = p.Id;
            UIKit.MakeButton(main, () => ToggleExpanded(id), main.color, Alpha(pal.Line, 0.35f),
                () => SetHint(open ? "Hide details" : "Show cards and every stat"), ResetHint);

            if (!open) return;

            RectTransform details = UIKit.Rect(row.transform, "Details");
            UIKit.VL(details, 14f, 66, 22, 4, 18, TextAnchor.UpperLeft, true, false);
            CardsSection(details, p, "board|" + p.Id);

            // HP and the column stats are already visible in the row, so the basic category drops
            // them. Other categories are kept whole, and a basic category left empty is dropped.
            HashSet<string> shown = new HashSet<string>(quick.Select(q => q.Key)) { "HP" };
            List<CategoryBlock> cats = new List<CategoryBlock>();
            foreach (CategoryBlock c in p.Categories)
            {
                if (!c.IsBasic)
                {
                    cats.Add(c);
                    continue;
                }
                CategoryBlock rest = new CategoryBlock { Name = c.Name, IsBasic = true };
                rest.Stats.AddRange(c.Stats.Where(s => !shown.Contains(s.Name)));
                if (rest.Stats.Count > 0) cats.Add(rest);
            }
            if (cats.Count > 0) CategoryGrid(details, p, cats, 3, p.Local ? pal.Surf : pal.Surf2);
        }

        // ================================================================== Dock

        private void BuildDock()
        {
            // A side panel up to 600 units wide, anchored to the right edge at full height minus
            // 14 units top and bottom, with no dimming behind it.
            float width = Mathf.Min(600f, designSize.x - 40f);
            Image side = UIKit.Bordered(content, pal.Bg, pal.Line, 18, 1, "Dock");
            RectTransform sr = (RectTransform)side.transform.parent;
            sr.anchorMin = new Vector2(1f, 0f);
            sr.anchorMax = new Vector2(1f, 1f);
            sr.pivot = new Vector2(1f, 0.5f);
            sr.sizeDelta = new Vector2(width, -28f);
            sr.anchoredPosition = new Vector2(-14f, 0f);
            // A raycast target, so clicks on the panel's background stop at the panel.
            side.raycastTarget = true;
            UIKit.VL(side, 0f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);

            Header(side.transform, true);
            Divider(side.transform);

            RectTransform list = VList(side.transform, "dock", 20, 14, 18, 24, 16f);

            PlayerInfo me = snap.FirstLocal;
            // Dock tiles use the quick stats plus the Dock extras, filtered to those some player
            // has.
            List<KeyValuePair<string, string>> tiles = PresentQuickStats(
                Themes.QuickStats.Concat(Themes.DockExtraStats), snap.Players);
            // The local player's block (identity, HP, tiles, cards and an optional full stat list)
            // is built only when a local player exists.
            if (me != null)
            {
                RectTransform head = UIKit.Rect(list, "Me");
                UIKit.HL(head, 14f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
                Avatar(head, me, 58f);
                RectTransform who = UIKit.Rect(head, "Who");
                UIKit.VL(who, 4f, 0, 0, 0, 0, TextAnchor.MiddleLeft, true, false);
                UIKit.LE(who, 60f, -1f, 1f, -1f, -1f, -1f);
                NameLine(who, me, 28f);
                Muted(who, TeamLine(me), 14f, "pteam|" + me.Id);

                HpBlock(list, me, 10f, 18f);
                StatTiles(list, me, tiles, 4, 22f, pal.Surf);

                CardsSection(list, me, "dock|" + me.Id);

                Image all = UIKit.Bordered(list, pal.Surf, pal.Line, 10, 1, "All Stats");
                UIKit.HL(all, 8f, 14, 14, 10, 10, TextAnchor.MiddleLeft, false, false);
                UIKit.LE(Label(all.transform, dockAllStats ? "Hide stat sections" : "Stat sections", 13f),
                    20f, -1f, 1f, -1f, -1f, -1f);
                UIKit.Chevron(all.transform, 14f, pal.Muted, dockAllStats ? 180f : 0f);
                UIKit.MakeButton(all, ToggleDockAllStats, all.color, pal.Surf2);

                if (dockAllStats)
                {
                    if (me.Categories.Count == 0) Muted(list, "No stats to show", 15f);
                    foreach (CategoryBlock c in me.Categories) CategoryCard(list, me, c, pal.Surf, 17f);
                }
            }

            // Everyone except the local player, or everyone when there is none; nothing follows
            // when the list is empty.
            List<PlayerInfo> others = snap.Players.Where(p => me == null || p.Id != me.Id).ToList();
            if (others.Count == 0) return;
            Label(list, "Other players", 13f).margin = new Vector4(4f, 8f, 0f, 0f);
            foreach (PlayerInfo p in others) DockRow(list, p, tiles);
        }

        /// <summary>
        /// A compact row that expands in place. Only the row whose id matches dockOpenId shows
        /// tiles, cards and categories.
        /// </summary>
        private void DockRow(Transform parent, PlayerInfo p, List<KeyValuePair<string, string>> tiles)
        {
            bool open = dockOpenId == p.Id;
            Image wrap = UIKit.Box(parent, open ? pal.Surf : Alpha(pal.Surf, 0f), 12, "Player " + p.Id, true);
            UIKit.VL(wrap, 0f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);

            Image main = UIKit.Box(wrap.transform, Alpha(pal.Surf2, 0f), 12, "Main", true);
            UIKit.HL(main, 12f, 10, 14, 9, 9, TextAnchor.MiddleLeft, false, false);

            Avatar(main.transform, p, 38f);
            RectTransform who = UIKit.Rect(main.transform, "Who");
            UIKit.VL(who, 2f, 0, 0, 0, 0, TextAnchor.MiddleLeft, true, false);
            UIKit.LE(who, 80f, 170f, 0f, -1f, -1f, -1f);
            NameLine(who, p, 18f);
            // Grouped snapshots show the static team name here; otherwise the compact score is
            // bound so it updates.
            Muted(who, snap.Grouped ? p.TeamName : ScoreText(p.Rounds, p.Points, true), 13f,
                snap.Grouped ? null : "pscore|" + p.Id);

            HpBar(main.transform, p, 6f);
            TextMeshProUGUI cards = Muted(main.transform, p.Cards.Count + (p.Cards.Count == 1 ? " card" : " cards"), 14f);
            cards.alignment = TextAlignmentOptions.MidlineRight;
            UIKit.LE(cards, 70f, 70f, 0f, -1f, -1f, -1f);
            UIKit.Chevron(main.transform, 14f, pal.Muted, open ? 180f : 0f);

            // Copied so the lambda captures this row's id, not the loop variable.
            int id = p.Id;
            UIKit.MakeButton(main, () => ToggleDockOpen(id), main.color,
                Alpha(pal.Surf2, open ? 0.6f : 1f));

            if (!open) return;

            RectTransform details = UIKit.Rect(wrap.transform, "Details");
            UIKit.VL(details, 12f, 14, 14, 2, 14, TextAnchor.UpperLeft, true, false);
            StatTiles(details, p, tiles, 4, 18f, pal.Surf2);
            CardsSection(details, p, "dockrow|" + p.Id);
            foreach (CategoryBlock c in p.Categories)
                CategoryCard(details, p, c, pal.Surf2, 16f);
        }

        // ================================================================== shared pieces

        internal static Color Alpha(Color c, float a) { c.a = a; return c; }

        /// <summary>
        /// A full-screen black overlay at the given opacity, placed first so panels draw above it.
        /// </summary>
        private void Dim(float alpha)
        {
            Image dim = UIKit.Box(content, new Color(0f, 0f, 0f, alpha), 0, "Dim", false);
            UIKit.Stretch(dim.rectTransform, 0f, 0f, 0f, 0f);
        }

        /// <summary>
        /// Dims the screen and centers a bordered panel, capped at the given maximum and at the
        /// design size minus margins. The outer element, the parent of the returned image, is what
        /// gets positioned; content goes into the inner image's vertical layout.
        /// </summary>
        private RectTransform CenteredPanel(float maxW, float maxH, out float width, out float height)
        {
            Dim(0.35f);
            width = Mathf.Min(maxW, designSize.x - 80f);
            height = Mathf.Min(maxH, designSize.y - 70f);
            Image panel = UIKit.Bordered(content, pal.Bg, pal.Line, 18, 1, "Panel");
            RectTransform r = (RectTransform)panel.transform.parent;
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            r.pivot = new Vector2(0.5f, 0.5f);
            r.sizeDelta = new Vector2(width, height);
            r.anchoredPosition = Vector2.zero;
            // A raycast target, so clicks on the panel's background stop at the panel.
            panel.raycastTarget = true;
            UIKit.VL(panel, 0f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);
            return panel.rectTransform;
        }

        /// <summary>
        /// A one-unit line: it fills the height when vertical and the width otherwise.
        /// </summary>
        private void Divider(Transform parent, bool vertical = false)
        {
            Image line = UIKit.Box(parent, pal.Line, 0, "Divider", false);
            if (vertical) UIKit.LE(line, 1f, 1f, 0f, 0f, -1f, 1f);
            else UIKit.LE(line, 0f, -1f, 1f, 1f, 1f, 0f);
        }

        // Buttons describe themselves in the header's hint text while hovered.
        private void SetHint(string s)
        {
            // Does nothing when no header has been built.
            if (hint != null) hint.text = s;
        }

        private void ResetHint()
        {
            // Restores the layout-and-palette text that Header stored.
            if (hint != null) hint.text = hintDefault;
        }

        /// <summary>A bordered group that holds a row of icon buttons.</summary>
        private RectTransform Segment(Transform parent)
        {
            // A compact row of buttons packed two units apart.
            Image group = UIKit.Bordered(parent, pal.Surf, pal.Line, 10, 1, "Segment");
            UIKit.HL(group, 2f, 4, 4, 4, 4, TextAnchor.MiddleCenter, false, false);
            return group.rectTransform;
        }

        /// <summary>
        /// The full header puts everything on one row; compact mode is used by the Dock. Either way
        /// it creates a new hint field, which SetHint then targets.
        /// </summary>
        private void Header(Transform parent, bool compact)
        {
            // For example, "<layout label>  /  <palette name>", shown when nothing is hovered.
            hintDefault = Themes.LayoutLabel(TabStyle.LayoutSetting.Value) + "  /  " + pal.Name;

            if (!compact)
            {
                RectTransform header = UIKit.Rect(parent, "Header");
                UIKit.HL(header, 14f, 26, 18, 14, 14, TextAnchor.MiddleLeft, false, false);
                // The header height is fixed at 78 units.
                UIKit.LE(header, -1f, -1f, -1f, 78f, 78f, 0f);
                TitleBlock(header);
                UIKit.Spacer(header, 1f, 0f);
                hint = UIKit.Text(header, hintDefault, 15f, pal.Muted, FontStyles.Normal,
                    TextAlignmentOptions.MidlineRight, false, "Hint");
                UIKit.LE(hint, 0f, 240f, 0f, -1f, -1f, -1f);
                YouFirstToggle(header);
                AllStatsToggle(header);
                CardsToggle(header);
                LayoutButtons(header);
                PaletteButtons(header);
                CloseButton(header);
                return;
            }

            // The side panel is narrow, so the bar folds into several rows instead of running off the edge.
            RectTransform outer = UIKit.Rect(parent, "Header");
            UIKit.VL(outer, 12f, 20, 14, 14, 14, TextAnchor.UpperLeft, true, false);
            // Only flexible height is set here; the three rows size the rest.
            UIKit.LE(outer, -1f, -1f, -1f, -1f, -1f, 0f);

            RectTransform top = UIKit.Rect(outer, "Top");
            UIKit.HL(top, 10f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
            TitleBlock(top);
            UIKit.Spacer(top, 1f, 0f);
            CloseButton(top);

            RectTransform tg = UIKit.Rect(outer, "Toggles");
            UIKit.HL(tg, 10f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
            YouFirstToggle(tg);
            AllStatsToggle(tg);
            CardsToggle(tg);
            UIKit.Spacer(tg, 1f, 0f);
            hint = UIKit.Text(tg, hintDefault, 14f, pal.Muted, FontStyles.Normal, TextAlignmentOptions.MidlineRight,
                false, "Hint");
            UIKit.LE(hint, 0f, 160f, 0f, -1f, -1f, -1f);

            RectTransform buttons = UIKit.Rect(outer, "Buttons");
            UIKit.HL(buttons, 10f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
            LayoutButtons(buttons);
            UIKit.Spacer(buttons, 1f, 0f);
            PaletteButtons(buttons);
        }

        /// <summary>
        /// Mode title and subtitle stacked; both are bound, so UpdateValues refreshes them without
        /// a rebuild.
        /// </summary>
        private void TitleBlock(Transform parent)
        {
            RectTransform wrap = UIKit.Rect(parent, "Title");
            UIKit.VL(wrap, 2f, 0, 0, 0, 0, TextAnchor.MiddleLeft, true, false);
            UIKit.LE(wrap, 150f, -1f, 0f, -1f, -1f, -1f);
            TextMeshProUGUI title = UIKit.Text(wrap, TitleText(), 28f, pal.Text, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, false, "Mode");
            title.characterSpacing = 4f;
            Bind("title", title);
            TextMeshProUGUI sub = UIKit.Text(wrap, SubtitleText(), 15f, pal.Muted, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, false, "Sub");
            Bind("subtitle", sub);
        }

        /// <summary>
        /// One icon button per entry in Themes.Layouts. The selected one is highlighted and uses
        /// the accent for its icon.
        /// </summary>
        private void LayoutButtons(Transform parent)
        {
            RectTransform seg = Segment(parent);
            foreach (LayoutKind k in Themes.Layouts)
            {
                bool sel = TabStyle.LayoutSetting.Value == k;
                Image b = UIKit.Box(seg, sel ? pal.Surf2 : Alpha(pal.Surf2, 0f), 7, "Layout " + k, true);
                UIKit.LE(b, 40f, 40f, 0f, ButtonHeight, ButtonHeight, 0f);
                RectTransform icon = UIKit.Rect(b.transform, "Icon");
                icon.anchorMin = icon.anchorMax = new Vector2(0.5f, 0.5f);
                icon.sizeDelta = new Vector2(24f, 17f);
                LayoutIcon(icon, k, sel ? pal.Accent : pal.Muted);
                // Each iteration's k is captured by the click and hover lambdas, so each button
                // switches to its own layout.
                UIKit.MakeButton(b, () => SetLayout(k), b.color, sel ? pal.Surf2 : Alpha(pal.Surf2, 0.7f),
                    () => SetHint(k == LayoutKind.Original ? "Original TabInfo" : Themes.LayoutLabel(k) + " layout"),
                    ResetHint);
            }
        }

        /// <summary>
        /// Shared height of the layout and palette buttons.
        /// </summary>
        private const float ButtonHeight = 34f;

        /// <summary>
        /// Draws a small pictogram of a layout from colored blocks. The main block uses the given
        /// color, and secondary blocks use it at 45% alpha.
        /// </summary>
        internal static void LayoutIcon(RectTransform icon, LayoutKind k, Color c)
        {
            Color dim = Alpha(c, 0.45f);
            switch (k)
            {
                case LayoutKind.Split:
                    UIKit.Block(icon, c, 0f, 0f, 0.34f, 1f, 2);
                    UIKit.Block(icon, dim, 0.42f, 0f, 1f, 1f, 2);
                    break;
                case LayoutKind.Compare:
                    UIKit.Block(icon, c, 0f, 0f, 0.28f, 1f, 2);
                    UIKit.Block(icon, dim, 0.36f, 0f, 0.64f, 1f, 2);
                    UIKit.Block(icon, dim, 0.72f, 0f, 1f, 1f, 2);
                    break;
                case LayoutKind.Scoreboard:
                    UIKit.Block(icon, c, 0f, 0.7f, 1f, 1f, 1);
                    UIKit.Block(icon, dim, 0f, 0.35f, 1f, 0.62f, 1);
                    UIKit.Block(icon, dim, 0f, 0f, 1f, 0.27f, 1);
                    break;
                case LayoutKind.Dock:
                    UIKit.Block(icon, Alpha(c, 0.22f), 0f, 0f, 0.58f, 1f, 2);
                    UIKit.Block(icon, c, 0.66f, 0f, 1f, 1f, 2);
                    break;
                case LayoutKind.Classic:
                    UIKit.Block(icon, c, 0f, 0.72f, 1f, 1f, 1);
                    UIKit.Block(icon, dim, 0.2f, 0.38f, 1f, 0.6f, 1);
                    UIKit.Block(icon, dim, 0.2f, 0f, 1f, 0.26f, 1);
                    break;
                case LayoutKind.Original:
                    UIKit.Block(icon, Alpha(c, 0.3f), 0f, 0f, 1f, 1f, 0);
                    UIKit.Block(icon, Alpha(c, 0.75f), 0f, 0.8f, 1f, 1f, 0);
                    UIKit.Block(icon, new Color(0.86f, 0.42f, 0.2f, 1f), 0f, 0.5f, 1f, 0.72f, 0);
                    break;
            }
        }

        /// <summary>One swatch per palette, showing its background and accent colors.</summary>
        private void PaletteButtons(Transform parent)
        {
            // One button per palette in Themes.Palettes. Each swatch shows that palette's own
            // colors, while the frame around it uses the current palette.
            RectTransform seg = Segment(parent);
            foreach (Palette p in Themes.Palettes)
            {
                PaletteKind k = p.Kind;
                bool sel = TabStyle.PaletteSetting.Value == k;
                Image b = UIKit.Box(seg, Alpha(pal.Surf2, 0f), 7, "Colors " + p.Name, true);
                UIKit.LE(b, 32f, 32f, 0f, ButtonHeight, ButtonHeight, 0f);
                // The ring is visible only on the selected palette. Nested sizes 28, 24, 20 and 13
                // give a ring, a gap, the background disc and the accent dot.
                Image ring = UIKit.Box(b.transform, sel ? pal.Text : Alpha(pal.Text, 0f), 14, "Ring", false);
                Center(ring.rectTransform, 28f);
                Image gap = UIKit.Box(ring.transform, pal.Surf, 12, "Gap", false);
                Center(gap.rectTransform, 24f);
                Image sw = UIKit.Box(gap.transform, p.Bg, 10, "Swatch", false);
                Center(sw.rectTransform, 20f);
                Image dot = UIKit.Box(sw.transform, p.Accent, 7, "Accent", false);
                Center(dot.rectTransform, 13f);
                UIKit.MakeButton(b, () => SetPalette(k), b.color, Alpha(pal.Surf2, 0.8f),
                    () => SetHint(p.Name + " colors"), ResetHint);
            }
        }

        /// <summary>
        /// Centers rt in its parent at a square size.
        /// </summary>
        private static void Center(RectTransform rt, float size)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(size, size);
            rt.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// A pill switch for showing cards.
        /// </summary>
        private void CardsToggle(Transform parent)
        {
            Switch(parent, "CARDS", TabStyle.ShowCardsSetting.Value, ToggleCards,
                "Hide cards", "Show cards");
        }

        /// <summary>
        /// A pill switch for the "you first" sort order, read by Snapshot.Take.
        /// </summary>
        private void YouFirstToggle(Transform parent)
        {
            Switch(parent, "YOU FIRST", TabStyle.YouFirstSetting.Value, ToggleYouFirst,
                "Sort everyone normally", "Put you at the top / left");
        }

        /// <summary>
        /// The switch appears only when the CatInfo bridge is available.
        /// </summary>
        private void AllStatsToggle(Transform parent)
        {
            if (!CatInfoBridge.Available) return;
            Switch(parent, "ALL STATS", CatInfoBridge.Value, ToggleAllStats,
                "Only show stats that apply", "Show every stat (CatInfo)");
        }

        /// <summary>
        /// Builds a pill with a label and a sliding switch. The knob sits right when on and left
        /// when off, inset 3 units. The hover text describes what a click will do, so hintWhenOn is
        /// the text shown while the switch is on.
        /// </summary>
        private void Switch(Transform parent, string text, bool on, Action toggle, string hintWhenOn, string hintWhenOff)
        {
            Image btn = UIKit.Bordered(parent, pal.Surf, on ? pal.Accent : pal.Line, 10, 1, text + " Toggle");
            UIKit.HL(btn, 10f, 14, 12, 4, 4, TextAnchor.MiddleCenter, false, false);
            Image outer = btn.transform.parent.GetComponent<Image>();
            UIKit.LE(outer, -1f, -1f, 0f, 42f, 42f, 0f);
            TextMeshProUGUI label = UIKit.Text(btn.transform, text, 14f, on ? pal.Text : pal.Muted,
                FontStyles.Bold, TextAlignmentOptions.Midline, false, "Label");
            label.characterSpacing = 3f;
            // The label's width is measured from its preferred size so the pill fits the text.
            float lw = Mathf.Ceil(label.GetPreferredValues(text).x) + 4f;
            UIKit.LE(label, lw, lw, 0f, -1f, -1f, -1f);
            // Pad + label + gap + track + pad, so the whole thing is one clickable pill.
            float total = 15f + lw + 10f + 34f + 12f + 1f;
            // For example, a label measuring 60 gives lw = 64 and a pill 15 + 64 + 10 + 34 + 12 +
            // 1 = 136 wide.
            UIKit.LE(outer, total, total, 0f, 42f, 42f, 0f);

            Image track = UIKit.Box(btn.transform, on ? pal.Accent : pal.Line, 9, "Track", false);
            UIKit.LE(track, 34f, 34f, 0f, 18f, 18f, 0f);
            RectTransform knob = UIKit.Box(track.transform, on ? pal.AccText : pal.Muted, 7, "Knob", false).rectTransform;
            knob.anchorMin = knob.anchorMax = new Vector2(on ? 1f : 0f, 0.5f);
            knob.pivot = new Vector2(on ? 1f : 0f, 0.5f);
            knob.sizeDelta = new Vector2(12f, 12f);
            knob.anchoredPosition = new Vector2(on ? -3f : 3f, 0f);

            UIKit.MakeButton(outer, toggle, outer.color, on ? pal.Accent : pal.Muted, () => SetHint(on ? hintWhenOn : hintWhenOff), ResetHint);
        }

        /// <summary>
        /// A 40-unit transparent button with a centered cross that calls Close.
        /// </summary>
        private void CloseButton(Transform parent)
        {
            Image btn = UIKit.Box(parent, Alpha(pal.Surf2, 0f), 8, "Close", true);
            UIKit.LE(btn, 40f, 40f, 0f, 40f, 40f, 0f);
            RectTransform cross = UIKit.Cross(btn.transform, 16f, pal.Muted);
            cross.anchorMin = cross.anchorMax = new Vector2(0.5f, 0.5f);
            cross.anchoredPosition = Vector2.zero;
            UIKit.MakeButton(btn, Close, btn.color, pal.Surf2, () => SetHint("Close  (Tab)"), ResetHint);
        }

        /// <summary>
        /// A square in the team color with the player's initial in dark text. For size 48, the
        /// corner radius is RoundToInt(10.56) = 11 and the text is about 25.
        /// </summary>
        private void Avatar(Transform parent, PlayerInfo p, float size)
        {
            Image img = UIKit.Box(parent, p.TeamColor, Mathf.RoundToInt(size * 0.22f), "Avatar", false);
            UIKit.LE(img, size, size, 0f, size, size, 0f);
            TextMeshProUGUI glyph = UIKit.Text(img.transform, p.Initial, size * 0.52f,
                AvatarText, FontStyles.Bold, TextAlignmentOptions.Center, false, "Initial");
            UIKit.Stretch(glyph.rectTransform, 0f, 0f, 0f, 0f);
        }

        /// <summary>
        /// Adds nothing when the player has no tag; otherwise an accent badge holds the tag text.
        /// </summary>
        private void Tag(Transform parent, PlayerInfo p, float size)
        {
            if (string.IsNullOrEmpty(p.Tag)) return;
            Image badge = UIKit.Box(parent, pal.Accent, 5, "Tag", false);
            UIKit.HL(badge, 0f, 7, 7, 2, 2, TextAnchor.MiddleCenter, false, false);
            UIKit.LE(badge, -1f, -1f, 0f, -1f, -1f, -1f);
            TextMeshProUGUI t = UIKit.Text(badge.transform, p.Tag, size, pal.AccText, FontStyles.Bold,
                TextAlignmentOptions.Center, false, "TagText");
            t.characterSpacing = 3f;
        }

        /// <summary>
        /// The name keeps its own width, the tag follows it directly, and the spacer takes the rest
        /// of the row.
        /// </summary>
        private void NameLine(Transform parent, PlayerInfo p, float size)
        {
            RectTransform row = UIKit.Rect(parent, "NameLine");
            UIKit.HL(row, 8f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
            UIKit.LE(row, 0f, -1f, 1f, -1f, -1f, -1f);
            TextMeshProUGUI name = UIKit.Text(row, p.Name, size, pal.Text, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, false, "Name");
            UIKit.LE(name, 30f, -1f, 0f, -1f, -1f, -1f);
            // Overrides the flexible width after LE so the name does not stretch and push the tag
            // away.
            name.GetComponent<LayoutElement>().flexibleWidth = 0f;
            Tag(row, p, Mathf.Max(11f, size * 0.5f));
            UIKit.Spacer(row, 1f, 0f);
        }

        /// <summary>
        /// A rounded track with a fill whose right anchor is the HP fraction. Both radii are half
        /// the height, at least 1, so a height of 6 gives 3. The new HpBind starts at the current
        /// value, so nothing animates on build.
        /// </summary>
        private void HpBar(Transform parent, PlayerInfo p, float height, TextMeshProUGUI text = null)
        {
            Image track = UIKit.Box(parent, pal.Line, Mathf.Max(1, Mathf.RoundToInt(height / 2f)), "HpBar", false);
            UIKit.LE(track, 20f, -1f, 1f, height, height, 0f);
            Image fill = UIKit.Box(track.transform, Themes.HpColor(p.HpPct), Mathf.Max(1, Mathf.RoundToInt(height / 2f)),
                "Fill", false);
            RectTransform fr = fill.rectTransform;
            fr.anchorMin = Vector2.zero;
            fr.anchorMax = new Vector2(p.HpPct, 1f);
            fr.offsetMin = fr.offsetMax = Vector2.zero;
            hpBinds.Add(new HpBind { Id = p.Id, Fill = fr, FillImage = fill, Text = text,
                Current = p.HpPct, Target = p.HpPct });
        }

        /// <summary>
        /// A label-and-value line above a bar; the value text is handed to HpBar so UpdateValues
        /// refreshes it.
        /// </summary>
        private void HpBlock(Transform parent, PlayerInfo p, float barHeight, float textSize)
        {
            RectTransform wrap = UIKit.Rect(parent, "Hp");
            UIKit.VL(wrap, 6f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);
            RectTransform top = UIKit.Rect(wrap, "Top");
            UIKit.HL(top, 8f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
            Label(top, "HP");
            UIKit.Spacer(top, 1f, 0f);
            TextMeshProUGUI val = UIKit.Text(top, HpText(p), textSize, pal.Text, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, false, "HpText");
            HpBar(wrap, p, barHeight, val);
        }

        /// <summary>
        /// Small upper-case muted text with wide letter spacing, used for section headings.
        /// </summary>
        private TextMeshProUGUI Label(Transform parent, string text, float size = 13f)
        {
            TextMeshProUGUI t = UIKit.Text(parent, text.ToUpperInvariant(), size, pal.Muted,
                FontStyles.Bold, TextAlignmentOptions.MidlineLeft, false, "Label");
            t.characterSpacing = 4f;
            return t;
        }

        /// <summary>
        /// Normal muted text; given a key, it is bound so UpdateValues can rewrite it.
        /// </summary>
        private TextMeshProUGUI Muted(Transform parent, string text, float size, string bindKey = null)
        {
            TextMeshProUGUI t = UIKit.Text(parent, text, size, pal.Muted, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, false, "Muted");
            if (bindKey != null) Bind(bindKey, t);
            return t;
        }

        /// <summary>
        /// Name on the left, value on the right; the value is bound under player, category and
        /// stat.
        /// </summary>
        private void StatLine(Transform parent, PlayerInfo p, string category, StatRow row, float size)
        {
            RectTransform wrap = UIKit.Rect(parent, "Stat");
            UIKit.HL(wrap, 12f, 0, 0, 3, 3, TextAnchor.MiddleLeft, false, false);
            UIKit.LE(UIKit.Text(wrap, row.Name, size, pal.Muted, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, true, "Name"), 30f, -1f, 1f, -1f, -1f, -1f);
            TextMeshProUGUI v = UIKit.Text(wrap, row.Value, size, pal.Text, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, true, "Value");
            UIKit.LE(v, 24f, -1f, 0f, -1f, -1f, -1f);
            Bind(StatKey(p.Id, category, row.Name), v);
        }

        /// <summary>One card per category; clicking its header folds the stats away.</summary>
        private void CategoryCard(Transform parent, PlayerInfo p, CategoryBlock block, Color fill,
            float textSize = 17f)
        {
            // Folding is keyed only by category name, so it applies to every player and layout at
            // once.
            bool isCollapsed = collapsed.Contains(block.Name);

            Image card = UIKit.Box(parent, fill, 12, "Category " + block.Name, true);
            UIKit.VL(card, 2f, 16, 16, 6, isCollapsed ? 6 : 12, TextAnchor.UpperLeft, true, false);

            Image head = UIKit.Box(card.transform, Alpha(fill, 0f), 6, "Head", true);
            UIKit.HL(head, 8f, 0, 0, 8, 8, TextAnchor.MiddleLeft, false, false);
            UIKit.LE(Label(head.transform, block.Name), 20f, -1f, 1f, -1f, -1f, -1f);
            Muted(head.transform, block.Stats.Count.ToString(), 13f);
            // The chevron turns 90 degrees while the section is folded.
            UIKit.Chevron(head.transform, 14f, pal.Muted, isCollapsed ? 90f : 0f);

            // Copied for the lambda so each header toggles its own category.
            string name = block.Name;
            UIKit.MakeButton(head, () => ToggleCollapsed(name), head.color, Alpha(pal.Line, 0.35f),
                () => SetHint(isCollapsed ? "Expand section" : "Collapse section"), ResetHint);

            if (isCollapsed) return;

            foreach (StatRow s in block.Stats)
                StatLine(card.transform, p, block.Name, s, textSize);
        }

        /// <summary>
        /// Puts category cards into several columns and balances their heights greedily. With no
        /// blocks it shows a note instead.
        /// </summary>
        private void CategoryGrid(Transform parent, PlayerInfo p, List<CategoryBlock> blocks, int columns,
            Color fill)
        {
            if (blocks.Count == 0)
            {
                Muted(parent, "No stats to show. Turn stats on in TabInfo's settings (main menu > Mod Options).", 16f);
                return;
            }
            // There are never more columns than blocks. For example, three requested columns with
            // two blocks become two.
            columns = Mathf.Clamp(columns, 1, Mathf.Max(1, blocks.Count));

            // Horizontal row of columns; each category goes onto the currently shortest column
            // so the columns end up close in height.
            RectTransform grid = UIKit.Rect(parent, "Grid");
            UIKit.HL(grid, 16f, 0, 0, 0, 0, TextAnchor.UpperLeft, false, false);

            List<RectTransform> cols = new List<RectTransform>();
            float[] weight = new float[columns];
            for (int i = 0; i < columns; i++)
            {
                RectTransform c = UIKit.Rect(grid, "Column");
                UIKit.VL(c, 14f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);
                UIKit.LE(c, 0f, 0f, 1f, -1f, -1f, -1f);
                cols.Add(c);
            }

            foreach (CategoryBlock block in blocks)
            {
                // Picks the lightest column; a new column must be lighter by more than 0.01 to
                // win, so ties go to the leftmost.
                int best = 0;
                for (int i = 1; i < columns; i++) if (weight[i] < weight[best] - 0.01f) best = i;
                CategoryCard(cols[best], p, block, fill);
                // Weight is 2.5 per card plus one per visible stat. For example, blocks with 5, 2
                // and 3 stats in two columns: 7.5 goes left, 4.5 goes right, and the third joins
                // the right column, making 10.
                weight[best] += 2.5f + (collapsed.Contains(block.Name) ? 0 : block.Stats.Count);
            }
        }

        // ------------------------------------------------------------------ cards

        /// <summary>Only stats that at least one player has.</summary>
        private List<KeyValuePair<string, string>> PresentQuickStats(
            IEnumerable<KeyValuePair<string, string>> wanted, IEnumerable<PlayerInfo> players)
        {
            // Keeps the order of wanted and keeps a stat if any one player has it.
            List<PlayerInfo> all = players.ToList();
            return wanted.Where(w => all.Any(p => p.Basic.ContainsKey(w.Key))).ToList();
        }

        /// <summary>Rows of quick-stat tiles, perRow to a row.</summary>
        private void StatTiles(Transform parent, PlayerInfo p, List<KeyValuePair<string, string>> stats, int perRow,
            float valueSize, Color fill)
        {
            // Builds nothing for an empty list. Otherwise it makes rows of perRow equal tiles; for
            // example, six stats at four per row give a full row, then two tiles and two fillers.
            if (stats.Count == 0) return;
            string basicName = TabInfoBridge.BasicCategoryName;
            RectTransform rows = UIKit.Rect(parent, "Tiles");
            UIKit.VL(rows, 8f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);
            for (int i = 0; i < stats.Count; i += perRow)
            {
                RectTransform row = UIKit.Rect(rows, "Row");
                UIKit.HL(row, 8f, 0, 0, 0, 0, TextAnchor.UpperLeft, false, false);
                for (int j = 0; j < perRow; j++)
                {
                    if (i + j >= stats.Count)
                    {
                        // Same weight as a full tile, so a short last row keeps its tiles the same width.
                        UIKit.LE(UIKit.Rect(row, "Filler"), 0f, 0f, 1f, -1f, -1f, -1f);
                        // Fillers take equal flexible width, so tiles in the last row match those
                        // above.
                        continue;
                    }
                    KeyValuePair<string, string> s = stats[i + j];
                    Image tile = UIKit.Box(row, fill, 10, "Tile", false);
                    UIKit.VL(tile, 2f, 12, 10, 9, 9, TextAnchor.UpperLeft, true, false);
                    UIKit.LE(tile, 0f, 0f, 1f, -1f, -1f, -1f);
                    Label(tile.transform, s.Value, 11f);
                    // A missing value shows "-"; the binding lets UpdateValues fill it in later.
                    p.Basic.TryGetValue(s.Key, out string v);
                    TextMeshProUGUI val = UIKit.Text(tile.transform, v ?? "-", valueSize, pal.Text,
                        FontStyles.Bold, TextAlignmentOptions.MidlineLeft, true, "Value");
                    Bind(StatKey(p.Id, basicName, s.Key), val);
                }
            }
        }

        /// <summary>A horizontally scrolling strip of the player's cards.</summary>
        private void CardsSection(Transform parent, PlayerInfo p, string scrollKey, bool withLabel = true)
        {
            // The whole section is skipped while cards are hidden.
            if (!TabStyle.ShowCardsSetting.Value) return;
            RectTransform sec = UIKit.Rect(parent, "Cards");
            UIKit.VL(sec, 8f, 0, 0, 0, 0, TextAnchor.UpperLeft, true, false);
            if (withLabel) Label(sec, "Cards   " + p.Cards.Count);
            if (p.Cards.Count == 0)
            {
                Muted(sec, "No cards yet", 15f);
                return;
            }

            RectTransform row = UIKit.Scroll(sec, false, true, pal.Muted, out SmartScroll h, "Strip");
            // The fixed 46-unit height goes two levels above the returned content row, on the
            // element the section lays out.
            UIKit.LE(row.parent.parent, 0f, -1f, 1f, 46f, 46f, 0f);
            UIKit.HL(row, 6f, 0, 0, 0, 0, TextAnchor.MiddleLeft, false, false);
            // The "cards|" prefix keeps these keys apart from the list keys built by VList.
            scrolls["cards|" + scrollKey] = h;

            foreach (CardInfo card in p.Cards) CardChipView(row, card);
        }

        /// <summary>
        /// A bordered chip with a rarity dot and the card's name. CardChip carries the card, and
        /// HoverTint changes the border from line to accent on hover.
        /// </summary>
        private void CardChipView(Transform parent, CardInfo card)
        {
            Image chip = UIKit.Bordered(parent, pal.Surf2, pal.Line, 8, 1, "Card");
            Transform cell = chip.transform.parent;
            UIKit.LE(cell.GetComponent<Image>(), -1f, -1f, 0f, 36f, 36f, 0f);
            UIKit.HL(chip, 8f, 11, 12, 0, 0, TextAnchor.MiddleLeft, false, false);

            Image stripe = UIKit.Box(chip.transform, RarityColor(card), 5, "Rarity", false);
            UIKit.LE(stripe, 9f, 9f, 0f, 9f, 9f, 0f);

            string cardName = "?";
            // Uses the object name when cardName is empty, and "?" if reading either throws.
            try { cardName = string.IsNullOrEmpty(card.cardName) ? card.name : card.cardName; } catch { }
            UIKit.LE(UIKit.Text(chip.transform, cardName, 16f, pal.Text, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, false, "Name"), -1f, -1f, 0f, -1f, -1f, -1f);

            cell.gameObject.AddComponent<CardChip>().Card = card;
            cell.gameObject.AddComponent<HoverTint>().Init(cell.GetComponent<Image>(), pal.Line, pal.Accent, null, null);
        }

        /// <summary>Reads the card's rarity color, falling back to our palette when it is missing.</summary>
        private Color RarityColor(CardInfo card)
        {
            // Common is assumed if reading the rarity throws.
            CardInfo.Rarity rarity = CardInfo.Rarity.Common;
            try { rarity = card.rarity; } catch { }
            // Fixed colors for the default tiers; any other rarity takes RarityLib's color
            // when it is loaded, else the accent.
            switch (rarity)
            {
                // Three rarities get fixed colors. Any other value tries the reflected lookup and
                // otherwise falls back to the accent.
                case CardInfo.Rarity.Common: return pal.Muted;
                case CardInfo.Rarity.Uncommon: return Palette.Hex("#4C9AFF");
                case CardInfo.Rarity.Rare: return Palette.Hex("#E05CC8");
                default:
                    try
                    {
                        // The reflected method is looked up once per process and cached, even when
                        // it is not found.
                        if (!rarityLookupDone)
                        {
                            rarityLookupDone = true;
                            rarityDataMethod = AccessToolsType("RarityLib.Utils.RarityUtils")
                                ?.GetMethod("GetRarityData", BindingFlags.Public | BindingFlags.Static);
                        }
                        if (rarityDataMethod != null)
                        {
                            object data = rarityDataMethod.Invoke(null, new object[] { card.rarity });
                            FieldInfo f = data != null ? data.GetType().GetField("color") : null;
                            if (f != null && f.GetValue(data) is Color col)
                            {
                                // The alpha is forced to 1 so the dot is always opaque.
                                col.a = 1f;
                                return col;
                            }
                        }
                    }
                    catch { }
                    return pal.Accent;
            }
        }

        /// <summary>
        /// Static, so the lookup runs once for all instances.
        /// </summary>
        private static bool rarityLookupDone;
        private static MethodInfo rarityDataMethod;

        /// <summary>
        /// Resolves a type by name through Harmony, returning null on failure instead of throwing.
        /// </summary>
        private static Type AccessToolsType(string name)
        {
            try { return AccessTools.TypeByName(name); } catch { return null; }
        }

        // ------------------------------------------------------------------ scaffolding

        private RectTransform VList(Transform parent, string key, int padL, int padR, int padT, int padB, float spacing)
        {
            // A vertical-only scroll view that fills its parent. Its content gets the given
            // padding and spacing, and it is registered under key so its position survives
            // rebuilds.
            RectTransform rt = UIKit.Scroll(parent, true, false, pal.Muted, out SmartScroll v, "List");
            UIKit.LE(v, 0f, -1f, 1f, 0f, -1f, 1f);
            UIKit.VL(rt, spacing, padL, padR, padT, padB, TextAnchor.UpperLeft, true, false);
            scrolls[key] = v;
            return rt;
        }
    }
}
