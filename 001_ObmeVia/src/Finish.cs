namespace ObmeVia
{
    using FarseerGames.FarseerPhysics;
    using FarseerGames.FarseerPhysics.Collisions;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics.Factories;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A marker for the finish.
    /// </summary>
    internal class Finish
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
        /// Gets the position.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return this.position;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Finish class.
        /// </summary>
        /// <param name="physicsSimulator">The simulator.</param>
        /// <param name="physicsBody">The body.</param>
        /// <param name="xOffset">The x-offset.</param>
        /// <param name="yOffset">The y-offset.</param>
        public Finish(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset)
        {
            // The same 20 unit inset as a checkpoint: an 18 unit half sprite plus a 2 unit margin
            // from the cell offset.
            this.position = new Vector2(xOffset + 18f + 2f, yOffset + 18f + 2f);
            // A 3 unit circle with 8 vertices, so the finish triggers only near its centre.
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
            // The ball texture tinted black marks the finish, centred by the (18, 18) origin.
            Game.SpriteBatch.Draw(Game.BallTexture, this.position, null, Color.Black, 0.0f, new Vector2(18f, 18f), 1.0f, SpriteEffects.None, 0.0f);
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
            // Either side of the pair may be the ball, so both tags are checked by type name.
            if (g1.Tag.GetType().Name == "Ball" || g2.Tag.GetType().Name == "Ball")
            {
                // This runs on every collision callback while the ball is in contact, so the level
                // end and the sound can fire more than once.
                Game.OnFinishReached(true);
                Game.FinishCue.Play();
            }
            // Returning true lets the solver treat the finish as a solid obstacle.
            return true;
        }
    }
}
