// Stands in for XNA 3.1's Effect.Begin/End/CommitChanges and EffectPass.Begin/End, which
// MonoGame 3.8.3 lacks: a 4.0 pass is applied with Apply().
namespace Microsoft.Xna.Framework.Graphics
{
    public static class EffectCompat
    {
        // The pass begun last and not yet ended; CommitChanges applies it again.
        static EffectPass sCurrentPass;

        extension(Effect lEffect)
        {
            public void Begin()
            {
            }

            public void End()
            {
            }

            /// <summary>
            /// Sends parameters set inside a pass of this effect to the device.
            /// </summary>
            public void CommitChanges()
            {
                foreach (EffectTechnique lTechnique in lEffect.Techniques)
                {
                    foreach (EffectPass lPass in lTechnique.Passes)
                    {
                        if (lPass == sCurrentPass)
                            lPass.Apply();
                    }
                }
            }
        }

        extension(EffectPass lPass)
        {
            public void Begin()
            {
                lPass.Apply();
                sCurrentPass = lPass;
            }

            public void End()
            {
                sCurrentPass = null;
            }
        }
    }
}
