// A small replacement for Farseer Physics 2.x: a polygon outline as a list of points.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// The points of a closed polygon, in order.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(Vector2[] vertices)
            : base(vertices)
        {
        }

        /// <summary>
        /// The centre of area of the polygon.
        /// </summary>
        public Vector2 GetCentroid()
        {
            return Geometry.Centroid(this);
        }

        /// <summary>
        /// Adds points along the edges so that no edge is longer than maxEdgeLength.
        /// </summary>
        public void SubDivideEdges(float maxEdgeLength)
        {
            List<Vector2> divided = new List<Vector2>();
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % Count];
                int pieces = Math.Max(1, (int)Math.Ceiling(Vector2.Distance(a, b) / maxEdgeLength));
                for (int j = 0; j < pieces; j++)
                {
                    divided.Add(Vector2.Lerp(a, b, (float)j / pieces));
                }
            }

            Clear();
            AddRange(divided);
        }

        /// <summary>
        /// Outlines the pixels of a width x height texture whose alpha is not zero, as the convex
        /// hull of their corners in texture pixel units.
        /// </summary>
        public static Vertices CreatePolygon(uint[] data, int width, int height)
        {
            // Only the outer corners of each row's first and last solid pixel can be on the hull.
            List<Vector2> points = new List<Vector2>();
            for (int y = 0; y < height; y++)
            {
                int first = -1;
                int last = -1;
                for (int x = 0; x < width; x++)
                {
                    if ((data[y * width + x] >> 24) != 0)
                    {
                        if (first < 0)
                        {
                            first = x;
                        }

                        last = x;
                    }
                }

                if (first >= 0)
                {
                    points.Add(new Vector2(first, y));
                    points.Add(new Vector2(first, y + 1));
                    points.Add(new Vector2(last + 1, y));
                    points.Add(new Vector2(last + 1, y + 1));
                }
            }

            // Monotone chain: the lower and upper hulls of the points sorted by x, then y.
            points.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
            Vector2[] hull = new Vector2[points.Count * 2];
            int k = 0;
            for (int i = 0; i < points.Count; i++)
            {
                while (k >= 2 && Geometry.Cross(hull[k - 1] - hull[k - 2], points[i] - hull[k - 2]) <= 0)
                {
                    k--;
                }

                hull[k++] = points[i];
            }

            for (int i = points.Count - 2, lower = k + 1; i >= 0; i--)
            {
                while (k >= lower && Geometry.Cross(hull[k - 1] - hull[k - 2], points[i] - hull[k - 2]) <= 0)
                {
                    k--;
                }

                hull[k++] = points[i];
            }

            Vertices vertices = new Vertices();
            for (int i = 0; i < k - 1; i++)
            {
                vertices.Add(hull[i]);
            }

            return vertices;
        }
    }
}
