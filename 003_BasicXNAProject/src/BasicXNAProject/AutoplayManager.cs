/*
 * Spawns and maintains ambient sounds from a list of AutoplaySetting entries, each running as an
 * Autoplay that shares one listener and one random generator. Update ticks every active sound,
 * culls those that have stopped and re-applies 3D positioning to the rest. Once the spawn timer
 * passes mMinTimeBetweenSpawns, it keeps probability-100 settings playing and then rolls one
 * random setting for a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;

namespace BasicXNAProject
{
    public class AutoplayManager
    {
        public float mMinTimeBetweenSpawns = 1;
        private Game1 mGame;
        private float mTimeSinceSpawn;
        private Random mRandom;
        public AudioListener mListener;

        public List<AutoplaySetting> mAutoplaySettings;
        private List<Autoplay> mActiveAutoplays;
        public AutoplayManager(Game1 game)
        { 
            mGame = game;
            mRandom = new Random();
            mAutoplaySettings = new List<AutoplaySetting>();
            mActiveAutoplays = new List<Autoplay>();
            mListener = new AudioListener();
        }
        /// <summary>
        /// Stops instances immediately without removing them; they then report stopped and are
        /// culled on the next Update.
        /// </summary>
        public void StopAll()
        {
            foreach (Autoplay autoplay in mActiveAutoplays)
            {
                if (autoplay.mEffectInstance != null)
                {
                    autoplay.mEffectInstance.Stop(true);
                }
            }
        }
        public void Update(float timeStep)
        {
            //update time since spawned
            mTimeSinceSpawn += timeStep;
            //update all autoplays
            foreach (Autoplay autoplay in mActiveAutoplays)
            {
                autoplay.Update(timeStep);               
            }
            //check for sounds to be culled
            for (int i = 0; i < mActiveAutoplays.Count; )
            {
                //if finished cull it
                if (mActiveAutoplays[i].IsFinished())
                {
                    // The index is not advanced after removal, because RemoveAt shifts the next
                    // entry into slot i.
                    mActiveAutoplays[i].Destroy();
                    mActiveAutoplays.RemoveAt(i);
                    
                }
                else
                {
                    // Only reached when IsFinished returned false, so mEffectInstance is non-null
                    // here. Re-applying 3D each frame picks up any change to the shared listener
                    // or to the emitter.
                    mActiveAutoplays[i].mEffectInstance.Apply3D(mActiveAutoplays[i].mListener, mActiveAutoplays[i].mEmitter);
                    i++;
                }
            }
            //check probability 100 once per second
            if (mTimeSinceSpawn > mMinTimeBetweenSpawns && mAutoplaySettings.Count > 0)
            {
                //for 100% sounds
                for (int i = 0; i < mAutoplaySettings.Count; i++)
                {
                    // Settings are matched by reference, so each probability-100 setting is kept
                    // at one running instance by this loop; these spawns do not reset the timer.
                    if (mAutoplaySettings[i].mProbability == 100)
                    {
                        int activeCount = 0;
                        foreach (Autoplay autoplay in mActiveAutoplays)
                        {
                            if (autoplay.mAutoPlaySetting == mAutoplaySettings[i])
                            {
                                activeCount++;
                            }
                        }
                        //passes check, play it
                        if (activeCount == 0)
                        {
                            Autoplay autoplay = new Autoplay(mAutoplaySettings[i], mRandom, mListener);
                            autoplay.Play();
                            mActiveAutoplays.Add(autoplay);
                        }
                    }
                }
                //roll for other sounds
                    int indexToTry = mRandom.Next(mAutoplaySettings.Count);
                    // percent lies in [0, 100), so a probability of 100 always passes and one of 0
                    // passes only on an exact 0 roll.
                    float percent = (float)mRandom.NextDouble() * 100.0f;
                    //passes rng, check if under max active
                    if (percent <= mAutoplaySettings[indexToTry].mProbability)
                    {
                        int activeCount = 0;
                        foreach (Autoplay autoplay in mActiveAutoplays)
                        {
                            if (autoplay.mAutoPlaySetting == mAutoplaySettings[indexToTry])
                            {
                                activeCount++;
                            }
                        }
                        //passes max active check
                        if (activeCount < mAutoplaySettings[indexToTry].mMaxActive)
                        {
                            Autoplay autoplay = new Autoplay(mAutoplaySettings[indexToTry], mRandom, mListener);
                            autoplay.Play();
                            mActiveAutoplays.Add(autoplay);
                            // The timer resets only after a successful roll. After a failed roll
                            // it stays above the threshold, so another random setting is tried on
                            // the very next update.
                            mTimeSinceSpawn = 0f;
                        }
                        else
                        {
                            //unable to spawn, don't reset time.  try again next frame.
                        }
                    }
                    else
                    {
                        //unable to spawn, don't reset time.  try again next frame.
                    }
            }
        }

    }
}
