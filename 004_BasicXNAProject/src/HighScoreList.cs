/*
 * Pairs an AvatarRating with the table it should go into, and provides a serializable list of
 * ratings with an ordering flag.
 */
using System.Collections.Generic;
using System;

namespace BasicXNAProject
{
    public class PendingHighScore
    {
        public AvatarRating Score;           // The score.
        public int TableIndex;        // Which high score table to insert this score into.

        public PendingHighScore()
        {
            // Allocated here so Score is never null right after construction.
            Score = new AvatarRating();
        }
    }

    [Serializable]
    public class HighScoreList
    {
        public List<AvatarRating> mList;
        public bool mAscendingOrder;

        public HighScoreList()
        {
            mList = new List<AvatarRating>();
            mAscendingOrder = true;
        }
    }
}
