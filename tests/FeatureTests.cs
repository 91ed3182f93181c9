/*
 * Runs TabStyle's features end to end through a Game harness: each test builds its own Game in a
 * using block, sets up players, opens the tab window with Tab, and drives it with Click, Hover and
 * Frames. It then checks the UI it built, found by object path or by the texts under a path,
 * together with the settings each click saves.
 */
using System.Collections.Generic;
using System.Linq;
using TabInfo.Utils;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TabStyle.Tests
{
    public class FeatureTests
    {
        [Fact]
        public void CardsShowAsChipsInTheirRaritysColourAndHoveringOneShowsACopy()
        {
            using var game = new Game();
            Player[] players = game.Match();
            players[0].data.currentCards.Add(CardInfo.Create("Glass Cannon", CardInfo.Rarity.Rare));
            game.Tab();
            // Player 0 already holds a card, so no Card chip here means chips are not built while
            // the cards setting is off.
            Assert.Null(Game.Find("Card"));

            game.Click("CARDS Toggle");
            Assert.True(TabStyle.ShowCardsSetting.Value);
            Assert.Equal("Glass Cannon", Game.Text("Card/Name"));
            // Glass Cannon is Rare, so its Rarity strip should take the colour parsed from that
            // hex string.
            Assert.Equal(Palette.Hex("#E05CC8"), Game.Find("Card/Rarity").GetComponent<Image>().color);
            Assert.True(Game.Find("Card Border").GetComponent<Image>().raycastTarget);  // or the game never hovers it

            // The preview holds a copy named after the card, and unhovering removes the whole
            // preview object.
            game.Hover("Card");
            Assert.NotNull(Game.Find("TabStyle Card Preview/Glass Cannon"));
            game.Unhover("Card");
            Assert.Null(Game.Find("TabStyle Card Preview"));
        }

        [Fact]
        public void YouFirstPutsTheLocalPlayerFirstOrSortsByTeamAndSlot()
        {
            using var game = new Game();
            // Bob joins first on team 0. Ann joins later on team 1 as the local player (the third
            // argument).
            game.Join("Bob", 0);
            game.Join("Ann", 1, true);
            game.Start();
            game.Tab();
            // The filter drops every other text under Players. With You First on, Ann leads only
            // because she is local.
            Assert.Equal(new[] { "Ann", "Bob" }, Game.Texts("Players").Where(t => t == "Ann" || t == "Bob"));

            game.Click("YOU FIRST Toggle");
            Assert.False(TabStyle.YouFirstSetting.Value);
            // With You First off, Bob comes first on his lower team number.
            Assert.Equal(new[] { "Bob", "Ann" }, Game.Texts("Players").Where(t => t == "Ann" || t == "Bob"));
        }

        [Fact]
        public void AFoldedSectionStaysFoldedInEveryLayoutAndInTheNextGame()
        {
            using var game = new Game();
            Player[] players = game.Match();
            players[0].data.numbers["Bounces"] = "2";  // a Basic Stat the scoreboard has no column for
            game.Tab();
            game.Click("Category Basic Stats/Head");
            // Folding a category saves its name in the setting, which is why the fold outlives the
            // window below.
            Assert.Equal("Basic Stats", TabStyle.CollapsedSetting.Value);
            foreach (string layout in new[] { "Split", "Compare", "Scoreboard", "Classic" })
            {
                game.Click("Layout " + layout);
                // In every layout the head stays clickable and only the stat rows are left out.
                Assert.NotNull(Game.Find("Category Basic Stats/Head"));
                Assert.Null(Game.Find("Category Basic Stats/Stat"));
            }

            // Closing, starting a new game and reopening gives a fresh UI, which can fold the
            // section only from the saved setting.
            game.Tab();
            game.Start();
            game.Tab();
            Assert.Null(Game.Find("Category Basic Stats/Stat"));
            game.Click("Category Basic Stats/Head");
            Assert.NotNull(Game.Find("Category Basic Stats/Stat"));
            Assert.Equal("", TabStyle.CollapsedSetting.Value);
        }

        [Fact]
        public void TheOriginalLayoutPutsUpTabInfosWindowWithPillsBackToTheOthers()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            game.Click("Layout Original");
            // Original hides TabStyle's own UI and opens TabInfo's window instead, which locks
            // input while it is toggled.
            Assert.False(Game.UI.IsOpen);
            Assert.True(OriginalMode.TabInfoOpen);
            Assert.True(TabInfoManager.IsLockingInput);
            // The layout pills are added into TabInfo's title bar, so the player can leave
            // Original from there.
            Assert.NotNull(Game.Find("TabFrame/Title Bar/TabStyle Themes/Layout Split"));

            game.Click("TabStyle Themes/Layout Compare");
            Assert.False(OriginalMode.TabInfoOpen);
            Assert.True(Game.UI.IsOpen);
            Assert.Equal(LayoutKind.Compare, TabStyle.LayoutSetting.Value);
        }

        [Fact]
        public void LiveValuesFollowTheGameAndChangesToThePlayersRebuildIt()
        {
            using var game = new Game();
            Player[] players = game.Match();
            game.Tab();
            players[0].data.health = 40f;
            players[0].data.numbers["Damage"] = "70";
            GameModeManager.CurrentHandler.SetTeamScore(0, new TeamScore(3, 1));
            game.Frames();
            // The first Frames call still expects the old text, so live values are not reread on
            // every frame.
            Assert.Equal("100 / 100", Game.Text("HpHolder/Hp/Top/HpText"));

            game.Frames(12);
            Assert.Equal("40 / 100", Game.Text("HpHolder/Hp/Top/HpText"));
            Assert.Contains("70", Game.Texts("Details"));
            // Team 0 is shown as Orange, and the 3 and 1 are the score set above.
            Assert.Contains("Orange     3/5 Rounds    1/2 Points", Game.Texts("Details"));
            var fill = (RectTransform)Game.Find("HpHolder/Hp/HpBar/Fill").transform;
            // After twelve frames the bar is only partway from full down to 40/100, so it eases
            // rather than jumps.
            Assert.InRange(fill.anchorMax.x, 0.41f, 0.99f);
            game.Frames(120);
            // After 120 more frames it has settled at 40 / 100, which is 0.4.
            Assert.Equal(0.4f, fill.anchorMax.x, 3);

            game.Join("Dax", 1);
            players[1].data.currentCards.Add(CardInfo.Create("Bouncy", CardInfo.Rarity.Common));
            PlayerManager.instance.RemovePlayer(players[2]);
            // A join, a new card and a removal together should rebuild the list within thirteen
            // frames. The removed players[2] is expected to be Cleo.
            game.Frames(13);
            var shown = Game.Texts("Players");
            Assert.Contains("Dax", shown);
            // Player 1's single card is counted in the singular.
            Assert.Contains("1 card", shown);
            Assert.DoesNotContain("Cleo", shown);
        }

        [Fact]
        public void AllStatsShowsCatInfosHiddenStatsAndIsLitWhileOn()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            game.Click("Player 1");
            // CatInfo's stats still sit at their default values, so they stay hidden until ALL
            // STATS is on.
            Assert.DoesNotContain("CATINFO", Game.Texts("Details"));

            game.Click("ALL STATS Toggle");
            Assert.True(CatInfo.CatInfo.AllwaysShowStats);
            Assert.Contains("CATINFO", Game.Texts("Details"));
            Assert.Contains("Max HP", Game.Texts("Details"));
            // While the toggle is on, its border takes the Midnight theme's accent colour.
            Assert.Equal(Themes.Get(PaletteKind.Midnight).Accent, Game.Find("ALL STATS Toggle Border").GetComponent<Image>().color);

            game.Click("ALL STATS Toggle");
            Assert.DoesNotContain("CATINFO", Game.Texts("Details"));
        }

        [Fact]
        public void EachButtonClickPlaysOneOfTabInfosClickSounds()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            var played = new List<AudioClip>();
            // AudioSource.Played is static, so the finally block unsubscribes it and no later test
            // adds to this list.
            AudioSource.Played += played.Add;
            try
            {
                game.Click("Player 2");
                game.Click("Layout Classic");
            }
            finally
            {
                AudioSource.Played -= played.Add;
            }
            // Two clicks must give exactly two sounds, each one a clip from TabInfo's click list.
            Assert.Equal(2, played.Count);
            Assert.All(played, clip => Assert.Contains(clip, TabInfo.TabInfo.instance.click));
        }
    }
}
