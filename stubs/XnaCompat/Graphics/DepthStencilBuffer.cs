// Stands in for XNA 3.1's DepthStencilBuffer and GraphicsDevice.DepthStencilBuffer, which MonoGame
// 3.8.3 lacks. In 4.0 the depth buffer belongs to the back buffer or to each render target, so the
// device only keeps the buffer it was given.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            Format = format;
        }

        public DepthFormat Format { get; }
    }

    public static class DepthStencilBufferCompat
    {
        static ConditionalWeakTable<GraphicsDevice, DepthStencilBuffer> sBuffers = new ConditionalWeakTable<GraphicsDevice, DepthStencilBuffer>();

        extension(GraphicsDevice lDevice)
        {
            /// <summary>
            /// The buffer last set, else the one of the back buffer.
            /// </summary>
            public DepthStencilBuffer DepthStencilBuffer
            {
                get
                {
                    PresentationParameters lParameters = lDevice.PresentationParameters;
                    return sBuffers.GetValue(lDevice, lKey => new DepthStencilBuffer(lKey, lParameters.BackBufferWidth, lParameters.BackBufferHeight,
                        lParameters.DepthStencilFormat, lParameters.MultiSampleType, lParameters.MultiSampleQuality));
                }
                set { sBuffers.AddOrUpdate(lDevice, value); }
            }
        }
    }
}
