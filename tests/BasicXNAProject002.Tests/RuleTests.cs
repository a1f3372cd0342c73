using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;

namespace BasicXNAProject.Tests
{
    /// <summary>
    /// The rules that the program's features rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>Kept, as GameRun keeps its games.</summary>
        static Game1 game;

        [Fact]
        public void QuittingWhileLoadingLetsTheProcessEnd()
        {
            game = new Game1();
            game.RunOneFrame();
            Thread loader = GameRun.Get<Thread>(game.mRenderObjects, "mLoadingThread");
            typeof(Game).GetMethod("OnExiting", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, new object[] { game, new ExitingEventArgs() });
            Assert.True(loader.IsBackground);
            // The load goes on with this game's device: it ends before another game starts.
            while (loader.IsAlive)
            {
                GameRun.Frames(game, 1);
            }
        }
    }
}
