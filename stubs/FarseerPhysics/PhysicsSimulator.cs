// A small replacement for Farseer Physics 2.x: the simulator that steps bodies and resolves contacts.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Interfaces;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>
    /// Holds the bodies and shapes of one world and steps them. Update may run on its own thread
    /// while other threads set bodies or dispose shapes: every change goes through one lock.
    /// </summary>
    public class PhysicsSimulator
    {
        /// <summary>
        /// No body moves further than this within one sub-step, so a fast circle cannot pass
        /// through a thin shape.
        /// </summary>
        private const float maxTravelPerStep = 2f;
        private const float maxStepTime = 1f / 120f;
        private const int maxSteps = 1000;
        private const int solverIterations = 8;

        internal readonly object syncRoot = new object();
        private readonly List<Body> bodies = new List<Body>();
        private readonly List<Geom> geoms = new List<Geom>();
        private readonly List<Body> bodiesToAdd = new List<Body>();
        private readonly List<Geom> geomsToAdd = new List<Geom>();
        private readonly List<Geom> movingGeoms = new List<Geom>();
        private readonly List<ContactJoint> contacts = new List<ContactJoint>();
        /// <summary>
        /// What the handlers decided for each pair met in the current Update.
        /// </summary>
        private readonly Dictionary<(Geom, Geom), bool> collides = new Dictionary<(Geom, Geom), bool>();
        private Vector2 gravity;
        private float allowedPenetration = 0.01f;

        public PhysicsSimulator(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        /// <summary>
        /// Acceleration of every body that is not static.
        /// </summary>
        public Vector2 Gravity
        {
            get { lock (syncRoot) { return gravity; } }
            set { lock (syncRoot) { gravity = value; } }
        }

        /// <summary>
        /// The overlap left between touching shapes when they are pushed apart.
        /// </summary>
        public float AllowedPenetration
        {
            get { lock (syncRoot) { return allowedPenetration; } }
            set { lock (syncRoot) { allowedPenetration = value; } }
        }

        internal void Add(Body body)
        {
            lock (syncRoot)
            {
                bodiesToAdd.Add(body);
            }
        }

        internal void Add(Geom geom)
        {
            lock (syncRoot)
            {
                geomsToAdd.Add(geom);
            }
        }

        /// <summary>
        /// Advances the world by dt seconds, in sub-steps short enough that no body travels more
        /// than a couple of units in one. Shapes added or disposed since the last call join or
        /// leave first. Collision handlers are called on this thread, once per Update for each
        /// overlapping pair.
        /// </summary>
        public void Update(float dt)
        {
            lock (syncRoot)
            {
                bodies.AddRange(bodiesToAdd);
                bodiesToAdd.Clear();
                geoms.AddRange(geomsToAdd);
                geomsToAdd.Clear();
                bodies.RemoveAll(IsDisposed);
                geoms.RemoveAll(IsDisposed);

                if (!(dt > 0))
                {
                    return;
                }

                float fastest = 0;
                foreach (Body body in bodies)
                {
                    if (!body.isStatic)
                    {
                        fastest = Math.Max(fastest, body.linearVelocity.Length());
                    }
                }

                float travel = fastest * dt + gravity.Length() * dt * dt;
                int steps = (int)Math.Ceiling(Math.Max(dt / maxStepTime, travel / maxTravelPerStep));
                steps = Math.Clamp(steps, 1, maxSteps);

                movingGeoms.Clear();
                foreach (Geom geom in geoms)
                {
                    if (!geom.Body.isStatic)
                    {
                        movingGeoms.Add(geom);
                    }
                }

                collides.Clear();
                for (int i = 0; i < steps; i++)
                {
                    Step(dt / steps);
                }
            }
        }

        private static bool IsDisposed(IIsDisposable item)
        {
            return item.IsDisposed;
        }

        private void Step(float dt)
        {
            GravityController.Apply(bodies, gravity, dt);

            contacts.Clear();
            for (int i = 0; i < movingGeoms.Count; i++)
            {
                Geom a = movingGeoms[i];
                foreach (Geom b in geoms)
                {
                    // Each pair of moving shapes is met twice; it is taken where a comes first.
                    if (b == a || b.Body == a.Body || (!b.Body.isStatic && movingGeoms.IndexOf(b) < i))
                    {
                        continue;
                    }

                    ContactJoint contact = CollisionDetector.Collide(a, b);
                    if (contact != null && Collides(contact))
                    {
                        contacts.Add(contact);
                    }
                }
            }

            foreach (ContactJoint contact in contacts)
            {
                contact.CorrectPosition(allowedPenetration);
                contact.Prepare(2 * gravity.Length() * dt);
            }

            for (int iteration = 0; iteration < solverIterations; iteration++)
            {
                foreach (ContactJoint contact in contacts)
                {
                    contact.Solve();
                }
            }

            foreach (Body body in bodies)
            {
                if (!body.isStatic)
                {
                    body.position += body.linearVelocity * dt;
                    body.rotation += body.angularVelocity * dt;
                }
            }
        }

        /// <summary>
        /// Asks both shapes' handlers about the pair the first time it overlaps in this Update;
        /// the pair collides only if no handler returned false.
        /// </summary>
        private bool Collides(ContactJoint contact)
        {
            Geom a = contact.geomA;
            Geom b = contact.geomB;
            bool result;
            if (collides.TryGetValue((a, b), out result))
            {
                return result;
            }

            result = true;
            ContactList contactList = contact.ToContactList();
            if (a.OnCollision != null && !a.OnCollision(a, b, contactList))
            {
                result = false;
            }

            if (b.OnCollision != null && !b.OnCollision(b, a, contactList))
            {
                result = false;
            }

            collides[(a, b)] = result;
            return result;
        }
    }
}
