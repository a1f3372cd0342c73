using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using BUTTON = XNACommon.XNAInputController.XNAInputData.InputDataButtons;
using ANALOGINPUT = XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs;

namespace BasicXNAProject
{
    /// <summary>
    /// Game menu controller
    /// </summary>
    public class Menu
    {
        private Game1 mGame;
        public bool mDrawOverlayBars = true;
        public bool mDrawMenuItems = true;
        public bool mGameTipActive = true;

        /// <summary>
        /// Is the menu currently active / visible?
        /// </summary>
        public bool mEnabled;

        /// <summary>
        /// The title that appears at the top of the menu
        /// </summary>
        private string mMenuTitle;
        private Vector2 mTitlePosition;

        /// <summary>
        /// The menu items to select from 
        /// </summary>
        private List<MenuItem> maMenuItems;

        /// <summary>
        /// The currently selected item's index
        /// </summary>
        private int mSelectedItemIndex;

        /// <summary>
        /// The space taken by each menu item
        /// </summary>
        public int mItemSpacing;

        /// <summary>
        /// Does this menu render items horizontally?
        /// </summary>
        private bool mHorizontalSelect;

        public bool mForceOverlayBars;

        /// <summary>
        /// Which pad can currently select stuff in the menu?
        /// </summary>
        public PlayerIndex mActivePadIndex;

        /// <summary>
        /// A 1x1 white texture used for rendering overlay
        /// </summary>
        public Texture2D mOverlayTexture;

        /// <summary>
        /// Is the menu fading to black before callback stuff?
        /// </summary>
        public bool mFadingToBlack;

        /// <summary>
        /// Is the menu fading back to normal after fading to black?
        /// </summary>
        public bool mFadingFromBlack;

        /// <summary>
        /// Countdown from black screen
        /// </summary>
        public float mFadeToBlackTimer;

        /// <summary>
        /// The time taken to fade to black
        /// </summary>
        public float mFadeToBlackDuration;

        /// <summary>
        /// The callback to perform after fading to black
        /// </summary>
        public Game1.VoidCallback mCallbackOnceFaded;

        public int mYOffset;

        /// <summary>
        /// The current X coordinate for the design note text
        /// </summary>
        public int mCurrentTipXCoord;

        /// <summary>
        /// How long has this menu been active for?
        /// </summary>
        public float mTimeActive;

        /// <summary>
        /// How long has this menu been inactive for?
        /// </summary>
        public float mTimeInactive;

        public float mActiveFraction;

        /// <summary>
        /// Callback for when someone presses the B button to pop back out
        /// </summary>
        public Game1.VoidCallback mBackPressedCallback;

        /// <summary>
        /// Basic Menu constructor
        /// </summary>
        /// <param name="game"></param>
        /// <param name="title"></param>
        public Menu(Game1 game, string title, bool horizontalSelect)
        {
            mGame = game;
            mHorizontalSelect = horizontalSelect;

            mSelectedItemIndex = 0;

            if (!horizontalSelect)
            {
                mItemSpacing = 70;
            }
            else
            {
                mItemSpacing = 50;
            }

            mMenuTitle = title;
            // Start as long stale (10 seconds, the cap Update counts up to) so Draw skips a menu
            // that has never been enabled instead of fading it out.
            mTimeInactive = 10.0f;

            maMenuItems = new List<MenuItem>();
        }

        /// <summary>
        /// Load the 1x1 texture used for overlay bars
        /// </summary>
        public void LoadContent()
        {
            // A 1x1 white texture stretched and tinted by SpriteBatch serves for every solid bar
            // and the black fade rectangle.
            mOverlayTexture = new Texture2D(mGame.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);

            Color[] c = new Color[1];
            c[0] = Color.White;

            mOverlayTexture.SetData<Color>(c);

            // The tip starts 50 pixels past the right edge so it scrolls in from offscreen.
            mCurrentTipXCoord = mGame.mGraphics.PreferredBackBufferWidth + 50;
        }

        /// <summary>
        /// Enable this particular menu
        /// </summary>
        /// <param name="enable"></param>
        public void enable(bool enable)
        {
            // If we actually changed the state of this menu...
            if (this.mEnabled != enable)
            {
                // Only a real change of state resets the selection and timers, so calling
                // enable(true) on an already enabled menu keeps the current item.
                if (enable) // Our buttons need to know if they're visible or not
                {
                    // The pad stored on the game state at enable time is the only pad this menu
                    // listens to until it is enabled again.
                    mActivePadIndex = mGame.mGameState.mnPlayerIndex;

                    mSelectedItemIndex = 0;
                    int nIndex = 0;
                    mTimeActive = 0.0f;
                    foreach (MenuItem item in maMenuItems)
                    {
                        // Each item restarts its scale animation, with only item 0 starting as
                        // selected, matching the reset index above.
                        item.resetScaleTime(nIndex == mSelectedItemIndex);
                        nIndex++;
                    }

                    mGame.mMenuConfirmButton.mActive = true;
                    mGame.mMenuCancelButton.mActive = true;
                }
                else // The menu has just become invisible...
                {
                    mGame.mMenuConfirmButton.mActive = false;
                    mGame.mMenuCancelButton.mActive = false;
                }
            }
            // Assigned even when unchanged; the branch above only decides whether the side effects
            // run.
            this.mEnabled = enable;
        }

        /// <summary>
        /// Add a basic menu item
        /// </summary>
        /// <param name="itemTitle"></param>
        public void addSimpleMenuItem(string itemTitle)
        {
            // Only the first item added starts in the selected state.
            MenuItem newItem = new MenuItem(this, mGame, itemTitle, maMenuItems.Count() == 0);

            maMenuItems.Add(newItem);

            // Positions are recomputed from scratch after every add, so adding order decides
            // layout order.
            updateItemPositions();
        }

        public void addOnOffMenuItem(string itemTitle)
        {
            MenuItem newItem = new MenuOnOffSelectItem(this, mGame, itemTitle, maMenuItems.Count() == 0, null);

            maMenuItems.Add(newItem);

            updateItemPositions();
        }

        /// <summary>
        /// Tell the menu to fade to black before doing X
        /// </summary>
        /// <param name="callbackOnceFaded"></param>
        public void FadeToBlack(float duration, Game1.VoidCallback callbackOnceFaded)
        {
            // The timer is not reset here; it relies on the previous fade having counted back down
            // to zero.
            mFadingToBlack = true;
            mFadeToBlackDuration = duration;
            mCallbackOnceFaded = callbackOnceFaded;
        }

        /// <summary>
        ///  Update the menu's current selection in accord with player button presses...
        /// </summary>
        public void Update(float timeStep)
        {
            // If the menu is about to callback after fading to black...
            if (mFadingFromBlack)
            {
                // Fading back from black runs even while the menu is disabled, so a menu that
                // disabled itself in the callback still clears the black screen.
                mFadeToBlackTimer -= timeStep;
                if (mFadeToBlackTimer < 0.0f)
                {
                    mFadeToBlackTimer = 0.0f;
                    mFadingFromBlack = false;
                }
            }
                // If the menu is fading to black prior to callback...
            else if (mFadingToBlack)
            {
                mFadeToBlackTimer += timeStep;
                if (mFadeToBlackTimer > mFadeToBlackDuration)
                {
                    mFadeToBlackTimer = mFadeToBlackDuration;
                    mFadingToBlack = false;
                    // Fade-back begins before the callback runs, so a callback that starts a new
                    // fade will see mFadingFromBlack already set and its fade will wait until this
                    // one ends.
                    mFadingFromBlack = true;

                    if (mCallbackOnceFaded != null)
                    {
                        mCallbackOnceFaded();
                        // Cleared after the call so the callback fires once per fade.
                        mCallbackOnceFaded = null;
                    }
                }
            }

            if (!mEnabled)
            {
                // Stops counting at about 10 seconds; Draw only needs to know it passed 3.
                if (mTimeInactive < 10.0f)
                {
                    mTimeInactive += timeStep;
                }
                return;
            }

            // Move the menu selection according to the pad
            if (!mFadingFromBlack && !mFadingToBlack)
            {
                // Input is ignored during either fade so the selection cannot change behind the
                // black screen.
                if (mHorizontalSelect)
                {
                    if (mGame.mInputController.wasButtonPressed(BUTTON.DPAD_RIGHT, (int)mActivePadIndex))
                    {
                        mSelectedItemIndex++;
                        mGame.mRenderObjects.mPauseMenuUpDown.Play(0.0f, 0.0f, 0.0f);
                    }
                    else if (mGame.mInputController.wasButtonPressed(BUTTON.DPAD_LEFT, (int)mActivePadIndex))
                    {
                        mSelectedItemIndex--;
                        mGame.mRenderObjects.mPauseMenuUpDown.Play(0.0f, 0.0f, 0.0f);
                    }
                }
                else
                {
                    // A stick push past half deflection counts like the d-pad; down on the stick
                    // is negative Y.
                    if (mGame.mInputController.wasButtonPressed(BUTTON.DPAD_DOWN, (int)mActivePadIndex)
                        || mGame.mInputController.wasAnalogInputPressed(ANALOGINPUT.LEFT_ANALOG_Y, (int)mActivePadIndex, -0.5f))
                    {
                        mSelectedItemIndex++;
                        mGame.mRenderObjects.mPauseMenuUpDown.Play(0.0f, 0.0f, 0.0f);
                    }
                    else if (mGame.mInputController.wasButtonPressed(BUTTON.DPAD_UP, (int)mActivePadIndex)
                        || mGame.mInputController.wasAnalogInputPressed(ANALOGINPUT.LEFT_ANALOG_Y, (int)mActivePadIndex, 0.5f))
                    {
                        mSelectedItemIndex--;
                        mGame.mRenderObjects.mPauseMenuUpDown.Play(0.0f, 0.0f, 0.0f);
                    }
                }

                // Trigger callbacks on some buttons...
                if (mGame.mInputController.wasButtonPressed(BUTTON.BUTTON_B, (int)mActivePadIndex))
                {
                    if (mBackPressedCallback != null)
                    {
                        mBackPressedCallback();
                    }
                }

                if (mGame.mInputController.wasButtonPressed(BUTTON.BUTTON_BACK, (int)mActivePadIndex))
                {
                    if (mBackPressedCallback != null)
                    {
                        mBackPressedCallback();
                    }
                }
            }

            if (mGameTipActive)
            {
                // 150 pixels per second leftwards; the cast truncates each frame, so at 60 fps
                // this moves 2 pixels a frame, not 2.5.
                mCurrentTipXCoord -= (int)(150.0f * timeStep);
            }
            else
            {
                mCurrentTipXCoord = mGame.mGraphics.PreferredBackBufferWidth + 50;
            }

            // Exit menu via B button...
            if (mTimeActive > 0.0f)
            {
                // This button also fired mBackPressedCallback above in the same frame, so both the
                // callback and the close happen.
                if ((mGame.mInputController.wasButtonPressed(BUTTON.BUTTON_B, (int)mActivePadIndex)))
                {
                    mGame.mRenderObjects.mMenuOff.Play(0.5f, 0.0f, 0.0f);
                    enable(false);
                    return;
                }

                mGame.mInputController.wasButtonPressed(BUTTON.BUTTON_START, (int)mActivePadIndex);
            }
            

            // Prevent selecting an item that doesn't exist
            if (mSelectedItemIndex >= maMenuItems.Count())
            {
                // Horizontal menus stop at the ends; vertical menus wrap around from bottom to
                // top.
                if (mHorizontalSelect)
                {
                    mSelectedItemIndex = maMenuItems.Count() - 1;
                }
                else
                {
                    mSelectedItemIndex = 0;
                }
            }
            // With no items, Count - 1 is -1 here, leaving an invalid index for the horizontal
            // slide below.
            if (mSelectedItemIndex < 0)
            {
                if (mHorizontalSelect)
                {
                    mSelectedItemIndex = 0;
                }
                else
                {
                    mSelectedItemIndex = maMenuItems.Count() - 1;
                }
            }

            // Notify each menu item of the current selection so it can fade in / out correctly
            if (!mFadingFromBlack && !mFadingToBlack)
            {
                int nIndex = 0;
                foreach (MenuItem item in maMenuItems)
                {
                    item.Update(timeStep, (nIndex == mSelectedItemIndex));
                    nIndex++;
                }
            }

            // For horizontal menus, slide the selected item into the center w/ animation
            if (mHorizontalSelect)
            {
                // Slides every item by the same amount at up to 1500 pixels per second until the
                // selected item sits on the screen's horizontal center, stopping exactly there
                // instead of overshooting.
                float delta = 0.0f;
                // If we can currently move to the right...
                if (maMenuItems[mSelectedItemIndex].mPosition.X < mGame.mGraphics.PreferredBackBufferWidth / 2) // Just left of center
                {
                    delta = 1500.0f * timeStep;
                    if (maMenuItems[mSelectedItemIndex].mPosition.X + delta > mGame.mGraphics.PreferredBackBufferWidth / 2) // Just beyond center
                    {
                        delta = mGame.mGraphics.PreferredBackBufferWidth / 2 - maMenuItems[mSelectedItemIndex].mPosition.X;
                    }
                }
                else if (maMenuItems[mSelectedItemIndex].mPosition.X > mGame.mGraphics.PreferredBackBufferWidth / 2) // Just right
                {
                    delta = -1500.0f * timeStep;
                    if (maMenuItems[mSelectedItemIndex].mPosition.X + delta < mGame.mGraphics.PreferredBackBufferWidth / 2)
                    {
                        delta = mGame.mGraphics.PreferredBackBufferWidth / 2 - maMenuItems[mSelectedItemIndex].mPosition.X;
                    }
                }

                foreach (MenuItem item in maMenuItems)
                {
                    item.mPosition.X += delta;
                }
            }
            // Reaching here means the menu is enabled and was not closed this frame, so the
            // inactive count restarts from zero.
            mTimeInactive = 0.0f;
            mTimeActive += timeStep;
        }

        /// <summary>
        /// Render the current menu
        /// </summary>
        public void Draw()
        {
            // More than 3 seconds disabled means the 0.3 second fade-out is long over, so nothing
            // is drawn.
            if (mTimeInactive > 3.0f)
            {
                // Don't render, we're stale!
            }
            else
            {
                this.mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                // Fades in over 0.3 seconds after enabling; once disabled, the fade-out from
                // mTimeInactive takes priority.
                mActiveFraction = (mTimeActive / 0.3f);
                if (mTimeInactive > 0.0f)
                {
                    mActiveFraction = 1.0f - (mTimeInactive / 0.3f);
                }

                if (mActiveFraction >= 1.0f)
                {
                    mActiveFraction = 1.0f;
                }

                if (mActiveFraction < 0.0f)
                {
                    // When fully faded out the tip is reset offscreen right so it scrolls in fresh
                    // next time.
                    mCurrentTipXCoord = mGame.mGraphics.PreferredBackBufferWidth + 50;
                    mActiveFraction = 0.0f;
                }


                Color col = (Color.Red);
                col.A = (byte)(255.0f * mActiveFraction);

                if (mDrawMenuItems)
                {
                    DrawMenuBackground(mActiveFraction);

                    // Draw control hints & pause indicator
                    mGame.mMenuConfirmButton.Render();
                    mGame.mMenuCancelButton.Render();

                    // Draw each menu item...
                    foreach (MenuItem item in maMenuItems)
                    {
                        // Cubing the fraction gives items a slow start; for example 0.5 becomes
                        // 0.125.
                        item.Draw(mActiveFraction * mActiveFraction * mActiveFraction); // Bit of ease in / ease out action...
                    }
                }

                if (mDrawOverlayBars)
                {
                    DrawOverlayBars(mActiveFraction);
                }
                this.mGame.mSpriteBatch.End();
            }

            // Forced bars are drawn at full strength in their own batch, whether or not the menu
            // itself is drawn.
            if (mForceOverlayBars)
            {
                mGame.mSpriteBatch.Begin();

                DrawOverlayBars(1.0f); // Just draw them, full strength!

                mGame.mSpriteBatch.End();
            }

            // If we're fading to / from black, draw the black rectangle...
            if (mFadingFromBlack || mFadingToBlack)
            {
                mGame.mSpriteBatch.Begin();

                Color drawColour = (Color.Black);
                // Alpha follows timer over duration; for example a 1 second fade at 0.25 seconds
                // gives alpha 63.
                drawColour.A = (byte)(255.0f * (mFadeToBlackTimer / mFadeToBlackDuration));

                // Width is used for both sides, so on a wide back buffer the rectangle is taller
                // than the screen.
                Rectangle drawRect = new Rectangle(0, 0, mGame.mGraphics.PreferredBackBufferWidth, mGame.mGraphics.PreferredBackBufferWidth);
                mGame.mSpriteBatch.Draw(mOverlayTexture, drawRect, drawColour);

                mGame.mSpriteBatch.End();
            }
        }

        /// <summary>
        /// Draw overlay bars over the screen
        /// </summary>
        /// <param name="activeFraction"></param>
        private void DrawOverlayBars(float activeFraction)
        {
            // Top bar is a sixth of the screen height; the bottom bar is a ninth.
            int barHeight = mGame.mGraphics.PreferredBackBufferHeight / 6;
            int bottomBarHeight = mGame.mGraphics.PreferredBackBufferHeight / 9;

            // TOP
            Rectangle animatedRect = new Rectangle(0, -barHeight + (int)(activeFraction * ((float)(barHeight))), mGame.mGraphics.PreferredBackBufferWidth, barHeight);
            mGame.mSpriteBatch.Draw(mOverlayTexture, animatedRect, Color.Black);

            // BOTTOM
            if (mGameTipActive)
            {
                Color col = (Color.Black);
                col.A = 127;

                //                        bar            animate                                                 display offset         height calc'd w/offset
                Rectangle transparentRect = new Rectangle(0, barHeight - (int)(activeFraction * ((float)(barHeight))) + mGame.mGraphics.PreferredBackBufferHeight - (barHeight), mGame.mGraphics.PreferredBackBufferWidth, barHeight - bottomBarHeight);
                mGame.mSpriteBatch.Draw(mOverlayTexture, transparentRect, col);

                Color drawColour = (Color.White);
                drawColour.A = (byte)(255.0f * activeFraction);

                Vector2 pos = new Vector2(mCurrentTipXCoord, 25 + mGame.mGraphics.PreferredBackBufferHeight - (barHeight) + (bottomBarHeight) - (int)((float)(bottomBarHeight) * activeFraction));
            }
            
            // Rises from just below the screen to sit flush with the bottom edge at fraction 1.
            Rectangle bottomRect = new Rectangle(0, bottomBarHeight - (int)(activeFraction * ((float)(bottomBarHeight))) + mGame.mGraphics.PreferredBackBufferHeight - (bottomBarHeight), mGame.mGraphics.PreferredBackBufferWidth, bottomBarHeight);
            mGame.mSpriteBatch.Draw(mOverlayTexture, bottomRect, Color.Black);
        }

        /// <summary>
        /// Draws the options bevelled box
        /// </summary>
        /// <param name="activeFraction"></param>
        private void DrawMenuBackground(float activeFraction)
        {
            // Animate a bevelled rectangle
            Vector2 center = new Vector2(mGame.mWindowWidth / 2, mGame.mWindowHeight / 2);
            // The box grows from the center out to 400 by 500 as the menu fades in.
            Vector2 size = new Vector2(400, 500) * activeFraction;
            Rectangle boxRect = new Rectangle((int)(center.X - size.X / 2.0f), (int)(center.Y - size.Y / 2.0f), (int)size.X, (int)size.Y);

            Color col = new Color(61, 113, 209);
            col.A = (byte)(200 * activeFraction);

            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mBevelledBox, boxRect, col);
        }

        /// <summary>
        /// Arrange all of the menu items starting at the top left going down evenly
        /// </summary>
        private void updateItemPositions()
        {
            int x, y;
            if (!mHorizontalSelect)
            {
                x = mGame.mGraphics.PreferredBackBufferWidth / 2;
                // Integer division centers the list on the middle row; for example 4 items at 70
                // spacing start 140 pixels above center.
                y = mYOffset + mGame.mGraphics.PreferredBackBufferHeight / 2 - maMenuItems.Count / 2 * mItemSpacing;

                mTitlePosition = new Vector2(x, y - 70);

                foreach (MenuItem item in maMenuItems)
                {
                    item.setPosition(new Vector2(x, y));
                    y += mItemSpacing;
                }
            }
            else // If we're centering the menu horizontally...
            {
                x = mGame.mGraphics.PreferredBackBufferWidth / 2 - maMenuItems.Count / 2 * mItemSpacing;
                y = mYOffset + mGame.mGraphics.PreferredBackBufferHeight - mGame.mGraphics.PreferredBackBufferHeight / 6;

                mTitlePosition = new Vector2(x, y - 70);

                foreach (MenuItem item in maMenuItems)
                {
                    // Half the title length is added before and after each item so its position is
                    // its center; integer division drops odd characters.
                    x += (item.mTitle.Length / 2) * mItemSpacing; // Spacing based on length of the text
                    item.setPosition(new Vector2(x, y));
                    x += (item.mTitle.Length / 2) * mItemSpacing;
                }
            }
        }

        public void addOnOffMusicToggle(string itemTitle)
        {
            // Toggle items always start in the selected state, whatever their position in the
            // list.
            MenuOnOffSelectItem newItem = new MenuOnOffSelectItem(this, mGame, itemTitle, true, new Game1.SetIntegerValue(this.mGame.ToggleMusic));
            newItem.mCurrentOptionIndex = 0;
            maMenuItems.Add(newItem);

            updateItemPositions();
        }

        public void addOnOffTooltipToggle(string itemTitle)
        {
            MenuOnOffSelectItem newItem = new MenuOnOffSelectItem(this, mGame, itemTitle, true, new Game1.SetIntegerValue(this.mGame.ToggleToolTips));
            newItem.mCurrentOptionIndex = 0;
            maMenuItems.Add(newItem);

            updateItemPositions();
        }

        public void addShowHelpButton(string itemTitle)
        {
            MenuButton newItem = new MenuButton(this, mGame, itemTitle, maMenuItems.Count == 0, new Game1.VoidCallback(this.mGame.ShowHelp));
            newItem.mFadeBeforeCallback = true;
            newItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newItem);

            updateItemPositions();
        }

        public void addClearSaveCallbackButton(string itemTitle)
        {
            MenuButton newItem = new MenuButton(this, mGame, itemTitle, maMenuItems.Count == 0, new Game1.VoidCallback(mGame.ClearSaveGame));
            // Selecting this item keeps the menu open and runs its callback immediately.
            newItem.mFadeBeforeCallback = false;
            newItem.mDisableParentMenuOnSelect = false;
            maMenuItems.Add(newItem);

            updateItemPositions();
        }

        public void addCreditsButton(string itemTitle)
        {
            MenuButton newItem = new MenuButton(this, mGame, itemTitle, maMenuItems.Count == 0, new Game1.VoidCallback(mGame.ShowCredits));
            newItem.mFadeBeforeCallback = true;
            maMenuItems.Add(newItem);

            updateItemPositions();
        }

        public void addStartGameCallbackButton(string itemTitle)
        {
            MenuButton newItem = new MenuButton(this, mGame, itemTitle, maMenuItems.Count == 0, new Game1.VoidCallback(this.mGame.StartGame));
            newItem.mFadeBeforeCallback = true;
            newItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newItem);

            updateItemPositions();
        }

        public void addLoadGameCallbackButton(string itemTitle)
        {
            MenuButton newItem = new MenuButton(this, mGame, itemTitle, maMenuItems.Count == 0, new Game1.VoidCallback(this.mGame.LoadGame));
            newItem.mFadeBeforeCallback = true;
            newItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newItem);

            updateItemPositions();
        }

        public void addQuitGameCallbackButton(string itemTitle)
        {
            MenuButton newItem = new MenuButton(this, mGame, itemTitle, maMenuItems.Count == 0, new Game1.VoidCallback(this.mGame.mGameState.PromptQuitConfirm));
            maMenuItems.Add(newItem);

            updateItemPositions();
        }
    }
}
