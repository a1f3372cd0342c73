/*
 * Runs the game loop for an avatar rating game on XNA. The constructor builds the graphics
 * manager, menu, game state and particle systems. LoadContent creates the device resources and
 * starts asset loading, and LoadContentComplete later builds the ratings object, ice ground, bloom
 * and the on-screen prompt buttons. Update polls input and advances the menu, game state and music
 * fade, and once loading has completed it updates every prompt button. Draw renders the mirrored
 * ice reflection and the avatars, then layers tooltip, particles, buttons, menu, title logo and
 * loading disclaimer on top. The mLoadContentComplete and mbPlaying flags keep per-frame code away
 * from objects that do not exist yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using System.Xml.Serialization;

namespace BasicXNAProject
{
    /// <summary>
    /// Holds the shared subsystems as public fields. Helper objects such as the menu, game state,
    /// buttons and avatars receive this instance in their constructors.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public GraphicsDeviceManager mGraphics;
        public SpriteBatch mSpriteBatch;
        /// <summary>
        /// Created in the constructor and loaded from LoadContent through Preload and then
        /// StartLoad. Its fonts and textures are read when LoadContentComplete builds the buttons,
        /// and by every draw helper below.
        /// </summary>
        public RenderObjects mRenderObjects;
        private FrameRateCounter mFrameRateCounter;
        public XNACommon.XNARenderProperties mRenderProperties;
        public NewRatingOverlay mNewRatingOverlay;

        /// <summary>
        /// Both systems are initialised identically in LoadContent. Draw renders only
        /// mParticleSystem, additively, with the camera position negated.
        /// </summary>
        public XNACommon.PG2DParticleSystem mParticleSystem;
        public XNACommon.PG2DParticleSystem mNormalParticleSystem;

        public AvatarRatings mAvatarRatings;
        public Menu mMenu;


        /// <summary>
        /// Also used for the particle aspect ratio: 1280 / 720 ≈ 1.778, which matches the 16:9
        /// passed to mRenderProperties.
        /// </summary>
        public int mWindowWidth = 1280;
        public int mWindowHeight = 720;
        string mGameTitle;

        bool mRenderPhysics = false;

        public delegate void SetIntegerValue(int value);
        public delegate void SetFloatValue(float value);
        public delegate void VoidCallback();

        ResolveTexture2D mResolveTex; // Cannot be created inside main loop due to XBOX bug
        /// <summary>
        /// Accumulates frame steps in seconds and is reset to zero in Update once it passes
        /// mPacketSendRate.
        /// </summary>
        float mPacketSendTimer = 0;
        float mPacketSendRate = 1.0f; // Seconds between sending avatars
        Texture2D mRippleNormalTex;
        RenderTarget2D mRippleNormalTarget;

        public StarRating mStarRating;

        public Random mRand;
        /// <summary>
        /// Negated before being handed to the particle system in Draw.
        /// </summary>
        private Vector2 mCameraPosition = new Vector2();
        /// <summary>
        /// mCameraShakeTimer counts down from the time given to ShakeCamera, while
        /// mTotalCameraShakeTime keeps that starting value so their ratio scales the offset.
        /// </summary>
        private Vector2 mCameraShake;
        private float mCameraShakeTimer;
        private float mTotalCameraShakeTime;

        //---- Save
        IAsyncResult mClearSaveCallback = null;
        //-----

        int mDebugScrollValueX = 0;
        int mDebugScrollValueY = 0;

        // Farseer Physics Engine
        public FarseerGames.FarseerPhysics.PhysicsSimulator mPhysics;

        // App Logic
        int mUpdates = 0;

        // Input Controller Class
        public XNACommon.XNAInputController mInputController;

        public AvatarData mAvatarData;

        public AvatarContainer mAvatar;
        /// <summary>
        /// Rendered in both the reflection pass and the main pass of Draw.
        /// </summary>
        public List<AvatarContainer> mAvatars;

        public string[] mAvatarNames;

        /// <summary>
        /// Set by StartGame from LoadContent; DrawNonAdditive renders the scene only while it is
        /// true.
        /// </summary>
        bool mbPlaying = false;

        public BloomAndBlur mBloomAndBlur;
        public GameState mGameState;

        public ShadowManager mShadowManager;
        public DepthStencilBuffer mDepthStencilBuffer;
        public IceGround mIceGround;

        public InfoButton mConfirmRatingButton;
        public InfoButton mCancelRatingButton;
        public InfoButton mMenuConfirmButton;
        public InfoButton mMenuCancelButton;
        public InfoButton mBeginRatingButton;
        public InfoButton mPromptJoinButton;
        public InfoButton mNextUnratedButton;
        public InfoButton mFindMeButton;
        public InfoButton mSortListButton;
        public InfoButton mPurchaseGameButton;
        public InfoButton mQuitGameButton;
        public InfoButton mOptionsButton;
        public InfoButton mZoomButton;
        public InfoButton mExamineButton;

        public ToolTip mTooltip;

        /// <summary>
        /// Set at the end of LoadContentComplete, after every button and the overlay exist, because
        /// Update, Draw and DrawMenus dereference them once it is true.
        /// </summary>
        public bool mLoadContentComplete = false;

        /// <summary>
        /// Read every update by UpdateMusicVolume, which fades the media player volume towards
        /// silence or back up.
        /// </summary>
        public bool mbMusicDisabled = false;


        /// <summary>
        /// Sets up only objects that need no graphics device. The sprite batch, depth buffer and
        /// render targets wait for LoadContent, where the device exists.
        /// </summary>
        public Game1()
        {
            mGameTitle = "Avatar Basic Project";
            mGraphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            mRenderObjects = new RenderObjects(this);

            mInputController = new XNACommon.XNAInputController();
            mAvatarNames = new string[5];

            // The 16:9 ratio matches the 1280x720 back buffer requested below.
            mRenderProperties = new XNACommon.XNARenderProperties(16.0f / 9.0f, Content, mGraphics);

            // Initialise gamer services
            GamerServicesComponent gamer_services = new GamerServicesComponent(this);
            // Guide.BeginShowMessageBox in ClearSaveGame depends on this component being
            // registered with the game.
            this.Components.Add(gamer_services);
            mInputController.mbGamerServicesEnabled = true;
            Console.Out.WriteLine("Initialising gamer services");

            mRand = new Random();
            
            mParticleSystem = new XNACommon.PG2DParticleSystem();
            mNormalParticleSystem = new XNACommon.PG2DParticleSystem();

            // The preferred sizes take effect when the device is created. LoadContent reads the
            // same values back to size the depth buffer.
            mGraphics.PreferredBackBufferWidth = mWindowWidth;
            mGraphics.PreferredBackBufferHeight = mWindowHeight;
            mGraphics.PreferMultiSampling = false;

            mStarRating = new StarRating(this);
            mStarRating.mPosition.Y = 580;
            
            mCameraPosition = new Vector2();
            mRenderPhysics = false;

            mGameState = new GameState(this);
            mMenu = new Menu(this, mGameTitle, false);
            mMenu.addOnOffMusicToggle("Music");
            mMenu.addOnOffTooltipToggle("Tooltips");
            mMenu.addCreditsButton("Credits");
            mMenu.addClearSaveCallbackButton("Erase Data");
            mMenu.addQuitGameCallbackButton("Quit");

            mMenu.mDrawOverlayBars = false;

            // The capacity of 5 matches the length of mAvatarNames.
            mAvatars = new List<AvatarContainer>(5);
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Creates the device-bound resources, starts asset loading and sets mbPlaying through
        /// StartGame. The setup that needs loaded assets waits for LoadContentComplete.
        /// </summary>
        protected override void LoadContent()
        {
            // Get the avatar data
            mAvatarData = new AvatarData();

            mSpriteBatch = new SpriteBatch(GraphicsDevice);

            // A depth-stencil buffer the size of the preferred back buffer is installed on the
            // device. Its format and multisample settings are copied from the buffer it replaces.
            mDepthStencilBuffer = new DepthStencilBuffer(mGraphics.GraphicsDevice,
                mGraphics.PreferredBackBufferWidth, mGraphics.PreferredBackBufferHeight, mGraphics.GraphicsDevice.DepthStencilBuffer.Format,
                mGraphics.GraphicsDevice.PresentationParameters.MultiSampleType, GraphicsDevice.PresentationParameters.MultiSampleQuality);
            mGraphics.GraphicsDevice.DepthStencilBuffer = mDepthStencilBuffer;
            mRenderObjects.Preload();
            mRenderObjects.StartLoad();

            // Both particle systems receive the window aspect ratio, 1280 / 720 ≈ 1.778.
            mParticleSystem.Init((float)mWindowWidth / mWindowHeight, Content, mSpriteBatch, 4096);
            mNormalParticleSystem.Init((float)mWindowWidth / mWindowHeight, Content, mSpriteBatch, 4096);

            mMenu.LoadContent();

            mResolveTex = new ResolveTexture2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight, 0, mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat);

            // The ripple texture and render target are both the size of the back buffer. The
            // render target has no depth buffer of its own.
            mRippleNormalTex = new Texture2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight);

            // Create render targets
            mRippleNormalTarget = new RenderTarget2D(mGraphics.GraphicsDevice, mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight, false, mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None);

            mShadowManager = new ShadowManager(this, 256, mRenderObjects.mSmallGlow);

            // Update calls mTooltip.Update without a null check. This holds because
            // Game.Initialize runs LoadContent before the first Update.
            mTooltip = new ToolTip(this);

            // Sets mbPlaying, which lets DrawNonAdditive render the scene from the first frame on.
            StartGame();


        }

        /// <summary>
        /// Opens an asynchronous Yes/No alert for the current player, with "Yes" at index 0 as the
        /// default. The answer is handled in handleClearSaveRequest, and the pending result is kept
        /// in mClearSaveCallback.
        /// </summary>
        public void ClearSaveGame()
        {
            mClearSaveCallback = Guide.BeginShowMessageBox(mGameState.mnPlayerIndex, "Clear Saved Data", "Are you sure you want to erase your saved data and return to the Press Start screen?", new string[] { "Yes", "No" }, 0, MessageBoxIcon.Alert, handleClearSaveRequest, new object());
        }

        public void handleClearSaveRequest(IAsyncResult result)
        {
            // EndShowMessageBox gives the chosen button index, or null if the box was dismissed.
            // Index 0 is "Yes" in the array passed above, so only that answer deletes the ratings
            // and fades out.
            int? returned = Guide.EndShowMessageBox(result);
            if (returned != null && returned == 0)
            {
                mAvatarRatings.requestDelete();
                // ResetGame is passed as the fade's callback, so the game state reset is left to
                // the menu rather than done here.
                mMenu.FadeToBlack(1.0f, ResetGame);
            }
        }

        private void ResetGame()
        {
            mGameState.ResetGame();
        }

        /// <summary>
        /// Index 0 turns music on and any other value turns it off. UpdateMusicVolume then fades
        /// the volume each update instead of switching it at once.
        /// </summary>
        public void ToggleMusic(int index)
        {
            if (index == 0)
                mbMusicDisabled = false;
            else
                mbMusicDisabled = true;
        }
        /// <summary>
        /// Index 0 enables tooltips and any other value disables them.
        /// </summary>
        public void ToggleToolTips(int index)
        {
            if (index == 0)
                mTooltip.mDisabled = false;
            else
                mTooltip.mDisabled = true;
        }

        /// <summary>
        /// Switches to the Credits state, disables the menu, hides its items and deactivates the
        /// rating and navigation buttons. mQuitGameButton is not in this list and keeps its current
        /// state.
        /// </summary>
        public void ShowCredits()
        {
            mGameState.meState = GameState.eState.Credits;
            mMenu.enable(false);
            mMenu.mDrawMenuItems = false;
            mConfirmRatingButton.mActive = false;
            mCancelRatingButton.mActive = false;
            mBeginRatingButton.mActive = false;
            mPromptJoinButton.mActive = false;
            mNextUnratedButton.mActive = false;
            mFindMeButton.mActive = false;
            mSortListButton.mActive = false;
            mPurchaseGameButton.mActive = false;
            mZoomButton.mActive = false;
            mOptionsButton.mActive = false;
            mExamineButton.mActive = false;
            mMenuConfirmButton.mActive = false;
            mMenuCancelButton.mActive = false;
        }
        /// <summary>
        /// Returns to SelectingAvatarToRate and shows the menu items again. Neither menu enabling
        /// nor button activity is restored here.
        /// </summary>
        public void exitCredits()
        {
            mGameState.meState = GameState.eState.SelectingAvatarToRate;
            mMenu.mDrawMenuItems = true;
        }

        public void ShowHelp()
        {
        }

        public void StartGame()
        {
            mbPlaying = true;
        }

        public void LoadGame()
        {
        }

        public void QuitGame()
        {
            this.Exit();
        }

        /// <summary>
        /// Second stage of setup, which needs the fonts and button textures from mRenderObjects. It
        /// builds the ratings object, default avatar, ice ground, bloom, every prompt button and
        /// the rating overlay, then enters the PressStart state.
        /// </summary>
        public void LoadContentComplete()
        {
            if (mFrameRateCounter != null)
                mFrameRateCounter.spriteFont = mRenderObjects.mFont;

            // The ratings object is created with networking switched off through
            // mNetworkSessionDisabled. The debug overlay reports whether mNetworkSession is null.
            mAvatarRatings = new AvatarRatings(this, "RateMyAvatar", 1);
            mAvatarRatings.mNetworkSessionDisabled = true;

            CreateDefaultAvatar();

            // DrawNonAdditive runs the reflection pass only once both mIceGround and mBloomAndBlur
            // exist, so these two lines enable it.
            mIceGround = new IceGround(this);

            mBloomAndBlur = new BloomAndBlur(this);

            // Positions are in pixels on the 1280x720 screen, with the prompt row at Y 630. The
            // two menu buttons start inactive.
            mMenuConfirmButton = new InfoButton(this, mRenderObjects.mAButtonTexture, "Select", new Vector2(460, 630));
            mMenuCancelButton = new InfoButton(this, mRenderObjects.mBButtonTexture, "Cancel", new Vector2(590, 630));
            mMenuConfirmButton.mActive = false;
            mMenuCancelButton.mActive = false;

            mConfirmRatingButton = new InfoButton(this, mRenderObjects.mAButtonTexture, "Confirm Rating", new Vector2(500, 630));
            mCancelRatingButton = new InfoButton(this, mRenderObjects.mBButtonTexture, "Cancel", new Vector2(720, 630));
            // The Rate Avatar and Ask To Join buttons share position (315, 630) and would overlap
            // if both were active.
            mBeginRatingButton = new InfoButton(this, mRenderObjects.mAButtonTexture, "Rate Avatar", new Vector2(315, 630));
            mPromptJoinButton = new InfoButton(this, mRenderObjects.mAButtonTexture, "Ask To Join", new Vector2(315, 630));
            mFindMeButton = new InfoButton(this, mRenderObjects.mBackButtonTexture, "Find Me", new Vector2(505, 630));
            mNextUnratedButton = new InfoButton(this, mRenderObjects.mXButtonTexture, "Next Unrated", new Vector2(650, 630));
            mSortListButton = new InfoButton(this, mRenderObjects.mBButtonTexture, "View Top 10", new Vector2(850, 630));
            mQuitGameButton = new InfoButton(this, mRenderObjects.mBackButtonTexture, "Quit", new Vector2(150, 90));
            mOptionsButton = new InfoButton(this, mRenderObjects.mStartButtonTexture, "Options", new Vector2(140, 165));
            mPurchaseGameButton = new InfoButton(this, mRenderObjects.mBackButtonTexture, "Purchase", new Vector2(140, 205));
            mExamineButton = new InfoButton(this, mRenderObjects.mRightStick, "Examine", new Vector2(140, 85));
            mZoomButton = new InfoButton(this, mRenderObjects.mRightTrigger, "Zoom", new Vector2(140, 125));



            mNewRatingOverlay = new NewRatingOverlay(this);

            // Set only after every object that Update and DrawMenus touch has been created.
            mLoadContentComplete = true;

            mGameState.meState = GameState.eState.PressStart;
            mGameState.mUpdates = 0; // Used for looping background music
            // On the PressStart screen only Quit is active; Zoom, Examine and Options start
            // inactive.
            mQuitGameButton.mActive = true;
            mZoomButton.mActive = false;
            mExamineButton.mActive = false;
            mOptionsButton.mActive = false;
        }

        /// <summary>
        /// Builds a random avatar from mAvatarData, which LoadContent creates, and starts it on
        /// animation 0.
        /// </summary>
        private void CreateDefaultAvatar()
        {
            mAvatar = new AvatarContainer(this, mAvatarData);

            mAvatar.SetRandomAvatar();
            mAvatar.SetAnimation(0);
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Runs the menu, input, debug, physics, game state and music steps in that order, so
        /// GameState.Update runs after this frame's input poll. Button updates wait for
        /// mLoadContentComplete.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // The whole elapsed time in seconds, so a 16.7 ms frame gives a step of 0.0167.
            float lrStep = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;

            // Counts every Update call. DrawTitleLogo derives the "Press Start" pulse and the logo
            // breathing scale from it.
            mUpdates++;

            mTooltip.Update(lrStep);

            // Send player data every so often
            mPacketSendTimer += lrStep;
            // At 60 updates a second, steps of about 0.0167 push the timer past 1.0 on roughly the
            // 60th or 61st update. Resetting to 0 discards the overshoot. While mAvatarRatings is
            // still null the timer keeps growing, so the first update after it appears sets the
            // flag at once.
            if ((mPacketSendTimer > mPacketSendRate) && (mAvatarRatings != null))
            {
                mPacketSendTimer = 0;   // Restart timer
                mAvatarRatings.mSendNextPacket = true;
            }

            mMenu.Update(lrStep);
            UpdateInput(lrStep);
            UpdateDebug(lrStep);
            UpdatePhysics(lrStep);
            mGameState.Update(lrStep, gameTime);
            UpdateMusicVolume();

            // mIceGround stays null until LoadContentComplete builds it.
            if(mIceGround != null)
                mIceGround.Update(lrStep);

            // All these buttons and the overlay are created in LoadContentComplete, so they are
            // touched only after it has finished.
            if (mLoadContentComplete)
            {
                mConfirmRatingButton.Update(lrStep);
                mCancelRatingButton.Update(lrStep);
                mBeginRatingButton.Update(lrStep);
                mPromptJoinButton.Update(lrStep);
                mFindMeButton.Update(lrStep);
                mNextUnratedButton.Update(lrStep);
                mSortListButton.Update(lrStep);
                mNewRatingOverlay.Update(lrStep);
                mMenuConfirmButton.Update(lrStep);
                mMenuCancelButton.Update(lrStep);

                // The sort button label follows the static current sort mode. In friends mode,
                // fewer than 5 friends shows "View All" and 5 or more shows "View Friends". Any
                // mode not listed leaves the label unchanged.
                if (GameState.mCurrentSortMode == GameState.eSortMode.sortAlphabetically)
                    mSortListButton.mTitle = ("View All");
                else if(GameState.mCurrentSortMode == GameState.eSortMode.sortHighToLow)
                    mSortListButton.mTitle = ("View Top Rated");
                else if (GameState.mCurrentSortMode == GameState.eSortMode.sortLowToHigh)
                    mSortListButton.mTitle = ("View Worst Rated");
                else if (GameState.mCurrentSortMode == GameState.eSortMode.sortTopRaters)
                    mSortListButton.mTitle = ("View Top Raters");
                else if (GameState.mCurrentSortMode == GameState.eSortMode.sortFriends)
                {
                    if (mGameState.mTotalFriends < 5)
                        mSortListButton.mTitle = ("View All");
                    else
                        mSortListButton.mTitle = ("View Friends");
                }

                mPurchaseGameButton.Update(lrStep);
                mQuitGameButton.Update(lrStep);
                mZoomButton.Update(lrStep);
                mExamineButton.Update(lrStep);
                mOptionsButton.Update(lrStep);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Moves the media player volume one step per update, and only while the game state reports
        /// music playing. It rises towards 0.75 when music is enabled and decays towards silence
        /// when disabled.
        /// </summary>
        private void UpdateMusicVolume()
        {
            if (mGameState.mbMusicPlaying)
            {
                float fVolume = MediaPlayer.Volume;
                if (!mbMusicDisabled)
                {
                    // Starting from 0, adding 0.05 per update reaches 0.75 after about 15 updates,
                    // a quarter of a second at 60 updates a second. It stops once the volume is no
                    // longer below 0.75.
                    if (fVolume < 0.75f)
                    {
                        fVolume += 0.05f;
                        MediaPlayer.Volume = fVolume;
                    }
                }
                else
                {
                    // Starting from 0.75, losing 5% per update drops the volume below 0.02 after
                    // 71 updates, where it snaps to 0. A volume of 0.02 or less is left untouched.
                    if (fVolume > 0.02f)
                    {
                        fVolume *= 0.95f;
                        if (fVolume < 0.02f) // Little hacky but it works
                            fVolume = 0.0f;
                        MediaPlayer.Volume = fVolume;
                    }
                }
            }
        }

        private void UpdateDebug(float timeStep)
        {
        }

        /// <summary>
        /// Advances both particle systems with the current camera position.
        /// </summary>
        private void UpdateParticles(float timeStep)
        {
            mParticleSystem.Update(timeStep, mCameraPosition);
            mNormalParticleSystem.Update(timeStep, mCameraPosition);
        }

        private void UpdatePhysics(float timeStep)
        {
        }

        /// <summary>
        /// Polls the controllers once per update. drawDebugInfo later reads held stick state from
        /// the same controller.
        /// </summary>
        private void UpdateInput(float timeStep)
        {
            mInputController.Update(timeStep);
        }

        /// <summary>
        /// Paints back to front: each later call draws over the earlier ones. The order is the
        /// black clear, the scene with reflections, the tooltip, the additive particles, the
        /// buttons and menu, the title logo, the loading disclaimer and the optional debug
        /// overlays.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            float lrStep = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;

            GraphicsDevice.Clear(Color.Black);

            DrawAdditive(lrStep);
            DrawNonAdditive(lrStep);
            ApplyPostProcess(lrStep);


            // The tooltip is drawn only after loading, alongside the buttons it refers to.
            if (mLoadContentComplete)
                mTooltip.Render();

            // The particle system's camera is the negation of mCameraPosition. Particles use
            // additive blending with deferred sorting.
            mParticleSystem.mCamPos = -mCameraPosition;
            mParticleSystem.Render(SpriteBlendMode.Additive, SpriteSortMode.Deferred);

            DrawMenus(lrStep);
            DrawTitleLogo();
            DrawTrialDisclaimer();
			// Holding Back on controller one shows the debug overlay, but only when the player's
			// gamertag equals one of three fixed strings.
			GamePadState lGPS = GamePad.GetState(PlayerIndex.One);

			if (lGPS.IsButtonDown(Buttons.Back))
			{
				if (GameState.mPlayerGamerTag == "LordaFen" || GameState.mPlayerGamerTag == "IxmeNiaX" || GameState.mPlayerGamerTag == "prireNor")
				{
					mSpriteBatch.Begin();
		            drawDebugInfo(this);
		            mSpriteBatch.End();
				}
			}


            // A second route to the overlay needs fewer than 30 scores in list 0 and an
            // alphabetical last sort mode. Then A, B, Y and X must all be held together on
            // controller one, each button read from a fresh GetState poll.
            if(mAvatarRatings != null && mAvatarRatings.getNumHighScores(0) < 30 && GameState.mLastSortMode == GameState.eSortMode.sortAlphabetically)
            {
                GamePadState lKonamiA = GamePad.GetState(PlayerIndex.One);
                if(lKonamiA.IsButtonDown(Buttons.A))
                {
                    GamePadState lKonamiB = GamePad.GetState(PlayerIndex.One);
                    if(lKonamiB.IsButtonDown(Buttons.B))
                    {
                        GamePadState lKonamiY = GamePad.GetState(PlayerIndex.One);
                        if(lKonamiY.IsButtonDown(Buttons.Y))
                        {
                            if(GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.X))
                            {
                                mSpriteBatch.Begin();
                                drawDebugInfo(this);
                                mSpriteBatch.End();
                            }
                        }
                    }
                }
            }

			// Lets registered components, including gamer services, draw after everything above.
			base.Draw(gameTime);
        }

        /// <summary>
        /// Draws a translucent panel over the title-safe area. It shows details of the selected
        /// avatar's rating, memory use, session gamers and the last exception text, and the right
        /// stick scrolls the vote list and the exception lines. It must be called between
        /// mSpriteBatch.Begin and End.
        /// </summary>
        private void drawDebugInfo(Game1 lGame)
        {
            if (mAvatarRatings == null)
                return;
            // Waits on the ratings mutex and holds it for the whole overlay, so code taking the
            // same mutex cannot change the data while it is read. It is released at the end, and
            // the null return above happens before it is taken.
            mAvatarRatings.mMutex.WaitOne();

            int lIndex = 0;

            // RGBA (61, 113, 209, 192) is a blue panel about 75% opaque.
            Color lColour = new Color(61, 113, 209, 192);
            mSpriteBatch.Draw(mRenderObjects.mWhite, lGame.mGraphics.GraphicsDevice.Viewport.TitleSafeArea, lColour);

            // Takes entry mCurrentAvatarListIndex from list 0. The result can be null, which the
            // block at 545 checks.
            AvatarRating oData = mAvatarRatings.getHighScore(mGameState.mCurrentAvatarListIndex, 0);

            // Each frame the stick is held past the 0.5 threshold moves the offset by one unit.
            // One direction decrements and the other increments.
            if (mInputController.wasAnalogInputHeld(XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_Y, (int)mGameState.mnPlayerIndex, 0.5f))
            {
                mDebugScrollValueY--;
            }
            else if (mInputController.wasAnalogInputHeld(XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_Y, (int)mGameState.mnPlayerIndex, -0.5f))
            {
                mDebugScrollValueY++;
            }

            if (mInputController.wasAnalogInputHeld(XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_X, (int)mGameState.mnPlayerIndex, 0.5f))
            {
                mDebugScrollValueX--;
            }
            else if (mInputController.wasAnalogInputHeld(XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_X, (int)mGameState.mnPlayerIndex, -0.5f))
            {
                mDebugScrollValueX++;
            }
 
            if(mAvatarRatings != null)
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, new Vector2(700, 150), "Total Scores: " + mAvatarRatings.getNumHighScores(0).ToString(), Color.White, 1);

            // GetTotalMemory(false) reads the heap size without forcing a collection. Dividing by
            // 1024 gives kilobytes, so 3,145,728 bytes shows as "GC : 3072k".
            int lMemoryUsed = (int)GC.GetTotalMemory(false);
            lMemoryUsed = lMemoryUsed / 1024;

            string lGCTotal = "GC : " + lMemoryUsed.ToString() + "k";
            DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, new Vector2(700, 175), lGCTotal, Color.White, 1);

            if (oData != null)
            {
                Vector2 lLine = new Vector2(700, 200);
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "Name: " + oData.Name, Color.White, 1);

                lLine = new Vector2(700, 225);
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "Player has rated: " + oData.mPlayerHasRated.ToString(), Color.White, 1);

                lLine = new Vector2(700, 250);
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "Revision: " + oData.mRevisionIndex.ToString(), Color.White, 1);
                lLine = new Vector2(700, 275);
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "Last Rated Revision: " + oData.mLastRatedRevision.ToString(), Color.White, 1);
                lLine = new Vector2(700, 300);

                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "Fake/Friend: " + oData.mIsFake.ToString() + "/" + oData.mIsFriend.ToString(), Color.White, 1);
                lLine = new Vector2(700, 325);
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "# cast votes: " + oData.mNumberPlayerRatings.ToString(), Color.White, 1);

                // Row Y is 100 + 25 × scroll + 25 × index. With a scroll of -4, the row at index 3
                // lands at Y 75.
                foreach (AvatarRating.CountedRatingValue lScore in oData.mRatingList)
                {
                    float lrY = 100 + (25 * mDebugScrollValueY) + (25 * (float)lIndex);

                    // Only rows with Y between -32 and 720 (the window height) are drawn, but
                    // every row is still counted.
                    if(lrY > -32 && lrY < 720)
                        DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, new Vector2(160, lrY), lScore.rater + "  Score: " + lScore.score + "  Rating #: " + lScore.ratingNumber, Color.White, 1);

                    lIndex++;
                }

                lLine = new Vector2(700, 350);
                // The vote total is the number of list entries the loop above walked through.
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "Total Votes: " + lIndex, Color.White, 1);

                lLine = new Vector2(700, 450);
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "Current Session Users:", Color.White, 1);


                int lUserCount = 0;
                // Remote gamertags are listed one per 25 px from Y 475. A null session is reported
                // on the first of those lines instead.
                if (mAvatarRatings.mNetworkSession != null)
                {
                    foreach (NetworkGamer lUser in mAvatarRatings.mNetworkSession.RemoteGamers)
                    {
                        lLine = new Vector2(700, 475 + (25 * lUserCount));
                        DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, lUser.Gamertag, Color.White, 1);
                        lUserCount++;
                    }
                }
                else
                {
                    lLine = new Vector2(700, 475 + (25 * lUserCount));
                    DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, lLine, "Network Session is NULL", Color.White, 1);

                }
            }
            if (mAvatarRatings != null)
            {
                // The exception lines shift 25 px horizontally per X scroll unit, so long text can
                // be scrolled into view.
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, new Vector2(700 + (25 * (float)mDebugScrollValueX), 375), mAvatarRatings.mExceptionFunction, Color.White, 1);
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, new Vector2(700 + (25 * (float)mDebugScrollValueX), 400), mAvatarRatings.mExceptionMessage, Color.White, 1);
                DrawNonCenteredStringWithShadow(mRenderObjects.mSmallFont, new Vector2(700 + (25 * (float)mDebugScrollValueX), 425), mAvatarRatings.mExceptionInnerText, Color.White, 1);
            }
            mAvatarRatings.mMutex.ReleaseMutex();
        }

        /// <summary>
        /// Shown only in the Loading state. Text, logo and button icon fade in by the ratio of the
        /// disclaimer timer to its maximum, over a darker backing box.
        /// </summary>
        private void DrawTrialDisclaimer()
        {
            if (mGameState.meState != GameState.eState.Loading)
                return;

            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Color lColour = Color.White;
            Color lSpriteColour = Color.White;

            // A ratio of 0.5 gives text alpha 127 and background alpha 60, since the backing box
            // tops out at 120.
            float lrAlpha = mGameState.mDisclaimerTextFadeInTimer /  mGameState.mDisclaimerTextMaxTime;

            lColour.A = (byte)(255 * lrAlpha);
            lSpriteColour.A = lColour.A;
            Color lBackgroundColour = Color.Black;
            lBackgroundColour.A = (byte)(120 * lrAlpha);

            mSpriteBatch.Draw(mRenderObjects.mBevelledBox, new Rectangle(20, 20, mWindowWidth - 20, mWindowHeight - 20), lBackgroundColour);
            // The logo is drawn at half scale. Subtracting a quarter of its size centres it on
            // (640, 150).
            mSpriteBatch.Draw(mRenderObjects.mLogoTexture, new Vector2(640, 150) - new Vector2(mRenderObjects.mLogoTexture.Width / 4, mRenderObjects.mLogoTexture.Height / 4), null, lSpriteColour, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            // The lines are centred on X 640 and spaced 64 px apart, at 0.8 scale.
            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 280), "Unfortunately Indie Game developers are not granted access to", lColour, 0.8f);
            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 344), "networking features in trial versions. But fear not - we've generated", lColour, 0.8f);
            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 408), "some avatars so that you can have a go at rating them!", lColour, 0.8f);

            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 472), "If you decide to purchase the full version, you'll get the opportunity", lColour, 0.8f);
            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 536), "to share your avatar with other Xbox Live users from around the world!", lColour, 0.8f);

            // The gap in this text leaves room for the A button icon, drawn at half scale and
            // centred on (600, 620).
            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 620), "Press        to continue.", lColour, 0.8f);
            Texture2D lButtonTexture = mRenderObjects.mAButtonTexture;
            mSpriteBatch.Draw(lButtonTexture, new Vector2(600, 620), null, lSpriteColour, 0, new Vector2(lButtonTexture.Width / 2, lButtonTexture.Height / 2), 0.5f, SpriteEffects.None, 0);


            mSpriteBatch.End();

        }

        /// <summary>
        /// Draws the logo and the pulsing "Press Start" prompt during Loading and PressStart. Both
        /// fade in with the logo timer.
        /// </summary>
        private void DrawTitleLogo()
        {
            if(mGameState.meState == GameState.eState.Loading || mGameState.meState == GameState.eState.PressStart)
            {
                mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                // The logo alpha is the ratio of the fade-in timer to its maximum. The prompt
                // reuses this ratio after it is multiplied by the pulse below.
                float lrAlpha = mGameState.mLogoFadeInTimer / mGameState.mLogoFadeInMaxTime;

                Color lColour = Color.Black;
                Color lPressColour = Color.LightGray;
                lColour.A = (byte)(255 * lrAlpha);

                // |sin(mUpdates / 60)| repeats every π × 60 ≈ 188 updates, about 3.1 seconds at 60
                // updates a second.
                lrAlpha *= (float)Math.Abs(Math.Sin(mUpdates / 60.0f));
                lPressColour.A = (byte)(255 * lrAlpha);
                DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 600), "Press Start", lPressColour, 1);


                Color lLogoColor = Color.White;
                lLogoColor.A = lColour.A;

                Vector2 lPos = new Vector2(640, 360);
                float lSpeed = 360.0f;
                // The scale swings between 0.9 and 1.1 with a period of 2π × 360 ≈ 2262 updates.
                float lrScale = 1 + ((float)Math.Sin((float)mUpdates / lSpeed) * 0.1f);

                // Moves the draw position back by half the scaled size so the logo stays centred
                // on (640, 360). A 512-wide logo at scale 1.1 starts 281.6 px left of centre.
                lPos = lPos - (new Vector2((mRenderObjects.mLogoTexture.Width / 2) * lrScale, (mRenderObjects.mLogoTexture.Height / 2) * lrScale));

                mSpriteBatch.Draw(mRenderObjects.mLogoTexture, lPos, null, lLogoColor,
                    0, Vector2.Zero, lrScale, SpriteEffects.None, 0);


                mSpriteBatch.End();
            }
        }

        /// <summary>
        /// Draws the ratings debug string centred at (640, 130) at 0.7 scale, in a batch of its
        /// own.
        /// </summary>
        private void DrawDebug(float timeStep)
        {
            mSpriteBatch.Begin();
            if(mAvatarRatings != null)
                DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 130), mAvatarRatings.mDebugString, Color.White, 0.7f);
            mSpriteBatch.End();
        }

        /// <summary>
        /// Draws the buttons and the rating overlay in one alpha-blended batch once loading has
        /// completed. The menu is drawn afterwards, on top, and even before loading completes.
        /// </summary>
        private void DrawMenus(float timeStep)
        {
            if(mLoadContentComplete)
            {
                mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                mConfirmRatingButton.Render();
                mCancelRatingButton.Render();
                mBeginRatingButton.Render();
                mPromptJoinButton.Render();
                mFindMeButton.Render();
                mNextUnratedButton.Render();
                mSortListButton.Render();
                mQuitGameButton.Render();
                mZoomButton.Render();
                mOptionsButton.Render();
                mExamineButton.Render();
                mPurchaseGameButton.Render();
                mNewRatingOverlay.Render();
                mSpriteBatch.End();
            }
            mMenu.Draw();
        }

        /// <summary>
        /// Opens and closes an additive sprite batch that has nothing drawn between Begin and End.
        /// </summary>
        private void DrawAdditive(float timeStep)
        {
            // Additive states
            mSpriteBatch.Begin(SpriteBlendMode.Additive);

            mSpriteBatch.End();
        }

        private void RenderReflections(float lrStep)
        {
            // Here we need to:
            // Render the ice floor with what it "sees" into a texture - reflected over the Y axis
            // Render the avatars into another texture
            // Combine the textures, with the ice floor textures

           mRenderProperties.mGraphics.GraphicsDevice.SetRenderTarget(0, mIceGround.mRenderTarget);
            // The ice target is cleared to fully transparent white before the mirrored scene is
            // drawn into it.
            mRenderProperties.mGraphics.GraphicsDevice.Clear(new Color(1f, 1f, 1f, 0f));

            // Negating the Y of both camera position and target mirrors the camera across Y = 0.
            // The view and projection are then rebuilt for the mirrored camera.
            mRenderProperties.mCurrCameraPos.Y = - mRenderProperties.mCurrCameraPos.Y;

            mRenderProperties.mCurrCameraTarget.Y = - mRenderProperties.mCurrCameraTarget.Y;
            mRenderProperties.UpdateViewAndProjectionWithoutMovement();


            // Standard alpha blending (source alpha, inverse source alpha, add) with depth reads
            // and writes on, for the 3D reflection pass.
            mRenderProperties.mGraphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferEnable = true;

            mRenderProperties.mGraphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            mRenderProperties.mGraphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            mRenderProperties.mGraphics.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;


            mIceGround.RenderBackDrop(); //Render the beautiful backdrop

            // Each avatar is updated and rendered into the reflection and queues its shadow. The
            // shadow manager then draws all the queued shadows at once.
            for (int i = 0; i < mAvatars.Count; i++)
            {
                mAvatars[i].Update(lrStep);
                mAvatars[i].Render3d(); //Only need to render the appartars into the reflection (And maybe the coast line)
                mAvatars[i].AddShadow();
            }

            mShadowManager.Render3D(false);

            // Copied while the camera is still mirrored, so these fields hold the reflected
            // matrices.
            mRenderProperties.mReflectionView = mRenderProperties.mView;
            mRenderProperties.mReflectionProjection = mRenderProperties.mProjection;

            // A second negation restores the exact original camera values, because negating a
            // float twice loses nothing.
            mRenderProperties.mCurrCameraPos.Y = - mRenderProperties.mCurrCameraPos.Y;
            mRenderProperties.mCurrCameraTarget.Y = - mRenderProperties.mCurrCameraTarget.Y;
            mRenderProperties.UpdateViewAndProjectionWithoutMovement();


            //Set the back buffer so that we are rendering back out to the screen
            mRenderProperties.mGraphics.GraphicsDevice.SetRenderTarget(0, null);
            // The texture is fetched only after the target has been unset, so it holds the
            // finished reflection.
            mIceGround.mRenderTargetTex = mIceGround.mRenderTarget.GetTexture();

            // The back buffer is cleared to dark blue and then receives the blurred reflection
            // texture.
            GraphicsDevice.Clear(Color.DarkBlue);
            mBloomAndBlur.ApplyBlur(mIceGround.mRenderTargetTex);
        }

        /// <summary>
        /// Renders the 3D scene only while mbPlaying is set: the reflection pass and ice, content
        /// behind the avatars, the avatars, then content in front of them and the game state
        /// overlay.
        /// </summary>
        private void DrawNonAdditive(float timeStep)
        {
            // Non-additive states.
            if (mbPlaying)
            {
                // Both objects are null until LoadContentComplete, so earlier frames skip the
                // reflection pass.
                if (mIceGround != null && mBloomAndBlur != null)
                {
                    RenderReflections(timeStep);
                    mIceGround.Render();
                }

                mGameState.RenderBehindAvatar();

                // Each avatar's Update also runs here. In frames where the reflection pass ran,
                // every avatar has therefore been updated twice with the same step.
                for (int i = 0; i < mAvatars.Count; i++)
                {
                    mAvatars[i].Update(timeStep);
                    mAvatars[i].Render3d();
                }

                mGameState.RenderInFrontOfAvatar();
                mGameState.Render(timeStep);
            }
        }

        private void ApplyPostProcess(float timeStep)
        {
        }

        /// <summary>
        /// Centres the text on lPos by using half its measured size as origin. A shadow copy is
        /// drawn lrScale × 2 px down and right in black at half the text alpha, so scale 0.8 with
        /// alpha 255 gives a 1.6 px offset at alpha 127. A null string draws nothing.
        /// </summary>
        public void DrawStringWithShadow(SpriteFont lFont, Vector2 lPos, string lString, Color lCol, float lrScale)
        {
            if (lString == null) return;

            Vector2 lrStringCenter = lFont.MeasureString(lString);
            lrStringCenter /= 2;

            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(lrScale*2), new Color(0, 0, 0, lCol.A / 2), 0, lrStringCenter, lrScale, SpriteEffects.None, 0.5f);
            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(0), lCol, 0, lrStringCenter, lrScale, SpriteEffects.None, 0.5f);
        }

        /// <summary>
        /// Same shadowed drawing as above, but anchored at the text's top-left corner.
        /// </summary>
        public void DrawNonCenteredStringWithShadow(SpriteFont lFont, Vector2 lPos, string lString, Color lCol, float lrScale)
        {
            if (lString == null) return;

            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(lrScale * 2), new Color(0, 0, 0, lCol.A / 2), 0, Vector2.Zero, lrScale, SpriteEffects.None, 0.5f);
            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(0), lCol, 0, Vector2.Zero, lrScale, SpriteEffects.None, 0.5f);
        }

        /// <summary>
        /// Uses the full measured width as the X origin and 0 as the Y origin. This puts the text's
        /// right edge at lPos.X and its top at lPos.Y.
        /// </summary>
        public void DrawRightJustifiedStringWithShadow(SpriteFont lFont, Vector2 lPos, string lString, Color lCol, float lrScale)
        {
            Vector2 lrStringCenter = lFont.MeasureString(lString);
            lrStringCenter.Y = 0;

            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(lrScale * 2), new Color(0, 0, 0, lCol.A / 2), 0, lrStringCenter, lrScale, SpriteEffects.None, 0.5f);
            mSpriteBatch.DrawString(lFont, lString, lPos + new Vector2(0), lCol, 0, lrStringCenter, lrScale, SpriteEffects.None, 0.5f);
        }


        /// <summary>
        /// Returns radians in the range -π to π: (0, 1) gives π/2 and (-1, 0) gives π.
        /// </summary>
        public float VectorToAngle(Vector2 vector)
        {
            return (float)Math.Atan2(vector.Y, vector.X);
        }

        /// <summary>
        /// Both fields start equal, so the shake begins at full strength.
        /// </summary>
        public void ShakeCamera(float time)
        {
            mCameraShakeTimer = time;
            mTotalCameraShakeTime = time;
        }

        /// <summary>
        /// Random.Next(-5, 5) excludes its upper bound, so each axis gets an integer from -5 to 4.
        /// That value is scaled by the remaining fraction of the shake time. With 0.25 s left of
        /// 0.5 s, each axis falls between -2.5 and 2.
        /// </summary>
        private void UpdateCameraShake(float timestep)
        {
            if(mCameraShakeTimer > 0)
            {
                mCameraShakeTimer -= timestep;
                mCameraShake.X = (float)mRand.Next(-5, 5);
                mCameraShake.Y = (float)mRand.Next(-5, 5);
                mCameraShake *= mCameraShakeTimer / mTotalCameraShakeTime;
            }
        }
    }
}
