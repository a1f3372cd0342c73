/*
 * One static level tile, either a rectangle (angle -1) or a right-triangle corner piece, plus its
 * Farseer geometry. After construction, one SetPhysics overload attaches geometry. The building
 * overload shapes it from angle, hooks HandleCollision and tags it with this wall so handlers can
 * tell what they hit. Draw and DrawCorners only queue sprites, so the caller must have begun the
 * shared SpriteBatch.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace ObmeVia
{
    public class Wall
    {
        /// <summary>
        /// The running game.
        /// </summary>
        protected static ObmeVia Game { get { return ObmeVia.Game; } }

        protected Geom physicsGeometry;

        protected Texture2D wallTexture;
        protected Texture2D cornerTexture;

        protected Vector2 position;
        public Vector2 Position
        {
            get { return position; }
        }

        /// <summary>
        /// -1 means a rectangle. Values 0 to 3 choose which right-triangle corner piece
        /// this wall is.
        /// </summary>
        private int angle = -1;

        public Wall(float xOffset, float yOffset, Texture2D wallTexture, Texture2D cornerTexture, int angle)
        {
            position = new Vector2(xOffset, yOffset);

            this.wallTexture = wallTexture;
            this.cornerTexture = cornerTexture;

            this.angle = angle;
        }
        /// <summary>
        /// Adopts geometry built elsewhere; unlike the other overload, it sets no material values,
        /// handler or tag.
        /// </summary>
        public void SetPhysics(Geom geom)
        {
            physicsGeometry = geom;
            
            if ( angle < 0 )
            {
                angle = 0;
            }
        }

        public virtual Geom SetPhysics(FarseerGames.FarseerPhysics.PhysicsSimulator physicsSimulator, Body physicsBody, int width, int height)
        {
            if (angle < 0)
            {
                // The box is placed by its centre at position plus half the size, using integer
                // division. A 36x12 wall at (100,200) is centred at (118,206).
                float shorterSide = Math.Min(width, height);
                // Half of the shorter side is the collision grid cell size. For example, a 36x12
                // wall gets a 6-unit cell.
                float collisionGridCellSize = shorterSide / 2;
                physicsGeometry = GeomFactory.Instance.CreateRectangleGeom(physicsSimulator, physicsBody, width, height, new Vector2(position.X + width / 2, position.Y + height / 2), 0, collisionGridCellSize);

            }
            else
            {
                Vertices v;

                // Each case is a right triangle in a 36x36 box, placed at its centroid. Case 0
                // fills the lower-left half: (0+0+36)/3 = 12 and (0+36+36)/3 = 24 give position +
                // (12,24). Case 1 is upper-left at (12,12), case 2 upper-right at (24,12), and
                // case 3 lower-right at (24,24).
                switch (angle)
                {
                    case 0:
                        v = new Vertices(new Vector2[] { new Vector2(0, 0), new Vector2(0, 36), new Vector2(36, 36) });
                        physicsGeometry = GeomFactory.Instance.CreatePolygonGeom(physicsSimulator, physicsBody, v, new Vector2(position.X + 12, position.Y + 12 + 12), 0, 0);
                        break;

                    case 1:
                        v = new Vertices(new Vector2[] { new Vector2(0, 0), new Vector2(0, 36), new Vector2(36, 0) });
                        physicsGeometry = GeomFactory.Instance.CreatePolygonGeom(physicsSimulator, physicsBody, v, new Vector2(position.X + 12, position.Y + 12), 0, 0);
                        break;

                    case 2:
                        v = new Vertices(new Vector2[] { new Vector2(0, 0), new Vector2(36, 36), new Vector2(36, 0) });
                        physicsGeometry = GeomFactory.Instance.CreatePolygonGeom(physicsSimulator, physicsBody, v, new Vector2(position.X + 24, position.Y + 12), 0, 0);
                        break;

                    case 3:
                        v = new Vertices(new Vector2[] { new Vector2(0, 36), new Vector2(36, 36), new Vector2(36, 0) });
                        physicsGeometry = GeomFactory.Instance.CreatePolygonGeom(physicsSimulator, physicsBody, v, new Vector2(position.X + 24, position.Y + 12 + 12), 0, 0);
                        break;

                    default:

                        v = new Vertices();
                        break;
                }
            }

            physicsGeometry.RestitutionCoefficient = 0.1f;
            physicsGeometry.FrictionCoefficient = 0.2f;

            // IceWall unhooks this same handler by method group before adding its own, which is
            // why HandleCollision is protected.
            physicsGeometry.OnCollision += new CollisionEventHandler(HandleCollision);
            physicsGeometry.Tag = this;

            if (angle < 0)
            {
                angle = 0;
            }

            return physicsGeometry;
        }

        /// <summary>
        /// True once either SetPhysics overload has stored a geometry.
        /// </summary>
        public bool HasPhysics()
        {
            return (physicsGeometry != null);
        }

        /// <summary>
        /// Drawn at scale 1 with its top-left corner at position, unlike Switch, which centres its
        /// sprite.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice)
        {
            Game.SpriteBatch.Draw(
                wallTexture,
                position,
                null,
                Color.White,
                0,
                Vector2.Zero,
                1.0f,
                SpriteEffects.None,
                0
                );
        }

        public void DrawCorners(GraphicsDevice graphicsDevice)
        {
            if (cornerTexture != null)
            {
                Game.SpriteBatch.Draw(
                    cornerTexture,
                    position,
                    null,
                    Color.White,
                    0,
                    Vector2.Zero,
                    1.0f,
                    SpriteEffects.None,
                    0
                    );
            }
        }

        /// <summary>
        /// A ball is found by the exact runtime class name of each Tag. The cue plays only when the
        /// ball body moves faster than 100, with Ball.Velocity's length set as its BallSpeed
        /// variable.
        /// </summary>
        protected bool HandleCollision(Geom g1, Geom g2, ContactList contactList)
        {
            Geom ballGeom = null;
            if (g1.Tag.GetType().Name == "Ball")
            {
                ballGeom = g1;
            }
            else if (g2.Tag.GetType().Name == "Ball")
            {
                ballGeom = g2;
            }

            if (ballGeom != null && ballGeom.Body.LinearVelocity.Length() > 100)
            {
                Cue sound = Game.WallCollisionCue;
                sound.SetVariable("BallSpeed", (ballGeom.Tag as Ball).Velocity.Length());
                sound.Play();
            }

            // Return true so the rest of the collisions still gonna happen
            return true;
        }
    }
}
