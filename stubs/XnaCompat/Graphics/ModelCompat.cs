// Stands in for XNA 3.1's ModelMesh.IndexBuffer/VertexBuffer and ModelMeshPart.StreamOffset/
// VertexStride/VertexDeclaration/BaseVertex, which MonoGame 3.8.3 lacks. In 3.1 the parts of a mesh
// shared its buffers; in 4.0 each part names them, so the mesh's are those of its first part.
namespace Microsoft.Xna.Framework.Graphics
{
    public static class ModelMeshCompat
    {
        extension(ModelMesh lMesh)
        {
            public IndexBuffer IndexBuffer => lMesh.MeshParts[0].IndexBuffer;

            public VertexBuffer VertexBuffer => lMesh.MeshParts[0].VertexBuffer;
        }

        extension(ModelMeshPart lPart)
        {
            /// <summary>
            /// The part's first vertex is given by BaseVertex, so its stream starts at the buffer's start.
            /// </summary>
            public int StreamOffset => 0;

            public int VertexStride => lPart.VertexBuffer.VertexDeclaration.VertexStride;

            public VertexDeclaration VertexDeclaration => lPart.VertexBuffer.VertexDeclaration;

            public int BaseVertex => lPart.VertexOffset;
        }
    }
}
