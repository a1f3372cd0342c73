// Stands in for XNA 3.1's Color.TransparentBlack and Color.TransparentWhite, which MonoGame 3.8.3
// lacks.
namespace Microsoft.Xna.Framework
{
    public static class ColorCompat
    {
        extension(Color)
        {
            public static Color TransparentBlack => new Color(0, 0, 0, 0);

            public static Color TransparentWhite => new Color(255, 255, 255, 0);
        }
    }
}
