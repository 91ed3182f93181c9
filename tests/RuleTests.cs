/*
 * Tests of the rules beneath the screens: initials, YOU and slot tags, sorting and grouping in
 * Snapshot, HP colour thresholds and palette hex parsing. Tests that need players build a Game;
 * the others call the rules directly.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace TabStyle.Tests
{
    public class RuleTests
    {
        [Fact]
        public void TheInitialIsTheFirstLetterOrDigitTheFontHasUpperCasedElseAQuestionMark()
        {
            // The test font holds only A, B, M and 7, so a character counts only if this font can
            // draw it.
            UIKit.Font = new TMP_FontAsset("Test", "ABM7");
            try
            {
                // Leading spaces are skipped and b is upper-cased; in the next cases 7 is the
                // first letter or digit, Ω is not in the font so m gives M, and no usable
                // character or a null name gives "?".
                Assert.Equal("B", new PlayerInfo { Name = "  bob" }.Initial);
                Assert.Equal("7", new PlayerInfo { Name = "_-7a" }.Initial);
                Assert.Equal("M", new PlayerInfo { Name = "Ωmega" }.Initial);
                Assert.Equal("?", new PlayerInfo { Name = "!?" }.Initial);
                Assert.Equal("?", new PlayerInfo { Name = null }.Initial);
            }
            finally
            {
                // Cleared so no other test runs with this font.
                UIKit.Font = null;
            }
        }

        [Fact]
        public void OneLocalPlayerIsTaggedYouAndSeveralByTheirSlotPreferringThoseWithControls()
        {
            using var game = new Game();
            game.Join("Ann", 0, true);
            game.Join("Bob", 1);
            Player cleo = game.Join("Cleo", 1, true);
            // With two local players each is tagged by slot, P1 and P3; non-local Bob gets no tag.
            Assert.Equal(new[] { "P1", null, "P3" }, Tags());

            // Without controls Cleo stops counting, leaving Ann as the one local player, tagged
            // YOU.
            cleo.data.playerActions = null;
            Assert.Equal(new[] { "YOU", null, null }, Tags());
        }

        private static string[] Tags() => Snapshot.Take(false).Players.OrderBy(p => p.Id).Select(p => p.Tag).ToArray();

        [Fact]
        public void PlayersAreSortedAndGroupedByTeamWithTheLocalTeamFirstWhenYouFirst()
        {
            using var game = new Game();
            game.Join("Bob", 0);
            game.Join("Ann", 1, true);
            game.Join("Cleo", 1);
            game.Join("Dax", 2);

            // With the local player first, Ann leads, her team 1 comes first, then teams 0 and 2.
            Snapshot first = Snapshot.Take(true);
            Assert.Equal(new[] { "Ann", "Bob", "Cleo", "Dax" }, first.Players.Select(p => p.Name));
            Assert.Equal(new[] { 1, 0, 2 }, first.Teams.Select(t => t.Team));
            Assert.True(first.Grouped);

            Snapshot plain = Snapshot.Take(false);
            // Without it, teams go in order 0, 1, 2, and Ann still comes before Cleo within team
            // 1.
            Assert.Equal(new[] { "Bob", "Ann", "Cleo", "Dax" }, plain.Players.Select(p => p.Name));
            Assert.Equal(new[] { 0, 1, 2 }, plain.Teams.Select(t => t.Team));

            // Removing the third player leaves one player per team, and grouping is dropped.
            PlayerManager.instance.RemovePlayer(PlayerManager.instance.players[2]);
            Assert.False(Snapshot.Take(true).Grouped);
        }

        [Fact]
        public void HpIsGreenAboveHalfAmberAboveAQuarterAndRedBelow()
        {
            // Above 0.5 is good; exactly 0.5 down to just above 0.25 is mid; 0.25 and below is
            // low.
            Assert.Equal(Themes.HpGood, Themes.HpColor(0.51f));
            Assert.Equal(Themes.HpMid, Themes.HpColor(0.5f));
            Assert.Equal(Themes.HpMid, Themes.HpColor(0.26f));
            Assert.Equal(Themes.HpLow, Themes.HpColor(0.25f));
            Assert.Equal(new Color(0x3F / 255f, 0xBF / 255f, 0x7F / 255f), Themes.HpGood);
        }

        [Fact]
        public void APalettesColoursAreReadFromHexAndABadOneIsMagenta()
        {
            Palette arctic = Themes.Get(PaletteKind.Arctic);
            Assert.Equal("Arctic", arctic.Name);
            Assert.Equal(new Color(0x24 / 255f, 0x59 / 255f, 0xD6 / 255f), arctic.Accent);
            // Without a leading "#" the text is rejected, as is one with a non-hex digit such as
            // G.
            Assert.Equal(Color.magenta, Palette.Hex("2459D6"));
            Assert.Equal(Color.magenta, Palette.Hex("#2459G6"));
        }
    }
}
