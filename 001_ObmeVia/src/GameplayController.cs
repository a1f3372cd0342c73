using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace ObmeVia
{
    /// <summary>
    /// Controller used to handle the gameplay.
    /// </summary>
    class GameplayController : ControlListener
    {
        SpriteFont menuFont;
        SpriteFont selectedMenuFont;
        SpriteFont powerupFont;
        
        bool isMenuUp = false;
        int activeMenu = 0;
        bool aLocked = false;
        bool navUpLocked = false, navDownLocked = false;

        /// <summary>
        /// Constructor that starts up the gameplay.
        /// </summary>
        public GameplayController()
        {
            // load the required assets
            this.menuFont = ObmeVia.Game.Content.Load<SpriteFont>("Font\\MenuFont");
            this.selectedMenuFont = ObmeVia.Game.Content.Load<SpriteFont>("Font\\SelectedMenuFont");
            this.powerupFont = ObmeVia.Game.Content.Load<SpriteFont>("Font\\PowerupFont");

            // if we're playing online, load the race start map
            if (ObmeVia.Game.NetworkController.IsActive)
                ObmeVia.Game.LoadFirstLevel(ObmeVia.Game.NetworkController.RaceStartMap);
        }

        /// <summary>
        /// Handle the thinking for this controller.
        /// </summary>
        public override void Think(Scene scene, GameTime gameTime)
        {
            // An accepted invite ends this race at once and hands control to the lobby, even while
            // the pause menu is open.
            if (ObmeVia.Game.NetworkController.HasPendingInvite)
            {
                Dispose();
                ObmeVia.Game.NetworkController.ExitGame();
                new LobbyController(null);
                return;
            }

            if (!ObmeVia.Game.NetworkController.IsActive)
            {
                // Checked longest first so a map past 600 seconds gets presence 38 rather than 39;
                // under 300 seconds presence is left unchanged.
                if (ObmeVia.Game.MapDuration > 600)
                    ObmeVia.Game.NetworkController.SetPresence((GamerPresenceMode)38, 0);
                else if (ObmeVia.Game.MapDuration > 300)
                    ObmeVia.Game.NetworkController.SetPresence((GamerPresenceMode)39, 0);
            }

            // Fires only on the single tick where the online race duration equals 1, so the start
            // animation is set once per race.
            if (ObmeVia.Game.NetworkController.IsActive && ObmeVia.Game.GameDuration == 1)
            {
                ObmeVia.Game.ChangeLocalPlayerAvatarAnimation((AvatarAnimationPreset)10);
            }

            // show the victory dance if needed
            if (ObmeVia.Game.MapDuration % 30 == 0)
            {
                // Checked every 30 seconds of map time, longest threshold first: 300 seconds or
                // more picks animation 22, 120 to 299 picks 21, below 120 leaves the animation
                // alone.
                if (ObmeVia.Game.MapDuration >= 5 * 60)
                    ObmeVia.Game.ChangeLocalPlayerAvatarAnimation((AvatarAnimationPreset)22);
                else if (ObmeVia.Game.MapDuration >= 2 * 60)
                    ObmeVia.Game.ChangeLocalPlayerAvatarAnimation((AvatarAnimationPreset)21);
            }
            
            // when guide is visible, disable the controls
            if (Guide.IsVisible)
                return;

            // get the gamepad state for the active player
            GamePadState gamePadState = GamePad.GetState(ObmeVia.Game.ActivePlayerIndex);

            // bring up the menu
            if (!isMenuUp)
            {
                // Opening the menu always resets the highlight to the first entry, "Resume game",
                // and pauses the game.
                if (gamePadState.Buttons.Start == ButtonState.Pressed)
                {
                    isMenuUp = true;
                    activeMenu = 0;
                    ObmeVia.Game.IsPaused = true;
                }

                // rotate the scene
                if (gamePadState.ThumbSticks.Left.X < 0 || gamePadState.ThumbSticks.Left.X > 0)
                    scene.Rotate(gamePadState.ThumbSticks.Left.X, gameTime);

                // use the active powerup
                if (!ObmeVia.Game.NetworkController.IsActive)
                {
                    // Offline there is only one target, so A fires the powerup directly with index
                    // 0, once A has been released after closing the menu.
                    if (gamePadState.Buttons.A == ButtonState.Pressed)
                    {
                        if (aLocked == false)
                            UsePowerup(0);
                    }
                    else
                        aLocked = false;
                }
                else
                {
                    // Online, each diagonal of the right stick picks one player slot: up-left 0,
                    // up-right 1, down-left 2, down-right 3. Both axes must pass 0.3, so straight
                    // pushes and small drift do nothing.
                    if (gamePadState.ThumbSticks.Right.X < -0.3f && gamePadState.ThumbSticks.Right.Y > 0.3f)
                        UsePowerup(0);
                    else if (gamePadState.ThumbSticks.Right.X > 0.3f && gamePadState.ThumbSticks.Right.Y > 0.3f)
                        UsePowerup(1);
                    else if (gamePadState.ThumbSticks.Right.X < -0.3f && gamePadState.ThumbSticks.Right.Y < -0.3f)
                        UsePowerup(2);
                    else if (gamePadState.ThumbSticks.Right.X > 0.3f && gamePadState.ThumbSticks.Right.Y < -0.3f)
                        UsePowerup(3);
                }
            }
            // handle the menu if it's open
            else
            {
                // The 0.8 threshold plus the lock flag means one step per push; the stick must
                // drop back below 0.8 before it moves the highlight again.
                if (gamePadState.ThumbSticks.Left.Y > 0.8f)
                {
                    if (navUpLocked == false)
                    {
                        ObmeVia.Game.MenuNavigateCue.Play();
                        activeMenu--;
                        // Wraps upward from the first entry to the last; the menu has exactly
                        // three entries, 0 to 2.
                        if (activeMenu < 0) activeMenu = 2;
                        navUpLocked = true;
                    }
                }
                else
                {
                    navUpLocked = false;
                }
                
                if (gamePadState.ThumbSticks.Left.Y < -0.8f)
                {
                    if (navDownLocked == false)
                    {
                        ObmeVia.Game.MenuNavigateCue.Play();
                        activeMenu++;
                        // Wraps downward, so 2 + 1 becomes 0.
                        activeMenu %= 3;
                        navDownLocked = true;
                    }
                }
                else
                {
                    navDownLocked = false;
                }
                
                // The A lock stops a single held press from selecting an entry and then firing a
                // powerup on the following ticks. Closing the menu sets the lock; the lock clears
                // only when A is released. Until then, the unpaused branch does not act on A.
                if (gamePadState.Buttons.A == ButtonState.Pressed)
                {
                    if (aLocked == false)
                    {
                        ObmeVia.Game.MenuSelectCue.Play();
                        
                        if (activeMenu == 0)
                        {
                            isMenuUp = false;
                            aLocked = true;
                            ObmeVia.Game.IsPaused = false;
                        }
                        
                        if (activeMenu == 1)
                        {
                            // The level is restarted before the game is unpaused, so physics does
                            // not step the old level in between.
                            ObmeVia.Game.DoRestartLevel();
                            
                            isMenuUp = false;
                            aLocked = true;
                            ObmeVia.Game.IsPaused = false;
                        }
                        
                        if (activeMenu == 2)
                        {
                            // Returns right after handing control to the main menu, so nothing
                            // else runs on this disposed controller.
                            Dispose();
                            ObmeVia.Game.NetworkController.ExitGame();
                            new MainMenuController();
                            ObmeVia.Game.IsPaused = false;

                            return;
                        }
                    }
                }
                else
                {
                    aLocked = false;
                }
            }

        }

        /// <summary>
        /// Handle the drawing for this controller.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            ObmeVia.Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // sel a shorter reference to the presentation parameters
            PresentationParameters pp = ObmeVia.Game.GraphicsDevice.PresentationParameters;

            // draw the inventory item if there's one to show
            if (ObmeVia.Game.Inventory != null)
            {
                ObmeVia.Game.Inventory.Draw(gameTime, true);

                // place the text and the button below the powerup
                Vector2 pos = new Vector2(pp.BackBufferWidth / 2, pp.BackBufferHeight - 100);
                float radius = 15;

                string message = "Use";
                Vector2 textSize = powerupFont.MeasureString(message);

                // Worked example: a 40 pixel wide "Use" is placed at x - 20 + 16, which is 4
                // pixels left of center and just right of the 32 pixel button image.
                ObmeVia.Game.SpriteBatch.DrawString(powerupFont, message, pos + new Vector2(-textSize.X / 2 + 16, radius + 22), Color.White);
                // Online shows the right stick image, to match diagonal targeting; offline shows
                // the A button.
                ObmeVia.Game.SpriteBatch.Draw(ObmeVia.Game.ControllerButtons[(int)(ObmeVia.Game.NetworkController.IsActive ? ObmeVia.ControllerButtonIds.RStick : ObmeVia.ControllerButtonIds.A)], pos + new Vector2(-32, radius + 20), Color.White);
            }

            // show the menu if needed
            if (isMenuUp)
            {
                // darken the background
                ObmeVia.Game.SpriteBatch.Draw(ObmeVia.Game.WhitePixel, new Rectangle(0, 0, pp.BackBufferWidth, pp.BackBufferHeight), new Color(0, 0, 0, 180));

                ObmeVia.Game.SpriteBatch.DrawString(menuFont, "Paused", new Vector2(100, 100), Color.Yellow);
                if (activeMenu == 0)
                {
                    // Only the highlighted entry gets the button icon and the selected font, and
                    // it is shifted 50 pixels right to make room for the icon.
                    ObmeVia.Game.SpriteBatch.Draw(ObmeVia.Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.A], new Rectangle(150, 150, 48, 48), Color.White);
                    ObmeVia.Game.SpriteBatch.DrawString(selectedMenuFont, "Resume game", new Vector2(200, 150), Color.White);

                    ObmeVia.Game.SpriteBatch.DrawString(menuFont, "Restart level", new Vector2(150, 200), Color.White);
                    ObmeVia.Game.SpriteBatch.DrawString(menuFont, "Exit game", new Vector2(150, 250), Color.White);
                }
                else if (activeMenu == 1)
                {
                    ObmeVia.Game.SpriteBatch.DrawString(menuFont, "Resume game", new Vector2(150, 150), Color.White);

                    ObmeVia.Game.SpriteBatch.Draw(ObmeVia.Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.A], new Rectangle(150, 200, 48, 48), Color.White);
                    ObmeVia.Game.SpriteBatch.DrawString(selectedMenuFont, "Restart level", new Vector2(200, 200), Color.White);
                    
                    ObmeVia.Game.SpriteBatch.DrawString(menuFont, "Exit game", new Vector2(150, 250), Color.White);
                }
                else
                {
                    ObmeVia.Game.SpriteBatch.DrawString(menuFont, "Resume game", new Vector2(150, 150), Color.White);
                    ObmeVia.Game.SpriteBatch.DrawString(menuFont, "Restart level", new Vector2(150, 200), Color.White);
                    
                    ObmeVia.Game.SpriteBatch.Draw(ObmeVia.Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.A], new Rectangle(150, 250, 48, 48), Color.White);
                    ObmeVia.Game.SpriteBatch.DrawString(selectedMenuFont, "Exit game", new Vector2(200, 250), Color.White);
                }
            }
            else {
                // display the map name
                Vector2 mapNameSize = menuFont.MeasureString(GameConfig.mapRotation[ObmeVia.Game.ActiveMapIndex].PublicName);
                Vector2 mapNamePos = new Vector2(pp.BackBufferWidth / 2 - mapNameSize.X / 2, 50);
                ObmeVia.Game.SpriteBatch.DrawString(menuFont, GameConfig.mapRotation[ObmeVia.Game.ActiveMapIndex].PublicName, mapNamePos, Color.Yellow);

                // display the timer
                Vector2 timerSize = menuFont.MeasureString(ObmeVia.ConvertTimeToString(ObmeVia.Game.NetworkController.IsActive ? ObmeVia.Game.GameDuration : ObmeVia.Game.MapDuration));
                Vector2 timerPos = new Vector2(pp.BackBufferWidth / 2 - timerSize.X / 2, 100);
                ObmeVia.Game.SpriteBatch.DrawString(menuFont, ObmeVia.ConvertTimeToString(ObmeVia.Game.NetworkController.IsActive ? ObmeVia.Game.GameDuration : ObmeVia.Game.MapDuration), timerPos, Color.Yellow);
            }
            
            // The batch is ended before avatars are drawn, because DrawAvatar uses its own
            // rendering outside this batch.
            ObmeVia.Game.SpriteBatch.End();
            
            // show all the other players and the current player's avatar
            if (ObmeVia.Game.NetworkController.IsActive)
            {
                int gamerIndex = 0;
                foreach (NetworkGamer gamer in ObmeVia.Game.NetworkController.Players)
                {
                    // Players whose avatar or animation is not loaded yet are skipped and do not
                    // use up a screen slot, so later players move up.
                    AvatarRenderer renderer = (gamer.Tag as PlayerInfo).AvatarRenderer;
                    AvatarAnimation animation = (gamer.Tag as PlayerInfo).AvatarAnimation;
                    if(renderer != null && animation != null)
                        ObmeVia.Game.DrawAvatar(renderer, animation.BoneTransforms, animation.Expression, gamerIndex++);
                }
            }
            else
            {
                // Offline, the local avatar always goes in slot 3.
                ObmeVia.Game.DrawAvatar(ObmeVia.Game.LocalAvatarRenderer, ObmeVia.Game.LocalAvatarAnimation.BoneTransforms, ObmeVia.Game.LocalAvatarAnimation.Expression, 3);
            }
        }

        /// <summary>
        /// Use a power for a target player.
        /// </summary>
        /// <param name="targetPlayer">The index of the player to use the item against.</param>
        public void UsePowerup(int targetPlayer)
        {
            // don't do anything if the player has no items :)
            if (ObmeVia.Game.Inventory == null)
                return;

            // local
            if (!ObmeVia.Game.NetworkController.IsActive)
            {
                // The sound is played before the item is cleared, since the ID is read from the
                // inventory.
                ObmeVia.Game.PlayPowerupSound(ObmeVia.Game.Inventory.ID());
                ObmeVia.Game.Inventory.Affect();
                ObmeVia.Game.Inventory = null;
                return;
            }

            // make sure the target player exists
            if (ObmeVia.Game.NetworkController.Players.Count <= targetPlayer)
                return;
            
            NetworkGamer gamer = ObmeVia.Game.NetworkController.Players[targetPlayer];
                
            // check if the gamer is still around
            if (gamer == null)
                return;

            // don't allow you to use the gravity powerup against yourself
            if(gamer.IsLocal == true && ObmeVia.Game.Inventory is ForceGravity)
                return;

            // The item is removed only after it has been sent, so any earlier return leaves it in
            // the inventory.
            ObmeVia.Game.PlayPowerupSound(ObmeVia.Game.Inventory.ID());
            ObmeVia.Game.NetworkController.UsePowerup(gamer, ObmeVia.Game.Inventory);
            ObmeVia.Game.Inventory = null;
        }
    }
}
