/*
 * Shows the instructions screen over the slowly turning menu map and goes back to the main menu on
 * B. Think first runs MenuController's map turn and skips input while the system guide is open.
 * When B is down it plays the select sound, disposes this screen so it leaves the game's
 * listeners, and creates a MainMenuController, which registers itself. Draw opens its own
 * alpha-blended batch for the heading, the instruction lines and the B hint.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace ObmeVia
{
    /// <summary>
    /// Instructions screen. B returns to the main menu.
    /// </summary>
    class HowToPlayController : MenuController
    {
        SpriteFont menuFont;

        /// <summary>
        /// One line of instructions per entry, drawn 45 pixels apart.
        /// </summary>
        static String[] instructions = new String[]
        {
            "Roll the ball from the start to the finish of each map.",
            "Turn the maze with the left stick: gravity turns with it.",
            "Checkpoints: a lost ball comes back to the last one you passed.",
            "Ice walls freeze the ball, fire walls throw it back.",
            "Roll over a switch to open its gate.",
            "Roll over a powerup to pick it up, and press A to use it.",
            "Press START to pause the game."
        };

        public HowToPlayController()
        {
            menuFont = Game.Content.Load<SpriteFont>(@"Font\MenuFont");
        }

        public override void Think(Scene scene, GameTime gameTime)
        {
            base.Think(scene, gameTime);

            if (Guide.IsVisible)
                return;

            GamePadState gamepad = GamePad.GetState(Game.ActivePlayerIndex);

            // B is read as held rather than newly pressed, so the screen closes on the first frame
            // the button is down.
            if (gamepad.IsButtonDown(Buttons.B))
            {
                Game.MenuSelectCue.Play();
                Dispose();
                new MainMenuController();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Game.SpriteBatch.DrawString(menuFont, "How to play", new Vector2(100, 100), Color.Yellow);

            for (int i = 0; i < instructions.Length; i++)
            {
                // Lines start at y 150 and step 45, so the seventh entry (index 6) sits at 420,
                // well above the B hint at 650.
                Game.SpriteBatch.DrawString(menuFont, instructions[i], new Vector2(150, 150 + i * 45), Color.White);
            }

            Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.B], new Vector2(100, 657), Color.White);
            Game.SpriteBatch.DrawString(menuFont, "back to main menu", new Vector2(140, 650), Color.Yellow);
            Game.SpriteBatch.End();
        }
    }
}
