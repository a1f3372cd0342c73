namespace ObmeVia
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using FarseerGames.FarseerPhysics.Factories;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics;
    using FarseerGames.FarseerPhysics.Collisions;

    /// <summary>
    /// A firing wall segment.
    /// </summary>
    internal class FireWall : Wall
    {
        /// <summary>
        /// Initializes a new instance of the FireWall class.
        /// </summary>
        /// <param name="xOffset">The x-offset.</param>
        /// <param name="yOffset">The y-offset.</param>
        /// <param name="wallTexture">The wall texture.</param>
        /// <param name="cornerTexture">The inner corner texture</param>
        public FireWall(float xOffset, float yOffset, Texture2D wallTexture, Texture2D cornerTexture)
            : base(xOffset, yOffset, Game.FireMask, cornerTexture, -1)
        {
        }

        /// <summary>
        /// A random generator.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Sets the phyics for it.
        /// </summary>
        /// <param name="physicsSimulator">The simulator.</param>
        /// <param name="physicsBody">The body.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns>The needed geom.</returns>
        public override Geom SetPhysics(PhysicsSimulator physicsSimulator, Body physicsBody, int width, int height)
        {
            // The base call creates the geometry and attaches the base handler, which is then
            // swapped for this class's handler.
            base.SetPhysics(physicsSimulator, physicsBody, width, height);
            // Removing the base handler first stops a collision from running both the plain wall
            // response and the push.
            this.physicsGeometry.OnCollision -= new CollisionEventHandler(base.HandleCollision);
            this.physicsGeometry.OnCollision += new CollisionEventHandler(this.HandleCollision);
            return this.physicsGeometry;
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

            // Either geometry may be the ball, so both tags are checked by type name.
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
                // The push direction runs from the first contact point to the ball centre, so the
                // ball is driven straight away from where it touched the wall.
                Vector2 normal = ballGeom.Body.Position - contactList[0].Position;
                // After normalising, only the direction is passed on, so the strength of the push
                // is decided by Ball.Push.
                normal.Normalize();
                (ballGeom.Tag as Ball).Push(normal);

                // The sound plays on each collision callback while the ball stays in contact.
                Game.FireWallCollisionCue.Play();
            }

            // Returning true keeps the normal physical response, so the wall still blocks the ball
            // as well as pushing it.
            return true;
        }
    }
}
