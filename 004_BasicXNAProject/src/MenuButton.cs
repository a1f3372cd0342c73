/*
 * Menu entry that runs a no-argument callback when the base item reports an A press. It can first
 * disable its parent menu, and it can hand the callback to the parent menu's FadeToBlack with 1.0
 * instead of calling it directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace BasicXNAProject
{
    class MenuButton : MenuItem
    {
        Game1.VoidCallback mCallback;
        public bool mFadeBeforeCallback = false;
        public bool mDisableParentMenuOnSelect = false;

        public MenuButton(Menu parentMenu, Game1 game, string title, bool selected, Game1.VoidCallback callback)
            : base(parentMenu, game, title, selected)
        {
            mCallback = callback;
        }

        public override void onItemPressed()
        {
            // With no callback set, a press changes nothing, not even the parent menu's enabled
            // flag.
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
                    mCallback();
                }
            }
        }
    }
}
