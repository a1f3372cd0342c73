using Microsoft.Xna.Framework;

namespace ObmeVia
{
    /// <summary>
    /// Base of every screen controller. A controller registers itself in
    /// ObmeVia.Game.controlListeners when it is created, so the game thinks and draws it every
    /// frame, and leaves that list again when it is disposed.
    /// </summary>
    public class ControlListener
    {
        /// <summary>
        /// The running game, for the controllers built on this class.
        /// </summary>
        protected static ObmeVia Game { get { return ObmeVia.Game; } }

        private bool isDisposed;

        /// <summary>
        /// True once Dispose has run; late callbacks use it to tell that their screen is gone.
        /// </summary>
        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// Adds this controller to the game's listeners.
        /// </summary>
        public ControlListener()
        {
            Game.controlListeners.Add(this);
        }

        /// <summary>
        /// Handles the input and logic of this controller.
        /// </summary>
        /// <param name="scene">The scene being played or shown behind the menus.</param>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public virtual void Think(Scene scene, GameTime gameTime)
        {
        }

        /// <summary>
        /// Draws this controller on top of the scene.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Removes this controller from the game's listeners.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
            Game.controlListeners.Remove(this);
        }
    }
}
