/*
 * A fading text panel of up to six lines, drawn at a fixed spot on screen. Activate stores the
 * text and a lifetime. Update counts mrActiveTime up while that lifetime lasts and back down once
 * it runs out or the menu fades to black. Render maps mrActiveTime to an eased factor that both
 * unfolds the box and fades its text. Render clears mbActive once mrActiveTime goes negative.
 * Render opens and closes its own sprite batch, so it must not be called inside another Begin/End
 * pair.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;


namespace BasicXNAProject
{
    public class ToolTip
    {
        bool mbActive;
        float mrLife;
        /// <summary>
        /// mrLife counts down the requested display time, while mrActiveTime drives the open/close
        /// animation.
        /// </summary>
        float mrActiveTime;

        Game1 mGame;

        string mLine1;
        string mLine2;
        string mLine3;
        string mLine4;
        string mLine5;
        string mLine6;

        bool mbHidden = false;

        public Vector2 mAButtonPosition = Vector2.Zero;
        public Vector2 mBButtonPosition = Vector2.Zero;

        public bool mbAButtonVisible = false;
        public bool mbBButtonVisible = false;

        /// <summary>
        /// mDisabled only blocks new Activate calls. A tip that is already showing keeps running.
        /// </summary>
        public bool mDisabled = false;

        public ToolTip(Game1 lGame)
        {
            mGame = lGame;
            mbActive = false;
        }

        /// <summary>
        /// Hiding only skips drawing, and Update keeps advancing the timers.
        /// </summary>
        public void Hide()
        {
            mbHidden = true;
        }

        public void Show()
        {
            mbHidden = false;
        }

        /// <summary>
        /// Restarting mrActiveTime at zero makes every activation open from closed. Both button
        /// icons are hidden, so they must be re-enabled after this call.
        /// </summary>
        public void Activate(float lrTime, string Line1, string Line2, string Line3, string Line4, string Line5, string Line6)
        {
            if (mDisabled)
                return;
            mrLife = lrTime;
            mLine1 = Line1;
            mLine2 = Line2;
            mLine3 = Line3;
            mLine4 = Line4;
            mLine5 = Line5;
            mLine6 = Line6;
            mrActiveTime = 0;
            mbActive = true;
            mbAButtonVisible = false;
            mbBButtonVisible = false;
        }

        public void Deactivate()
        {
            // With mrLife at zero, the next Update with a positive step makes it negative and the
            // closing animation starts.
            mrLife = 0.0f;
        }

        public void Render()
        {
            float heightOffset = 0;
            if (mLine1 != null)
                if (mLine1 != "")
                    heightOffset = 40.0f * 1;
            if (mLine2 != null)
                if (mLine2 != "")
                    heightOffset = 40.0f * 2;
            if (mLine3 != null)
                if (mLine3 != "")
                    heightOffset = 40.0f * 3;
            if (mLine4 != null)
                if (mLine4 != "")
                    heightOffset = 40.0f * 4;
            if (mLine5 != null)
                if (mLine5 != "")
                    heightOffset = 40.0f * 5;
            if (mLine6 != null)
                if (mLine6 != "")
                    heightOffset = 40.0f * 6;
            heightOffset += 4;

            // Opening reaches full size after 0.5 of accumulated time. Closing only starts
            // shrinking once mrActiveTime falls below 0.5.
            float rAlpha = (mrActiveTime * 2.0f);
            if (rAlpha > 1.0f)
                rAlpha = 1.0f;
            if (rAlpha < 0.0f)
            {
                mbActive = false;
                return;
            }
            // Squaring eases the animation. At mrActiveTime 0.25, rAlpha is 0.5, then 0.25, and
            // three lines give (120 + 4) × 0.25 = 31 pixels of height.
            rAlpha *= rAlpha;
            heightOffset *= rAlpha;

            float startHeight = 130;

            // A zero height means the box is fully closed, so the batch is never begun; a hidden
            // box is not drawn either.
            if (heightOffset == 0 || mbHidden)
            {
                return;
            }

            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mBevelledBox, new Rectangle(764, (int)startHeight - 4, 388, (int)heightOffset + 8), new Color(0, 0, 0, 96));

            float xDist = 960;
            // rAlpha is already squared, so the text alpha is the raw factor to the sixth power.
            // At a raw 0.5 this is about 0.016, so text appears well after the box starts opening.
            Color fadeColor = new Color(new Vector4(1,1,1,rAlpha*rAlpha * rAlpha));
            // Lines start stacked at height 114 and spread to 40-pixel spacing as rAlpha
            // approaches 1.
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mSmallFont, new Vector2(xDist, startHeight - 16 + 40 * 1*rAlpha), mLine1, fadeColor, 1.0f);
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mSmallFont, new Vector2(xDist, startHeight - 16  + 40 * 2 * rAlpha), mLine2, fadeColor, 1.0f);
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mSmallFont, new Vector2(xDist, startHeight - 16  + 40 * 3 * rAlpha), mLine3, fadeColor, 1.0f);
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mSmallFont, new Vector2(xDist, startHeight - 16  + 40 * 4 * rAlpha), mLine4, fadeColor, 1.0f);
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mSmallFont, new Vector2(xDist, startHeight - 16 + 40 * 5 * rAlpha), mLine5, fadeColor, 1.0f);
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mSmallFont, new Vector2(xDist, startHeight - 16 + 40 * 6 * rAlpha), mLine6, fadeColor, 1.0f);

            if (mbAButtonVisible)
            {
                Texture2D tex = mGame.mRenderObjects.mAButtonTexture;
                // The button offset is scaled by rAlpha, so the icon slides out from the panel's
                // top edge along with the text.
                mGame.mSpriteBatch.Draw(tex, mAButtonPosition * rAlpha + new Vector2(xDist, startHeight - 16+rAlpha), null, fadeColor, 0.0f, new Vector2((float)(tex.Width / 2), (float)(tex.Height / 2)), 0.3f, SpriteEffects.None, 0.0f);
            }
            if (mbBButtonVisible)
            {
                Texture2D tex = mGame.mRenderObjects.mBButtonTexture;
                mGame.mSpriteBatch.Draw(tex, mBButtonPosition * rAlpha + new Vector2(xDist, startHeight - 16+rAlpha), null, fadeColor, 0.0f, new Vector2((float)(tex.Width / 2), (float)(tex.Height / 2)), 0.3f, SpriteEffects.None, 0.0f);
            }
            mGame.mSpriteBatch.End();
        }

        public void Update(float lrStep)
        {
            mrLife -= lrStep;
            if (mbActive)
            {
                if (mrLife < 0 || mGame.mMenu.mFadingToBlack)
                {
                    // While active, mrActiveTime grows without limit. Capping it at 5 means
                    // closing keeps the panel fully open for at most 4.5 of accumulated time, then
                    // fades over the final 0.5.
                    if (mrActiveTime > 5.0f)
                        mrActiveTime = 5.0f;
                    mrActiveTime -= lrStep;
                }
                else
                    mrActiveTime += lrStep;
            }
        }
    }
}
