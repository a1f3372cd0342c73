using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace XNACommon
{
    /// <summary>
    /// One pooled sprite particle of PG2DParticleSystem. The system owns the pool: after each
    /// Update it frees the particle once mrAlpha + mrBaseAlpha reaches zero, or once Update has
    /// cleared mbActive because the particle shrank away.
    /// </summary>
    public class PG2DParticle
    {
        public int mArrayIndex;
        public bool mbActive;

        /// <summary>
        /// Cleared by Activate and set by the first Update that moves the particle, so a particle
        /// is never drawn before it has a colour.
        /// </summary>
        public bool mbHadUpdate;

        /// <summary>
        /// Seconds left before the particle starts to move, age and fade.
        /// </summary>
        public float mrDelay;

        public Vector3 mPos;
        public Vector3 mMomentum;
        public Vector3 mGravityDir;
        public bool mbGravity;

        /// <summary>
        /// Momentum is multiplied by this every update; 1 means no friction.
        /// </summary>
        public float mrFriction;

        public Vector4 mColor;
        public Color mDrawColor;

        /// <summary>
        /// Runs from 255 down to 0 over the life span, and is changed by mrFadeAfter more each
        /// second.
        /// </summary>
        public float mrAlpha;
        public float mrBaseAlpha;
        public float mrFadeAfter;

        public Texture2D mSpriteTexture;
        public Rectangle? mSourceRectangle;
        public Vector2 mSpriteTextureOrigin;

        public float mrRotation;
        public float mrScale;
        public float mrScaleRate;
        public float mrMaxScale;

        float mrLifeSpan;
        float mrAge;
        bool mbFaceDir;

        public void Activate(Vector3 lPos, Vector3 lMom, bool lbGravity, bool lbFriction, float lrLifeSpan, Texture2D lTexture, float lrScale)
        {
            mbActive = true;
            mbHadUpdate = false;
            mrDelay = 0.0f;

            mPos = lPos;
            mMomentum = lMom;
            mGravityDir = Vector3.Zero;
            mbGravity = lbGravity;
            mrFriction = lbFriction ? 0.98f : 1.0f;

            mColor = Vector4.One;
            mDrawColor = Color.White;
            mrAlpha = 255.0f;
            mrBaseAlpha = 0.0f;
            mrFadeAfter = 0.0f;

            mSpriteTexture = lTexture;
            mSourceRectangle = null;
            mSpriteTextureOrigin = new Vector2(lTexture.Width / 2, lTexture.Height / 2);

            mrRotation = 0.0f;
            mrScale = lrScale;
            mrScaleRate = 0.0f;
            mrMaxScale = lrScale;

            mrLifeSpan = lrLifeSpan;
            mrAge = 0.0f;
            mbFaceDir = false;
        }

        /// <summary>
        /// Turns the sprite to face along its momentum on every update.
        /// </summary>
        public void SetFaceDirOn()
        {
            mbFaceDir = true;
        }

        public void Update(float lrStep)
        {
            if (mrDelay > 0)
            {
                mrDelay -= lrStep;
                return;
            }

            if (mbGravity)
            {
                mMomentum += mGravityDir * lrStep;
            }

            mMomentum *= mrFriction;
            mPos += mMomentum * lrStep;

            mrScale += mrScaleRate * lrStep;
            if (mrScale > mrMaxScale)
            {
                mrScale = mrMaxScale;
            }
            if (mrScale <= 0) //Shrunk away
            {
                mbActive = false;
            }

            if (mbFaceDir && mMomentum != Vector3.Zero)
            {
                mrRotation = (float)Math.Atan2(mMomentum.Y, mMomentum.X);
            }

            mrAge += lrStep;
            mrAlpha = 255.0f * (1.0f - mrAge / mrLifeSpan) + mrFadeAfter * mrAge;

            mbHadUpdate = true;
        }
    }
}
