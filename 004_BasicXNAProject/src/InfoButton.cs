/*
 * A labelled icon whose icon and title fade in and out together. Update moves mActiveTimer toward
 * mMaxActiveTime while mActive is set and back toward zero otherwise. Render turns that timer into
 * alpha. Setting mbSelected makes the next Render add a glow and a particle burst. Render draws
 * into a sprite batch the caller has already begun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace BasicXNAProject
{
    public class InfoButton 
    {
        Texture2D mTexture;
        public string mTitle;
        Vector2 mPosition;

        Game1 mGame;

        public bool mActive = false;
        public float mActiveTimer = 0.0f;
        public float mMaxActiveTime = 0.2f;

        public bool mbSelected = false;

        public InfoButton(Game1 game, Texture2D texture, string text, Vector2 position)
        {
            mGame = game;
            mTexture = texture;
            mTitle = text;
            mPosition = position;
        }

        public void Render()
        {
            Color c = Color.White;
            // Update keeps the timer within [0, mMaxActiveTime], so alpha runs from 0 to 255. A
            // timer of 0.1 with the default 0.2 gives 127.5, which truncates to 127.
            c.A = (byte)(255.0f * (mActiveTimer / mMaxActiveTime));
            mGame.mSpriteBatch.Draw(mTexture, mPosition, null, c, 0.0f, new Vector2(mTexture.Width / 2, mTexture.Height / 2), 0.3f, SpriteEffects.None, 0.0f);

            if (mbSelected)
            {
                // The glow needs additive blending, so the caller's batch is ended and a separate
                // additive batch draws the icon at double scale. An alpha-blend batch is then
                // reopened for the caller to end.
                mGame.mSpriteBatch.End();
                mGame.mSpriteBatch.Begin(SpriteBlendMode.Additive);
               mGame.mSpriteBatch.Draw(mTexture, mPosition, null, c, 0.0f, new Vector2(mTexture.Width / 2, mTexture.Height / 2), 0.6f, SpriteEffects.None, 0.0f);
                mGame.mSpriteBatch.End();

                mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                for (int i = 0; i < 64; i++)
                {
                    Vector2 position = mPosition;
                    int nMaxVelocity = 75;
                    float life = 0.8f * ((float)mGame.mRand.NextDouble());
                    // Random.Next excludes its upper bound, so each velocity component is an
                    // integer from -75 to 74.
                    Vector2 velocity = new Vector2(mGame.mRand.Next(-nMaxVelocity, nMaxVelocity), mGame.mRand.Next(-nMaxVelocity, nMaxVelocity));
                    mGame.mParticleSystem.AddDirectionalExpandingParticle(position, velocity, mTexture, true, true, 0.1f, life, new Vector4(1, 1, 1, 1), 0.0f, 1.0f, 0.0f, 0.0f);
                }
                // Clearing the flag makes the burst fire once per selection, not every frame.
                mbSelected = false;
            }

            mGame.DrawNonCenteredStringWithShadow(mGame.mRenderObjects.mSmallFont, mPosition + new Vector2(23, -14), mTitle, c, 1.0f);
        }

        public void Update(float timeStep)
        {
            // With a step of 0.05, the fade from 0 to the default 0.2 takes four updates.
            if (mActive)
                mActiveTimer += timeStep;
            else
                mActiveTimer -= timeStep;

            if (mActiveTimer > mMaxActiveTime)
                mActiveTimer = mMaxActiveTime;
            else if (mActiveTimer < 0)
                mActiveTimer = 0.0f;
        }
    }
}
