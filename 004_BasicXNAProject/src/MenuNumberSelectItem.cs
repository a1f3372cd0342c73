/*
 * Horizontal select item whose options are consecutive integers. The callback receives the chosen
 * integer rather than its index, and the title is drawn followed by the current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace BasicXNAProject
{
    class MenuNumberSelectItem : MenuHorizontalSelectItem
    {
        List<Int32> mValidChoices;
        public MenuNumberSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback)
            : base(parentMenu, game, title, selected, callback)
        {
            mValidChoices = new List<int>();
        }

        /// <summary>
        /// This appends rather than replaces: startIndex 3 and numItems 4 add 3, 4, 5 and 6 and set
        /// mNumOptions to 4, while numItems 0 adds nothing.
        /// </summary>
        public void addChoices(Int32 startIndex, Int32 numItems)
        {
            for (Int32 index = startIndex; index < startIndex + numItems; index++)
            {
                mValidChoices.Add(index);
            }
            mNumOptions = mValidChoices.Count();
        }

        public override void onItemChange()
        {
            if (mIntegerValueCallback != null)
            {
                mIntegerValueCallback(mValidChoices[mCurrentOptionIndex]);
            }
        }

        /// <summary>
        /// At least one choice must be added before drawing, since mValidChoices is indexed
        /// directly.
        /// </summary>
        public override void Draw(float alphaFraction)
        {
            Color textColor = Color.White;
            if (mSelected)
            {
                textColor = Color.Red;
            }

            textColor.A = (Byte)(255 * alphaFraction);
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mValidChoices[mCurrentOptionIndex], textColor, mFontScale);
        }
    }
}
