/*
 * Two-option horizontal select entry shown as On or Off. Index 0 is On and index 1 is Off, and the
 * callback receives that raw index.
 */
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
    class MenuOnOffSelectItem : MenuHorizontalSelectItem
    {
        public MenuOnOffSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback)
            : base(parentMenu, game, title, selected, callback)
        {
            mNumOptions = 2;
            // Starts on Off. No callback fires for this initial value, because onItemChange runs
            // only when Update changes the index.
            mCurrentOptionIndex = 1;
        }

        public override void Draw(float alphaFraction)
        {
            Color fontColor = Color.White;

            if (mSelected)
            {
                fontColor = Color.Red;
            }

            fontColor.A = (byte)(255.0f * alphaFraction);

            if (mCurrentOptionIndex == 0)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": On", fontColor, mFontScale);
            }
            else
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": Off", fontColor, mFontScale);
            }
        }


        /// <summary>
        /// Reports 0 for On and 1 for Off, so the receiver must treat 0 as enabled.
        /// </summary>
        public override void onItemChange()
        {
            if (mIntegerValueCallback != null)
            {
                mIntegerValueCallback.Invoke(mCurrentOptionIndex);
            }
        }
    }
}
