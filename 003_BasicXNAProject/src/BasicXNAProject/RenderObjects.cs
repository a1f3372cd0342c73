/*
 * Loads the program's fonts, shaders, textures, sphere model and sound effects through the game's
 * content manager on a separate thread and keeps them in public fields for other code to read.
 * StartLoad creates the thread, which runs LoadSequence. LoadSequence loads textures, then the
 * first shaders and all sounds, then fonts, then the sphere textures, the model and the remaining
 * shaders. It then calls the game's LoadContentComplete, clears the thread field and disposes a
 * progress timer. Each field stays null until its load step has run, so readers can only rely on
 * the assets after LoadContentComplete has been called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Threading;

namespace BasicXNAProject
{
    public class RenderObjects
    {
        public SpriteFont mFont;
        public SpriteFont mFontJapanese;

        public Effect mEffectRipple;
        public Effect mEffectBloomCombine;
        public Effect mEffectFade;

        public Texture2D mSmallGlow; // A small glow that gets placed where the people would be
        public Texture2D mSmallRipple;
        public Texture2D mSmallShockwave;

        public Effect mGaussianBlurShader;
        public Effect mBloomShader;
        public Effect mMedianCut;

        /// <summary>
        /// Set by StartLoad before the thread starts and set back to null by LoadSequence when
        /// loading ends; the Exiting handler uses a non-null value to tell that loading is still
        /// running.
        /// </summary>
        private Thread mLoadingThread;

        /// <summary>
        /// Supplies the Content manager used for every load and is told through LoadContentComplete
        /// when loading has finished.
        /// </summary>
        private Game1 mGame;

        // Xbox Controller indicators
        public Texture2D mXboxButtonX;
        public Texture2D mXboxButtonY;
        public Texture2D mXboxButtonA;
        public Texture2D mXboxButtonB;
        public Texture2D mXboxButtonBack;
        public Texture2D mXboxButtonStart;
        public Texture2D mXboxDPad;
        public Texture2D mXboxButtonLShoulder;
        public Texture2D mXboxButtonRShoulder;

        /// <summary>
        /// Indexed in parallel with mSphereMap: entry i of each array belongs to the same scene,
        /// and entries 5 to 7 reuse the texture at index 0.
        /// </summary>
        public Texture2D[] mSphereAnim;
        public Texture2D[] mSphereMap; // Animated textures
        public Effect mTexturedModel;
        public Model mSphereModel;   // The Model of the sphere
       
        // Sound Effects
        public SoundEffect mDayTrafficLoop;
        public SoundEffect mDayTrafficLoopBusy;
        public SoundEffect mTrafficWithHorn;
        public SoundEffect mTrafficCity;
        public SoundEffect mBird10;
        public SoundEffect mBird8;
        public SoundEffect mBird6;
        public SoundEffect mBird2;
        public SoundEffect mBirds3;
        public SoundEffect mBirds4;
        public SoundEffect mBirds5;
        public SoundEffect mBirds6;
        public SoundEffect mTwit7;
        public SoundEffect mTwit11;
        public SoundEffect mTwit14;
        public SoundEffect mTwit16;
        public SoundEffect mCityCrowdLoop;
        public SoundEffect mTalkingSpot1;
        public SoundEffect mTalkingSpot2;
        public SoundEffect mTalkingSpot3;
        public SoundEffect mRoadWorks;
        public SoundEffect mTrainLong;
        public SoundEffect mTrainLong2;
        public SoundEffect mTrainLoopLong;
        public SoundEffect mSiren;
        public SoundEffect mSiren2;
        public SoundEffect mNightLoopQuiet2;
        public SoundEffect mWaterNightLoopQuiet;
        public SoundEffect mWaterLoopQuiet;



        /// <summary>
        /// Only stores the game; nothing is loaded until StartLoad is called.
        /// </summary>
        public RenderObjects(Game1 lGame)
        {
            mGame = lGame;
        }

        public void Preload()
        {
        }

        /// <summary>
        /// Returns at once while loading goes on concurrently, so callers must not read the asset
        /// fields until LoadContentComplete has been called.
        /// </summary>
        public void StartLoad()
        {
            Console.Out.WriteLine("Starting load thread");
            // The field is assigned before Start, which LoadSequence relies on when it reads
            // mLoadingThread on its first line; a new Thread is a foreground thread by default.
            mLoadingThread = new Thread(LoadSequence);
            mLoadingThread.Start();
            
            // If the game exits while loading is still running, the loader turns background.
            // LoadSequence nulls mLoadingThread when it finishes, so a completed load is left
            // alone; the field is read once, as the loader may null it meanwhile.
            mGame.Exiting += delegate(Object sender, ExitingEventArgs e)
            {
                Thread lLoadingThread = mLoadingThread;
                if (lLoadingThread != null) lLoadingThread.IsBackground = true;
            };
        }

        /// <summary>
        /// State object handed to the progress timer; counter counts the ticks so far.
        /// </summary>
        class ThreadTimer
        {
            public int counter;
            public System.Threading.Timer tmr;
        }
        /// <summary>
        /// Runs on a timer thread every 100 ms while loading and logs the elapsed time as ticks
        /// times 100: after the third tick it prints 300ms.
        /// </summary>
        private void LoadThreadTick(Object state)
        {
            ThreadTimer ourState = (ThreadTimer)state;
            ourState.counter++;
            Console.Out.WriteLine("Loading thread has taken " + (ourState.counter * 100).ToString() + "ms");
        }

        // All of the loading to be done in a seperate thread
        public void LoadSequence()
        {
            // Reads mLoadingThread, so LoadSequence has to be started through StartLoad; called on
            // its own, the field would be null here and the call would throw.
            mLoadingThread.SetProcessorAffinity(5);
   
            ThreadTimer threadState = new ThreadTimer();
            TimerCallback tCallBack = new TimerCallback(LoadThreadTick);
            // Due time and period are both 100 ms, so the first log line appears 100 ms after
            // loading starts and one follows every 100 ms until the timer is disposed.
            System.Threading.Timer tmr = new System.Threading.Timer(tCallBack, threadState, 100, 100);
            threadState.tmr = tmr;


            // LoadEffects also loads every sound effect, so after these three calls only the
            // sphere assets and the remaining shaders are missing.
            LoadTextures();
            LoadEffects();
            LoadFonts();


            // Both arrays are created here, so they are null until the loader reaches this point.
            mSphereMap = new Texture2D[8];
            mSphereAnim = new Texture2D[8];

            mSphereMap[0] = mGame.Content.Load<Texture2D>("SphereTex//samplephotographer - Akihabara");
            mSphereMap[1] = mGame.Content.Load<Texture2D>("SphereTex//samplephotographer - AutumnLeavesInShiba Park");
            mSphereMap[2] = mGame.Content.Load<Texture2D>("SphereTex//samplephotographer - Mei-dai Square");
            mSphereMap[3] = mGame.Content.Load<Texture2D>("SphereTex//samplephotographer - Shinobazu Pond");
            mSphereMap[4] = mGame.Content.Load<Texture2D>("SphereTex//samplephotographer - Rice Fields of Japan");
            mSphereMap[5] = mGame.Content.Load<Texture2D>("SphereTex//samplephotographer - Chinese New Year");
            mSphereMap[6] = mGame.Content.Load<Texture2D>("SphereTex//samplephotographer - Platform End");
            mSphereMap[7] = mGame.Content.Load<Texture2D>("SphereTex//samplephotographer - Yanaka Cemetery");

            mSphereAnim[0] = mGame.Content.Load<Texture2D>("SphereTex//Anim_Akihabara");
            mSphereAnim[1] = mGame.Content.Load<Texture2D>("SphereTex//Anim_AutumnLeavesInShiba Park");
            mSphereAnim[2] = mGame.Content.Load<Texture2D>("SphereTex//Anim_Mei-dai Square");
            mSphereAnim[3] = mGame.Content.Load<Texture2D>("SphereTex//Anim_Shinobazu Pond");
            mSphereAnim[4] = mGame.Content.Load<Texture2D>("SphereTex//Anim_Rice Fields of Japan");
            // These are assignments of the same Texture2D reference, so indexes 0, 5, 6 and 7 all
            // point at one object.
            mSphereAnim[5] = mSphereAnim[0];
            mSphereAnim[6] = mSphereAnim[0];
            mSphereAnim[7] = mSphereAnim[0];

            mTexturedModel = mGame.Content.Load<Effect>("Effects//TexturedModel");
            mSphereModel = mGame.Content.Load<Model>("High_PanoSphere");

            mGaussianBlurShader = mGame.Content.Load<Effect>("Effects//GaussianBlur");
            mBloomShader = mGame.Content.Load<Effect>("Effects//BloomShader");
            mMedianCut = mGame.Content.Load<Effect>("Effects//Mediancut");
            mEffectBloomCombine = mGame.Content.Load<Effect>("Effects//BloomCombine");

            // Runs on the loading thread, and only after every asset field has been assigned.
            mGame.LoadContentComplete();
            // Clearing the field tells the Exiting handler that loading has finished, so it leaves
            // the thread alone.
            mLoadingThread = null;
            // Disposing the timer stops the progress log lines.
            tmr.Dispose();
            threadState.tmr.Dispose();
        }

        /// <summary>
        /// Loads two shaders and every sound effect. The other shaders are loaded later in
        /// LoadSequence, so code must not expect them to be set when this method returns.
        /// </summary>
        public void LoadEffects()
        {
            Console.Out.WriteLine("Loading effects");
            mEffectRipple = mGame.Content.Load<Effect>("Effects//RippleShader");
            mEffectFade = mGame.Content.Load<Effect>("Effects//FadeInOut");

            // Sound effects
            mDayTrafficLoop = mGame.Content.Load<SoundEffect>("SFX//Day_Traffic_Loop");
            mDayTrafficLoopBusy = mGame.Content.Load<SoundEffect>("SFX//Day_Traffic_Busy");
            mTrafficWithHorn = mGame.Content.Load<SoundEffect>("SFX//road_traffic_with_horn");
            mTrafficCity = mGame.Content.Load<SoundEffect>("SFX//traffic_city");
            mBird10 = mGame.Content.Load<SoundEffect>("SFX//Bird10");
            mBird8 = mGame.Content.Load<SoundEffect>("SFX//Bird8");
            mBird6 = mGame.Content.Load<SoundEffect>("SFX//Bird6");
            mBird2 = mGame.Content.Load<SoundEffect>("SFX//Bird2");
            mBirds3 = mGame.Content.Load<SoundEffect>("SFX//birds3");
            mBirds4 = mGame.Content.Load<SoundEffect>("SFX//birds4");
            mBirds5 = mGame.Content.Load<SoundEffect>("SFX//birds5");
            mBirds6 = mGame.Content.Load<SoundEffect>("SFX//birds6");
            mTwit7 = mGame.Content.Load<SoundEffect>("SFX//Twitt007");
            mTwit11 = mGame.Content.Load<SoundEffect>("SFX//Twitt011");
            mTwit14 = mGame.Content.Load<SoundEffect>("SFX//Twitt014");
            mTwit16 = mGame.Content.Load<SoundEffect>("SFX//Twitt016");
            mCityCrowdLoop = mGame.Content.Load<SoundEffect>("SFX//Quiet_Crowd_Loop");
            mTalkingSpot1 = mGame.Content.Load<SoundEffect>("SFX//Talking1");
            mTalkingSpot2 = mGame.Content.Load<SoundEffect>("SFX//Talking2");
            mTalkingSpot3 = mGame.Content.Load<SoundEffect>("SFX//Talking3");
            mRoadWorks = mGame.Content.Load<SoundEffect>("SFX//RoadWorks");
            mTrainLong = mGame.Content.Load<SoundEffect>("SFX//trainlong");
            mTrainLong2 = mGame.Content.Load<SoundEffect>("SFX//trainlong2");
            mTrainLoopLong = mGame.Content.Load<SoundEffect>("SFX//trainlooplong");
            mSiren = mGame.Content.Load<SoundEffect>("SFX//siren");
            mSiren2 = mGame.Content.Load<SoundEffect>("SFX//siren2");
            mNightLoopQuiet2 = mGame.Content.Load<SoundEffect>("SFX//Night_Loop_Quiet2");
            mWaterNightLoopQuiet = mGame.Content.Load<SoundEffect>("SFX//Night_Loop_Water_Quiet");
            mWaterLoopQuiet = mGame.Content.Load<SoundEffect>("SFX//Water_Loop_Quiet");
        }

        /// <summary>
        /// Loads the controller button icons and the three small effect textures into their fields;
        /// LoadSequence runs it first.
        /// </summary>
        public void LoadTextures()
        {
            Console.Out.WriteLine("Loading textures");
            // Load each of the buttons on an Xbox controller
            mXboxButtonX = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonX");
            mXboxButtonY = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonY");
            mXboxButtonA = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonA");
            mXboxButtonB = mGame.Content.Load<Texture2D>("Textures//xboxControllerButtonB");
            mXboxButtonBack = mGame.Content.Load<Texture2D>("Textures//xboxControllerBack");
            mXboxButtonStart = mGame.Content.Load<Texture2D>("Textures//xboxControllerStart");
            mXboxDPad = mGame.Content.Load<Texture2D>("Textures//xboxControllerDPad");
            mXboxButtonLShoulder = mGame.Content.Load<Texture2D>("Textures//xboxControllerLeftShoulder");
            mXboxButtonRShoulder = mGame.Content.Load<Texture2D>("Textures//xboxControllerRightShoulder");

            // Load our glow image
            mSmallGlow = mGame.Content.Load<Texture2D>("Effects//SmallGlow");
            mSmallRipple = mGame.Content.Load<Texture2D>("Effects//Ripple_Normal");
            mSmallShockwave = mGame.Content.Load<Texture2D>("Effects//Shockwave_Normal");
        }

        /// <summary>
        /// Loads the two sprite fonts; LoadSequence runs it after textures and effects.
        /// </summary>
        public void LoadFonts()
        {
            Console.Out.WriteLine("Loading fonts");
            // Load our font
            mFont = mGame.Content.Load<SpriteFont>("Fonts//gameFont");
            mFontJapanese = mGame.Content.Load<SpriteFont>("Fonts//JapaneseFont");
        }

        
       
    }
}
