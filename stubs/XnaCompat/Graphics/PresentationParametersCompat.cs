// Stands in for XNA 3.1's PresentationParameters.MultiSampleType/MultiSampleQuality and the
// MultiSampleType enum, which MonoGame 3.8.3 lacks; the type is the 4.0 MultiSampleCount.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Samples per pixel; the value is the sample count.
    /// </summary>
    public enum MultiSampleType
    {
        None = 0,
        FourSamples = 4
    }

    public static class PresentationParametersCompat
    {
        // MonoGame chooses the quality level itself; the value set is only kept.
        static ConditionalWeakTable<PresentationParameters, StrongBox<int>> sQualities = new ConditionalWeakTable<PresentationParameters, StrongBox<int>>();

        extension(PresentationParameters lParameters)
        {
            public MultiSampleType MultiSampleType
            {
                get { return (MultiSampleType)lParameters.MultiSampleCount; }
                set { lParameters.MultiSampleCount = (int)value; }
            }

            public int MultiSampleQuality
            {
                get { return sQualities.GetValue(lParameters, lKey => new StrongBox<int>()).Value; }
                set { sQualities.GetValue(lParameters, lKey => new StrongBox<int>()).Value = value; }
            }
        }
    }
}
