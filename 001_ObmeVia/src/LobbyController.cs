/*
 * Runs the lobby screen for a LIVE network session: it lists the gamers, lets the host pick race
 * settings and starts or ends matches. The constructor picks one of four modes. A session that is
 * already active means post-match statistics. A pending invite is joined at once. A null session
 * starts hosting, and any other session is joined. Hosting and joining set the shared networking
 * flag, and their completion callbacks fill in the initial selection and race settings before
 * clearing it. On each call, Think falls back to the LIVE menu when no session exists and nothing
 * is pending, drives presence, match start and end, and reads the gamepad through lock flags. Draw
 * renders the same state: busy text, the player list with settings, and control hints.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace ObmeVia
{
    class LobbyController : MenuController
    {
        /// <summary>
        /// The normal font is for entries; the selected font is for the highlighted entry and its
        /// timer.
        /// </summary>
        SpriteFont menuFont, selectedMenuFont;
        /// <summary>
        /// Gamertag of the highlighted entry, kept by name rather than index so it survives players
        /// joining or leaving; FindPlayer maps it back to an index and returns -1 when that gamer
        /// is gone or nothing is selected yet.
        /// </summary>
        string selectedPlayer;
        Texture2D readyFlag;
        Texture2D voiceTalking;
        Texture2D voiceSilent;
        Texture2D voiceMuted;
        /// <summary>
        /// True while a host or join operation is pending; it blocks leaving (B), ready toggling
        /// (X) and automatic game start, and makes Draw show the Hosting/Joining text.
        /// </summary>
        bool networking;
        /// <summary>
        /// Used only by Draw, to choose between the Hosting... and Joining... busy text.
        /// </summary>
        bool host;

        /// <summary>
        /// True when the screen opens on an already active session, i.e. after a match; it shows
        /// results instead of ready flags and settings, and suppresses automatic game start until X
        /// clears it.
        /// </summary>
        bool endGameStat = false;

        // lock the controls
        // prevents controls to repeat when holding buttons
        bool enterLocked = true;
        /// <summary>
        /// All locks start set, so a button still held when this screen opens is ignored until it
        /// has been released once.
        /// </summary>
        bool xLocked = true, yLocked = true;
        bool upLocked = true, downLocked = true;
        bool lbLocked = true, rbLocked = true;
        bool ltLocked = true, rtLocked = true;

        /// <summary>
        /// Precedence of the modes: an active session wins over a pending invite, which wins over
        /// the session argument; null means the player chose to host.
        /// </summary>
        public LobbyController(AvailableNetworkSession session)
        {
            // init sprites
            menuFont = Game.Content.Load<SpriteFont>("Font\\MenuFont");
            selectedMenuFont = Game.Content.Load<SpriteFont>("Font\\SelectedMenuFont");

            if (Game.NetworkController.IsActive)
            {
                // previous match results of current session
                endGameStat = true;
            }
            else if (Game.NetworkController.HasPendingInvite)
            {
                // join game through invitation
                networking = true;
                // JoinInvitedGame runs to completion inside this call, so networking is already
                // cleared when the constructor continues.
                JoinInvitedGame();
            }
            else if (session == null)
            {
                // start a new network session on live; the flag is set before the async start, so a
                // callback that finishes at once clears it.
                networking = true;
                host = true;
                Game.NetworkController.StartHostingGame(OnHostingFinished);
            }
            else
            {
                // join game from live search
                networking = true;
                // The join callback clears networking whether or not the join succeeded; if no
                // session is then active, Think returns to the LIVE menu.
                Game.NetworkController.StartJoiningGame(session, OnJoiningFinished);
            }

            // init textures
            readyFlag = Game.Content.Load<Texture2D>("Texture\\ReadyFlag");
            voiceSilent = Game.Content.Load<Texture2D>("Texture\\Voice_Silent");
            voiceTalking = Game.Content.Load<Texture2D>("Texture\\Voice_Talking");
            voiceMuted = Game.Content.Load<Texture2D>("Texture\\Voice_Muted");
        }

        /// <summary>
        /// Completion callback for the hosting request; it selects the first listed player and
        /// writes the host defaults: first map, ten maps, storm off.
        /// </summary>
        void OnHostingFinished(IAsyncResult createResult)
        {
            // complete the hosting operation
            Game.NetworkController.GetHostingResults(createResult);

            // initial selection
            selectedPlayer = Game.NetworkController.Players[0].Gamertag;

            // init map settings (can be changed in the lobby)
            Game.NetworkController.RaceStartMap = 0;
            Game.NetworkController.RaceLength = 10;
            Game.NetworkController.ForceDarkness = false;

            // Cleared only after the defaults are written, so Draw keeps showing the busy text and
            // the start check keeps waiting until they are in place.
            networking = false;
        }

        /// <summary>
        /// On a failed join it returns with networking cleared and nothing else set, so Think's
        /// first check can take the player back to the LIVE menu.
        /// </summary>
        void OnJoiningFinished(IAsyncResult joinResult)
        {
            // complete the host discovery
            if (!Game.NetworkController.GetJoiningResults(joinResult))
            {
                networking = false;
                return;
            }

            // initial selection
            selectedPlayer = Game.NetworkController.Players[0].Gamertag;

            // init map settings (can be changed in the lobby)
            Game.NetworkController.RaceStartMap = 0;
            // The joining side writes its own local defaults; race length here is the full
            // rotation length, not the host's 10.
            Game.NetworkController.RaceLength = GameConfig.mapRotation.Length;            

            networking = false;
        }

        /// <summary>
        /// Counterpart of OnJoiningFinished for an accepted invite, run directly rather than as a
        /// callback, with the same failure handling and the same local defaults.
        /// </summary>
        void JoinInvitedGame()
        {
            // join an invited game
            if (!Game.NetworkController.JoinInvitedGame())
            {
                networking = false;
                return;
            }

            // initial selection
            selectedPlayer = Game.NetworkController.Players[0].Gamertag;

            // init map settings (can be changed in the lobby)
            Game.NetworkController.RaceStartMap = 0;
            Game.NetworkController.RaceLength = GameConfig.mapRotation.Length;

            networking = false;
        }

        bool IsNetworkBusy()
        {
            return networking;
        }

        /// <summary>
        /// Linear search by gamertag over the current Players list; it returns -1 when no gamer
        /// matches, including for a null name before any selection exists.
        /// </summary>
        int FindPlayer(string name)
        {
            for (int i = 0; i < Game.NetworkController.Players.Count; i++)
            {
                if (Game.NetworkController.Players[i].Gamertag == name)
                {
                    return i;
                }
            }

            return -1;
        }

        public override void Think(Scene scene, GameTime gameTime)
        {
            base.Think(scene, gameTime);           

            // there's no connection so we're back to the LIVE menu
            if (!networking && !Game.NetworkController.IsActive)
            {
                // remove resources used by the network gamer controller for the lobby screeen
                Dispose();

                // continue to the LIVE screen
                new LiveMenuController();
                return;
            }

            // hosting or joining is in progress: there are no players yet
            if (!Game.NetworkController.IsActive)
                return;

            // set presence mode for remote users
            if (Game.NetworkController.Players.Count < 2)
            {
                Game.NetworkController.SetPresence(GamerPresenceMode.WaitingForPlayers, 0); 
            }
            else
            {
                Game.NetworkController.SetPresence(GamerPresenceMode.WaitingInLobby, 0);
            }

            // check for host to start session
            if (!endGameStat && !IsNetworkBusy() && Game.NetworkController.IsEveryoneReady && Game.NetworkController.Players.Count > 1)
            {
                Game.NetworkController.StartGame();
            }

            // check for endgame stat screen transition
            bool allStatsUploaded = true;
            if (endGameStat)
            {
                // we have to wait for remote players to finish uploading their match stats
                foreach (NetworkGamer networkGamer in Game.NetworkController.Players)
                {
                    if (!networkGamer.IsLocal && (networkGamer.Tag as PlayerInfo).RemoteBall != null)
                    {
                        // we check only for remote gamers that finished the race and haven't send their match stats yet
                        int finishTime = (networkGamer.Tag as PlayerInfo).RemoteBall.FinishTime;
                        // A negative finish time means the remote result has not arrived; one such
                        // gamer is enough to stop the scan.
                        if (finishTime < 0)
                        {
                            allStatsUploaded = false;
                            break;
                        }
                    }
                }
            }

            // Only the host ends the game, and only once the session has left the lobby state and
            // all remote times are in.
            if (allStatsUploaded && Game.NetworkController.IsActive && !Game.NetworkController.IsInLobby &&
                Game.NetworkController.LocalPlayer.IsHost)
            {
                Game.NetworkController.EndGame();
            }

            if (Guide.IsVisible)
            {
                // don't check hardware buttons when in the guide
                return;
            }

            // check legacy controller buttons
            GamePadState gamepad = GamePad.GetState(Game.ActivePlayerIndex);

            // stick up
            if (gamepad.ThumbSticks.Left.Y > 0.8f)
            {
                if (!upLocked)
                {
                    Game.MenuNavigateCue.Play();

                    int i = FindPlayer(selectedPlayer);
                    if (i < 0)
                    {
                        selectedPlayer = Game.NetworkController.Players[0].Gamertag;
                    }
                    else if (i > 0)
                    {
                        selectedPlayer = Game.NetworkController.Players[i - 1].Gamertag;
                    }
                    else
                    {
                        selectedPlayer = Game.NetworkController.Players[Game.NetworkController.Players.Count-1].Gamertag;
                    }

                    upLocked = true;
                }
            }
            else
            {
                upLocked = false;
            }

            // stick down
            if (gamepad.ThumbSticks.Left.Y < -0.8f)
            {
                if (!downLocked)
                {
                    Game.MenuNavigateCue.Play();

                    int i = FindPlayer(selectedPlayer);
                    if (i < 0)
                    {
                        selectedPlayer = Game.NetworkController.Players[0].Gamertag;
                    }
                    else if (i < Game.NetworkController.Players.Count-1)
                    {
                        selectedPlayer = Game.NetworkController.Players[i + 1].Gamertag;
                    }
                    else
                    {
                        selectedPlayer = Game.NetworkController.Players[0].Gamertag;
                    }

                    downLocked = true;
                }
            }
            else
            {
                downLocked = false;
            }

            // A Key
            if (gamepad.IsButtonDown(Buttons.A))
            {
                if (!enterLocked)
                {
                    Game.MenuSelectCue.Play();

                    // show the selected gamercard
                    int i = FindPlayer(selectedPlayer);
                    if (i > -1)
                    {
                        Guide.ShowGamerCard(Game.ActivePlayerIndex, Game.NetworkController.Players[i]);
                    }

                    enterLocked = true;
                }
            }
            else
            {
                enterLocked = false;
            }

            // server connection is in the process of establishing, can't leave yet
            bool networkBusy = IsNetworkBusy();

            // B Key
            if (gamepad.IsButtonDown(Buttons.B) && !networkBusy)
            {                
                Game.MenuSelectCue.Play();

                // leave the game
                Game.NetworkController.ExitGame();

                // remove resources used by the network gamer controller for the lobby screeen
                Dispose();

                // continue to the LIVE screen
                new LiveMenuController();
            }

            // X Key
            if (gamepad.IsButtonDown(Buttons.X))
            {
                if (!xLocked && !networkBusy)
                {
                    Game.MenuSelectCue.Play();

                    // In stats mode with every remote time received, X only leaves the stats view,
                    // which brings back ready flags, settings and automatic start; in any other
                    // case it flips the local player's ready flag.
                    if (endGameStat && allStatsUploaded)
                    {
                        // the host wants to exit to lobby
                        endGameStat = false;
                    }
                    else
                    {
                        // toggle ready
                        int i = FindPlayer(Game.NetworkController.LocalPlayer.Gamertag);
                        if (i > -1)
                        {
                            Game.NetworkController.Players[i].IsReady = !Game.NetworkController.Players[i].IsReady;
                        }
                    }

                    xLocked = true;
                }
            }
            else
            {
                xLocked = false;
            }

            // LB Key
            if (gamepad.IsButtonDown(Buttons.LeftShoulder))
            {
                if (!lbLocked)
                {
                    Game.MenuSelectCue.Play();

                    // Only the host changes settings, though every player hears the select sound.
                    // Previous map wraps from 0 to the last rotation index; with 5 maps, 0 becomes
                    // 4.
                    if (Game.NetworkController.LocalPlayer.IsHost)
                    {
                        // previous map ID
                        if (Game.NetworkController.RaceStartMap > 0)
                        {
                            Game.NetworkController.RaceStartMap--;
                        }
                        else
                        {
                            Game.NetworkController.RaceStartMap = GameConfig.mapRotation.Length - 1;
                        }
                    }

                    lbLocked = true;
                }
            }
            else
            {
                lbLocked = false;
            }

            // RB Key
            if (gamepad.IsButtonDown(Buttons.RightShoulder))
            {
                if (!rbLocked)
                {
                    Game.MenuSelectCue.Play();

                    if (Game.NetworkController.LocalPlayer.IsHost)
                    {
                        // next map ID
                        if (Game.NetworkController.RaceStartMap < GameConfig.mapRotation.Length-1)
                        {
                            Game.NetworkController.RaceStartMap++;
                        }
                        else
                        {
                            Game.NetworkController.RaceStartMap = 0;
                        }
                    }

                    rbLocked = true;
                }
            }
            else
            {
                rbLocked = false;
            }

            // Y Key
            if (gamepad.IsButtonDown(Buttons.Y))
            {
                if (!yLocked)
                {
                    Game.MenuSelectCue.Play();

                    if (Game.NetworkController.LocalPlayer.IsHost)
                    {
                        // toggle Force Storm property
                        Game.NetworkController.ForceDarkness = !Game.NetworkController.ForceDarkness;
                    }

                    yLocked = true;
                }
            }
            else
            {
                yLocked = false;
            }

            // LT Key
            if (gamepad.Triggers.Left > 0.5f)
            {
                if (!ltLocked)
                {
                    Game.MenuSelectCue.Play();

                    // LT never lowers race length below 1; RT at 487 raises it with no upper
                    // limit.
                    if (Game.NetworkController.LocalPlayer.IsHost && Game.NetworkController.RaceLength > 1)
                    {
                        Game.NetworkController.RaceLength--;
                    }

                    ltLocked = true;
                }
            }
            else
            {
                ltLocked = false;
            }

            // RT Key
            if (gamepad.Triggers.Right > 0.5f)
            {
                if (!rtLocked)
                {
                    Game.MenuSelectCue.Play();

                    if (Game.NetworkController.LocalPlayer.IsHost)
                    {
                        Game.NetworkController.RaceLength++;
                    }

                    rtLocked = true;
                }
            }
            else
            {
                rtLocked = false;
            }

            // invite players
            if (gamepad.IsButtonDown(Buttons.Back))
            {
                Guide.ShowGameInvite(Game.ActivePlayerIndex, null);
            }

            // invite party
            if (gamepad.IsButtonDown(Buttons.Start))
            {
                Game.NetworkController.LocalPlayer.SendPartyInvites();
            }
        }

        /// <summary>
        /// Draws the title, then either the busy text or the player list with settings, then the
        /// control hints, all inside one SpriteBatch Begin/End pair.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            if (endGameStat)
            {
                Game.SpriteBatch.DrawString(menuFont, "Match statistics:", new Vector2(100, 100), Color.Yellow);                
            }
            else
            {
                Game.SpriteBatch.DrawString(menuFont, "LIVE game lobby:", new Vector2(100, 100), Color.Yellow);
            }

            bool networkBusy = IsNetworkBusy();

            if (networkBusy)
            {
                if (host)
                {
                    Game.SpriteBatch.DrawString(menuFont, "Hosting...", new Vector2(150, 150), Color.White);
                }
                else
                {
                    Game.SpriteBatch.DrawString(menuFont, "Joining...", new Vector2(150, 150), Color.White);
                }
            }
            else if (Game.NetworkController.IsActive)
            {
                // Entries start at y=150 and step 50 pixels per player, so the third player is
                // drawn at y=250; the ready flag and voice icon sit 10 pixels lower, at x=150 and
                // x=100.
                Vector2 position = new Vector2(200, 150);

                // lobby present users
                foreach (NetworkGamer networkGamer in Game.NetworkController.Players)
                {
                    if (!endGameStat && networkGamer.IsReady)
                    {
                        Game.SpriteBatch.Draw(readyFlag, new Vector2(150, position.Y + 10), Color.White);
                    }

                    // A remote colour comes from the PlayerInfo stored in the gamer's Tag, so
                    // every remote gamer needs a PlayerInfo tag here.
                    Color color = networkGamer.IsLocal ? Game.NetworkController.LocalPlayerColor : (networkGamer.Tag as PlayerInfo).Color;
                    // The highlighted entry shows the A button icon at the entry position and
                    // shifts the name 50 pixels right, in the selected font.
                    if (selectedPlayer == networkGamer.Gamertag)
                    {
                        // highlighted player entry
                        Rectangle rectButton = new Rectangle((int)position.X, (int)position.Y, 48, 48);

                        Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.A], rectButton, Color.White);

                        Game.SpriteBatch.DrawString(selectedMenuFont, networkGamer.Gamertag, position + new Vector2(50, 0), color);
                    }
                    else
                    {
                        // regular player entry
                        Game.SpriteBatch.DrawString(menuFont, networkGamer.Gamertag, position, color);
                    }

                    // voice chat indicator
                    if (networkGamer.IsTalking)
                    {
                        Game.SpriteBatch.Draw(voiceTalking, new Vector2(100, position.Y + 10), Color.White);
                    }
                    else if (networkGamer.HasVoice)
                    {
                        Game.SpriteBatch.Draw(voiceSilent, new Vector2(100, position.Y + 10), Color.White);
                    }
                    else if (networkGamer.IsMutedByLocalUser)
                    {
                        Game.SpriteBatch.Draw(voiceMuted, new Vector2(100, position.Y + 10), Color.White);
                    }                    

                    // display match result if it's at the screen
                    if (endGameStat && (networkGamer.IsLocal || ((networkGamer.Tag as PlayerInfo).RemoteBall != null && (networkGamer.Tag as PlayerInfo).RemoteBall.FinishTime > -1)))
                    {
                        string matchResult = ObmeVia.ConvertTimeToString(networkGamer.IsLocal ? Game.FinishDuration : (networkGamer.Tag as PlayerInfo).RemoteBall.FinishTime);
                        if (selectedPlayer == networkGamer.Gamertag)
                        {
                            // highlighted timer
                            Game.SpriteBatch.DrawString(selectedMenuFont, matchResult, position + new Vector2(500, 0), Color.White);
                        }
                        else
                        {
                            // regular timer
                            Game.SpriteBatch.DrawString(menuFont, matchResult, position + new Vector2(500, 0), Color.White);
                        }
                    }

                    // shift for the next player entry
                    position.Y += 50;
                }

                // Settings appear only outside stats mode, anchored 500 pixels from the right edge
                // of the back buffer.
                if (!endGameStat)
                {
                    // race settings
                    int xPos = Game.GraphicsDevice.PresentationParameters.BackBufferWidth - 500;
                    int mapId = Game.NetworkController.RaceStartMap;

                    // labels
                    string raceLengthText = "";
                    raceLengthText += Game.NetworkController.RaceLength;
                    string stormLabel = "Force storm mode is ";

                    // start map name
                    Game.SpriteBatch.DrawString(menuFont, "Starting map:", new Vector2(xPos + 80, 150), Color.Yellow);
                    // RaceStartMap must be a valid index into mapRotation; the LB/RB wrapping in
                    // Think keeps it one.
                    Game.SpriteBatch.DrawString(menuFont, GameConfig.mapRotation[mapId].PublicName, new Vector2(xPos + 265, 150), Color.White);
                    // total number of maps
                    Game.SpriteBatch.DrawString(menuFont, "Number of maps:", new Vector2(xPos + 80, 200), Color.Yellow);
                    Game.SpriteBatch.DrawString(menuFont, raceLengthText, new Vector2(xPos + 300, 200), Color.White);
                    // darkness mode
                    Game.SpriteBatch.DrawString(menuFont, stormLabel, new Vector2(xPos + 80, 250), Color.Yellow);
                    // The on/off value sits right after the label, placed by measuring the label's
                    // width in the same font.
                    Game.SpriteBatch.DrawString(menuFont, Game.NetworkController.ForceDarkness ? "on." : "off.",
                        new Vector2(xPos + 80 + menuFont.MeasureString(stormLabel).X, 250), Color.White);

                    // Button hints for the settings appear only for the host, matching the
                    // host-only checks in Think.
                    if (Game.NetworkController.LocalPlayer.IsHost)
                    {
                        // draw controls
                        Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.LB], new Vector2(xPos, 157), Color.White);
                        Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.RB], new Vector2(xPos + 40, 157), Color.White);
                        Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.LT], new Vector2(xPos, 202), Color.White);
                        Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.RT], new Vector2(xPos + 40, 202), Color.White);
                        Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.Y], new Vector2(xPos + 40, 255), Color.White);
                    }
                }                
            }                                    

            // idle and active device states should be distinct
            Color buttonColor = Game.NetworkController.IsSearching ? Color.Gray : Color.White;
            Color textColor   = Game.NetworkController.IsSearching ? Color.Gray : Color.Yellow;

            int screenWidth = Game.GraphicsDevice.PresentationParameters.BackBufferWidth;

            // H labels
            int row1X = 100;
            // Hint columns: X at 100 and B at 390 from the right edge, with Back and Start a third
            // and two thirds of the way between. At 1280 wide, row2X is 890, row3X 363 and row4X
            // 626.
            int row2X = screenWidth - 390;
            int row3X = (int) (row1X + (row2X - row1X) * 0.333333f);
            int row4X = (int) (row1X + (row2X - row1X) * 0.666666f);
            int row5Y = 657;
            // Below a 1.5 aspect ratio, the Back/Start hints move to y=620, in line with the X and
            // B columns.
            if (Game.DisplayAspect < 1.5f)
            {
                // we don't want controls to be off the screen in 4:3 mode
                row5Y = 620;
                row3X = row1X;
                row4X = row2X;
            }

            // draw input method icons
            Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.X], new Vector2(row1X, 657), buttonColor);
            Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.B], new Vector2(row2X, 657), buttonColor);
            if (endGameStat)
            {
                // this option can be used only by the host
                if (Game.NetworkController.IsInLobby)
                {
                    Game.SpriteBatch.DrawString(menuFont, "back to lobby", new Vector2(row1X + 40, 653), Color.Yellow);
                }
                else
                {
                    Game.SpriteBatch.DrawString(menuFont, "back to lobby", new Vector2(row1X + 40, 653), Color.Gray);
                }                
            }
            else
            {
                // ready control
                Game.SpriteBatch.DrawString(menuFont, "toggle ready", new Vector2(row1X + 40, 653), textColor);
                Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.Back], new Vector2(row3X, row5Y), buttonColor);
                Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.Start], new Vector2(row4X, row5Y), buttonColor);
                Game.SpriteBatch.DrawString(menuFont, "invite players", new Vector2(row3X + 40, row5Y - 4), textColor);
                Game.SpriteBatch.DrawString(menuFont, "invite party", new Vector2(row4X + 40, row5Y - 4), textColor);
            }
            // The B label is shown in both modes and greyed during a search like the other hints.
            Game.SpriteBatch.DrawString(menuFont, "back to LIVE menu", new Vector2(row2X + 40, 653), textColor);

            Game.SpriteBatch.End();
        }
    }
}
