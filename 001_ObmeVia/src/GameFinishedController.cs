using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace ObmeVia
{
    /// <summary>
    /// Shown after the last map of the rotation in single player: the time the whole run took.
    /// B returns to the main menu.
    /// </summary>
    class GameFinishedController : MenuController
    {
        SpriteFont menuFont;
        SpriteFont titleFont;

        /// <summary>
        /// The game clock keeps running behind the menus, so the total is taken when the last map
        /// is finished, which is when this screen is created.
        /// </summary>
        int totalTime;

        public GameFinishedController()
        {
            menuFont = Game.Content.Load<SpriteFont>(@"Font\MenuFont");
            titleFont = Game.Content.Load<SpriteFont>(@"Font\TitleFont");

            totalTime = Game.GameDuration;
        }

        public override void Think(Scene scene, GameTime gameTime)
        {
            base.Think(scene, gameTime);

            if (Guide.IsVisible)
                return;

            GamePadState gamepad = GamePad.GetState(Game.ActivePlayerIndex);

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

            PresentationParameters pp = Game.GraphicsDevice.PresentationParameters;
            String title = "Congratulations!";
            String text = "You finished every map in " + ObmeVia.ConvertTimeToString(totalTime);
            Vector2 titleSize = titleFont.MeasureString(title);
            Vector2 textSize = menuFont.MeasureString(text);

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Game.SpriteBatch.DrawString(titleFont, title, new Vector2(pp.BackBufferWidth / 2 - titleSize.X / 2, 250), Color.Yellow);
            Game.SpriteBatch.DrawString(menuFont, text, new Vector2(pp.BackBufferWidth / 2 - textSize.X / 2, 330), Color.White);

            Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.B], new Vector2(100, 657), Color.White);
            Game.SpriteBatch.DrawString(menuFont, "back to main menu", new Vector2(140, 650), Color.Yellow);
            Game.SpriteBatch.End();
        }
    }
}
