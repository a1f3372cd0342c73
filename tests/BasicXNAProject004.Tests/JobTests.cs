/*
 * Drives the avatar-rating game through the shared GameFixture, whose single game runs on its own
 * thread, so each test first resets to a known point with ToPressStart or StartFresh. Every read
 * of game state goes through mGame.Do, which runs on the game thread between updates, and Press
 * holds a key for four updates then releases it for four. Tests cover claiming the game with
 * Start, building the ratings table and carousel, browsing, rating and cancelling, zoom and avatar
 * turn from held pad keys, finding unrated or own entries, changing halls, the options menu, the
 * purchase offer, and saving and reloading a rating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using BasicXNAProject;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BasicXNAProject004.Tests
{
    /// <summary>
    /// The program's jobs from its start, on keyboard input through 005's mapping (A, Z = B, X,
    /// Escape = Start, F1 = Back, F2 = Guide, arrows = D-pad; Enter answers a message box).
    /// </summary>
    [Collection("Game")]
    public class JobTests
    {
        /// <summary>
        /// The fixture is shared by every test in the Game collection, so any state one test leaves
        /// behind is seen by the next.
        /// </summary>
        readonly GameFixture mGame;

        public JobTests(GameFixture lGame)
        {
            mGame = lGame;
        }

        AvatarRating Current()
        {
            // Reads list 0's entry at the game's current browse index, on the game thread.
            return mGame.Do(g => g.mAvatarRatings.getHighScore(g.mGameState.mCurrentAvatarListIndex, 0));
        }

        [Fact]
        public void StartClaimsTheGameAndTheTrialTextWaitsForA()
        {
            mGame.ToPressStart();
            // The private skip flag is cleared by reflection so the trial text shows again, even
            // if an earlier test on this shared game skipped it.
            mGame.Do(g => typeof(GameState).GetField("mbPlayerHasSkippedTrialText", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(g.mGameState, false));

            mGame.Press(Keys.Escape);
            Assert.Equal(GameState.eState.Loading, mGame.State);
            Assert.Equal(GameFixture.Gamertag, GameState.mPlayerGamerTag);
            // Two hundred idle updates with the trial text up must leave the table empty, because
            // loading waits for A before building entries.
            mGame.Frames(200);
            Assert.Equal(0, mGame.Do(g => g.mAvatarRatings.getNumHighScores(0)));

            mGame.Press(Keys.A);
            mGame.WaitUntil(g => g.mGameState.meState == GameState.eState.SelectingAvatarToRate);
        }

        [Fact]
        public void LoadingBuildsTheTableAndTheCarousel()
        {
            mGame.StartFresh();

            // Own avatar and 20 random fillers; two fillers whose random names meet share one entry.
            int lnEntries = mGame.Do(g => g.mAvatarRatings.getNumHighScores(0));
            Assert.InRange(lnEntries, 19, 21);
            Assert.Equal(lnEntries - 1, mGame.Do(g => Enumerable.Range(0, lnEntries).Count(i => g.mAvatarRatings.getHighScore(i, 0).mIsFake)));
            Assert.Equal(GameFixture.Gamertag, Current().Name);
            Assert.Equal(5, mGame.Do(g => g.mAvatars.Count));
        }

        [Fact]
        public void LeftAndRightBrowseAndAHeldKeyRepeats()
        {
            mGame.StartFresh();
            mGame.Press(Keys.Right);
            // From index 0, Right wraps to the last entry (count minus one), and Left wraps back
            // to 0.
            Assert.Equal(mGame.Do(g => g.mAvatarRatings.getNumHighScores(0)) - 1, mGame.Do(g => g.mGameState.mCurrentAvatarListIndex));
            mGame.Press(Keys.Left);
            Assert.Equal(0, mGame.Do(g => g.mGameState.mCurrentAvatarListIndex));

            // Left is held for 400 updates, which is two seconds at the fixture's 200 updates a
            // second. It is then released for four updates so the index settles before it is read.
            mGame.Frames(400, Keys.Left);
            mGame.Frames(4);
            Assert.True(mGame.Do(g => g.mGameState.mCurrentAvatarListIndex) > 2);
        }

        [Fact]
        public void ARatesTheAvatarAndBCancels()
        {
            mGame.StartFresh();
            mGame.Press(Keys.Right);

            // A enters rating and each Right adds one, so three Rights then A store 3 for the
            // fixture's gamertag and return to browsing. The entry at position 0 then shows one
            // player rating.
            mGame.Press(Keys.A);
            Assert.Equal(GameState.eState.RatingAvatar, mGame.State);
            mGame.Press(Keys.Right);
            mGame.Press(Keys.Right);
            mGame.Press(Keys.Right);
            mGame.Press(Keys.A);
            Assert.Equal(GameState.eState.SelectingAvatarToRate, mGame.State);
            Assert.Equal(3, Current().GetPlayerRating(GameFixture.Gamertag));
            Assert.Equal(1, mGame.Do(g => g.mAvatarRatings.getHighScore(0, 0).mNumberPlayerRatings));

            // A second rating that is started, moved with Right and cancelled with Z (the B
            // button) leaves the stored 3 unchanged.
            mGame.Press(Keys.A);
            mGame.Press(Keys.Right);
            mGame.Press(Keys.Z);
            Assert.Equal(GameState.eState.SelectingAvatarToRate, mGame.State);
            Assert.Equal(3, Current().GetPlayerRating(GameFixture.Gamertag));
        }

        [Fact]
        public void RightTriggerZoomsAndTheRightStickTurnsTheAvatar()
        {
            mGame.StartFresh();
            Assert.True(mGame.Do(g => g.mRenderProperties.mFov) > 44);
            float lrRot = mGame.Do(g => g.mAvatars[2].mrRot);

            // The stand-in's 3 is the right trigger, L pushes the right stick right.
            mGame.HoldPad(32, true);
            mGame.HoldPad(15, true);
            mGame.Frames(100);

            Assert.InRange(mGame.Do(g => g.mRenderProperties.mFov), 20, 21);
            Assert.True(mGame.Do(g => g.mAvatars[2].mrRot) > lrRot + 1);
            mGame.HoldPad(32, false);
            mGame.HoldPad(15, false);
        }

        [Fact]
        public void XFindsAnUnratedAvatarBackFindsMeAndBChangesHall()
        {
            mGame.StartFresh();

            // X jumps to an entry that is not the player's own and that the player has not rated.
            // F1 (Back) then returns to the player's own entry.
            mGame.Press(Keys.X);
            AvatarRating lUnrated = Current();
            Assert.NotEqual(GameFixture.Gamertag, lUnrated.Name);
            Assert.False(lUnrated.mPlayerHasRated);

            mGame.Press(Keys.F1);
            Assert.Equal(GameFixture.Gamertag, Current().Name);

            // Z (B) changes the hall. The wait covers the sort mode switching to high-to-low and
            // the fade-in ending, after which the hall lists 10 entries.
            mGame.Press(Keys.Z);
            mGame.WaitUntil(g => GameState.mLastSortMode == GameState.eSortMode.sortHighToLow && !g.mMenu.mFadingFromBlack);
            Assert.Equal(10, mGame.Do(g => g.mAvatarRatings.getNumHighScores(0)));
        }

        [Fact]
        public void OptionsMenuTurnsMusicOffAndErasesTheSave()
        {
            mGame.StartFresh();
            // The save must exist first so its deletion can be checked. In the options menu, Right
            // turns music off and Left turns it back on. Three Downs and A reach the erase entry,
            // and Enter on its message box returns to Press Start with no save.
            mGame.WaitUntil(g => File.Exists(GameFixture.SaveFile));

            mGame.Press(Keys.Escape);
            Assert.True(mGame.Do(g => g.mMenu.mEnabled));
            mGame.Press(Keys.Right);
            Assert.True(mGame.Do(g => g.mbMusicDisabled));
            mGame.Press(Keys.Left);

            mGame.Press(Keys.Down);
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Down);
            mGame.Press(Keys.A);
            Assert.True(Guide.IsVisible);
            mGame.Press(Keys.Enter);
            mGame.WaitUntil(g => g.mGameState.meState == GameState.eState.PressStart);
            Assert.False(File.Exists(GameFixture.SaveFile));
        }

        [Fact]
        public void GuideOffersThePurchaseAndTheTrialStays()
        {
            mGame.StartFresh();
            // Console output is redirected only around the F2 press and restored in the finally.
            // That way the marketplace text can be checked, and later output is not captured.
            StringWriter lConsole = new StringWriter();
            TextWriter lOldConsole = Console.Out;
            Console.SetOut(lConsole);
            try
            {
                mGame.Press(Keys.F2);
            }
            finally
            {
                Console.SetOut(lOldConsole);
            }

            Assert.Contains("Marketplace", lConsole.ToString());
            Assert.True(Guide.IsTrialMode);
            Assert.True(mGame.Do(g => g.mPurchaseGameButton.mActive));
        }

        [Fact]
        public void ARatingIsSavedAndLoadedAtTheNextStart()
        {
            mGame.StartFresh();
            mGame.Press(Keys.Right);
            string lName = Current().Name;
            mGame.Press(Keys.A);
            mGame.Press(Keys.Right);
            mGame.Press(Keys.Right);
            mGame.Press(Keys.A);
            // Two Rights give a rating of 2. The wait covers both the file appearing and the
            // pending save finishing, so the XML read back holds the rating.
            mGame.WaitUntil(g => File.Exists(GameFixture.SaveFile) && !g.mAvatarRatings.mSaveRequested);

            List<HighScoreList> lSaved;
            using (FileStream lFile = File.OpenRead(GameFixture.SaveFile))
            {
                lSaved = (List<HighScoreList>)new XmlSerializer(typeof(List<HighScoreList>)).Deserialize(lFile);
            }
            Assert.Equal(2, lSaved[0].mList.Find(r => r.Name == lName).GetPlayerRating(GameFixture.Gamertag));

            // ResetGame followed by Start reloads the table from the save. The entry is then found
            // again by name through GetGlobalPosition rather than by index.
            mGame.Do(g => g.mGameState.ResetGame());
            mGame.Press(Keys.Escape);
            mGame.WaitUntil(g => g.mGameState.meState == GameState.eState.SelectingAvatarToRate);
            Assert.Equal(2, mGame.Do(g => g.mAvatarRatings.getHighScore(g.mAvatarRatings.GetGlobalPosition(lName, 0), 0)).GetPlayerRating(GameFixture.Gamertag));
        }
    }
}
