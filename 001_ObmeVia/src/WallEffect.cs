using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ObmeVia
{
    /// <summary>
    /// A particle effect shown on a wall tile.
    /// </summary>
    class WallEffect
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        /// <summary>
        /// The entitiy type.
        /// </summary>
        public enum Type
        {
            Ice,
            Fire
        }

        /// <summary>
        /// The position of the effect on the Xbox.
        /// </summary>
        private Vector2 position;

        /// <summary>
        /// Used for graphic rendering.
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// The next time that idle particle can be created.
        /// </summary>
        private int idleTime;

        /// <summary>
        /// The time particles can be generated when idle.
        /// </summary>
        private int idleStartTime;

        /// <summary>
        ///  The maximum amount of particle that can generated.
        /// </summary>
        private int maxParticles = 10;

        /// <summary>
        /// Used for rendering graphics.
        /// </summary>
        private SpriteBlendMode blendMode;

        /// <summary>
        /// The list of particles that can still be used.
        /// </summary>
        private List<WallEffectParticle> freeParticles = new List<WallEffectParticle>();

        /// <summary>
        /// The list of particles that are in play.
        /// </summary>
        private List<WallEffectParticle> usedParticles = new List<WallEffectParticle>();

        /// <summary>
        /// Initialize the gameobject with its default values for the specified type.
        /// </summary>
        /// <param name="type">The type of wall effect to be used.</param>
        public WallEffect(Type type, float xOffset, float yOffset)
        {
            switch (type)
            {
                case Type.Fire:

                    texture = Game.FireParticle;
                    maxParticles = 20;
                    idleStartTime = 100;
                    blendMode = SpriteBlendMode.Additive;

                    for (int i = 0; i < maxParticles; i++)
                    {
                        // Every particle is created here up front, so Think never allocates. Fire
                        // particles get 2000 and 3000 as their constructor values.
                        freeParticles.Add(new WallEffectParticle(2000, 3000));
                    }

                    break;

                case Type.Ice:

                    texture = Game.IceParticle;
                    maxParticles = 10;
                    idleStartTime = 500;
                    blendMode = SpriteBlendMode.AlphaBlend;

                    for (int i = 0; i < maxParticles; i++)
                    {
                        // Ice uses 5000 and 10000 here, which are larger than the fire values.
                        freeParticles.Add(new WallEffectParticle(5000, 10000));
                    }

                    break;
            }

            // The offset of 18 on each axis moves the emitter in from the tile's corner by that
            // many pixels.
            position = new Vector2(xOffset + 18, yOffset + 18);
        }

        /// <summary>
        /// Process main logic for this entity.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values</param>
        public void Think(GameTime gameTime)
        {
            // Game time counts this down each frame and can go below zero. At most one particle
            // leaves the pool per call, so a frame longer than the idle delay still spawns only
            // one.
            idleTime -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;

            // An empty pool is how maxParticles caps the effect. Once every particle is in use,
            // spawning waits until one dies, and idleTime keeps falling below zero until then.
            if (idleTime <= 0 && freeParticles.Count > 0)
            {
                // The last element is taken so that RemoveAt does not shift the rest of the list.
                WallEffectParticle particle = freeParticles[freeParticles.Count - 1];
                particle.Initialize(position.X, position.Y);
                freeParticles.RemoveAt(freeParticles.Count - 1);
                usedParticles.Add(particle);

                // Fire waits 100 ms between spawns and ice waits 500 ms. The first spawn is
                // immediate because idleTime starts at zero.
                idleTime = idleStartTime;
            }

            for (int i = 0; i < usedParticles.Count; i++)
            {
                if (!usedParticles[i].Think(gameTime))
                {
                    // Dead particles are gathered first and removed afterwards, because removing
                    // from usedParticles inside this loop would skip the element after each
                    // removal.
                    deadParticles.Add(usedParticles[i]);
                }
            }

            for(int i = 0; i < deadParticles.Count; i++)
            {
                usedParticles.Remove(deadParticles[i]);
                freeParticles.Add(deadParticles[i]);
            }

            // deadParticles is static and shared by every WallEffect, so it has to be empty before
            // another effect's Think uses it.
            deadParticles.Clear();
        }

        /// <summary>
        /// Draws the effect's particles when the blend mode matches.
        /// </summary>
        public void Draw(SpriteBlendMode blendMode)
        {
            // Each effect draws only in the pass whose blend mode matches its own, so the caller
            // can draw every additive effect in one batch and every alpha blended effect in
            // another.
            if (blendMode == this.blendMode)
            {
                // Draw the sprite effect.
                foreach (WallEffectParticle particle in usedParticles)
                {
                    float textureSize = texture.Width;

                    Game.SpriteBatch.Draw(texture, // Texture to draw
                                          particle.position, // Position of particle
                                          null, // Which part of the texture
                                          new Color(255, 255, 255, (int)particle.transparency), // Color animation
                                          particle.rotation, // Rotation
                                          new Vector2(textureSize / 2.0f, textureSize / 2.0f), // Rotation Offset
                                          particle.size, // Size in the world
                                          SpriteEffects.None, // No flipping
                                          0f); // Layer depth
                }
            }
        }

        /// <summary>
        /// Dead particles that will be pushed back into the pool.
        /// </summary>
        private static List<WallEffectParticle> deadParticles = new List<WallEffectParticle>();
    }
}
