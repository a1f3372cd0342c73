namespace ObmeVia
{
    using FarseerGames.FarseerPhysics;
    using FarseerGames.FarseerPhysics.Collisions;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics.Factories;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A marker for a checkpoint.
    /// </summary>
    internal class Checkpoint
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        /// <summary>
        /// For physics collision.
        /// </summary>
        private Geom physicsGeometry;

        /// <summary>
        /// Its center position.
        /// </summary>
        private Vector2 position;

        /// <summary>
        /// Whether the checkpoint has been activated.
        /// </summary>
        private bool activated;

        /// <summary>
        /// Initializes a new instance of the Checkpoint class.
        /// </summary>
        /// <param name="physicsSimulator">The simulator.</param>
        /// <param name="physicsBody">The body.</param>
        /// <param name="xOffset">The x-offset.</param>
        /// <param name="yOffset">The y-offset.</param>
        public Checkpoint(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset)
        {
            // The geometry centre sits 20 units in from the cell offset: an 18 unit half sprite
            // plus a 2 unit margin, so offset (100, 40) gives (120, 60).
            this.position = new Vector2(xOffset + 18f + 2f, yOffset + 18f + 2f);
            // The circle has radius 3 and 8 vertices, far smaller than the drawn sprite, so the
            // ball must reach the middle to touch it.
            this.physicsGeometry = GeomFactory.Instance.CreateCircleGeom(physicsSimulator, physicsBody, 3f, 8, this.position, 0.0f);
            this.physicsGeometry.RestitutionCoefficient = 0.1f;
            this.physicsGeometry.FrictionCoefficient = 0.2f;
            this.physicsGeometry.OnCollision += new CollisionEventHandler(this.HandleCollision);
            this.physicsGeometry.Tag = this;
        }

        /// <summary>
        /// Draw.
        /// </summary>
        /// <param name="graphicsDevice">The GraphicsDevice.</param>
        public void Draw(GraphicsDevice graphicsDevice)
        {
            // The origin of (18, 18) centres the sprite on the same point as the collision circle.
            Game.SpriteBatch.Draw(this.activated ? Game.CheckpointTextureActive : Game.CheckpointTexture, this.position, null, Color.White, 0.0f, new Vector2(18f, 18f), 1.0f, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Physics collision.
        /// </summary>
        /// <param name="g1">One geometry.</param>
        /// <param name="g2">The other geometry.</param>
        /// <param name="contactList">The contact list.</param>
        /// <returns>Whether they really collide.</returns>
        private bool HandleCollision(Geom g1, Geom g2, ContactList contactList)
        {
            Geom ballGeom = null;

            // The ball is found by comparing the type name as text, so renaming the Ball class
            // silently disables this handler.
            if (g1.Tag.GetType().Name == "Ball")
            {
                ballGeom = g1;
            }
            else if (g2.Tag.GetType().Name == "Ball")
            {
                ballGeom = g2;
            }

            if (ballGeom != null)
            {
                // Activation is one-way; touching an active checkpoint again only refreshes the
                // recovery point.
                if (!this.activated)
                {
                    // it has just activated
                    this.activated = true;
                }

                (ballGeom.Tag as Ball).RecoveryPoint = this.position;
            }

            // Returning false makes the contact ignored by the solver, so the ball rolls through
            // the checkpoint instead of bouncing off it.
            return false;
        }
    }
}
