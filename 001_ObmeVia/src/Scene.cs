/*
 * Runs one level of a ball-in-a-rotating-maze game. The constructor starts a physics simulator on
 * a background thread and builds four lightning-flash curves, and Load places the ball on the red
 * start tile and starts the rain sound. Each frame, Think waits for the physics thread to go idle,
 * counts down the gravity and rotation effects, updates the maze and the ball, handles teleports
 * and out-of-bounds recovery, sends ball data and then hands the next iteration to the physics
 * processor. Draw renders from the position and rotation that Think cached: rain, maze, teleport
 * sparks, network balls, the ball, a darkness overlay with flashes and a jittering lamp, and
 * arrows to the finish. BallFireParticle and TeleportEffect are short-lived particles aged by
 * elapsed game time.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using FarseerGames.FarseerPhysics;
namespace ObmeVia
{
    /// <summary>
    /// Represents a scene with a physics environment, ball, maze and atmospheric effects.
    /// </summary>
    public class Scene : IDisposable
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        // Physics stuff
        PhysicsSimulator physicsSimulator;
        /// <summary>
        /// Think calls BlockUntilIdle on this before touching the ball and calls Iterate on it
        /// last. Dispose sets it to null, which is why Think checks it for null.
        /// </summary>
        PhysicsProcessor physicsProcessor;
        /// <summary>
        /// A background thread, so it does not keep the process alive; Dispose joins it only after
        /// the processor has been disposed.
        /// </summary>
        Thread physicsThread;

        // Our ball & maze
        Maze maze;
        Ball ball;

        /// <summary>
        /// The map size in tiles, taken from the layout texture's width and height; it is
        /// multiplied by tileTextureSize to get pixel bounds in Draw and Think.
        /// </summary>
        Vector2 mapSize;

        // Local values
        float sceneRotation = 0;
        /// <summary>
        /// Think copies the ball state here while physics is idle, so Draw uses one consistent
        /// snapshot while the physics thread keeps running.
        /// </summary>
        Vector2 localBallPosition;
        float localBallRotation;
        /// <summary>
        /// Milliseconds until the next lightning flash; Draw counts it down, not Think.
        /// </summary>
        int timeToNextFlash;
        /// <summary>
        /// Total game time in milliseconds at which the current flash began; a flash lasts 2000 ms.
        /// </summary>
        int flashStart;
        /// <summary>
        /// Index into flashControl that picks which brightness curve the current flash follows.
        /// </summary>
        int flashFunction = 0;
        /// <summary>
        /// Set only when the level has a storm; Dispose stops and releases it.
        /// </summary>
        Cue rainCue;

        /// <summary>
        /// Milliseconds gathered toward the next lamp move. The modulo keeps it below lampSpeed,
        /// and divided by lampSpeed it is the lerp fraction between the two lamp offsets.
        /// </summary>
        int lampProgress;
        /// <summary>
        /// The lamp picks a new offset every 200 ms.
        /// </summary>
        private const int lampSpeed = 200;
        /// <summary>
        /// Slant of the rain from vertical: pi/6, or 30 degrees.
        /// </summary>
        private const float rainAngle = MathHelper.Pi / 6;

        // Precalculations
        bool hasStorm = true;
        /// <summary>
        /// Built on the first DrawRain call because the positions depend on the back buffer size.
        /// </summary>
        VertexPositionColorTexture[] rainVertices;
        VertexDeclaration rainVertexDecl;

        // Effects
        int gravityModifierTimeLeft = 0;
        /// <summary>
        /// Remaining milliseconds of the rotation effect; Think subtracts frame time from it, as it
        /// does for the gravity timer above.
        /// </summary>
        int rotationModifierTimeLeft = 0;

        /// <summary>
        /// The factor passed to the physics Iterate call; Think restores it to 1 when its timer
        /// runs out.
        /// </summary>
        float gravityModifier = 1;
        /// <summary>
        /// Added to sceneRotation in Draw's view matrix only, not in the gravity angle. Its timer
        /// starts at 0, so the first Think sets it to 0.
        /// </summary>
        float rotationModifier = 1;

        /// <summary>
        /// Four piecewise-linear brightness curves over a phase from 0 to 1. Each one starts and
        /// ends at intensity 0, so every flash begins and ends fully dark.
        /// </summary>
        List<FlashControlPoint>[] flashControl = new List<FlashControlPoint>[4];
        /// <summary>
        /// One key of a flash curve: a phase from 0 to 1 and a brightness from 0 to 255.
        /// </summary>
        private struct FlashControlPoint
        {
            float phase;
            byte intensity;

            public float Phase
            {
                get { return phase; }
            }
            public byte Intensity
            {
                get { return intensity; }
            }

            public FlashControlPoint(float phase, byte intensity)
            {
                this.phase = phase;
                this.intensity = intensity;
            }
        }

        /// <summary>
        /// The lamp center jitters by lerping from lastLampOffset to nextLampOffset over lampSpeed
        /// ms; MoveLamp advances the pair.
        /// </summary>
        Vector2 lastLampOffset = Vector2.Zero;
        Vector2 nextLampOffset = Vector2.Zero;

        /// <summary>
        /// Each entry is drawn, and so aged, every frame.
        /// </summary>
        List<TeleportEffect> teleportEffects = new List<TeleportEffect>();

        static Random random = new Random();

        /// <summary>
        /// Powerup ids, as each powerup's ID() returns them.
        /// </summary>
        public const int PowerupHighGravity = 0, PowerupLowGravity = 1, PowerupRotateMap = 2, PowerupReflect = 3,
            PowerupTeleport = 4, PowerupRestartLevel = 5, PowerupForceGravity = 6;

        /// <summary>
        /// The same Ball instance for the scene's whole lifetime.
        /// </summary>
        public Ball PlayerBall { get { return ball; } }
        /// <summary>
        /// In radians. Think also uses it as the gravity angle unless gravity is forced.
        /// </summary>
        public float SceneRotation { get { return sceneRotation; } set { sceneRotation = value; } }

        /// <summary>
        /// Default contructor.
        /// </summary>
        public Scene()
        {
            // Gravity starts straight down with magnitude GameConfig.gravity; Iterate later
            // receives the angle to apply.
            physicsSimulator = new PhysicsSimulator(new Vector2(0, GameConfig.gravity));
            physicsSimulator.AllowedPenetration = 0.0001f;
            physicsProcessor = new PhysicsProcessor(physicsSimulator);
            // The thread starts here, so the physics loop exists before Load; Think keeps in step
            // with it through BlockUntilIdle and Iterate.
            physicsThread = new Thread(physicsProcessor.StartThinking);
            physicsThread.Name = "PhysicsThread";
            physicsThread.IsBackground = true;
            physicsThread.Start();

            maze = new Maze(physicsSimulator);
            ball = new Ball(physicsSimulator, 17);

            // Curve 0 flickers between dim and bright levels.
            flashControl[0] = new List<FlashControlPoint>();
            flashControl[0].Add(new FlashControlPoint(0, 0));
            flashControl[0].Add(new FlashControlPoint(0.1f, 128));
            flashControl[0].Add(new FlashControlPoint(0.2f, 64));
            flashControl[0].Add(new FlashControlPoint(0.3f, 255));
            flashControl[0].Add(new FlashControlPoint(0.4f, 100));
            flashControl[0].Add(new FlashControlPoint(0.5f, 150));
            flashControl[0].Add(new FlashControlPoint(0.6f, 128));
            flashControl[0].Add(new FlashControlPoint(0.7f, 240));
            flashControl[0].Add(new FlashControlPoint(0.8f, 80));
            flashControl[0].Add(new FlashControlPoint(0.9f, 210));
            flashControl[0].Add(new FlashControlPoint(1f, 0));

            // Curve 1 rises smoothly to full brightness at phase 0.6, then dims with a small
            // second rise.
            flashControl[1] = new List<FlashControlPoint>();
            flashControl[1].Add(new FlashControlPoint(0, 0));
            flashControl[1].Add(new FlashControlPoint(0.1f, 50));
            flashControl[1].Add(new FlashControlPoint(0.2f, 80));
            flashControl[1].Add(new FlashControlPoint(0.3f, 120));
            flashControl[1].Add(new FlashControlPoint(0.4f, 170));
            flashControl[1].Add(new FlashControlPoint(0.5f, 230));
            flashControl[1].Add(new FlashControlPoint(0.6f, 255));
            flashControl[1].Add(new FlashControlPoint(0.7f, 180));
            flashControl[1].Add(new FlashControlPoint(0.8f, 100));
            flashControl[1].Add(new FlashControlPoint(0.9f, 120));
            flashControl[1].Add(new FlashControlPoint(1f, 0));

            // Curve 2 jumps almost to full brightness at once, then decays unevenly.
            flashControl[2] = new List<FlashControlPoint>();
            flashControl[2].Add(new FlashControlPoint(0, 0));
            flashControl[2].Add(new FlashControlPoint(0.1f, 250));
            flashControl[2].Add(new FlashControlPoint(0.2f, 200));
            flashControl[2].Add(new FlashControlPoint(0.3f, 220));
            flashControl[2].Add(new FlashControlPoint(0.4f, 160));
            flashControl[2].Add(new FlashControlPoint(0.5f, 200));
            flashControl[2].Add(new FlashControlPoint(0.6f, 140));
            flashControl[2].Add(new FlashControlPoint(0.7f, 180));
            flashControl[2].Add(new FlashControlPoint(0.8f, 100));
            flashControl[2].Add(new FlashControlPoint(0.9f, 150));
            flashControl[2].Add(new FlashControlPoint(1f, 0));

            // Curve 3 gives two bright bursts separated by a near-dark gap around phase 0.5 to
            // 0.6.
            flashControl[3] = new List<FlashControlPoint>();
            flashControl[3].Add(new FlashControlPoint(0, 0));
            flashControl[3].Add(new FlashControlPoint(0.1f, 225));
            flashControl[3].Add(new FlashControlPoint(0.2f, 235));
            flashControl[3].Add(new FlashControlPoint(0.3f, 255));
            flashControl[3].Add(new FlashControlPoint(0.4f, 100));
            flashControl[3].Add(new FlashControlPoint(0.5f, 40));
            flashControl[3].Add(new FlashControlPoint(0.6f, 20));
            flashControl[3].Add(new FlashControlPoint(0.7f, 235));
            flashControl[3].Add(new FlashControlPoint(0.8f, 245));
            flashControl[3].Add(new FlashControlPoint(0.9f, 255));
            flashControl[3].Add(new FlashControlPoint(1f, 0));

            // DrawRain sets this as the vertex declaration, and Dispose releases it.
            rainVertexDecl = new VertexDeclaration(VertexPositionColorTexture.VertexElements);
        }

        /// <summary>
        /// Disposes the scene.
        /// </summary>
        public void Dispose()
        {
            // The cue is stopped immediately before it is disposed, so the rain does not keep
            // playing after the scene ends.
            if (rainCue != null)
            {
                rainCue.Stop(AudioStopOptions.Immediate);
                rainCue.Dispose();
                rainCue = null;
            }

            // The processor is disposed before Join, which then waits for physicsThread to return
            // from StartThinking.
            physicsProcessor.Dispose();
            physicsProcessor = null;

            physicsThread.Join();
            physicsThread = null;

            rainVertexDecl.Dispose();
        }

        /// <summary>
        /// Loads all resources and prepares the scene.
        /// </summary>
        public void Load(Maze.MazeLayout mazeLayout, bool hasStorm)
        {
            maze.Load(mazeLayout, physicsSimulator);

            // Locate start position (red tile)
            Color[] mapData = new Color[mazeLayout.baseLayout.Width * mazeLayout.baseLayout.Height];
            // Reads the layout pixels in row-major order, one Color per tile.
            mazeLayout.baseLayout.GetData<Color>(mapData);

            for (int i = 0; i < mapData.Length; i++)
            {
                // Turns the flat index into tile coordinates, e.g. with width 20, i = 45 gives x =
                // 5, y = 2.
                int x = i % mazeLayout.baseLayout.Width;
                int y = i / mazeLayout.baseLayout.Width;

                Color c = mapData[i];
                // A pure red pixel marks the start. If several exist, the last one in row order
                // wins; if none exists, the ball keeps its position.
                if (c.R == 255 && c.G == 0 && c.B == 0)
                {
                    // Tile corner plus the ball radius on each axis, e.g. tile (5, 2) with tile
                    // size T and radius r gives (5T + r, 2T + r).
                    Vector2 pos = new Vector2(x * GameConfig.tileTextureSize + ball.Radius, y * GameConfig.tileTextureSize + ball.Radius);
                    ball.Position = pos;
                    // The start tile is also stored as the point the ball returns to when Recover
                    // is called.
                    ball.RecoveryPoint = pos;
                }
            }

            // Stored in tiles for the bounds checks in Draw and Think.
            mapSize = new Vector2(mazeLayout.baseLayout.Width, mazeLayout.baseLayout.Height);

            // Keeps the current gravity magnitude but points it straight down again, dropping any
            // direction left from earlier iterations.
            physicsSimulator.Gravity = new Vector2(0, physicsSimulator.Gravity.Length());

            this.hasStorm = hasStorm;
            if (hasStorm)
            {
                // Setup cues
                timeToNextFlash = random.Next(GameConfig.minThunderTime, GameConfig.maxThunderTime);
                // The first flash comes after a random delay from minThunderTime up to, but
                // excluding, maxThunderTime ms.
                rainCue = Game.RainCue;
                rainCue.Play();
            }
        }

        /// <summary>
        /// Draws the scene.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice, GameTime gameTime)
        {
            // Clears to cornflower blue with alpha 0.
            graphicsDevice.Clear(new Color(Color.CornflowerBlue.R, Color.CornflowerBlue.G, Color.CornflowerBlue.B, (byte)0));

            // Precalculate
            PresentationParameters parameters = Game.GraphicsDevice.PresentationParameters;
            // Moves the ball to the origin, rotates by sceneRotation plus rotationModifier, then
            // moves the origin to the screen center, so the ball stays centered, e.g. at (640,
            // 360) on a 1280x720 back buffer.
            Matrix viewMatrix = Matrix.CreateTranslation(-localBallPosition.X, -localBallPosition.Y, 0) *
                Matrix.CreateRotationZ(sceneRotation + rotationModifier) *
                Matrix.CreateTranslation(parameters.BackBufferWidth / 2, parameters.BackBufferHeight / 2, 0);

            #region Draw rain
            // Rain is drawn before the maze, so the maze is painted over it.
            if (hasStorm)
                DrawRain(gameTime);
            #endregion

            // Draw 'em
            maze.Draw(graphicsDevice, viewMatrix, gameTime);

            foreach (TeleportEffect te in teleportEffects)
                te.Draw(gameTime, viewMatrix);

            // Remote balls are drawn only during an active session outside the lobby, and only for
            // gamers whose PlayerInfo has a RemoteBall that exists.
            if (Game.NetworkController.IsActive && !Game.NetworkController.IsInLobby) // draw multiplayer balls
                foreach (NetworkGamer gamer in Game.NetworkController.Players)
                    if (gamer.Tag != null && (gamer.Tag as PlayerInfo).RemoteBall != null && (gamer.Tag as PlayerInfo).RemoteBall.Exists)
                    {
                        (gamer.Tag as PlayerInfo).RemoteBall.Color = (gamer.Tag as PlayerInfo).Color;
                        (gamer.Tag as PlayerInfo).RemoteBall.Draw(graphicsDevice, viewMatrix);
                    }

            // The local ball takes the player color online, or the gravity forcer's color while
            // gravity is forced, and is white offline.
            if (Game.NetworkController.IsActive && !Game.NetworkController.IsInLobby)
            {
                ball.Color = Game.NetworkController.LocalPlayerColor;

                if (Game.IsGravityForced)
                    ball.Color = Game.GravityForcerColor;
            }
            else
            {
                ball.Color = Color.White;
            }
            // Uses the snapshot from Think rather than reading the ball, which the physics thread
            // may be changing.
            ball.Draw(graphicsDevice, viewMatrix, localBallPosition, localBallRotation);

            #region Draw darkness
            // Alpha of the full-screen black overlay: 0xFF is fully dark, and lower values during
            // a flash let the scene show through.
            byte additionalDark = 0xFF;

            if (hasStorm)
            {
                // Draw darkness
                timeToNextFlash -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;

                // When the timer runs out, a flash begins: its start time is recorded, a curve is
                // picked and thunder plays. The next delay gets 2000 ms more so flashes do not
                // overlap.
                if (timeToNextFlash <= 0)
                {
                    flashStart = (int)gameTime.TotalGameTime.TotalMilliseconds;
                    timeToNextFlash = random.Next(GameConfig.minThunderTime, GameConfig.maxThunderTime) + 2000;
                    flashFunction = random.Next(flashControl.Length);
                    Game.ThunderCue.Play();
                }

                // Runs from 0 to 1 over the 2000 ms flash, e.g. 500 ms after the start gives 0.25.
                float phase = ((float)gameTime.TotalGameTime.TotalMilliseconds - flashStart) / 2000; // 2 secs
                if (phase < 1)
                {
                    // Thunder logic
                    additionalDark = GetFlashIntensity(phase, flashFunction);
                }

                // Lamp timing is advanced in Draw, so the lamp moves only while frames are drawn.
                this.lampProgress += (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (lampProgress >= lampSpeed)
                {
                    MoveLamp();
                    // The remainder is kept, e.g. 230 becomes 30, so the lerp continues without a
                    // jump. At most one move happens per frame.
                    lampProgress %= lampSpeed;
                }

                // ScreenAspect and LampCenter use units in which x spans 0 to 1 and y spans 0 to
                // 1/aspect.
                float screenAspect = (float)parameters.BackBufferWidth / parameters.BackBufferHeight;

                Effect darknessEffect = Game.DarknessEffect;
                darknessEffect.CurrentTechnique = darknessEffect.Techniques["Darkness"];
                darknessEffect.Parameters["ScreenAspect"].SetValue(screenAspect);

                // Screen middle plus jitter, e.g. for 1280x720 the aspect is 1.778, so the center
                // is about (0.5, 0.281).
                darknessEffect.Parameters["LampCenter"].SetValue(new Vector2(0.5f, 0.5f / screenAspect) +
                    Vector2.Lerp(lastLampOffset, nextLampOffset, (lampProgress / (float)lampSpeed)));

                // Packs the lamp range, the inner range and one minus the inner range into a
                // single vector.
                darknessEffect.Parameters["LampRange"].SetValue(new Vector3(GameConfig.lampRange, GameConfig.lampInnerRange, 1 - GameConfig.lampInnerRange));

                // Identity transform: the overlay is drawn in screen space, unaffected by scene
                // rotation.
                Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, Matrix.Identity);
                darknessEffect.Begin();
                foreach (EffectPass pass in darknessEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    // One white pixel stretched over the whole back buffer and tinted black with
                    // alpha additionalDark.
                    Game.SpriteBatch.Draw(Game.WhitePixel, new Rectangle(0, 0, parameters.BackBufferWidth, parameters.BackBufferHeight), new Color((byte)0, (byte)0, (byte)0, additionalDark));
                    pass.End();
                }
                darknessEffect.End();
                Game.SpriteBatch.End();
            }
            #endregion

            #region Draw finish arrows
            // Arrows appear only when the ball is more than one back buffer height outside the
            // map's pixel bounds on either axis; the height is used for both axes.
            if (localBallPosition.X < -parameters.BackBufferHeight || localBallPosition.Y < -parameters.BackBufferHeight ||
                localBallPosition.X > parameters.BackBufferHeight + GameConfig.tileTextureSize * mapSize.X || localBallPosition.Y > parameters.BackBufferHeight + GameConfig.tileTextureSize * mapSize.Y)
            {
                // Draw pointers to finish
                Matrix customViewMatrix = Matrix.CreateTranslation(-localBallPosition.X, -localBallPosition.Y, 0) *
                    Matrix.CreateTranslation(parameters.BackBufferWidth / 2, parameters.BackBufferHeight / 2, 0);
                // This view centers the ball without the scene rotation; the rotation is added per
                // arrow instead.
                Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, customViewMatrix);

                foreach (Vector2 finishPos in maze.FinishPosList)
                {
                    // The direction from the ball to the finish, normalized, with Y flipped so
                    // that up is positive.
                    Vector2 point = finishPos - ball.Position;
                    point.Normalize();
                    point.Y = -point.Y;
                    // Acos of the dot product with UnitY gives the angle from up, from 0 to pi. It
                    // cannot tell left from right, so a negative X mirrors it, e.g. finish to the
                    // right (1, 0) gives pi/2, and to the left (-1, 0) gives 2pi - pi/2 = 3pi/2.
                    float rotation = (float)Math.Acos(Vector2.Dot(point, Vector2.UnitY));
                    if (point.X < 0)
                        rotation = Microsoft.Xna.Framework.MathHelper.TwoPi - rotation;

                    // Each arrow is drawn at the ball and rotated about its own center.
                    Game.SpriteBatch.Draw(Game.Arrow, ball.Position, null, Color.White, rotation + sceneRotation,
                        new Vector2(Game.Arrow.Width / 2, Game.Arrow.Height / 2), 1, SpriteEffects.None, 0);
                }

                Game.SpriteBatch.End();
            }
            #endregion
        }

        /// <summary>
        /// Applies effects for the specified game time.
        /// </summary>
        public void Think(GameTime gameTime, bool doTeleport, bool forceGravity, float forceGravityAngle)
        {
            // Counts calls for IsThinked. The wait that follows keeps the physics thread from
            // changing the ball while this method reads and moves it.
            thinkCount++;
            // Effects
            if (physicsProcessor != null)
                physicsProcessor.BlockUntilIdle();    // Wait for physics to proceed

            // Timers run only while positive; once they reach zero, the effect is reset below.
            if (gravityModifierTimeLeft > 0)
                gravityModifierTimeLeft = gravityModifierTimeLeft - (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Clamps the timer and restores gravity to neutral, e.g. ModifyGravity(2, 5000) lasts
            // until the frame times add up to 5000 ms.
            if (gravityModifierTimeLeft <= 0 && gravityModifier != 1)
            {
                gravityModifierTimeLeft = 0;
                gravityModifier = 1;
            }

            if (rotationModifierTimeLeft > 0)
                rotationModifierTimeLeft = rotationModifierTimeLeft - (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The neutral rotation offset is 0, unlike gravity's 1.
            if (rotationModifierTimeLeft <= 0 && rotationModifier != 0)
            {
                rotationModifierTimeLeft = 0;
                rotationModifier = 0;
            }

            maze.Think(gameTime);
            ball.Think(gameTime);

            // The spark effect is placed at the position before the teleport, and it is also sent
            // to the network when a session is active.
            if (doTeleport)
            {
                AddTeleportEffect(ball.GetPosition());
                if (Game.NetworkController.IsActive)
                    Game.NetworkController.AddTeleportEffect(ball.GetPosition());

                ball.Teleport();
            }

            // Snapshot used by Draw and by the arrow check.
            localBallPosition = ball.Position;
            localBallRotation = ball.Rotation;

            PresentationParameters parameters = Game.GraphicsDevice.PresentationParameters;
            // The ball counts as lost when it is more than two back buffer widths outside the
            // map's pixel bounds.
            if (localBallPosition.X < -parameters.BackBufferWidth * 2 || localBallPosition.Y < -parameters.BackBufferWidth * 2 ||
                localBallPosition.X > parameters.BackBufferWidth * 2 + GameConfig.tileTextureSize * mapSize.X || localBallPosition.Y > parameters.BackBufferWidth * 2 + GameConfig.tileTextureSize * mapSize.Y)
            {
                ball.Recover(Vector2.Zero);
                localBallPosition = ball.Position;
                localBallRotation = ball.Rotation;
                // Offline only, a surprised or crying avatar animation is picked from the parity
                // of the real-time millisecond.
                if (!Game.NetworkController.IsActive)
                {
                    if (gameTime.TotalRealTime.Milliseconds % 2 == 0)
                        Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleSurprised);
                    else
                        Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleCry);
                }
            }

            // Send ball movement data
            Game.NetworkController.SendBallData(ball);

            // Remote balls think only while a session is active; SendBallData above is called in
            // every case.
            if (Game.NetworkController.IsActive)
            {
                foreach (NetworkGamer gamer in Game.NetworkController.Players)
                {
                    if (gamer.Tag != null && (gamer.Tag as PlayerInfo).RemoteBall != null)
                    {
                        (gamer.Tag as PlayerInfo).RemoteBall.Think(gameTime);
                    }
                }
            }

            // Called last, after every change to the ball in this frame. It gets the forced angle
            // when gravity is forced and the scene rotation otherwise, plus the gravity factor.
            if (physicsProcessor != null)
                physicsProcessor.Iterate(gameTime, forceGravity ? forceGravityAngle : sceneRotation, gravityModifier);
        }

        /// <summary>
        /// Player inversion and sensitivity apply only when ActiveMapIndex is not -1; index -1
        /// keeps the raw input.
        /// </summary>
        public void Rotate(float direction, GameTime gameTime)
        {
            // Ignore "ControllerSensitivity" parameter for vanilla maps
            if (Game.PlayerSettings.RotationInverted && Game.ActiveMapIndex != -1)
                direction = -direction;

            // Factor sensitivity/10 + 0.5, e.g. 5 gives 1.0 and 10 gives 1.5.
            if (Game.ActiveMapIndex != -1) // Not vanilla map
                direction *= Game.PlayerSettings.ControllerSensitivity / 10f + 0.5f;

            // A direction of 1 turns 2 radians per second, e.g. 0.032 rad in a 16 ms frame.
            sceneRotation += direction * (float)gameTime.ElapsedGameTime.TotalMilliseconds / 500;
        }

        /// <summary>
        /// Finds the first key whose phase is above the given phase, then lerps between that key
        /// and the one before. The result is 255 minus the brightness, so it can serve as overlay
        /// alpha.
        /// </summary>
        private byte GetFlashIntensity(float phase, int function)
        {
            for (int i = 1; i < flashControl[function].Count; i++)
            {
                if (phase < flashControl[function][i].Phase)
                {
                    float localPhase = (phase - flashControl[function][i - 1].Phase) /
                        (flashControl[function][i].Phase - flashControl[function][i - 1].Phase);

                    // Example: curve 0 at phase 0.25 lies between (0.2, 64) and (0.3, 255); local
                    // phase 0.5 gives 159.5, cast to 159, so the alpha is 96.
                    return (byte)(255 - (byte)MathHelper.Lerp(flashControl[function][i - 1].Intensity, flashControl[function][i].Intensity, localPhase));
                }
            }
            // Reached when the phase is at or past the last key, which gives full darkness.
            return 0xFF;
        }

        private void MoveLamp()
        {
            lastLampOffset = nextLampOffset;
            // Each axis gets an offset in [-0.0025, 0.0025) in lamp-center units.
            nextLampOffset = new Vector2((float)random.NextDouble() * 0.005f - 0.0025f, (float)random.NextDouble() * 0.005f - 0.0025f);
        }

        private void DrawRain(GameTime gameTime)
        {
            PresentationParameters parameters = Game.GraphicsDevice.PresentationParameters;

            if (rainVertices == null)
            {
                // 1000 vertices make 500 line segments, each from an even vertex and the odd one
                // after it.
                rainVertices = new VertexPositionColorTexture[1000];

                for (int i = 0; i < rainVertices.Length; i++)
                {
                    // The even vertex gets a random X, Y of 0, half-transparent white and a random
                    // texture Y.
                    if ((i % 2) == 0)
                    {
                        rainVertices[i].Color = new Color((byte)255, (byte)255, (byte)255, (byte)128);
                        // Drops fall slanted by rainAngle, so their start X spans from -H·tan(rainAngle)
                        // up to W. This lets drops that start left of the screen still cross it.
                        // With H = 720 this is about -415.7 to W.
                        rainVertices[i].Position = new Vector3((float)random.NextDouble()
                            * (parameters.BackBufferWidth + parameters.BackBufferHeight * (float)Math.Tan(rainAngle)) - parameters.BackBufferHeight * (float)Math.Tan(rainAngle), 0, 0);
                        rainVertices[i].TextureCoordinate = new Vector2(0, (float)random.NextDouble());
                    }
                    else
                    {
                        // The odd vertex copies its partner, including position and texture Y, and
                        // differs only in TextureCoordinate.X = 1.
                        rainVertices[i] = rainVertices[i - 1];
                        rainVertices[i].TextureCoordinate.X = 1;
                    }
                }
            }

            // The device needs this declaration before DrawUserPrimitives with these vertices.
            Game.GraphicsDevice.VertexDeclaration = rainVertexDecl;

            // Length of a slanted path across the screen height, e.g. 720 / cos 30° ≈ 831.4.
            float travelDistance = parameters.BackBufferHeight / (float)Math.Cos(rainAngle);
            Effect darknessEffect = Game.DarknessEffect;
            darknessEffect.CurrentTechnique = darknessEffect.Techniques["Rain"];
            darknessEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalMilliseconds);
            darknessEffect.Parameters["ScreenSize"].SetValue(new Vector2(parameters.BackBufferWidth, parameters.BackBufferHeight));
            // Sin and cos of 30°, i.e. (0.5, 0.866).
            darknessEffect.Parameters["Angle"].SetValue(new Vector2((float)Math.Sin(rainAngle), (float)Math.Cos(rainAngle)));
            darknessEffect.Parameters["RainDropLength"].SetValue(50f);
            darknessEffect.Parameters["PathLength"].SetValue(travelDistance);
            darknessEffect.Parameters["Speed"].SetValue(1500);
            darknessEffect.Begin();
            foreach (EffectPass pass in darknessEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Draws the 500 lines held in the array.
                Game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, rainVertices, 0, rainVertices.Length / 2);
                pass.End();
            }
            darknessEffect.End();
        }

        /// <summary>
        /// Add effect of gravity modification.
        /// </summary>
        /// <param name="modifier">Modifying factor.</param>
        /// <param name="duration">Effect duration (in milliseconds).</param>
        public void ModifyGravity(float modifier, int duration)
        {
            // Replaces any running gravity effect rather than stacking with it; Think ends it
            // after the given milliseconds.
            gravityModifier = modifier;
            gravityModifierTimeLeft = duration;
        }

        /// <summary>
        /// Add effect of the scene rotation.
        /// </summary>
        /// <param name="modifier">Modifying factor.</param>
        /// <param name="duration">Effect duration (in milliseconds).</param>
        public void RotateScene(float modifier, int duration)
        {
            // Replaces any running rotation effect; Think resets it to 0 when the time runs out.
            rotationModifier = modifier;
            rotationModifierTimeLeft = duration;
        }

        /// <summary>
        /// Adds a "teleport effect" at the specified position.
        /// </summary>
        public void AddTeleportEffect(Vector2 position)
        {
            // Added to the list that Draw renders every frame.
            teleportEffects.Add(new TeleportEffect(position.X, position.Y));
        }

        /// <summary>
        /// Returns whether the specified map position is free of walls or holes.
        /// </summary>
        public bool IsMapPositionEmpty(ref Vector2 position)
        {
            // Snaps the position to the nearest multiple of tileTextureSize and writes it back
            // through ref, e.g. with tile size 32, (70, 50) becomes (64, 64). Math.Round rounds
            // exact halves to even.
            position = position / GameConfig.tileTextureSize;
            position.X = (float)Math.Round(position.X);
            position.Y = (float)Math.Round(position.Y);
            position = position * GameConfig.tileTextureSize;
            return maze.IsMapPositionEmpty(ref position);
        }

        /// <summary>
        /// Returns whether the scene is thinked more than 5 times.
        /// </summary>
        public bool IsThinked
        {
            // True from the sixth Think call on.
            get { return thinkCount > 5; }
        }
        int thinkCount = 0;
    }

    /// <summary>
    /// A fire particle jittered up to 6 px from its spawn point, with a random slow spin and size,
    /// that lives 1000 to 1499 ms.
    /// </summary>
    class BallFireParticle
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        Vector2 position;
        float rotation;
        float rotationVelocity;
        float size;
        byte transparency;

        int timeLeft;
        int lifetime;

        static Random random = new Random();

        /// <summary>
        /// Default contructor.
        /// </summary>
        public BallFireParticle(Vector2 position, float rotation)
        {
            this.position = position + new Vector2((float)random.NextDouble() * 12 - 6, (float)random.NextDouble() * 12 - 6);
            this.rotation = rotation;
            // Spin in radians per millisecond, from -0.0005 up to 0.0005.
            this.rotationVelocity = (float)random.NextDouble() * 0.001f - 0.0005f;
            this.transparency = 255;
            this.size = (float)random.NextDouble() * 2 + 1;

            // The upper bound of Random.Next is exclusive.
            timeLeft = lifetime = random.Next(1000, 1500);
        }

        /// <summary>
        /// Applies effects for the specified game time.
        /// </summary>
        public bool Think(GameTime gameTime)
        {
            // Returns false once the particle has expired, so the caller can drop it.
            timeLeft -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (timeLeft <= 0)
                return false;

            rotation += rotationVelocity * (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Fades in over the first 200 ms, then out linearly, e.g. with lifetime 1200: timeLeft
            // 1100 gives 127, timeLeft 1000 gives 255 and timeLeft 500 gives 127.
            if (timeLeft > lifetime - 200) // first 200 msecs
                transparency = (byte)(255 * ((lifetime - timeLeft) / 200f));
            else
                transparency = (byte)(255 * timeLeft / ((float)lifetime - 200f));

            return true;
        }

        /// <summary>
        /// Draw the ball fire particle.
        /// </summary>
        public void Draw(int divider)
        {
            // The alpha is divided by divider; the origin is the texture center, taken from the
            // width for both axes.
            float textureWidth = Game.FireParticle.Width;
            Game.SpriteBatch.Draw(Game.FireParticle, position, null, new Color((byte)255, (byte)255, (byte)255, (byte)(transparency / divider)),
                rotation, new Vector2(textureWidth / 2, textureWidth / 2), size, SpriteEffects.None, 0);
        }
    }
    /// <summary>
    /// A burst of 50 green sparks scattered up to 20 px from a point. They drift and fade out about
    /// 5.1 s later (255 alpha at 50 per second).
    /// </summary>
    class TeleportEffect
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        Random random = new Random();

        Spark[] sparks = new Spark[50];
        float alpha = 255;

        /// <summary>
        /// Draw stops rendering once this turns false.
        /// </summary>
        public bool IsAlive { get { return alpha > 0; } }

        public TeleportEffect(float xOffset, float yOffset)
        {
            for (int i = 0; i < sparks.Length; i++)
            {
                sparks[i] = new Spark(new Vector2(xOffset + (float)random.NextDouble() * 40 - 20, yOffset + (float)random.NextDouble() * 40 - 20),
                    new Vector2((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1));
            }
        }

        public void Draw(GameTime gameTime, Matrix transform)
        {
            // The effect ages only when drawn: alpha drops by 50 per second of frame time.
            alpha -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f * 50f;
            if (!IsAlive)
                return;

            Color color = new Color((byte)0, (byte)255, (byte)0, (byte)alpha);

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, transform);
            for (int i = 0; i < sparks.Length; i++)
            {
                // A unit velocity moves 10 px per second, e.g. 0.16 px in a 16 ms frame.
                sparks[i].position += sparks[i].velocity * (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f * 10f;
                Game.SpriteBatch.Draw(Game.WhitePixel, new Rectangle((int)sparks[i].position.X, (int)sparks[i].position.Y, 1, 1), color);
            }
            Game.SpriteBatch.End();
        }

        /// <summary>
        /// A mutable struct, updated in place through the array index in Draw.
        /// </summary>
        struct Spark
        {
            public Vector2 position;
            public Vector2 velocity;

            public Spark(Vector2 position, Vector2 velocity)
            {
                this.position = position;
                this.velocity = velocity;
            }
        }
    }
}
