/*
 * Runs the game: it builds the window and audio, generates wall, corner, ball and gate textures in
 * code, loads the rest from content, and keeps the state of the current run. The static Game
 * property exposes the single instance, set in the constructor, so controllers and scenes call
 * back into it. Each Update disposes listeners when returning to the title screen, handles quit
 * and finish flags raised since the last frame, lets every ControlListener think, counts down
 * powerup timers and advances the Scene. Maps advance through LoadFirstLevel, LoadNextLevel and
 * OnLastMapFinished, with activeMapIndex at -1 meaning the menu background map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace ObmeVia
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class ObmeVia : Game
    {
        /// <summary>
        /// Entry of the map rotation read through GameConfig.mapRotation: Name is both the content
        /// asset under "Map\\" and the key for saved map records, and HasStorm turns on darkness
        /// when LoadNextLevel builds the scene.
        /// </summary>
        public struct MapData
        {
            private string name;
            private bool hasStorm;
            private string publicName;

            public string Name
            {
                get { return name; }
            }

            public bool HasStorm
            {
                get { return hasStorm; }
            }

            public string PublicName
            {
                get { return publicName; }
            }

            public MapData(string name, bool hasStorm, string publicName)
            {
                this.name = name;
                this.hasStorm = hasStorm;
                this.publicName = publicName;
            }
        };

        /// <summary>
        /// Each value is the slot in controllerButtons that holds that button's texture, so the 12
        /// values must stay in step with the array of length 12 that LoadContent fills.
        /// </summary>
        public enum ControllerButtonIds
        {
            A = 0,
            B = 1,
            X = 2,
            Y = 3,
            LB = 4,
            RB = 5,
            LT = 6,
            RT = 7,
            Start = 8,
            Back = 9,
            LStick = 10,
            RStick = 11
        };

        /// <summary>
        /// blockSize is the pixel width and height of every generated wall, corner and gate texture
        /// and of one maze cell; ballSize is the width and height of the generated ball texture.
        /// </summary>
        public const int blockSize = 36, ballSize = 32;

        /// <summary>
        /// Thickness in pixels of the black edge bands painted by CreateBlockTexture and
        /// CreateCornerTexture.
        /// </summary>
        private const int borderWidth = 3;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Scene gameScene;

        NetworkController networkController;

        //Textures
        Texture2D[,,,] blockTexture, cornerTexture;
        /// <summary>
        /// controllerButtons is sized to the twelve ControllerButtonIds; triangleTexture is created
        /// with its four entries in LoadContent.
        /// </summary>
        Texture2D[] triangleTexture, controllerButtons = new Texture2D[12];
        Texture2D ballTexture,
                    checkpointTexture,
                    checkpointTextureActive,
                    whitePixel,
                    iceNoise, iceMask, iceParticle,
                    fireMask, fireParticle,
                    highGravity, highGravityIcon,
                    lowGravity, lowGravityIcon,
                    iceOnBall, restartLevel, restartLevelIcon,
                    forceGravity, forceGravityIcon,
                    gateTexture, switchTexture,
                    rotateMap, rotateMapIcon,
                    reflect, reflectIcon,
                    reflectVisual, teleport,
                    teleportIcon, arrow;

        //Special Effect Variables
        Effect wallEffect, darknessEffect;

        //Audio Variables
        AudioEngine audioEngine;
        /// <summary>
        /// Each sound bank holds named cues whose wave data sits in the matching wave bank, so both
        /// banks of a group are created together in Initialize.
        /// </summary>
        SoundBank collisionSounds, weatherSounds, musicSounds, ingameSounds, menuSounds, powerupSounds;
        WaveBank collisionWaves, weatherWaves, musicWaves, ingameWaves, menuWaves, powerupWaves;
        /// <summary>
        /// The only cue kept alive; Update restarts it whenever it stops, which loops the music.
        /// </summary>
        Cue musicCue;
        /// <summary>
        /// Targets of the MusicVolume and SoundVolume setters.
        /// </summary>
        AudioCategory musicCategory, soundCategory;

        PlayerIndex activePlayerIndex;

        #region Public members

        public PlayerIndex ActivePlayerIndex
        {
            get { return activePlayerIndex; }
            set { activePlayerIndex = value; }
        }

        /// <summary>
        /// Update calls Think on the listeners and Draw draws them in list order; code that ends a
        /// screen clears this list before creating the next controller.
        /// </summary>
        public List<ControlListener> controlListeners = new List<ControlListener>();

        /// <summary>
        /// Pixel size of one maze cell, for the gates and powerups placed in it.
        /// </summary>
        public int CellSize
        {
            get { return blockSize; }
        }

        #region Texture Getters

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public Texture2D[] TriangleTexture
        {
            get { return triangleTexture; }
        }

        public Texture2D BallTexture
        {
            get { return ballTexture; }
        }

        public Texture2D CheckpointTexture
        {
            get { return checkpointTexture; }
        }

        public Texture2D CheckpointTextureActive
        {
            get { return checkpointTextureActive; }
        }

        public Texture2D WhitePixel
        {
            get { return whitePixel; }
        }

        public Texture2D IceNoise
        {
            get { return iceNoise; }
        }

        public Texture2D IceMask
        {
            get { return iceMask; }
        }

        public Texture2D IceParticle
        {
            get { return iceParticle; }
        }

        public Texture2D FireMask
        {
            get { return fireMask; }
        }

        public Texture2D FireParticle
        {
            get { return fireParticle; }
        }

        public Texture2D IceOnBall
        {
            get { return iceOnBall; }
        }

        public Texture2D GateTexture
        {
            get { return gateTexture; }
        }

        public Texture2D SwitchTexture
        {
            get { return switchTexture; }
        }

        public Texture2D[] ControllerButtons
        {
            get { return controllerButtons; }
        }

        public Texture2D HighGravity
        {
            get { return highGravity; }
        }

        public Texture2D HighGravityIcon
        {
            get { return highGravityIcon; }
        }

        public Texture2D LowGravity
        {
            get { return lowGravity; }
        }

        public Texture2D LowGravityIcon
        {
            get { return lowGravityIcon; }
        }

        public Texture2D RotateMap
        {
            get { return rotateMap; }
        }

        public Texture2D RotateMapIcon
        {
            get { return rotateMapIcon; }
        }

        public Texture2D Reflect
        {
            get { return reflect; }
        }

        public Texture2D ReflectIcon
        {
            get { return reflectIcon; }
        }

        public Texture2D Teleport
        {
            get { return teleport; }
        }

        public Texture2D TeleportIcon
        {
            get { return teleportIcon; }
        }

        public Texture2D RestartLevel
        {
            get { return restartLevel; }
        }

        public Texture2D RestartLevelIcon
        {
            get { return restartLevelIcon; }
        }

        public Texture2D ForceGravity
        {
            get { return forceGravity; }
        }

        public Texture2D ForceGravityIcon
        {
            get { return forceGravityIcon; }
        }

        public Texture2D ReflectVisual
        {
            get { return reflectVisual; }
        }

        public Texture2D Arrow
        {
            get { return arrow; }
        }

        public Effect WallEffect
        {
            get { return wallEffect; }
        }

        public Effect DarknessEffect
        {
            get { return darknessEffect; }
        }

        #endregion

        #region Audio Getters

        public AudioEngine AudioEngine
        {
            get { return audioEngine; }
        }

        /// <summary>
        /// Each cue getter asks its sound bank for the cue by name at every read, so a caller gets
        /// a new Cue instance to play and does not share it.
        /// </summary>
        public Cue WallCollisionCue
        {
            get { return collisionSounds.GetCue("Wall"); }
        }

        public Cue FireWallCollisionCue
        {
            get { return collisionSounds.GetCue("Flame"); }
        }

        public Cue IceCollisionCue
        {
            get { return collisionSounds.GetCue("Ice"); }
        }

        public Cue ThunderCue
        {
            get { return weatherSounds.GetCue("Thunder"); }
        }

        public Cue RainCue
        {
            get { return weatherSounds.GetCue("Rain"); }
        }

        public Cue BallResetCue
        {
            get { return ingameSounds.GetCue("BallReset"); }
        }

        public Cue FinishCue
        {
            get { return ingameSounds.GetCue("Finish"); }
        }

        public Cue OpenDoorCue
        {
            get { return ingameSounds.GetCue("OpenDoor"); }
        }

        public Cue ReflectCue
        {
            get { return ingameSounds.GetCue("Reflect"); }
        }

        public Cue MenuNavigateCue
        {
            get { return menuSounds.GetCue("MenuNavigate"); }
        }

        public Cue MenuSelectCue
        {
            get { return menuSounds.GetCue("MenuSelect"); }
        }

        public Cue NewRecordCue
        {
            get { return menuSounds.GetCue("NewRecord"); }
        }

        public Cue PowerupPickupCue
        {
            get { return powerupSounds.GetCue("PowerupPickup"); }
        }

        public Cue PowerupHighGravityCue
        {
            get { return powerupSounds.GetCue("PowerupHighGravity"); }
        }

        public Cue PowerupLowGravityCue
        {
            get { return powerupSounds.GetCue("PowerupLowGravity"); }
        }

        public Cue PowerupTeleportCue
        {
            get { return powerupSounds.GetCue("PowerupTeleport"); }
        }

        public Cue PowerupRotateMapCue
        {
            get { return powerupSounds.GetCue("PowerupRotateMap"); }
        }

        public Cue PowerupReflectCue
        {
            get { return powerupSounds.GetCue("PowerupReflect"); }
        }

        public Cue PowerupRestartLevelCue
        {
            get { return powerupSounds.GetCue("PowerupRestartLevel"); }
        }

        public Cue PowerupForceGravityCue
        {
            get { return powerupSounds.GetCue("PowerupForceGravity"); }
        }

        public Cue MusicCue
        {
            get { return musicCue; }
        }

        /// <summary>
        /// Write-only, on a 0 to 10 scale that is divided by 10 for XACT; a value of 7 sets the
        /// music category to 0.7.
        /// </summary>
        public int MusicVolume
        {
            set { musicCategory.SetVolume((float) value / 10); }
        }

        public int SoundVolume
        {
            set { soundCategory.SetVolume((float) value / 10); }
        }

        #endregion

        /// <summary>
        /// Returns the instance stored by the constructor; it is null until an ObmeVia has been
        /// constructed.
        /// </summary>
        public static ObmeVia Game
        {
            get { return instance; }
        }


        public NetworkController NetworkController
        {
            get { return networkController; }
        }

        public Settings PlayerSettings
        {
            get { return settings; }
        }

        public bool IsPaused
        {
            get { return paused; }
            set { paused = value; }
        }

        /// <summary>
        /// The run clock is kept in seconds as a float; this truncates it, so 83.9 seconds reads as
        /// 83.
        /// </summary>
        public int GameDuration
        {
            get { return (int)gameDuration; }
        }

        public int FinishDuration
        {
            get { return finishDuration; }
        }

        public int MapDuration
        {
            get { return (int)mapDuration; }
        }

        public Ball PlayerBall
        {
            get { return gameScene.PlayerBall; }
        }

        public int RecordMessageDuration
        {
            set { recordMessageDuration = value; }
        }

        public int ActiveMapIndex
        {
            get { return activeMapIndex; }
        }

        public int StartingMapIndex
        {
            get { return startingMap; }
        }

        /// <summary>
        /// True while the reflect timer, set in milliseconds by ReflectPowerups and counted down in
        /// Update, is above zero.
        /// </summary>
        public bool HasProtection
        {
            get { return reflectDuration > 0; }
        }

        public bool IsGravityForced
        {
            get { return forceGravityDuration > 0; }
        }

        public Color GravityForcerColor
        {
            get { return forcerColor; }
        }

        public NetworkGamer ControlledPlayer
        {
            get { return controlledGamer; }
            set { controlledGamer = value; }
        }

        public Powerup Inventory
        {
            get { return inventory; }
            set { inventory = value; }
        }

        /// <summary>
        /// On a widescreen adapter the aspect is fixed at 16:9; otherwise the current display
        /// mode's ratio is used, so the constructor gets 1280 for a 720-pixel-high buffer on
        /// widescreen.
        /// </summary>
        public float DisplayAspect
        {
            get {
                if (!GraphicsAdapter.DefaultAdapter.IsWideScreen)
                    return GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.AspectRatio;
                else
                    return 16f / 9f;
            }
        }

        public AvatarRenderer LocalAvatarRenderer
        {
            get { return localPlayerAvatarRenderer; }
        }

        public AvatarAnimation LocalAvatarAnimation
        {
            get { return localPlayerAvatarAnimation; }
        }

        #endregion

        Settings settings = new Settings();
        

        /// <summary>
        /// Fixed at true; it drives fullscreen, multisampling and whether the device-settings
        /// handler is attached.
        /// </summary>
        bool
            fullscreen = true;

        private static ObmeVia instance;

        private bool paused;
        /// <summary>
        /// Both clocks are in seconds and grow only while the scene reports IsThinked; mapDuration
        /// restarts at zero on each map load, gameDuration only in LoadFirstLevel.
        /// </summary>
        private float gameDuration, mapDuration;
        /// <summary>
        /// Set only for network races, from the truncated game clock in OnLastMapFinished.
        /// </summary>
        private int finishDuration; // Used to save the finish time after the last map for GameFinishedController
        /// <summary>
        /// Both are consumed by the next LoadNextLevel: saveRecord decides whether the map time is
        /// stored and restartMap keeps the same map index.
        /// </summary>
        private bool saveRecord, restartMap;
        /// <summary>
        /// Milliseconds left to show the new-record message; Draw counts it down.
        /// </summary>
        private int recordMessageDuration;
        private SpriteFont recordMessageFont;

        /// <summary>
        /// activeMapIndex is -1 on the menu map; LoadFirstLevel sets it one below the starting map
        /// so the increment in LoadNextLevel lands on the starting map.
        /// </summary>
        private int activeMapIndex, startingMap;
        /// <summary>
        /// Raised by OnFinishReached and QuitGame and acted on at the start of the next Update, so
        /// level changes and exit happen between frames.
        /// </summary>
        private bool finishReached, doQuit;

        //Powerup values
        private int reflectDuration;
        /// <summary>
        /// A one-frame request passed to Scene.Think and then cleared, even when the scene did not
        /// think that frame.
        /// </summary>
        private bool doTeleport;
        /// <summary>
        /// Passed to the scene only while forceGravityDuration, in milliseconds, is above zero.
        /// </summary>
        private float forceGravityAngle;
        private int forceGravityDuration;
        private Color forcerColor;
        /// <summary>
        /// Cleared by Update once controllingDuration, in milliseconds, is no longer positive.
        /// </summary>
        private NetworkGamer controlledGamer;
        private int controllingDuration;
        /// <summary>
        /// Cleared at the start of each run by LoadFirstLevel.
        /// </summary>
        private Powerup inventory;

        //Xbox Live values

        private AvatarRenderer localPlayerAvatarRenderer;
        private AvatarAnimation localPlayerAvatarAnimation;
        private AvatarDescription localPlayerAvatarDescription;
        /// <summary>
        /// Game time at which the current local avatar animation began; Update compares it with the
        /// animation length to know when to pick the next idle animation.
        /// </summary>
        private TimeSpan animationStartTime;
        private bool playingIdleAnim;
        /// <summary>
        /// Pool of idle presets from which ChangeLocalPlayerAvatarAnimation picks one at random.
        /// </summary>
        private AvatarAnimationPreset[] idleAnimations = new AvatarAnimationPreset[] { AvatarAnimationPreset.Stand0, AvatarAnimationPreset.Stand1,
                                                                                        AvatarAnimationPreset.Stand2, AvatarAnimationPreset.Stand3, AvatarAnimationPreset.Stand4, AvatarAnimationPreset.Stand5,
                                                                                        AvatarAnimationPreset.Stand6, AvatarAnimationPreset.Stand7 };
        private Random idleAnimRandom = new Random();
        /// <summary>
        /// Kept so code called outside Update, such as record saving and avatar animation changes,
        /// can read the current time.
        /// </summary>
        private GameTime currentGameTime;

        private bool returnToTitleScreen;

        public ObmeVia()
        {
            // Set before anything else so that components and controllers created later can reach
            // the game through ObmeVia.Game.
            instance = this;

            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            networkController = new NetworkController();

            // With a variable time step Update runs once per frame, and the timers subtract
            // whatever time actually elapsed.
            IsFixedTimeStep = false;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferHeight = 720;

            // The width follows the display aspect: 720 high at 16:9 gives Math.Round(1280.0) =
            // 1280.
            graphics.PreferredBackBufferWidth = (int)Math.Round(graphics.PreferredBackBufferHeight * DisplayAspect);

            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;

            graphics.IsFullScreen = fullscreen;
            graphics.PreferMultiSampling = fullscreen;
            graphics.SynchronizeWithVerticalRetrace = true;
            // Only in fullscreen is the handler attached that asks for four-sample multisampling
            // when the device is created.
            if (fullscreen)
                graphics.PreparingDeviceSettings += PreparingDeviceSettings;

            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Runs while the graphics device is being created and sets the multisample type and
        /// quality on its presentation parameters.
        /// </summary>
        private void PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs args)
        {
            args.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 1;
            args.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.FourSamples;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // In XNA the base call initializes the components and calls LoadContent, so the
            // textures exist before the audio banks, the Scene and the title screen are created
            // below.
            base.Initialize();

            audioEngine = new AudioEngine("Content\\Sound\\XACT_definition.xgs");
            collisionSounds = new SoundBank(audioEngine, "Content\\Sound\\CollisionSounds.xsb");
            collisionWaves = new WaveBank(audioEngine, "Content\\Sound\\CollisionWaves.xwb");
            weatherSounds = new SoundBank(audioEngine, "Content\\Sound\\WeatherSounds.xsb");
            weatherWaves = new WaveBank(audioEngine, "Content\\Sound\\WeatherWaves.xwb");
            musicSounds = new SoundBank(audioEngine, "Content\\Sound\\MusicSounds.xsb");
            musicWaves = new WaveBank(audioEngine, "Content\\Sound\\MusicWaves.xwb");
            ingameSounds = new SoundBank(audioEngine, "Content\\Sound\\IngameSounds.xsb");
            ingameWaves = new WaveBank(audioEngine, "Content\\Sound\\IngameWaves.xwb");
            menuSounds = new SoundBank(audioEngine, "Content\\Sound\\MenuSounds.xsb");
            menuWaves = new WaveBank(audioEngine, "Content\\Sound\\MenuWaves.xwb");
            powerupSounds = new SoundBank(audioEngine, "Content\\Sound\\PowerupSounds.xsb");
            powerupWaves = new WaveBank(audioEngine, "Content\\Sound\\PowerupWaves.xwb");

            // Music and the default sound category are fetched once; MusicVolume and SoundVolume
            // scale them.
            musicCue = musicSounds.GetCue("Music");
            musicCategory = audioEngine.GetCategory("Music");
            soundCategory = audioEngine.GetCategory("Default");

            // An empty scene exists before the first controller, so the Think loop in Update has a
            // scene to pass from the first frame.
            gameScene = new Scene();
            new TitleScreenController();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // A 1×1 white texture that drawing code can stretch and tint.
            whitePixel = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            whitePixel.SetData(new Color[] { Color.White });

            //Create block textures
            blockTexture = new Texture2D[2, 2, 2, 2];

            // The four low bits of i select the edges: 8 is left, 4 top, 2 right and 1 bottom, so
            // i = 10 (binary 1010) builds the texture with left and right edges.
            for (uint i = 0; i < 16; i++)
                CreateBlockTexture((i & 8) != 0, (i & 4) != 0, (i & 2) != 0, (i & 1) != 0);

            //Create corner block textures
            cornerTexture = new Texture2D[2, 2, 2, 2];

            // Same bit scheme for corners: 8 is left-top, 4 right-top, 2 right-bottom and 1
            // left-bottom.
            for (uint i = 0; i < 16; i++)
                CreateCornerTexture((i & 8) != 0, (i & 4) != 0, (i & 2) != 0, (i & 1) != 0);

            //Set the no-edges-texture to null
            cornerTexture[0, 0, 0, 0] = null;

            //Create the ball texture
            ballTexture = new Texture2D(GraphicsDevice, ballSize, ballSize, false, SurfaceFormat.Color);

            // Each pixel index maps to x = i % 32 and y = i / 32, and 15.5 is the exact middle of
            // a 32-pixel grid. Pixels within 14 of it are white, those up to 16 form a black
            // outline and the rest are transparent; pixel (15, 1) lies about 14.5 away and turns
            // black.
            Color[] ballData = new Color[ballSize * ballSize];
            for (int i = 0; i < ballData.Length; i++) {
                int x = i % ballSize;
                int y = i / ballSize;

                Vector2 pos = new Vector2(x, y);
                Vector2 center = new Vector2(15.5f, 15.5f);

                float dist = (pos - center).Length();

                if (dist <= 14)
                    ballData[i] = Color.White;
                else if ((dist <= 16)) //For anti-aliasing
                    ballData[i] = Color.Black;
                else //Everything else
                    ballData[i] = new Color(0, 0, 0, 0);
            }
            ballTexture.SetData(ballData);

            //Create gate texture
            gateTexture = new Texture2D(GraphicsDevice, blockSize, blockSize, false, SurfaceFormat.Color);

            // With 36-pixel cells and a padding of 9, rows 0–8 and 28–35 are transparent, rows 9
            // and 27 and columns 0 and 35 inside the band are black, and the rest is white, giving
            // a horizontal bar through the middle of the cell.
            Color[] gateData = new Color[blockSize * blockSize];
            int gatePadding = 9;

            for (int i = 0; i < gateData.Length; i++) {
                int x = i % blockSize;
                int y = i / blockSize;

                if (y < gatePadding || y > blockSize - gatePadding)
                    gateData[i] = Color.TransparentBlack;
                else if (y == gatePadding || y == (blockSize - gatePadding) || x == 0 || x == blockSize - 1)
                    gateData[i] = Color.Black;
                else
                    gateData[i] = Color.White;
            }
            gateTexture.SetData(gateData);

            //Load the textures
            triangleTexture = new Texture2D[4];
            // The four triangle textures are indexed 0 to 3 in the order loaded.
            triangleTexture[0] = Content.Load<Texture2D>("Texture\\Triangle0");
            triangleTexture[1] = Content.Load<Texture2D>("Texture\\Triangle1");
            triangleTexture[2] = Content.Load<Texture2D>("Texture\\Triangle2");
            triangleTexture[3] = Content.Load<Texture2D>("Texture\\Triangle3");

            checkpointTexture = Content.Load<Texture2D>("Texture\\Checkpoint");
            checkpointTextureActive = Content.Load<Texture2D>("Texture\\CheckpointActive");
            iceNoise = Content.Load<Texture2D>("Texture\\IceNoise");
            iceMask = Content.Load<Texture2D>("Texture\\IceMask");
            iceParticle = Content.Load<Texture2D>("Texture\\IceParticle");
            fireMask = Content.Load<Texture2D>("Texture\\FireMask");
            fireParticle = Content.Load<Texture2D>("Texture\\FireParticle");
            iceOnBall = Content.Load<Texture2D>("Texture\\IceOnBall");
            switchTexture = Content.Load<Texture2D>("Texture\\Switch");
            highGravity = Content.Load<Texture2D>("Texture\\HighGravity");
            highGravityIcon = Content.Load<Texture2D>("Texture\\HighGravity_Icon");
            lowGravity = Content.Load<Texture2D>("Texture\\LowGravity");
            lowGravityIcon = Content.Load<Texture2D>("Texture\\LowGravity_Icon");
            rotateMap = Content.Load<Texture2D>("Texture\\RotateMap");
            rotateMapIcon = Content.Load<Texture2D>("Texture\\RotateMap_Icon");
            reflect = Content.Load<Texture2D>("Texture\\Reflect");
            reflectIcon = Content.Load<Texture2D>("Texture\\Reflect_Icon");
            teleport = Content.Load<Texture2D>("Texture\\Teleport");
            teleportIcon = Content.Load<Texture2D>("Texture\\Teleport_Icon");
            restartLevel = Content.Load<Texture2D>("Texture\\RestartLevel");
            restartLevelIcon = Content.Load<Texture2D>("Texture\\RestartLevel_Icon");
            forceGravity = Content.Load<Texture2D>("Texture\\ForceGravity");
            forceGravityIcon = Content.Load<Texture2D>("Texture\\ForceGravity_Icon");
            reflectVisual = Content.Load<Texture2D>("Texture\\ReflectVisual");
            arrow = Content.Load<Texture2D>("Texture\\Arrow");

            //Load buttons
            controllerButtons[(int)ControllerButtonIds.A] = Content.Load<Texture2D>("Texture\\Controller\\a");
            controllerButtons[(int)ControllerButtonIds.B] = Content.Load<Texture2D>("Texture\\Controller\\b");
            controllerButtons[(int)ControllerButtonIds.X] = Content.Load<Texture2D>("Texture\\Controller\\x");
            controllerButtons[(int)ControllerButtonIds.Y] = Content.Load<Texture2D>("Texture\\Controller\\y");
            controllerButtons[(int)ControllerButtonIds.LB] = Content.Load<Texture2D>("Texture\\Controller\\lb");
            controllerButtons[(int)ControllerButtonIds.RB] = Content.Load<Texture2D>("Texture\\Controller\\rb");
            controllerButtons[(int)ControllerButtonIds.LT] = Content.Load<Texture2D>("Texture\\Controller\\lt");
            controllerButtons[(int)ControllerButtonIds.RT] = Content.Load<Texture2D>("Texture\\Controller\\rt");
            controllerButtons[(int)ControllerButtonIds.Start] = Content.Load<Texture2D>("Texture\\Controller\\start");
            controllerButtons[(int)ControllerButtonIds.Back] = Content.Load<Texture2D>("Texture\\Controller\\back");
            controllerButtons[(int)ControllerButtonIds.LStick] = Content.Load<Texture2D>("Texture\\Controller\\ls");
            controllerButtons[(int)ControllerButtonIds.RStick] = Content.Load<Texture2D>("Texture\\Controller\\rs");

            //Load effects
            wallEffect = Content.Load<Effect>("Effect\\WallEffects");
            darknessEffect = Content.Load<Effect>("Effect\\Darkness");

            //Load messages
            recordMessageFont = Content.Load<SpriteFont>("Font\\TitleFont");
        }

        /// <summary>
        /// Paints a white block and blackens the bands of the requested edges, then stores it at
        /// the index GetWallTexture reads. With 36-pixel blocks and a border of 3, top covers
        /// indices below 108 (rows 0–2), bottom covers indices from 1188 (rows 33–35), left covers
        /// columns with x ≤ 3 and right columns with x ≥ 33.
        /// </summary>
        private void CreateBlockTexture(bool left, bool top, bool right, bool bottom)
        {
            Texture2D blockTex = new Texture2D(GraphicsDevice, blockSize, blockSize, false, SurfaceFormat.Color);
            blockTexture[left ? 1 : 0, top ? 1 : 0, right ? 1 : 0, bottom ? 1 : 0] = blockTex;

            Color[] color = new Color[blockSize * blockSize];
            for (int i = 0; i < color.Length; i++)
            {
                color[i] = Color.White;

                if (left && i % blockSize <= borderWidth) color[i] = Color.Black;
                if (top && i < borderWidth * blockSize) color[i] = Color.Black;
                if (right && i % blockSize >= blockSize - borderWidth) color[i] = Color.Black;
                if (bottom && i >= blockSize * (blockSize - borderWidth)) color[i] = Color.Black;
            }
            blockTex.SetData(color);
        }

        /// <summary>
        /// Starts fully transparent and blackens only the small squares where a selected corner's
        /// column band and row band meet, such as columns x ≤ 3 in rows 0–2 for leftTop;
        /// GetCornerTexture reads the same index layout.
        /// </summary>
        private void CreateCornerTexture(bool leftTop, bool rightTop, bool rightBottom, bool leftBottom)
        {
            Texture2D blockTex = new Texture2D(GraphicsDevice, blockSize, blockSize, false, SurfaceFormat.Color);
            cornerTexture[leftTop ? 1 : 0, rightTop ? 1 : 0, rightBottom ? 1 : 0, leftBottom ? 1 : 0] = blockTex;

            Color[] color = new Color[blockSize * blockSize];
            for (int i = 0; i < color.Length; i++)
            {
                color[i] = Color.TransparentWhite;

                if (leftTop && i % blockSize <= borderWidth && i < borderWidth * blockSize) color[i] = Color.Black;
                if (rightTop && i % blockSize >= blockSize - borderWidth && i < borderWidth * blockSize) color[i] = Color.Black;
                if (rightBottom && i % blockSize >= blockSize - borderWidth && i >= (blockSize - borderWidth) * blockSize) color[i] = Color.Black;
                if (leftBottom && i % blockSize <= borderWidth && i >= (blockSize - borderWidth) * blockSize) color[i] = Color.Black;
            }
            blockTex.SetData(color);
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
            // When NetworkController.LocalPlayerOffline is null or ReturnToTitleScreen was
            // requested, all listeners other than TitleScreenController are disposed.
            if ((NetworkController.LocalPlayerOffline == null) || returnToTitleScreen)
            {
                int i = 0;
                // The index only moves past title-screen listeners, so the loop depends on Dispose
                // taking each other listener out of controlListeners.
                while (i < controlListeners.Count)
                {
                    if (controlListeners[i] is TitleScreenController)
                        i++;
                    else
                        controlListeners[i].Dispose();
                }
                // If no title screen listener remained, a new one is created.
                if (controlListeners.Count == 0)
                {
                    controlListeners.Clear();
                    new TitleScreenController();
                }
                // The request is cleared here so the teardown runs once per call to
                // ReturnToTitleScreen.
                returnToTitleScreen = false;
            }

            currentGameTime = gameTime;

            //Let the game react if the final point was reached
            if (doQuit)
            {
                // On quit the scene is disposed before Exit and the rest of the game update for
                // this frame is skipped.
                if (gameScene != null)
                {
                    gameScene.Dispose();
                    gameScene = null;
                }

                Exit();
            }
            else
            {
                if (finishReached)
                {
                    // The map change happens here, between frames, rather than inside whatever
                    // code called OnFinishReached; after DoRestartLevel this reloads the same map
                    // without saving a record.
                    LoadNextLevel(saveRecord);

                    finishReached = false;
                }

                //Let the gamer respond to the current contents of the screen
                try
                {
                    // A copy: a listener may dispose itself or start another while thinking; one
                    // that has left the list meanwhile does not think.
                    if (gameScene != null)
                        foreach (ControlListener l in controlListeners.ToArray())
                            if (controlListeners.Contains(l))
                                l.Think(gameScene, gameTime);
                }
                catch (Exception e)
                {
                    // A listener that throws only has its message written to the console, and
                    // listeners after it in the array skip thinking for this frame.
                    System.Console.WriteLine(e.Message);
                }

                //Run the applet's deltas
                if (gameScene != null)
                {
                    // In a network session the timers keep running even when the game is paused.
                    if (!paused || networkController.IsActive)
                    {
                        if (gameScene.IsThinked)
                        {
                            // The run and map clocks use real elapsed time in seconds; 16 ms adds
                            // 0.016.
                            gameDuration += (float)gameTime.ElapsedRealTime.TotalMilliseconds / 1000.0f;
                            mapDuration += (float)gameTime.ElapsedRealTime.TotalMilliseconds / 1000.0f;
                        }
                        // Powerup timers are in milliseconds and lose the whole milliseconds of
                        // each frame; they can drop below zero, which the checks treat like zero.
                        if (reflectDuration > 0)
                            reflectDuration -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;

                        if (controllingDuration > 0)
                            controllingDuration -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                        // Checked every frame, so the gamer chosen by ControlGamer is released as
                        // soon as its duration has run out.
                        if (controllingDuration <= 0)
                            controlledGamer = null;

                        if (forceGravityDuration > 0)
                            forceGravityDuration -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                    }
                }

                //Run the game's deltas
                if (gameScene != null)
                    if (!paused|| networkController.IsActive)
                        gameScene.Think(gameTime, doTeleport, forceGravityDuration > 0, forceGravityAngle);
                // Cleared after the scene call, so a teleport request lasts one frame and is
                // dropped if the scene did not think.
                doTeleport = false;

                //Loop music
                if (!musicCue.IsPlaying)
                    musicCue.Play();

                #region Controlled Network Gamer Controls

                // While a target gamer is held in a network session, the current scene rotation is
                // sent to control that gamer each frame.
                if (gameScene != null && controlledGamer != null && networkController.IsActive)
                {
                    networkController.ControlGamer(gameScene.SceneRotation, controlledGamer);
                }

                #endregion

                //Update XNA-internal services
                audioEngine.Update();
                // XACT and the network session need these calls each frame; ThinkXNA makes the
                // same two calls for code running outside this loop.
                networkController.Update();
            }

            //Live Avatar Handling
            if (localPlayerAvatarRenderer != null && localPlayerAvatarRenderer.IsLoaded)
            {
                // Once the current animation has played its full length since animationStartTime,
                // a new idle animation is chosen at random.
                if (gameTime.TotalGameTime - animationStartTime >= localPlayerAvatarAnimation.Length)
                {
                    ChangeLocalPlayerAvatarAnimation();
                }
                // Always update, to make sure traversal weight blends smoothly.
                localPlayerAvatarAnimation.Update(gameTime.ElapsedGameTime, false);
            }

            if (NetworkController.IsActive)
            {
                networkController.AnimateAvatars(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The scene is drawn first, so the record message and the listeners appear over it.
            DrawScene(gameTime);

            // Record message
            if (recordMessageDuration > 0)
                recordMessageDuration -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Counted down in Draw, so the message stays up for its duration in frame time even
            // when the game is paused.
            if (recordMessageDuration > 0)
            {
                string recordMessage = "New map record!";
                PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
                Vector2 messageLength = recordMessageFont.MeasureString(recordMessage);
                // Centred horizontally 140 pixels from the top; on a 1280-wide buffer a 400-pixel
                // message starts at x = 440.
                Vector2 messagePosition = new Vector2(pp.BackBufferWidth / 2 - messageLength.X / 2, 140);

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                spriteBatch.DrawString(recordMessageFont, recordMessage, messagePosition, Color.Yellow);
                this.spriteBatch.End();
            }

            // Draw ctrl listeners
            foreach (ControlListener controlListener in controlListeners)
                controlListener.Draw(gameTime);

            base.Draw(gameTime);
        }

        private void DrawScene(GameTime gameTime)
        {
            if (gameScene != null)
                gameScene.Draw(GraphicsDevice, gameTime);
        }

        /// <summary>
        /// Only the base layout texture is filled; ContentManager caches loads by asset name, so
        /// reloading a map reuses its texture.
        /// </summary>
        public Maze.MazeLayout GetMazeLayout(String name)
        {
            Maze.MazeLayout l = new Maze.MazeLayout();
            l.baseLayout = Content.Load<Texture2D>("Map\\" + name);
            return l;
        }

        public void AddDebugStringLine(String line)
        {
        }

        private void DrawDebugText()
        {
        }

        public void LoadFirstLevel()
        {
            LoadFirstLevel(0);
        }

        /// <summary>
        /// Resets the run clock, inventory and pending teleport, then sets the index one below the
        /// first map; with firstMapIndex 0 the index becomes -1 and LoadNextLevel moves it to 0
        /// without saving a record.
        /// </summary>
        public void LoadFirstLevel(int firstMapIndex)
        {
            if (!NetworkController.IsActive)
            {
                ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.Clap);
            }

            gameDuration = 0;
            inventory = null;
            doTeleport = false;
            startingMap = firstMapIndex;
            activeMapIndex = firstMapIndex - 1;

            LoadNextLevel(false);
        }

        /// <summary>
        /// Advances to the next map or, past the end of the race or rotation, ends the run through
        /// OnLastMapFinished.
        /// </summary>
        public void LoadNextLevel(bool saveRecord)
        {
            // Save map record
            if (saveRecord && activeMapIndex > -1)
                settings.AddMapRecord(GameConfig.mapRotation[activeMapIndex].Name,
                                        (int)mapDuration,
                                        currentGameTime);

            mapDuration = 0;

            // A restart keeps the same index, and the flag is cleared so only one reload repeats
            // the map.
            if (!restartMap)
                activeMapIndex++;
            restartMap = false;

            // Outside a network session, the presence value depends on progress: 20 or more maps
            // past the starting map, an index below 9, or anything else.
            if (!networkController.IsActive)
            {
                if ((activeMapIndex - Game.StartingMapIndex) >= 20)
                    Game.NetworkController.SetPresence((GamerPresenceMode)32, 0);
                else if (activeMapIndex < 9)
                    Game.NetworkController.SetPresence((GamerPresenceMode)16, 0);
                else
                    Game.NetworkController.SetPresence((GamerPresenceMode)1, 0);
            }

            // A separate presence value is set for the last two maps: with 10 maps in the rotation
            // that is indices 8 and 9, and with a race starting at 2 over 5 maps it is indices 5
            // and 6.
            if ((networkController.IsActive && activeMapIndex > networkController.RaceStartMap + networkController.RaceLength - 3)
                || (activeMapIndex > GameConfig.mapRotation.Length - 3))
                Game.NetworkController.SetPresence((GamerPresenceMode)40, 0);

            // The run ends once the index reaches the race end or the rotation length; a race
            // starting at 2 over 5 maps ends when the index reaches 7, and no new scene is built.
            if ((networkController.IsActive && activeMapIndex >= networkController.RaceStartMap + networkController.RaceLength)
                || (activeMapIndex >= GameConfig.mapRotation.Length))
            {
                OnLastMapFinished();
                return;
            }

            // The old scene is disposed before it is replaced, so only one scene holds resources
            // at a time.
            if (gameScene != null) gameScene.Dispose();
            gameScene = new Scene();

            bool darkness = GameConfig.mapRotation[activeMapIndex].HasStorm;
            // A network session can force darkness on every map, whatever its HasStorm setting.
            if(networkController.IsActive && networkController.ForceDarkness)
                darkness = true;

            gameScene.Load(GetMazeLayout(GameConfig.mapRotation[activeMapIndex].Name), darkness);
        }

        public void QuitGame()
        {
            doQuit = true;
        }

        public void OnFinishReached(bool saveRecord)
        {
            finishReached = true;
            this.saveRecord = saveRecord;
        }

        public Texture2D GetWallTexture(bool left, bool top, bool right, bool bottom)
        {
            return blockTexture[left?1:0, top?1:0, right?1:0, bottom?1:0];
        }

        public Texture2D GetCornerTexture(bool leftTop, bool rightTop, bool rightBottom, bool leftBottom)
        {
            return cornerTexture[leftTop?1:0, rightTop?1:0, rightBottom?1:0, leftBottom?1:0];
        }

        public void LoadMenuMap()
        {
            // Returns early when the menu map is already active, so calling it twice does not
            // rebuild the scene.
            if (activeMapIndex == -1) return;

            // Setting the index to -1 marks the menu map, which DoRestartLevel and record saving
            // check for.
            activeMapIndex = -1;
            if (gameScene != null) gameScene.Dispose();
            gameScene = new Scene();
            gameScene.Load(GetMazeLayout("menuBackground"), false);

            // The menu scene starts from the configured rotation instead of the scene's default.
            gameScene.SceneRotation = GameConfig.menuMapStartRotation;
        }

        public void OnLastMapFinished()
        {
            // Back to menu map
            if ((gameScene != null) && (activeMapIndex > -1))
            {
                gameScene.Dispose();
                gameScene = null;

                LoadMenuMap();
            }

            if (networkController.IsActive)
            {
                // In a race the truncated run time is sent to the session and kept for
                // FinishDuration before the lobby takes over.
                networkController.SendFinishTime((int)gameDuration);
                finishDuration = (int)gameDuration;

                // Clearing the list first means only the new controller takes part in the next
                // Update and Draw.
                controlListeners.Clear();
                new LobbyController(null);
            }
            else
            {
                controlListeners.Clear();
                new GameFinishedController();
            }
        }

        /// <summary>
        /// Formats whole seconds as hh:mm:ss with leading zeros; 3725 gives 1 hour, 2 minutes and 5
        /// seconds, so "01:02:05". Hours above 99 simply print more digits.
        /// </summary>
        public static string ConvertTimeToString(int seconds)
        {
            int hours = seconds / 3600,
                    minutes = (seconds / 60) % 60,
                    remaining = seconds % 60;

            string text = "";
            if (hours < 10) text += 0;
            text += hours;
            text += ":";
            if (minutes < 10) text += 0;
            text += minutes;
            text += ":";
            if (remaining < 10) text += 0;
            text += remaining;

            return text;
        }

        /// <summary>
        /// This and RotateScene forward to the current scene and need one to be loaded.
        /// </summary>
        public void ModifySceneGravity(float modifier, int duration)
        {
            gameScene.ModifyGravity(modifier, duration);
        }

        public void RotateScene(float modifier, int duration)
        {
            gameScene.RotateScene(modifier, duration);
        }

        /// <summary>
        /// Starts the protection window in milliseconds; HasProtection stays true until Update has
        /// counted it down to zero.
        /// </summary>
        public void ReflectPowerups(int duration)
        {
            reflectDuration = duration;
        }

        /// <summary>
        /// Only raises the flag; the teleport is carried out by the next Scene.Think.
        /// </summary>
        public void TeleportBall()
        {
            doTeleport = true;
        }

        public void DoRestartLevel()
        {
            // Ignored on the menu map; otherwise the next Update reloads the same map without
            // saving a record.
            if (activeMapIndex == -1) return;
            restartMap = true;
            OnFinishReached(false);
        }

        /// <summary>
        /// The target stays controlled for duration milliseconds, after which Update clears it.
        /// </summary>
        public void ControlGamer(int duration, NetworkGamer target)
        {
            controllingDuration = duration;
            controlledGamer = target;
        }

        /// <summary>
        /// Forced gravity ends any control of another gamer at once, so the two effects do not run
        /// together.
        /// </summary>
        public void OnForceGravity(int duration)
        {
            forceGravityDuration = duration;
            // Disable control
            controllingDuration = 0;
            controlledGamer = null;
        }

        /// <summary>
        /// The angle takes effect only while the force-gravity timer from OnForceGravity is
        /// running; the colour is exposed through GravityForcerColor.
        /// </summary>
        public void ForceGravityAngle(float angle, Color forcerColor)
        {
            forceGravityAngle = angle;
            this.forcerColor = forcerColor;
        }

        public void ResetMapTimes()
        {
            settings.ResetMapTimes();
        }

        /// <summary>
        /// Lets code that blocks outside Update keep the audio engine and network session serviced.
        /// </summary>
        public void ThinkXNA()
        {
            audioEngine.Update();
            networkController.Update();
        }

        public void AddTeleportEffect(Vector2 position)
        {
            if (gameScene != null)
                gameScene.AddTeleportEffect(position);
        }

        /// <summary>
        /// Maps a Scene powerup id to a new powerup object only to play its sound; ids not listed
        /// play nothing.
        /// </summary>
        public void PlayPowerupSound(int powerupID)
        {
            Powerup p = null;
            switch(powerupID)
            {
                case Scene.PowerupHighGravity: p = new HighGravity();
                    break;
                case Scene.PowerupLowGravity: p = new LowGravity();
                    break;
                case Scene.PowerupRotateMap: p = new RotateMap();
                    break;
                case Scene.PowerupReflect: p = new Reflect();
                    break;
                case Scene.PowerupTeleport: p = new Teleport();
                    break;
                case Scene.PowerupRestartLevel: p = new RestartLevel();
                    break;
                case Scene.PowerupForceGravity: p = new ForceGravity();
                    break;
            }

            if (p != null)
                p.PlaySound();
        }

        #region Xbox Live Methods

        /// <summary>
        /// Needs NetworkController.LocalPlayerOffline to be set, since its avatar description is
        /// read directly.
        /// </summary>
        public void InitializeLocalPlayerAnimationRender()
        {
            localPlayerAvatarDescription = NetworkController.LocalPlayerOffline.Avatar;
            localPlayerAvatarRenderer = new AvatarRenderer(localPlayerAvatarDescription, true);
        }

        /// <summary>
        /// Picks a random idle preset and sets playingIdleAnim, which the overload requires before
        /// it changes anything.
        /// </summary>
        public void ChangeLocalPlayerAvatarAnimation()
        {
            playingIdleAnim = true;
            ChangeLocalPlayerAvatarAnimation(idleAnimations[idleAnimRandom.Next(idleAnimations.Length)]);
            playingIdleAnim = true;
        }

        /// <summary>
        /// Does nothing unless playingIdleAnim is set, and clears it after starting the new
        /// animation. For female avatars the male presets listed are swapped for female ones, and
        /// the start time is taken from the last Update's game time.
        /// </summary>
        public void ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset animation)
        {
            if (playingIdleAnim)
            {
                // Female avatars use the female variants of the male animations.
                if (localPlayerAvatarDescription.BodyType == AvatarBodyType.Female)
                {
                    switch (animation)
                    {
                        case AvatarAnimationPreset.MaleAngry: animation = AvatarAnimationPreset.FemaleAngry; break;
                        case AvatarAnimationPreset.MaleConfused: animation = AvatarAnimationPreset.FemaleConfused; break;
                        case AvatarAnimationPreset.MaleCry: animation = AvatarAnimationPreset.FemaleCry; break;
                        case AvatarAnimationPreset.MaleIdleCheckHand: animation = AvatarAnimationPreset.FemaleIdleCheckNails; break;
                        case AvatarAnimationPreset.MaleIdleLookAround: animation = AvatarAnimationPreset.FemaleIdleLookAround; break;
                        case AvatarAnimationPreset.MaleIdleShiftWeight: animation = AvatarAnimationPreset.FemaleIdleShiftWeight; break;
                        case AvatarAnimationPreset.MaleIdleStretch: animation = AvatarAnimationPreset.FemaleIdleFixShoe; break;
                        case AvatarAnimationPreset.MaleLaugh: animation = AvatarAnimationPreset.FemaleLaugh; break;
                        case AvatarAnimationPreset.MaleSurprised: animation = AvatarAnimationPreset.FemaleShocked; break;
                        case AvatarAnimationPreset.MaleYawn: animation = AvatarAnimationPreset.FemaleYawn; break;
                    }
                }

                localPlayerAvatarAnimation = new AvatarAnimation(animation);
                animationStartTime = currentGameTime.TotalGameTime;
                playingIdleAnim = false;

                // In a network session the chosen preset is also sent, so other players can show
                // the same animation.
                if (NetworkController.IsActive)
                {
                    networkController.SendAvatarAnim(animation);
                }

            }

        }

        // Draws the specified player avatar into the screen corner that belongs to the player index.
        public void DrawAvatar(AvatarRenderer renderer, IList<Matrix> bones, AvatarExpression expression, int playerIndex)
        {
            // Compute a custom viewport for drawing the avatar
            Viewport originalViewport = GraphicsDevice.Viewport;
            Viewport avatarViewport = new Viewport();
            avatarViewport.MinDepth = 0;
            avatarViewport.MaxDepth = 1;
            avatarViewport.Width = 200;
            avatarViewport.Height = 200;
            switch (playerIndex)
            {
                case 0: avatarViewport.X = 0;
                    avatarViewport.Y = 0;
                    break;
                case 1: avatarViewport.X = GraphicsDevice.PresentationParameters.BackBufferWidth - avatarViewport.Width;
                    avatarViewport.Y = 0;
                    break;
                case 2: avatarViewport.X = 0;
                    avatarViewport.Y = 700 - avatarViewport.Height;
                    break;
                case 3: avatarViewport.X = GraphicsDevice.PresentationParameters.BackBufferWidth - avatarViewport.Width;
                    avatarViewport.Y = 700 - avatarViewport.Height;
                    break;
                default: avatarViewport.X = 0;
                    avatarViewport.Y = 0;
                    break;
            }

            GraphicsDevice.Viewport = avatarViewport;

            // Set the avatar camera to look toward the front of the face.
            renderer.World = Matrix.Identity;
            renderer.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), avatarViewport.AspectRatio, 0.01f, 200);
            renderer.View = Matrix.CreateLookAt(new Vector3(0, 1, -3), new Vector3(0, 1, 0), Vector3.Up);
            renderer.LightDirection = Vector3.Normalize(new Vector3(-1, -1, 1));

            renderer.Draw(bones, expression);

            GraphicsDevice.Viewport = originalViewport;
        }

        #endregion

        /// <summary>
        /// Forwards to the current scene, which must be loaded.
        /// </summary>
        public bool IsMapPositionEmpty(ref Vector2 position)
        {
            return gameScene.IsMapPositionEmpty(ref position);
        }

        public void ReturnToTitleScreen()
        {
            // Only raises a flag; listeners are disposed at the start of the next Update.
            returnToTitleScreen = true;
        }
    }
}
