// Stands in for XNA 3.1's ResolveTexture2D and GraphicsDevice.ResolveBackBuffer, which MonoGame
// 3.8.3 lacks: the back buffer is read back and written into the texture.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A texture that receives a copy of the back buffer.
    /// </summary>
    public class ResolveTexture2D : Texture2D
    {
        internal Color[] mData;

        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels != 1, format)
        {
            mData = new Color[width * height];
        }
    }

    public static class ResolveBackBufferCompat
    {
        extension(GraphicsDevice lDevice)
        {
            public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
            {
                lDevice.GetBackBufferData(new Rectangle(0, 0, resolveTarget.Width, resolveTarget.Height), resolveTarget.mData, 0, resolveTarget.mData.Length);
                resolveTarget.SetData(resolveTarget.mData);
            }
        }
    }
}
