// A small replacement for Farseer Physics 2.x: a collision shape fixed to a body.
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// A circle or a polygon fixed to a body at an offset. Made by GeomFactory; it takes part in
    /// collisions from the simulator's next Update.
    /// </summary>
    public class Geom : IIsDisposable
    {
        /// <summary>
        /// Called on every Update while this shape overlaps another, with this shape as g1. When a
        /// handler returns false the pair gets no physical response in that Update.
        /// </summary>
        public CollisionEventHandler OnCollision;

        private readonly Body body;
        private readonly Vector2 offset;
        private readonly float rotationOffset;
        internal readonly bool isCircle;
        internal readonly float radius;
        private readonly Vector2[] localVertices;
        internal bool isDisposed;
        private object tag;
        private float restitutionCoefficient;
        private float frictionCoefficient = 0.2f;

        // The world pose, worked out again whenever the body has moved.
        private bool hasWorldPose;
        private Vector2 posedAt;
        private float posedRotation;
        internal Vector2 worldCenter;
        internal Vector2[] worldVertices;
        internal Vector2 boundsMin;
        internal Vector2 boundsMax;

        /// <summary>
        /// A circle of the given radius centred at offset from the body.
        /// </summary>
        internal Geom(PhysicsSimulator physicsSimulator, Body body, float radius, Vector2 offset, float rotationOffset)
        {
            this.body = body;
            this.offset = offset;
            this.rotationOffset = rotationOffset;
            this.isCircle = true;
            this.radius = radius;
            physicsSimulator.Add(this);
        }

        /// <summary>
        /// A polygon whose points are given about its own origin, which sits at offset from the body.
        /// </summary>
        internal Geom(PhysicsSimulator physicsSimulator, Body body, Vector2[] localVertices, Vector2 offset, float rotationOffset)
        {
            this.body = body;
            this.offset = offset;
            this.rotationOffset = rotationOffset;
            this.localVertices = localVertices;
            this.worldVertices = new Vector2[localVertices.Length];
            physicsSimulator.Add(this);
        }

        public Body Body
        {
            get { return body; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Bounciness; a contact uses the mean of both shapes' values.
        /// </summary>
        public float RestitutionCoefficient
        {
            get { return restitutionCoefficient; }
            set { restitutionCoefficient = value; }
        }

        /// <summary>
        /// Coulomb friction; a contact uses the mean of both shapes' values.
        /// </summary>
        public float FrictionCoefficient
        {
            get { return frictionCoefficient; }
            set { frictionCoefficient = value; }
        }

        bool IIsDisposable.IsDisposed
        {
            get { return isDisposed || body.isDisposed; }
        }

        /// <summary>
        /// Takes the shape out of the simulation from the next Update.
        /// </summary>
        public void Dispose()
        {
            lock (body.physicsSimulator.syncRoot)
            {
                isDisposed = true;
            }
        }

        /// <summary>
        /// Brings the world centre, points and bounds up to date with the body.
        /// </summary>
        internal void UpdateWorldPose()
        {
            if (hasWorldPose && posedAt == body.position && posedRotation == body.rotation)
            {
                return;
            }

            hasWorldPose = true;
            posedAt = body.position;
            posedRotation = body.rotation;
            worldCenter = body.position + Geometry.Rotate(offset, body.rotation);

            if (isCircle)
            {
                boundsMin = worldCenter - new Vector2(radius);
                boundsMax = worldCenter + new Vector2(radius);
                return;
            }

            boundsMin = new Vector2(float.MaxValue);
            boundsMax = new Vector2(float.MinValue);
            for (int i = 0; i < localVertices.Length; i++)
            {
                worldVertices[i] = worldCenter + Geometry.Rotate(localVertices[i], body.rotation + rotationOffset);
                boundsMin = Vector2.Min(boundsMin, worldVertices[i]);
                boundsMax = Vector2.Max(boundsMax, worldVertices[i]);
            }
        }
    }
}
