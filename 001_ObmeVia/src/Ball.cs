using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace ObmeVia
{
    /// <summary>
    /// The player's ball: a circle body that rolls through the maze under the scene's gravity.
    /// Ice walls freeze it, fire walls push it away in flames, and it can be teleported or put
    /// back on its recovery point. RemoteBall is its twin that only shows another player's ball.
    /// </summary>
    public class Ball
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        private Body physicsBody;
        private Geom physicsGeometry;

        private float radius;
        private Vector2 recoveryPoint;
        private Color color = Color.White;

        /// <summary>
        /// Counts down from freezeStartTime; the ball is held while it is above zero, the ice fades
        /// out until -500, and -500 is the idle value.
        /// </summary>
        private int freezeTime = -500;
        private int lastFreezeTime = -500;
        private const int freezeStartTime = 2000;

        /// <summary>
        /// Speed, in pixels a second, at which a fire wall sends the ball away.
        /// </summary>
        private const float pushSpeed = 300f;
        /// <summary>
        /// Set by Push on the physics thread; Think turns it into one frame of lightUp.
        /// </summary>
        private volatile bool pushed;
        private bool lightUp;

        /// <summary>
        /// How many tiles away at most a teleport may land, on each axis.
        /// </summary>
        private const int teleportRange = 5;
        /// <summary>
        /// How many tiles a teleport target is searched along each axis for the walls that enclose
        /// it.
        /// </summary>
        private const int teleportWallSearch = 50;

        private List<BallFireParticle> fireParticles = new List<BallFireParticle>();
        private static List<BallFireParticle> deadFireParticles = new List<BallFireParticle>();
        private int fireParticleCache;
        private int timeToEmit;
        private int timeToNextEmit;

        private static Random random = new Random();

        public float Radius
        {
            get { return radius; }
        }

        /// <summary>
        /// The centre of the ball. Setting it moves the ball there and stops it.
        /// </summary>
        public Vector2 Position
        {
            get { return physicsBody.Position; }
            set
            {
                physicsBody.Position = value;
                physicsBody.LinearVelocity = Vector2.Zero;
            }
        }

        /// <summary>
        /// Where Recover puts the ball; the start tile, then the last checkpoint touched.
        /// </summary>
        public Vector2 RecoveryPoint
        {
            set { recoveryPoint = value; }
        }

        public Color Color
        {
            set { color = value; }
        }

        public float Rotation
        {
            get { return physicsBody.Rotation; }
        }

        public Vector2 Velocity
        {
            get { return physicsBody.LinearVelocity; }
        }

        public int FreezeTime
        {
            get { return freezeTime; }
        }

        /// <summary>
        /// True for the frame after a fire wall pushed the ball.
        /// </summary>
        public bool LightUp
        {
            get { return lightUp; }
        }

        public Ball(PhysicsSimulator physicsSimulator, float radius)
        {
            this.radius = radius;

            physicsBody = BodyFactory.Instance.CreateCircleBody(physicsSimulator, radius, 1f);
            physicsGeometry = GeomFactory.Instance.CreateCircleGeom(physicsSimulator, physicsBody, radius, 32);
            physicsGeometry.RestitutionCoefficient = 0.1f;
            physicsGeometry.FrictionCoefficient = 0.2f;
            // The walls find the ball by the type name of this tag.
            physicsGeometry.Tag = this;
        }

        public Vector2 GetPosition()
        {
            return physicsBody.Position;
        }

        /// <summary>
        /// Called by an ice wall on every contact; a freeze starts only when the last one has
        /// fully thawed.
        /// </summary>
        public void Freeze()
        {
            if (freezeTime <= -500)
            {
                freezeTime = freezeStartTime;
            }
        }

        /// <summary>
        /// Called by a fire wall on contact with the direction from the wall to the ball; the ball
        /// leaves along it at pushSpeed at least, and bursts into flames.
        /// </summary>
        public void Push(Vector2 normal)
        {
            Vector2 velocity = physicsBody.LinearVelocity;
            float normalSpeed = Vector2.Dot(velocity, normal);
            if (normalSpeed < pushSpeed)
                physicsBody.LinearVelocity = velocity + normal * (pushSpeed - normalSpeed);

            pushed = true;
        }

        /// <summary>
        /// Puts the ball back on its recovery point with the given velocity.
        /// </summary>
        public void Recover(Vector2 velocity)
        {
            Position = recoveryPoint;
            physicsBody.LinearVelocity = velocity;
            freezeTime = -500;

            Game.BallResetCue.Play();
        }

        /// <summary>
        /// Moves the ball to the centre of a random empty tile near it. Only tiles with a wall
        /// somewhere in each of the four directions are taken, so the ball stays inside the maze.
        /// If no such tile is found the ball stays where it is.
        /// </summary>
        public void Teleport()
        {
            Vector2 start = GetPosition();

            for (int i = 0; i < 100; i++)
            {
                Vector2 target = start + new Vector2(random.Next(-teleportRange, teleportRange + 1),
                    random.Next(-teleportRange, teleportRange + 1)) * ObmeVia.blockSize;

                // Snaps target to the top-left corner of its tile.
                if (Game.IsMapPositionEmpty(ref target) && IsEnclosed(target))
                {
                    Position = target + new Vector2(ObmeVia.blockSize / 2f, ObmeVia.blockSize / 2f);
                    freezeTime = -500;
                    return;
                }
            }
        }

        private bool IsEnclosed(Vector2 tile)
        {
            return HasWallTowards(tile, new Vector2(1, 0)) && HasWallTowards(tile, new Vector2(-1, 0)) &&
                HasWallTowards(tile, new Vector2(0, 1)) && HasWallTowards(tile, new Vector2(0, -1));
        }

        private bool HasWallTowards(Vector2 tile, Vector2 direction)
        {
            for (int i = 1; i <= teleportWallSearch; i++)
            {
                Vector2 position = tile + direction * i * ObmeVia.blockSize;
                if (!Game.IsMapPositionEmpty(ref position))
                    return true;
            }
            return false;
        }

        public void Think(GameTime gameTime)
        {
            if (freezeTime > -500)
            {
                freezeTime -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            }

            // A frozen ball is held where the freeze caught it: a static body does not move.
            if (freezeTime > 0)
            {
                physicsBody.LinearVelocity = Vector2.Zero;
                physicsBody.AngularVelocity = 0;
            }
            physicsBody.IsStatic = freezeTime > 0;

            // The timer only counts down, so a rise means a new freeze, and the ice sound plays
            // once.
            if (lastFreezeTime < freezeTime)
            {
                Game.IceCollisionCue.Play();
            }
            lastFreezeTime = freezeTime;

            lightUp = pushed;
            pushed = false;
            if (lightUp)
            {
                // 100 particles, one every 20 ms, give a burst of about two seconds.
                fireParticleCache = 100;
                timeToEmit = 0;
                timeToNextEmit = 20;
            }

            if (fireParticleCache > 0)
            {
                timeToEmit -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;

                if (timeToEmit <= 0)
                {
                    fireParticles.Add(new BallFireParticle(GetPosition(), Rotation));
                    timeToEmit = timeToNextEmit;
                    --fireParticleCache;
                }
            }

            foreach (BallFireParticle bfp in fireParticles)
            {
                if (!bfp.Think(gameTime))
                {
                    deadFireParticles.Add(bfp);
                }
            }

            foreach (BallFireParticle dfp in deadFireParticles)
            {
                fireParticles.Remove(dfp);
            }

            deadFireParticles.Clear();
        }

        /// <summary>
        /// Draws the ball at the given position and rotation, with its ice, its flames and, while
        /// the player is protected, the reflect shield. Begins and ends its own sprite batches.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice, Matrix sceneTransform, Vector2 position, float rotation)
        {
            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

            Game.SpriteBatch.Draw(Game.BallTexture, position, null, color, rotation,
                new Vector2(Game.BallTexture.Width / 2, Game.BallTexture.Height / 2), 1, SpriteEffects.None, 0);

            // The ice fades in over the first 500 ms of a freeze and out over the 500 ms after it.
            if (freezeTime > -500)
            {
                byte alpha = 160;
                if (freezeTime > freezeStartTime - 500)
                    alpha = (byte)(160f * ((freezeStartTime - freezeTime) / 500f));
                else if (freezeTime < 0)
                    alpha = (byte)(160f * ((500 + freezeTime) / 500f));

                Game.SpriteBatch.Draw(Game.IceOnBall, position, null, new Color((byte)255, (byte)255, (byte)255, alpha), rotation,
                    new Vector2(Game.IceOnBall.Width / 2, Game.IceOnBall.Height / 2), 1, SpriteEffects.None, 0);
            }

            if (Game.HasProtection)
            {
                Game.SpriteBatch.Draw(Game.ReflectVisual, position, null, Color.White, 0,
                    new Vector2(Game.ReflectVisual.Width / 2, Game.ReflectVisual.Height / 2), 1, SpriteEffects.None, 0);
            }

            Game.SpriteBatch.End();

            // Fire particles use additive blending, so they need their own batch.
            Game.SpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

            foreach (BallFireParticle bfp in fireParticles)
            {
                bfp.Draw(1);
            }

            Game.SpriteBatch.End();
        }
    }
}
