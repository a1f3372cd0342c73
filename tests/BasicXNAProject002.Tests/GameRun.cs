using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BasicXNAProject.Tests
{
    /// <summary>
    /// Runs the program's own Game1: whole frames as MonoGame's loop runs them, or its Update alone
    /// with a given step, with keys held through MonoGame's keyboard state.
    /// </summary>
    static class GameRun
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        static readonly MethodInfo RunPending = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        public static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, Members).GetValue(o);

        public static string Scene(Game1 game) => Get<object>(game, "mCurrentSoundScape").ToString();

        /// <summary>True once the game has asked to exit.</summary>
        public static bool Exiting(Game1 game) => (bool)typeof(Game).GetField("_shouldExit", Members).GetValue(game);

        static List<Keys> HeldKeys => (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>
        /// Games are kept, not disposed: MonoGame shuts its sound down with a game, for the process.
        /// </summary>
        static readonly List<Game1> Started = new List<Game1>();

        /// <summary>
        /// Starts the game (one Update per frame) and runs frames until its load thread has finished.
        /// </summary>
        public static Game1 Start()
        {
            Game1 game = new Game1();
            Started.Add(game);
            HeldKeys.Clear();
            game.IsFixedTimeStep = false;
            for (int i = 0; i < 3000 && !Get<bool>(game, "mLoadContentComplete"); i++)
            {
                Frames(game, 1);
            }
            Assert.True(Get<bool>(game, "mLoadContentComplete"));
            return game;
        }

        /// <summary>
        /// Passes of MonoGame's run loop: a frame, then the work the load thread left for this one.
        /// </summary>
        public static void Frames(Game1 game, int count)
        {
            for (int i = 0; i < count; i++)
            {
                game.RunOneFrame();
                RunPending.Invoke(null, null);
            }
        }

        /// <summary>
        /// Calls the game's Update count times with a step of the given milliseconds (below 1000).
        /// </summary>
        public static void Update(Game1 game, int milliseconds, int count = 1) => Call(game, "Update", milliseconds, count);

        /// <summary>
        /// Calls the game's Draw count times with a step of the given milliseconds (below 1000).
        /// </summary>
        public static void Draw(Game1 game, int milliseconds, int count = 1) => Call(game, "Draw", milliseconds, count);

        static void Call(Game1 game, string method, int milliseconds, int count)
        {
            MethodInfo lMethod = typeof(Game1).GetMethod(method, Members);
            for (int i = 0; i < count; i++)
            {
                lMethod.Invoke(game, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)) });
            }
        }

        public static void Hold(Keys key) => HeldKeys.Add(key);

        public static void Release(Keys key) => HeldKeys.Remove(key);

        /// <summary>
        /// Holds the key for one update and releases it for the next.
        /// </summary>
        public static void Press(Game1 game, Keys key)
        {
            Hold(key);
            Update(game, 16);
            Release(key);
            Update(game, 16);
        }

        /// <summary>
        /// Presses the key, then lets the fade back from an earlier scene change and the 2 second fade
        /// to black run out.
        /// </summary>
        public static void ChooseScene(Game1 game, Keys key)
        {
            Press(game, key);
            Update(game, 100, 42);
        }

        /// <summary>
        /// Runs the action with the console captured and returns what it wrote.
        /// </summary>
        public static string Console(Action action)
        {
            TextWriter lOut = System.Console.Out;
            StringWriter lCaptured = new StringWriter();
            System.Console.SetOut(lCaptured);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(lOut);
            }
            return lCaptured.ToString();
        }
    }
}
