/*
 * Holds the settings for one automatically played sound effect: the effect, its play probability,
 * fade-in time, volume and pitch ranges, an active-instance cap, looping, and an optional fixed
 * world position. Both constructors copy their arguments into public fields and raise the volume
 * range by a shared fixed amount.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BasicXNAProject;

namespace BasicXNAProject
{
    public class AutoplaySetting
    {
        public SoundEffect mSoundEffect;
        /// <summary>
        /// Added to both the minimum and maximum volume by each constructor; the field initializer
        /// runs before the constructor body, so the 0.2 is already in place when it is added.
        /// </summary>
        public float mGlobalVolumeIncrease = 0.2f;
        public float mProbability;
        public float mFadeInTime;
        public float mMinVolume;
        public float mMaxVolume;
        public float mMinPitch;
        public float mMaxPitch;
        public float mMaxActive; // Max number of active versions of this effect - only applies to this type (ie - a birdsong)
        public bool mLoops;
        public Vector3 mPosition;
        public bool mHasFixedPosition;

        // Constructor if we're not using fixed positions
        public AutoplaySetting(SoundEffect effect, float probability, float fadeInTime, float minVolume, float maxVolume, float minPitch, float maxPitch, int maxActive, bool loops)
        {
            mSoundEffect = effect;
            mProbability = probability;
            mFadeInTime = fadeInTime;
            mMaxActive = maxActive;

            mMinVolume = minVolume;
            mMaxVolume = maxVolume;
            mMinPitch = minPitch;
            mMaxPitch = maxPitch;
            mLoops = loops;

            // mPosition is left at its default zero vector here, so mHasFixedPosition is what
            // separates the two kinds of setting.
            mHasFixedPosition = false;
            // Example: minVolume 0.3 and maxVolume 0.6 are stored as 0.5 and 0.8; the width of the
            // range is unchanged.
            mMinVolume += mGlobalVolumeIncrease;
            mMaxVolume += mGlobalVolumeIncrease;
        }

        // Same as above, but using the position in the game world
        public AutoplaySetting(SoundEffect effect, float probability, float fadeInTime, float minVolume, float maxVolume, float minPitch, float maxPitch, int maxActive, bool loops, Vector3 position)
        {
            mSoundEffect = effect;
            mProbability = probability;
            mFadeInTime = fadeInTime;
            mMaxActive = maxActive;

            mMinVolume = minVolume;
            mMaxVolume = maxVolume;
            mMinPitch = minPitch;
            mMaxPitch = maxPitch;
            mLoops = loops;

            // Only this constructor sets a position, and it always marks the setting as fixed.
            mPosition = position;
            mHasFixedPosition = true;
            mMinVolume += mGlobalVolumeIncrease;
            mMaxVolume += mGlobalVolumeIncrease;
        }
    }
}
