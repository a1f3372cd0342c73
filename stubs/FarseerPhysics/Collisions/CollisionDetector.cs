// A small replacement for Farseer Physics 2.x: finds where a circle overlaps another shape.
using System;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// Circle against polygon and circle against circle. Polygon pairs are not tested: only the
    /// circles move in the callers.
    /// </summary>
    internal static class CollisionDetector
    {
        /// <summary>
        /// The contact of two overlapping shapes, or null when they do not overlap.
        /// </summary>
        public static ContactJoint Collide(Geom a, Geom b)
        {
            a.UpdateWorldPose();
            b.UpdateWorldPose();
            if (a.boundsMax.X <= b.boundsMin.X || b.boundsMax.X <= a.boundsMin.X
                || a.boundsMax.Y <= b.boundsMin.Y || b.boundsMax.Y <= a.boundsMin.Y)
            {
                return null;
            }

            if (a.isCircle && b.isCircle)
            {
                return CircleCircle(a, b);
            }

            if (a.isCircle)
            {
                return CirclePolygon(a, b);
            }

            if (b.isCircle)
            {
                return CirclePolygon(b, a);
            }

            // Two polygons never produce a contact in this stub, unlike Farseer Physics, which
            // tests polygon pairs against each other.
            return null;
        }

        private static ContactJoint CircleCircle(Geom circle, Geom other)
        {
            Vector2 apart = circle.worldCenter - other.worldCenter;
            float distance = apart.Length();
            if (distance >= circle.radius + other.radius)
            {
                return null;
            }

            Vector2 normal = distance > 1e-6f ? apart / distance : -Vector2.UnitY;
            return new ContactJoint(circle, other, normal, other.worldCenter + normal * other.radius, circle.radius + other.radius - distance);
        }

        private static ContactJoint CirclePolygon(Geom circle, Geom polygon)
        {
            Vector2 center = circle.worldCenter;
            Vector2[] vertices = polygon.worldVertices;
            Vector2 closest = center;
            float closestDistanceSquared = float.MaxValue;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2 point = Geometry.ClosestPointOnSegment(vertices[i], vertices[(i + 1) % vertices.Length], center);
                float distanceSquared = Vector2.DistanceSquared(point, center);
                if (distanceSquared < closestDistanceSquared)
                {
                    closestDistanceSquared = distanceSquared;
                    closest = point;
                }
            }

            bool inside = Geometry.Contains(vertices, center);
            float distance = (float)Math.Sqrt(closestDistanceSquared);
            if (!inside && distance >= circle.radius)
            {
                return null;
            }

            // The normal points out of the polygon towards the circle.
            Vector2 normal;
            if (distance > 1e-6f)
            {
                normal = (inside ? closest - center : center - closest) / distance;
            }
            else
            {
                normal = center - Geometry.Centroid(vertices);
                normal = normal == Vector2.Zero ? -Vector2.UnitY : Vector2.Normalize(normal);
            }

            return new ContactJoint(circle, polygon, normal, closest, inside ? circle.radius + distance : circle.radius - distance);
        }
    }
}
