// A small replacement for Farseer Physics 2.x: makes collision shapes on a body.
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Factories
{
    /// <summary>
    /// Makes shapes placed by their centre at an offset from the body; each joins its simulator at
    /// the next Update. Circles are true circles (the edge count is not needed), and the collision
    /// grid cell size has no use here.
    /// </summary>
    public class GeomFactory
    {
        private static readonly GeomFactory instance = new GeomFactory();

        private GeomFactory()
        {
        }

        public static GeomFactory Instance
        {
            get { return instance; }
        }

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height)
        {
            return CreateRectangleGeom(physicsSimulator, body, width, height, Vector2.Zero, 0);
        }

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height, Vector2 offset, float rotationOffset)
        {
            Vector2[] corners =
            {
                new Vector2(-width / 2, -height / 2), new Vector2(width / 2, -height / 2),
                new Vector2(width / 2, height / 2), new Vector2(-width / 2, height / 2)
            };
            return new Geom(physicsSimulator, body, corners, offset, rotationOffset);
        }

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height, Vector2 offset, float rotationOffset, float collisionGridCellSize)
        {
            return CreateRectangleGeom(physicsSimulator, body, width, height, offset, rotationOffset);
        }

        public Geom CreateCircleGeom(PhysicsSimulator physicsSimulator, Body body, float radius, int numberOfEdges)
        {
            return CreateCircleGeom(physicsSimulator, body, radius, numberOfEdges, Vector2.Zero, 0);
        }

        public Geom CreateCircleGeom(PhysicsSimulator physicsSimulator, Body body, float radius, int numberOfEdges, Vector2 offset, float rotationOffset)
        {
            return new Geom(physicsSimulator, body, radius, offset, rotationOffset);
        }

        /// <summary>
        /// The polygon is moved so that its centroid sits at offset from the body.
        /// </summary>
        public Geom CreatePolygonGeom(PhysicsSimulator physicsSimulator, Body body, Vertices vertices, Vector2 offset, float rotationOffset, float collisionGridCellSize)
        {
            Vector2 centroid = vertices.GetCentroid();
            Vector2[] points = new Vector2[vertices.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = vertices[i] - centroid;
            }

            return new Geom(physicsSimulator, body, points, offset, rotationOffset);
        }

        public Geom CreatePolygonGeom(PhysicsSimulator physicsSimulator, Body body, Vertices vertices, float collisionGridCellSize)
        {
            return CreatePolygonGeom(physicsSimulator, body, vertices, Vector2.Zero, 0, collisionGridCellSize);
        }
    }
}
