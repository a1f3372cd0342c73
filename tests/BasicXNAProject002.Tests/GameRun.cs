using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BasicXNAProject;

namespace BasicXNAProject002.Tests
{
    /// <summary>
    /// Runs the program's own Game1 frame by frame, with keys held through MonoGame's keyboard state.
    /// </summary>
    static class GameRun
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, Fields).GetValue(o);

        public static void Set(object o, string name, object value) => o.GetType().GetField(name, Fields).SetValue(o, value);

        static List<Keys> HeldKeys => (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>
        /// Starts the game and runs frames until its load thread has finished.
        /// </summary>
        public static Game1 Start()
        {
            Game1 game = new Game1();
            HeldKeys.Clear();
            game.RunOneFrame();
            // The load thread's textures are made on this thread, between frames.
            for (int i = 0; i < 3000 && !Get<bool>(game, "mLoadContentComplete"); i++)
            {
                Frames(game, 1);
            }
            Assert.True(Get<bool>(game, "mLoadContentComplete"));
            Frames(game, 2);
            return game;
        }

        /// <summary>
        /// One pass of MonoGame's run loop: a frame, then the work other threads left for this one.
        /// </summary>
        public static void Frames(Game1 game, int count)
        {
            for (int i = 0; i < count; i++)
            {
                game.RunOneFrame();
                RunPending.Invoke(null, null);
            }
        }

        static readonly MethodInfo RunPending = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Calls the game's Update directly with a step of the given milliseconds (below 1000).
        /// </summary>
        public static void Update(Game1 game, int milliseconds)
        {
            typeof(Game1).GetMethod("Update", Fields).Invoke(game, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)) });
        }

        /// <summary>
        /// Holds the key for one frame, then releases it for one frame.
        /// </summary>
        public static void Press(Game1 game, Keys key)
        {
            HeldKeys.Add(key);
            Frames(game, 1);
            HeldKeys.Remove(key);
            Frames(game, 1);
        }
    }
}
