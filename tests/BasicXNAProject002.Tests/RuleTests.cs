using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;

namespace BasicXNAProject.Tests
{
    /// <summary>
    /// Rules the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void QuittingWhileLoadingLetsTheProcessEnd()
        {
            Game1 game = new Game1();
            game.RunOneFrame();
            Thread loader = GameRun.Get<Thread>(game.mRenderObjects, "mLoadingThread");
            typeof(Game).GetMethod("OnExiting", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, new object[] { game, new ExitingEventArgs() });
            Assert.True(loader.IsBackground);
        }
    }
}
