// Stands in for XNA 3.1's GraphicsDevice.SetRenderTarget(int, RenderTarget2D) and
// RenderTarget2D.GetTexture(), which MonoGame 3.8.3 lacks.
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public static class RenderTargetCompat
    {
        // The texture each target resolves into, as 3.1 kept it apart from the target itself.
        static ConditionalWeakTable<RenderTarget2D, ResolveTexture2D> sTextures = new ConditionalWeakTable<RenderTarget2D, ResolveTexture2D>();

        extension(GraphicsDevice lDevice)
        {
            /// <summary>
            /// Draws into the target from now on; null draws into the back buffer again.
            /// </summary>
            public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
            {
                if (renderTargetIndex != 0)
                    throw new NotSupportedException("Only render target 0 is supported.");
                lDevice.SetRenderTarget(renderTarget);
            }
        }

        extension(RenderTarget2D lTarget)
        {
            /// <summary>
            /// Copies what was drawn into the target to its texture and returns that texture, which
            /// may then be drawn into the target again.
            /// </summary>
            public Texture2D GetTexture()
            {
                ResolveTexture2D lTexture = sTextures.GetValue(lTarget, lKey => new ResolveTexture2D(lKey.GraphicsDevice, lKey.Width, lKey.Height, 1, lKey.Format));
                lTarget.GetData(lTexture.mData);
                lTexture.SetData(lTexture.mData);
                return lTexture;
            }
        }
    }
}
