/*
 * Checks how AvatarRating entries are ordered and rated, and how the game's halls behave under
 * keys, against the shared game fixture. Rated builds entries directly and SortedNames sorts them
 * under a chosen sort mode. The last two tests reset the game with StartFresh and then edit hall 0
 * inside Do before they press a key or read back state.
 */
using System.Collections.Generic;
using BasicXNAProject;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BasicXNAProject004.Tests
{
    /// <summary>The rules the halls and the ratings rest on.</summary>
    [Collection("Game")]
    public class RuleTests
    {
        readonly GameFixture mGame;

        public RuleTests(GameFixture lGame)
        {
            mGame = lGame;
        }

        /// <summary>
        /// Each score becomes one rating from its own rater, "rater0", "rater1" and so on, so
        /// Rated("low", 1, 1, 1, 1, 1) holds five ratings of 1. mPlayerHasRated is true only when
        /// at least one score was given, so Rated("unrated") has neither ratings nor the flag.
        /// </summary>
        static AvatarRating Rated(string lName, params int[] laScores)
        {
            AvatarRating lRating = new AvatarRating();
            lRating.Name = lName;
            for (int i = 0; i < laScores.Length; i++)
            {
                lRating.RateAvatar("rater" + i, laScores[i], true, -1);
            }
            lRating.mPlayerHasRated = laScores.Length > 0;
            return lRating;
        }

        /// <summary>
        /// Sorting reads the static GameState.mCurrentSortMode, so the mode is set just for this
        /// Sort and then put back, which keeps later tests on the old value.
        /// </summary>
        static string SortedNames(GameState.eSortMode leMode, List<AvatarRating> lList)
        {
            GameState.eSortMode leOld = GameState.mCurrentSortMode;
            GameState.mCurrentSortMode = leMode;
            lList.Sort();
            GameState.mCurrentSortMode = leOld;
            return string.Join(",", lList.ConvertAll(r => r.Name));
        }

        [Fact]
        public void FameRanksHighFirstShameLowFirstAndUnratedGoLast()
        {
            List<AvatarRating> lList = new List<AvatarRating> { Rated("unrated"), Rated("low", 1, 1, 1, 1, 1), Rated("high", 5, 5, 5, 5, 5) };

            Assert.Equal("high,low,unrated", SortedNames(GameState.eSortMode.sortHighToLow, lList));
            // The same list, already sorted high-first, is sorted again low-first; the unrated
            // entry stays last in both modes.
            Assert.Equal("low,high,unrated", SortedNames(GameState.eSortMode.sortLowToHigh, lList));
        }

        [Fact]
        public void ARaterKeepsOneRatingAndNotRatedReadsNegative()
        {
            // With no scores the entry starts with an empty rating list, so the count below
            // reflects only the ratings from "me".
            AvatarRating lRating = Rated("someone");
            lRating.RateAvatar("me", 2, true, -1);
            lRating.RateAvatar("me", 4, true, -1);

            // The second rating from "me" replaces the first instead of adding to the list, so one
            // rating remains and it holds the later score, 4.
            Assert.Single(lRating.mRatingList);
            Assert.Equal(4, lRating.GetPlayerRating("me"));
            Assert.True(lRating.GetPlayerRating("someone else") < 0);
        }

        [Fact]
        public void AHallOfFewerThanTenCountsItsEntriesAndALowestScoreRanksLast()
        {
            mGame.StartFresh();
            mGame.Do(g =>
            {
                // Deleting index 5 again and again trims hall 0 down to its first five entries,
                // whatever its starting size.
                while (g.mAvatarRatings.getNumHighScores(0) > 5)
                {
                    g.mAvatarRatings.DeleteHighScore(5, 0);
                }
            });

            mGame.Press(Keys.Z);
            // The test waits until the last sort mode reads high-to-low, then gives the game 20
            // more frames before it reads the hall.
            mGame.WaitUntil(g => GameState.mLastSortMode == GameState.eSortMode.sortHighToLow);
            mGame.Frames(20);
            Assert.Equal(5, mGame.Do(g => g.mAvatarRatings.getNumHighScores(0)));
            // int.MinValue is below every score, so its position equals the entry count: 5 here.
            Assert.Equal(5, mGame.Do(g => g.mAvatarRatings.GetGlobalPosition(int.MinValue, 0)));
        }

        [Fact]
        public void XFindsTheLastEntryWhenOnlyItIsUnrated()
        {
            mGame.StartFresh();
            int lnLast = mGame.Do(g => g.mAvatarRatings.getNumHighScores(0)) - 1;
            mGame.Do(g =>
            {
                // Every entry except the last is marked as rated, so the last one is the only
                // unrated entry.
                for (int i = 0; i < lnLast; i++)
                {
                    g.mAvatarRatings.getHighScore(i, 0).mPlayerHasRated = true;
                }
            });

            mGame.Press(Keys.X);
            Assert.Equal(lnLast, mGame.Do(g => g.mGameState.mCurrentAvatarListIndex));
        }
    }
}
