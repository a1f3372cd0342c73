/*
 * Drives the scene viewer from its start through keyboard keys, and checks that it does each of
 * these: scene choice, ambience, slideshow, particles, static bursts, button info, the quit
 * prompt, the marketplace and the trial limit. Each test starts its own game through GameRun,
 * which also supplies key presses, timed updates, drawn frames and reflection reads of private
 * fields such as mPictureIndex. Scenes are compared by the name GameRun.Scene returns.
 * EffectTypeNone is what it reports before a scene is chosen and after the trial ends.
 */
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BasicXNAProject;
using XNACommon;

namespace BasicXNAProject.Tests
{
    /// <summary>
    /// One test for each thing the program does, each from its start, on keyboard input through the controller.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void SceneButtonsFadeToTheirScenes()
        {
            Game1 game = GameRun.Start();
            // Pressing A only starts the fade to black, so the scene name is still EffectTypeNone
            // right after the press.
            GameRun.Press(game, Keys.A);
            Menu menu = GameRun.Get<Menu>(game, "mMenu");
            Assert.True(menu.mFadingToBlack);
            Assert.Equal("EffectTypeNone", GameRun.Scene(game));
            // This run of updates must outlast the fade, and only then is Hell the scene.
            GameRun.Update(game, 100, 22);
            Assert.Equal("EffectTypeHell", GameRun.Scene(game));

            // Each ChooseScene is checked at once, so one scene can be left for another without
            // returning to the menu.
            GameRun.ChooseScene(game, Keys.Z);
            Assert.Equal("EffectTypeSpookyForest", GameRun.Scene(game));
            GameRun.ChooseScene(game, Keys.X);
            Assert.Equal("EffectTypeHauntedHouse", GameRun.Scene(game));

            // In a trial the ghost ship is locked: Y fires the static burst instead.
            GameRun.ChooseScene(game, Keys.S);
            Assert.Equal("EffectTypeHauntedHouse", GameRun.Scene(game));
            // A display time above zero is how the burst shows, while the scene name stays the
            // haunted house.
            Assert.True(game.mrStaticDisplayTime > 0.0f);
        }

        [Fact]
        public void GhostShipOpensInTheFullVersion()
        {
            Game1 game = GameRun.Start();
            // The full version is simulated only inside the try. The finally puts trial mode back
            // even when the assert fails, because the other tests expect it.
            Guide.SimulateTrialMode = false;
            try
            {
                GameRun.ChooseScene(game, Keys.S);
                Assert.Equal("EffectTypeGhostShip", GameRun.Scene(game));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void SceneAmbiencePlaysItsSounds()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Z);
            AutoplayManager autoplay = GameRun.Get<AutoplayManager>(game, "mAutoplayManager");
            // The active autoplay list is read live, so the loop below sees sounds as they start
            // and stop.
            IList active = GameRun.Get<IList>(autoplay, "mActiveAutoplays");
            // The forest's rain loop always plays; the rain, wind, howls and thunder come at random.
            bool randomPlayed = false;
            // At most 300 updates of 16 are tried, and the loop stops at the first non-looping
            // sound found playing. A random sound only has to start once within that window.
            for (int i = 0; i < 300 && !randomPlayed; i++)
            {
                GameRun.Update(game, 16);
                foreach (Autoplay sound in active)
                {
                    randomPlayed |= !sound.mAutoPlaySetting.mLoops && sound.mEffectInstance.State == SoundState.Playing;
                }
            }
            Assert.True(randomPlayed);
            // The looping sound is found among the active autoplays by its SoundEffect, and it
            // must still be playing after the loop.
            Assert.Contains(active.Cast<Autoplay>(), sound => sound.mAutoPlaySetting.mSoundEffect == game.mRenderObjects.mSpookyLoop2 && sound.mEffectInstance.State == SoundState.Playing);
        }

        [Fact]
        public void SlideshowMovesOnEveryFifteenSeconds()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.A);
            // Hell has four pictures: the fourth change wraps back to the first.
            foreach (int index in new[] { 1, 2, 3, 0 })
            {
                int previous = GameRun.Get<int>(game, "mPictureIndex");
                // The loop leaves the timer within the 0.5 margin of the change time, so the index
                // must still be the old one and the next 500 step must cross it. Starting from
                // picture 0, the expected indices run 1, 2, 3, then 0, and each time the previous
                // index must equal the one held before the change.
                while (game.mPictureTimer + 0.5f <= game.mPictureChangeTime)
                {
                    GameRun.Update(game, 500);
                }
                Assert.Equal(previous, GameRun.Get<int>(game, "mPictureIndex"));
                GameRun.Update(game, 500);
                Assert.Equal(index, GameRun.Get<int>(game, "mPictureIndex"));
                Assert.Equal(previous, GameRun.Get<int>(game, "mPreviousPictureIndex"));
            }
            // No assert follows; the two frames only have to draw after the wrap.
            GameRun.Frames(game, 2);
        }

        [Fact]
        public void ScenesSpawnParticlesAndRippleTheScene()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.X);
            // Choosing the haunted house by itself is enough to put particles in both the plain
            // and the normal-map systems.
            Assert.True(game.mParticleSystem.mnActiveParticles > 0);
            Assert.True(game.mNormalParticleSystem.mnActiveParticles > 0);
            GameRun.Frames(game, 2);
            // The ripple pass read back the normals target: cleared to a flat normal under the glows.
            Texture2D normals = GameRun.Get<Texture2D>(game, "mRippleNormalTex");
            // Color(0.5, 0.5, 1.0) encodes the normal (0, 0, 1) as n * 0.5 + 0.5. Finding it
            // anywhere shows the target was cleared flat and read back, since the glows cover only
            // part of it.
            Color[] texels = new Color[normals.Width * normals.Height];
            normals.GetData(texels);
            Assert.Contains(new Color(0.5f, 0.5f, 1.0f), texels);
        }

        [Fact]
        public void StaticBurstsComeByThemselvesAndOnTheRightBumper()
        {
            Game1 game = GameRun.Start();
            // The first automatic burst comes with the first frame and is over within 0.75 s.
            GameRun.Frames(game, 1);
            // The 800 drawn after the first frame outlasts the 0.75 s burst, so the display time
            // must be back at zero before E is tried.
            GameRun.Draw(game, 800);
            Assert.False(game.mrStaticDisplayTime > 0.0f);
            // E is held for exactly one frame and then released, so it cannot also fire on later
            // frames.
            GameRun.Hold(Keys.E);
            GameRun.Frames(game, 1);
            GameRun.Release(Keys.E);
            Assert.True(game.mrStaticDisplayTime > 0.0f);

            // The next automatic one comes 22.5 to 25 s after the first.
            GameRun.Frames(game, 1);
            GameRun.Draw(game, 800);
            // Each step draws 500, so lSteps * 0.5 turns the count back into seconds. At most 60
            // steps (30 s) are tried before the range assert reports the result.
            int lSteps = 0;
            while (!(game.mrStaticDisplayTime > 0.0f) && lSteps < 60)
            {
                GameRun.Draw(game, 500);
                lSteps++;
            }
            Assert.InRange(lSteps * 0.5f, 20.5f, 25.0f);
        }

        [Fact]
        public void LeftBumperSpaceAndQToggleTheButtonInfo()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.A);
            // Button info is on when a scene opens; Space turns it off and Q turns it on again,
            // each with a single press.
            Assert.True(GameRun.Get<bool>(game, "mButtonInfoActive"));
            GameRun.Press(game, Keys.Space);
            Assert.False(GameRun.Get<bool>(game, "mButtonInfoActive"));
            GameRun.Press(game, Keys.Q);
            Assert.True(GameRun.Get<bool>(game, "mButtonInfoActive"));
        }

        [Fact]
        public void BackAsksBeforeQuitting()
        {
            Game1 game = GameRun.Start();
            // F1 opens the quit message box. Right then Enter picks the second button and keeps
            // the game running, while a bare Enter on the next box exits. The two short updates
            // let the game act on each answer before the asserts.
            GameRun.Press(game, Keys.F1);
            Assert.True(Guide.IsVisible);
            GameRun.Press(game, Keys.Right);
            GameRun.Press(game, Keys.Enter);
            GameRun.Update(game, 16, 2);
            Assert.False(Guide.IsVisible);
            Assert.False(GameRun.Exiting(game));

            GameRun.Press(game, Keys.F1);
            GameRun.Press(game, Keys.Enter);
            GameRun.Update(game, 16, 2);
            Assert.True(GameRun.Exiting(game));
        }

        [Fact]
        public void StartInTrialOpensTheMarketplaceAndBuysNothing()
        {
            Game1 game = GameRun.Start();
            // GameRun.Console captures what is written during the press. The marketplace text
            // shows the offer was made, and trial mode staying on shows nothing was bought.
            string output = GameRun.Console(() => GameRun.Press(game, Keys.Escape));
            Assert.Contains("Marketplace for One", output);
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void TrialEndsAfterFourMinutes()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.A);
            // Hell is still showing after the first run of updates. The further ten pass the
            // four-minute limit, which sets mTimedout, clears the scene and leaves later scene
            // keys ignored.
            GameRun.Update(game, 999, 230);
            GameRun.Frames(game, 1);
            Assert.Equal("EffectTypeHell", GameRun.Scene(game));
            GameRun.Update(game, 999, 10);
            GameRun.Frames(game, 1);
            Assert.True(GameRun.Get<bool>(game, "mTimedout"));
            Assert.Equal("EffectTypeNone", GameRun.Scene(game));
            GameRun.ChooseScene(game, Keys.X);
            Assert.Equal("EffectTypeNone", GameRun.Scene(game));
        }
    }
}
