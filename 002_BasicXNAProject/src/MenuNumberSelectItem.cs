/*
 * Horizontal select entry whose options are consecutive integers added through addChoices. The
 * callback receives the chosen integer, not its index, and Draw shows that integer after the
 * title.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
    class MenuNumberSelectItem : MenuHorizontalSelectItem
    {
        private List<int> mValidChoices;

        public MenuNumberSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback)
            : base(parentMenu, game, title, selected, callback)
        {
           mValidChoices = new List<int>();
        }

        /// <summary>
        /// Appends numItems values starting at startIndex and recounts the options. addChoices(3,
        /// 4) adds 3, 4, 5 and 6, so index 2 maps to 5. Repeated calls append, and a count of 0 or
        /// less adds nothing.
        /// </summary>
        public void addChoices(int startIndex, int numItems)
        {
            for (int i = startIndex; i < startIndex + numItems; i++)
            {
                mValidChoices.Add(i);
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

        public override void Draw(float alphaFraction)
        {
            Color fontColor = Color.White;

            if (mSelected)
            {
                fontColor = Color.Red;
            }

            fontColor.A = (byte)(255.0f * alphaFraction);

            // At least one choice must have been added before drawing, since the current index is
            // read straight from the list.
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mValidChoices[mCurrentOptionIndex], fontColor, mFontScale);
        }
    }
}
