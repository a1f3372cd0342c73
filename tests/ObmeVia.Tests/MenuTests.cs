/*
 * Drives the game through its menus with GameRun key presses and checks which controller is on top
 * of controlListeners by reading GameRun.Screen. Every test starts from GameRun.ToTitle or
 * GameRun.ToMainMenu because all of them share the one GameRun.Game instance. A test that changes
 * the game's lifecycle puts back the fields it touched in a finally block. Private fields are read
 * and written by name through GameRun.Get and GameRun.Set, so renaming them in the game breaks
 * these tests at run time rather than at compile time.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace ObmeVia.Tests
{
    /// <summary>
    /// The menu jobs: title screen, main menu, options, how to play, buy, return to the game
    /// library, single player; driven with the gamepad stand-in's keys.
    /// </summary>
    public class MenuTests
    {
        [Fact]
        public void StartOnTheTitleScreenOpensTheMainMenuOverTheTurningMenuMap()
        {
            GameRun.ToTitle();
            Assert.Equal("TitleScreenController", GameRun.Screen);
            // On the title screen the test expects ActiveMapIndex to be -1, even though the menu
            // map is already turning behind it.
            Assert.Equal(-1, GameRun.Game.ActiveMapIndex);

            Scene scene = GameRun.Get<Scene>(GameRun.Game, "gameScene");
            // The rotation is sampled before the press so the later comparison shows the scene
            // kept turning after the main menu opened.
            float rotation = scene.SceneRotation;
            GameRun.Press(GameRun.Start);

            Assert.Equal("MainMenuController", GameRun.Screen);
            Assert.True(scene.SceneRotation > rotation);
            // Opening the main menu must also have started the local avatar's animation and the
            // music cue.
            Assert.NotNull(GameRun.Game.LocalAvatarAnimation);
            Assert.True(GameRun.Game.MusicCue.IsPlaying);
        }

        [Fact]
        public void MainMenuMovesDownAndSelectsOptions()
        {
            GameRun.ToMainMenu();
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.Down);
            // Two presses down from item 0 land on index 2. activeMenuItem is read by name from
            // the top listener as an object and converted before it is compared.
            Assert.Equal(2, Convert.ToInt32(GameRun.Get<object>(GameRun.Game.controlListeners[0], "activeMenuItem")));

            GameRun.Press(GameRun.A);
            Assert.Equal("OptionsMenuController", GameRun.Screen);
        }

        [Fact]
        public void OptionsChangeWithTheShouldersAndBSavesNothingInTrial()
        {
            GameRun.ToMainMenu();
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.A);
            // The Settings object is held by reference, so later reads see the changes made by the
            // options screen.
            Settings settings = GameRun.Game.PlayerSettings;
            int volume = settings.EffectVolume;

            // LB lowers the effect volume by exactly one, and the RB press after it raises it
            // back.
            GameRun.Press(GameRun.LB);
            Assert.Equal(volume - 1, settings.EffectVolume);
            GameRun.Press(GameRun.RB);
            Assert.Equal(volume, settings.EffectVolume);
            // Three presses down move from the volume row to the rotation-inversion row, where RB
            // sets the flag and LB clears it.
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.RB);
            Assert.True(settings.RotationInverted);
            GameRun.Press(GameRun.LB);
            Assert.False(settings.RotationInverted);

            GameRun.Press(GameRun.B);
            Assert.Equal("MainMenuController", GameRun.Screen);
            Assert.True(Guide.IsTrialMode);
            // In trial mode, leaving Options with B must not write settings.dat under DataHome.
            Assert.False(File.Exists(Path.Combine(GameRun.DataHome, "ObmeVia", "settings.dat")));
        }

        [Fact]
        public void HowToPlayShowsAndBGoesBack()
        {
            GameRun.ToMainMenu();
            // Three presses down select index 3, which opens how to play.
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.A);
            Assert.Equal("HowToPlayController", GameRun.Screen);

            GameRun.Press(GameRun.B);
            Assert.Equal("MainMenuController", GameRun.Screen);
        }

        [Fact]
        public void BuyIsTheLastItemInTrialAndBuysNothing()
        {
            GameRun.ToMainMenu();
            // Console output is captured because the purchase offer shows up only as a printed
            // line that mentions Marketplace.
            StringWriter console = new StringWriter();
            TextWriter output = Console.Out;
            Console.SetOut(console);
            try
            {
                // Up from the first item wraps to the last one: Buy, in trial. A held opens it once.
                GameRun.Press(GameRun.Up);
                GameRun.Press(GameRun.A, 5);
            }
            finally
            {
                // Restoring Console.Out in finally keeps later output on the real console even if
                // a press throws.
                Console.SetOut(output);
            }

            // Exactly one matching line shows that holding A did not open the offer again. Trial
            // mode still being on shows nothing was bought.
            Assert.Single(console.ToString().Split('\n'), line => line.Contains("Marketplace"));
            Assert.True(Guide.IsTrialMode);
            Assert.Equal("MainMenuController", GameRun.Screen);
        }

        [Fact]
        public void ReturnToGameLibraryEndsThePhysicsAndExits()
        {
            GameRun.ToMainMenu();
            Scene scene = GameRun.Get<Scene>(GameRun.Game, "gameScene");
            // The thread is fetched while gameScene still exists, since the menu action nulls that
            // field and the thread is needed afterwards.
            System.Threading.Thread physics = GameRun.Get<System.Threading.Thread>(scene, "physicsThread");
            // A background thread: even a window closed without this menu leaves no process behind.
            Assert.True(physics.IsBackground);

            try
            {
                // Two presses up from the first item wrap past Buy to the return-to-library item.
                GameRun.Press(GameRun.Up);
                GameRun.Press(GameRun.Up);
                GameRun.Press(GameRun.A);

                Assert.Null(GameRun.Get<Scene>(GameRun.Game, "gameScene"));
                // The physics thread must already have ended when the press returns, not merely
                // have been told to stop.
                Assert.False(physics.IsAlive);
                Assert.True(GameRun.Get<bool>(GameRun.Game, "_shouldExit"));
            }
            finally
            {
                // The tests share this game: it goes on from the title screen.
                GameRun.Set(GameRun.Game, "doQuit", false);
                GameRun.Set(GameRun.Game, "_shouldExit", false);
                GameRun.Set(GameRun.Game, "_suppressDraw", false);
                // The exit flags are cleared and the menu map reloaded so the game keeps running
                // for the tests that follow.
                GameRun.Set(GameRun.Game, "activeMapIndex", 0);
                GameRun.Game.LoadMenuMap();
            }
        }

        [Fact]
        public void ReturnToTitleScreenKeepsOnlyTheTitleScreen()
        {
            GameRun.ToTitle();
            TitleScreenController title = (TitleScreenController)GameRun.Game.controlListeners[0];
            // These unreferenced controllers are built only for their effect on the listener
            // stack, which ReturnToTitleScreen must undo.
            new MenuController();
            new MenuController();

            GameRun.Game.ReturnToTitleScreen();
            // The check waits one frame, so the removal must have taken effect within that frame.
            GameRun.Step();
            Assert.Single(GameRun.Game.controlListeners);
            // The surviving listener must be the same title instance, not a new one.
            Assert.Same(title, GameRun.Game.controlListeners[0]);
        }

        [Fact]
        public void SinglePlayerOpensTheLevelSelect()
        {
            GameRun.ToMainMenu();
            // A pressed on the first main-menu item, with no movement, opens single player.
            GameRun.Press(GameRun.A);
            Assert.Equal("SinglePlayerMenuController", GameRun.Screen);
        }
    }
}
