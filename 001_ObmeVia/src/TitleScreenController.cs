using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace ObmeVia
{
    /// <summary>
    /// Controls the title screen.
    /// </summary>
    public class TitleScreenController : MenuController
    {
        /// <summary>
        /// The string that is rendered for the user to see.
        /// </summary>
        private static string titleText = "Press START to begin.";

        /// <summary>
        /// Display when the user cannot continue playing the game due to not being signed in.
        /// </summary>
        private static string signInText = "You need to sign in to play the game!";

        /// <summary>
        /// The font that will be used for the text.
        /// </summary>
        private SpriteFont titleFont;

        /// <summary>
        /// The time left to show the text that tells the user that the user needs to be signed in to continue.
        /// </summary>
        private int signInTextTime;

        /// <summary>
        /// Initialize the all the states of the UI.
        /// </summary>
        public TitleScreenController() : base()
        {
            // Load the font.
            titleFont = Game.Content.Load<SpriteFont>("Font\\TitleFont");

            // We are now in the menu so set room presence.
            Game.NetworkController.SetPresence(GamerPresenceMode.AtMenu, 0);
        }

        /// <summary>
        /// Process main logic for this entity.
        /// </summary>
        /// <param name="scene">The rootscene for this space.</param>
        /// <param name="gameTime">Provides a snapshot of timing values</param>
        public override void Think(Scene scene, GameTime gameTime)
        {
            base.Think(scene, gameTime);

            // Get out of thinking if the guide is visible.
            if (Guide.IsVisible == true)
            {
                // While the guide is open, the sign-in timer is frozen and no input or invite is
                // handled.
                return;
            }

            // Lower the signin text time down but narrow it to positive only.
            if (signInTextTime > 0)
            {
                signInTextTime -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                // The timer is clamped at zero because the sign-in branch below only triggers when
                // the timer is exactly zero. Without the clamp, a negative value would block that
                // message for good.
                signInTextTime = System.Math.Max(signInTextTime, 0);
            }

            // Get the states for each player.
            GamePadState[] gamePads = new GamePadState[4];
            gamePads[0] = Microsoft.Xna.Framework.Input.GamePad.GetState(PlayerIndex.One);
            gamePads[1] = Microsoft.Xna.Framework.Input.GamePad.GetState(PlayerIndex.Two);
            gamePads[2] = Microsoft.Xna.Framework.Input.GamePad.GetState(PlayerIndex.Three);
            gamePads[3] = Microsoft.Xna.Framework.Input.GamePad.GetState(PlayerIndex.Four);
            bool startMenu = false;

            // Join a game if an invite is made and this is relevant.
            if(Game.NetworkController.HasPendingInvite == true)
            {
                // An invite sets the active player but does not return. A Start press checked
                // afterwards on any pad overrides the player index.
                Game.ActivePlayerIndex = Game.NetworkController.InvitedPlayerIndex;
                startMenu = true;
            }

            // Go to the main menu if the start button is pressed.
            if (gamePads[0].Buttons.Start == ButtonState.Pressed)
            {
                // Pads are checked in order from One to Four. When several pads press Start in the
                // same frame, the lowest index wins.
                Game.ActivePlayerIndex = PlayerIndex.One;
                startMenu = true;
            }
            else if (gamePads[1].Buttons.Start == ButtonState.Pressed)
            {
                Game.ActivePlayerIndex = PlayerIndex.Two;
                startMenu = true;
            }
            else if (gamePads[2].Buttons.Start == ButtonState.Pressed)
            {
                Game.ActivePlayerIndex = PlayerIndex.Three;
                startMenu = true;
            }
            else if (gamePads[3].Buttons.Start == ButtonState.Pressed)
            {
                Game.ActivePlayerIndex = PlayerIndex.Four;
                startMenu = true;
            }

            // Leaving the title screen requires a non-null LocalPlayerOffline. Without it, the
            // request falls through to the sign-in message.
            if (startMenu == true && NetworkController.LocalPlayerOffline != null)
            {
                Game.InitializeLocalPlayerAnimationRender();
                Game.ChangeLocalPlayerAvatarAnimation();

                Game.MenuSelectCue.Play();
                // Dispose runs before the main menu is created, so this screen is gone before the
                // next one starts.
                Dispose();
                new MainMenuController();

                // Load the player settings.
                Game.PlayerSettings.Load();
            }
            else if (startMenu == true && signInTextTime == 0)
            {
                // Let the player know they need to be signed in to play.
                signInTextTime = 3000;
                Game.ThunderCue.Play();
            }
        }

        /// <summary>
        /// Draws the title or sign-in text.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Store the dimension variables to calculate the position on screen.
            PresentationParameters pp = Game.GraphicsDevice.PresentationParameters;
            Vector2 titleSize = titleFont.MeasureString(titleText);
            // The text is centred on the back buffer and then raised 100 pixels. For example, a
            // 1280x720 buffer with text 400x40 gives a position of 440, 240.
            Vector2 titlePosition = new Vector2(pp.BackBufferWidth / 2 - titleSize.X / 2, pp.BackBufferHeight / 2 - titleSize.Y / 2 - 100);
            Vector2 signInSize = titleFont.MeasureString(signInText);
            // The sign-in text uses the same centring rule. It is measured separately because it
            // is a different string with a different width.
            Vector2 signInPosition = new Vector2(pp.BackBufferWidth / 2 - signInSize.X / 2, pp.BackBufferHeight / 2 - signInSize.Y / 2 - 100);

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            if (signInTextTime > 0)
            {
                Game.SpriteBatch.DrawString(titleFont, signInText, signInPosition, Color.Yellow);
            }
            else
            {
                Game.SpriteBatch.DrawString(titleFont, titleText, titlePosition, Color.Yellow);
            }

            Game.SpriteBatch.End();
        }
    }
}
