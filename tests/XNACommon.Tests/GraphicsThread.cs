/*
 * Runs every graphics call of the tests on one background thread that owns a single MonoGame Game
 * and its GraphicsDevice. The first Run starts the thread, which creates the Game, runs one frame
 * to bring up the device, and then executes queued actions in order. Run puts a wrapper on the
 * queue and blocks until the action finishes, then rethrows any exception on the calling thread. A
 * failure to start the Game is kept and reported by every later Run.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNACommon.Tests
{
    /// <summary>
    /// Owns one Game (and so one GL context) on a thread of its own; every graphics call of the
    /// tests runs on that thread. Needs a display (Xvfb).
    /// </summary>
    static class GraphicsThread
    {
        static readonly BlockingCollection<Action> sQueue = new BlockingCollection<Action>();
        static Game sGame;
        static Exception sStartError;
        static Thread sThread;

        public static void Run(Action<GraphicsDevice> lAction)
        {
            // The lock keeps tests running in parallel from starting a second thread and a second
            // Game.
            lock (sQueue)
            {
                if (sThread == null)
                {
                    // A background thread lets the test process exit although the loop waits on
                    // the queue forever.
                    sThread = new Thread(Loop) { IsBackground = true };
                    sThread.Start();
                }
            }

            // Written on the graphics thread and read only after lDone.Wait returns.
            Exception lError = null;
            using (var lDone = new ManualResetEventSlim())
            {
                sQueue.Add(() =>
                {
                    try
                    {
                        if (sStartError != null)
                        {
                            throw new InvalidOperationException("No GraphicsDevice (is DISPLAY set?)", sStartError);
                        }
                        lAction(sGame.GraphicsDevice);
                    }
                    catch (Exception e)
                    {
                        lError = e;
                    }
                    // Set after the catch, so the caller is released even when the action throws.
                    lDone.Set();
                });
                lDone.Wait();
            }
            if (lError != null)
            {
                // Keeps the stack trace from the graphics thread.
                ExceptionDispatchInfo.Capture(lError).Throw();
            }
        }

        static void Loop()
        {
            try
            {
                sGame = new Game();
                // Creating the manager attaches it to sGame; RunOneFrame then creates the
                // GraphicsDevice.
                new GraphicsDeviceManager(sGame);
                sGame.RunOneFrame();
            }
            catch (Exception e)
            {
                sStartError = e;
            }

            // Nothing marks the queue complete, so this loop waits for work for the rest of the
            // process.
            foreach (Action lAction in sQueue.GetConsumingEnumerable())
            {
                // Each queued action is Run's wrapper, which catches its own exceptions, so a
                // failing test does not end the loop.
                lAction();
            }
        }
    }
}
