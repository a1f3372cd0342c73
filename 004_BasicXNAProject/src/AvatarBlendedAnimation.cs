using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace BasicXNAProject
{
    /// <summary>
    /// Plays one avatar animation at a time and blends from the old pose into each new one, so an
    /// avatar never snaps between clips. PlayOnce plays a clip through a single time and then
    /// blends back to the looping animation that was playing before it.
    /// </summary>
    public class AvatarBlendedAnimation
    {
        private AvatarAnimation mCurrentAnimation;
        private AvatarAnimation mPreviousAnimation;
        private AvatarAnimation mLoopingAnimation;

        private bool mbPlayingOnce;
        private TimeSpan mOnceTime;

        private float mrBlendTime;
        private float mrBlendDuration = 0.25f;

        private Matrix[] maBoneTransforms;
        private ReadOnlyCollection<Matrix> mBoneTransforms;

        public AvatarBlendedAnimation(AvatarAnimation lAnimation)
        {
            mCurrentAnimation = lAnimation;
            mLoopingAnimation = lAnimation;
            mrBlendTime = mrBlendDuration;

            maBoneTransforms = new Matrix[lAnimation.BoneTransforms.Count];
            mBoneTransforms = new ReadOnlyCollection<Matrix>(maBoneTransforms);
            lAnimation.BoneTransforms.CopyTo(maBoneTransforms, 0);
        }

        /// <summary>
        /// The blended pose, one transform per avatar bone
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return mBoneTransforms; }
        }

        /// <summary>
        /// The face follows whichever clip weighs more in the blend
        /// </summary>
        public AvatarExpression Expression
        {
            get
            {
                if (mrBlendTime < mrBlendDuration / 2)
                {
                    return mPreviousAnimation.Expression;
                }
                return mCurrentAnimation.Expression;
            }
        }

        /// <summary>
        /// Loop this animation from now on
        /// </summary>
        public void Play(AvatarAnimation lAnimation)
        {
            mLoopingAnimation = lAnimation;
            mbPlayingOnce = false;
            BlendTo(lAnimation);
        }

        /// <summary>
        /// Play this animation once, then go back to the looping one
        /// </summary>
        public void PlayOnce(AvatarAnimation lAnimation)
        {
            mbPlayingOnce = true;
            mOnceTime = TimeSpan.Zero;
            BlendTo(lAnimation);
        }

        private void BlendTo(AvatarAnimation lAnimation)
        {
            if (lAnimation == mCurrentAnimation)
            {
                return;
            }
            mPreviousAnimation = mCurrentAnimation;
            mCurrentAnimation = lAnimation;
            mrBlendTime = 0;
        }

        public void Update(TimeSpan lElapsedTime, bool lbLoop)
        {
            if (mbPlayingOnce)
            {
                mCurrentAnimation.Update(lElapsedTime, false);
                mOnceTime += lElapsedTime;

                // The clip has played through, so head back to the loop
                if (mOnceTime >= mCurrentAnimation.Length)
                {
                    mbPlayingOnce = false;
                    BlendTo(mLoopingAnimation);
                }
            }
            else
            {
                mCurrentAnimation.Update(lElapsedTime, lbLoop);
            }

            IList<Matrix> lCurrentBones = mCurrentAnimation.BoneTransforms;
            if (mrBlendTime >= mrBlendDuration)
            {
                lCurrentBones.CopyTo(maBoneTransforms, 0);
                return;
            }

            // Keep the old clip moving while it fades out
            mPreviousAnimation.Update(lElapsedTime, true);
            mrBlendTime += (float)lElapsedTime.TotalSeconds;
            float lrBlend = MathHelper.Clamp(mrBlendTime / mrBlendDuration, 0, 1);

            IList<Matrix> lPreviousBones = mPreviousAnimation.BoneTransforms;
            for (int i = 0; i < maBoneTransforms.Length; i++)
            {
                Vector3 lFromScale, lFromTranslation, lToScale, lToTranslation;
                Quaternion lFromRotation, lToRotation;
                lPreviousBones[i].Decompose(out lFromScale, out lFromRotation, out lFromTranslation);
                lCurrentBones[i].Decompose(out lToScale, out lToRotation, out lToTranslation);

                maBoneTransforms[i] = Matrix.CreateScale(Vector3.Lerp(lFromScale, lToScale, lrBlend)) *
                                      Matrix.CreateFromQuaternion(Quaternion.Slerp(lFromRotation, lToRotation, lrBlend)) *
                                      Matrix.CreateTranslation(Vector3.Lerp(lFromTranslation, lToTranslation, lrBlend));
            }
        }
    }
}
