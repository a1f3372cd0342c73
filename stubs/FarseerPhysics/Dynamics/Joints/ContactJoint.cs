// A small replacement for Farseer Physics 2.x: the short-lived joint that keeps two touching
// shapes apart for one step.
using System;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// One contact between shape A and shape B: pushes them apart and solves the normal impulse
    /// (with restitution) and the friction impulse by sequential impulses.
    /// </summary>
    internal sealed class ContactJoint
    {
        public readonly Geom geomA;
        public readonly Geom geomB;
        private readonly Body bodyA;
        private readonly Body bodyB;
        /// <summary>
        /// Unit normal pointing from B towards A.
        /// </summary>
        private readonly Vector2 normal;
        private readonly Vector2 tangent;
        private readonly Vector2 point;
        private readonly float penetration;
        private readonly float restitution;
        private readonly float friction;
        private Vector2 rA;
        private Vector2 rB;
        private float normalMass;
        private float tangentMass;
        private float targetNormalVelocity;
        private float normalImpulse;
        private float tangentImpulse;

        public ContactJoint(Geom geomA, Geom geomB, Vector2 normal, Vector2 point, float penetration)
        {
            this.geomA = geomA;
            this.geomB = geomB;
            this.bodyA = geomA.Body;
            this.bodyB = geomB.Body;
            this.normal = normal;
            this.tangent = new Vector2(-normal.Y, normal.X);
            this.point = point;
            this.penetration = penetration;
            this.restitution = (geomA.RestitutionCoefficient + geomB.RestitutionCoefficient) / 2;
            this.friction = (geomA.FrictionCoefficient + geomB.FrictionCoefficient) / 2;
        }

        /// <summary>
        /// The contact as the collision handlers see it: the point on B's surface.
        /// </summary>
        public ContactList ToContactList()
        {
            ContactList contactList = new ContactList();
            contactList.Add(new Contact(point));
            return contactList;
        }

        /// <summary>
        /// Moves the bodies apart until no more than allowedPenetration of overlap is left.
        /// </summary>
        public void CorrectPosition(float allowedPenetration)
        {
            float excess = penetration - allowedPenetration;
            float inverseMassSum = bodyA.InverseMass + bodyB.InverseMass;
            if (excess <= 0 || inverseMassSum == 0)
            {
                return;
            }

            bodyA.position += normal * (excess * bodyA.InverseMass / inverseMassSum);
            bodyB.position -= normal * (excess * bodyB.InverseMass / inverseMassSum);
        }

        /// <summary>
        /// Works out the effective masses and the bounce for this step. Slower approaches than
        /// restingSpeed (what gravity adds in a step or two) do not bounce, so a resting body stays
        /// in touch.
        /// </summary>
        public void Prepare(float restingSpeed)
        {
            rA = point - bodyA.position;
            rB = point - bodyB.position;
            normalMass = EffectiveMass(normal);
            tangentMass = EffectiveMass(tangent);
            float approach = Vector2.Dot(RelativeVelocity(), normal);
            targetNormalVelocity = approach < -restingSpeed ? -restitution * approach : 0;
            normalImpulse = 0;
            tangentImpulse = 0;
        }

        /// <summary>
        /// One pass of the velocity solver: no approach along the normal, friction up to
        /// friction times the normal impulse along the tangent.
        /// </summary>
        public void Solve()
        {
            float impulse = normalMass * (targetNormalVelocity - Vector2.Dot(RelativeVelocity(), normal));
            float total = Math.Max(normalImpulse + impulse, 0);
            ApplyImpulse(normal * (total - normalImpulse));
            normalImpulse = total;

            float maxFriction = friction * normalImpulse;
            impulse = -tangentMass * Vector2.Dot(RelativeVelocity(), tangent);
            total = MathHelper.Clamp(tangentImpulse + impulse, -maxFriction, maxFriction);
            ApplyImpulse(tangent * (total - tangentImpulse));
            tangentImpulse = total;
        }

        private float EffectiveMass(Vector2 direction)
        {
            float crossA = Geometry.Cross(rA, direction);
            float crossB = Geometry.Cross(rB, direction);
            float k = bodyA.InverseMass + bodyB.InverseMass
                + bodyA.InverseInertia * crossA * crossA + bodyB.InverseInertia * crossB * crossB;
            return k > 0 ? 1 / k : 0;
        }

        private Vector2 RelativeVelocity()
        {
            return bodyA.linearVelocity + Geometry.Cross(bodyA.angularVelocity, rA)
                - bodyB.linearVelocity - Geometry.Cross(bodyB.angularVelocity, rB);
        }

        private void ApplyImpulse(Vector2 impulse)
        {
            bodyA.linearVelocity += impulse * bodyA.InverseMass;
            bodyA.angularVelocity += bodyA.InverseInertia * Geometry.Cross(rA, impulse);
            bodyB.linearVelocity -= impulse * bodyB.InverseMass;
            bodyB.angularVelocity -= bodyB.InverseInertia * Geometry.Cross(rB, impulse);
        }
    }
}
