/*
 * Tests that each styled layout (Split, Compare, Scoreboard, Dock, Classic) builds the expected
 * objects and texts from the three-player match that Game.Match sets up, and that clicks and
 * hovers change what is shown. Each test makes a new Game, which resets the engine and reloads the
 * plug-ins, so no test sees another's state. Objects are found by name, and their TextMeshPro
 * texts are read back.
 */
using System.Linq;
using TabInfo.Utils;
using UnboundLib.GameModes;
using UnityEngine.UI;
using Xunit;

namespace TabStyle.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void TheHeaderShowsTheModeTheRoundLineAndTheHoveredButtonsHint()
        {
            using var game = new Game();
            game.Match();
            // Starting again switches the mode from Match's Deathmatch to Team Deathmatch; round
            // and point are set after that start, so the header that Tab builds shows 3 and 1.
            game.Start("Team Deathmatch");
            TabInfoManager.CurrentRound = 3;
            TabInfoManager.CurrentPoint = 1;
            game.Tab();

            Assert.Equal("TEAM DEATHMATCH", Game.Text("Title/Mode"));
            // The line joins round, point, the player count (three from Match) and the rounds to
            // win (Start's default of 5), each part separated by five spaces.
            Assert.Equal("Round 3     Point 1     3 players     First to 5 rounds", Game.Text("Title/Sub"));
            // Hovering a layout button replaces the hint with that button's text; leaving it
            // brings back the default hint of current layout and palette, here Split and Midnight.
            game.Hover("Layout Compare");
            Assert.Equal("Compare layout", Game.Text("Hint"));
            game.Unhover("Layout Compare");
            Assert.Equal("Split  /  Midnight", Game.Text("Hint"));
        }

        [Fact]
        public void SplitListsPlayersUnderTeamsAndShowsTheClickedPlayersDetails()
        {
            using var game = new Game();
            game.Match();
            // Team 1 gets 2 rounds and 1 point, which Cleo's details show as 2/5 and 1/2 against
            // Start's defaults of 5 rounds and 2 points.
            GameModeManager.CurrentHandler.SetTeamScore(1, new TeamScore(2, 1));
            game.Tab();
            // Team 0, the local player's team, is listed before team 1.
            Assert.Equal(new[] { "ORANGE", "BLUE" }, Game.Texts("Players").Where(t => t == "ORANGE" || t == "BLUE"));
            // Before any click, the details show the local player Ann, tagged YOU.
            Assert.Contains("YOU", Game.Texts("Details"));

            // Player 2 is Cleo, the third to join; Compare's columns 0 to 2 below map to Ann, Bob
            // and Cleo in the same way.
            game.Click("Player 2");
            var details = Game.Texts("Details");
            Assert.Equal(new[] { "C", "Cleo" }, details.Take(2));
            Assert.Contains("Blue     2/5 Rounds    1/2 Points", details);
            Assert.Contains("100 / 100", details);
            Assert.Contains("BASIC STATS", details);
            Assert.Contains("Bullets", details);
            Assert.DoesNotContain("YOU", details);
        }

        [Fact]
        public void CompareHasAColumnPerPlayerWithHpAndStatSections()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            game.Click("Layout Compare");
            // Bob's 30 comes from the health Match set; the others keep 100 of 100.
            foreach (var (id, name, hp) in new[] { (0, "Ann", "100 / 100"), (1, "Bob", "30 / 100"), (2, "Cleo", "100 / 100") })
            {
                var column = Game.Texts("Column " + id);
                Assert.Contains(name, column);
                Assert.Contains(hp, column);
                Assert.Contains("BASIC STATS", column);
            }
        }

        [Fact]
        public void ScoreboardShowsTheQuickStatsSomeoneHasAndOpensARowOnAClick()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            game.Click("Layout Scoreboard");
            Assert.Equal(new[] { "PLAYER", "HP", "DMG", "CARDS" }, Game.Texts("Columns"));
            Assert.Contains("55", Game.Texts("Row 0/Main"));
            // Rows start folded: a row gets its Details only after a click on its Main part.
            Assert.Null(Game.Find("Row 2/Details"));

            game.Click("Row 2/Main");
            var details = Game.Texts("Row 2/Details");
            Assert.Contains("Bullets", details);
            // HP, already a column, is not repeated in the opened row.
            Assert.DoesNotContain("HP", details);
        }

        [Fact]
        public void DockShowsYourTilesAndSectionsAndOpensOtherPlayersOnAClick()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            game.Click("Layout Dock");
            Assert.Equal(new[] { "Ann", "YOU" }, Game.Texts("Me").Skip(1).Take(2));
            var tiles = Game.Texts("Tiles");
            // Each tile is a label followed by Ann's value; Bullets shows "-" because only Cleo
            // has that number.
            Assert.Equal(new[] { "DMG", "55", "BULLETS", "-" }, tiles);
            Assert.True(Game.Find("Dock/List/Viewport").GetComponent<Image>().raycastTarget);  // the wheel scrolls over the tiles
            // At first only the tiles show; All Stats adds the category sections.
            Assert.Null(Game.Find("Category Basic Stats"));

            game.Click("All Stats");
            Assert.NotNull(Game.Find("Category Basic Stats"));
            game.Click("Player 2/Main");
            Assert.Contains("3", Game.Texts("Player 2/Details"));
            // A second click on the same Main removes the details again.
            game.Click("Player 2/Main");
            Assert.Null(Game.Find("Player 2/Details"));
        }

        [Fact]
        public void ClassicShowsTeamBannersAndFoldsAPlayerOnAClick()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            game.Click("Layout Classic");
            // No team score is set in this test, so the banner line shows zeros.
            Assert.Equal(new[] { "ORANGE", "0/5 Rounds    0/2 Points" }, Game.Texts("Team 0"));
            Assert.NotNull(Game.Find("Player 2/Body"));

            game.Click("Player 2/Head");
            Assert.Null(Game.Find("Player 2/Body"));
            game.Click("Player 2/Head");
            Assert.NotNull(Game.Find("Player 2/Body"));
        }

        [Fact]
        public void TheLayoutButtonsAndPaletteDotsSwitchAndAreKeptInTheSettings()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            game.Click("Layout Compare");
            // The choice is written to the setting at once; Board is an object of the Compare
            // screen.
            Assert.Equal(LayoutKind.Compare, TabStyle.LayoutSetting.Value);
            Assert.NotNull(Game.Find("Board"));

            game.Click("Colors Arctic");
            Assert.Equal(PaletteKind.Arctic, TabStyle.PaletteSetting.Value);
            // The panel background takes the chosen palette's Bg colour.
            Assert.Equal(Themes.Get(PaletteKind.Arctic).Bg, Game.Find("Panel").GetComponent<Image>().color);
        }
    }
}
