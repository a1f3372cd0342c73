/*
 * Horizontal select item that cycles through a list of strings added one at a time. It draws the
 * title with the current string and hands the callback the index, not the string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace BasicXNAProject
{
    class MenuStringSelectItem : MenuHorizontalSelectItem
    {
        List<string> mStrings;
        public MenuStringSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback)
            : base(parentMenu, game, title, selected, callback)
        {
            mCurrentOptionIndex = 0;
            mStrings = new List<string>();
        }

        /// <summary>
        /// Each added string raises mNumOptions, so the index range grows with the list, and the
        /// order of adding fixes each string's index.
        /// </summary>
        public void addString(string newString)
        {
            mStrings.Add(newString);
            mNumOptions = mStrings.Count();
        }

        public override void Draw(float alphaFraction)
        {
            // Nothing is drawn until at least one string exists, which keeps the lookup at index 0
            // in range before any input.
            if (mNumOptions == 0)
            {
                return;
            }
            Color textColor = Color.White;
            if (mSelected)
            {
                textColor = Color.Red;
            }

            textColor.A = (Byte)(255 * alphaFraction);

            if (mCurrentOptionIndex == 0)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mStrings[mCurrentOptionIndex], textColor, mFontScale);
            }
            else
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mStrings[mCurrentOptionIndex], textColor, mFontScale);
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
