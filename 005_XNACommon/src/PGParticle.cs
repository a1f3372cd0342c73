/*
 * Runs one pooled model particle. Activate resets every per-flight field so an inactive particle
 * can be reused, and each Update then counts down its life, adds gravity to its momentum, damps it
 * by friction, moves it and can reflect it off the plane y = 0. Update does nothing until Activate
 * has set mbActive, and it clears mbActive again once the life runs out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace XNACommon
{
    /// <summary>
    /// One model particle of PGParticleSystem: it flies with its momentum, falls under gravity,
    /// can bounce off the ground plane and dies when its life span has run out.
    /// </summary>
    public class PGParticle
    {
        public bool mbActive;
        public bool mbBounceOffZeroY;

        public Vector3 mPos;
        public Vector3 mMomentum;
        public Vector3 mRotation;

        public Model mModel;
        public Texture2D mSpriteTexture;
        public BasicEffect mBasicEffect;

        ContentManager mContent;
        float mAspectRatio;

        bool mbGravity;
        float mrFriction;
        float mrLife;

        public PGParticle()
        {
            mbActive = false;
        }

        public void Init(ContentManager lContent, float lAspectRatio)
        {
            mContent = lContent;
            mAspectRatio = lAspectRatio;
        }

        public void Activate(Vector3 lPos, Vector3 lMom, bool lbGravity, bool lbFriction, float lrLifeSpan, Model lModel)
        {
            mbActive = true;
            // Bouncing is off after each Activate, so a caller that wants it sets mbBounceOffZeroY
            // after activating.
            mbBounceOffZeroY = false;
            mPos = lPos;
            mMomentum = lMom;
            mRotation = Vector3.Zero;
            mbGravity = lbGravity;
            // Friction is applied per Update, not per second: at 60 updates a second, 0.98 to the
            // 60th power leaves about 30% of the momentum after one second.
            mrFriction = lbFriction ? 0.98f : 1.0f;
            mrLife = lrLifeSpan;
            mModel = lModel;
            mSpriteTexture = null;
        }

        public void Update(float lrStep)
        {
            if (!mbActive)
            {
                return;
            }

            mrLife -= lrStep;
            // The Update that ends the life returns before moving, so the particle keeps its last
            // position.
            if (mrLife <= 0)
            {
                mbActive = false;
                return;
            }

            if (mbGravity)
            {
                // Gravity pulls only along Y, at 9.8 units per second squared, whatever way the
                // momentum points.
                mMomentum.Y -= 9.8f * lrStep;
            }

            mMomentum *= mrFriction;
            mPos += mMomentum * lrStep;

            if (mbBounceOffZeroY && mPos.Y < 0)
            {
                // Mirroring both position and velocity about y = 0 loses no energy: at y = -0.2
                // moving down at 3, the particle ends at y = 0.2 moving up at 3.
                mPos.Y = -mPos.Y;
                mMomentum.Y = -mMomentum.Y;
            }
        }
    }
}
