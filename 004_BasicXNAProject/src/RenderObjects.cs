/*
 * Holds every font, texture, sound, shader and song the game uses, and loads them through the
 * game's content manager in two stages. Preload runs on the calling thread and loads the fonts
 * plus a few textures. StartLoad then starts a separate thread whose LoadSequence loads sounds,
 * textures, effects and music in that order, calls the game's LoadContentComplete, and finally
 * raises mbLoadComplete. Other code reads these public fields directly, so a field loaded in
 * LoadSequence is only reliable once mbLoadComplete reads true. getNextWritingFont cycles through
 * the writing fonts that LoadFonts added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Threading;
using System;
using System.Linq;

namespace BasicXNAProject
{
	public class RenderObjects
	{
        public SpriteFont mFont;
        public SpriteFont mBigFont;
        public SpriteFont mSmallFont;
        public SpriteFont mToolTipFont;
        public List<SpriteFont> mWritingFonts;
        public Effect mEffectRipple;
		
		/// <summary>
		/// Set by StartLoad and cleared by LoadSequence when loading finishes, so a non-null value
		/// means a load is still running.
		/// </summary>
		Thread mLoadingThread;
		Game1 mGame;
		/// <summary>
		/// Written on the loader thread and read elsewhere. Volatile makes it a release write, so a
		/// reader that sees true also sees every asset field assigned before it.
		/// </summary>
		public volatile bool mbLoadComplete;
		
        public Texture2D mAButtonTexture;
        public Texture2D mBButtonTexture;
        public Texture2D mXButtonTexture;
        public Texture2D mYButtonTexture;
        public Texture2D mStartButtonTexture;
        public Texture2D mBackButtonTexture;
        public Texture2D mLogoTexture;
        public Texture2D mCreditsTexture;
        public Texture2D mBusyIcon;
        public Texture2D mTitleIcon;
        public Texture2D mRightStick;
        public Texture2D mRightTrigger;
        public Texture2D mBevelledBox;
        public Texture2D mPGLogo;
        public Texture2D mCyraviaLogo;
        public Texture2D mVelnefenLogo;
        public Texture2D mVignette;

        /// <summary>
        /// Filled with four sounds by LoadSFX.
        /// </summary>
        public SoundEffect[] mSmallBang;
        public SoundEffect mSFXRated;
        public SoundEffect mPauseMenuUpDown;
        public SoundEffect mPauseMenuSelect;
        public SoundEffect mPauseMenuChange;
        public SoundEffect mMenuMoveR;
        public SoundEffect mMenuMoveL;
        public SoundEffect mMenuFind;
        public SoundEffect mMenuChangeArea;
        public SoundEffect mMenuSelect;
        public SoundEffect mMenuBack;
        public SoundEffect mRatingConfirm;
        public SoundEffect mRatingCancel;
        public SoundEffect mRatingIncrease;
        public SoundEffect mRatingDecrease;
        public SoundEffect mStartPressed;
        public SoundEffect mSelectFail;
        public SoundEffect mMenuOn;
        public SoundEffect mMenuOff;
        public SoundEffect mStartSound;
        public SoundEffect mIntroSound;
        public SoundEffect mYouWereRated;
        /// <summary>
        /// Both star arrays are filled with six sounds each by LoadSFX, one per index 0 to 5.
        /// </summary>
        public SoundEffect[] mStarHighlight;
        public SoundEffect[] mStarSelect;

        public Effect mIceEffect;
        public Effect mBloomShader;
        public Effect mEffectTexturedModel;
        public Effect mGaussianBlurShader;
        public Effect mEffectRotatingModel;

        public Texture2D mStar;
        public Texture2D mStarQuarter;
        public Texture2D mStarHalf;
        public Texture2D mStarThreeQuarter;
        public Texture2D mIce;
        public Texture2D mFloorTex;
        public Texture2D mFloorTexBlue;
        public Texture2D mFloorTexGreen;
        public Texture2D mFloorTexRed;
        public Texture2D mFloorTexFriends;
        public Texture2D mBackdropTex;
        public Texture2D mBackdropTexBlue;
        public Texture2D mBackdropTexGreen;
        public Texture2D mBackdropTexRed;
        public Texture2D mBackdropTexFriends;
        public Texture2D mBackdrop1;
        public Texture2D mBackdrop1Blue;
        public Texture2D mBackdrop1Green;
        public Texture2D mBackdrop1Red;
        public Texture2D mBackdrop1Friends;
        public Texture2D mBackdrop2;
        public Texture2D mBackdrop2Blue;
        public Texture2D mBackdrop2Green;
        public Texture2D mBackdrop2Red;
        public Texture2D mBackdrop2Friends;
        public Texture2D mNormalMap;
        public Texture2D mWhite;
        public Texture2D mSmallGlow;

        public Song[] maSongs;

        /// <summary>
        /// State object handed to the progress timer: the tick count and the timer it belongs to.
        /// </summary>
        private class ThreadTimer
        {
            public int counter;
            public System.Threading.Timer tmr;
        }

		/// <summary>
		/// Only stores the game and creates the empty writing-font list; no content is loaded until
		/// Preload or StartLoad is called.
		/// </summary>
		public RenderObjects(Game1 lGame)
		{
			mGame = lGame;
            mWritingFonts = new List<SpriteFont>();
		}
		
		/// <summary>
		/// Runs synchronously on the caller's thread, unlike the assets LoadSequence loads on its
		/// own thread. Calling it twice appends the writing fonts a second time, because LoadFonts
		/// adds to the list without clearing it.
		/// </summary>
		public void Preload()
		{
            LoadFonts();
            mWhite = mGame.Content.Load<Texture2D>("Textures//white");
            mSmallGlow = mGame.Content.Load<Texture2D>("Textures//RoundShadow");
            mBusyIcon = mGame.Content.Load<Texture2D>("Textures//BusyIcon");
            mTitleIcon = mGame.Content.Load<Texture2D>("Textures//TitleAnim");
            mPGLogo = mGame.Content.Load<Texture2D>("pg_resized2_white_net");
            mCyraviaLogo = mGame.Content.Load<Texture2D>("cyravia_logo_web");
            mVelnefenLogo = mGame.Content.Load<Texture2D>("VelnefenLogo");
		}

        /// <summary>
        /// Several fields load the same asset name, for example both menu-move sounds and the two
        /// cancel/back sounds; the content manager caches by asset name, so those fields share one
        /// loaded instance.
        /// </summary>
        public void LoadSFX()
        {
            mSmallBang = new SoundEffect[4];
            mSmallBang[0] = mGame.Content.Load<SoundEffect>("SFX//new//rate_firework_Blast_01");
            mSmallBang[1] = mGame.Content.Load<SoundEffect>("SFX//new//rate_firework_Blast_02");
            mSmallBang[2] = mGame.Content.Load<SoundEffect>("SFX//new//rate_firework_Blast_03");
            mSmallBang[3] = mGame.Content.Load<SoundEffect>("SFX//new//rate_firework_Blast_04"); 
            mMenuMoveL = mGame.Content.Load<SoundEffect>("SFX//new//hud_swoosh_r");
            mMenuMoveR = mGame.Content.Load<SoundEffect>("SFX//new//hud_swoosh_r");
            mMenuChangeArea = mGame.Content.Load<SoundEffect>("SFX//new//hud_change_area");
            mMenuFind = mGame.Content.Load<SoundEffect>("SFX//new//hud_tooltip_open");
            mMenuSelect = mGame.Content.Load<SoundEffect>("SFX//new//hud_select_pos");
            mMenuBack = mGame.Content.Load<SoundEffect>("SFX//new//hud_cancel_back");
            mSelectFail = mGame.Content.Load<SoundEffect>("SFX//new//hud_deadend_deny");
            mRatingCancel = mGame.Content.Load<SoundEffect>("SFX//new//hud_cancel_back");
            mIntroSound = mGame.Content.Load<SoundEffect>("SFX//new//intro_harp_02b");
            mStartSound = mGame.Content.Load<SoundEffect>("SFX//new//hud_press_start_02");
            mRatingIncrease = mGame.Content.Load<SoundEffect>("SFX//menumove");
            mRatingDecrease = mGame.Content.Load<SoundEffect>("SFX//menuselect");
            mMenuOn = mGame.Content.Load<SoundEffect>("SFX//new//hud_pause_on");
            mMenuOff = mGame.Content.Load<SoundEffect>("SFX//new//hud_pause_off");
            mStarHighlight = new SoundEffect[6];
            mStarSelect = new SoundEffect[6];
            mStarHighlight[0] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_0");
            mStarHighlight[1] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_1");
            mStarHighlight[2] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_2");
            mStarHighlight[3] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_3");
            mStarHighlight[4] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_4");
            mStarHighlight[5] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_5");
            mStarSelect[0] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_hi_0");
            mStarSelect[1] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_hi_1");
            mStarSelect[2] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_hi_2");
            mStarSelect[3] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_hi_3");
            mStarSelect[4] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_hi_4");
            mStarSelect[5] = mGame.Content.Load<SoundEffect>("SFX//new//rate_rollover_hi_5");
            mPauseMenuUpDown = mGame.Content.Load<SoundEffect>("SFX//new//hud_highlight_updown");
            mPauseMenuSelect = mGame.Content.Load<SoundEffect>("SFX//new//hud_select_pos");
            mPauseMenuChange = mGame.Content.Load<SoundEffect>("SFX//new//hud_select_pos");
            mYouWereRated = mGame.Content.Load<SoundEffect>("SFX//new//hud_rated");
            
        }

		/// <summary>
		/// The flag is reset before the thread starts. mLoadingThread is assigned before Start, so
		/// LoadSequence can read it right away.
		/// </summary>
		public void StartLoad()
		{
			mbLoadComplete = false;

			System.Console.Out.WriteLine("Starting load thread");
			mLoadingThread = new System.Threading.Thread(LoadSequence);
			mLoadingThread.Start();
			// If the game exits mid-load, the loader turns into a background thread, so a
			// half-finished load cannot keep the process alive after Exit. The handler stays
			// attached after loading ends and then does nothing because the field is null.
			mGame.Exiting += delegate(object sender, ExitingEventArgs e)
			{
				// Copied to a local because the loader thread may set the field to null between
				// the check and the assignment.
				System.Threading.Thread lLoadingThread = mLoadingThread;
				if (lLoadingThread != null)
				{
					lLoadingThread.IsBackground = true;
				}
			};
		}
		
		/// <summary>
		/// Timer callback, run on a thread-pool thread. Each tick adds one to the counter and logs
		/// counter × 100 ms, so the third tick prints "300ms". This matches the 100 ms period set
		/// in LoadSequence.
		/// </summary>
		void LoadThreadTick(object state)
		{
            ThreadTimer timer = (ThreadTimer)state;
            timer.counter++;
			System.Console.Out.WriteLine("Loading thread has taken " + (timer.counter*100) + "ms");
		}
		
		/// <summary>
		/// Body of the loading thread. It relies on StartLoad having set mLoadingThread. If any
		/// Load call throws, the later steps do not run, LoadContentComplete is not called and
		/// mbLoadComplete stays false.
		/// </summary>
		public void LoadSequence()
		{
			// Restricts this thread to the listed hardware thread.
			mLoadingThread.SetProcessorAffinity(new int[] {5});
			ThreadTimer lThreadTimer = new ThreadTimer();
			TimerCallback lCallback = new TimerCallback(LoadThreadTick);
			// First tick comes after 100 ms, then one every 100 ms, so the log reports elapsed
			// load time to within 100 ms.
			Timer lTimer = new Timer(lCallback, lThreadTimer, 100 /* dueTime */, 100 /* period */);
            lThreadTimer.tmr = lTimer;

            // The order sets which fields are filled first while the load is under way: sounds,
            // then textures, then effects, then music.
            LoadSFX();
            LoadTextures();
            LoadEffects();
            LoadMusic();

			// Called before the flag is raised, so anything that polls mbLoadComplete only sees
			// true after this call has returned.
			mGame.LoadContentComplete();
  
			mbLoadComplete = true;
			// Cleared so the Exiting handler finds no loading thread once loading is done.
			mLoadingThread = null;
            lTimer.Dispose();
            lThreadTimer.tmr.Dispose();
		}

        /// <summary>
        /// Loads the shaders into the Effect fields. Runs on the loader thread as the third step of
        /// LoadSequence.
        /// </summary>
        public void LoadEffects()
        {
            System.Console.Out.WriteLine("Loading effects");

            mEffectRipple = mGame.Content.Load<Effect>("Effects//RippleShader");
            mIceEffect = mGame.Content.Load<Effect>("Effects//ShinyIce");
            mEffectTexturedModel = mGame.Content.Load<Effect>("Effects//TexturedModel");
            mGaussianBlurShader = mGame.Content.Load<Effect>("Effects//GaussianBlur");
            mBloomShader = mGame.Content.Load<Effect>("Effects//BloomShader");
            mEffectRotatingModel = mGame.Content.Load<Effect>("Effects//RotatingTexturedModel");


        }


        /// <summary>
        /// Starts at 0, so the first call to getNextWritingFont returns index 1 rather than 0.
        /// </summary>
        public int mCurrentWritingFont;
        //cycle through the writing fonts
        public SpriteFont getNextWritingFont() 
        {
            // The index advances before the read. With eight fonts the calls return indices 1, 2,
            // …, 7, then 8 wraps to 0. The list must already hold fonts from LoadFonts; if it is
            // empty, the index resets to 0 and the read goes past the end.
            mCurrentWritingFont++;
            if (mCurrentWritingFont >=  mWritingFonts.Count()) mCurrentWritingFont = 0;
            return mWritingFonts[mCurrentWritingFont];
        }

        /// <summary>
        /// Creates the song array with one entry, so maSongs[0] is the only valid index.
        /// </summary>
        public void LoadMusic()
        {
            maSongs = new Song[1];
            maSongs[0] = mGame.Content.Load<Song>("Music//cyravia_rma_final_1");
        }

		/// <summary>
		/// Second step of LoadSequence. It fills the star, floor, backdrop, normal-map and
		/// controller-button textures that Preload does not load.
		/// </summary>
		public void LoadTextures()
		{
            System.Console.Out.WriteLine("Loading textures");
            mStar = mGame.Content.Load<Texture2D>("Textures//star");
            mStarQuarter = mGame.Content.Load<Texture2D>("Textures//starQuarter");
            mStarHalf = mGame.Content.Load<Texture2D>("Textures//starHalf");
            mStarThreeQuarter = mGame.Content.Load<Texture2D>("Textures//starThreeQuarter");
            mIce = mGame.Content.Load<Texture2D>("Effects//Ice");
            mFloorTex = mGame.Content.Load<Texture2D>("Effects//ShadedFloor");
            mFloorTexBlue = mGame.Content.Load<Texture2D>("Effects//ShadedFloorBlue");
            mFloorTexGreen = mGame.Content.Load<Texture2D>("Effects//ShadedFloorGreen");
            mFloorTexRed = mGame.Content.Load<Texture2D>("Effects//ShadedFloorRed");
            mFloorTexFriends = mGame.Content.Load<Texture2D>("Effects//ShadedFloorFriends");
            mBackdropTex = mGame.Content.Load<Texture2D>("Effects//Backdrop");
            mBackdropTexBlue = mGame.Content.Load<Texture2D>("Effects//BackdropBlue");
            mBackdropTexGreen = mGame.Content.Load<Texture2D>("Effects//BackdropGreen");
            mBackdropTexRed = mGame.Content.Load<Texture2D>("Effects//BackdropRed");
            mBackdropTexFriends = mGame.Content.Load<Texture2D>("Effects//BackdropFriends");
            mBackdrop1 = mGame.Content.Load<Texture2D>("Effects//Backdrop_2");
            mBackdrop1Blue = mGame.Content.Load<Texture2D>("Effects//Backdrop_2Blue");
            mBackdrop1Green = mGame.Content.Load<Texture2D>("Effects//Backdrop_2Green");
            mBackdrop1Red = mGame.Content.Load<Texture2D>("Effects//Backdrop_2Red");
            mBackdrop1Friends = mGame.Content.Load<Texture2D>("Effects//Backdrop_2Friends");
            mBackdrop2 = mGame.Content.Load<Texture2D>("Effects//Backdrop_3");
            mBackdrop2Blue = mGame.Content.Load<Texture2D>("Effects//Backdrop_3Blue");
            mBackdrop2Green = mGame.Content.Load<Texture2D>("Effects//Backdrop_3Green");
            mBackdrop2Red = mGame.Content.Load<Texture2D>("Effects//Backdrop_3Red");
            mNormalMap = mGame.Content.Load<Texture2D>("Effects//waterbump");

            mAButtonTexture = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonA");
            mBButtonTexture = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonB");
            mXButtonTexture = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonX");
            mYButtonTexture = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonY");
            mStartButtonTexture = mGame.Content.Load<Texture2D>("Textures//xboxControllerStart");
            mBackButtonTexture = mGame.Content.Load<Texture2D>("Textures//xboxControllerBack");
            mBevelledBox = mGame.Content.Load<Texture2D>("Textures//BevelledBox");
            mRightStick = mGame.Content.Load<Texture2D>("Textures//xboxControllerRightThumbstick");
            mRightTrigger = mGame.Content.Load<Texture2D>("Textures//xboxControllerRightTrigger");
            mLogoTexture = mGame.Content.Load<Texture2D>("Textures//logo");
            mCreditsTexture = mGame.Content.Load<Texture2D>("Textures//credits");
            mVignette = mGame.Content.Load<Texture2D>("textures//vignette");
		}

        /// <summary>
        /// Adds eight fonts to mWritingFonts in order, so their positions are the indices
        /// getNextWritingFont walks through.
        /// </summary>
        public void LoadFonts()
        {
            System.Console.Out.WriteLine("Loading fonts");
            mFont = mGame.Content.Load<SpriteFont>("Fonts//gameFont");
            mBigFont = mGame.Content.Load<SpriteFont>("Fonts//bigFont");
            mSmallFont = mGame.Content.Load<SpriteFont>("Fonts//smallFont");
            mToolTipFont = mGame.Content.Load<SpriteFont>("Fonts//toolTipFont");
            mWritingFonts.Add(mGame.Content.Load<SpriteFont>("Fonts//writingFont"));
            mWritingFonts.Add(mGame.Content.Load<SpriteFont>("Fonts//writingFont2"));
            mWritingFonts.Add(mGame.Content.Load<SpriteFont>("Fonts//writingFont3"));
            mWritingFonts.Add(mGame.Content.Load<SpriteFont>("Fonts//writingFont4"));
            mWritingFonts.Add(mGame.Content.Load<SpriteFont>("Fonts//writingFont5"));
            mWritingFonts.Add(mGame.Content.Load<SpriteFont>("Fonts//writingFont6"));
            mWritingFonts.Add(mGame.Content.Load<SpriteFont>("Fonts//writingFont7"));
            mWritingFonts.Add(mGame.Content.Load<SpriteFont>("Fonts//writingFont8"));
        }
    }
}
