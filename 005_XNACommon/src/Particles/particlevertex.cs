/*
 * Describes the per-vertex memory layout for point-sprite particles (three position floats, a
 * size, an RGBA colour and a row/column pair) together with the matching vertex declaration and
 * byte stride.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;



namespace XNACommon.Particles
{
    public struct particlevertex
    {
        const int lnFloatSize = 4;

        public float x;
        public float y;
        public float z;

        public float size;

        public float r;
        public float g;
        public float b;
        public float a;

        public float row;
        public float col;

        public static int SizeInBytes { get { return elementsize; } }

        // !!! IMPORTANT !!!
        // This needs to reflect the declaration
        public static VertexElement[] elements = new VertexElement[]
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(lnFloatSize*3, VertexElementFormat.Single, VertexElementUsage.PointSize, 0),
            new VertexElement(lnFloatSize*4, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
            new VertexElement(lnFloatSize*8, VertexElementFormat.Vector2, VertexElementUsage.Position, 1),
        };
        /// <summary>
        /// 4 bytes times 10 floats gives a 40-byte stride. The last element starts at 32 bytes,
        /// after 12 position bytes, 4 size bytes and 16 colour bytes.
        /// </summary>
        public static int elementsize = sizeof(float) * (3 + 1 + 4 + 2);


    }
}
