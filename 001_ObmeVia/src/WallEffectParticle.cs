using System;
using Microsoft.Xna.Framework;

namespace ObmeVia
{
    /// <summary>
    /// One particle of a WallEffect: it appears somewhere on its wall tile, drifts and turns
    /// slowly, fades in and out, and dies after its lifetime. Particles are pooled, so Initialize
    /// starts a new life.
    /// </summary>
    class WallEffectParticle
    {
        public Vector2 position;
        public byte transparency;
        public float rotation;
        public float size;

        private Vector2 velocity;
        private float rotationVelocity;

        /// <summary>
        /// The lifetime of each life is picked in [minLifetime, maxLifetime) milliseconds.
        /// </summary>
        private int minLifetime;
        private int maxLifetime;
        private int timeLeft;
        private int lifetime;

        private static Random random = new Random();

        /// <summary>
        /// Default contructor.
        /// </summary>
        /// <param name="minLifetime">The shortest life, in milliseconds.</param>
        /// <param name="maxLifetime">The longest life, in milliseconds.</param>
        public WallEffectParticle(int minLifetime, int maxLifetime)
        {
            this.minLifetime = minLifetime;
            this.maxLifetime = maxLifetime;
        }

        /// <summary>
        /// Starts a new life around the given tile centre.
        /// </summary>
        public void Initialize(float x, float y)
        {
            // Scattered over the 36 pixel tile around its centre.
            this.position = new Vector2(x + (float)random.NextDouble() * 36 - 18, y + (float)random.NextDouble() * 36 - 18);
            // Drifts at most 5 pixels a second on each axis.
            this.velocity = new Vector2((float)random.NextDouble() * 0.01f - 0.005f, (float)random.NextDouble() * 0.01f - 0.005f);
            this.rotation = (float)random.NextDouble() * MathHelper.TwoPi;
            this.rotationVelocity = (float)random.NextDouble() * 0.001f - 0.0005f;
            this.size = (float)random.NextDouble() + 1;
            this.transparency = 0;

            timeLeft = lifetime = random.Next(minLifetime, maxLifetime);
        }

        /// <summary>
        /// Applies effects for the specified game time; false when the particle has died.
        /// </summary>
        public bool Think(GameTime gameTime)
        {
            timeLeft -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (timeLeft <= 0)
                return false;

            position += velocity * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            rotation += rotationVelocity * (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Fades in over the first 500 ms, then out over the rest of its life.
            if (timeLeft > lifetime - 500)
                transparency = (byte)(255 * ((lifetime - timeLeft) / 500f));
            else
                transparency = (byte)(255 * timeLeft / ((float)lifetime - 500f));

            return true;
        }
    }
}
