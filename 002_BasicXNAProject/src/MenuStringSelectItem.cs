/*
 * Horizontal select entry over a list of strings added one at a time. Draw shows the current
 * string after the title, and the callback receives the string's index, not its text.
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
    class MenuStringSelectItem : MenuHorizontalSelectItem
    {
        private List<String> mStrings;
        public MenuStringSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback)
            : base(parentMenu, game, title, selected, callback)
        {
            mCurrentOptionIndex = 0;
            mStrings = new List<string>();
        }

        /// <summary>
        /// Each addition raises mNumOptions, so strings can be added after construction; the order
        /// of addition sets their indices.
        /// </summary>
        public void addString(String newString)
        {
            mStrings.Add(newString);
            mNumOptions = mStrings.Count();
        }

        public override void Draw(float alphaFraction)
        {
            // With no strings nothing is drawn, which keeps the list lookup below from running on
            // an empty list.
            if (mNumOptions == 0) { return; }

            Color fontColor = Color.White;

            if (mSelected)
            {
                fontColor = Color.Red;
            }

            fontColor.A = (byte)(255.0f * alphaFraction);

            if (mCurrentOptionIndex == 0)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mStrings[mCurrentOptionIndex], fontColor, mFontScale);
            }
            else
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mStrings[mCurrentOptionIndex], fontColor, mFontScale);
            }
        }


        /// <summary>
        /// Only the index is reported, so the receiver must know the order in which the strings
        /// were added.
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
