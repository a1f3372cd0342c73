/*
 * Runs a Halloween ambience viewer on XNA: the player picks one of four environments, each with
 * its own slideshow of pictures, particle effects and a list of randomly triggered sounds handed
 * to an AutoplayManager. Update reads input from four controller indices and starts a fade through
 * the menu, whose callback swaps in the chosen environment; it also advances the picture timer and
 * spawns particles. Draw shows only a black screen until LoadContentComplete sets its flag. After
 * that, each frame crossfades the current and previous pictures and adds occasional static bursts.
 * It then resolves the back buffer and redraws it through a ripple shader fed by normals rendered
 * from one particle system, and draws the second particle system, the menu and the button guide on
 * top. Trial mode locks one environment, ends the session after a timer and sends Start to the
 * marketplace.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using XNACommon;
#endregion
namespace BasicXNAProject
{
    /// <summary>
    /// This is the main type for the game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Private Data Members
        /// <summary>
        /// Constants
        /// </summary>
        private int mWindowWidth = 1280;
        /// <summary>
        /// Together with mWindowWidth this sets the preferred back buffer size, the particle aspect
        /// ratio (1280 / 720 ≈ 1.78), the particle spawn ranges and the screen centre used for
        /// drawing; the hard-coded 640, 360 points elsewhere equal half of these values.
        /// </summary>
        private int mWindowHeight = 720;
        /// <summary>
        /// Seconds the button guide takes to fade fully in or out; Update clamps mButtonInfoTimer
        /// to 0..this value and DrawButtons divides by it to turn the timer into alpha.
        /// </summary>
        private float mButtonInfoFadeTime = 1.0f; 
        /// <summary>
        /// Seconds each picture stays current before ChangePicture advances; DrawNonAdditive
        /// divides mPictureTimer by it to drive the crossfade, so with 15 the fade fraction is 0.5
        /// at 7.5 s.
        /// </summary>
        public float mPictureChangeTime = 15.0f;
        
        /// <summary>
        /// Picture counts per environment, used by ChangePicture to wrap mPictureIndex; each must
        /// equal the number of index cases for that environment in GetTextureFromPicture and in the
        /// credits switch, or indices past those cases draw no picture and no credit.
        /// </summary>
        public int mNumHellPics = 4;
        public int mNumHauntedHousePics = 6;
        public int mNumGhostShipPics = 6;
        public int mNumSpookyForestPics = 4;

        /// <summary>
        /// Graphics Device Manager
        /// </summary>
        public GraphicsDeviceManager mGraphics;

        /// <summary>
        /// The Spritebatch
        /// </summary>
        public SpriteBatch mSpriteBatch;
        /// <summary>
        /// Holds the loaded textures, fonts, effects and sounds; every draw, particle and ambience
        /// method reads its assets from here.
        /// </summary>
        public RenderObjects mRenderObjects;

        /// <summary>
        /// The Load thread has finished
        /// </summary>
        bool mLoadContentComplete;

        /// <summary>
        /// Our Game Menu 
        /// </summary>
        Menu mMenu;

        /// <summary>
        /// The Name of the game (for the title)
        /// </summary>
        string mGameTitle;

        /// <summary>
        /// Display the physics and guide hots
        /// </summary>
        bool mRenderPhysics = true;

        /// <summary>
        /// The Main render target that we will downsample to the back buffer
        /// </summary>
        ResolveTexture2D mResolveTex;

        /// <summary>
        /// Important for the ripple shader effect
        /// </summary>
        Texture2D   mRippleNormalTex;
        /// <summary>
        /// Target that the ripple particles are drawn into each frame; its texture becomes the
        /// ripple shader's normal map.
        /// </summary>
        RenderTarget2D   mRippleNormalTarget;

        // Camera
        Vector2 mCameraPosition;

        /// <summary>
        /// Shake offset, remaining time and full duration: UpdateCameraShake scales a random offset
        /// by the remaining fraction of the shake.
        /// </summary>
        Vector2 mCameraShake = new Vector2(0.0f, 0.0f);
        float mCameraShakeTimer = 0.0f;
        float mTotalCameraShakeTime = 0.0f;
        /// <summary>
        /// Kept so handleQuitRequest can pass it to Guide.EndShowMessageBox and read the chosen
        /// button.
        /// </summary>
        IAsyncResult mQuitGameResult = null;

        /// <summary>
        /// Random Number Generator
        /// </summary>
        public Random mRand;
        /// <summary>
        /// Counts Update calls; DoParticles tests it modulo 5 to throttle forest and ghost ship
        /// ripple spawns to every fifth update.
        /// </summary>
        int mUpdates = 0;

        // Input Controller
        public XNAInputController mInputController = new XNAInputController();

        // state of the game regarding what environment we are currently dealing with
        enum EffectType
        {
            /// <summary>
            /// Environment identifiers; EffectTypeNone means no environment is chosen, so
            /// GetTextureFromPicture returns null, DoParticles spawns nothing and the guide cannot
            /// be hidden.
            /// </summary>
            EffectTypeGhostShip,
            EffectTypeHell,
            EffectTypeSpookyForest,
            EffectTypeHauntedHouse,
            EffectTypeNone
        }

        // autoplay settings manager
        AutoplayManager mAutoplayManager;

        // button info helper stuff
        bool mButtonInfoActive;
        /// <summary>
        /// Runs between 0 and mButtonInfoFadeTime, rising while mButtonInfoActive is true and
        /// falling otherwise; DrawButtons turns it into the guide's alpha.
        /// </summary>
        float mButtonInfoTimer;

        // picture image stuff
        EffectType mCurrentSoundScape = EffectType.EffectTypeNone;
        /// <summary>
        /// mCurrentSoundScape changes only when a Start...Ambience method runs, while
        /// mNextSoundScape is set at the button press, so during the fade the guide already
        /// highlights the chosen environment.
        /// </summary>
        EffectType mNextSoundScape = EffectType.EffectTypeNone;
        /// <summary>
        /// Seconds since the current picture became current; reset by ChangePicture and by each
        /// ambience start.
        /// </summary>
        public float mPictureTimer;
        int mPictureIndex = 0;
        /// <summary>
        /// Index drawn as the outgoing picture; it is looked up in the current environment, so
        /// after an environment switch it names a picture of the new set.
        /// </summary>
        int mPreviousPictureIndex = 0;

        // image shifting stuff
        bool mZoomTopLeft = true;
        /// <summary>
        /// Zoom origin in texture pixels and the speed factor for the slow push-in on the current
        /// picture; ChangePicture picks the speed from 5 to 14.
        /// </summary>
        Vector2 mZoomPoint;
        float mZoomSpeed = 10.0f;

        // trial mode stuff
        float mTrialTimer = 0.0f;
        /// <summary>
        /// mTrialTimer counts seconds in every mode, but only trial mode compares it with 240;
        /// nothing shown here sets mTimedout back to false once it is set.
        /// </summary>
        bool mTimedout = false;

        // callbacks for the fading out mechanism
        public delegate void VoidCallback();

        /// <summary>
        /// Scale of the outgoing picture; DrawNonAdditive grows it slowly each frame and snaps it
        /// to the incoming picture's scale just before a change.
        /// </summary>
        float mrCurrentZoom = 0.0f;

        /// <summary>
        /// mNormalParticleSystem is drawn only into the ripple normal target, so its sprites bend
        /// the image rather than appear in it; mParticleSystem is drawn additively over the
        /// finished frame.
        /// </summary>
        public PG2DParticleSystem mNormalParticleSystem;
        public PG2DParticleSystem mParticleSystem;

        /// <summary>
        /// Seconds until the next automatic static burst and seconds the current burst still shows;
        /// both count down in DoStatic, and the starting 0 makes the first drawn frame after
        /// loading begin a burst.
        /// </summary>
        public float mrTimeUntilNextStatic = 0.0f;
        public float mrStaticDisplayTime = 0.0f;
        /// <summary>
        /// Looping static sound created on the first DoStatic call; its volume follows the bursts.
        /// </summary>
        SoundEffectInstance mStaticSFX;
        #endregion
        
        public Game1()
        {
            mGameTitle = "Halloween HD";

            // Created in the constructor so the preferred back buffer settings set below apply
            // when the graphics device is created.
            mGraphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // DoStatic reads the static button in Draw: one Update per Draw, so no press is lost.
            IsFixedTimeStep = false;

            mRenderObjects = new RenderObjects(this);

            // The Guide and signed-in gamer calls made in Update need gamer services running,
            // which this component provides once it is added to Components.
            GamerServicesComponent gamerServices = new GamerServicesComponent(this);
            Components.Add(gamerServices);
            mInputController.mbGamerServicesEnabled = true;
            System.Console.Out.WriteLine("Initialising gamer services");

            // Random Number Generator
            mRand = new Random();

            // Setup our render device
            mGraphics.PreferredBackBufferWidth = mWindowWidth;
            mGraphics.PreferredBackBufferHeight = mWindowHeight;
            mGraphics.PreferMultiSampling = false;

            // Setup our particle systems for rendering
            mNormalParticleSystem = new PG2DParticleSystem();
            mParticleSystem = new PG2DParticleSystem();

            // Setup the physics objects
            mCameraPosition = new Vector2();

            // Build Our Menu System
            mMenu = new Menu(this, mGameTitle, false);
            // The menu gets three buttons here; only their labels are set in this file.
            mMenu.addStartGameCallbackButton("New Game");
            mMenu.addLoadGameCallbackButton("Load Game");
            mMenu.addQuitGameCallbackButton("Quit");

            // Setup the autoplay settingsmanager
            mAutoplayManager = new AutoplayManager(this);
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// XNA calls this once the device exists; the SpriteBatch is created first because both
        /// particle systems are given it.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            mSpriteBatch = new SpriteBatch(GraphicsDevice);

            // Start Our Async Content Load Thread
            mRenderObjects.StartLoad();

            // Init the particle systems
            mNormalParticleSystem.Init((float)mWindowWidth / mWindowHeight, Content, mSpriteBatch, 4096);
            // The float cast before dividing gives 1280 / 720 ≈ 1.78; integer division would give
            // 1. Both systems get the same ratio and content manager.
            mParticleSystem.Init((float)mWindowWidth / mWindowHeight, Content, mSpriteBatch, 4096);

            // Load The Menu
            mMenu.LoadContent();

            // Setup a render target for the ripple effect and additionall resolve / texture with the same format as the back buffer
            mResolveTex = new ResolveTexture2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                 mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight, 1, mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat);

            // create the ripple normals texture with the same format as the back buffer
            mRippleNormalTex = new Texture2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight);

            // create the ripple normals target with the same format as the back buffer
            mRippleNormalTarget = new RenderTarget2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight, false, mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None);
        }

        public void StartGame()
        {

        }

        public void LoadGame()
        {
        }

        public void QuitGame()
        {
            Exit();
        }

        /// <summary>
        /// Sets the flag that lets Draw render and turns the guide on so it fades in. The zoom
        /// origin starts at the centre of the 1280 × 720 window and the outgoing zoom at 1. The
        /// outgoing index starts at 2, so the third picture of whichever environment is chosen
        /// first is used as the outgoing image.
        /// </summary>
        public void LoadContentComplete()
        {
            mLoadContentComplete = true;
            mButtonInfoActive = true;
            mZoomPoint = new Vector2(640.0f, 360.0f);
            mPreviousPictureIndex = 2;
            mrCurrentZoom = 1.0f;
        }

        // sets the environment to spooky forest and updates the autoplay settings manager to controll the appriopriate sound effects
        public void StartSpookyForestAmbience()
        {
            // Each ambience start resets the slideshow to the first picture. It stops all sounds
            // while the old settings are still listed, then rebuilds the list from empty, so
            // calling it again replaces the settings rather than duplicating them. Update passes
            // this method to mMenu.FadeToBlack as the callback.
            mPictureIndex = 0;
            mPictureTimer = 0.0f;
            mCurrentSoundScape = EffectType.EffectTypeSpookyForest;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            // Minimum seconds between spawns: 0.3 here, 1.0 for hell and ghost ship, and 6.0 for
            // the haunted house.
            mAutoplayManager.mMinTimeBetweenSpawns = 0.3f;
            // Only this setting, the four hell fire settings and the first haunted house setting
            // pass true as the last argument and 100 as the second; every other setting passes
            // false.
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSpookyLoop2, 100f, 0.4f, 0.4f, 0.8f, 0f, 0f, 1, true));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mRain1, 10.0f, 1.0f, 0.1f, 0.2f, -0.1f, 0.1f, 5, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mRain2, 10.0f, 1.0f, 0.1f, 0.2f, -0.1f, 0.1f, 5, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mRain3, 10.0f, 1.0f, 0.1f, 0.2f, -0.1f, 0.1f, 5, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mRain5, 10.0f, 1.0f, 0.1f, 0.2f, -0.1f, 0.1f, 5, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mRain6, 10.0f, 1.0f, 0.1f, 0.2f, -0.1f, 0.1f, 5, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWind1, 10.0f, 1.0f, 0.1f, 0.2f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mHowl1, 1.0f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mHowl2, 1.0f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mHowl3, 1.0f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mHowl4, 1.0f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mAlienBreath, 1.0f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mLightning1, 1.0f, 0.1f, 0.1f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mLightning2, 1.0f, 0.1f, 0.1f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mLightning3, 1.0f, 0.1f, 0.1f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mLightning4, 1.0f, 0.1f, 0.1f, 0.5f, -0.1f, 0.1f, 1, false));
        
        }


        // sets the environment to hell and updates the autoplay settings manager to controll the appriopriate sound effects
        public void StartHellAmbience()
        {
            mPictureIndex = 0;
            mPictureTimer = 0.0f;
            mCurrentSoundScape = EffectType.EffectTypeHell;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 1.0f;
            // The four fire settings share one parameter set; the scream and laugh settings below
            // pass 2 as the integer argument, and the long scream passes 0.5 and 1 instead.
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mFire1, 100f, 0.5f, 0.2f, 0.2f, -0.1f, 0.1f, 1, true));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mFire2, 100f, 0.5f, 0.2f, 0.2f, -0.1f, 0.1f, 1, true));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mFire3, 100f, 0.5f, 0.2f, 0.2f, -0.1f, 0.1f, 1, true));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mFire4, 100f, 0.5f, 0.2f, 0.2f, -0.1f, 0.1f, 1, true));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mScream1, 1.0f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 2, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mScream2, 1.0f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 2, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mScream3, 1.0f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 2, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mScream4, 1.0f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 2, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mScream5, 1.0f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 2, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mScream6, 1.0f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 2, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mLongScream, 0.5f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mEvilLaugh1, 1.0f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 2, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mEvilLaugh2, 1.0f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 2, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mEvilLaugh3, 1.0f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 2, false));
        }

        // sets the environment to haunted house and updates the autoplay settings manager to controll the appriopriate sound effects
        public void StartHauntedHouseAmbience()
        {
            mPictureIndex = 0;
            mPictureTimer = 0.0f;
            mCurrentSoundScape = EffectType.EffectTypeHauntedHouse;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 6.0f;
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSpookyLoop1, 100f, 0.4f, 0.4f, 0.8f, 0f, 0f, 1, true));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mGhost1, 0.5f, 0.1f, 0.2f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mGhost2, 0.5f, 0.1f, 0.2f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mGhost3, 0.5f, 0.1f, 0.2f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mGhost4, 0.5f, 0.1f, 0.2f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mGhost5, 0.5f, 0.1f, 0.2f, 0.5f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mHeartbeat, 0.5f, 0.1f, 0.15f, 0.5f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDoorCreak1, 1.0f, 0.1f, 0.2f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDoorCreak2, 1.0f, 0.1f, 0.2f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDoorCreak3, 1.0f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mFloorCreak1, 1.0f, 0.1f, 0.2f, 0.5f, -0.1f, 0.1f, 1, false));
        }

        // sets the environment to ghost ship and updates the autoplay settings manager to controll the appriopriate sound effects
        public void StartGhostShipAmbience()
        {
            mPictureIndex = 0;
            mPictureTimer = 0.0f;
            mCurrentSoundScape = EffectType.EffectTypeGhostShip;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 1.0f;
            // The first three wave settings pass 10 as the integer argument and the fourth passes
            // 1; the wood creaks below share one parameter set.
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWave1Spot, 3.0f, 0.5f, 0.05f, 0.2f, -0.1f, 0.1f, 10, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWave2Spot, 2.0f, 0.5f, 0.2f, 0.4f, -0.1f, 0.1f, 10, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWave3Spot, 2.0f, 0.5f, 0.2f, 0.4f, -0.1f, 0.1f, 10, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWave4Spot, 2.0f, 0.5f, 0.2f, 0.4f, -0.1f, 0.1f, 1, false));
            
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWoodCreak1, 1.0f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWoodCreak2, 1.0f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWoodCreak3, 1.0f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWoodCreak4, 1.0f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWoodCreak5, 1.0f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Advances the slideshow. The current index becomes the outgoing one, the index wraps at
        /// the environment's count, and a new zoom speed and an origin near the new texture's
        /// centre are picked. Update calls this when mPictureTimer passes mPictureChangeTime and no
        /// fade is running.
        /// </summary>
        private void ChangePicture()
        {
            // restart the timer
            mPictureTimer = 0.0f;

            // move onto next picture
            mPreviousPictureIndex = mPictureIndex;
            // Example with hell (4 pictures): index 3 becomes 4, which the switch below wraps to
            // 0, while the outgoing index keeps 3.
            mPictureIndex++;

            // select a new zoom point for the shifting images to zoom towards / away from
            mZoomTopLeft = (mRand.NextDouble() > 0.5f);

            // choose a new zoom speed
            mZoomSpeed = mRand.Next(5, 15);

            // ensure correct number of pics if we need to wrap back to the start
            switch (mCurrentSoundScape)
            {
                case EffectType.EffectTypeSpookyForest:
                    if (mPictureIndex >= mNumSpookyForestPics)
                    {
                        mPictureIndex = 0;
                    }

                    break;

                case EffectType.EffectTypeGhostShip:
                    if (mPictureIndex >= mNumGhostShipPics)
                    {
                        mPictureIndex = 0;
                    }
                    break;

                case EffectType.EffectTypeHell:
                    if (mPictureIndex >= mNumHellPics)
                    {
                        mPictureIndex = 0;
                    }
                    break;

                case EffectType.EffectTypeHauntedHouse:
                    if (mPictureIndex >= mNumHauntedHousePics)
                    {
                        mPictureIndex = 0;
                    }
                    break;
                // With no environment chosen the index is left unwrapped; GetTextureFromPicture
                // returns null for every index then.
                default:
                    break;
            }

            // The zoom origin is the texture centre; with no texture it falls back to 640, 360,
            // half of the 1280 × 720 window.
            Texture2D tex = GetTextureFromPicture(mPictureIndex);
            if (tex == null)
            {
                mZoomPoint = new Vector2(640, 360);
            }
            else
            {
                mZoomPoint = new Vector2(tex.Width / 2, tex.Height / 2);
            }

            // Random.Next excludes its upper bound, so each axis shifts by -64 to 63 pixels; a
            // 1280 × 720 picture gets an origin between (576, 296) and (703, 423).
            mZoomPoint.X += mRand.Next(-64, 64);
            mZoomPoint.Y += mRand.Next(-64, 64);
        }

        /// <summary>
        /// Per-frame logic. Particles, menu, input, autoplay sounds and the picture timer all use
        /// the full elapsed time. Once the menu is enabled, the step passed to debug, physics and
        /// the guide fade is set to zero. So the guide stays frozen while the menu is open, but the
        /// pictures keep cycling.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // spawn the particles for the current environment
            DoParticles();

            // The whole elapsed time in seconds: a normal 60 fps frame gives about 0.0167.
            float lrTimeStep = (float)(gameTime.ElapsedGameTime.TotalMilliseconds) / 1000.0f;
            // Frame counter read by DoParticles; with IsFixedTimeStep off, spawn rates per second
            // follow the frame rate.
            mUpdates++;

            // update all physics and particle systems
            UpdateParticles(lrTimeStep);

            // Accumulates outside trial mode too; only the check below reads it.
            mTrialTimer += lrTimeStep;
            // handle trial mode checking
            if(Guide.IsTrialMode)
            {
                // trial timer 4 minutes
                if (mTrialTimer > 240.0f && !mTimedout)
                {
                    // timed out!
                    mTimedout = true;
                    // Turning the guide on makes DrawButtons fade in the thank-you text, which
                    // replaces the environment buttons once the trial has timed out.
                    mButtonInfoActive = true;
                }
            }

            // update menu
            mMenu.Update(lrTimeStep);

            // update input
            UpdateInput(lrTimeStep);

            // update autoplay settings manager
            mAutoplayManager.Update(lrTimeStep);

            // update the picture timer and cycle images if appriopriate
            mPictureTimer += lrTimeStep;
            // Blocked during a fade so the picture does not change mid-fade; the ambience callback
            // then resets the timer to 0 anyway.
            if (mPictureTimer > mPictureChangeTime && !mMenu.mFadingToBlack)
            {
                ChangePicture();
            }

            // if the menu is open set the timestep to zero
            if (mMenu.mEnabled)
                lrTimeStep = 0.0f;

            // debug
            UpdateDebug(lrTimeStep);

            // update physics
            UpdatePhysics(lrTimeStep);

            // button presses
            for(int lnController = 0; lnController < 4; lnController++)
            {
                // Environment buttons work unless a trial has timed out; outside trial mode they
                // always work.
                if (!mTimedout || !Guide.IsTrialMode)
                {
                    if (mInputController.wasKeyboardButtonPressed(Keys.A) || mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_A, lnController))
                    {
                        // Pressing the current environment's button only re-highlights it; a fade
                        // starts only when switching to a different environment.
                        mNextSoundScape = EffectType.EffectTypeHell;

                        if (mCurrentSoundScape != EffectType.EffectTypeHell)
                        {
                            // The fade gets 2.0 and the start method; mCurrentSoundScape changes
                            // only when that callback runs.
                            mMenu.FadeToBlack(2.0f, StartHellAmbience);
                        }
                    }

                    if (mInputController.wasKeyboardButtonPressed(Keys.Z) || mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_B, lnController))
                    {
                        mNextSoundScape = EffectType.EffectTypeSpookyForest;

                        if (mCurrentSoundScape != EffectType.EffectTypeSpookyForest)
                        {
                            mMenu.FadeToBlack(2.0f, StartSpookyForestAmbience);
                        }
                    }

                    if (mInputController.wasKeyboardButtonPressed(Keys.S) || mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_Y, lnController))
                    {
                        // only if not in trial mode
                        if (!Guide.IsTrialMode)
                        {
                            mNextSoundScape = EffectType.EffectTypeGhostShip;

                            if (mCurrentSoundScape != EffectType.EffectTypeGhostShip)
                            {
                                mMenu.FadeToBlack(2.0f, StartGhostShipAmbience);
                            }
                        }
                        else
                        {
                            // In trial mode Y shows a static burst instead: Next(10, 150) / 200
                            // gives 0.05 to 0.745 seconds.
                            mrStaticDisplayTime = (mRand.Next(10, 150) / 200.0f);
                        }
                    }

                    if (mInputController.wasKeyboardButtonPressed(Keys.X) || mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_X, lnController))
                    {
                        mNextSoundScape = EffectType.EffectTypeHauntedHouse;

                        if (mCurrentSoundScape != EffectType.EffectTypeHauntedHouse)
                        {
                            mMenu.FadeToBlack(2.0f, StartHauntedHouseAmbience);
                        }
                    }
                }

                // Allows the game to exit
                if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_BACK, lnController))
                {

                    object state = new object();
                    AsyncCallback handleQuitRequestFunc = new AsyncCallback(handleQuitRequest);
                    // Opens the yes/no box only when no Guide UI is already showing; the result is
                    // kept in mQuitGameResult for handleQuitRequest.
                    if (!Guide.IsVisible)
                    {
                        mQuitGameResult = Guide.BeginShowMessageBox((PlayerIndex)lnController, "Quit App", "Are you sure you want to quit?",
                            new String[2] { "Yes", "No" }, 0, MessageBoxIcon.Alert, handleQuitRequestFunc, state);
                    }
                }

                // Space counts only at index 0: the keyboard press is seen on each of the four
                // passes, and toggling four times would leave the guide unchanged.
                if ((mInputController.wasKeyboardButtonPressed(Keys.Space) && lnController == 0) || mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUMPER_LEFT, lnController))
                {
                    if (!Guide.IsTrialMode || !mTimedout)
                    {
                        // The guide can be hidden only after an environment has been chosen.
                        if (mCurrentSoundScape != EffectType.EffectTypeNone)
                        {
                            mButtonInfoActive = !mButtonInfoActive;
                        }
                    }
                }

                // In trial mode, Start or P opens the marketplace for a gamer at this index who is
                // signed in to Live; if there is none, an error box is shown. Outside trial mode
                // this does nothing. Any exception from these Guide calls is caught and ignored.
                if (mInputController.wasKeyboardButtonPressed(Keys.P) || mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_START, lnController))
                {
                    try
                    {
                        bool loggedIntoLive = false;
                        if (Guide.IsTrialMode)
                        {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                            {
                                if (gamer.IsSignedInToLive && 
                                    gamer.PlayerIndex == (PlayerIndex)lnController)
                                {
                                    Guide.ShowMarketplace((PlayerIndex)lnController);
                                    loggedIntoLive = true;
                                }
                            }
                            if (!loggedIntoLive)
                            {
                                object state = new object();
                                // The callback is null, so this box's result is never read.
                                Guide.BeginShowMessageBox((PlayerIndex)lnController,
                                    "Purchase Error!", "Please ensure that you are signed in to an Xbox Live enabled profile",
                                    new String[1] { "OK" }, 0, MessageBoxIcon.Error,
                                    null,
                                    state);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }
            }

            // handle fade in and out of info screen
            if (mButtonInfoActive)
            {
                // Example: with the guide turned on from 0 at 60 updates a second, the timer
                // climbs about 0.0167 per update and reaches the 1.0 cap after 60 updates.
                mButtonInfoTimer += lrTimeStep;
            }
            else
            {
                mButtonInfoTimer -= lrTimeStep;
            }

            if(mButtonInfoTimer > mButtonInfoFadeTime)
            {
                mButtonInfoTimer = mButtonInfoFadeTime;
            }
            else if (mButtonInfoTimer < 0.0f)
            {
                mButtonInfoTimer = 0.0f;
            }

            // Updates the added components, including gamer services.
            base.Update(gameTime);
        }

        /// <summary>
        /// Spawns particles for the current environment on every Update; nothing spawns while no
        /// environment is set.
        /// </summary>
        void DoParticles()
        {
            if (mCurrentSoundScape == EffectType.EffectTypeHell)
            {
                // 1024 - 204 and 1024 - 184 give y from 820 to 839, and the direction's y runs
                // from -140 to -121, so the sprites head up the screen.
                Vector2 lPos = new Vector2(mRand.Next(0, mWindowWidth), mRand.Next(1024 - 204, 1024 - 184));
                Vector2 lDir = new Vector2(mRand.Next(-64, 64), mRand.Next(-140, -120));

                // This sprite goes to the normal system, drawn into the ripple normal target, so
                // its random colour becomes distortion rather than visible colour.
                Vector4 lCol = new Vector4((float)mRand.NextDouble(), (float)mRand.NextDouble(), (float)mRand.NextDouble(), 1);

                mNormalParticleSystem.AddDirectionalExpandingParticle(lPos, lDir, mRenderObjects.mSmallGlow,
                    false, false, mRand.Next(2, 30), 10.0f,
                    lCol, -150, 9999, -8);

                // Sixteen visible sparks per update go to mParticleSystem, which is drawn over the
                // final image.
                for (int i = 0; i < 16; i++)
                {
                    lPos = new Vector2(mRand.Next(0, mWindowWidth), mRand.Next(1024 - 204, 1024 - 184));
                    lDir = new Vector2(mRand.Next(-64, 64), mRand.Next(-140, -120));
                    lCol = new Vector4((float)mRand.NextDouble(), (float)mRand.NextDouble(), (float)mRand.NextDouble(), 1);

                    // fire colours
                    lCol.X = 1.0f;
                    // Red fixed at 1, green halved to 0..0.5 and blue 0, so every spark lies
                    // between red and orange.
                    lCol.Y /= 2;
                    lCol.Z = 0.0f;

                    mParticleSystem.AddDirectionalExpandingParticle(lPos, lDir, mRenderObjects.mSmallGlow,
                        false, false, mRand.Next(2, 10), mRand.Next(8, 14),
                        lCol, -10, 9999, mRand.Next(-10, -6));
                }
            }


            if (mCurrentSoundScape == EffectType.EffectTypeSpookyForest)
            {
                // At 60 updates a second this adds 12 forest particles a second.
                if (mUpdates % 5 == 0)
                {
                    AddForestPart();
                }

                // A 1-in-500 chance per update adds a burst of 320; at 60 updates a second that
                // averages one burst about every 8.3 seconds.
                if (mRand.Next(0, 500) == 0)
                {
                    for (int i = 0; i < 320; i++)
                    {
                        AddForestPart();
                    }
                }
            }


            if (mCurrentSoundScape == EffectType.EffectTypeGhostShip)
            {
                // The ripple and the glow below share this position and the gravity factor.
                Vector2 lPos = new Vector2(mRand.Next(0, mWindowWidth), mRand.Next(0, mWindowHeight));
                Vector2 lDir = Vector2.Zero;

                Vector4 lCol = Vector4.One;
                // Next(20, 600) / 100 gives a scale from 0.2 to 5.99; the ripple uses an eighth of
                // it.
                float lrScale = mRand.Next(20, 600) / 100.0f;

                int lnId;

                // add some water ripple
                float lrGravScale = (float)mRand.NextDouble();
                // Squaring a 0..1 random value biases it toward 0: a draw of 0.5 gives 0.25, so
                // gravity 30 out of a possible 120.
                lrGravScale *= lrGravScale;

                if (mUpdates % 5 == 0)
                {
                    // The call returns the new particle's slot in maParticle, which is used below
                    // to set its gravity after creation.
                    lnId = mNormalParticleSystem.AddDirectionalExpandingParticle(lPos, lDir, mRenderObjects.mSmallRipple,
                        true, true, 0.01f, 10.0f,
                        lCol, mRand.Next(-350, -100), lrScale / 8.0f, 0.1f);

                    mNormalParticleSystem.maParticle[lnId].mGravityDir.Y = lrGravScale * 120.0f;
                }

                // add some blue glow
                lnId = mParticleSystem.AddDirectionalExpandingParticle(lPos, lDir, mRenderObjects.mSmallGlow,
                    true, true, mRand.Next(2, 4) / 10.0f, 10.0f,
                    new Vector4(0.1f, 0.1f, 1.0f, 1.0f), mRand.Next(-350, -100), lrScale, 32.0f);

                mParticleSystem.maParticle[lnId].mGravityDir.Y = lrGravScale * 120.0f;
            }


            if (mCurrentSoundScape == EffectType.EffectTypeHauntedHouse)
            {
                // Spawned at y -40 to -21, above the top edge of the window, with zero direction.
                Vector2 lPos = new Vector2(mRand.Next(0, mWindowWidth), mRand.Next(-40, -20));
                Vector2 lDir = Vector2.Zero;

                Vector4 lCol = Vector4.One;
                float lrScale = mRand.Next(20, 600) / 100.0f;

                int lnId = mNormalParticleSystem.AddDirectionalExpandingParticle(lPos, lDir, mRenderObjects.mSmallGlow,
                    true, true, mRand.Next(2, 4) / 10.0f, 10.0f,
                    lCol, mRand.Next(-350, -100), lrScale, 32.0f);

                float lrGravScale = (float)mRand.NextDouble();
                lrGravScale *= lrGravScale;

                mNormalParticleSystem.maParticle[lnId].mGravityDir.Y = lrGravScale * 64.0f;

                lnId = mParticleSystem.AddDirectionalExpandingParticle(lPos, lDir, mRenderObjects.mSmallGlow,
                    true, true, mRand.Next(2, 4) / 10.0f, 10.0f,
                    new Vector4(0.1f, 0.5f, 0.1f, 1.0f), mRand.Next(-50, -10), lrScale, 32.0f);

                // Squaring again gives the green glow the fourth power of the draw: 0.5 yields
                // 0.25 × 64 = 16 for the first sprite and 0.0625 × 64 = 4 for this one.
                lrGravScale *= lrGravScale;

                mParticleSystem.maParticle[lnId].mGravityDir.Y = lrGravScale * 64.0f;
            }
        }

        /// <summary>
        /// Adds one ripple particle to the normal system above the top edge; used both by the
        /// forest's steady spawn and by its burst.
        /// </summary>
        void AddForestPart()
        {
            Vector2 lPos = new Vector2(mRand.Next(0, mWindowWidth), mRand.Next(-220, -15));
            // Next(-64, -64) returns -64, since equal bounds yield the lower one, so every forest
            // particle has the same vertical direction; x ranges from -564 to 563.
            Vector2 lDir = new Vector2(mRand.Next(-564, 564), mRand.Next(-64, -64));

            Vector4 lCol = Vector4.One;
            // Next(20, 100) / 175 gives 0.114 to 0.566, which is divided by 8 again when passed.
            float lrScale = mRand.Next(20, 100) / 175.0f;

            int lnId;

            // add some water ripple
            float lrGravScale = (float)mRand.NextDouble();
            lrGravScale *= lrGravScale;

            lnId = mNormalParticleSystem.AddDirectionalExpandingParticle(lPos, lDir, mRenderObjects.mSmallRipple,
                true, true, 0.01f, 60.0f,
                lCol, mRand.Next(-350, -100), lrScale / 8.0f, 0.1f);

            // Gravity is the squared draw times 1200, ten times the ghost ship factor: a draw of
            // 0.5 gives 300.
            mNormalParticleSystem.maParticle[lnId].mGravityDir.Y = lrGravScale * 1200.0f;
        }

        /// <summary>
        /// Runs when the quit box closes. EndShowMessageBox returns the index of the chosen button,
        /// where 0 is "Yes", or null if none was chosen, so only Yes exits.
        /// </summary>
        private void handleQuitRequest(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(mQuitGameResult);
            if (choice == 0)
            {
                Exit();
            }
        }

        void UpdateDebug(float timeStep)
        {
        }

        /// <summary>
        /// Both systems advance before the menu check in Update, so particles keep moving while the
        /// menu is open.
        /// </summary>
        void UpdateParticles(float timeStep)
        {
            // Update Our Particle Systems
            mNormalParticleSystem.Update(timeStep, mCameraPosition);
            mParticleSystem.Update(timeStep, mCameraPosition);
        }

        void UpdatePhysics(float timeStep)
        {
            // any physics updates we want
        }

        /// <summary>
        /// Refreshes the pressed-button state that Update and DoStatic read.
        /// </summary>
        void UpdateInput(float timeStep)
        {
            mInputController.Update(timeStep);
        }

        /// <summary>
        /// Draws only a black clear until loading finishes. Order matters here. Pictures and static
        /// come first so the post-process resolves and ripples them. mParticleSystem is drawn
        /// afterwards so its sparks are not distorted, and the menu and guide come last.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // Draw's own step drives DoStatic's timers and the picture zoom.
            float lrTimeStep = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;

            // Begin Drawing
            GraphicsDevice.Clear(Color.Black);

            // If We Have Loaded Textures
            if (mLoadContentComplete)
            {
                // draw additive
                DrawAdditive(lrTimeStep);

                // draw non additive
                DrawNonAdditive(lrTimeStep);

                // do static!
                DoStatic(lrTimeStep);

                // Render the Scene
                ApplyPostProcess(lrTimeStep);

                // Draw the particles over the post process
                mParticleSystem.Render(SpriteBlendMode.Additive);

                // Draw the Menu (no post process)
                DrawMenus(lrTimeStep);

                // Draw_Buttons
                DrawButtons();

                // Called only inside the loaded branch, so drawable components are drawn only
                // after loading.
                base.Draw(gameTime);
            }
        }

        /// <summary>
        /// Handles static bursts. The right bumper on any controller, or the countdown, starts a
        /// burst. While a burst lasts, a jittered static texture is drawn and a looping sound ramps
        /// up; between bursts the sound decays. It is called from Draw, so it uses Draw's step.
        /// </summary>
        void DoStatic(float timeStep)
        {
            mrStaticDisplayTime -= timeStep;
            mrTimeUntilNextStatic -= timeStep;

            for (int i = 0; i < 4; i++)
            {
                if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUMPER_RIGHT, i))
                {
                    // Same 0.05 to 0.745 second range as the trial Y press.
                    mrStaticDisplayTime = (mRand.Next(10, 150) / 200.0f);
                }
            }

            // Created once and kept playing from then on; only its volume changes.
            if (mStaticSFX == null)
            {
                mStaticSFX = mRenderObjects.mStatic.CreateInstance();
                mStaticSFX.Volume = 0.0f;
                mStaticSFX.IsLooped = true;
                mStaticSFX.Play();
            }

            if (mrTimeUntilNextStatic < 0.0f)
            {
                mrStaticDisplayTime = (mRand.Next(10, 150) / 200.0f);
                // Next(450, 500) / 20 schedules the next automatic burst 22.5 to 24.95 seconds
                // later.
                mrTimeUntilNextStatic = (mRand.Next(450, 500) / 20.0f);
            }
            
            if(mrStaticDisplayTime > 0.0f)
            {
                mSpriteBatch.Begin(SpriteBlendMode.Additive);

                Texture2D lTex = mRenderObjects.mStaticTex;

                // Trial mode swaps in a different static texture.
                if (Guide.IsTrialMode)
                {
                    lTex = mRenderObjects.mStaticTrial;
                }

                // Rotation of -0.05 to 0.0495 radians and a per-axis scale of 1.00 to 1.04, picked
                // anew each frame, make the static jitter.
                float lrRot = (mRand.Next(-100, 100) / 2000.0f);

                float lrScaleX = (mRand.Next(100, 105) / 100.0f);
                float lrScaleY = (mRand.Next(100, 105) / 100.0f);

                // Position and origin are both the window centre, so rotation and scale pivot
                // around that point of the texture.
                mSpriteBatch.Draw(lTex, new Vector2(mWindowWidth / 2, mWindowHeight / 2), 
                    null, Color.White, lrRot, new Vector2(mWindowWidth / 2, mWindowHeight / 2), 
                    new Vector2(lrScaleX, lrScaleY), SpriteEffects.None, 0.0f);
              
                mSpriteBatch.End();

                // Volume climbs 0.1 per drawn frame while the burst shows, reaching the cap of 1
                // after ten frames.
                float lrVol = mStaticSFX.Volume + 0.1f;
                if (lrVol > 1.0f)
                {
                    lrVol = 1.0f;
                }
                mStaticSFX.Volume = lrVol;
            }
            else
            {
                // Halving each frame takes the volume from 1 to under 0.01 within seven frames; it
                // approaches 0 but is never set to 0.
                mStaticSFX.Volume = mStaticSFX.Volume * 0.5f;
            }
        }

        void DrawDebug(float timeStep)
        {
            mSpriteBatch.Begin();

            mSpriteBatch.End();
        }

        void DrawMenus(float timeStep)
        {
            // Draw the Povided Menu Specified
            mMenu.Draw();
        }

        void DrawAdditive(float timeStep)
        {
            mSpriteBatch.Begin(SpriteBlendMode.Additive);
            
            mSpriteBatch.End();
        }

        /// <summary>
        /// Running total of Draw time, passed to the fade effect as xTime.
        /// </summary>
        float mrTime = 0.0f;

        /// <summary>
        /// Crossfades the current and previous pictures through the fade effect. Both are drawn at
        /// the screen centre around mZoomPoint, the previous one last, over the current one.
        /// </summary>
        void DrawNonAdditive(float timeStep)
        {
            mrTime += timeStep;

            Texture2D lTex = null;

            // Fraction of the picture period elapsed: 0 right after a change and 1 at
            // mPictureChangeTime.
            float lrAmount = mPictureTimer / mPictureChangeTime;

            mRenderObjects.mEffectFade.Parameters["xTime"].SetValue(mrTime);

            // The incoming scale grows linearly from 1.10: with speed 10 at 15 s, 1.10 + 10 × 15 /
            // 1250 = 1.22.
            float lrScale = 1.10f + mZoomSpeed*(mPictureTimer/1250.0f);

            // exagerate ease exit such that new picture stays still for most of its period
            if (lrAmount > 0.995f)
            {
                // Above 0.995 (the last 0.075 s of a 15 s period) the outgoing zoom copies the
                // incoming scale, so when ChangePicture swaps roles the picture keeps its size.
                mrCurrentZoom = lrScale;
            }
            else
            {
                // Otherwise it grows by a hundredth of the step, about 0.15 over a 15 s period.
                mrCurrentZoom = mrCurrentZoom + (timeStep/100.0f);
            }


            if (lrAmount < 0.0f)
                lrAmount = 0.0f;

            if (lrAmount > 1.0f)
                lrAmount = 1.0f;

            // Squaring the clamped fraction: at 7.5 of 15 s, 0.5 becomes 0.25, giving xFadeOut
            // 0.75 for the current picture and 0.25 for the previous one.
            lrAmount = lrAmount * lrAmount;

            float lrNewOpacity = 1.0f - lrAmount;
            float lrOldOpacity = lrAmount;

            // draw new image
            lTex = GetTextureFromPicture(mPictureIndex);

            if (lTex != null)
            {
                mRenderObjects.mEffectFade.Parameters["xFadeOut"].SetValue(lrNewOpacity);
                // Deferred batching submits the sprites in End, which runs while the effect pass
                // is begun, so the fade shader applies to them; the pass ends only after the
                // batch.
                mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

                mRenderObjects.mEffectFade.Begin();
                mRenderObjects.mEffectFade.CurrentTechnique.Passes[0].Begin();
                
                mSpriteBatch.Draw(lTex, new Vector2(mWindowWidth / 2, mWindowHeight / 2),
                    null, Color.White, 0.0f, mZoomPoint, lrScale, SpriteEffects.None, 0.0f);
                mSpriteBatch.End();

                mRenderObjects.mEffectFade.CurrentTechnique.Passes[0].End();
                mRenderObjects.mEffectFade.End();
            }

            // draw old image
            lTex = GetTextureFromPicture(mPreviousPictureIndex);

            if (lTex != null)
            {
                // The previous picture uses the separately tracked zoom rather than this frame's
                // computed scale.
                lrScale = mrCurrentZoom;
                mRenderObjects.mEffectFade.Parameters["xFadeOut"].SetValue(lrOldOpacity);
                mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

                mRenderObjects.mEffectFade.Begin();
                mRenderObjects.mEffectFade.CurrentTechnique.Passes[0].Begin();
               
                mSpriteBatch.Draw(lTex, new Vector2(mWindowWidth / 2, mWindowHeight / 2),
                    null, Color.White, 0.0f, mZoomPoint, lrScale, SpriteEffects.None, 0.0f);
                mSpriteBatch.End();

                mRenderObjects.mEffectFade.CurrentTechnique.Passes[0].End();
                mRenderObjects.mEffectFade.End();
            }
        }

        /// <summary>
        /// Maps an index to a texture of the current environment. An index outside 0..count-1, or
        /// no environment, gives null; DrawNonAdditive then skips the picture and ChangePicture
        /// uses the window centre instead.
        /// </summary>
        Texture2D GetTextureFromPicture(int lnPictureID)
        {
            Texture2D lTex = null;

            if (mCurrentSoundScape == EffectType.EffectTypeHell)
            {
                if (lnPictureID == 0)
                {
                    lTex = mRenderObjects.mHell1;
                }

                if (lnPictureID == 1)
                {
                    lTex = mRenderObjects.mHell2;
                }

                if (lnPictureID == 2)
                {
                    lTex = mRenderObjects.mHell3;
                }

                if (lnPictureID == 3)
                {
                    lTex = mRenderObjects.mHell4;
                }
            }

            if (mCurrentSoundScape == EffectType.EffectTypeHauntedHouse)
            {
                if (lnPictureID == 0)
                {
                    lTex = mRenderObjects.mHauntedHouse1;
                }

                if (lnPictureID == 1)
                {
                    lTex = mRenderObjects.mHauntedHouse2;
                }

                if (lnPictureID == 2)
                {
                    lTex = mRenderObjects.mHauntedHouse3;
                }

                if (lnPictureID == 3)
                {
                    lTex = mRenderObjects.mHauntedHouse4;
                }

                if (lnPictureID == 4)
                {
                    lTex = mRenderObjects.mHauntedHouse5;
                }

                if (lnPictureID == 5)
                {
                    lTex = mRenderObjects.mHauntedHouse6;
                }
            }

            if (mCurrentSoundScape == EffectType.EffectTypeSpookyForest)
            {
                if (lnPictureID == 0)
                {
                    lTex = mRenderObjects.mSpookyForest1;
                }

                if (lnPictureID == 1)
                {
                    lTex = mRenderObjects.mSpookyForest2;
                }

                if (lnPictureID == 2)
                {
                    lTex = mRenderObjects.mSpookyForest3;
                }

                if (lnPictureID == 3)
                {
                    lTex = mRenderObjects.mSpookyForest4;
                }
            }

            if (mCurrentSoundScape == EffectType.EffectTypeGhostShip)
            {
                if (lnPictureID == 0)
                {
                    lTex = mRenderObjects.mGhostShip1;
                }

                if (lnPictureID == 1)
                {
                    lTex = mRenderObjects.mGhostShip2;
                }

                if (lnPictureID == 2)
                {
                    lTex = mRenderObjects.mGhostShip3;
                }

                if (lnPictureID == 3)
                {
                    lTex = mRenderObjects.mGhostShip4;
                }

                if (lnPictureID == 4)
                {
                    lTex = mRenderObjects.mGhostShip5;
                }

                if (lnPictureID == 5)
                {
                    lTex = mRenderObjects.mGhostShip6;
                }
            }

            return lTex;
        }

        /// <summary>
        /// Draws the dark overlay, environment buttons and labels, help icons and image credit.
        /// Every alpha scales with mButtonInfoTimer, so the whole guide fades as one.
        /// </summary>
        void DrawButtons()
        {
            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            int lnOffset = 100;

            if (mLoadContentComplete)
            {
                // draw guide text
                Rectangle lMenuSize = new Rectangle(0, 0, mWindowWidth, mWindowHeight);
                Color lCol = Color.Black;
                // Overlay alpha runs 0..100, label alpha 0..255 and the credits band 0..160; at a
                // timer of 0.5 these are 50, 127 and 80.
                lCol.A = (byte)(100.0f * (mButtonInfoTimer / mButtonInfoFadeTime));
                mSpriteBatch.Draw(mMenu.mOverlayTexture, lMenuSize, lCol);


                // The centring offset from the A button's size is applied to all four icons.
                Vector2 lOffsets = new Vector2(-mRenderObjects.mXboxButtonA.Width / 2, -mRenderObjects.mXboxButtonA.Height / 2);

                Color lInfoCol = Color.White;
                lInfoCol.A = (byte)(255.0f * (mButtonInfoTimer / mButtonInfoFadeTime));

                Color lHLCol = Color.Red;
                lHLCol.A = lInfoCol.A;

                // Icons sit 100 pixels from the centre: X left, Y up, A down and B right, matching
                // Haunted House, Ghost Ship, Hell and Spooky Forest in Update.
                if (!mTimedout || !Guide.IsTrialMode)
                {
                    // draw button guides
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonX, lOffsets + new Vector2(-lnOffset, 0) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), lInfoCol);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonY, lOffsets + new Vector2(0, -lnOffset) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), lInfoCol);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonA, lOffsets + new Vector2(0, lnOffset) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), lInfoCol);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonB, lOffsets + new Vector2(lnOffset, 0) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), lInfoCol);

                    // draw environment names
                    if (mNextSoundScape == EffectType.EffectTypeHauntedHouse)
                    {
                        // The environment in mNextSoundScape is drawn red and the others in the
                        // guide's white.
                        DrawStringWithShadow(mRenderObjects.mFontDoubleFeature, lOffsets + new Vector2(-290, 55) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Haunted House", lHLCol, 1.0f);
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontDoubleFeature, lOffsets + new Vector2(-290, 55) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Haunted House", lInfoCol, 1.0f);
                    }

                    // describe trial mode limits (aka heavy handed tactic to convert new users)
                    if (Guide.IsTrialMode)
                    {
                        // Drawn under the Y icon, which in trial mode gives a static burst instead
                        // of Ghost Ship.
                        DrawStringWithShadow(mRenderObjects.mFont, lOffsets + new Vector2(35, -lnOffset - 8) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Not availiable in trial mode", lInfoCol, 0.5f);
                    }

                    if (mNextSoundScape == EffectType.EffectTypeGhostShip)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontGhastly, lOffsets + new Vector2(35, -lnOffset - 40) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Ghost Ship", lHLCol, 1.0f);
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontGhastly, lOffsets + new Vector2(35, -lnOffset - 40) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Ghost Ship", lInfoCol, 1.0f);
                    }

                    if (mNextSoundScape == EffectType.EffectTypeSpookyForest)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontCreep, lOffsets + new Vector2(325, 45) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Spooky Forest", lHLCol, 1.0f);
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontCreep, lOffsets + new Vector2(325, 45) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Spooky Forest", lInfoCol, 1.0f);
                    }

                    if (mNextSoundScape == EffectType.EffectTypeHell)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontFlesh, lOffsets + new Vector2(45, lnOffset + 120) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Hell", lHLCol, 1.0f);
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontFlesh, lOffsets + new Vector2(45, lnOffset + 120) + new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Hell", lInfoCol, 1.0f);
                    }
                }
                else
                {
                    // Timed-out trial: every drawn frame clears the sound list and resets both
                    // environments, so no pictures or particles follow and only the thank-you text
                    // is shown.
                    mAutoplayManager.mAutoplaySettings.Clear();
                    mCurrentSoundScape = EffectType.EffectTypeNone;
                    mNextSoundScape = EffectType.EffectTypeNone;
                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2((float)mWindowWidth / 2, (float)mWindowHeight / 2), "Thankyou for trying Halloween HD", lInfoCol, 1.0f);
                }

                // draw back/start icons
                if (Guide.IsTrialMode)
                {
                    // Trial mode shows Quit and Purchase, plus Hide Menu and Trigger Scream once
                    // an environment is chosen; the positions shift with each set of icons.
                    if (mTimedout)
                    {
                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(540.0f, 100.0f), "Quit",
                            lInfoCol, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack,
                            new Vector2(450.0f, 60.0f), null, lInfoCol, 0.0f, 
                            Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(750.0f, 100.0f), "Purchase",
                            lInfoCol, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonStart,
                            new Vector2(630.0f, 60.0f), null, lInfoCol, 0.0f, 
                            Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);
                    }
                    else if (mCurrentSoundScape != EffectType.EffectTypeNone)
                    {
                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(330.0f, 100.0f), "Hide Menu",
                            lInfoCol, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonLShoulder,
                            new Vector2(170.0f, 75.0f), null, lInfoCol, 0.0f,
                            Vector2.Zero, 0.4f, SpriteEffects.None, 0.0f);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(540.0f, 100.0f), "Quit",
                            lInfoCol, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack,
                            new Vector2(450.0f, 60.0f), null, lInfoCol, 0.0f,
                            Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(750.0f, 100.0f), "Purchase",
                            lInfoCol, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonStart,
                            new Vector2(630.0f, 60.0f), null, lInfoCol, 0.0f,
                            Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(1040.0f, 100.0f), "Trigger Scream",
                            lInfoCol, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonRShoulder,
                            new Vector2(850.0f, 75.0f), null, lInfoCol, 0.0f,
                            Vector2.Zero, 0.4f, SpriteEffects.None, 0.0f);
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(590.0f, 100.0f), "Quit",
                            lInfoCol, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack,
                            new Vector2(500.0f, 60.0f), null, lInfoCol, 0.0f,
                            Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(800.0f, 100.0f), "Purchase",
                            lInfoCol, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonStart,
                            new Vector2(680.0f, 60.0f), null, lInfoCol, 0.0f,
                            Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);
                        
                    }
                }
                else if (mCurrentSoundScape != EffectType.EffectTypeNone)
                {
                    // Full version: the same icons as the trial layout but without Purchase.
                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(470.0f, 100.0f), "Hide Menu",
                        lInfoCol, 0.7f);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonLShoulder,
                        new Vector2(300.0f, 75.0f), null, lInfoCol, 0.0f,
                        Vector2.Zero, 0.4f, SpriteEffects.None, 0.0f);

                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(680.0f, 100.0f), "Quit",
                        lInfoCol, 0.7f);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack,
                        new Vector2(580.0f, 60.0f), null, lInfoCol, 0.0f,
                        Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);

                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(940.0f, 100.0f), "Trigger Scream",
                        lInfoCol, 0.7f);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonRShoulder,
                        new Vector2(750.0f, 75.0f), null, lInfoCol, 0.0f,
                        Vector2.Zero, 0.4f, SpriteEffects.None, 0.0f);
                }
                else
                {
                    // No environment yet: only Quit, since the guide cannot be hidden then.
                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(680.0f, 100.0f), "Quit",
                        lInfoCol, 0.7f);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack,
                        new Vector2(580.0f, 60.0f), null, lInfoCol, 0.0f,
                        Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);
                }

                // draw the credits for the image
                Rectangle lCreditsSize = new Rectangle(0, 650, mWindowWidth, 100);
                // The band starts at y 650 and is 100 pixels tall, behind the credit text centred
                // at y 685.
                Color lCreditsCol = Color.Black;
                lCreditsCol.A = (byte)(160.0f * (mButtonInfoTimer / mButtonInfoFadeTime));
                mSpriteBatch.Draw(mMenu.mOverlayTexture, lCreditsSize, lCreditsCol);

                Vector2 lCreditsPos = new Vector2((float)mWindowWidth / 2, 650 + 35);

                // Credit text is picked by environment and mPictureIndex; an index with no case
                // draws nothing.
                switch (mCurrentSoundScape)
                {
                    case EffectType.EffectTypeHell:
                        {
                            switch (mPictureIndex)
                            {
                                case 0:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by NightLens", lInfoCol, 1.0f);
                                    break;

                                case 1:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by RedComet", lInfoCol, 1.0f);
                                    break;

                                case 2:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image BrightPath", lInfoCol, 1.0f);
                                    break;

                                case 3:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by smallpebble", lInfoCol, 1.0f);
                                    break;
                            }
                            break;
                        }
                    case EffectType.EffectTypeHauntedHouse:
                        {
                            switch (mPictureIndex)
                            {
                                case 0:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by moss_ly", lInfoCol, 1.0f);
                                    break;

                                case 1:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by nightlens", lInfoCol, 1.0f);
                                    break;

                                case 2:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by nightlens", lInfoCol, 1.0f);
                                    break;

                                case 3:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by Ann Example", lInfoCol, 1.0f);
                                    break;

                                case 4:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by qu1ll", lInfoCol, 1.0f);
                                    break;

                                case 5:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by lanternmaker", lInfoCol, 1.0f);
                                    break;
                            }
                            break;
                        }
                    case EffectType.EffectTypeSpookyForest:
                        {
                            switch (mPictureIndex)
                            {
                                case 0:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by ~Dusk~", lInfoCol, 1.0f);
                                    break;

                                case 1:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by graniteleaf", lInfoCol, 1.0f);
                                    break;

                                case 2:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by oakmere", lInfoCol, 1.0f);
                                    break;

                                case 3:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by blue prism", lInfoCol, 1.0f);
                                    break;
                            }
                            break;
                        }
                    case EffectType.EffectTypeGhostShip:
                        {
                            switch (mPictureIndex)
                            {
                                case 0:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by riverstone", lInfoCol, 1.0f);
                                    break;

                                case 1:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by seafarer88", lInfoCol, 1.0f);
                                    break;

                                case 2:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by TomExample", lInfoCol, 1.0f);
                                    break;

                                case 3:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by zed_z", lInfoCol, 1.0f);
                                    break;

                                case 4:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by PlainPlate", lInfoCol, 1.0f);
                                    break;

                                case 5:
                                    DrawStringWithShadow(mRenderObjects.mFont, lCreditsPos, "image by Vell Shade", lInfoCol, 1.0f);
                                    break;
                            }
                            break;
                        }
                }

            }

            mSpriteBatch.End();

        }

        void ApplyPostProcess(float timeStep)
        {
            // Without the ripple effect the frame is left as drawn, and the normal particles are
            // never rendered.
            if (mRenderObjects.mEffectRipple == null)
                return;

            //<"Copy the backbuffer to our resolve texture">
            GraphicsDevice.ResolveBackBuffer(mResolveTex);

            //<"Set ripple normals render target">
            GraphicsDevice.SetRenderTarget(0, mRippleNormalTarget);

            //<"Clear the ripple normals render target">
            GraphicsDevice.Clear(new Color(0.5f, 0.5f, 1.0f));

            //<"Store the ripple normal positions in the ripple normals render target">
            mNormalParticleSystem.Render(SpriteBlendMode.Additive);

            //<"Set the back buffer again">
            GraphicsDevice.SetRenderTarget(0, null);

            //<"Copy the Ripple Normals to a Texture">
            mRippleNormalTex = mRippleNormalTarget.GetTexture();

            //<"Clear the back buffer">
            GraphicsDevice.Clear(Color.Black);

            //<"Set the ripple normals">
            mRenderObjects.mEffectRipple.Parameters["xNormalTexture"].SetValue(mRippleNormalTex);

            //<"Perform the ripple effect using the resolve, ripple normal and light texture">
            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // The normal target was cleared to (0.5, 0.5, 1.0), the flat normal (0, 0, 1) in the
            // usual 0..1 packing, so pixels without ripple sprites hold a flat normal. The
            // additive ripple sprites then tilt the normals where they lie. GetTexture replaces
            // the texture created in LoadContent on every frame.
            mRenderObjects.mEffectRipple.Begin();
            mRenderObjects.mEffectRipple.CurrentTechnique.Passes[0].Begin();
            
            // Drawn at scale 1 from the origin, so the rippled copy covers the cleared back buffer
            // exactly.
            mSpriteBatch.Draw(mResolveTex, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            mSpriteBatch.End();

            // The passes end after the batch's End, so its deferred sprites are drawn with the
            // ripple shader active.
            mRenderObjects.mEffectRipple.CurrentTechnique.Passes[0].End();
            mRenderObjects.mEffectRipple.End();
            //</"Perform the ripple effect using the resolve, ripple normal and light texture">
        }


        /// <summary>
        /// Renders bits of text
        /// </summary>
        /// <param name="lFont">The font to use</param>
        /// <param name="lPos">The position to draw the text. This position is the center of the text</param>
        /// <param name="lString">The text to draw</param>
        /// <param name="lCol">The color to draw it</param>
        /// <param name="lrScale">The text scale</param>
        public void DrawStringWithShadow(SpriteFont lFont, Vector2 lPos, string lString, Color lCol, float lrScale)
        {
            // draw origin for the middle of the text, in middle of the screen
            Vector2 lOrigin = lFont.MeasureString(lString) / 2;

            // draw shadow
            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(lrScale * 2.0f), new Color(0, 0, 0, lCol.A / 2), 0.0f, lOrigin, lrScale, SpriteEffects.None, 0.5f);

            // draw letters
            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(0.0f), lCol, 0.0f, lOrigin, lrScale, SpriteEffects.None, 0.5f);
        }

        /// <summary>
        /// Returns the angle from the +X axis in radians via Atan2, in the range -π..π; (0, 1)
        /// gives π/2.
        /// </summary>
        public float VectorToAngle(Vector2 vector)
        {
            return (float)Math.Atan2(vector.Y, vector.X);
        }

        /// <summary>
        /// Setting both values equal makes the shake start at full strength.
        /// </summary>
        public void ShakeCamera(float time)
        {
            mCameraShakeTimer = time;
            mTotalCameraShakeTime = time;
        }

        /// <summary>
        /// Each step picks offsets from -5 to 4 per axis and scales them by the remaining fraction:
        /// with 1 of 2 seconds left, a pick of 4 becomes 2.
        /// </summary>
        void UpdateCameraShake(float timestep)
        {
            if (mCameraShakeTimer > 0.0f)
            {
                mCameraShakeTimer -= timestep;
                mCameraShake.X = mRand.Next(-5, 5);
                mCameraShake.Y = mRand.Next(-5, 5);
                mCameraShake = mCameraShake * (mCameraShakeTimer / mTotalCameraShakeTime);
            }
        }

            

        // Setters
        public delegate void SetIntegerValue(int value);
        public delegate void SetFloatValue(float value);
    }
}
