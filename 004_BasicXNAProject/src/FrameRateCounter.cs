using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BasicXNAProject
{
    /// <summary>
    /// Frame rate read-out. It draws with the game font, which Game1 hands it once the render
    /// objects have finished loading.
    /// </summary>
    public class FrameRateCounter
    {
        public SpriteFont spriteFont;
    }
}
