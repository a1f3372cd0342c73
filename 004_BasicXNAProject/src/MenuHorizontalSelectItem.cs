/*
 * Base for menu entries that step through options with left and right on the D-pad or left stick.
 * Update moves the index by one, then clamps or wraps it into 0 to mNumOptions - 1. It calls the
 * overridable onItemChange only when the index really moved, then lets MenuItem.Update handle
 * scaling and the A press.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using XNACommon;

namespace BasicXNAProject
{
    class MenuHorizontalSelectItem : MenuItem
    {
        /// <summary>
        /// Subclasses must set this, since it starts at 0.
        /// </summary>
        protected int mNumOptions;
        public int mCurrentOptionIndex;
        protected float mTimeSinceHorzontalStateChange;
        protected Game1.SetIntegerValue mIntegerValueCallback;
        /// <summary>
        /// When true, stepping past either end jumps to the other end; when false, the index stops
        /// at that end.
        /// </summary>
        public bool mWrapValues = false;

        public MenuHorizontalSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback)
            : base(parentMenu, game, title, selected)
        {
            mCurrentOptionIndex = 0;
            mTimeSinceHorzontalStateChange = 0;
            mIntegerValueCallback = callback;
        }

        public virtual void onItemChange()
        {
        }

        public override void Update(float timeStep, bool selected)
        {
            Int32 originalOptionIndex = mCurrentOptionIndex;
            // This tests mSelected, the state from the previous update, because base.Update copies
            // the new flag only at the end. An item that has just been moved onto ignores left and
            // right for that update.
            if (mSelected)
            {
                // Left wins over right if both arrive in one update; the stick counts past -0.5 or
                // 0.5.
                if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, (int)mParentMenu.mActivePadIndex)
                || mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mParentMenu.mActivePadIndex, -0.5f))
                {
                    mCurrentOptionIndex--;
                    mGame.mRenderObjects.mPauseMenuChange.Play(0.4f, 0.0f, 0.0f);
                }
                else
                {
                    if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, (int)mParentMenu.mActivePadIndex)
                    || mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mParentMenu.mActivePadIndex, 0.5f))
                    {
                        mCurrentOptionIndex++;
                        mGame.mRenderObjects.mPauseMenuChange.Play(0.4f, 0.0f, 0.0f);
                    }
                }
                // Example with 3 options at index 2: right gives 3, which becomes 0 when wrapping
                // or 2 when not. In the second case the index is unchanged, so onItemChange does
                // not run, though the sound has already played.
                if (mCurrentOptionIndex >= mNumOptions)
                {
                    if (mWrapValues)
                    {
                        mCurrentOptionIndex = 0;
                    }
                    else
                    {
                        mCurrentOptionIndex = mNumOptions - 1;
                    }
                }
                if (mCurrentOptionIndex < 0)
                {
                    if (mWrapValues)
                    {
                        mCurrentOptionIndex = mNumOptions - 1;
                    }
                    else
                    {
                        mCurrentOptionIndex = 0;
                    }
                }

                if (mCurrentOptionIndex != originalOptionIndex)
                {
                    mTimeSinceHorzontalStateChange = 0.0f;
                    onItemChange();
                }
                else
                {
                    mTimeSinceHorzontalStateChange += timeStep;
                }
            }

            base.Update(timeStep, selected);
        }
    }
}
