/*
 * Base menu entry that draws its title and eases its font scale between 1.0 and mMaxFontScale as
 * it gains or loses selection. The owning menu calls Update each frame with the item's selection
 * state. A change resets the timers, and the following frames animate the scale over
 * mFontScaleTime seconds. Update also turns an A press on the parent menu's active pad into
 * onItemPressed, which subclasses override.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNACommon;

namespace BasicXNAProject
{
    class MenuItem
    {
        public String mTitle;
        protected bool mSelected;

        protected Game1 mGame;
        protected float mFontScale;
        public Vector2 mPosition;
        protected Menu mParentMenu;

        /// <summary>
        /// With 0.2 s and a maximum of 1.7, a selected item 0.1 s after the change has fraction 0.5
        /// and scale 1 + 0.7 * 0.5 = 1.35.
        /// </summary>
        float mFontScaleTime = 0.2f;
        float mMaxFontScale = 1.7f;

        float mTimeSinceStateChange;
        int mUpdatesSinceStateChange;

        public MenuItem(Menu parentMenu, Game1 game, string title, bool topItem)
        {
            mParentMenu = parentMenu;
            mGame = game;
            mTitle = title;
            mFontScale = 1.0f;
            resetScaleTime(topItem);
        }

        /// <summary>
        /// Setting the elapsed time to the full duration makes the next Update clamp the fraction
        /// to 1, so the scale jumps straight to its final value.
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
            // On the frame selection changes the scale is left as it is; easing starts on the next
            // frame.
            if (selected != mSelected)
            {
                mTimeSinceStateChange = 0;
                mUpdatesSinceStateChange = 0;
            }
            else
            {
                mTimeSinceStateChange += timeStep;

                float fraction = mTimeSinceStateChange / mFontScaleTime;

                if (fraction > 1.0f)
                    fraction = 1.0f;

                if (mSelected)
                {
                    mFontScale = 1.0f + (mMaxFontScale - 1.0f) * fraction;
                }
                else
                {
                    mFontScale = mMaxFontScale - (mMaxFontScale - 1.0f) * fraction;
                }
            }

            mSelected = selected;

            // The counter is 0 on the frame selection changes and after resetScaleTime, so an A
            // press on that frame is ignored and only counts from the following frame.
            if (mSelected && mUpdatesSinceStateChange > 0 &&  mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_A, (int)mParentMenu.mActivePadIndex))
            {
                onItemPressed();
            }
            
            mUpdatesSinceStateChange++;
        }

        public virtual void onItemPressed() { }

        public virtual void Draw(float alphaFraction)
        {
            Color fontColor = Color.Red;

            if (!mSelected)
            {
                fontColor = Color.White;
            }

            // alphaFraction is expected in 0 to 1 so the byte cast stays in range; 0.5 gives alpha
            // 127.
            fontColor.A = (byte)(255.0f * alphaFraction);

            if (mSelected)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle, fontColor, mFontScale);
            }
            else
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle, fontColor, mFontScale);
            }
        }
    }
}
