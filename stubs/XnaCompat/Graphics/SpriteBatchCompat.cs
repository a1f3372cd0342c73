// Stands in for XNA 3.1's SpriteBatch.Begin overloads that take SpriteBlendMode and SaveStateMode,
// which MonoGame 3.8.3 lacks.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The 3.1 blend modes of a sprite batch. 3.1 colours are not premultiplied by alpha.
    /// </summary>
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive
    }

    /// <summary>
    /// Whether 3.1 saved the device state at Begin and restored it at End. MonoGame never restores it.
    /// </summary>
    public enum SaveStateMode
    {
        None
    }

    public static class SpriteBatchCompat
    {
        extension(SpriteBatch lBatch)
        {
            public void Begin(SpriteBlendMode blendMode)
            {
                lBatch.Begin(SpriteSortMode.Deferred, ToBlendState(blendMode));
            }

            public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
            {
                lBatch.Begin(sortMode, ToBlendState(blendMode));
            }

            public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
            {
                lBatch.Begin(sortMode, ToBlendState(blendMode), transformMatrix: transformMatrix);
            }
        }

        static BlendState ToBlendState(SpriteBlendMode blendMode)
        {
            switch (blendMode)
            {
                case SpriteBlendMode.AlphaBlend:
                    return BlendState.NonPremultiplied;
                case SpriteBlendMode.Additive:
                    return BlendState.Additive;
                default:
                    return BlendState.Opaque;
            }
        }
    }
}
