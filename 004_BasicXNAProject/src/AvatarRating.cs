/*
 * Holds the ratings given to an avatar and decides how avatars are ordered in display lists. Each
 * AvatarRating keeps one CountedRatingValue per rater. RateAvatar updates those entries, and
 * LocalRateAvatar does the same while also flagging the avatar as rated by the local player.
 * GetAverageRating averages the scores. CompareTo reads the shared static
 * GameState.mCurrentSortMode and GameState.mPlayerGamerTag, so that mode must be set before a list
 * of these objects is sorted and left unchanged during the sort.
 */
using System;
using System.Collections.Generic;

namespace BasicXNAProject
{
    public class AvatarRating : System.IComparable<AvatarRating>
    {
        /// <summary>
        /// One rater's entry: the score they gave, plus a counter that RateAvatar increments or
        /// replaces with a supplied number.
        /// </summary>
        public struct CountedRatingValue
        {
            public int ratingNumber;
            public int score;
            public string rater;
        }

        public int Score;
        public string Name;
        public bool mIsFake;
        public int mRevisionIndex;
        public int mLastRatedRevision;
        public byte[] mDescription;
        /// <summary>
        /// RateAvatar keeps this to one entry per rater by removing the old entry before appending
        /// the new one, so a re-rated entry moves to the end.
        /// </summary>
        public List<CountedRatingValue> mRatingList;
        public bool mPlayerHasRated;
        public int mNumberPlayerRatings;
        public bool mIsFriend;

        /// <summary>
        /// Returns a negative value when this avatar should come before r2. The scores compared
        /// depend on the sort mode. The rating modes adjust averages for avatars with one to four
        /// ratings, then override them with sentinel values so that unrated avatars sink to the
        /// bottom.
        /// </summary>
        public int CompareTo(AvatarRating r2)
        {
            float score1 = GetAverageRating();
            float score2 = r2.GetAverageRating();

            // Just for the sorting select, average only counts if 5 votes
            if (GameState.mCurrentSortMode == GameState.eSortMode.sortLowToHigh)
            {
                // Example: two ratings averaging 4 leave 3 missing votes, so score1 becomes 4*3 +
                // 3*3 = 21.
                if (mRatingList.Count > 0 && mRatingList.Count < 5)
                {
                    int numCountedBelow5 = 5 - mRatingList.Count;
                    score1 *= numCountedBelow5;
                    score1 += 3 * numCountedBelow5; // add faux 3's to count
                }
                if (r2.mRatingList.Count > 0 && r2.mRatingList.Count < 5)
                {
                    int numCountedBelow5_2 = 5 - r2.mRatingList.Count;
                    score2 *= numCountedBelow5_2;
                    score2 += 3 * numCountedBelow5_2;
                }
            }
            else if (GameState.mCurrentSortMode == GameState.eSortMode.sortHighToLow)
            {
                if (mRatingList.Count > 0 && mRatingList.Count < 5)
                {
                    int numCountedBelow5 = 5 - mRatingList.Count;
                    // Example: two ratings averaging 4 become 4/3, about 1.33, which pulls thinly
                    // rated avatars down a high-to-low list.
                    score1 /= numCountedBelow5;
                }
                if (r2.mRatingList.Count > 0 && r2.mRatingList.Count < 5)
                {
                    int numCountedBelow5_2 = 5 - r2.mRatingList.Count;
                    score2 /= numCountedBelow5_2;
                }
            }

            //Always put unrated at bottom
            int result = 0;

            if (GameState.mCurrentSortMode == GameState.eSortMode.sortLowToHigh)
            {
                if (mRatingList.Count == 0)
                {
                    // An empty list averages -1. Setting it to 50 puts it above any adjusted
                    // score, the highest of which is 5*4 + 3*4 = 32 for a single 5, so empty
                    // avatars sort after rated ones.
                    score1 = 50;
                }
                if (r2.mRatingList.Count == 0)
                {
                    score2 = 50;
                }
                // This runs after the empty-list check, so an avatar the player has not rated
                // takes 60 even when others have rated it.
                if (mPlayerHasRated == false) // unrated goes to bottom of list
                {
                    score1 = 60;
                }
                if (r2.mPlayerHasRated == false)
                {
                    score2 = 60;
                }
            }
            else if (GameState.mCurrentSortMode == GameState.eSortMode.sortHighToLow)
            {
                // -1 equals the empty-list average, so in descending order avatars the player has
                // not rated sit at the bottom, provided real scores are non-negative.
                if (mPlayerHasRated == false) // unrated goes to bottom of list
                {
                    score1 = -1;
                }
                if (r2.mPlayerHasRated == false)
                {
                    score2 = -1;
                }
            }

            // Friends score -1 and everyone else 1. The ascending comparison below then puts
            // friends first, with ties broken as for equal scores.
            if (GameState.mCurrentSortMode == GameState.eSortMode.sortFriends)
            {
                if (mIsFriend)
                {
                    score1 = -1;
                }
                else
                {
                    score1 = 1;
                }
                if (r2.mIsFriend)
                {
                    score2 = -1;
                }
                else
                {
                    score2 = 1;
                }
            }

            // This mode and the top-raters mode ignore the scores computed above.
            if (GameState.mCurrentSortMode == GameState.eSortMode.sortAlphabetically)
            {
                if (this.Name == r2.Name) // shouldn't happen
                {
                    result = 0;
                }
                else if (this.Name == GameState.mPlayerGamerTag)
                {
                    result = -1;
                }
                else if (r2.Name == GameState.mPlayerGamerTag)
                {
                    result = 1;
                }
                else
                {
                    result = this.Name.CompareTo(r2.Name);
                }
            }
            else if (GameState.mCurrentSortMode == GameState.eSortMode.sortTopRaters)
            {
                // Avatars with more counted player ratings come first, and equal counts fall back
                // to name order.
                if (mNumberPlayerRatings < r2.mNumberPlayerRatings)
                {
                    result = 1;
                }
                else if (mNumberPlayerRatings > r2.mNumberPlayerRatings)
                {
                    result = -1;
                }
                else
                {
                    result = Name.CompareTo(r2.Name);
                }
            }
            else if (score1 == score2)
            {
                if (this.mDescription == null && r2.mDescription != null)
                {
                    result = 1;
                }
                else if (this.mDescription != null && r2.mDescription == null)
                {
                    result = -1;
                }
                else if (mRatingList.Count > r2.mRatingList.Count)
                {
                    result = -1;
                }
                else if (mRatingList.Count < r2.mRatingList.Count)
                {
                    result = 1;
                }
                else
                {
                    result = Name.CompareTo(r2.Name);
                }
            }
            else if (score1 > score2)
            {
                if (GameState.mCurrentSortMode == GameState.eSortMode.sortHighToLow)
                {
                    result = -1;
                }
                else
                {
                    result = 1;
                }
            }
            else
            {
                if (GameState.mCurrentSortMode == GameState.eSortMode.sortHighToLow)
                {
                    result = 1;
                }
                else
                {
                    result = -1;
                }
            }
            return result;
        }


        /// <summary>
        /// Name, Score and mDescription keep their defaults, so a new instance has a null
        /// description and an empty rating list.
        /// </summary>
        public AvatarRating()
        {
            mRevisionIndex = 0;
            mLastRatedRevision = 0;
            mPlayerHasRated = false;
            mNumberPlayerRatings = 0;
            mIsFake = false;
            mRatingList = new List<CountedRatingValue>();
            mIsFriend = false;
        }


        /// <summary>
        /// Same as RateAvatar, but also sets mPlayerHasRated, which CompareTo uses to place unrated
        /// avatars, and records the revision that was rated.
        /// </summary>
        public void LocalRateAvatar(string whoIsRating, int score, bool increaseRateCounter, int newRatingNumber)
        {
            RateAvatar(whoIsRating, score, increaseRateCounter, newRatingNumber);
            mPlayerHasRated = true;
            mLastRatedRevision = mRevisionIndex;
        }
        /// <summary>
        /// Adds or replaces whoIsRating's entry. A new rater gets newRatingNumber when counting
        /// with a positive number, and 0 otherwise. An existing rater keeps their number unless
        /// increaseRateCounter is set: -1 increments it (2 becomes 3), and any other value replaces
        /// it. Rating again with the same score and no counter increase leaves the list untouched.
        /// </summary>
        public void RateAvatar(string whoIsRating, int score, bool increaseRateCounter, int newRatingNumber)
        {
            int ratingNumber = 0;
            if ((increaseRateCounter) && (newRatingNumber > 0))
            {
                ratingNumber = newRatingNumber;
            }
            foreach (CountedRatingValue crv in mRatingList)
            {
                if (crv.rater == whoIsRating)
                {
                    ratingNumber = crv.ratingNumber;
                    if ((crv.score == score) && (!increaseRateCounter)) // if oldrating is new rating and already counted, return
                    {
                        return;
                    }

                    if (increaseRateCounter)
                    {
                        if (newRatingNumber == -1)
                        {
                            ratingNumber++; // just increment
                        }
                        else
                        {
                            ratingNumber = newRatingNumber; // user newRatingNumber that server gave us, to stay in sync
                        }
                    }

                    // Removing inside the foreach works only because the loop breaks immediately
                    // after; continuing would invalidate the enumerator.
                    mRatingList.Remove(crv); // remove the old rating
                    break;
                }
            }
            CountedRatingValue newCrv;
            newCrv.rater = whoIsRating;
            newCrv.ratingNumber = ratingNumber;
            newCrv.score = score;
            mRatingList.Add(newCrv);
            return;
        }

        public int GetPlayerRating(string playerName)
        {
            // Returns the first matching rater's score; RateAvatar keeps at most one entry per
            // rater.
            for (int i = 0; i < mRatingList.Count; i++)
            {
                CountedRatingValue crv = mRatingList[i];
                if (crv.rater == playerName)
                {
                    return crv.score;
                }
            }

            // -1 means this player has no rating on the avatar.
            return -1;
        }

        /// <summary>
        /// Returns -1 when there are no ratings, a value CompareTo relies on. Otherwise returns the
        /// mean score, e.g. scores 3 and 5 give 4.
        /// </summary>
        public float GetAverageRating()
        {
            if (mRatingList.Count == 0)
            {
                return -1;
            }

            List<CountedRatingValue>.Enumerator iter = mRatingList.GetEnumerator();
            float total = 0;
            while (iter.MoveNext())
            {
                total += iter.Current.score;
            }
            return total / mRatingList.Count;
        }
    }
}
