/*
 * Tests when the styled tab screen opens and closes: Tab toggles it only in a running game,
 * outside hidden modes and while the layout setting is not Original. The close button, a game
 * starting or ending, leaving the room and Esc each close it.
 */
using TabInfo.Utils;
using UnboundLib;
using UnboundLib.GameModes;
using Xunit;

namespace TabStyle.Tests
{
    public class OpenCloseTests
    {
        [Fact]
        public void TabOpensTheSplitScreenWithEveryPlayerAndAgainClosesIt()
        {
            using var game = new Game();
            game.Join("Ann", 0, true);
            game.Join("Bob", 1);
            // A game is started first; without one Tab leaves the screen closed, as the next test
            // shows.
            game.Start();

            game.Tab();
            Assert.True(Game.UI.IsOpen);
            Assert.NotNull(Game.Find("TabStyle/Frame/Content/Panel Border/Panel/Body/Details"));
            Assert.Contains("Ann", Game.Texts());
            Assert.Contains("Bob", Game.Texts());
            // TabInfo's own frame is not shown alongside the styled screen.
            Assert.Null(OriginalMode.CurrentFrame);

            game.Tab();
            Assert.False(Game.UI.IsOpen);
            Assert.Null(Game.Find("TabStyle"));
            Assert.False(TabInfoManager.IsLockingInput);
        }

        [Fact]
        public void TabOpensItOnlyInARunningGameOutsideHiddenModesAndNotInTheOriginalLayout()
        {
            using var game = new Game();
            game.Join("Ann", 0, true);
            // No game has been started yet, so there is no running game.
            game.Tab();
            Assert.False(Game.UI.IsOpen);

            TabInfoManager.hiddenGameModes.Add("Hidden");
            game.Start("Hidden");
            game.Tab();
            Assert.False(Game.UI.IsOpen);
            // In a hidden mode neither the styled screen nor TabInfo's frame opens.
            Assert.False(OriginalMode.TabInfoOpen);

            game.Start();
            // With the Original layout, Tab opens TabInfo's own frame instead.
            TabStyle.LayoutSetting.Value = LayoutKind.Original;
            game.Tab();
            Assert.False(Game.UI.IsOpen);
            Assert.True(OriginalMode.TabInfoOpen);
        }

        [Fact]
        public void TheCloseButtonAGameStartingOrEndingAndLeavingTheRoomCloseIt()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            game.Click("Header/Close");
            Assert.False(Game.UI.IsOpen);

            game.Tab();
            game.Start();
            Assert.False(Game.UI.IsOpen);

            game.Tab();
            GameModeManager.TriggerHook(GameModeHooks.HookGameEnd);
            Assert.False(Game.UI.IsOpen);

            game.Tab();
            Assert.True(Game.UI.IsOpen);
            Unbound.LeftRoom();
            Assert.False(Game.UI.IsOpen);
        }

        [Fact]
        public void EscClosesItInsteadOfTheGameMenuAndInputStaysLockedForThatFrame()
        {
            using var game = new Game();
            game.Match();
            game.Tab();
            Assert.True(TabInfoManager.IsLockingInput);

            // With the screen open, the first Esc closes the screen and not the menu, and input
            // stays locked until one more frame has run.
            game.EscMenu.ToggleEsc();
            Assert.False(Game.UI.IsOpen);
            Assert.False(game.EscMenu.isOpen);
            Assert.True(TabInfoManager.IsLockingInput);
            game.Frames();
            Assert.False(TabInfoManager.IsLockingInput);

            // With the screen closed, Esc opens the game menu as usual.
            game.EscMenu.ToggleEsc();
            Assert.True(game.EscMenu.isOpen);
        }
    }
}
