/*
 * Plays the single game that GameRun keeps: tests reach screens with key presses, step frames and
 * check state through public members or private fields read by reflection. Since one game runs for
 * all tests, records, settings and inventory carry over between them. For that reason a test first
 * adds a record for the map before its level, and it sets back what it changed in finally blocks.
 * The ball is often placed directly on a tile centre from Maps.Tile (36 px tiles, centre at +18)
 * so a pickup or finish happens in a few frames.
 */
using System;
using System.IO;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace ObmeVia.Tests
{
    /// <summary>
    /// The single-player jobs: play from the level select to the last map, with records and
    /// settings; driven with the gamepad stand-in's keys, with the ball placed where a job needs it.
    /// </summary>
    public class GameplayTests
    {
        /// <summary>
        /// A default GameTime, passed to AddMapRecord where the time of play doesn't matter to the
        /// test.
        /// </summary>
        static readonly GameTime noTime = new GameTime();

        [Fact]
        public void LevelSelectOpensALevelOnlyAfterARecordAndStartsThere()
        {
            // With no records, only the first level is open, so Down leaves the selection at 0.
            GameRun.Game.PlayerSettings.ResetMapTimes();
            GameRun.ToMainMenu();
            GameRun.Press(GameRun.A);
            object menu = GameRun.Game.controlListeners[0];
            GameRun.Press(GameRun.Down);
            Assert.Equal(0, GameRun.Get<int>(menu, "selectedLevel"));

            // A record for level01 opens the next level, so the same Down now moves the selection
            // to 1.
            GameRun.Game.PlayerSettings.AddMapRecord("level01", 100, noTime);
            GameRun.Press(GameRun.Down);
            Assert.Equal(1, GameRun.Get<int>(menu, "selectedLevel"));

            GameRun.Press(GameRun.A);
            Assert.Equal("GameplayController", GameRun.Screen);
            Assert.Equal(1, GameRun.Game.ActiveMapIndex);
        }

        [Fact]
        public void LeftStickTurnsTheMazeAndGravityWithSensitivityAndInversion()
        {
            Scene scene = GameRun.StartLevel(0);
            Settings settings = GameRun.Game.PlayerSettings;
            // Sensitivity 10 and inversion are set so the expected turn below differs from the
            // defaults in both size and sign.
            settings.ControllerSensitivity = 10;
            settings.RotationInverted = true;
            try
            {
                float rotation = scene.SceneRotation;
                GameRun.Hold(GameRun.Right, true);
                // Ten steps of 16 ms hold the stick right for 160 ms.
                GameRun.Step(10);
                GameRun.Hold(GameRun.Right, false);
                GameRun.Step();

                // Full deflection turns 1 rad per 500 ms, times 1.5 at sensitivity 10, inverted.
                Assert.Equal(rotation - 1.5f * 160 / 500, scene.SceneRotation, 0.01f);
                PhysicsSimulator simulator = GameRun.Get<PhysicsSimulator>(scene, "physicsSimulator");
                // Gravity has size 400 along (sin, cos) of the maze's rotation; at rotation 0 this
                // is (0, 400).
                Vector2 gravity = new Vector2((float)Math.Sin(scene.SceneRotation), (float)Math.Cos(scene.SceneRotation)) * 400;
                // Gravity is set by the physics thread, so the test steps up to 50 frames until
                // the simulator's value is close.
                GameRun.Until(() => Vector2.Distance(simulator.Gravity, gravity) < 0.1f, 50, "gravity follows the maze");
            }
            finally
            {
                // Sensitivity 5 and no inversion are put back so later tests turn the maze as they
                // expect.
                settings.ControllerSensitivity = 5;
                settings.RotationInverted = false;
            }
        }

        [Fact]
        public void CheckpointBecomesWhereALostBallIsRecovered()
        {
            Scene scene = GameRun.StartLevel(0);
            // level01's checkpoint is tile (5, 4); its sensor sits at the tile corner + 20.
            Vector2 checkpoint = new Vector2(5 * 36 + 20, 4 * 36 + 20);
            // The ball is placed on the checkpoint's sensor and kept there for five frames so the
            // checkpoint is taken.
            scene.PlayerBall.Position = checkpoint;
            GameRun.Step(5);

            // A position far outside the maze counts as a lost ball; within two frames it must be
            // back within one tile (36 px) of the checkpoint.
            scene.PlayerBall.Position = new Vector2(-4000, 0);
            GameRun.Step(2);
            Assert.True(Vector2.Distance(checkpoint, scene.PlayerBall.Position) < 36, scene.PlayerBall.Position.ToString());
        }

        [Fact]
        public void HighGravityIsPickedUpAndUsedWithA()
        {
            GameRun.Game.PlayerSettings.AddMapRecord("level01", 100, noTime);
            Scene scene = GameRun.StartLevel(1);
            // The inventory is cleared so the check below can tell when the pickup happens.
            GameRun.Game.Inventory = null;
            // level02's high gravity is tile (9, 2).
            scene.PlayerBall.Position = Maps.Tile(9, 2);
            GameRun.Until(() => GameRun.Game.Inventory != null, 200, "picked up after its shrink");
            Assert.Equal(0, GameRun.Game.Inventory.ID());

            // A held on Resume of the pause menu does not use it as well.
            GameRun.Press(GameRun.Start);
            // The first press of Start opens the pause menu. A is then held for five frames on its
            // first item, Resume.
            GameRun.Press(GameRun.A, 5);
            Assert.False(GameRun.Game.IsPaused);
            Assert.NotNull(GameRun.Game.Inventory);

            GameRun.Press(GameRun.A);
            Assert.Null(GameRun.Game.Inventory);
            // Using the powerup empties the inventory and doubles gravity.
            Assert.Equal(2f, GameRun.Get<float>(scene, "gravityModifier"));
            // Twelve steps of 500 ms, six seconds in all, are long enough for the modifier to
            // return to 1.
            GameRun.Step(12, 500);
            Assert.Equal(1f, GameRun.Get<float>(scene, "gravityModifier"));
        }

        [Fact]
        public void AnAcceptedInviteEndsTheRaceBeforeAHeldAUsesThePowerup()
        {
            GameRun.StartLevel(0);
            // HighGravity is created by reflection from the game's assembly, because the test
            // refers to it only by name.
            GameRun.Game.Inventory = (Powerup)Activator.CreateInstance(typeof(Powerup).Assembly.GetType("ObmeVia.HighGravity"));
            // The first signed-in gamer is put into invitedGamerList, so the game handles an
            // accepted invite on its next frames.
            GameRun.Set(GameRun.Game.NetworkController, "invitedGamerList", new System.Collections.Generic.List<SignedInGamer> { Gamer.SignedInGamers[0] });
            GameRun.Hold(GameRun.A, true);
            try
            {
                GameRun.Step(2);
                // Within two frames the invite takes the game out of gameplay while A is still
                // held, and the powerup is still in the inventory.
                Assert.NotEqual("GameplayController", GameRun.Screen);
                Assert.NotNull(GameRun.Game.Inventory);
            }
            finally
            {
                GameRun.Hold(GameRun.A, false);
                GameRun.Game.Inventory = null;
                // The held key and the powerup are cleared and a fresh title screen is opened, so
                // later tests don't start in the invite's screen.
                GameRun.ToTitle();
            }
        }

        [Fact]
        public void TeleportMovesTheBallToAnEmptyTileInsideTheMaze()
        {
            GameRun.Game.PlayerSettings.AddMapRecord("level02", 100, noTime);
            Scene scene = GameRun.StartLevel(2);
            GameRun.Game.Inventory = null;
            // level03's teleport is tile (12, 3), in the room right of the gate.
            scene.PlayerBall.Position = Maps.Tile(12, 3);
            GameRun.Until(() => GameRun.Game.Inventory != null, 200, "picked up after its shrink");
            Vector2 before = scene.PlayerBall.Position;

            GameRun.Press(GameRun.A);
            Vector2 after = scene.PlayerBall.Position;
            Assert.NotEqual(before, after);
            // Inside the 16 x 8 map, off its walls (col 9 but the gate, rows 0 and 7, cols 0 and 15).
            int x = (int)(after.X / 36), y = (int)(after.Y / 36);
            Assert.InRange(x, 1, 14);
            Assert.InRange(y, 1, 6);
            // Column 9 is allowed only at row 3, the gate.
            Assert.True(x != 9 || y == 3);
        }

        [Fact]
        public void FinishLoadsTheNextMapAndKeepsABetterTimeAsRecord()
        {
            GameRun.Game.PlayerSettings.ResetMapTimes();
            // With the earlier records cleared and a level01 record of 100, finishing level 0 in
            // this run must make a new, lower record.
            GameRun.Game.PlayerSettings.AddMapRecord("level01", 100, noTime);
            Scene scene = GameRun.StartLevel(0);
            // level01's finish is tile (12, 7).
            scene.PlayerBall.Position = Maps.Tile(12, 7);
            GameRun.Until(() => GameRun.Game.ActiveMapIndex == 1, 50, "next map");

            // A record between 0 and 99 shows that the finish time replaced the old record of 100.
            Assert.InRange(GameRun.Game.PlayerSettings.GetMapRecord("level01"), 0, 99);
            // A new record sets the record message to 5000.
            Assert.Equal(5000, GameRun.Get<int>(GameRun.Game, "recordMessageDuration"));
        }

        [Fact]
        public void AWorseTimeIsNoRecord()
        {
            Settings settings = GameRun.Game.PlayerSettings;
            settings.ResetMapTimes();
            settings.AddMapRecord("level03", 50, noTime);
            // The message duration is zeroed first, so a nonzero value afterwards would show that
            // a record message was started.
            GameRun.Set(GameRun.Game, "recordMessageDuration", 0);

            // 60 is above the record of 50, so the record stays 50 and no message is started.
            settings.AddMapRecord("level03", 60, noTime);
            Assert.Equal(50, settings.GetMapRecord("level03"));
            Assert.Equal(0, GameRun.Get<int>(GameRun.Game, "recordMessageDuration"));
        }

        [Fact]
        public void StormMapStartsRainAndDarkness()
        {
            GameRun.Game.PlayerSettings.AddMapRecord("level01", 100, noTime);
            Scene scene = GameRun.StartLevel(1);
            Assert.True(GameRun.Get<bool>(scene, "hasStorm"));
            // The storm map starts the rain cue as well as setting hasStorm.
            Assert.True(GameRun.Get<Cue>(scene, "rainCue").IsPlaying);

            GameRun.StartLevel(0);
            // Starting level 0 builds a new scene, so GameRun.Scene is read again rather than
            // reusing the old scene.
            Assert.False(GameRun.Get<bool>(GameRun.Scene, "hasStorm"));
        }

        [Fact]
        public void PauseMenuRestartsTheLevelAndExitsToTheMainMenu()
        {
            Scene scene = GameRun.StartLevel(0);
            GameRun.Press(GameRun.Start);
            Assert.True(GameRun.Game.IsPaused);

            // Down and A pick the pause menu's second item, which builds a new scene for the same
            // map.
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.A);
            Assert.False(GameRun.Game.IsPaused);
            Assert.NotSame(scene, GameRun.Scene);
            Assert.Equal(0, GameRun.Game.ActiveMapIndex);

            GameRun.Press(GameRun.Start);
            // Two Downs pick the third item; back at the main menu, ActiveMapIndex is -1.
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.A);
            Assert.Equal("MainMenuController", GameRun.Screen);
            Assert.Equal(-1, GameRun.Game.ActiveMapIndex);
        }

        [Fact]
        public void AfterTheLastMapTheTotalTimeShowsAndBGoesToTheMainMenu()
        {
            GameRun.Game.PlayerSettings.AddMapRecord("level02", 100, noTime);
            // level03 is the last map, so its finish leads to the game-finished screen instead of
            // a next map.
            Scene scene = GameRun.StartLevel(2);
            // level03's finish is tile (14, 6).
            scene.PlayerBall.Position = Maps.Tile(14, 6);
            GameRun.Until(() => GameRun.Screen == "GameFinishedController", 50, "game finished");
            Assert.Equal(-1, GameRun.Game.ActiveMapIndex);
            int total = GameRun.Get<int>(GameRun.Game.controlListeners[0], "totalTime");
            // The finished screen's total time equals the game's GameDuration.
            Assert.Equal(GameRun.Game.GameDuration, total);

            GameRun.Press(GameRun.B);
            Assert.Equal("MainMenuController", GameRun.Screen);
        }

        [Fact]
        public void SettingsAndRecordsAreSavedAndLoadedOutsideTrialOnly()
        {
            // The settings file sits under the test run's own data folder, so each run starts
            // without one.
            string file = Path.Combine(GameRun.DataHome, "ObmeVia", "settings.dat");
            Settings settings = GameRun.Game.PlayerSettings;
            // Settings are saved and loaded only outside trial, so trial mode is off for this test
            // and back on in finally.
            Guide.SimulateTrialMode = false;
            try
            {
                GameRun.ToMainMenu();
                GameRun.Step(3);
                settings.ResetMapTimes();
                settings.AddMapRecord("level02", 42, noTime);
                // Options: the music volume down by one, then B saves.
                GameRun.Press(GameRun.Down);
                GameRun.Press(GameRun.Down);
                GameRun.Press(GameRun.A);
                GameRun.Press(GameRun.Down);
                GameRun.Press(GameRun.LB);
                GameRun.Press(GameRun.B);
                Assert.True(File.Exists(file));
                // The volume is read after B has saved it, so the value compared below is the
                // saved one.
                int music = settings.MusicVolume;

                // A fresh program's settings, loaded when the title screen is left.
                GameRun.Set(GameRun.Game, "settings", new Settings());
                GameRun.ToMainMenu();
                GameRun.Step(3);
                Assert.Equal(music, GameRun.Game.PlayerSettings.MusicVolume);
                Assert.Equal(42, GameRun.Game.PlayerSettings.GetMapRecord("level02"));

                // A corrupt file leaves the defaults and is closed again.
                File.WriteAllText(file, "<SettingsFile>");
                GameRun.Set(GameRun.Game, "settings", new Settings());
                GameRun.ToMainMenu();
                GameRun.Step(3);
                Assert.Equal(new Settings().MusicVolume, GameRun.Game.PlayerSettings.MusicVolume);
                // On Linux each open descriptor is a link under /proc/self/fd, so no link to the
                // file means the corrupt file was closed again.
                Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget == file);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                GameRun.Set(GameRun.Game, "settings", new Settings());
                // The file is deleted so later tests and runs don't load these settings.
                File.Delete(file);
            }
        }

        [Fact]
        public void TheLocalAvatarPlaysANewIdleAnimationWhenOneEnds()
        {
            GameRun.ToMainMenu();
            AvatarAnimation animation = GameRun.Game.LocalAvatarAnimation;
            // Ten steps of 400 ms, four seconds in all, give the current idle animation time to
            // end and be replaced by a new object.
            GameRun.Step(10, 400);
            Assert.NotSame(animation, GameRun.Game.LocalAvatarAnimation);
        }
    }
}
