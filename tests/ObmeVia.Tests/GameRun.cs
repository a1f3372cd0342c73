using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;

namespace ObmeVia.Tests
{
    /// <summary>
    /// One running ObmeVia for all tests (MonoGame keeps one game a process), stepped on the test
    /// thread through its own Update, with the keyboard gamepad stand-in attached: a test holds
    /// the stand-in's keys and the game reads PlayerIndex.One through GamePad.GetState.
    /// </summary>
    static class GameRun
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        // SDL scancodes of the stand-in's keys.
        public const int A = 40, B = 42, Start = 44, LB = 20, RB = 8, Up = 82, Down = 81, Left = 80, Right = 79;
        public const int X = 27, Y = 28, LT = 30, RT = 32, RightStickUp = 26, RightStickLeft = 4, RightStickRight = 7;

        static ObmeVia game;
        static object platform;
        static bool[] keyDown;
        static TimeSpan total;

        /// <summary>
        /// The storage folder's parent: a fresh one for this test run.
        /// </summary>
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "obmevia-tests-" + Environment.ProcessId);

        public static ObmeVia Game
        {
            get
            {
                if (game == null)
                {
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
                    Assembly hook = Assembly.Load("GamepadHook");
                    hook.GetType("StartupHook").GetMethod("Initialize", Members).Invoke(null, null);
                    keyDown = (bool[])hook.GetType("GamepadHook.KeyboardPad").GetField("keyDown", Members).GetValue(null);

                    game = new ObmeVia();
                    game.RunOneFrame();
                    platform = Get<object>(game, "Platform");
                }
                return game;
            }
        }

        static FieldInfo Field(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Members);
                if (field != null)
                    return field;
            }
        }

        public static T Get<T>(object o, string name) => (T)Field(o, name).GetValue(o);

        public static void Set(object o, string name, object value) => Field(o, name).SetValue(o, value);

        public static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Members).Invoke(o, args);

        /// <summary>
        /// Runs frames of the given milliseconds: SDL's events (and with them the pad) and the
        /// framework's dispatcher first, then the game's Update. A short sleep lets the physics
        /// thread take its step.
        /// </summary>
        public static void Step(int frames = 1, int milliseconds = 16)
        {
            ObmeVia g = Game;
            for (int i = 0; i < frames; i++)
            {
                Call(platform, "SdlRunLoop");
                // As Game.Tick does: among others it frees the sound instances that have stopped.
                FrameworkDispatcher.Update();
                total += TimeSpan.FromMilliseconds(milliseconds);
                Call(g, "Update", new GameTime(total, TimeSpan.FromMilliseconds(milliseconds)));
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Holds a key for the given frames, then releases it for one frame.
        /// </summary>
        public static void Press(int key, int frames = 1)
        {
            Step();
            keyDown[key] = true;
            Step(frames);
            keyDown[key] = false;
            Step();
        }

        public static void Hold(int key, bool down)
        {
            keyDown[key] = down;
        }

        public static string Screen => Game.controlListeners.Count == 1 ? Game.controlListeners[0].GetType().Name : string.Join(",", Game.controlListeners);

        /// <summary>
        /// A fresh title screen, as the game starts.
        /// </summary>
        public static void ToTitle()
        {
            Game.controlListeners.Clear();
            new TitleScreenController();
            Step(2);
        }

        /// <summary>
        /// From the title screen with Start to the main menu.
        /// </summary>
        public static void ToMainMenu()
        {
            ToTitle();
            Press(Start);
            Assert.Equal("MainMenuController", Screen);
        }

        public static Scene Scene => Get<Scene>(Game, "gameScene");

        /// <summary>
        /// From the main menu through the level select to the given level (its predecessor needs
        /// a record, except for the first).
        /// </summary>
        public static Scene StartLevel(int level)
        {
            ToMainMenu();
            Press(A);
            Assert.Equal("SinglePlayerMenuController", Screen);
            for (int i = 0; i < level; i++)
            {
                Press(Down);
            }
            Press(A);
            Assert.Equal("GameplayController", Screen);
            Assert.Equal(level, Game.ActiveMapIndex);
            // The physics thread skips its first ten signals.
            Step(12);
            return Scene;
        }

        /// <summary>
        /// Runs frames until the condition holds, or fails after the given frames.
        /// </summary>
        public static void Until(Func<bool> condition, int frames, string what)
        {
            for (int i = 0; i < frames && !condition(); i++)
            {
                Step();
            }
            Assert.True(condition(), what);
        }
    }
}
