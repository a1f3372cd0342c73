using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace ObmeVia
{
    /// <summary>
    /// A wall that freezes the ball on contact. It is drawn as a textured quad instead of a sprite.
    /// </summary>
    class IceWall : Wall
    {
        /// <summary>
        /// Shared by all instances and created by the first constructor call. This needs
        /// Game.GraphicsDevice to exist by then.
        /// </summary>
        private static VertexDeclaration vertexDecl;
        private static VertexPositionTexture[] vertices;

        public IceWall(float xOffset, float yOffset, Texture2D wallTexture, Texture2D cornerTexture)
            : base(xOffset, yOffset, wallTexture, cornerTexture, -1)
        {
            // Create vertex declaration and buffer if this is the first instance of this class
            if (vertexDecl == null)
            {
                vertexDecl = new VertexDeclaration(VertexPositionTexture.VertexElements);
                
                // Create vertexbuffer only with position values, texcoords are constant in all instances
                vertices = new VertexPositionTexture[4];
                vertices[0].Position = new Vector3();
                vertices[1].Position = new Vector3();
                vertices[2].Position = new Vector3();
                vertices[3].Position = new Vector3();

                // Texture coordinates cover the whole texture
                vertices[0].TextureCoordinate = new Vector2(0.0f, 0.0f);
                vertices[1].TextureCoordinate = new Vector2(1.0f, 0.0f);
                vertices[2].TextureCoordinate = new Vector2(0.0f, 1.0f);
                vertices[3].TextureCoordinate = new Vector2(1.0f, 1.0f);
            }
        }

        public override Geom SetPhysics(FarseerGames.FarseerPhysics.PhysicsSimulator physicsSimulator, Body physicsBody, int width, int height)
        {
            base.SetPhysics(physicsSimulator, physicsBody, width, height);

            // Swaps the wall sound handler for the freezing one, so an icy hit freezes the ball
            // but plays no wall sound.
            physicsGeometry.OnCollision -= base.HandleCollision;
            physicsGeometry.OnCollision += new CollisionEventHandler(HandleCollision);

            return physicsGeometry;
        }


        /// <summary>
        /// Uses the shared vertex array, so positions are rewritten for every wall on every draw.
        /// The caller must already have set the texture and effect.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice, Matrix sceneTransform)
        {
            
            // The quad is 36x36, offset 18 from the wall position in both axes.
            vertices[0].Position = new Vector3(position.X + 18, position.Y + 18, 0);
            vertices[1].Position = new Vector3(position.X + 36 + 18, position.Y + 18, 0);
            vertices[2].Position = new Vector3(position.X + 18, position.Y + 36 + 18, 0);
            vertices[3].Position = new Vector3(position.X + 36 + 18, position.Y + 36 + 18, 0);

            // Set up graphics device for the texture and the vertex buffer
            Game.GraphicsDevice.VertexDeclaration = vertexDecl;

            // Draw vertex buffer
            Game.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, vertices, 0, 2);
        }

        private static Random random = new Random();

        /// <summary>
        /// Every ball contact freezes the ball, whatever its speed.
        /// </summary>
        private bool HandleCollision(Geom g1, Geom g2, ContactList contactList)
        {
            // Determine if a Ball geom was involved
            Geom ballGeom = null;
            if (g1.Tag.GetType().Name == "Ball")
            {
                ballGeom = g1;
            }
            else if (g2.Tag.GetType().Name == "Ball")
            {
                ballGeom = g2;
            }

            // Freeze ball
            if (ballGeom != null)
            {
                (ballGeom.Tag as Ball).Freeze();
            }

            // Return true so the rest of the collisions still gonna happen
            return true;
        }
    }
}
