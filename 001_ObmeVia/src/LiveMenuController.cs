/*
 * Shows the network sessions found by an asynchronous search and lets the active player pick one
 * with the left thumbstick, join it with A, refresh with Y, host with X or go back with B. The
 * constructor loads the fonts, sets presence and starts the first search. The search callback
 * fills sortedSessions and resets the selection; Think moves that selection and Draw highlights
 * the row whose index matches it. Leaving the menu disposes it before the next controller is
 * built, and the callback checks IsDisposed so a late result after the menu has closed is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;



namespace ObmeVia
{
    /// <summary>
    /// Live games menu.  Allows joining other ppls games, or hosting your own.
    /// </summary>
    class LiveMenuController : MenuController
    {
        SpriteFont menuFont = null;
        SpriteFont selectedMenuFont = null;

        /// <summary>
        /// Every input starts locked, so a button or stick still held from the previous menu does
        /// nothing; a lock clears only once the input is seen released, so each press acts once.
        /// </summary>
        bool enterLocked = true;

        bool upLocked = true;
        bool downLocked = true;

        bool yLocked = true;

        bool bLocked = true;
        bool xLocked = true;

        private List<AvailableNetworkSession> sortedSessions = new List<AvailableNetworkSession>();
        /// <summary>
        /// Index into sortedSessions of the highlighted row, or -1 while the list is empty.
        /// </summary>
        private int selectedSession = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public LiveMenuController()
            : base()
        {
            menuFont = Game.Content.Load<SpriteFont>(@"Font\MenuFont");
            selectedMenuFont = Game.Content.Load<SpriteFont>(@"Font\SelectedMenuFont");

            Game.NetworkController.SetPresence(GamerPresenceMode.SinglePlayer, 0);

            FindSessions();
        }

        /// <summary>
        /// Executes a search for sessions that we can join.  Then, asynchronously waits for them to return.
        /// </summary>
        private void FindSessions()
        {
            // A new list is assigned rather than the old one cleared; the callback appends to
            // whichever list is current when results arrive.
            sortedSessions = new List<AvailableNetworkSession>();

            Game.NetworkController.StartAsyncSessionSearch(OnSessionsFound);
        }

        /// <summary>
        /// Called when we have found some live network sessions
        /// </summary>
        void OnSessionsFound(IAsyncResult searchResult)
        {
            // Check to see if this is a belated event from a previous instance of this menu.
            if (this.IsDisposed)
                return;

            AvailableNetworkSessionCollection availableSessions = Game.NetworkController.FinishAsyncSessionSearch(searchResult);
            foreach (AvailableNetworkSession ans in availableSessions)
            {
                sortedSessions.Add(ans);
            }

            // The selection resets to the first session (three found gives 0); none found gives
            // -1, which the join check in Think rejects.
            selectedSession = (sortedSessions.Count < 1 ? -1 : 0);
        }

        /// <summary>
        /// Handles the menu input.
        /// </summary>
        /// <param name="scene">The parent scene</param>
        /// <param name="gameTime">Number of milliseconds that have elapsed since the 
        /// most recent update.</param>
        public override void Think(Scene scene, GameTime gameTime)
        {
            base.Think(scene, gameTime);

            // bail if the guide is vsible
            if (Guide.IsVisible)
            {
                return;
            }

            // get current state
            GamePadState gamePadState = GamePad.GetState(Game.ActivePlayerIndex);

            // Move selection up
            if (gamePadState.ThumbSticks.Left.Y > 0.8f)
            {
                // Acts once per push: the lock is set after moving and cleared only when the stick
                // drops back to 0.8 or below.
                if (!upLocked)
                {
                    Game.MenuNavigateCue.Play();
                    if (selectedSession > 0)
                    {
                        selectedSession--;
                    }
                    else
                    {
                        // Wraps from the top row to the last one; with four sessions the selection
                        // goes from 0 to 3, and with none it becomes -1.
                        selectedSession = sortedSessions.Count - 1;
                    }
                    upLocked = true;
                }
            }
            else
            {
                upLocked = false;
            }

            // Move selection down
            if (gamePadState.ThumbSticks.Left.Y < -0.8f)
            {
                if (!downLocked)
                {
                    Game.MenuNavigateCue.Play();
                    // With no sessions, Count - 1 is -1, so -1 fails this test and wraps to 0, an
                    // index the bounds check on A then rejects.
                    if (selectedSession < sortedSessions.Count - 1)
                    {
                        selectedSession++;
                    }
                    else
                    {
                        selectedSession = 0;
                    }
                    downLocked = true;
                }
            }
            else
            {
                downLocked = false;
            }

            // Join game
            if (gamePadState.IsButtonDown(Buttons.A))
            {
                if (!enterLocked)
                {
                    Game.MenuSelectCue.Play();
                    // Joining needs a real row; -1, or 0 on an empty list, plays the cue but opens
                    // nothing.
                    if (selectedSession > -1 && selectedSession < sortedSessions.Count)
                    {
                        // The menu is disposed before the lobby is built, so the search callback
                        // sees IsDisposed and stops.
                        Dispose();
                        new LobbyController(sortedSessions[selectedSession]);
                    }
                    enterLocked = true;
                }
            }
            else
            {
                enterLocked = false;
            }

            // Refresh search
            if (gamePadState.IsButtonDown(Buttons.Y))
            {
                if (!yLocked)
                {
                    Game.MenuSelectCue.Play();
                    // A refresh is ignored while a search is still pending, so only one search
                    // runs at a time.
                    if (Game.NetworkController.IsSearching == false)
                    {
                        FindSessions();
                    }
                    yLocked = true;
                }
            }
            else
            {
                yLocked = false;
            }

            // Main menu
            if (gamePadState.IsButtonDown(Buttons.B))
            {
                if (!bLocked)
                {
                    Game.MenuSelectCue.Play();
                    Dispose();
                    // Ends any pending search, since this menu will no longer consume its result.
                    Game.NetworkController.AbortFind();
                    new MainMenuController();
                }
            }
            else
            {
                bLocked = false;
            }

            // Host game
            if (gamePadState.IsButtonDown(Buttons.X))
            {
                if (!xLocked)
                {
                    Game.MenuSelectCue.Play();

                    Dispose();
                    Game.NetworkController.AbortFind();
                    // Passing null instead of a found session is the only difference from the join
                    // path.
                    new LobbyController(null);
                }
            }
            else
            {
                xLocked = false;
            }
        }

        /// <summary>
        /// Draws the list of available games and the control mappings.
        /// </summary>
        /// <param name="gameTime">Number of milliseconds that have elapsed since the 
        /// most recent update.</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // Draw text
            Game.SpriteBatch.DrawString(menuFont, "Available games:", new Vector2(100, 100), Color.Yellow);

            // While searching, the session list is replaced by a single status line.
            if (Game.NetworkController.IsSearching == true)
            {
                Game.SpriteBatch.DrawString(menuFont, "Searching...", new Vector2(150, 150), Color.White);
            }
            else
            {
                // Show available games
                if (sortedSessions.Count < 1)
                {
                    Game.SpriteBatch.DrawString(menuFont, "No sessions found...", new Vector2(150, 150), Color.White);
                }

                Vector2 pos = new Vector2(150, 150);
                foreach (AvailableNetworkSession ans in sortedSessions)
                {
                    // The row index comes from the y position: rows start at 150 and step by 50,
                    // so pos.Y of 250 gives (250 - 150) / 50 = 2, matched against selectedSession
                    // below.
                    int index = (((int)pos.Y) - 150) / 50;

                    // determine netwwork quality
                    Color ping = Color.Red;
                    // The name colour follows the average round trip: under 100 ms green, 100 to
                    // 499 ms yellow, 500 ms or more red; 320 ms gives yellow.
                    if (ans.QualityOfService.AverageRoundtripTime.TotalMilliseconds < 100)
                    {
                        ping = Color.Green;
                    }
                    else if (ans.QualityOfService.AverageRoundtripTime.TotalMilliseconds < 500)
                    {
                        ping = Color.Yellow;
                    }

                    // highlight selected session
                    if (index == selectedSession)
                    {
                        // The selected row shows the A button icon in a 48 by 48 box at the row
                        // start and shifts its gamertag 50 pixels right in the selected font.
                        Rectangle padRect = new Rectangle((int)pos.X, (int)pos.Y, 48, 48);
                        Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.A], padRect, Color.White);
                        Game.SpriteBatch.DrawString(selectedMenuFont, ans.HostGamertag, pos + new Vector2(50, 0), ping);
                    }
                    else
                    {
                        Game.SpriteBatch.DrawString(menuFont, ans.HostGamertag, pos, ping);
                    }
                    pos.Y += 50;

                    // Drawing stops once y passes 600, so at most ten rows (y 150 to 600) appear;
                    // sessions beyond them stay in the list and can still be selected.
                    if (pos.Y > 600)
                    {
                        break;
                    }
                }
            }

            // Show control mappings
            Color searchColor = Game.NetworkController.IsSearching == true ? Color.Gray : Color.White;
            // The Y icon and its label are greyed while searching, because Think ignores a refresh
            // then.
            Color refreshColor = Game.NetworkController.IsSearching == true ? Color.Gray : Color.Yellow;

            int screenWidth = Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            int hostX = 100;
            int backX = screenWidth - 390;
            // The refresh prompt sits midway between the host and back prompts; at a back buffer
            // 1280 wide, backX is 890 and refreshX is (100 + 890) / 2 = 495.
            int refreshX = (hostX + backX) / 2;

            // Icons are drawn at y 657 and their labels 40 pixels to the right at y 653.
            Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.X], new Vector2(hostX, 657), Color.White);
            Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.Y], new Vector2(refreshX, 657), searchColor);
            Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.B], new Vector2(backX, 657), Color.White);

            Game.SpriteBatch.DrawString(menuFont, "host new game", new Vector2(hostX + 40, 653), Color.Yellow);
            Game.SpriteBatch.DrawString(menuFont, "refersh list", new Vector2(refreshX + 40, 653), refreshColor);
            Game.SpriteBatch.DrawString(menuFont, "back to main menu", new Vector2(backX + 40, 653), Color.Yellow);

            Game.SpriteBatch.End();
        }
    }
}
