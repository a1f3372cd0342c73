/*
 * Runs the main menu screen. Each Think reads the active player's gamepad, moves a cursor over a
 * fixed list of entries with the left stick, and acts on the highlighted entry when A is pressed.
 * Draw renders the list, a button icon beside the cursor entry and a credits block through the
 * shared SpriteBatch. Navigation works by adding to and subtracting from the active entry's enum
 * value, so the enum order is the on-screen order. The purchase entry exists only in trial mode:
 * navigation skips it and Draw hides it otherwise.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace ObmeVia
{
    class MainMenuController : MenuController
    {
        // Fonts
        private SpriteFont menuFont;
        private SpriteFont selectedMenuFont;

        // All the actions a menu item can trigger.
        private enum MenuItems
        {
            /// <summary>
            /// Order matters: Think steps through these by incrementing and decrementing, and BuyMe
            /// must stay last because both wrap rules treat it as the end of the trial-mode list.
            /// </summary>
            SinglePlayer, MultiPlayer, HelpAndOptions, HowToPlay, ReturnToArcade, BuyMe
        }

        /// <summary>
        /// One menu entry: the action it triggers, its label, and the top-left point where its
        /// label, or its button icon when selected, is drawn.
        /// </summary>
        private struct MenuItem
        {
            public MenuItems itemID;
            public String title;
            public Vector2 position;
        }

        // Menu itself
        private MenuItem[] menu = new MenuItem[6];

        // Active menu item
        MenuItems activeMenuItem;

        // Lokcs
        private bool enterLocked = true;
        /// <summary>
        /// The stick locks start set, like the A lock, so a stick already pushed when the screen
        /// opens moves nothing until it is let go. Each lock clears only while the stick is back
        /// inside the ±0.8 band, which gives one cursor step per push.
        /// </summary>
        private bool upLocked = true;
        private bool downLocked = true;

        // Constructor
        public MainMenuController()
        {
            // Load fonts
            menuFont = Game.Content.Load<SpriteFont>("Font\\MenuFont");
            selectedMenuFont = Game.Content.Load<SpriteFont>("Font\\SelectedMenuFont");

            // Set up menu
            menu[0].itemID = MenuItems.SinglePlayer;
            menu[1].itemID = MenuItems.MultiPlayer;
            menu[2].itemID = MenuItems.HelpAndOptions;
            menu[3].itemID = MenuItems.HowToPlay;
            menu[4].itemID = MenuItems.ReturnToArcade;
            menu[5].itemID = MenuItems.BuyMe;

            menu[0].title = "Single player";
            menu[1].title = "Xbox LIVE";
            menu[2].title = "Options";
            menu[3].title = "How to play";
            menu[4].title = "Return to Game Library";
            menu[5].title = "Buy the full version";

            menu[0].position = new Vector2(150, 150);
            menu[1].position = new Vector2(150, 200);
            menu[2].position = new Vector2(150, 250);
            menu[3].position = new Vector2(150, 300);
            menu[4].position = new Vector2(150, 350);
            menu[5].position = new Vector2(150, 450);

            // Set presence (doesn't care about ActivePlayer, this is a general setting)
            Game.NetworkController.SetPresence(GamerPresenceMode.AtMenu, 0);
        }

        public override void Think(Scene scene, GameTime gameTime)
        {
            base.Think(scene, gameTime);

            // While the guide overlay is up, the pad is not read at all, so the locks keep their
            // state and nothing moves or fires underneath it.
            if (Guide.IsVisible)
            {
                return;
            }

            GamePadState state = GamePad.GetState(Game.ActivePlayerIndex);

            // Move the menu cursor
            if (state.ThumbSticks.Left.Y > 0.8f)
            {
                if (!upLocked)
                {
                    Game.MenuNavigateCue.Play();

                    // Wraps from the first entry to the last one shown: BuyMe in trial mode,
                    // otherwise ReturnToArcade, so the hidden purchase entry never becomes active.
                    if (activeMenuItem > 0)
                    {
                        activeMenuItem--;
                    }
                    else
                    {
                        // "Buy the full version" is not available on the full version :)
                        activeMenuItem = Guide.IsTrialMode ? MenuItems.BuyMe : MenuItems.ReturnToArcade;
                    }

                    upLocked = true;
                }
            }
            else
            {
                upLocked = false;
            }

            if (state.ThumbSticks.Left.Y < -0.8f)
            {
                if (!downLocked)
                {
                    Game.MenuNavigateCue.Play();

                    // "Buy the full version" is not available on the full version :)
                    if (activeMenuItem < (Guide.IsTrialMode ? MenuItems.BuyMe : MenuItems.ReturnToArcade))
                    {
                        
                        activeMenuItem++;
                    }
                    else
                    {
                        // From the last visible entry the cursor wraps to the first. For example,
                        // in the full version a down push at ReturnToArcade (4) gives SinglePlayer
                        // (0), while in trial mode it first steps on to BuyMe (5).
                        activeMenuItem = MenuItems.SinglePlayer;
                    }

                    downLocked = true;
                }
            }
            else
            {
                downLocked = false;
            }

            // Selection fires once a press, and only after A has been seen released at least once
            // since this screen opened.
            if (state.IsButtonDown(Buttons.A))
            {
                if (!enterLocked)
                {
                    SelectMenuItem();
                    enterLocked = true;
                }
            }
            else
            {
                enterLocked = false;
            }
        }

        /// <summary>
        /// The select cue plays before the switch, so it sounds even when nothing else happens, as
        /// with the online entry while that service is unavailable.
        /// </summary>
        private void SelectMenuItem()
        {
            Game.MenuSelectCue.Play();

            switch (activeMenuItem)
            {
                case MenuItems.SinglePlayer:
                    
                    // Each screen change disposes this controller before constructing the next
                    // one, and the new object is not stored or used here after construction.
                    Dispose();
                    new SinglePlayerMenuController();
                    break;

                case MenuItems.MultiPlayer:

                    // Xbox LIVE is only available if the user is signed in
                    if (NetworkController.IsLiveAvailable)
                    {
                        Dispose();
                        new LiveMenuController();
                    }
                    break;

                case MenuItems.HelpAndOptions:
                    
                    Dispose();
                    new OptionsMenuController();
                    break;

                case MenuItems.HowToPlay:
                    
                    Dispose();
                    new HowToPlayController();
                    break;

                case MenuItems.ReturnToArcade:

                    Game.QuitGame();
                    break;

                case MenuItems.BuyMe:

                    // Only reachable in trial mode, since navigation never lands on this entry
                    // otherwise.
                    Guide.ShowMarketplace(Game.ActivePlayerIndex);
                    break;
            }
        }

        /// <summary>
        /// Opens and closes its own SpriteBatch pair, so the caller must not already have the batch
        /// begun.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // Title
            Game.SpriteBatch.DrawString(
                menuFont,
                "Main menu",
                new Vector2(100, 100),
                Color.Yellow
                );

            // Menu items
            foreach (MenuItem item in menu)
            {
                // Don't draw "buy me" if it's the full version :)
                if (item.itemID != MenuItems.BuyMe || Guide.IsTrialMode)
                {
                    // Choose color
                    Color color;
                    // The online entry is grayed while the service is unavailable, matching
                    // SelectMenuItem's refusal in that case; it can still be highlighted.
                    if (item.itemID == MenuItems.MultiPlayer && !NetworkController.IsLiveAvailable)
                    {
                        color = Color.Gray;
                    }
                    else
                    {
                        color = Color.White;
                    }

                    // The highlighted entry gets a 48x48 A-button icon at its position, and its
                    // label, in the selected font, moves 50 units right to sit beside the icon.
                    if (activeMenuItem == item.itemID)
                    {
                        // Draw button image
                        Rectangle pos = new Rectangle(
                            (int)item.position.X,
                            (int)item.position.Y,
                            48, 48);
                        Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.A], pos, color);

                        // Draw selected menu item
                        Game.SpriteBatch.DrawString(
                            selectedMenuFont,
                            item.title,
                            item.position + new Vector2(50, 0),
                            color
                            );
                    }
                    else
                    {
                        // Draw non-selected menu item
                        Game.SpriteBatch.DrawString(
                            menuFont,
                            item.title,
                            item.position,
                            color
                            );
                    }
                }
            }

            // Design and programming
            int x = Game.GraphicsDevice.PresentationParameters.BackBufferWidth - 430;

            // The credits block is anchored 430 units left of the back buffer's right edge, so x =
            // 850 on a 1280-wide buffer. Its lines are stacked every 50 units from y = 450.
            Game.SpriteBatch.DrawString(
                menuFont,
                "Design and programming:",
                new Vector2(x, 450),
                Color.Yellow
                );
            Game.SpriteBatch.DrawString(
                menuFont,
                "Gabor Lantos",
                new Vector2(x, 500),
                Color.Yellow
                );

            Game.SpriteBatch.DrawString(
                menuFont,
                "Design and testing:",
                new Vector2(x, 550),
                Color.Yellow
                );
            Game.SpriteBatch.DrawString(
                menuFont,
                "Mark Fenyo",
                new Vector2(x, 600),
                Color.Yellow
                );

            Game.SpriteBatch.End();
        }
    }
}
