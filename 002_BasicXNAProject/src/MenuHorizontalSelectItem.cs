/*
 * Base for menu entries that step through a fixed count of options with the d-pad left and right
 * buttons. Subclasses set mNumOptions and keep the option list. Update moves mCurrentOptionIndex,
 * then clamps or wraps it. It calls the virtual onItemChange so a subclass can pass the new choice
 * to its callback, and then runs the MenuItem base Update for scaling and the A button.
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
    class MenuHorizontalSelectItem : MenuItem
    {
        /// <summary>
        /// Valid indices run from 0 to mNumOptions - 1; subclasses set this, and it stays 0 here.
        /// </summary>
        protected int mNumOptions;
        public int mCurrentOptionIndex;
        protected float mTimeSinceHorzontalStateChange;
        protected Game1.SetIntegerValue mIntegerValueCallback;
        /// <summary>
        /// When true, stepping past either end jumps to the other end; when false, the default, the
        /// index sticks at the end.
        /// </summary>
        public bool mWrapValues;

        public MenuHorizontalSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback)
            : base(parentMenu, game, title, selected)
        {
            mCurrentOptionIndex = 0;
            mTimeSinceHorzontalStateChange = 0;
            mIntegerValueCallback = callback;
        }

        public virtual void onItemChange() { }

        public override void Update(float timeStep, bool selected)
        {
            int originalOptionIndex = mCurrentOptionIndex;

            // mSelected still holds the previous frame's state because base.Update runs last, so
            // d-pad input is read only once the item was already selected.
            if (mSelected)
            {
                if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, (int)(mParentMenu.mActivePadIndex)))
                {
                    mCurrentOptionIndex--;
                }
                else if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, (int)(mParentMenu.mActivePadIndex)))
                {
                    mCurrentOptionIndex++;
                }

                // With 3 options at index 2, right gives 3, which becomes 0 when wrapping or 2
                // when not; left from 0 gives -1, which becomes 2 or 0.
                if (mCurrentOptionIndex >= mNumOptions)
                {
                    if (mWrapValues)
                    {
                        mCurrentOptionIndex = 0;
                    }
                    else
                    {
                        mCurrentOptionIndex = mNumOptions - 1;
                    }
                }

                if (mCurrentOptionIndex < 0)
                {
                    if (mWrapValues)
                    {
                        mCurrentOptionIndex = mNumOptions - 1;
                    }
                    else
                    {
                        mCurrentOptionIndex = 0;
                    }
                }

                // A press against a clamped end leaves the index unchanged, so no change is
                // reported and the timer keeps counting.
                if (mCurrentOptionIndex != originalOptionIndex)
                {
                    mTimeSinceHorzontalStateChange = 0.0f;
                    onItemChange();
                }
                else
                {
                    mTimeSinceHorzontalStateChange += timeStep;
                }
            }
            base.Update(timeStep, selected);
        }
    }
}
