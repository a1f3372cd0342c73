/*
 * A level switch: a small circular geometry that, when touched, opens its assigned gate and
 * shrinks its sprite away. Draw only queues a sprite, so the caller must have begun the shared
 * SpriteBatch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace ObmeVia
{
    public class Switch
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        private Geom physicsGeometry;
        private Vector2 position;

        private int id;
        public int ID
        {
            get { return id; }
        }

        private Gate gate;
        public Gate ControlledGate
        {
            get { return gate; }
            set { gate = value; }
        }

        private float scale = 1.0f;
        private bool fade;

        public Switch(FarseerGames.FarseerPhysics.PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset, int id)
        {
            // Centre of a 36-unit tile plus 2 on each axis; Draw uses origin (18,18) so the sprite
            // centres here.
            position = new Vector2(xOffset + 18 + 2, yOffset + 18 + 2);
            // 36 / 12 is integer division, giving a circle of radius 3 with 8 edges.
            physicsGeometry = GeomFactory.Instance.CreateCircleGeom(physicsSimulator, physicsBody, 36 / 12, 8, position, 0);

            physicsGeometry.RestitutionCoefficient = 0.1f;
            physicsGeometry.FrictionCoefficient = 0.2f;

            physicsGeometry.OnCollision += new CollisionEventHandler(HandleCollision);
            physicsGeometry.Tag = this;

            this.id = id;
        }

        public void Draw(GraphicsDevice graphicsDevice)
        {
            // After a contact, each draw takes 0.05 off the scale, so the sprite fades out over
            // about 20 draws.
            if (fade && scale > 0.0f)
            {
                scale -= 0.05f;
            }

            Game.SpriteBatch.Draw(
                Game.SwitchTexture,
                position,
                null,
                Color.White,
                0,
                new Vector2(18, 18),
                scale,
                SpriteEffects.None,
                0
                );
        }

        private bool HandleCollision(Geom g1, Geom g2, ContactList contactList)
        {
            if (gate != null)
            {
                fade = true;
                gate.Open();
            }

            // Returning false makes Farseer skip the contact response, so bodies pass over the
            // switch; the gate is opened each time this runs, and without a gate nothing happens.
            return false;
        }
    }
}
