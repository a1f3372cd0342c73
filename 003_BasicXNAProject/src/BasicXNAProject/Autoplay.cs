/*
 * Plays one instance of a configured sound at a 3D emitter position. Its volume fades in from zero
 * and, for one-shot sounds, back out before the clip ends. Play picks a random pitch and target
 * volume within the setting's ranges, and Update must be called each frame to drive the fade.
 * IsFinished and Destroy let an owner cull the sound and release it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BasicXNAProject
{
    public class Autoplay
    {
        public AutoplaySetting mAutoPlaySetting;
        public SoundEffectInstance mEffectInstance;
        public AudioListener mListener;
        public AudioEmitter mEmitter;
        private float mActiveTime;
        private float mTargetVolume;
        private Random mRandom;
        /// <summary>
        /// Unless the setting pins a position, the emitter lands at a random point with X and Z
        /// each in [-1, 1) and Y at 0.
        /// </summary>
        public Autoplay(AutoplaySetting setting, Random random, AudioListener listener)
        {
            mListener = listener;
            mAutoPlaySetting = setting;
            mRandom = random;
            mActiveTime = 0;

            float randX = 2 * (float)mRandom.NextDouble();
            float randZ = 2 * (float)mRandom.NextDouble();

            mEmitter = new AudioEmitter();
            if (setting.mHasFixedPosition)
            {
                mEmitter.Position = setting.mPosition;
            }
            else
            {
                mEmitter.Position = new Vector3(-1f + randX, 0, -1f + randZ);
            }
        }

        /// <summary>
        /// Any exception while creating or starting the instance is swallowed and leaves
        /// mEffectInstance null; IsFinished then reports true, so the owner removes it. The
        /// instance starts at volume 0, and Update raises it toward mTargetVolume.
        /// </summary>
        public void Play()
        {
            try
            {
                if (mAutoPlaySetting.mLoops)
                {
                    mEffectInstance = mAutoPlaySetting.mSoundEffect.CreateInstance();
                    mEffectInstance.Apply3D(mListener, mEmitter);
                    mEffectInstance.IsLooped = true;
                    mEffectInstance.Play();
                }
                else
                {
                    mEffectInstance = mAutoPlaySetting.mSoundEffect.CreateInstance();
                    mEffectInstance.Apply3D(mListener, mEmitter);
                    mEffectInstance.IsLooped = false;
                    mEffectInstance.Play();
                }
            }
            catch (Exception)
            {

            }

            if (mEffectInstance != null)
            {
                mEffectInstance.Volume = 0f;
                mEffectInstance.Pitch = mAutoPlaySetting.mMinPitch + (float)mRandom.NextDouble() *
                (mAutoPlaySetting.mMaxPitch - mAutoPlaySetting.mMinPitch);
            }

            mTargetVolume = mAutoPlaySetting.mMinVolume + (float)mRandom.NextDouble() *
                (mAutoPlaySetting.mMaxVolume - mAutoPlaySetting.mMinVolume);
        }



        /// <summary>
        /// The fade factor rises linearly over mFadeInTime. For non-looping sounds it also falls
        /// over the last mFadeInTime seconds of the clip. With a fade of 2 and a 10 s clip, time 1
        /// gives 0.5, time 5 gives 1 after clamping, and time 9 gives (10 − 9) / 2 = 0.5.
        /// </summary>
        public void Update(float timeStep)
        {
            mActiveTime += timeStep;
            float fadeFactor = mActiveTime / mAutoPlaySetting.mFadeInTime;
            float duration = (float)mAutoPlaySetting.mSoundEffect.Duration.TotalMilliseconds / 1000;
            if (!mAutoPlaySetting.mLoops)
            {
                if (mActiveTime > duration - mAutoPlaySetting.mFadeInTime)
                {
                    fadeFactor = (duration - mActiveTime) / mAutoPlaySetting.mFadeInTime;
                }
            }

            if (fadeFactor > 1f)
            {
                fadeFactor = 1f;
            }
            if (fadeFactor < 0f)
            {
                fadeFactor = 0f;
            }
            if (mEffectInstance != null)
            {
                mEffectInstance.Volume = mTargetVolume * fadeFactor;
            }
        }

        public bool IsFinished()
        {
            if (mEffectInstance == null)
            {
                return true;
            }
            return mEffectInstance.State == SoundState.Stopped;
        }
        public void Destroy()
        {
            if (mEffectInstance != null)
            {
                mEffectInstance.Dispose();
            }
        }
    }
}
