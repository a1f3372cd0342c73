// A small replacement for Farseer Physics 2.x: makes bodies with the mass and inertia of a shape.
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Factories
{
    /// <summary>
    /// Makes bodies at (0, 0); each joins its simulator at the next Update.
    /// </summary>
    public class BodyFactory
    {
        private static readonly BodyFactory instance = new BodyFactory();

        private BodyFactory()
        {
        }

        public static BodyFactory Instance
        {
            get { return instance; }
        }

        public Body CreateRectangleBody(PhysicsSimulator physicsSimulator, float width, float height, float mass)
        {
            return new Body(physicsSimulator, mass, mass * (width * width + height * height) / 12);
        }

        public Body CreateCircleBody(PhysicsSimulator physicsSimulator, float radius, float mass)
        {
            return new Body(physicsSimulator, mass, mass * radius * radius / 2);
        }

        public Body CreatePolygonBody(PhysicsSimulator physicsSimulator, Vertices vertices, float mass)
        {
            return new Body(physicsSimulator, mass, Geometry.Inertia(vertices, mass));
        }
    }
}
