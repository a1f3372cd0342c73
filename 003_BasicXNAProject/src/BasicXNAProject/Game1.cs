/*
 * Runs a panoramic ambient soundscape viewer. Each scene pairs a textured sphere drawn around the
 * camera with a list of sound settings handed to AutoplayManager. Update polls up to four pads:
 * D-pad presses and two-button chords start a fade to black whose callback runs the matching
 * Start...Ambience method, while sticks and triggers steer the view and field of view in
 * UpdateCamera, which drifts on its own after ten idle seconds. Draw renders the sphere, runs a
 * threshold, blur and bloom post-process, and then draws particles, the menu and a fading button
 * overlay. Trial mode locks four scenes, ends the session after a timeout and sends quitting
 * through a marketplace offer. Nothing but black is drawn until LoadContentComplete has been
 * called.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using XNACommon;

#endregion

namespace BasicXNAProject
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Set only by LoadContentComplete. Until it is set, Draw clears to black and returns
        /// before any sphere, post-process, menu or button drawing.
        /// </summary>
        private bool mLoadContentComplete;
        public int mNumHellPics = 4;
        public int mNumHauntedHousePics = 6;
        public int mNumGhostShipPics = 6;
        public int mNumSpookyForestPics = 4;

        /// <summary>
        /// Each member's numeric value is used as an index, from Akihabara at 0 to Cemetary at 7.
        /// That value becomes mSphereIndex, picks the threshold in ApplyPostProcess and selects the
        /// slot in mTextStringSize. EffectTypeNone is 8, outside the eight slots the DrawButtons
        /// loop touches, so no label grows while nothing is chosen. Reordering the members changes
        /// which sphere, threshold and label each scene gets.
        /// </summary>
        private enum EffectType
        {
            EffectTypeAkihabara,
            EffectTypeShibaPark,
            EffectTypeMeiDaiSquare,
            EffectTypeShinobazuPond,
            EffectTypeRiceFields,
            EffectTypeNewYear,
            EffectTypeTrains,
            EffectTypeCemetary,
            EffectTypeNone,
        };
        /// <summary>
        /// Scene whose sounds are loaded. It changes only inside a Start...Ambience method, which
        /// Update hands to mMenu.FadeToBlack as a callback, or back to none when DrawButtons
        /// handles a trial timeout. Update compares against it so a scene already playing is not
        /// restarted.
        /// </summary>
        EffectType mCurrentSoundScape = EffectType.EffectTypeNone;
        /// <summary>
        /// Set by Update as soon as a D-pad choice is read, before the fade completes, so
        /// DrawButtons highlights and enlarges the chosen label in red right away.
        /// </summary>
        EffectType mNextSoundScape = EffectType.EffectTypeNone;


        public GraphicsDeviceManager mGraphics;
        public SpriteBatch mSpriteBatch;
        public RenderObjects mRenderObjects;

        /// <summary>
        /// Besides drawing, the menu runs the fade to black that triggers scene changes and
        /// supplies the overlay texture DrawButtons tints. While mMenu.mEnabled is true, the later
        /// steps of Update get a zero step.
        /// </summary>
        Menu mMenu;

        private string mGameTitle;


        //Used to handle the purchase screen
        private bool mShowPurchaseScreen;
        /// <summary>
        /// Pad index whose trial quit box was answered. Together with mShowPurchaseScreen it lets
        /// the purchase branch in Update open the marketplace for that pad even when that pad fails
        /// the Live sign-in test, though only while some gamer is signed in, since the test runs
        /// inside the loop over SignedInGamers.
        /// </summary>
        private int mPurchaseScreenPlayer;

        private bool mRenderPhysics;

        /// <summary>
        /// Copy of the back buffer taken each frame in ApplyPostProcess. It feeds the threshold
        /// pass and is the base image bound to texture slot 1 for the bloom combine.
        /// </summary>
        private ResolveTexture2D mResolveTex;
        private Texture2D mRippleNormalTex;
        private RenderTarget2D mRippleNormalTarget;
        /// <summary>
        /// Divisor for the sizes of the blur texture and target made in LoadContent; 2 halves each
        /// side.
        /// </summary>
        private int mnBlurSize = 2;
        public BloomAndBlur mBloomAndBlur;

        private Texture2D mBlurTex;
        private RenderTarget2D mBlurTarget;

        /// <summary>
        /// mCameraShake is the offset UpdateCameraShake computes, and the two timers give the share
        /// of the shake still left.
        /// </summary>
        private Vector2 mCameraPosition;
        private Vector2 mCameraShake;
        private float mCameraShakeTimer, mTotalCameraShakeTime;
        
        /// <summary>
        /// Handle of the message box most recently opened by the Back button. Both quit callbacks
        /// pass this field, not their own argument, to Guide.EndShowMessageBox, so it has to hold
        /// the handle of the box that just closed.
        /// </summary>
        IAsyncResult mQuitGameResult;
        public Random mRand;

        private int mUpdates = 0;

        /// <summary>
        /// Polled once per Update through UpdateInput, before the pad loop reads pressed and held
        /// states, so those queries see this frame's input.
        /// </summary>
        public XNAInputController mInputController;
        private AutoplayManager mAutoplayManager;
        /// <summary>
        /// Window size in pixels, used for the preferred back buffer, the particle aspect ratio,
        /// the overlay rectangles and the centring of the labels.
        /// </summary>
        private int mWindowWidth = 1280;
        private int mWindowHeight = 720;

        /// <summary>
        /// While active, mButtonInfoTimer climbs toward mButtonInfoFadeTime, and otherwise it falls
        /// toward zero. Their ratio, from 0 to 1, sets the alpha of the overlay, labels and button
        /// prompts.
        /// </summary>
        private bool mButtonInfoActive;
        private float mButtonInfoTimer;
        private float mButtonInfoFadeTime = 1f;

        /// <summary>
        /// mPictureTimer and mPictureIndex are reset to zero by every Start...Ambience method.
        /// </summary>
        public float mPictureTimer;
        public float mPictureChangeTime = 15f;
        private int mPictureIndex;
        private int mPreviousPictureIndex;

        private bool mZoomTopLeft;
        private Vector2 mZoomPoint;
        private float mZoomSpeed = 10f;

        /// <summary>
        /// Trial session length in seconds of update time. Once mTrialTimer passes it in trial
        /// mode, mTimedout is set and nothing in this class clears it.
        /// </summary>
        private int mTimeOutTime = 240;
        private float mTrialTimer;
        private bool mTimedout;

        /// <summary>
        /// Field of view the manual easing moves from. It starts at 60, the value the easing
        /// targets with both triggers released.
        /// </summary>
        private float mrCurrentFovValue = 60f;


        private float mrCurrentZoom;
        private float mrTime;

        /// <summary>
        /// Both systems are advanced every Update, but Draw renders only mParticleSystem,
        /// additively, after the post-process.
        /// </summary>
        public PG2DParticleSystem mNormalParticleSystem;
        public PG2DParticleSystem mParticleSystem;

        XNARenderProperties mRenderProperties;

        /// <summary>
        /// VoidCallback is the type Update passes to mMenu.FadeToBlack, so the chosen
        /// Start...Ambience method runs when the menu calls it back.
        /// </summary>
        public delegate void VoidCallback();
        public delegate void SetFloatValue(float value);
        public delegate void SetIntegerValue(int value);

        /// <summary>
        /// Index into mRenderObjects.mSphereMap and mSphereAnim. At -1, which it starts with and
        /// returns to on a trial timeout, Draw skips RenderSphere. Each Start method ends by
        /// setting it to the scene's EffectType value.
        /// </summary>
        int mSphereIndex = -1;
        /// <summary>
        /// Threshold handed to BloomAndBlur each frame; ApplyPostProcess picks it from
        /// mSphereIndex, and mrBlurAmount is always set to 1 there.
        /// </summary>
        float mrMedianCut = 0.5f;
        float mrBlurAmount = 1f;

        /// <summary>
        /// Timers used by DoStatic: seconds the current static burst has left and, in trial mode,
        /// the countdown to the next burst.
        /// </summary>
        public float mrTimeUntilNextStatic;
        public float mrStaticDisplayTime;
        /// <summary>
        /// Time fed to the sphere shader as xTime. UpdateCamera advances it by the step and winds
        /// it back slightly while the view turns.
        /// </summary>
        public float mrWaterTimer;

        /// <summary>
        /// One grow timer per scene, clamped between 0 and mMaxTextSizeTime in DrawButtons and
        /// turned into a text scale by getTextSizeFraction.
        /// </summary>
        public float[] mTextStringSize;
        private float mMaxTextSizeTime = 0.2f;

        SoundEffectInstance mStaticSFX;

        /// <summary>
        /// mrSpin is the view yaw in radians and mrViewHeight the Y of the look-at point above a
        /// circle of radius 256; UpdateCamera turns both into the camera target.
        /// </summary>
        float mrSpin;
        float mrViewHeight;

        float mrCurrentTriggerValue;

        /// <summary>
        /// Seconds since stick or trigger input last went past the 0.1 dead zone. After 10 seconds
        /// UpdateCamera drifts the view on its own.
        /// </summary>
        float mrScreenSaverTimerOut;
        /// <summary>
        /// Countdowns in seconds until the drift picks a new random rate for yaw, height and field
        /// of view; the mrSlew fields below hold those rates.
        /// </summary>
        float mrChangeXTimer;
        float mrChangeYTimer;
        float mrChangeFovTimer;

        float mrSlewX;
        float mrSlewY;
        float mrSlewFov;

        /// <summary>
        /// Builds the graphics manager, gamer services, particle systems, menu and autoplay
        /// manager. No GPU resources are made here; they are created in LoadContent once the
        /// graphics device exists.
        /// </summary>
        public Game1()
        {
            mGameTitle = "Japanorama";

            // Eight slots, one for each scene value 0 to 7. All start at zero, so every label
            // begins at the 0.6 base scale.
            mTextStringSize = new float[8];
            for (int i = 0; i < 8; i++)
            {
                mTextStringSize[i] = 0.0f;
            }

            // XNA needs the GraphicsDeviceManager created in the constructor so the device exists
            // by Initialize; the preferred sizes set below take effect when that device is
            // created.
            mGraphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";


            //Initialise our render object management
            mRenderObjects = new RenderObjects(this);

            mInputController = new XNAInputController();

            // Registering the gamer services component is what lets the Guide and
            // Gamer.SignedInGamers calls in Update, the quit callbacks and DrawButtons work.
            GamerServicesComponent GamerServices = new GamerServicesComponent(this);
           this.Components.Add(GamerServices);
            mInputController.mbGamerServicesEnabled = true;

            Console.Out.WriteLine("Initialising gamer services");

            mRand = new Random();

            // A 1280 by 720 window with no multisampling, not full screen. The resolve, ripple and
            // blur textures in LoadContent take their sizes from the resulting back buffer.
            mGraphics.PreferredBackBufferWidth = mWindowWidth;
            mGraphics.PreferredBackBufferHeight = mWindowHeight;
            mGraphics.PreferMultiSampling = false;
            mGraphics.IsFullScreen = false;

            //Init Particle Emitters
            mNormalParticleSystem = new PG2DParticleSystem();
            mParticleSystem = new PG2DParticleSystem();

            mCameraPosition = new Vector2();

            mRenderPhysics = true;

            mMenu = new Menu(this, mGameTitle, false);
            mMenu.addStartGameCallbackButton("New Game");
            mMenu.addLoadGameCallbackButton("Load Game");
            mMenu.addQuitGameCallbackButton("Quit");

            mAutoplayManager = new AutoplayManager(this);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The base call initialises registered components such as the gamer services component
            // and then calls LoadContent.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {

            // Render properties use a fixed 16:9 aspect, matching 1280 by 720, and hold the
            // camera, field of view and view and projection matrices that UpdateCamera writes and
            // DrawBatchedModel reads.
            mRenderProperties = new XNARenderProperties((16f / 9f), Content, mGraphics);
            // Create a new SpriteBatch, which can be used to draw textures.
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mBloomAndBlur = new BloomAndBlur(this);

            // Starts loading the render objects; Draw waits for LoadContentComplete before using
            // anything they hold.
            mRenderObjects.StartLoad();

            // Both particle systems get the window aspect, 1280 / 720 ≈ 1.78, and the sprite batch
            // created above, so that batch has to exist before these calls.
            mNormalParticleSystem.Init((float)mWindowWidth / mWindowHeight, Content, mSpriteBatch, 4096);
            mParticleSystem.Init((float)mWindowWidth / mWindowHeight, Content, mSpriteBatch, 4096);

            mMenu.LoadContent();

            // Matching the back buffer size and format lets ResolveBackBuffer copy the whole frame
            // into this texture every frame.
            mResolveTex = new ResolveTexture2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                            mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight, 1, mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat);

            mRippleNormalTex = new Texture2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                            mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight);

            mRippleNormalTarget = new RenderTarget2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                            mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight, false, mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None);

          

            // With mnBlurSize 2 and a 1280 by 720 back buffer, this texture and the target below
            // are 640 by 360.
            mBlurTex = new Texture2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth / mnBlurSize,
                            mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight / mnBlurSize);

            mBlurTarget = new RenderTarget2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth / mnBlurSize,
                            mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight / mnBlurSize, false, mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None);
        }
        //The start games callback. Doesn't do anything
        public void StartGame()
        {

        }
        //Load Game Callback. Not used yet
        public void LoadGame()
        {
        }
        //Quit game callback. Quits the game (Exit is defined in Game)
        public void QuitGame()
        {
            // Exit is the Game method that asks the framework to end the game loop.
            Exit();

        }
        /// <summary>
        /// Called once render objects are loaded. It turns on drawing, shows the button overlay so
        /// it fades in over mButtonInfoFadeTime, and centres the zoom point at (640, 360).
        /// </summary>
        public void LoadContentComplete()
        {
            mLoadContentComplete = true;
            mButtonInfoActive = true;

            mZoomPoint = new Vector2(mWindowWidth / 2, mWindowHeight / 2);
            mPreviousPictureIndex = 2;

            mrCurrentZoom = 1.0f;
        }

        /// <summary>
        /// Switches to the Akihabara scene. It resets the picture timer, sets the scene and sphere
        /// index 0, stops playing sounds and clears the settings list, sets 0.2 seconds between
        /// spawns (the shortest of any scene) and adds the scene's sounds. Every other Start method
        /// follows the same order and differs only in the scene value, the spawn gap and the list
        /// contents.
        /// </summary>
        public void StartAkihabaraAmbience()
        {
            mPictureIndex = 0;
            mPictureTimer = 0.0f;

            mCurrentSoundScape = EffectType.EffectTypeAkihabara;
             mSphereIndex = (int)mCurrentSoundScape;
            // StopAll runs while the old settings are still in the list, before Clear drops them.
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 0.2f;

            // In this scene the three entries passing true also pass a Vector3 direction, and the
            // eight passing false do not.
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDayTrafficLoopBusy, 100f, 0.4f, 0.4f, 0.4f, 0f, 0f, 1, true, new Vector3(1.0f, 0.0f, 1.0f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mCityCrowdLoop, 100f, 0.4f, 0.4f, 0.4f, 0f, 0f, 1, true, new Vector3(1.0f, 0.0f, -1.0f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTrainLoopLong, 100f, 0.4f, 0.2f, 0.2f, 0f, 0f, 1, true, new Vector3(-1.0f, 0.0f, -1.0f)));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTrafficWithHorn, 0.5f, 0.1f, 0.1f, 0.2f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTrafficCity, 0.1f, 0.1f, 0.05f, 0.05f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot1, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot2, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot3, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mRoadWorks, 0.3f, 0.1f, 0.6f, 0.6f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren, 0.2f, 0.1f, 0.3f, 0.5f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren2, 0.2f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));

        }
        /// <summary>
        /// Rice Fields scene, value 4, so sphere 4 and a threshold of 0.725. It has two seconds
        /// between spawns, two true entries with directions and eight false ones.
        /// </summary>
        public void StartRiceFieldsAmbience()
        {
            mPictureIndex = 0;
            mSphereIndex = 1;
            mPictureTimer = 0.0f;

            mCurrentSoundScape = EffectType.EffectTypeRiceFields;
            // The sphere index ends as the enum value, 4 here, whatever was assigned above.
            mSphereIndex = (int)mCurrentSoundScape;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 2.0f;

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWaterNightLoopQuiet, 100f, 0.3f, 0.05f, 0.05f, 0f, 0f, 1, true, new Vector3(0f, 0f, -1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWaterLoopQuiet, 100f, 0.3f, 0.05f, 0.05f, 0f, 0f, 1, true, new Vector3(-1f, 0f, -1f)));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird2, 0.5f, 0.1f, 0.1f, 0.15f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird6, 0.5f, 0.1f, 0.1f, 0.15f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird8, 0.5f, 0.1f, 0.1f, 0.15f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird10, 0.5f, 0.1f, 0.1f, 0.15f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit11, 0.1f, 0.1f, 0.1f, 0.15f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit14, 0.1f, 0.1f, 0.1f, 0.15f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit16, 0.1f, 0.1f, 0.1f, 0.15f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit7, 0.1f, 0.1f, 0.1f, 0.15f, -0.1f, 0.1f, 1, false));

        }
        /// <summary>
        /// New Year scene, value 5, threshold 0.935, one second between spawns. Here the three
        /// talking entries carry directions while the two true entries do not.
        /// </summary>
        public void StartNewYearAmbience()
        {
            mPictureIndex = 0;
            mSphereIndex = 1;
            mPictureTimer = 0.0f;

            mCurrentSoundScape = EffectType.EffectTypeNewYear;
            mSphereIndex = (int)mCurrentSoundScape;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 1.0f;

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDayTrafficLoop, 100f, 0.4f, 0.1f, 0.1f, 0f, 0f, 1, true));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mNightLoopQuiet2, 100f, 0.4f, 0.5f, 0.5f, 0f, 0f, 1, true));
            
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot1, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false, new Vector3(1f, 0f, 1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot2, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false, new Vector3(0.5f, 0f, 1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot3, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false, new Vector3(1f, 0f, 0.5f)));

        }
        /// <summary>
        /// Train scene, value 6, threshold 0.935, one second between spawns, with two true entries
        /// and eight false ones.
        /// </summary>
        public void StartTrainAmbience()
        {
            mPictureIndex = 0;
            mSphereIndex = 1;
            mPictureTimer = 0.0f;

            mCurrentSoundScape = EffectType.EffectTypeTrains;
            mSphereIndex = (int)mCurrentSoundScape;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 1.0f;

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDayTrafficLoopBusy, 100f, 0.4f, 0.1f, 0.1f, 0f, 0f, 1, true));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTrainLoopLong, 100f, 0.4f, 0.3f, 0.3f, 0f, 0f, 1, true));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTrainLong, 0.1f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTrainLong2, 0.1f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird2, 0.1f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird6, 0.1f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird8, 0.1f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird10, 0.1f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren, 0.1f, 0.1f, 0.1f, 0.2f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren2, 0.1f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 1, false));

        }

        /// <summary>
        /// Cemetary scene, value 7, threshold 0.935, two seconds between spawns. It is the only
        /// scene with a single true entry apart from Shiba Park.
        /// </summary>
        public void StartCemetaryAmbience()
        {
            mPictureIndex = 0;
            mSphereIndex = 1;
            mPictureTimer = 0.0f;
            mCurrentSoundScape = EffectType.EffectTypeCemetary;
            mSphereIndex = (int)mCurrentSoundScape;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 2.0f;

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDayTrafficLoopBusy, 100f, 0.4f, 0.1f, 0.1f, 0f, 0f, 1, true, new Vector3(1f, 0f, 1f)));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren, 0.1f, 0.1f, 0.1f, 0.2f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren2, 0.1f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird2, 0.5f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird6, 0.5f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird8, 0.5f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird10, 0.5f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit11, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit14, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit16, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit7, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot1, 0.1f, 0.1f, 0.1f, 0.6f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot2, 0.1f, 0.1f, 0.1f, 0.6f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot3, 0.1f, 0.1f, 0.1f, 0.6f, -0.1f, 0.1f, 1, false));

        }
        /// <summary>
        /// MeiDai Square scene, value 2, threshold 0.725. Its first five entries match New Year's
        /// exactly, followed by two siren entries.
        /// </summary>
        public void StartMeiDaiSquareAmbience()
        {
            mPictureIndex = 0;
            mSphereIndex = 1;
            mPictureTimer = 0.0f;

            mCurrentSoundScape = EffectType.EffectTypeMeiDaiSquare;
            mSphereIndex = (int)mCurrentSoundScape;
            
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 1.0f;
            
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDayTrafficLoop, 100f, 0.4f, 0.1f, 0.1f, 0f, 0f, 1, true));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mNightLoopQuiet2, 100f, 0.4f, 0.5f, 0.5f, 0f, 0f, 1, true));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot1, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false, new Vector3(1f, 0f, 1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot2, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false, new Vector3(0.5f, 0f, 1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot3, 0.2f, 0.1f, 0.3f, 0.6f, -0.1f, 0.1f, 3, false, new Vector3(1f, 0f, 0.5f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren, 0.1f, 0.1f, 0.1f, 0.2f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren2, 0.1f, 0.1f, 0.05f, 0.1f, -0.1f, 0.1f, 1, false));

        }
        /// <summary>
        /// Shiba Park scene, value 1, threshold 0.935, two seconds between spawns, with one true
        /// entry and fourteen false ones.
        /// </summary>
        public void StartShibaParkAmbience()
        {
            mPictureIndex = 0;
            mSphereIndex = 2;
            mPictureTimer = 0.0f;

            mCurrentSoundScape = EffectType.EffectTypeShibaPark;
            mSphereIndex = (int)mCurrentSoundScape;

            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 2.0f;

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDayTrafficLoop, 100f, 0.4f, 0.15f, 0.15f, 0f, 0f, 1, true, new Vector3(1f, 0f, 0f)));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren, 0.05f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mSiren2, 0.05f, 0.1f, 0.05f, 0.2f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird2, 0.3f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird6, 0.3f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird8, 0.3f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBird10, 0.3f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBirds3, 0.3f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBirds4, 0.3f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBirds5, 0.3f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBirds6, 0.3f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));


            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit11, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit14, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit16, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTwit7, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));

        }
        /// <summary>
        /// Shinobazu Pond scene, value 3, threshold 0.62, one second between spawns. All three true
        /// entries carry a direction.
        /// </summary>
        public void StartShinobazuPondAmbience()
        {
            mPictureIndex = 0;
            mSphereIndex = 3;
            mPictureTimer = 0.0f;

            mCurrentSoundScape = EffectType.EffectTypeShinobazuPond;
            mSphereIndex = (int)mCurrentSoundScape;
            mAutoplayManager.StopAll();
            mAutoplayManager.mAutoplaySettings.Clear();
            mAutoplayManager.mMinTimeBetweenSpawns = 1.0f;

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWaterNightLoopQuiet, 100f, 0.3f, 0.2f, 0.2f, 0f, 0f, 1, true, new Vector3(0f, 0f, -1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mWaterLoopQuiet, 100f, 0.3f, 0.2f, 0.2f, 0f, 0f, 1, true, new Vector3(-1f, 0f, -1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mDayTrafficLoop, 100f, 1f, 0.1f, 0.1f, 0f, 0f, 1, true, new Vector3(1f, 0f, 0f)));


            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot1, 0.2f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 3, false, new Vector3(1f, 0f, 1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot2, 0.2f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 3, false, new Vector3(0.5f, 0f, 1f)));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mTalkingSpot3, 0.2f, 0.1f, 0.2f, 0.4f, -0.1f, 0.1f, 3, false, new Vector3(1f, 0f, 0.5f)));

            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBirds3, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBirds4, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBirds5, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));
            mAutoplayManager.mAutoplaySettings.Add(new AutoplaySetting(mRenderObjects.mBirds6, 0.1f, 0.1f, 0.1f, 0.3f, -0.1f, 0.1f, 1, false));

        }


        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {

            // Each frame it advances particles, the trial timer, menu, input and autoplay with the
            // real step. It then zeroes the step while the menu is up, polls every pad for scene,
            // quit, overlay and purchase actions, eases the overlay timer and moves the camera.
            DoParticles();
            // The whole elapsed time, so a 1.2 second stall gives a step of 1.2.
            float timestep = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;
            mUpdates++;
            UpdateParticles(timestep);

            // The trial timer runs on the real step, so it keeps counting while the menu is shown.
            // After 240 seconds in trial mode the session times out and the overlay is switched on
            // so the thank-you screen shows.
            mTrialTimer += timestep;
            if (Guide.IsTrialMode && mTrialTimer > mTimeOutTime && !mTimedout)
            {
                mTimedout = true;
                mButtonInfoActive = true;
            }

            // These three get the real step before the menu check below zeroes it, so fades, input
            // and sounds keep running while the menu is shown.
            mMenu.Update(timestep);
            UpdateInput(timestep);
            mAutoplayManager.Update(timestep);
           
            if (mMenu.mEnabled == true)
            {
                // From here on, debug, physics, the overlay fade and the camera see a zero step
                // while the menu is enabled.
                timestep = 0.0f;
            }
            UpdateDebug(timestep);
            UpdatePhysics(timestep);


            // Runs once for each pad index 0 to 3, and every branch tests pad i, so actions from
            // several pads in one frame are all handled.
            for (int i = 0; i < 4; i++)
            {
                // Scene choice is blocked only in a timed-out trial. The four chords are tested
                // first and also require the full version. In trial mode, pressing Down while
                // holding Left fails the chord test and falls through to the single-press branch
                // for Down, which picks MeiDai Square.
                if (!mTimedout || !Guide.IsTrialMode)
                {
                    if (mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_DOWN, i) && !Guide.IsTrialMode &&
                         mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, i))
                    {
                        // mNextSoundScape is updated even when the scene is already current; only
                        // a different scene starts a fade.
                        mNextSoundScape = EffectType.EffectTypeRiceFields;

                        if (mCurrentSoundScape != EffectType.EffectTypeRiceFields)
                        {
                            // The Start method is passed as a callback, so the scene switches when
                            // the menu invokes it, not on this line.
                            mMenu.FadeToBlack(2.0f, new Game1.VoidCallback(StartRiceFieldsAmbience));
                        }
                    }
                    else if (mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_DOWN, i) && !Guide.IsTrialMode &&
                                mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, i))
                    {
                        mNextSoundScape = EffectType.EffectTypeNewYear;

                        if (mCurrentSoundScape != EffectType.EffectTypeNewYear)
                        {
                            mMenu.FadeToBlack(2.0f, new Game1.VoidCallback(StartNewYearAmbience));
                        }
                    }
                    else if (mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_UP, i) && !Guide.IsTrialMode &&
                                mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, i))
                    {
                        mNextSoundScape = EffectType.EffectTypeTrains;

                        if (mCurrentSoundScape != EffectType.EffectTypeTrains)
                        {
                            mMenu.FadeToBlack(2.0f, new Game1.VoidCallback(StartTrainAmbience));
                        }
                    }
                    else if (mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_UP, i) && !Guide.IsTrialMode &&
                                mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, i))
                    {
                        mNextSoundScape = EffectType.EffectTypeCemetary;

                        if (mCurrentSoundScape != EffectType.EffectTypeCemetary)
                        {
                            mMenu.FadeToBlack(2.0f, new Game1.VoidCallback(StartCemetaryAmbience));
                        }
                    }
                    else if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_DOWN, i))
                    {
                        // Single presses pick the four base scenes: Down MeiDai Square, Right
                        // Akihabara, Up Shiba Park, Left Shinobazu Pond. DrawButtons places each
                        // label on the matching side of the D-pad image.
                        mNextSoundScape = EffectType.EffectTypeMeiDaiSquare;

                        if (mCurrentSoundScape != EffectType.EffectTypeMeiDaiSquare)
                        {
                            mMenu.FadeToBlack(2.0f, new Game1.VoidCallback(StartMeiDaiSquareAmbience));
                        }
                    }
                    else if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, i))
                    {
                        mNextSoundScape = EffectType.EffectTypeAkihabara;

                        if (mCurrentSoundScape != EffectType.EffectTypeAkihabara)
                        {
                            mMenu.FadeToBlack(2.0f, new Game1.VoidCallback(StartAkihabaraAmbience));
                        }


                    }
                    else if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_UP, i))
                    {
                        mNextSoundScape = EffectType.EffectTypeShibaPark;

                        if (mCurrentSoundScape != EffectType.EffectTypeShibaPark)
                        {
                            mMenu.FadeToBlack(2.0f, new Game1.VoidCallback(StartShibaParkAmbience));
                        }


                    }
                    else if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, i))
                    {
                        mNextSoundScape = EffectType.EffectTypeShinobazuPond;

                        if (mCurrentSoundScape != EffectType.EffectTypeShinobazuPond)
                        {
                            mMenu.FadeToBlack(2.0f, new Game1.VoidCallback(StartShinobazuPondAmbience));
                        }
                    }
                }

                //Back Options
                if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_BACK, i))
                {
                   
                    // Skipped while a Guide window is already showing.
                    if (!Guide.IsVisible)
                    {
                        object stateObject = new object();
                        // Full version: button 0, "Yes", exits through handleQuitRequest.
                        if (!Guide.IsTrialMode)
                        {
                            
                                mQuitGameResult = Guide.BeginShowMessageBox((PlayerIndex)i, "Quit Japanorama",
                                "Are you sure you want to quit?",
                                new string[] { "Yes", "No" }, 0,
                                MessageBoxIcon.Alert,
                                 new AsyncCallback(handleQuitRequest), stateObject);
                          }
                             
                        //Trial mode
                        else
                        {
                            // Trial version: the pad is recorded for the purchase branch. In
                            // handleTrialQuitRequest, button 0 sets mShowPurchaseScreen and button
                            // 1 exits.
                            mPurchaseScreenPlayer = i;
                            mQuitGameResult = Guide.BeginShowMessageBox((PlayerIndex)i, "Quit Japanorama",
                               "Thanks for trying Japanorama! Would you like to purchase the full version for only 80msp, allowing you to unlock the full set of panoramic soundscapes?",
                               new string[] { "Yes please!", "No thanks!" }, 0,
                               MessageBoxIcon.Alert,
                                new AsyncCallback(handleTrialQuitRequest), stateObject);
                        }
                    }
                }
                //Menu Options
                if (mInputController.wasKeyboardButtonPressed(Keys.Space) && i == 0 || mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUMPER_LEFT, i))
                {
                    // && binds tighter than ||, so Space counts only on the pass for pad 0, while
                    // the left bumper counts on any pad's pass. Either one toggles the overlay,
                    // but only once a scene is loaded and not in a timed-out trial.
                    if (!Guide.IsTrialMode || !mTimedout)
                    {
                        if (mCurrentSoundScape != EffectType.EffectTypeNone)
                        {
                            mButtonInfoActive = !mButtonInfoActive;
                        }
                    }
                }
                // Keyboard P is not tied to a pad, so it enters this branch on all four passes of
                // the loop, as does a pending mShowPurchaseScreen; the Start button counts only
                // for pad i.
                if (mInputController.wasKeyboardButtonPressed(Keys.P) ||
                    mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_START, i) || mShowPurchaseScreen == true)
                {
                    // Any exception from the Guide calls lands in the empty catch below and is
                    // dropped, leaving mShowPurchaseScreen as it was at the throw.
                    try
                    {
                        bool purchaseMade = false;
                        // Only trial mode with no Guide window showing reaches the marketplace or
                        // the error box.
                        if (Guide.IsTrialMode && !Guide.IsVisible)
                        {
                            // The marketplace opens for pad i when a gamer on that pad is signed
                            // in to Live, or when that pad answered the trial quit box while
                            // mShowPurchaseScreen is set. With no signed-in gamers at all, the
                            // loop body never runs.
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                            {
                                if ((gamer.IsSignedInToLive && (int)gamer.PlayerIndex == i)
                                        || ((mPurchaseScreenPlayer == i) && mShowPurchaseScreen == true))
                                {
                                    Guide.ShowMarketplace((PlayerIndex)i);
                                    purchaseMade = true;
                                    mShowPurchaseScreen = false;
                                }
                            }

                            // If no gamer matched this pad, an error box opens instead; it has no
                            // callback, so its result is never read.
                            if (purchaseMade == false)
                            {
                                object stateObject = new object();
                                Guide.BeginShowMessageBox((PlayerIndex)i, "Purchase Error!",
                                    "Please ensure that you are signed in to an Xbox Live enabled profile",
                                    new string[] { "OK" }, 0,
                                    MessageBoxIcon.Error,
                                    null, stateObject);
                            }
                        }
                    }
                    catch (System.Exception)
                    {

                    }
                }
            }




            // Eases the overlay toward shown or hidden, clamped between 0 and mButtonInfoFadeTime.
            // At 60 updates a second and a fade time of 1, a full fade takes 60 updates, and it
            // pauses while the menu zeroes the step.
            if (mButtonInfoActive)
            {
                mButtonInfoTimer += timestep;
            }
            else
            {
                mButtonInfoTimer -= timestep;
            }
            if (mButtonInfoTimer > mButtonInfoFadeTime)
            {
                mButtonInfoTimer = mButtonInfoFadeTime;
            }
            if (mButtonInfoTimer < 0.0f)
            {
                mButtonInfoTimer = 0.0f;
            }

            // UpdateCamera gets the possibly zeroed step, so idle drift and the water timer pause
            // while the menu is shown. Stick turning and height still move the view, because those
            // are not scaled by the step.
            UpdateCamera(timestep);
            
            base.Update(gameTime);
        }

        private void UpdateCamera(float lrStep)
        {
            // The camera sits at the origin, inside the sphere; only the look-at target moves.
            mRenderProperties.SetCameraPos(Vector3.Zero);

            float lrLateralInput = 0.0f;
            float lrVerticalInput = 0.0f;
            float lrForwardInput = 0.0f;

            // Input is summed over all four pads before the clamps below, so two pads at full tilt
            // in the same direction act like one.
            for (int i = 0; i < 4; i++)
            {
                lrLateralInput += mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, i);
                lrLateralInput += mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_X, i);

                float lrPadVerticalInput = mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_Y, i);
                lrPadVerticalInput += mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_Y, i);
                // The Y flip applies to this pad's input only.
                for (int j = 0; j < Gamer.SignedInGamers.Count; j++)
                {
                    if ((int)Gamer.SignedInGamers[j].PlayerIndex==i && Gamer.SignedInGamers[j].GameDefaults.InvertYAxis)
                    {
                        lrPadVerticalInput *= -1.0f;
                    }
                }
                lrVerticalInput += lrPadVerticalInput;
                // Forward is left trigger minus right trigger: a full right trigger gives -1 and a
                // full left trigger +1.
                lrForwardInput -= mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.RIGHT_TRIGGER, i);
                lrForwardInput += mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_TRIGGER, i);
            }

            // Each axis is clamped to [-1, 1] after summing.
            if (lrLateralInput > 1.0f)
            {
                lrLateralInput = 1.0f;
            }
            if (lrLateralInput < -1.0f)
            {
                lrLateralInput = -1.0f;
            }

            if (lrVerticalInput > 1.0f)
            {
                lrVerticalInput = 1.0f;
            }
            if (lrVerticalInput < -1.0f)
            {
                lrVerticalInput = -1.0f;
            }


            if (lrForwardInput > 1.0f)
            {
                lrForwardInput = 1.0f;
            }
            if (lrForwardInput < -1.0f)
            {
                lrForwardInput = -1.0f;
            }

            // Any axis past 0.1 restarts the idle count, so stick noise under that dead zone still
            // lets the drift begin.
            if (Math.Abs(lrLateralInput) > 0.1f)
            {
                mrScreenSaverTimerOut = 0.0f;
            }
            if (Math.Abs(lrVerticalInput) > 0.1f)
            {
                mrScreenSaverTimerOut = 0.0f;
            }
            if (Math.Abs(lrForwardInput) > 0.1f)
            {
                mrScreenSaverTimerOut = 0.0f;
            }


            mrScreenSaverTimerOut += lrStep;

            mrWaterTimer += lrStep;

            // With the stick held, this wraps mrWaterTimer back by a small fraction.
            // lrRewindFraction ends up between 0 and 0.05, at most 1/512 for a full stick, so the
            // shader time only rewinds slightly while turning.
            if (Math.Abs(lrLateralInput) > 0.1f)
            {
                float lrRewindFraction;
                lrRewindFraction = 1f;
                lrRewindFraction -= Math.Abs((lrLateralInput / 512.0f));

                // With a full stick the fraction is 1 - 1/512 ≈ 0.998, which stays above 0.95. The
                // rewind is then mrWaterTimer / 512, about 0.195 at a timer of 100, and the cap of
                // 1 applies once the timer passes 512.
                if (lrRewindFraction < 0.95f)
                {
                    lrRewindFraction = 0.95f;
                }

                lrRewindFraction = 1f - lrRewindFraction;
                float lrRewind = mrWaterTimer * lrRewindFraction;


                if (lrRewind > 1.0f)
                {
                    lrRewind = 1.0f;
                }
                if (mrWaterTimer >= lrRewind)
                {
                    mrWaterTimer -= lrRewind;
                }
            }


            // Drift mode. The change timers start at zero, so the first idle call picks all three
            // rates. Each later pick waits 5 to 29 whole seconds, since Random.Next excludes its
            // upper bound.
            if (mrScreenSaverTimerOut > 10.0f)
            {
                mrChangeXTimer -= lrStep;
                mrChangeYTimer -= lrStep;
                mrChangeFovTimer -= lrStep;

                if (mrChangeXTimer < 0.0f)
                {
                    mrChangeXTimer = mRand.Next(5, 30);
                    // Yaw rate from -0.5 to 0.495 radians per second. It is then multiplied by
                    // 0.9975 on every call, so at 60 calls a second it falls to about 22 percent
                    // within 10 seconds.
                    mrSlewX = mRand.Next(-100, 100) / 200.0f;
                }

                if (mrChangeYTimer < 0.0f)
                {
                    mrChangeYTimer = mRand.Next(5, 30);
                    // Height rate from about -6.67 to 6.6 units per second.
                    mrSlewY = mRand.Next(-100, 100) / 15.0f;
                }

                if (mrChangeFovTimer < 0.0f)
                {
                    mrChangeFovTimer = mRand.Next(5, 30);
                    // Field-of-view rate from -1 to 0.99 per second.
                    mrSlewFov = mRand.Next(-100, 100) / 100.0f;
                }

                mrSlewX *= 0.9975f;

                mrSpin += mrSlewX * lrStep;
                mrViewHeight += mrSlewY * lrStep;
                // Leaving the ±90 band zeroes the Y timer, so the next call with a positive step
                // picks a fresh random height rate, which may point either way.
                if (mrViewHeight < -90.0f || mrViewHeight > 90.0f)
                {
                    mrChangeYTimer = 0.0f;
                }
                // The drift keeps the field of view between about 15 and 100 by flipping the
                // rate's sign at either edge.
                if (mRenderProperties.mFov < 15.0f && mrSlewFov < 0.0f)
                {
                    mrSlewFov = -mrSlewFov;
                }
                if (mRenderProperties.mFov > 100.0f && mrSlewFov > 0.0f)
                {
                    mrSlewFov = -mrSlewFov;
                }
                mRenderProperties.mFov += mrSlewFov * lrStep;
                // mrCurrentFovValue follows the drift, so when input returns the manual easing
                // starts from the current field of view with no jump.
                mrCurrentFovValue = mRenderProperties.mFov;
            }

            else
            {
                // Manual mode: the target is 60 ± 25, so 35 with a full right trigger and 85 with
                // a full left one. Each call closes 5 percent of the gap: from 60 toward 85 the
                // first step adds 1.25, and about 45 calls close 90 percent of it.
                float lrFovChange = lrForwardInput * 25f;
                float lrTargFov = 60 + lrFovChange;

                mrCurrentFovValue += ((lrTargFov - mrCurrentFovValue) * 0.05f);


                mRenderProperties.mFov = mrCurrentFovValue;


            }
            // Applies in both modes and is not scaled by the step: a full stick changes yaw by
            // 1/15 radian per call, about 4 radians a second at 60 calls.
            mrSpin += (-1.0f * lrLateralInput) / 15.0f;

            Vector3 lrTargetPos = Vector3.Zero;
            // The look-at point lies on a circle of radius 256 around the origin; a yaw of 0 looks
            // along +Z.
            lrTargetPos.X = (float)Math.Sin(mrSpin) * 256;
            lrTargetPos.Z = (float)Math.Cos(mrSpin) * 256;

            // Stick height moves 10 units per call and is clamped to ±180, wider than the ±90 band
            // the drift keeps to.
            mrViewHeight += lrVerticalInput * 10.0f;
            if (mrViewHeight > 180.0f)
            {
                mrViewHeight = 180.0f;
            }
            if (mrViewHeight < -180.0f)
            {
                mrViewHeight = -180.0f;
            }

            lrTargetPos.Y = mrViewHeight;

            mRenderProperties.SetCameraTarget(lrTargetPos);
            mRenderProperties.UpdateViewAndProjection();

            // The horizontal part always has length 256, so the vector is never zero before it is
            // normalised, and the audio listener faces where the camera looks.
            Vector3 xvForward = lrTargetPos;
            xvForward.Normalize();

            mAutoplayManager.mListener.Forward = xvForward;
        }


        private void DoParticles()
        {
        }
        /// <summary>
        /// Spawns one ripple particle above the top edge: x from 0 to 1279, y from -220 to -16,
        /// size from 20/175 to 99/175 (about 0.11 to 0.57). Squaring the random weight biases it
        /// toward light values, so the gravity Y of weight × 1200 is under 300 for half of the
        /// particles.
        /// </summary>
        private void AddForestPart()
        {
            Vector2 lrPosition;
            Vector2 lrWind;
            Vector4 lrCol;

            float lrSize;

            lrPosition = new Vector2(mRand.Next(0, mWindowWidth), mRand.Next(-220, -15));

            lrWind = new Vector2(mRand.Next(-564, 564), mRand.Next(-64, -64));

            lrCol = Vector4.One;

            int lnID;
            lrSize = mRand.Next(20, 100) / 175.0f;
            float lrWeight = (float)mRand.NextDouble();
            lrWeight = lrWeight * lrWeight;

            lnID = mNormalParticleSystem.AddDirectionalExpandingParticle(lrPosition, lrWind,
                mRenderObjects.mSmallRipple, true, true, 0.01f, 60f, lrCol, mRand.Next(-350, -100), lrSize / 8f, 0.1f, 0.0f);

            mNormalParticleSystem.maParticle[lnID].mGravityDir.Y = lrWeight * 1200f;

        }

        /// <summary>
        /// Runs when the quit box closes. The result is the chosen button index, or null if the box
        /// was dismissed; null compares unequal to 0, so dismissing keeps the game running.
        /// </summary>
        private void handleQuitRequest(IAsyncResult result)
        {
            int? returnValue = Guide.EndShowMessageBox(mQuitGameResult);

            if (returnValue == 0)
            {
                Exit();
            }
        }
        /// <summary>
        /// Button 1 quits, button 0 sets mShowPurchaseScreen so the next Update takes the purchase
        /// path, and null changes nothing.
        /// </summary>
        private void handleTrialQuitRequest(IAsyncResult result)
        {

            int? returnValue = Guide.EndShowMessageBox(mQuitGameResult);

            if (returnValue == 1)
            {
                Exit();
            }
            else if (returnValue == 0)
            {
                mShowPurchaseScreen = true;
            }

        }
        private void UpdateDebug(float timeStep)
        {
        }

        /// <summary>
        /// Called before the menu check, so both systems always get the real step and the same
        /// camera position.
        /// </summary>
        private void UpdateParticles(float timeStep)
        {
            mNormalParticleSystem.Update(timeStep, mCameraPosition);
            mParticleSystem.Update(timeStep, mCameraPosition);
        }

        private void UpdatePhysics(float timeStep)
        {
          
        }

        private void UpdateInput(float timeStep)
        {
            //Update the input controller
            mInputController.Update(timeStep);
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
          

            // This is Draw's own elapsed time, separate from Update's step; it drives mrTime and
            // the label growth in DrawButtons.
            float timestep = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;

            mrTime += timestep;

            GraphicsDevice.Clear(Color.Black);
            // The clear comes before the load check, so the screen shows black rather than stale
            // content while loading.
            if(!mLoadContentComplete)
            {
                return;   
            }

            

            // The sphere is drawn first, and ApplyPostProcess then resolves and reprocesses that
            // frame. Particles, menu and buttons come after it, so they are not blurred or
            // bloomed.
            if (mSphereIndex >= 0)
            {
                RenderSphere(mRenderObjects.mSphereMap[mSphereIndex], mRenderObjects.mSphereAnim[mSphereIndex]);
            }

            DrawAdditive(timestep);
            DrawNonAdditive(timestep);
             
            ApplyPostProcess(timestep);


            mParticleSystem.Render(SpriteBlendMode.Additive, 1);
            DrawMenus(timestep);
            DrawButtons(timestep);
           
          
            base.Draw(gameTime);
        }


        /// <summary>
        /// Counts down the current static burst. In trial mode it also counts down to the next
        /// burst; in the full version a right bumper press on any pad starts a burst of 10/200 to
        /// 149/200 seconds, that is 0.05 to 0.745.
        /// </summary>
        private void DoStatic(float timeStep)
        {
            mrStaticDisplayTime -= timeStep;

            if (Guide.IsTrialMode)
            {
                mrTimeUntilNextStatic -= timeStep;
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUMPER_RIGHT, i))
                    {
                        mrStaticDisplayTime = mRand.Next(10, 150) / 200.0f;
                    }
                }
            }
        }

        /// <summary>
        /// This function covers drawing debug objects such as particle systems GUIStrings and box2D objects
        /// </summary>
        /// <param name="timeStep"></param>
        private void DrawDebug(float timeStep)
        {
            mSpriteBatch.Begin();
            mSpriteBatch.End();

        }

        private void DrawMenus(float timeStep)
        {
            mMenu.Draw();
        }

        private void DrawAdditive(float timeStep)
        {

           
        }

        private void DrawNonAdditive(float timeStep)
        {


           
        }

        /// <summary>
        /// Draws the scene sphere with the textured-model effect. Culling is off so triangles draw
        /// whichever way they face, which lets the sphere show from the camera at the origin, and
        /// depth testing and writing are on. DrawBatchedModel sets the parameters inside the pass
        /// and commits them before drawing.
        /// </summary>
        private void RenderSphere(Texture2D lTexture, Texture2D lAnimTexture)
        {
            Effect lEffect = mRenderObjects.mTexturedModel;

            lEffect.Begin();
            foreach (EffectPass pass in lEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                GraphicsDevice.RenderState.CullMode = CullMode.None;

                mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
                
                lEffect.CommitChanges();
                // Scale 10 on every axis at the origin, with no rotation and a zero colour.
                DrawBatchedModel(mRenderObjects.mSphereModel, Vector3.Zero, Matrix.Identity, new Vector3(10), lTexture, lAnimTexture, Vector4.Zero);

                pass.End();
            }
            lEffect.End();
        }

        //A very useful piece of code to render a basic model
        public void DrawBatchedModel(Model lModel, Vector3 lPos, Matrix lObjectRot, Vector3 lScale, Texture2D lDiffuseTexture, Texture2D lAnimTexture, Vector4 lCol)
        {

            Matrix lWorld;
            // In XNA's row-vector order this scales first, then rotates, then translates.
            lWorld = Matrix.CreateScale(lScale) * lObjectRot * Matrix.CreateTranslation(lPos);


            Effect lEffect = mRenderObjects.mTexturedModel;
            lEffect.Parameters["xTexture"].SetValue(lDiffuseTexture);
            lEffect.Parameters["xAnimTexture"].SetValue(lAnimTexture);


            // The water timer drives the shader, so the sphere animation follows the small rewinds
            // made in UpdateCamera.
            lEffect.Parameters["xTime"].SetValue(mrWaterTimer);

            lEffect.Parameters["xView"].SetValue(mRenderProperties.mView);
            lEffect.Parameters["xProjection"].SetValue(mRenderProperties.mProjection);
            lEffect.Parameters["xWorld"].SetValue(lWorld);
            lEffect.Parameters["xColor"].SetValue(lCol);
            // CommitChanges is needed because these values change after the pass has begun.
            lEffect.CommitChanges();

            


            RenderModel(lModel);
        }
        /// <summary>
        /// Draws each mesh part's index and vertex data directly with whatever effect pass is
        /// active, without the model's own effects. It therefore has to be called between a pass's
        /// Begin and End, as RenderSphere does.
        /// </summary>
        public void RenderModel(Model lModel)
        {

            foreach (ModelMesh lMesh in lModel.Meshes)
            {
                GraphicsDevice.Indices = lMesh.IndexBuffer;

                foreach (ModelMeshPart lPart in lMesh.MeshParts)
                {
                    GraphicsDevice.VertexDeclaration = lPart.VertexDeclaration;
                    GraphicsDevice.Vertices[0].SetSource(lMesh.VertexBuffer, lPart.StreamOffset, lPart.VertexStride);

                    // Each part is drawn as a triangle list from its own base vertex and start
                    // index.
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, lPart.BaseVertex, 0, lPart.NumVertices, lPart.StartIndex, lPart.PrimitiveCount);
                }
            }
        }
        /// <summary>
        /// Draws the whole overlay in one alpha-blended batch: a dark screen tint, the D-pad with
        /// scene labels, button prompts along the top and a credits strip. It also advances label
        /// growth and, in a timed-out trial, stops all sound and resets the scene on every frame.
        /// </summary>
        private void DrawButtons(float timeStep)
        {
            
            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            int lrButtonDist = 100;
            if (mLoadContentComplete)
            {
                Rectangle lrBlackOutRect = new Rectangle(0, 0, mWindowWidth, mWindowHeight);
                Color lrColourBlackOut = Color.Black;
                // The tint reaches alpha 100 of 255 at full fade. With mButtonInfoTimer at 0.5 of
                // 1 it is 50, and the text alpha below is 127.
                lrColourBlackOut.A = (byte)(100.0f * (mButtonInfoTimer / mButtonInfoFadeTime));
                mSpriteBatch.Draw(mMenu.mOverlayTexture, lrBlackOutRect, lrColourBlackOut);

                // Negative half size of the A button image, added to every label offset from the
                // screen centre. lrDPadPos does the same for the D-pad image, so that image is
                // centred on the screen.
                Vector2 lrButtonPos = new Vector2(-mRenderObjects.mXboxButtonA.Width / 2, -mRenderObjects.mXboxButtonA.Height / 2);
                Vector2 lrDPadPos = new Vector2(-mRenderObjects.mXboxDPad.Width / 2, -mRenderObjects.mXboxDPad.Height / 2);

                Color lrColourFadeIn = Color.White;
                lrColourFadeIn.A = (byte)(255.0f * (mButtonInfoTimer / mButtonInfoFadeTime));
                Color lrColHighLight = Color.Red;
                lrColHighLight.A = lrColourFadeIn.A;

                // Each slot grows by the draw step while its scene is the chosen one and shrinks
                // otherwise, clamped to 0 to 0.2. A newly chosen label reaches full size in 0.2
                // seconds while the old one shrinks back.
                for (int i = 0; i < 8; i++)
                {
                    if (mNextSoundScape == (EffectType)i)
                    {
                        mTextStringSize[i] += timeStep;
                    }
                    else
                    {
                        mTextStringSize[i] -= timeStep;
                    }
                    if (mTextStringSize[i] < 0.0f)
                    {
                        mTextStringSize[i] = 0.0f;
                    }
                    if (mTextStringSize[i] > mMaxTextSizeTime)
                    {
                        mTextStringSize[i] = mMaxTextSizeTime;
                    }
                }
                // Labels sit in the direction of their D-pad input: single presses at the sides,
                // top and bottom, and chords at the corners. The four chord scenes show a locked
                // note in trial mode unless chosen.
                if (!mTimedout || !Guide.IsTrialMode)
                {
                    mSpriteBatch.Draw(mRenderObjects.mXboxDPad, lrDPadPos + new Vector2(mWindowWidth / 2, mWindowHeight / 2), lrColourFadeIn);
                    if (mNextSoundScape == EffectType.EffectTypeShinobazuPond)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(-290, 55) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Shinobazu Pond", lrColHighLight, getTextSizeFraction(3));
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(-290, 55) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Shinobazu Pond", lrColourFadeIn, getTextSizeFraction(3));
                    }

                    if (mNextSoundScape == EffectType.EffectTypeShibaPark)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(35, -lrButtonDist - 30) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Shiba Park", lrColHighLight, getTextSizeFraction(1));
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(35, -lrButtonDist - 30) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Shiba Park", lrColourFadeIn, getTextSizeFraction(1));
                    }

                    if (mNextSoundScape == EffectType.EffectTypeAkihabara)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(310, 55) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Akihabara", lrColHighLight, getTextSizeFraction(0));
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(310, 55) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Akihabara", lrColourFadeIn, getTextSizeFraction(0));
                    }

                    if (mNextSoundScape == EffectType.EffectTypeMeiDaiSquare)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(40, lrButtonDist + 120) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "MeiDai Square", lrColHighLight, getTextSizeFraction(2));
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(40, lrButtonDist + 120) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "MeiDai Square", lrColourFadeIn, getTextSizeFraction(2));
                    }

                    if (mNextSoundScape == EffectType.EffectTypeRiceFields)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(-290, lrButtonDist + 120) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Rice Fields", lrColHighLight, getTextSizeFraction(4));
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(-290, lrButtonDist + 120) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Rice Fields", lrColourFadeIn, getTextSizeFraction(4));
                        // The note sits 30 pixels below its label at three quarters of the label's
                        // scale.
                        if (Guide.IsTrialMode)
                        {
                            DrawStringWithShadow(mRenderObjects.mFont, lrButtonPos + new Vector2(-290, lrButtonDist + 150) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "(Locked in Trial Mode)", lrColourFadeIn, (0.75f * getTextSizeFraction(4)));

                        }
                    }

                    if (mNextSoundScape == EffectType.EffectTypeNewYear)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(310, lrButtonDist + 120) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "New Year", lrColHighLight, getTextSizeFraction(5));
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(310, lrButtonDist + 120) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "New Year", lrColourFadeIn, getTextSizeFraction(5));
                        if (Guide.IsTrialMode)
                        {
                            DrawStringWithShadow(mRenderObjects.mFont, lrButtonPos + new Vector2(310, lrButtonDist + 150) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "(Locked in Trial Mode)", lrColourFadeIn, (0.75f * getTextSizeFraction(5)));

                        }
                    }

                    if (mNextSoundScape == EffectType.EffectTypeTrains)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(-290, -lrButtonDist - 30) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Train Station", lrColHighLight, getTextSizeFraction(6));
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(-290, -lrButtonDist - 30) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Train Station", lrColourFadeIn, getTextSizeFraction(6));
                        if (Guide.IsTrialMode)
                        {
                            DrawStringWithShadow(mRenderObjects.mFont, lrButtonPos + new Vector2(-290, -lrButtonDist) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "(Locked in Trial Mode)", lrColourFadeIn, (0.75f * getTextSizeFraction(6)));

                        }
                    }

                    if (mNextSoundScape == EffectType.EffectTypeCemetary)
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(310, -lrButtonDist - 30) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Cemetary", lrColHighLight, getTextSizeFraction(7));
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFontJapanese, lrButtonPos + new Vector2(310, -lrButtonDist - 30) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Cemetary", lrColourFadeIn, getTextSizeFraction(7));
                        if (Guide.IsTrialMode)
                        {
                            DrawStringWithShadow(mRenderObjects.mFont, lrButtonPos + new Vector2(310, -lrButtonDist) + new Vector2(mWindowWidth / 2, mWindowHeight / 2), "(Locked in Trial Mode)", lrColourFadeIn, (0.75f * getTextSizeFraction(7)));

                        }
                    }
                }
                else
                {
                    // Reached only in a timed-out trial, and runs on every frame from then on. It
                    // stops all sound, hides the sphere through index -1 and sets both scene
                    // fields to none, so only the Quit and Purchase prompts show.
                    mAutoplayManager.mAutoplaySettings.Clear();
                    mAutoplayManager.StopAll();

                    mSphereIndex = -1;
                    mCurrentSoundScape = EffectType.EffectTypeNone;
                    mNextSoundScape = EffectType.EffectTypeNone;
                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(mWindowWidth / 2, mWindowHeight / 2), "Thankyou for trying Japanorama", lrColourFadeIn, 1.0f);
                }
                //Draw Xbox buttons
                if (Guide.IsTrialMode)
                {
                    // Five layouts: timed-out trial, trial with a scene, trial without one, full
                    // version with a scene, and full version without one. Hide Menu appears only
                    // with a scene loaded, and Purchase only in trial mode.
                    if (mTimedout)
                    {

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(540, 100), "Quit", lrColourFadeIn, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack, new Vector2(450, 60), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(750, 100), "Purchase", lrColourFadeIn, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonStart, new Vector2(630, 60), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    }
                    else if (mCurrentSoundScape != EffectType.EffectTypeNone)
                    {
                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(480, 100), "Hide Menu", lrColourFadeIn, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonLShoulder, new Vector2(320, 75), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(690, 100), "Quit", lrColourFadeIn, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack, new Vector2(600, 60), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(900, 100), "Purchase", lrColourFadeIn, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonStart, new Vector2(780, 60), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(590, 100), "Quit", lrColourFadeIn, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack, new Vector2(500, 60), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);

                        DrawStringWithShadow(mRenderObjects.mFont, new Vector2(800, 100), "Purchase", lrColourFadeIn, 0.7f);
                        mSpriteBatch.Draw(mRenderObjects.mXboxButtonStart, new Vector2(680, 60), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    }
                }
                else if (mCurrentSoundScape != EffectType.EffectTypeNone)
                {
                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(590, 100), "Hide Menu", lrColourFadeIn, 0.7f);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonLShoulder, new Vector2(420, 75), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(800, 100), "Quit", lrColourFadeIn, 0.7f);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack, new Vector2(700, 60), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                }
                else
                {
                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(680, 100), "Quit", lrColourFadeIn, 0.7f);
                    mSpriteBatch.Draw(mRenderObjects.mXboxButtonBack, new Vector2(580, 60), null, lrColourFadeIn, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                }
                Rectangle lrCreditsRect = new Rectangle(0, 600, mWindowWidth, 200);
                Color lrColourCredits = Color.Black;
                // The credits strip starts at y 600 with alpha up to 160, and its text shows only
                // while a scene is loaded.
                lrColourCredits.A = (byte)(160.0f * (mButtonInfoTimer / mButtonInfoFadeTime));
                mSpriteBatch.Draw(mMenu.mOverlayTexture, lrCreditsRect, lrColourCredits);

                Vector2 creditsPos = new Vector2(mWindowWidth / 2, 650);
                if (mCurrentSoundScape != EffectType.EffectTypeNone)
                {
                    DrawStringWithShadow(mRenderObjects.mFont, creditsPos, "images by photo_user01", lrColourFadeIn, 1.0f);
                }
            }
            mSpriteBatch.End();
        }

        /// <summary>
        /// Maps a grow timer to a scale from 0.6 to 1.0 as 0.6 + 0.4 × t / 0.2, so t = 0.1 gives
        /// 0.8.
        /// </summary>
        private float getTextSizeFraction(int index)
        {
            float norm = 0.6f;
            return norm + ((1.0f - norm) * (mTextStringSize[index] / mMaxTextSizeTime));
        }
        /// <summary>
        /// Copies the frame, thresholds and blurs it into a bloom image, blends that into a running
        /// average, then redraws the frame and combines it with the average. It is skipped entirely
        /// when the ripple effect is null, leaving the sphere unprocessed.
        /// </summary>
        private void ApplyPostProcess(float timeStep)
        {

            if (mRenderObjects.mEffectRipple == null)
                return;

            // Later steps draw from this copy, not from the back buffer.
            GraphicsDevice.ResolveBackBuffer(mResolveTex);
            GraphicsDevice.Clear(Color.CornflowerBlue);

            mSpriteBatch.Begin(SpriteBlendMode.None);
            mSpriteBatch.Draw(mResolveTex, Vector2.Zero, Color.LightGreen);
            mSpriteBatch.End();

            mBloomAndBlur.DoMedianCut(mResolveTex);

            //set median cut value
            mrMedianCut = 0.0f;
            // Thresholds by sphere index: 0 gives 0.675, 3 gives 0.62, 2 and 4 give 0.725, and 1
            // and 5 to 7 give 0.935. An index of -1 keeps 0.
            if (mSphereIndex == 0)
            {
                mrMedianCut = 0.675f;
            }
            if (mSphereIndex == 1)
            {
                mrMedianCut = 0.935f;
            }
            if (mSphereIndex == 2)
            {
                mrMedianCut = 0.725f;
            }
            if (mSphereIndex == 3)
            {
                mrMedianCut = 0.62f;
            }
            if (mSphereIndex == 4)
            {
                mrMedianCut = 0.725f;
            }
            if (mSphereIndex == 5)
            {
                mrMedianCut = 0.935f;
            }
            if (mSphereIndex == 6)
            {
                mrMedianCut = 0.935f;
            }
            if (mSphereIndex == 7)
            {
                mrMedianCut = 0.935f;
            }
            mrBlurAmount = 1.0f;

            mBloomAndBlur.mrMedianCutValue = mrMedianCut;
            mBloomAndBlur.mrBlurAmount = mrBlurAmount;

            // Blurs the thresholded image, then blooms the blurred result; the outputs stay in
            // BloomAndBlur's textures read below.
            mBloomAndBlur.ApplyBlur(mBloomAndBlur.mMedianCutTexture);
            mBloomAndBlur.ApplyBloom(mBloomAndBlur.mBothBlur);

            // Running average into mFadeBlurTarget: last frame's mFadeBlur is drawn opaque, then
            // this frame's blur at alpha 0.25 on top, so each frame keeps 75 percent of the old
            // value. A pixel that turns fully bright reaches 0.25, 0.44 and then 0.58 over three
            // frames.
            GraphicsDevice.SetRenderTarget(0, mBloomAndBlur.mFadeBlurTarget);
            GraphicsDevice.Clear(Color.Red);
            mSpriteBatch.Begin(SpriteBlendMode.None);
            mSpriteBatch.Draw(mBloomAndBlur.mFadeBlur, new Rectangle(0, 0, mBloomAndBlur.mnWidth, mBloomAndBlur.mnHeight), new Color(1.0f, 1.0f, 1.0f, 1.0f));
            mSpriteBatch.End();

            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            mSpriteBatch.Draw(mBloomAndBlur.mBothBlur, new Rectangle(0, 0, mBloomAndBlur.mnWidth, mBloomAndBlur.mnHeight), new Color(1.0f, 1.0f, 1.0f, 0.25f));
            mSpriteBatch.End();
            // The target is unset before GetTexture, so its contents can be read back as the new
            // mFadeBlur for the next frame's average.
            GraphicsDevice.SetRenderTarget(0, null);
            mBloomAndBlur.mFadeBlur = mBloomAndBlur.mFadeBlurTarget.GetTexture();

            // The screen is cleared and the unprocessed frame redrawn at full size as the base for
            // the combine.
            GraphicsDevice.Clear(Color.Black);

            mSpriteBatch.Begin(SpriteBlendMode.None);
            mSpriteBatch.Draw(mResolveTex, new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
            mSpriteBatch.End();

            // All four combine settings are 1.
            float BloomIntensity = 1f;
            float BloomBaseIntensity = 1f;
            float BloomSaturation = 1f;
            float BloomBaseSaturation = 1f;

            mRenderObjects.mEffectBloomCombine.Parameters["BloomIntensity"].SetValue(BloomIntensity);
            mRenderObjects.mEffectBloomCombine.Parameters["BaseIntensity"].SetValue(BloomBaseIntensity);
            mRenderObjects.mEffectBloomCombine.Parameters["BloomSaturation"].SetValue(BloomSaturation);
            mRenderObjects.mEffectBloomCombine.Parameters["BaseSaturation"].SetValue(BloomBaseSaturation);
        
            // The combine shader reads the original frame from texture slot 1, while the sprite
            // batch supplies mFadeBlur as its own texture.
            mGraphics.GraphicsDevice.Textures[1] = mResolveTex;
            // With deferred sorting the quad is drawn at End, while the combine pass begun on the
            // next lines is still active, so the pass ends only after the batch does.
            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            mRenderObjects.mEffectBloomCombine.Begin();
            mRenderObjects.mEffectBloomCombine.CurrentTechnique.Passes[0].Begin();
            mSpriteBatch.Draw(mBloomAndBlur.mFadeBlur, new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
            mSpriteBatch.End();
            mRenderObjects.mEffectBloomCombine.CurrentTechnique.Passes[0].End();
            mRenderObjects.mEffectBloomCombine.End();

            // Holding F3 to F9 on the keyboard draws an intermediate texture over the frame. F9
            // shows the running average and the blur side by side, each 640 by 720.
            if (Keyboard.GetState().IsKeyDown(Keys.F3))
            {
                mSpriteBatch.Begin(SpriteBlendMode.None);
                mSpriteBatch.Draw(mBloomAndBlur.mMedianCutTexture, new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
                mSpriteBatch.End();
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F4))
            {
                mSpriteBatch.Begin(SpriteBlendMode.None);
                mSpriteBatch.Draw(mBloomAndBlur.mBothBlur, new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
                mSpriteBatch.End();
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F5))
            {
                mSpriteBatch.Begin(SpriteBlendMode.None);
                mSpriteBatch.Draw(mResolveTex, new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
                mSpriteBatch.End();
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F6))
            {
                mSpriteBatch.Begin(SpriteBlendMode.None);
                mSpriteBatch.Draw(mBloomAndBlur.mHorizontalBlur, new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
                mSpriteBatch.End();
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F7))
            {
                mSpriteBatch.Begin(SpriteBlendMode.None);
                mSpriteBatch.Draw(mBloomAndBlur.mBloomTex, new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
                mSpriteBatch.End();
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F8))
            {
                mSpriteBatch.Begin(SpriteBlendMode.None);
                mSpriteBatch.Draw(mBloomAndBlur.mFadeBlur, new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
                mSpriteBatch.End();
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F9))
            {
                mSpriteBatch.Begin(SpriteBlendMode.None);
                mSpriteBatch.Draw(mBloomAndBlur.mFadeBlur, new Rectangle(0, 0, 640, 720), Color.White);
                mSpriteBatch.Draw(mBloomAndBlur.mBothBlur, new Rectangle(640, 0, 640, 720), Color.White);
                mSpriteBatch.End();
            }
            

        }

        /// <summary>
        /// Draws text centred on lPos, since the origin is half the measured size. The shadow goes
        /// first, offset 2 × scale pixels right and down, in black at half the colour's alpha (255
        /// gives 127). Both draws share depth 0.5, so the batch keeps them in draw order.
        /// </summary>
        public void DrawStringWithShadow(SpriteFont lFont, Vector2 lPos, string lString, Color lCol, float lrScale)
        {

            Vector2 lrOrigin = lFont.MeasureString(lString) / 2;


            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(lrScale * 2.0f), new Color((byte)0, (byte)0, (byte)0, (byte)(lCol.A / 2)), 0.0f, lrOrigin, lrScale, SpriteEffects.None, 0.5f);
            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(0.0f), lCol, 0.0f, lrOrigin, lrScale, SpriteEffects.None, 0.5f);
        }
        /// <summary>
        /// Angle of the vector in radians from atan2, between -π and π; (0, 1) gives π/2.
        /// </summary>
        public float VectorToAngle(Vector2 vector)
        {
            return (float)Math.Atan2(vector.Y, vector.X);
        }
        /// <summary>
        /// Starts a shake of the given length, which UpdateCameraShake fades out. A time of zero or
        /// less does nothing, because the timer test there fails.
        /// </summary>
        public void ShakeCamera(float time)
        {
            mCameraShakeTimer = time;
            mTotalCameraShakeTime = time;
        }
        /// <summary>
        /// This handles camera shaking.
        /// </summary>
        /// <param name="timestep"></param>
        private void UpdateCameraShake(float timestep)
        {
            // Each call picks offsets from -5 to 4 per axis and scales them by the share of time
            // left. Two seconds into a four-second shake, half remains, so offsets shrink to about
            // ±2.5.
            if (mCameraShakeTimer > 0)
            {
                mCameraShakeTimer -= timestep;
                mCameraShake.X = mRand.Next(-5, 5);
                mCameraShake.Y = mRand.Next(-5, 5);
                mCameraShake *= (mCameraShakeTimer / mTotalCameraShakeTime);
            }
        }
    }
}
