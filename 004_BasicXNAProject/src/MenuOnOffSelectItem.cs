/*
 * Two-option select item shown as On or Off. A toggles it and left or right step between the two,
 * and each change passes the raw index to the integer callback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace BasicXNAProject
{
    class MenuOnOffSelectItem : MenuHorizontalSelectItem
    {
        public MenuOnOffSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback)
            : base(parentMenu, game, title, selected, callback)
        {
            // Index 0 means On and 1 means Off, so the item starts Off and the callback receives 0
            // for On.
            mNumOptions = 2;
            mCurrentOptionIndex = 1;
        }

        public override void Draw(float alphaFraction)
        {
            Color textColor = Color.White;
            if (mSelected)
            {
                textColor = Color.Red;
            }

            textColor.A = (Byte)(255 * alphaFraction);

            if (mCurrentOptionIndex == 0)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": On", textColor, mFontScale);
            }
            else
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": Off", textColor, mFontScale);
            }
        }

        /// <summary>
        /// Replaces the base press: it toggles the index and always notifies, whereas horizontal
        /// steps notify only when the clamped index actually moves.
        /// </summary>
        public override void onItemPressed()
        {
            if (mCurrentOptionIndex == 0)
            {
                mCurrentOptionIndex = 1;
                onItemChange();
            }
            else
            {
                mCurrentOptionIndex = 0;
                onItemChange();
            }
        }

        public override void onItemChange()
        {
            if (mIntegerValueCallback != null)
            {
                mIntegerValueCallback(mCurrentOptionIndex);
            }
        }
    }
}
