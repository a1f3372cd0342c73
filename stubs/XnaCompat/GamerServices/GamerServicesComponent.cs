// Stands in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.GamerServicesComponent, the game's
// link to the Xbox sign-in and marketplace host service: a plain stand-in. Its Update runs, on the
// main thread, the work posted for a later update (the completions of Guide's Begin* calls, and of
// any other stand-in's asynchronous calls), drives an open message box and signs in the players
// whose gamepads are connected.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        static readonly object sync = new object();
        static List<Action> posted = new List<Action>();
        static volatile Game game;

        public GamerServicesComponent(Game game)
            : base(game)
        {
            GamerServicesComponent.game = game;
        }

        /// <summary>The game the component was made for (its window shows the message boxes).</summary>
        internal static Game CurrentGame { get { return game; } }

        /// <summary>
        /// Runs an action on the main thread at the next Update of the component, never inside the
        /// caller; safe to call from any thread.
        /// </summary>
        internal static void Post(Action action)
        {
            lock (sync)
            {
                posted.Add(action);
            }
        }

        public override void Update(GameTime gameTime)
        {
            List<Action> due;
            lock (sync)
            {
                due = posted;
                posted = new List<Action>();
            }
            foreach (Action action in due)
            {
                action();
            }

            Guide.UpdateMessageBox();
            SignedInGamer.SignInConnectedPads();
            base.Update(gameTime);
        }
    }

    /// <summary>
    /// The IAsyncResult of the stand-in's Begin* calls: completed by Complete, which runs from
    /// GamerServicesComponent.Post, so the callback runs on the main thread after Begin returned.
    /// </summary>
    internal sealed class GamerServicesAsyncResult : IAsyncResult
    {
        readonly AsyncCallback callback;
        readonly object state;
        readonly ManualResetEvent done = new ManualResetEvent(false);
        volatile bool isCompleted;
        object result;

        public GamerServicesAsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            this.state = state;
        }

        public object AsyncState { get { return state; } }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return isCompleted; } }

        public void Complete(object value)
        {
            result = value;
            isCompleted = true;
            done.Set();
            if (callback != null)
            {
                callback(this);
            }
        }

        /// <summary>Waits for completion (as an End call does) and returns the value.</summary>
        public object WaitForResult()
        {
            done.WaitOne();
            return result;
        }
    }
}
