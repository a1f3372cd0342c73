using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using BasicXNAProject;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BasicXNAProject004.Tests
{
    /// <summary>
    /// Runs one Game1 on a thread of its own, as Program.Main does, with its save folder in a
    /// temporary directory. A test acts between two of its updates and presses keys through
    /// MonoGame's own key list (the keyboard player of 005's input controller), or the keys of the
    /// gamepad stand-in, which is attached as pad One for what reads the pad itself. The clock runs at
    /// 200 updates a second so the timed intro passes quickly. Needs a display (Xvfb).
    /// </summary>
    public class GameFixture : IDisposable
    {
        public static readonly string sDataFolder = Path.Combine(Path.GetTempPath(), "rma-tests-" + Environment.ProcessId);
        public const string Gamertag = "Tester";

        readonly Thread mThread;
        readonly BlockingCollection<Action> mActions = new BlockingCollection<Action>();
        readonly ManualResetEventSlim mStarted = new ManualResetEventSlim();
        Exception mStartError;
        Game1 mGame;
        bool[] mPadKeys;
        int mnHoldUpdates;
        ManualResetEventSlim mHoldDone;

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", sDataFolder);
            Environment.SetEnvironmentVariable("XNA_GAMERTAG", Gamertag);
            mThread = new Thread(Loop) { IsBackground = true };
            mThread.Start();
            mStarted.Wait();
            if (mStartError != null)
            {
                throw new InvalidOperationException("Game1 did not start (is DISPLAY set?)", mStartError);
            }
        }

        public static string SaveFile
        {
            get { return Path.Combine(sDataFolder, "RateMyAvatar", "highscores.sav"); }
        }

        void Loop()
        {
            try
            {
                Assembly lHook = Assembly.Load("GamepadHook");
                lHook.GetType("StartupHook").GetMethod("Initialize", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                mPadKeys = (bool[])lHook.GetType("GamepadHook.KeyboardPad").GetField("keyDown", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                mGame = new Game1();
                mGame.TargetElapsedTime = TimeSpan.FromMilliseconds(5);
                mGame.Components.Add(new Driver(this));
            }
            catch (Exception e)
            {
                mStartError = e;
            }
            mStarted.Set();
            if (mStartError == null)
            {
                mGame.Run();
            }
        }

        /// <summary>Runs after each of the game's updates (components update last).</summary>
        class Driver : GameComponent
        {
            readonly GameFixture mFixture;

            public Driver(GameFixture lFixture) : base(lFixture.mGame)
            {
                mFixture = lFixture;
            }

            public override void Update(GameTime gameTime)
            {
                if (mFixture.mnHoldUpdates > 0 && --mFixture.mnHoldUpdates == 0)
                {
                    SetKeys();
                    mFixture.mHoldDone.Set();
                }
                Action lAction;
                while (mFixture.mActions.TryTake(out lAction))
                {
                    lAction();
                }
            }
        }

        /// <summary>Runs the function on the game's thread between two updates.</summary>
        public T Do<T>(Func<Game1, T> lFunction)
        {
            T lResult = default(T);
            Exception lError = null;
            using (ManualResetEventSlim lDone = new ManualResetEventSlim())
            {
                mActions.Add(() =>
                {
                    try
                    {
                        lResult = lFunction(mGame);
                    }
                    catch (Exception e)
                    {
                        lError = e;
                    }
                    lDone.Set();
                });
                Assert.True(lDone.Wait(TimeSpan.FromSeconds(60)), "the game stopped updating");
            }
            if (lError != null)
            {
                throw new TargetInvocationException(lError);
            }
            return lResult;
        }

        public void Do(Action<Game1> lAction)
        {
            Do<bool>(g => { lAction(g); return true; });
        }

        /// <summary>Holds the keys (none: releases all) for exactly this many updates.</summary>
        public void Frames(int lnUpdates, params Keys[] laKeys)
        {
            using (ManualResetEventSlim lDone = new ManualResetEventSlim())
            {
                Do(g =>
                {
                    SetKeys(laKeys);
                    mHoldDone = lDone;
                    mnHoldUpdates = lnUpdates;
                });
                Assert.True(lDone.Wait(TimeSpan.FromSeconds(60)), "the game stopped updating");
            }
        }

        static void SetKeys(params Keys[] laKeys)
        {
            List<Keys> lKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lKeys.Clear();
            lKeys.AddRange(laKeys);
        }

        /// <summary>Holds or releases a key of the gamepad stand-in (an SDL scancode).</summary>
        public void HoldPad(int lnScancode, bool lbDown)
        {
            mPadKeys[lnScancode] = lbDown;
        }

        public void Press(Keys lKey)
        {
            Frames(4, lKey);
            Frames(4);
        }

        public void WaitUntil(Func<Game1, bool> lCondition, int lnSeconds = 120)
        {
            DateTime lEnd = DateTime.Now.AddSeconds(lnSeconds);
            while (!Do(lCondition))
            {
                Assert.True(DateTime.Now < lEnd, "timed out waiting for the game");
                Thread.Sleep(10);
            }
        }

        public GameState.eState State
        {
            get { return Do(g => g.mGameState.meState); }
        }

        /// <summary>From wherever the game is: back to Press Start, with no save.</summary>
        public void ToPressStart()
        {
            WaitUntil(g => g.mGameState.meState != GameState.eState.None && !g.mMenu.mFadingToBlack && !g.mMenu.mFadingFromBlack);
            Do(g =>
            {
                g.mMenu.enable(false);
                if (g.mGameState.meState != GameState.eState.PressStart)
                {
                    g.mGameState.ResetGame();
                }
            });
            WaitUntil(g => !g.mAvatarRatings.mSaveRequested);
            if (File.Exists(SaveFile))
            {
                File.Delete(SaveFile);
            }
        }

        /// <summary>Press Start, then Start and A (the trial text) as the player would, until browsing begins.</summary>
        public void StartFresh()
        {
            ToPressStart();
            Press(Keys.Escape);
            WaitUntil(g => g.mGameState.meState == GameState.eState.Loading);
            Press(Keys.A);
            WaitUntil(g => g.mGameState.meState == GameState.eState.SelectingAvatarToRate);
        }

        public void Dispose()
        {
            Do(g => g.Exit());
            mThread.Join(TimeSpan.FromSeconds(30));
            if (Directory.Exists(sDataFolder))
            {
                Directory.Delete(sDataFolder, true);
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
