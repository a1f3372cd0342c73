using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BUTTON = XNACommon.XNAInputController.XNAInputData.InputDataButtons;

namespace BasicXNAProject
{
    /// <summary>
    /// Game menu controller
    /// </summary>
    public class Menu
    {
        private Game1 mGame;

        /// <summary>
        /// Is the menu currently active / visible?
        /// </summary>
        public bool mEnabled;

        /// <summary>
        /// The title that appears at the top of the menu
        /// </summary>
        private string mMenuTitle;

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
                    }
                    else if (mGame.mInputController.wasButtonPressed(BUTTON.DPAD_LEFT, (int)mActivePadIndex))
                    {
                        mSelectedItemIndex--;
                    }
                }
                else
                {
                    if (mGame.mInputController.wasButtonPressed(BUTTON.DPAD_DOWN, (int)mActivePadIndex))
                    {
                        mSelectedItemIndex++;
                    }
                    else if (mGame.mInputController.wasButtonPressed(BUTTON.DPAD_UP, (int)mActivePadIndex))
                    {
                        mSelectedItemIndex--;
                    }
                }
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
            // Reaching here means the menu is enabled, so the inactive count restarts from zero.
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
                    mActiveFraction = 0.0f;
                }

                // Draw each menu item...
                foreach (MenuItem item in maMenuItems)
                {
                    // Cubing the fraction gives items a slow start; for example 0.5 becomes
                    // 0.125.
                    item.Draw(mActiveFraction * mActiveFraction * mActiveFraction); // Bit of ease in / ease out action...
                }
                this.mGame.mSpriteBatch.End();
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
                y = mGame.mGraphics.PreferredBackBufferHeight / 2 - maMenuItems.Count / 2 * mItemSpacing;

                foreach (MenuItem item in maMenuItems)
                {
                    item.setPosition(new Vector2(x, y));
                    y += mItemSpacing;
                }
            }
            else // If we're centering the menu horizontally...
            {
                x = mGame.mGraphics.PreferredBackBufferWidth / 2 - maMenuItems.Count / 2 * mItemSpacing;
                y = mGame.mGraphics.PreferredBackBufferHeight - mGame.mGraphics.PreferredBackBufferHeight / 6;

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
            MenuButton newItem = new MenuButton(this, mGame, itemTitle, maMenuItems.Count == 0, new Game1.VoidCallback(this.mGame.QuitGame));
            maMenuItems.Add(newItem);

            updateItemPositions();
        }
    }
}
