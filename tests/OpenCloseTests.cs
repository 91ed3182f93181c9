using TabInfo.Utils;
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
            game.Start();

            game.Tab();
            Assert.True(Game.UI.IsOpen);
            Assert.NotNull(Game.Find("TabStyle/Frame/Content/Panel Border/Panel/Body/Details"));
            Assert.Contains("Ann", Game.Texts());
            Assert.Contains("Bob", Game.Texts());
            Assert.Null(OriginalMode.CurrentFrame);

            game.Tab();
            Assert.False(Game.UI.IsOpen);
            Assert.Null(Game.Find("TabStyle"));
            Assert.False(TabInfoManager.IsLockingInput);
        }
    }
}
