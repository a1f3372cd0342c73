// Stands in for XNA 3.1's GraphicsDevice.RenderState, which MonoGame 3.8.3 lacks. Each setter
// changes one value of the device's current 4.0 state object and assigns the result.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Each property here can only be set, unlike XNA 3.1's RenderState, where each can also be
    /// read.
    /// </summary>
    public class RenderState
    {
        GraphicsDevice mDevice;
        // State objects are made once per combination and reused.
        Dictionary<(Blend, Blend, BlendFunction), BlendState> mBlendStates = new Dictionary<(Blend, Blend, BlendFunction), BlendState>();
        Dictionary<(bool, bool), DepthStencilState> mDepthStencilStates = new Dictionary<(bool, bool), DepthStencilState>();
        Dictionary<CullMode, RasterizerState> mRasterizerStates = new Dictionary<CullMode, RasterizerState>();

        internal RenderState(GraphicsDevice device)
        {
            mDevice = device;
        }

        /// <summary>
        /// Off draws opaque; on blends with the current source, destination and function.
        /// </summary>
        public bool AlphaBlendEnable
        {
            set
            {
                // Off replaces the factors with One and Zero and on does nothing, so after off
                // then on this stub stays opaque until the factors are set again, and factors set
                // while off apply at once; XNA 3.1 keeps the factors apart from the switch.
                if (!value)
                    SetBlend(Blend.One, Blend.Zero, BlendFunction.Add);
            }
        }

        public Blend SourceBlend
        {
            set { SetBlend(value, mDevice.BlendState.ColorDestinationBlend, mDevice.BlendState.ColorBlendFunction); }
        }

        public Blend DestinationBlend
        {
            set { SetBlend(mDevice.BlendState.ColorSourceBlend, value, mDevice.BlendState.ColorBlendFunction); }
        }

        public BlendFunction BlendFunction
        {
            set { SetBlend(mDevice.BlendState.ColorSourceBlend, mDevice.BlendState.ColorDestinationBlend, value); }
        }

        public bool DepthBufferEnable
        {
            set { SetDepth(value, mDevice.DepthStencilState.DepthBufferWriteEnable); }
        }

        public bool DepthBufferWriteEnable
        {
            set { SetDepth(mDevice.DepthStencilState.DepthBufferEnable, value); }
        }

        public CullMode CullMode
        {
            set
            {
                if (!mRasterizerStates.TryGetValue(value, out RasterizerState lState))
                {
                    lState = new RasterizerState { CullMode = value };
                    mRasterizerStates.Add(value, lState);
                }
                mDevice.RasterizerState = lState;
            }
        }

        // 3.1 blends alpha with the same factors as colour unless told otherwise.
        void SetBlend(Blend source, Blend destination, BlendFunction function)
        {
            if (!mBlendStates.TryGetValue((source, destination, function), out BlendState lState))
            {
                lState = new BlendState
                {
                    ColorSourceBlend = source,
                    AlphaSourceBlend = source,
                    ColorDestinationBlend = destination,
                    AlphaDestinationBlend = destination,
                    ColorBlendFunction = function,
                    AlphaBlendFunction = function
                };
                mBlendStates.Add((source, destination, function), lState);
            }
            mDevice.BlendState = lState;
        }

        void SetDepth(bool enable, bool writeEnable)
        {
            if (!mDepthStencilStates.TryGetValue((enable, writeEnable), out DepthStencilState lState))
            {
                lState = new DepthStencilState { DepthBufferEnable = enable, DepthBufferWriteEnable = writeEnable };
                mDepthStencilStates.Add((enable, writeEnable), lState);
            }
            mDevice.DepthStencilState = lState;
        }
    }

    public static class GraphicsDeviceRenderStateCompat
    {
        static ConditionalWeakTable<GraphicsDevice, RenderState> sRenderStates = new ConditionalWeakTable<GraphicsDevice, RenderState>();

        extension(GraphicsDevice lDevice)
        {
            public RenderState RenderState => sRenderStates.GetValue(lDevice, lKey => new RenderState(lKey));
        }
    }
}
