using System;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace ObmeVia.Tests
{
    /// <summary>
    /// One running ObmeVia for all tests (MonoGame keeps one game window a process), run frame by
    /// frame on the test thread.
    /// </summary>
    static class GameRun
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        static ObmeVia game;

        public static ObmeVia Game
        {
            get
            {
                if (game == null)
                {
                    game = new ObmeVia();
                    game.RunOneFrame();
                }
                return game;
            }
        }

        public static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, Members).GetValue(o);

        public static void Set(object o, string name, object value) => o.GetType().GetField(name, Members).SetValue(o, value);

        public static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Members).Invoke(o, args);

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Game.RunOneFrame();
            }
        }
    }
}
