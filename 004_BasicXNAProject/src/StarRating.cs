/*
 * Five-star rating widget: while it is active, right and left on the player's pad or stick raise
 * or lower a 0 to 5 rating, with a sound for each step. Update eases a fade timer and a scale
 * timer, which Render uses for alpha and size. Deactivate, unless cancelled, plays a bang and
 * spawns particle bursts for the filled stars. Update must run every frame for the fade and scale
 * to move.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using XNACommon;

namespace BasicXNAProject
{
    public class StarRating
    {
        public Game1 mGame;
        /// <summary>
        /// Count of filled stars; Update only changes it within 0 to 5.
        /// </summary>
        public int mCurrentRating;
        /// <summary>
        /// Extra part of the star after the filled ones, drawn as a quarter, half or three-quarter
        /// star.
        /// </summary>
        public float mCurrentFraction;
        /// <summary>
        /// Drawn in parentheses only when Render is asked to show it.
        /// </summary>
        public int mNumRatings;
        public Vector2 mPosition;
        public float mScale;
        /// <summary>
        /// Accumulated timeStep, clamped to 0 to mActivateTime; it drives mScale.
        /// </summary>
        float mActivateTimer;
        bool mActive;
        public bool mVisible;
        /// <summary>
        /// Clamped to 0 to mMaxFadeTime; its fraction of mMaxFadeTime sets every alpha in Render.
        /// </summary>
        public float mFadeTimer;
        public float mActivateTime = 0.2f;
        public float mMinScaleSize = 0.6f;
        public float mMaxScaleSize = 0.9f;
        public float mMaxFadeTime = 0.6f;
        /// <summary>
        /// When false, the widget still scales and fades but ignores input.
        /// </summary>
        public bool mControlEnabled = true;

        public StarRating(Game1 game)
        {
            mGame = game;
            mActive = false;
            mVisible = false;
            mActivateTimer = 0.0f;
            mCurrentRating = 0;
            mNumRatings = 0;
            mScale = mMinScaleSize;
            mPosition = new Vector2(640, 480);
        }

        public void Activate()
        {
            mActive = true;
        }

        public void Deactivate(bool cancelled)
        {
            if (mActive)
            {
                if (!cancelled)
                {
                    // Next(0, 4) picks one of the indices 0 to 3.
                    mGame.mRenderObjects.mSmallBang[mGame.mRand.Next(0, 4)].Play(0.5f, 0.0f, 0.0f);

                    for (int i = 0; i < 5; i++)
                    {
                        Vector2 smallStarPos = mPosition + new Vector2(-192 * mScale + 96 * mScale * i, 0);
                        // Filled stars burst from a row centred near (640, 360), not from
                        // mPosition. Example with mScale 0.9 and rating 3: star 0 sits at x = 640
                        // - 172.8 + 80 = 547.2.
                        Vector2 bigStarPos = new Vector2(640.0f, 360.0f) + new Vector2(-192 * mScale + 96 * mScale * i, 0);
                        bigStarPos += new Vector2((5 - mCurrentRating) * 40, 0);
                        if (i < mCurrentRating)
                        {
                            mGame.mParticleSystem.AddDirectionalExpandingParticle(bigStarPos, Vector2.Zero, mGame.mRenderObjects.mStar, true, false, 1.0f, 1.0f, new Vector4(1, 1, 1, 1), 0.0f, 1.0f, 0.0f, i / 10.0f);

                            // Each filled star also emits 64 particles from its position at
                            // mMinScaleSize spacing. Each velocity axis runs from -50 to 49 and
                            // lrLife from 0 up to 2, and the last argument rises by 0.1 per star.
                            for (int j = 0; j < 64; j++)
                            {
                                smallStarPos = mPosition + new Vector2(-192 * mMinScaleSize + 96 * mMinScaleSize * i, 0);
                                int nMaxVelocity = 50;
                                float lrLife = (float)mGame.mRand.NextDouble() * 2.0f;
                                Vector2 velocity = new Vector2(mGame.mRand.Next(-nMaxVelocity, nMaxVelocity), mGame.mRand.Next(-nMaxVelocity, nMaxVelocity));
                                mGame.mParticleSystem.AddDirectionalExpandingParticle(smallStarPos, velocity, mGame.mRenderObjects.mStar, true, true, 0.1f, lrLife, new Vector4(1, 1, 1, 1), 0.0f, 1.0f, 0.1f, 0.2f + i / 10.0f);
                            }
                        }
                    }
                }
            }

            // Cleared in every case, so a cancelled call still stops input and starts the scale
            // shrinking.
            mActive = false;
        }

        public void Render(bool faded, bool showAverageRating)
        {
            // Example: mFadeTimer 0.3 of 0.6 gives a slot alpha of 63 and an active alpha of 127;
            // faded mode lowers slots to at most 40 and hides filled stars.
            Color slotColor = new Color(0, 0, 0, (int)(127 * (mFadeTimer / mMaxFadeTime)));
            Color activeColor = new Color(255, 255, 255, (int)(255 * (mFadeTimer / mMaxFadeTime)));
            if (faded)
            {
                slotColor = new Color(0, 0, 0, (int)(40 * (mFadeTimer / mMaxFadeTime)));
            }
            for (int i = 0; i < 5; i++)
            {
                // Stars are 96 * mScale apart, starting at -192 * mScale, so the five sit at -2 to
                // +2 steps around mPosition. Each slot is drawn first, with the filled star drawn
                // over it.
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mStar, mPosition + new Vector2(-192 * mScale + 96 * mScale * i, 0), null, slotColor, 0.0f, new Vector2(32, 32), mScale, SpriteEffects.None, 0);
                if (i < mCurrentRating && !faded)
                {
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mStar, mPosition + new Vector2(-192 * mScale + 96 * mScale * i, 0), null, activeColor, 0.0f, new Vector2(32, 32), mScale, SpriteEffects.None, 0);
                }
                else
                {
                    if (i == mCurrentRating && mCurrentFraction > 0 && !faded)
                    {
                        // Example: rating 2 with fraction 0.5 draws stars 0 and 1 full and a half
                        // star at index 2; fractions above 0.66 use three quarters.
                        if (mCurrentFraction <= 0.33f)
                        {
                            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mStarQuarter, mPosition + new Vector2(-192 * mScale + 96 * mScale * i, 0), null, activeColor, 0.0f, new Vector2(32, 32), mScale, SpriteEffects.None, 0);
                        }
                        else if (mCurrentFraction <= 0.66f)
                        {
                            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mStarHalf, mPosition + new Vector2(-192 * mScale + 96 * mScale * i, 0), null, activeColor, 0.0f, new Vector2(32, 32), mScale, SpriteEffects.None, 0);
                        }
                        else
                        {
                            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mStarThreeQuarter, mPosition + new Vector2(-192 * mScale + 96 * mScale * i, 0), null, activeColor, 0.0f, new Vector2(32, 32), mScale, SpriteEffects.None, 0);
                        }
                    }
                }
            }
            if (showAverageRating)
            {
                // The count goes where a sixth star would be.
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition + new Vector2(-192 * mScale + 96 * mScale * 5, 0), "(" + mNumRatings.ToString() + ")", activeColor, mScale);
            }
        }

        public void Update(float timeStep)
        {
            if (mVisible)
            {
                mFadeTimer += timeStep;
            }
            else
            {
                mFadeTimer -= timeStep;
            }
            if (mFadeTimer > mMaxFadeTime)
            {
                mFadeTimer = mMaxFadeTime;
            }
            if (mFadeTimer < 0)
            {
                mFadeTimer = 0.0f;
            }

            if (mActive)
            {
                mActivateTimer += timeStep;
            }
            else
            {
                mActivateTimer -= timeStep;
            }

            if (mActivateTimer > mActivateTime)
            {
                mActivateTimer = mActivateTime;
            }
            if (mActivateTimer < 0)
            {
                mActivateTimer = 0.0f;
            }

            // Example: mActivateTimer 0.1 of 0.2 gives 0.6 + 0.3 * 0.5 = 0.75.
            mScale = mMinScaleSize + (mMaxScaleSize - mMinScaleSize) * (mActivateTimer / mActivateTime);

            if (mActive && mControlEnabled)
            {
                // Right wins over left in one update, and the stick counts past 0.2 either way.
                // Input is read from mGameState.mnPlayerIndex rather than from a menu pad.
                if (mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mGame.mGameState.mnPlayerIndex, 0.2f) || mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, (int)mGame.mGameState.mnPlayerIndex))
                {
                    if (mCurrentRating < 5)
                    {
                        mCurrentRating++;
                        // The sound index is the new rating, so rising uses indices 1 to 5 and
                        // falling uses 0 to 4.
                        mGame.mRenderObjects.mStarHighlight[mCurrentRating].Play(0.5f, 0.0f, 0.0f);
                    }
                }
                else
                {
                    if (mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mGame.mGameState.mnPlayerIndex, -0.2f) || mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, (int)mGame.mGameState.mnPlayerIndex))
                    {
                        if (mCurrentRating > 0)
                        {
                            mCurrentRating--;
                            mGame.mRenderObjects.mStarHighlight[mCurrentRating].Play(0.5f, 0.0f, 0.0f);
                        }
                    }
                }
            }
        }
    }
}
