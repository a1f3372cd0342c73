/*
 * Drives the sphere-panorama viewer from its start through keyboard keys. It covers D-pad scenes,
 * held diagonals for the locked scenes, the panorama textures, placed ambient sounds, camera
 * control and idle drift, the per-scene bloom cut, button info, the Back and Start purchase flows,
 * the trial limit and the bloom debug keys. Most tests act through GameRun in whole updates and
 * frames, and three helpers reach further in by reflection. MoveCamera writes an analog value into
 * the controller's current-frame data and calls the private UpdateCamera. DrawAndRead calls Draw
 * and reads the back buffer without presenting, and Camera returns the render properties holding
 * the camera.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNACommon;
using ANALOG = XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs;

namespace BasicXNAProject.Tests
{
    /// <summary>
    /// One test for each thing the program does, each from its start, on keyboard input through the controller.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Draw and UpdateCamera are non-public on Game1, so the lookups need NonPublic along with
        /// Instance.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Sets a stick or trigger of pad 0 as the controller read it this frame, then moves the camera.
        /// </summary>
        static void MoveCamera(Game1 game, ANALOG input, float value)
        {
            // Pad 0's entry in the controller's this-frame array is written in place, at the
            // analog enum cast to int. UpdateCamera is then called directly with a 0.016 s step,
            // so the camera moves once on the written value.
            object[] thisFrame = GameRun.Get<object[]>(game.mInputController, "mPlayerInputDataThisFrame");
            ((XNAInputController.XNAInputData)thisFrame[0]).mAnalogValues[(int)input] = value;
            typeof(Game1).GetMethod("UpdateCamera", Members).Invoke(game, new object[] { 0.016f });
        }

        /// <summary>
        /// Draws one frame into the back buffer, without presenting it, and reads one pixel.
        /// </summary>
        static Color DrawAndRead(Game1 game, int x, int y)
        {
            // Draw is invoked with a fresh GameTime and the frame is never presented, so
            // GetBackBufferData reads this frame's pixel. The one-pixel rectangle at (x, y) fills
            // pixel[0].
            typeof(Game1).GetMethod("Draw", Members).Invoke(game, new object[] { new GameTime() });
            Color[] pixel = new Color[1];
            game.GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        static XNARenderProperties Camera(Game1 game) => GameRun.Get<XNARenderProperties>(game, "mRenderProperties");

        [Fact]
        public void DpadChoosesTheOpenScenes()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            Assert.Equal("EffectTypeAkihabara", GameRun.Scene(game));
            GameRun.ChooseScene(game, Keys.Up);
            Assert.Equal("EffectTypeShibaPark", GameRun.Scene(game));
            GameRun.ChooseScene(game, Keys.Down);
            Assert.Equal("EffectTypeMeiDaiSquare", GameRun.Scene(game));
            GameRun.ChooseScene(game, Keys.Left);
            Assert.Equal("EffectTypeShinobazuPond", GameRun.Scene(game));
        }

        [Fact]
        public void HeldDiagonalsChooseTheLockedScenesInTheFullVersion()
        {
            Game1 game = GameRun.Start();
            // The first direction is held across ChooseScene and released after it, so the game
            // sees both at once. In the trial the pair falls back to the second key's scene, which
            // is Right's Akihabara.
            GameRun.Hold(Keys.Up);
            GameRun.ChooseScene(game, Keys.Right);
            GameRun.Release(Keys.Up);
            // Locked in the trial: the diagonal counts as a single press.
            Assert.Equal("EffectTypeAkihabara", GameRun.Scene(game));

            Guide.SimulateTrialMode = false;
            try
            {
                // Each tuple is the held key, the pressed key and the expected scene. The held key
                // is released before the assert, so the next diagonal starts with no keys down.
                foreach ((Keys, Keys, string) diagonal in new[] { (Keys.Down, Keys.Left, "EffectTypeRiceFields"),
                    (Keys.Down, Keys.Right, "EffectTypeNewYear"), (Keys.Up, Keys.Left, "EffectTypeTrains"), (Keys.Up, Keys.Right, "EffectTypeCemetary") })
                {
                    GameRun.Hold(diagonal.Item1);
                    GameRun.ChooseScene(game, diagonal.Item2);
                    GameRun.Release(diagonal.Item1);
                    Assert.Equal(diagonal.Item3, GameRun.Scene(game));
                }
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void TheScenesPanoramaIsDrawnInsideTheSphere()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Up);
            GameRun.Frames(game, 1);
            // After Up, index 1 of both sphere arrays must be bound to the model effect's xTexture
            // and xAnimTexture. Assert.Same demands the very same texture objects.
            Assert.Same(game.mRenderObjects.mSphereMap[1], game.mRenderObjects.mTexturedModel.Parameters["xTexture"].GetValueTexture2D());
            Assert.Same(game.mRenderObjects.mSphereAnim[1], game.mRenderObjects.mTexturedModel.Parameters["xAnimTexture"].GetValueTexture2D());
            // The panorama (a white placeholder) fills the view: the sphere lies within the far plane.
            ResolveTexture2D scene = GameRun.Get<ResolveTexture2D>(game, "mResolveTex");
            Color[] texels = new Color[scene.Width * scene.Height];
            scene.GetData(texels);
            Assert.Equal(Color.White, texels[0]);
            Assert.Equal(Color.White, texels[texels.Length - 1]);
        }

        [Fact]
        public void AmbientSoundsArePlacedAroundTheListener()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            AutoplayManager autoplay = GameRun.Get<AutoplayManager>(game, "mAutoplayManager");
            Autoplay crowd = GameRun.Get<IList>(autoplay, "mActiveAutoplays").Cast<Autoplay>().Single(sound => sound.mAutoPlaySetting.mSoundEffect == game.mRenderObjects.mCityCrowdLoop);
            // Akihabara places its crowd loop at (1, 0, -1), and the crowd's emitter uses the
            // manager's own listener rather than one of its own.
            Assert.Equal(new Vector3(1.0f, 0.0f, -1.0f), crowd.mEmitter.Position);
            Assert.Same(autoplay.mListener, crowd.mListener);

            // After a stick move, the listener's Forward must exactly equal the normalized target
            // minus position, so it follows the camera in that same update.
            MoveCamera(game, ANALOG.LEFT_ANALOG_X, 1.0f);
            Vector3 view = Vector3.Normalize(Camera(game).mCurrCameraTarget - Camera(game).mCurrCameraPos);
            Assert.Equal(view, autoplay.mListener.Forward);
        }

        [Fact]
        public void SticksLookAroundTriggersZoomAndIdleDrifts()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            Vector3 ahead = Camera(game).mCurrCameraTarget;
            // Each axis is reset to 0 before the next is tried, so each assert sees one input
            // alone. Left-stick X lowers the target's X, left-stick Y raises its Y, and the right
            // trigger narrows the field of view below 60.
            MoveCamera(game, ANALOG.LEFT_ANALOG_X, 1.0f);
            Assert.True(Camera(game).mCurrCameraTarget.X < ahead.X);
            MoveCamera(game, ANALOG.LEFT_ANALOG_X, 0.0f);
            MoveCamera(game, ANALOG.LEFT_ANALOG_Y, 1.0f);
            Assert.True(Camera(game).mCurrCameraTarget.Y > ahead.Y);
            MoveCamera(game, ANALOG.LEFT_ANALOG_Y, 0.0f);
            MoveCamera(game, ANALOG.RIGHT_TRIGGER, 1.0f);
            Assert.True(Camera(game).mFov < 60.0f);
            MoveCamera(game, ANALOG.RIGHT_TRIGGER, 0.0f);

            // Ten seconds without input, then the camera moves by itself.
            GameRun.Update(game, 500, 21);
            Vector3 idle = Camera(game).mCurrCameraTarget;
            float idleFov = Camera(game).mFov;
            GameRun.Update(game, 500, 4);
            Assert.True(Camera(game).mCurrCameraTarget != idle || Camera(game).mFov != idleFov);
        }

        [Fact]
        public void BloomCutsAtTheScenesThreshold()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            GameRun.Frames(game, 1);
            // The cut value is read after a drawn frame because each scene sets its own threshold:
            // 0.675 for Akihabara and 0.62 for Shinobazu Pond.
            Assert.Equal(0.675f, game.mBloomAndBlur.mrMedianCutValue);
            GameRun.ChooseScene(game, Keys.Left);
            GameRun.Frames(game, 1);
            Assert.Equal(0.62f, game.mBloomAndBlur.mrMedianCutValue);
        }

        [Fact]
        public void LeftBumperSpaceAndQToggleTheButtonInfo()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            // Three frames give the label time to grow. Index 0, the chosen scene's label, is
            // above zero, while index 1 stays at zero.
            GameRun.Frames(game, 3);
            // The chosen scene's label grows.
            Assert.True(game.mTextStringSize[0] > 0.0f);
            Assert.Equal(0.0f, game.mTextStringSize[1]);
            Assert.True(GameRun.Get<bool>(game, "mButtonInfoActive"));
            GameRun.Press(game, Keys.Space);
            Assert.False(GameRun.Get<bool>(game, "mButtonInfoActive"));
            GameRun.Press(game, Keys.Q);
            Assert.True(GameRun.Get<bool>(game, "mButtonInfoActive"));
        }

        [Fact]
        public void BackInTrialOffersThePurchase()
        {
            Game1 game = GameRun.Start();
            GameRun.Press(game, Keys.F1);
            Assert.True(Guide.IsVisible);
            // In the trial, Enter on the Back box offers the purchase instead of quitting. The
            // output shows the marketplace, the box closes, the game keeps running and trial mode
            // stays on. On a second box, Right then Enter takes the other button and exits.
            string output = GameRun.Console(() =>
            {
                GameRun.Press(game, Keys.Enter);
                GameRun.Update(game, 16, 3);
            });
            Assert.Contains("Marketplace for One", output);
            Assert.False(Guide.IsVisible);
            Assert.False(GameRun.Exiting(game));
            Assert.True(Guide.IsTrialMode);

            GameRun.Press(game, Keys.F1);
            GameRun.Press(game, Keys.Right);
            GameRun.Press(game, Keys.Enter);
            GameRun.Update(game, 16, 2);
            Assert.True(GameRun.Exiting(game));
        }

        [Fact]
        public void BackInTheFullVersionAsksBeforeQuitting()
        {
            Game1 game = GameRun.Start();
            // Outside the trial the same Back box quits on Enter. The finally restores trial mode
            // for the other tests.
            Guide.SimulateTrialMode = false;
            try
            {
                GameRun.Press(game, Keys.F1);
                GameRun.Press(game, Keys.Enter);
                GameRun.Update(game, 16, 2);
                Assert.True(GameRun.Exiting(game));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void StartInTrialOpensTheMarketplaceAndBuysNothing()
        {
            Game1 game = GameRun.Start();
            string output = GameRun.Console(() => GameRun.Press(game, Keys.Escape));
            Assert.Contains("Marketplace for One", output);
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void TrialEndsAfterFourMinutes()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            GameRun.Update(game, 999, 230);
            GameRun.Frames(game, 1);
            // mSphereIndex is 0 while Akihabara shows before the limit and -1 once mTimedout is
            // set. After that, Up chooses nothing.
            Assert.Equal(0, GameRun.Get<int>(game, "mSphereIndex"));
            GameRun.Update(game, 999, 10);
            GameRun.Frames(game, 1);
            Assert.True(GameRun.Get<bool>(game, "mTimedout"));
            Assert.Equal(-1, GameRun.Get<int>(game, "mSphereIndex"));
            GameRun.ChooseScene(game, Keys.Up);
            Assert.Equal("EffectTypeNone", GameRun.Scene(game));
        }

        [Fact]
        public void FunctionKeysShowTheBloomStages()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            // The plain pixel at (100, 300) is taken with no key held. Each of F3 to F9, held
            // alone, must draw a different color there, and each is released before the next key
            // is tried.
            Color plain = DrawAndRead(game, 100, 300);
            foreach (Keys key in new[] { Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9 })
            {
                GameRun.Hold(key);
                Assert.NotEqual(plain, DrawAndRead(game, 100, 300));
                GameRun.Release(key);
            }
        }
    }
}
