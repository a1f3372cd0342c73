/*
 * Holds the game's fonts, shader effects, textures and sound effects, and loads them all on a
 * separate thread. StartLoad creates and starts that thread, which runs LoadSequence. LoadSequence
 * starts a timer that logs progress every 100 ms, then loads textures, then effects and sounds,
 * then fonts. It tells the game through LoadContentComplete and finally clears mLoadingThread. The
 * asset fields stay null until their step runs, so code that reads them before LoadContentComplete
 * may find null. A handler on the game's Exiting event keeps an unfinished load from holding the
 * process open.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Threading;

namespace BasicXNAProject
{
    public class RenderObjects
    {
        /// <summary>
        /// mFont is the font the menu items draw with; all five fonts are assigned only in
        /// LoadFonts, the last loading step.
        /// </summary>
        public SpriteFont mFont, mFontCreep, mFontDoubleFeature, mFontFlesh,
					      mFontGhastly;
        /// <summary>
        /// Both shaders are loaded at the start of LoadEffects, ahead of the sound effects.
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Effect mEffectRipple, mEffectFade;

        /// <summary>
        /// Loaded at the end of LoadTextures, not with the other effect assets.
        /// </summary>
        public Texture2D mSmallGlow, mSmallRipple, mSmallShockwave;	

        /// <summary>
        /// Set in StartLoad before the thread starts and cleared by LoadSequence when loading ends;
        /// while it is non-null, a load is under way or stopped early.
        /// </summary>
        Thread mLoadingThread;
	    Game1 mGame;

	    /// <summary>
	    /// Only stores the game; nothing is loaded until StartLoad.
	    /// </summary>
	    public RenderObjects(Game1 lGame)
        {
            mGame = lGame;
	    }

	    public void Preload(){

	    }

        /// <summary>
        /// State handed to the progress timer: counter counts ticks, and tmr keeps a reference to
        /// the Timer itself.
        /// </summary>
        class ThreadTimer
        {
            public int counter;
            public Timer tmr;
        }

        /// <summary>
        /// Returns at once while loading continues on the new thread; completion is reported
        /// through mGame.LoadContentComplete, not a return value.
        /// </summary>
        public void StartLoad()
        {
            Console.Out.WriteLine("Starting load thread");
            // The field is assigned before Start so that LoadSequence, running on the new thread,
            // can find its own Thread object in mLoadingThread.
            mLoadingThread = new Thread(LoadSequence);
            mLoadingThread.Start();
            // If the game exits mid-load, the loading thread turns background so it cannot keep the
            // process alive.
            mGame.Exiting += delegate(object sender, ExitingEventArgs e)
            {
                // LoadSequence sets mLoadingThread to null when it finishes, so after a completed
                // load there is nothing to abort; the field is read once, as that may happen now.
                Thread lLoadingThread = mLoadingThread;
                if (lLoadingThread != null)//in case this delegate runs after it has already been destroyed
                {
                    lLoadingThread.IsBackground = true;
                }
            };
        }

        /// <summary>
        /// Runs on a thread-pool thread each time the timer fires, separately from the loading
        /// thread.
        /// </summary>
        private void LoadThreadTick(object state)
        {
            ThreadTimer timer = (ThreadTimer)state;
            timer.counter++;
            // The count times 100 matches the 100 ms period, so the third tick logs 300ms; it is
            // an estimate from the tick count, not a measured time.
            Console.Out.WriteLine("Loading thread has taken " + ((timer.counter)*100) + "ms");
        }

        /// <summary>
        /// Must run through StartLoad, since it uses mLoadingThread for the affinity call and
        /// clears it at the end. If any Content.Load throws, the later steps, LoadContentComplete
        /// and the timer disposal are skipped, and mLoadingThread stays set.
        /// </summary>
        public void LoadSequence()
        {
            // Applied to the loading thread itself, before any asset is read.
            mLoadingThread.SetProcessorAffinity(5);

            ThreadTimer timer = new ThreadTimer();
            TimerCallback tcb = new TimerCallback(LoadThreadTick);

            // First tick after 100 ms, then every 100 ms until disposed; the ThreadTimer object is
            // passed as the callback's state.
            Timer stateTimer = new Timer(tcb, timer, 100, 100);

            timer.tmr = stateTimer;

            // Fonts come last, so mFont, which the menus draw with, is ready only once every other
            // asset has loaded.
            LoadTextures();

            LoadEffects();

            LoadFonts();

            // The game is notified before mLoadingThread is cleared and before the timer stops, so
            // the Exiting handler may still see a thread here for a moment.
            mGame.LoadContentComplete();
            mLoadingThread = null;      //put this last

            // stateTimer and timer.tmr refer to the same Timer; disposing it stops the progress
            // log.
            stateTimer.Dispose();
            timer.tmr.Dispose();
        }

        /// <summary>
        /// Sound effects, all filled in by LoadEffects after the shaders.
        /// </summary>
        public SoundEffect mWave1Spot, mWave2Spot, mWave3Spot, mWave4Spot;
        public SoundEffect mRain1, mRain2, mRain3, mRain5, mRain6;
        public SoundEffect mWind1;
        public SoundEffect mHowl1, mHowl2, mHowl3, mHowl4;
        public SoundEffect mWoodCreak1, mWoodCreak2, mWoodCreak3, mWoodCreak4, mWoodCreak5;
        public SoundEffect mScream1, mScream2, mScream3, mScream4, mScream5, mScream6;
        public SoundEffect mLongScream;
        public SoundEffect mEvilLaugh1, mEvilLaugh2, mEvilLaugh3;
        public SoundEffect mSpookyLoop1, mSpookyLoop2;
	    public SoundEffect mHeartbeat;
	    public SoundEffect mDoorCreak1, mDoorCreak2, mDoorCreak3;
        public SoundEffect mFloorCreak1;
        public SoundEffect mGhost1, mGhost2, mGhost3, mGhost4, mGhost5;
        public SoundEffect mGhostLoop1;

        public SoundEffect mLightning1, mLightning2, mLightning3, mLightning4;

        public SoundEffect mAlienBreath;

        public SoundEffect mFire1, mFire2, mFire3, mFire4;
        public SoundEffect mStatic;
	    public SoundEffect m3DGhostSound;

        /// <summary>
        /// Despite its name, loads the two shader effects and then every sound effect field; it
        /// runs between LoadTextures and LoadFonts.
        /// </summary>
        public void LoadEffects(){
            Console.Out.WriteLine("Loading effects");
            mEffectRipple = mGame.Content.Load<Effect>("Effects//RippleShader");
            mEffectFade = mGame.Content.Load<Effect>("Effects//FadeInOut");

            // Each Content.Load call reads one compiled asset by name relative to the content
            // root; a missing asset raises an exception that ends the load sequence at that point.
            mWave1Spot = mGame.Content.Load<SoundEffect>("SFX//wave1");
            mWave2Spot = mGame.Content.Load<SoundEffect>("SFX//wave2");
            mWave3Spot = mGame.Content.Load<SoundEffect>("SFX//wave3");
            mWave4Spot = mGame.Content.Load<SoundEffect>("SFX//wave4");

            mRain1 = mGame.Content.Load<SoundEffect>("SFX//rain01");
            mRain2 = mGame.Content.Load<SoundEffect>("SFX//rain02");
            mRain3 = mGame.Content.Load<SoundEffect>("SFX//rain03");
            mRain5 = mGame.Content.Load<SoundEffect>("SFX//rain05");
            mRain6 = mGame.Content.Load<SoundEffect>("SFX//dnpour");
            mWind1 = mGame.Content.Load<SoundEffect>("SFX//wind");

            mHowl1 = mGame.Content.Load<SoundEffect>("SFX//howl1");
            mHowl2 = mGame.Content.Load<SoundEffect>("SFX//howl2");
            mHowl3 = mGame.Content.Load<SoundEffect>("SFX//howl3");
            mHowl4 = mGame.Content.Load<SoundEffect>("SFX//howl4");

            mLightning1 = mGame.Content.Load<SoundEffect>("SFX//lightning1");
            mLightning2 = mGame.Content.Load<SoundEffect>("SFX//lightning2");
            mLightning3 = mGame.Content.Load<SoundEffect>("SFX//lightning3");
            mLightning4 = mGame.Content.Load<SoundEffect>("SFX//lightning4");

            mAlienBreath = mGame.Content.Load<SoundEffect>("SFX//alienbreath");

            mFire1 = mGame.Content.Load<SoundEffect>("SFX//fire1");
            mFire2 = mGame.Content.Load<SoundEffect>("SFX//fire2");
            mFire3 = mGame.Content.Load<SoundEffect>("SFX//fire3");
            mFire4 = mGame.Content.Load<SoundEffect>("SFX//fire4");

            mWoodCreak1 = mGame.Content.Load<SoundEffect>("SFX//wood_creak_1");
            mWoodCreak2 = mGame.Content.Load<SoundEffect>("SFX//wood_creak_2");
            mWoodCreak3 = mGame.Content.Load<SoundEffect>("SFX//wood_creak_3");
            mWoodCreak4 = mGame.Content.Load<SoundEffect>("SFX//wood_creak_4");
            mWoodCreak5 = mGame.Content.Load<SoundEffect>("SFX//wood_creak_5");

            mScream1 = mGame.Content.Load<SoundEffect>("SFX//scream1");
            mScream2 = mGame.Content.Load<SoundEffect>("SFX//scream2");
            mScream3 = mGame.Content.Load<SoundEffect>("SFX//scream3");
            mScream4 = mGame.Content.Load<SoundEffect>("SFX//scream4");
            mScream5 = mGame.Content.Load<SoundEffect>("SFX//scream5");
            mScream6 = mGame.Content.Load<SoundEffect>("SFX//scream6");
            mLongScream = mGame.Content.Load<SoundEffect>("SFX//longscream");

            mEvilLaugh1 = mGame.Content.Load<SoundEffect>("SFX//evillaugh1");
            mEvilLaugh2 = mGame.Content.Load<SoundEffect>("SFX//evillaugh2");
            mEvilLaugh3 = mGame.Content.Load<SoundEffect>("SFX//evillaugh3");

            mSpookyLoop1 = mGame.Content.Load<SoundEffect>("SFX//spooky_loop1");
            mSpookyLoop2 = mGame.Content.Load<SoundEffect>("SFX//spooky_loop2");

            mHeartbeat = mGame.Content.Load<SoundEffect>("SFX//heartbeat");
            mDoorCreak1 = mGame.Content.Load<SoundEffect>("SFX//doorcreak1");
            mDoorCreak2 = mGame.Content.Load<SoundEffect>("SFX//doorcreak2");
            mDoorCreak3 = mGame.Content.Load<SoundEffect>("SFX//doorcreak3");
            mFloorCreak1 = mGame.Content.Load<SoundEffect>("SFX//floorcreak1");

            mGhost1 = mGame.Content.Load<SoundEffect>("SFX//ghost1");
            mGhost2 = mGame.Content.Load<SoundEffect>("SFX//ghost2");
            mGhost3 = mGame.Content.Load<SoundEffect>("SFX//ghost3");
            mGhost4 = mGame.Content.Load<SoundEffect>("SFX//ghost4");
            mGhost5 = mGame.Content.Load<SoundEffect>("SFX//ghost5");

            mGhostLoop1 = mGame.Content.Load<SoundEffect>("SFX//ghostLoop1");

            mStatic = mGame.Content.Load<SoundEffect>("SFX//static");

	        m3DGhostSound = mGame.Content.Load<SoundEffect>("SFX//ghostlymoan");
        }

        /// <summary>
        /// Background and controller textures, all set in LoadTextures, which runs first in the
        /// sequence.
        /// </summary>
        public Texture2D mStaticTex, mStaticTrial;
        public Texture2D mHauntedHouse1, mHauntedHouse2, mHauntedHouse3, mHauntedHouse4, mHauntedHouse5, mHauntedHouse6;
        public Texture2D mSpookyForest1, mSpookyForest2, mSpookyForest3, mSpookyForest4;
        public Texture2D mGhostShip1, mGhostShip2, mGhostShip3, mGhostShip4, mGhostShip5, mGhostShip6;
        public Texture2D mHell1, mHell2, mHell3, mHell4;

        public Texture2D mXboxButtonX, mXboxButtonY, mXboxButtonA, mXboxButtonB, mXboxButtonBack, mXboxButtonStart,
                         mXboxButtonLShoulder, mXboxButtonRShoulder;

        /// <summary>
        /// First loading step: the static and trial textures, the scene images, the controller
        /// button images and finally the three effect textures declared beside the fonts.
        /// </summary>
        public void LoadTextures()
        {
            Console.Out.WriteLine("Loading textures");
            mStaticTex = mGame.Content.Load<Texture2D>("Textures//static");
            mStaticTrial = mGame.Content.Load<Texture2D>("Textures//trial");
            
            mHauntedHouse1 = mGame.Content.Load<Texture2D>("Images//hauntedhouse1");
            mHauntedHouse2 = mGame.Content.Load<Texture2D>("Images//hauntedhouse2");
            mHauntedHouse3 = mGame.Content.Load<Texture2D>("Images//hauntedhouse3");
            mHauntedHouse4 = mGame.Content.Load<Texture2D>("Images//hauntedhouse4");
            mHauntedHouse5 = mGame.Content.Load<Texture2D>("Images//hauntedhouse5");
            mHauntedHouse6 = mGame.Content.Load<Texture2D>("Images//hauntedhouse6");

            mSpookyForest1 = mGame.Content.Load<Texture2D>("Images//spookyforest1");
            mSpookyForest2 = mGame.Content.Load<Texture2D>("Images//spookyforest2");
            mSpookyForest3 = mGame.Content.Load<Texture2D>("Images//spookyforest3");
            mSpookyForest4 = mGame.Content.Load<Texture2D>("Images//spookyforest4");
            
            mGhostShip1 = mGame.Content.Load<Texture2D>("Images//ghostship1");
            mGhostShip2 = mGame.Content.Load<Texture2D>("Images//ghostship2");
            mGhostShip3 = mGame.Content.Load<Texture2D>("Images//ghostship3");
            mGhostShip4 = mGame.Content.Load<Texture2D>("Images//ghostship4");
            mGhostShip5 = mGame.Content.Load<Texture2D>("Images//ghostship5");
            mGhostShip6 = mGame.Content.Load<Texture2D>("Images//ghostship6");
            
            mHell1 = mGame.Content.Load<Texture2D>("Images//hell1");
            mHell2 = mGame.Content.Load<Texture2D>("Images//hell2");
            mHell3 = mGame.Content.Load<Texture2D>("Images//hell3");
            mHell4 = mGame.Content.Load<Texture2D>("Images//hell4");

            mXboxButtonX = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonX");
            mXboxButtonY = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonY");
            mXboxButtonA = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonA");
            mXboxButtonB = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonB");
            mXboxButtonBack = mGame.Content.Load<Texture2D>("Textures//xboxControllerBack");
            mXboxButtonStart = mGame.Content.Load<Texture2D>("Textures//xboxControllerStart");
            mXboxButtonLShoulder = mGame.Content.Load<Texture2D>("Textures//xboxControllerLeftShoulder");
            mXboxButtonRShoulder = mGame.Content.Load<Texture2D>("Textures//xboxControllerRightShoulder");
            // These three come from the Effects folder rather than Textures, but are still loaded
            // as plain Texture2D images.
            mSmallGlow = mGame.Content.Load<Texture2D>("Effects//SmallGlow");
            mSmallRipple = mGame.Content.Load<Texture2D>("Effects//Ripple_Normal");
            mSmallShockwave = mGame.Content.Load<Texture2D>("Effects//Shockwave_Normal");
        }

        /// <summary>
        /// Final loading step; until it finishes mFont is null, so drawing text before
        /// LoadContentComplete would pass a null font to the draw call.
        /// </summary>
        public void LoadFonts(){
            Console.Out.WriteLine("Loading fonts");
            mFont = mGame.Content.Load<SpriteFont>("Fonts//gameFont");
            mFontCreep = mGame.Content.Load<SpriteFont>("Fonts//creepVille");
            mFontDoubleFeature = mGame.Content.Load<SpriteFont>("Fonts//DoubleFeature");
            mFontFlesh = mGame.Content.Load<SpriteFont>("Fonts//Flesh");
            mFontGhastly = mGame.Content.Load<SpriteFont>("Fonts//GhastlyPanic");
        }
    }
}
