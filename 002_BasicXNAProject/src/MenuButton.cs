/*
 * Menu entry that runs a stored no-argument callback when pressed; the MenuItem base Update
 * detects the A press and calls onItemPressed. Two public flags, set by the creator after
 * construction, choose whether the parent menu is disabled first and whether the callback is
 * handed to the parent's fade instead of run at once.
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
    class MenuButton : MenuItem
    {
        Game1.VoidCallback mCallback;
        public bool mFadeBeforeCallback;

        public bool mDisableParentMenuOnSelect;

        public MenuButton(Menu parentMenu, Game1 game, string title, bool selected, Game1.VoidCallback callback) : base(parentMenu, game, title, selected)
        {
            mCallback = callback;
        }

        /// <summary>
        /// With no callback a press does nothing at all, and the parent menu is not disabled
        /// either.
        /// </summary>
        public override void onItemPressed()
        {
            if (mCallback != null)
            {
                if (mDisableParentMenuOnSelect)
                {
                    mParentMenu.mEnabled = false;
                }

                if (mFadeBeforeCallback)
                {
                    mParentMenu.FadeToBlack(1.0f, mCallback);
                }
                else
                {
                    mCallback.Invoke();
                }
            }

        }
    }
}
