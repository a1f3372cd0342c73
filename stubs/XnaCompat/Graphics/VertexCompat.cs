// Stands in for XNA 3.1's vertex members that MonoGame 3.8.3 lacks: GraphicsDevice.VertexDeclaration,
// GraphicsDevice.Vertices[n].SetSource and the static VertexElements of the vertex types.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The vertex streams of a device.
    /// </summary>
    public class VertexStreamCollection
    {
        GraphicsDevice mDevice;

        internal VertexStreamCollection(GraphicsDevice device)
        {
            mDevice = device;
        }

        public VertexStream this[int index] => new VertexStream(mDevice, index);
    }

    public class VertexStream
    {
        GraphicsDevice mDevice;
        int mnIndex;

        internal VertexStream(GraphicsDevice device, int index)
        {
            mDevice = device;
            mnIndex = index;
        }

        /// <summary>
        /// Draws from the buffer starting offsetInBytes into it; the buffer carries its own stride.
        /// </summary>
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            if (mnIndex != 0)
                throw new NotSupportedException("Only vertex stream 0 is supported.");
            mDevice.SetVertexBuffer(vertexBuffer, offsetInBytes / vertexStride);
        }
    }

    public static class GraphicsDeviceVertexCompat
    {
        extension(GraphicsDevice lDevice)
        {
            /// <summary>
            /// 4.0 takes the declaration from the vertex type or buffer that is drawn, so setting it
            /// does nothing.
            /// </summary>
            public VertexDeclaration VertexDeclaration
            {
                set { }
            }

            public VertexStreamCollection Vertices => new VertexStreamCollection(lDevice);
        }
    }

    public static class VertexPositionTextureCompat
    {
        extension(VertexPositionTexture)
        {
            public static VertexElement[] VertexElements => VertexPositionTexture.VertexDeclaration.GetVertexElements();
        }
    }

    public static class VertexPositionColorTextureCompat
    {
        extension(VertexPositionColorTexture)
        {
            public static VertexElement[] VertexElements => VertexPositionColorTexture.VertexDeclaration.GetVertexElements();
        }
    }
}
