/*
 * Base menu entry that tracks whether it is selected and eases its font scale over mFontScaleTime
 * after a selection change. When it is selected and A is pressed, it plays the select sound and
 * calls the overridable onItemPressed. Draw writes the title red when selected and white
 * otherwise, with alpha taken from the caller's fraction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using XNACommon;

namespace BasicXNAProject
{
    class MenuItem
    {
        public string mTitle;
        protected bool mSelected;
        protected Game1 mGame;
        protected float mFontScale;
        float mFontScaleTime = 0.2f;
        /// <summary>
        /// With mMaxFontScale at 1.0, both easing formulas give exactly 1.0, so the scale stays
        /// constant.
        /// </summary>
        float mMaxFontScale = 1.0f;
        public Vector2 mPosition;
        protected Menu mParentMenu;
        float mTimeSinceStateChange;
        int mUpdatesSinceStateChange;        

        /// <summary>
        /// topItem becomes the initial selected state.
        /// </summary>
        public MenuItem(Menu parentMenu, Game1 game, string title, bool topItem)
        {
            mParentMenu = parentMenu;
            mGame = game;
            mTitle = title;
            mFontScale = 1.0f;
            resetScaleTime(topItem);
        }

        /// <summary>
        /// Setting the timer to mFontScaleTime makes the next update compute a full step, so the
        /// scale lands at its end value without easing.
        /// </summary>
        public void resetScaleTime(bool currentlySelected)
        {
            mUpdatesSinceStateChange = 0;
            mTimeSinceStateChange = mFontScaleTime;
            mSelected = currentlySelected;
        }

        public void setPosition(Vector2 position)
        {
            mPosition = position;
        }

        public virtual void Update(float timeStep, bool selected)
        {
            if (selected != mSelected)
            {
                mTimeSinceStateChange = 0.0f;
                mUpdatesSinceStateChange = 0;
            }
            else
            {
                mTimeSinceStateChange += timeStep;
                // Example: with mFontScaleTime 0.2 and 0.1 elapsed, rStep is 0.5, halfway between
                // 1.0 and mMaxFontScale; past 0.2 it holds at 1.0.
                float rStep = mTimeSinceStateChange / mFontScaleTime;
                if (rStep > 1.0f)
                {
                    rStep = 1.0f;
                }
                if (mSelected)
                {
                    mFontScale = 1.0f + (mMaxFontScale - 1.0f) * rStep;
                }
                else
                {
                    mFontScale = mMaxFontScale - (mMaxFontScale - 1.0f) * rStep;
                }
            }
            mSelected = selected;

            // The mUpdatesSinceStateChange > 0 test ignores A on the same update in which the
            // selection changed or resetScaleTime ran.
            if (mSelected && mUpdatesSinceStateChange > 0
            && mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_A, (int)mParentMenu.mActivePadIndex))
            {
                mGame.mRenderObjects.mPauseMenuSelect.Play(0.4f, 0.0f, 0.0f);
                onItemPressed();
            }
            mUpdatesSinceStateChange++;
        }

        public virtual void onItemPressed()
        {
        }

        public virtual void Draw(float alphaFraction)
        {
            Color textColor = Color.Red;
            if (!mSelected)
            {
                textColor = Color.White;
            }

            // An alphaFraction of 0.5 gives alpha 127, because the Byte cast truncates 127.5.
            textColor.A = (Byte)(255 * alphaFraction);

            if (mSelected)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle, textColor, mFontScale);
            }
            else
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle, textColor, mFontScale);
            }
        }
    }
}
