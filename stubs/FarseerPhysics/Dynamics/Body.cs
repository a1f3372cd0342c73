// A small replacement for Farseer Physics 2.x: a rigid body moved by the simulator.
using FarseerGames.FarseerPhysics.Interfaces;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>
    /// A rigid body: position (its centre of mass), rotation and their velocities. Static bodies
    /// never move and have no mass as far as contacts are concerned. Made by BodyFactory.
    /// </summary>
    public class Body : IIsDisposable
    {
        internal readonly PhysicsSimulator physicsSimulator;
        internal Vector2 position;
        internal Vector2 linearVelocity;
        internal float rotation;
        internal float angularVelocity;
        internal bool isStatic;
        internal bool isDisposed;
        private readonly float inverseMass;
        private readonly float inverseInertia;

        internal Body(PhysicsSimulator physicsSimulator, float mass, float inertia)
        {
            this.physicsSimulator = physicsSimulator;
            this.inverseMass = mass > 0 ? 1 / mass : 0;
            this.inverseInertia = inertia > 0 ? 1 / inertia : 0;
            physicsSimulator.Add(this);
        }

        /// <summary>
        /// World position of the centre of mass.
        /// </summary>
        public Vector2 Position
        {
            get { lock (physicsSimulator.syncRoot) { return position; } }
            set { lock (physicsSimulator.syncRoot) { position = value; } }
        }

        /// <summary>
        /// Rotation in radians.
        /// </summary>
        public float Rotation
        {
            get { lock (physicsSimulator.syncRoot) { return rotation; } }
            set { lock (physicsSimulator.syncRoot) { rotation = value; } }
        }

        /// <summary>
        /// Velocity of the centre of mass, in units a second.
        /// </summary>
        public Vector2 LinearVelocity
        {
            get { lock (physicsSimulator.syncRoot) { return linearVelocity; } }
            set { lock (physicsSimulator.syncRoot) { linearVelocity = value; } }
        }

        /// <summary>
        /// Turning speed in radians a second.
        /// </summary>
        public float AngularVelocity
        {
            get { lock (physicsSimulator.syncRoot) { return angularVelocity; } }
            set { lock (physicsSimulator.syncRoot) { angularVelocity = value; } }
        }

        /// <summary>
        /// A static body is not moved by gravity or contacts.
        /// </summary>
        public bool IsStatic
        {
            get { lock (physicsSimulator.syncRoot) { return isStatic; } }
            set { lock (physicsSimulator.syncRoot) { isStatic = value; } }
        }

        bool IIsDisposable.IsDisposed
        {
            get { return isDisposed; }
        }

        internal float InverseMass
        {
            get { return isStatic ? 0 : inverseMass; }
        }

        internal float InverseInertia
        {
            get { return isStatic ? 0 : inverseInertia; }
        }

        /// <summary>
        /// Takes the body, and the shapes on it, out of the simulation from the next Update.
        /// </summary>
        public void Dispose()
        {
            lock (physicsSimulator.syncRoot)
            {
                isDisposed = true;
            }
        }
    }
}
