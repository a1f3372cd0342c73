using Microsoft.Xna.Framework;

namespace ObmeVia
{
    /// <summary>
    /// Base of the menu screens. The menu background map is shown behind every menu, and it
    /// turns slowly so that the ball rolls around in it.
    /// </summary>
    public class MenuController : ControlListener
    {
        /// <summary>
        /// Stick deflection applied to the menu map every frame. Scene.Rotate turns 1 radian per
        /// 500 ms at full deflection, so 0.05 is a full turn in about a minute.
        /// </summary>
        private const float menuMapRotationSpeed = 0.05f;

        /// <summary>
        /// Brings up the menu background map, unless it is already shown.
        /// </summary>
        public MenuController()
        {
            Game.LoadMenuMap();
        }

        /// <summary>
        /// Turns the menu map.
        /// </summary>
        public override void Think(Scene scene, GameTime gameTime)
        {
            base.Think(scene, gameTime);

            scene.Rotate(menuMapRotationSpeed, gameTime);
        }
    }
}
