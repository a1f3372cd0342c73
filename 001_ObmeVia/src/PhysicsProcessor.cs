using System;
using System.Threading;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace ObmeVia
{
    /// <summary>
    /// This class process the physics of the game, useful for
    /// parelizing the physics and graphics across multiple threads
    /// to gain additional performance.
    /// </summary>
    class PhysicsProcessor : IDisposable
    {
        /// <summary>
        /// Data to passt to the thread.
        /// </summary>
        struct IterateParam
        {
            private GameTime gameTime;
            private float sceneRotation;
            private float gravityModifier;

            public GameTime GameTime { get { return gameTime; } }
            public float SceneRotation { get { return sceneRotation; } }
            public float GravityModifier { get { return gravityModifier; } }

            /// <summary>
            /// Initialize the IterateParam.
            /// </summary>
            public IterateParam(GameTime gameTime, float sceneRotation, float gravityModifier)
            {
                this.gameTime = gameTime;
                this.sceneRotation = sceneRotation;
                this.gravityModifier = gravityModifier;                
            }
        }

        private PhysicsSimulator physicsSimulator;
        private volatile bool doExit;
        private IterateParam iterateParam;
        /// <summary>
        /// The first 10 signals are used up without stepping, so physics starts only after several
        /// frames have passed.
        /// </summary>
        private int waitCycles = 10;

        // auto reset to make sure there's exactly 1 update per Iterate() call
        AutoResetEvent processEvent = new AutoResetEvent(false);
        /// <summary>
        /// Starts signaled, so BlockUntilIdle does not wait before the first step.
        /// </summary>
        ManualResetEvent idleEvent = new ManualResetEvent(true);

        public PhysicsProcessor(PhysicsSimulator physicsSimulator)
        {
            this.physicsSimulator = physicsSimulator;
        }

        /// <summary>
        /// Clean up stuff :)
        /// </summary>
        public void Dispose()
        {
            this.doExit = true;
            // Resets the parameters so that a step after exit gets zero elapsed time; the Set then
            // wakes the loop so it can see doExit and end.
            this.iterateParam = new IterateParam(new GameTime(), 0, 1);

            processEvent.Set();
        }

        /// <summary>
        /// Start the physics loop.
        /// </summary>
        public void StartThinking()
        {
            // Runs on its own hardware thread, separate from the main thread's thread 1.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
            while (!doExit)
            {
                // wait until we have something to do
                processEvent.WaitOne();

                if (this.waitCycles == 0)
                {
                    // Each Set allows at most one step. Iterate calls that arrive while a step is
                    // running merge into one signal, and only the latest parameters are used.
                    Think(); // other threads will block on certain calls
                }
                else
                {
                    this.waitCycles--;
                    idleEvent.Set();
                }
            }
        }

        /// <summary>
        /// Start an iteration of the physics loop.
        /// </summary>
        /// <param name="gameTime">The current game time.</param>
        /// <param name="sceneRotation">The current rotation of the scene in radians.</param>
        /// <param name="gravityModifier">The gravity modifier.</param>
        public void Iterate(GameTime gameTime, float sceneRotation, float gravityModifier)
        {
            // The struct is written without a lock; the step uses whatever value is present when
            // it reads the fields.
            this.iterateParam = new IterateParam(gameTime, sceneRotation, gravityModifier);
            // Busy from here on, so a BlockUntilIdle right after this call waits for the step.
            idleEvent.Reset();
            processEvent.Set();
        }

        /// <summary>
        /// Block other threads until we're idle.
        /// </summary>
        public void BlockUntilIdle()
        {
            // Callers that change the simulator wait here until an in-flight step has finished.
            this.idleEvent.WaitOne();
        }

        /// <summary>
        /// Performs the thinking for the processor.
        /// </summary>
        private void Think()
        {
            // block other threads while we're thinking
            idleEvent.Reset();

            // rotate the gravity based on the rotation of the scene
            this.physicsSimulator.Gravity = new Vector2((float)Math.Sin(this.iterateParam.SceneRotation), (float)Math.Cos(this.iterateParam.SceneRotation)) * GameConfig.gravity * this.iterateParam.GravityModifier;

            // elapsed game loop time since previous call to Update (limit the effect of a long loop to 100ms)
            float deltaTime = (float)Math.Min(this.iterateParam.GameTime.ElapsedGameTime.TotalMilliseconds, 100) * 0.001f;

            // this is where the actual physics is updated
            this.physicsSimulator.Update(deltaTime);

            // release other threads
            idleEvent.Set();
        }
    }
}
