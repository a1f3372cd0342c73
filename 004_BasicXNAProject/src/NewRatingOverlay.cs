/*
 * Shows a timed "you were rated" banner. A dark strip over the middle third of the window fades
 * in, then a header slides in, then the rater's name fades in, and finally a star rating that the
 * player cannot change appears. Activate starts it, and Update moves a chain of timers forward
 * each frame, where each stage starts only once the one before it is full. Render draws every
 * element from those timers. When the total time runs out, Update closes the banner and the timers
 * count back down to zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace BasicXNAProject
{
    public class NewRatingOverlay
    {
        private Game1 mGame;

        /// <summary>
        /// Seconds that must pass after the overlay closes before it shows again; while shown it
        /// stays active for mTotalActiveTime (3 s) before closing itself.
        /// </summary>
        private float mMinTimeSpanBetweenActivates = 30.0f;
        /// <summary>
        /// This starts equal to the cooldown, but Activate needs it to be strictly greater, so at
        /// least one inactive Update must pass before the first activation can succeed.
        /// </summary>
        private float mTimeSinceLastActivate = 30.0f;

        private float mTotalActiveTime = 3.0f;
        /// <summary>
        /// This is the fade-in length of the background, and mActivateTimer is kept within 0 to
        /// this value.
        /// </summary>
        private float mMaxActiveTime = 0.4f;
        private float mHeaderTextOnTime = 0.2f;
        private float mRaterTextOnTime = 0.2f;
        private bool mActive;
        private float mTotalTimer = 0;
        private float mActivateTimer = 0;
        private float mHeaderTextOnTimer = 0;
        private float mRaterTextOnTimer = 0;

        private int mBackgroundAlpha = 120;

        public StarRating mStarRating;
        public String mRaterName = "exampleRater";

        public NewRatingOverlay(Game1 game)
        {
            mGame = game;
            mStarRating = new StarRating(game);
            mStarRating.Activate();
            mStarRating.mPosition = new Vector2(950, 350);
            mStarRating.mCurrentRating = 4;
            mStarRating.mVisible = false;
            mStarRating.mMaxFadeTime = 0.3f;
            // The rating is fixed and cannot be changed by the player; it stays hidden until
            // Update reveals it after the rater text is fully shown.
            mStarRating.mControlEnabled = false;
        }

        public void Render()
        {
            Rectangle backgroundRec = new Rectangle(0, mGame.mWindowHeight / 3, mGame.mWindowWidth, mGame.mWindowHeight / 3);
            Color backgroundColor = Color.Black;
            float t = mActivateTimer / mMaxActiveTime;
            // t runs from 0 to 1, so alpha runs from 0 to 120; for example, 0.2 s into activation
            // gives t = 0.5 and alpha 60.
            backgroundColor.A = (byte)(mBackgroundAlpha * t);
            mGame.mSpriteBatch.Draw(mGame.mMenu.mOverlayTexture, backgroundRec, backgroundColor);

            float h = mHeaderTextOnTimer / mHeaderTextOnTime;
            // h runs from 0 to 1, which slides the header's x position from -500 to 400.
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mBigFont, new Vector2(-500 + 900 * h, (float)(mGame.mWindowHeight / 2)), "YOU WERE RATED!", Color.White, 1.0f);
            float r = mRaterTextOnTimer / mRaterTextOnTime;
            Color raterColor = Color.White;
            raterColor.A = (byte)(255 * r);
            mGame.DrawRightJustifiedStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(730, (float)(mGame.mWindowHeight / 2 + 30)), "by " + mRaterName, raterColor, 1.0f);
            mStarRating.Render(false, false);
        }

        public void Update(float timeStep)
        {
            mStarRating.Update(timeStep);
            if (mActive)
            {
                // This is held at zero while the banner is shown, so the cooldown is measured from
                // deactivation.
                mTimeSinceLastActivate = 0;
                mActivateTimer += timeStep;
                mTotalTimer += timeStep;

                // if i should deactivate 
                if (mTotalTimer > mTotalActiveTime)
                {
                    this.Deactivate();
                    mTotalTimer = 0;
                    // Returning here skips this frame's stage clamping, and the timers begin
                    // counting down on the next Update.
                    return;
                }
            }
            else
            {
                mTimeSinceLastActivate += timeStep;
                mActivateTimer -= timeStep;
                mHeaderTextOnTimer -= timeStep;
                mRaterTextOnTimer -= timeStep;
                if (mRaterTextOnTimer < 0)
                    mRaterTextOnTimer = 0;
                if (mHeaderTextOnTimer < 0)
                    mHeaderTextOnTimer = 0;
            }

            if (mActivateTimer > mMaxActiveTime)
            {
                mActivateTimer = mMaxActiveTime;
                // Each stage advances only after the previous one has filled: background, then
                // header, then rater name, then the stars.
                mHeaderTextOnTimer += timeStep;
            }
            else if (mActivateTimer < 0)
            {
                mActivateTimer = 0;
            }

            if (mHeaderTextOnTimer > mHeaderTextOnTime)
            {
                mHeaderTextOnTimer = mHeaderTextOnTime;
                mRaterTextOnTimer += timeStep;
            }

            if (mRaterTextOnTimer > mRaterTextOnTime)
            {
                mRaterTextOnTimer = mRaterTextOnTime;
                mStarRating.mVisible = true;
            }

        }
        public void Activate()
        {
            if (!mActive && mTimeSinceLastActivate > mMinTimeSpanBetweenActivates)
            {
                // Activation happens only in these two avatar-rating states; in any other state
                // the request is dropped, not queued.
                if (mGame.mGameState.meState == GameState.eState.SelectingAvatarToRate ||
                    mGame.mGameState.meState == GameState.eState.RatingAvatar)
                {
                    mActive = true;
                    mGame.mRenderObjects.mYouWereRated.Play(1.0f, 0, 0);
                }
            }
        }
        public void Deactivate()
        {
            if (mActive)
            {
                mActive = false;
                mStarRating.mVisible = false;
            }
        }
    }
}
