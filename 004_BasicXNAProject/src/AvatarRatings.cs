 /*
  * Keeps several in-memory tables of avatar ratings and shares them between the game thread and
  * one background thread, which loops forever with a short sleep on each pass. Game code queues
  * new scores under mMutex and raises request flags; the loop drains the queue, serves save, load,
  * delete, clear and sort requests, and asks for a storage device through the Guide when none is
  * connected. While no request is pending, the loop also finds, joins or hosts a network session
  * through chained async callbacks. Once connected, it broadcasts entries of table 0 to every
  * remote gamer and merges incoming entries and per-rater ratings into the local tables. Status
  * text and the last caught exception are kept in public string fields so the game can display
  * them.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;

namespace BasicXNAProject
{
    /// <summary>
    /// Most public fields are read and written from both the game thread and the background loop;
    /// only mPendingScores is guarded by mMutex.
    /// </summary>
    public class AvatarRatings
    {
        /// <summary>
        /// Type of the post-save and post-load hooks, which run on the background thread after the
        /// disk operation finishes.
        /// </summary>
        public delegate void HighScoreVoidCallback();
        private delegate void OperationCompleteCallback();

        /// <summary>
        /// Gates only the save and load branches of the loop; delete and clear requests are served
        /// whether or not it is set.
        /// </summary>
        public bool mbSafeToAccessDisk;
        /// <summary>
        /// Checked at the end of each loop pass, which clears it and tears down the session so that
        /// the next pass starts a new search.
        /// </summary>
        public bool mForceRestartSearch = false;

        public bool HighEndian
        {
            get { return mHighEndian; }
            set { mHighEndian = value; }
        }

        /// <summary>
        /// The loop sorts table 0 on its next pass and then clears the flag; while the flag is set,
        /// network and pending-score work for that pass is skipped.
        /// </summary>
        public void RequestSortList(bool sortHighToLow)
        {
            mRequestSortList = true;
        }

        /// <summary>
        /// Used for both the find and the create calls, so a hosted session is one that other
        /// copies of the game can find.
        /// </summary>
        private NetworkSessionType mSessionType = NetworkSessionType.PlayerMatch;

        /// <summary>
        /// Name of the storage container that holds the highscores.sav file.
        /// </summary>
        private string mUniqueGameName;

        /// <summary>
        /// One list per table, indexed by table number; a load replaces the whole collection with
        /// whatever the file held, so the count can differ from the number passed to the
        /// constructor.
        /// </summary>
        private List<HighScoreList> mLocalScoreLists;
        /// <summary>
        /// Scores queued by AddHighScore and AddFriend; the loop moves them into the tables so the
        /// tables themselves are only appended to from the background thread.
        /// </summary>
        private List<PendingHighScore> mPendingScores;

        private Mutex mutex;

        /// <summary>
        /// Runs Update; it is made a background thread when the game exits so its endless loop does
        /// not keep the process alive.
        /// </summary>
        private Thread mScoreUpdateThread;
        private bool mHighEndian;
        /// <summary>
        /// Set whenever an entry is appended to a table; this class only sets it and leaves
        /// clearing to callers.
        /// </summary>
        public bool mListHasGrown;

        /// <summary>
        /// One writer and one reader, reused for every packet sent and received.
        /// </summary>
        private PacketWriter mPacketWriter;
        private PacketReader mPacketReader;

        /// <summary>
        /// Pending storage-device selector, shared by the save, load and delete branches, so one
        /// selector dialog serves whichever request is waiting.
        /// </summary>
        private IAsyncResult mAsyncResult;

        /// <summary>
        /// While non-null, the loop will not start another search; restartSearch clears it.
        /// </summary>
        private IAsyncResult mSessionSearchResult;
        /// <summary>
        /// Passed as the async state object to BeginFind; restartSearch resets it to null.
        /// </summary>
        private Object mSessionSearchObject;

        private IAsyncResult mSessionJoinResult;
        private Object mSessionJoinObject;

        private IAsyncResult mSessionCreateResult;
        private Object mSessionCreateObject;

        /// <summary>
        /// Set from the create or join callback; null means no session, which is what makes the
        /// loop start a search.
        /// </summary>
        public NetworkSession mNetworkSession;
        /// <summary>
        /// Sessions from the last completed find, walked one by one through
        /// mCurrentSessionJoinIndex across repeated search callbacks.
        /// </summary>
        private AvailableNetworkSessionCollection mSessionList;

        /// <summary>
        /// A send round runs only while this is true; the loop sets it false after each round and
        /// nothing in this class sets it true again.
        /// </summary>
        public bool mSendNextPacket = true;

        /// <summary>
        /// Status text for display; each time it changes, mTimeSinceRatingStringInfo is reset to 0.
        /// </summary>
        public string mDebugString = "Searching for other users";
        /// <summary>
        /// These three hold the function name and messages of the most recent caught exception
        /// only.
        /// </summary>
        public string mExceptionFunction = "No Function";
        public string mExceptionMessage = "No exception";
        public string mExceptionInnerText = "No exception";

        private int mCurrentSessionJoinIndex;

        public HighScoreVoidCallback mPostSaveCallback;
        public HighScoreVoidCallback mPostLoadCallback;

        /// <summary>
        /// Position of the next entry to broadcast; it survives between rounds so that each round
        /// continues where the last one stopped.
        /// </summary>
        private int mCurrentScoreSendIndex;
        /// <summary>
        /// Never changed in this class, so it stays 0 and only table 0 is broadcast.
        /// </summary>
        private int mCurrentScoreTableIndex;


        /// <summary>
        /// Count of loop passes; a send round is attempted when it is a multiple of 10.
        /// </summary>
        private int mUpdates = 0;
        /// <summary>
        /// Consecutive empty search results; at 10 the code hosts its own session instead of
        /// searching again.
        /// </summary>
        private int mNumSearchAttempts = 0;
        /// <summary>
        /// Passes since the status text last changed; above 1000, the connected branch rewrites the
        /// status with the current remote gamer count.
        /// </summary>
        private int mTimeSinceRatingStringInfo = 0;

        /// <summary>
        /// Request flags set by the public request methods and cleared by the loop once the work is
        /// done.
        /// </summary>
        public bool mSaveRequested;
        public bool mLoadRequested;
        public bool mDeleteRequested;
        public bool mClearRequested;

        /// <summary>
        /// Player whose storage device selector is shown when no device is connected.
        /// </summary>
        public PlayerIndex mActivePlayerIndex;
        public StorageDevice mDevice;
        /// <summary>
        /// When true, the loop skips both network work and the draining of pending scores.
        /// </summary>
        public bool mNetworkSessionDisabled;

        /// <summary>
        /// Volatile because the game thread sets it and the loop reads and clears it.
        /// </summary>
        public volatile bool mRequestSortList;

        #region Incoming scores

        /// <summary>
        /// Scratch fields holding the sender, score, table and name of the packet currently being
        /// read.
        /// </summary>
        private NetworkGamer mIncomingSender;
        private int mIncomingScore;
        private int mIncomingTable;
        private string mIncomingName;

        #endregion Incoming scores

        private Game1 mGame;

        //*************************************************************************

        public Mutex mMutex;

        //*************************************************************************

        public AvatarRatings(Game1 game, string lUniqueGameName, int numTables)
        {
            mDebugString = "Searching for other users";
            this.mSessionSearchObject = null;
            this.mSessionJoinObject = null;
            this.mSessionCreateObject = null;

            mbSafeToAccessDisk = true;

            mUniqueGameName = lUniqueGameName;

            mLocalScoreLists = new List<HighScoreList>();
            mPendingScores = new List<PendingHighScore>();
            mMutex = new Mutex();
            mActivePlayerIndex = PlayerIndex.One;

            mNetworkSessionDisabled = false;

            // Table i of the list is the table addressed by tableIndex i everywhere else.
            for (int i = 0; i < numTables; i++)
            {
                mLocalScoreLists.Add(new HighScoreList());
            }

            mHighEndian = true;

            mCurrentScoreSendIndex = 0;

            this.mutex = new Mutex();
            this.mPacketWriter = new PacketWriter();
            this.mPacketReader = new PacketReader();

            mGame = game;

            this.mScoreUpdateThread = new Thread(this.Update);
            this.mScoreUpdateThread.Start();

            mPostSaveCallback = null;
            mPostLoadCallback = null;

            // Making the thread a background thread at exit lets the process end even though
            // Update never returns.
            game.Exiting += delegate(Object sender, ExitingEventArgs e)
            {
                if (mScoreUpdateThread != null)
                {
                    mScoreUpdateThread.IsBackground = true;
                }
            };
        }

        /// <summary>
        /// Save and load are kept mutually exclusive: a save is not requested while a load is still
        /// pending, so unloaded tables are not written over the file.
        /// </summary>
        public void requestSave()
        {
            if (!mLoadRequested)
            {
                mSaveRequested = true;
            }
        }


        /// <summary>
        /// Refused while a save is pending, so the save completes before any load replaces the
        /// tables.
        /// </summary>
        public void requestLoad()
        {
            if (!mSaveRequested)
            {
                mLoadRequested = true;
            }
        }

        /// <summary>
        /// The file is deleted on a later loop pass once a connected device is available.
        /// </summary>
        public void requestDelete()
        {
            mDeleteRequested = true;
        }

        /// <summary>
        /// The loop empties table 0 in memory only; the saved file is left unchanged.
        /// </summary>
        public void requestClear()
        {
            mClearRequested = true;
        }

        /// <summary>
        /// Opens the container on the calling thread; returns false when no device is set or the
        /// device is disconnected.
        /// </summary>
        public bool doesSaveGameFileExist()
        {
            if (mDevice != null && mDevice.IsConnected)
            {
                using StorageContainer container = mDevice.OpenContainer(mUniqueGameName);

                string filepath = Path.Combine(container.Path, "highscores.sav");

                if (File.Exists(filepath))
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// A missing file is left alone, and any error is recorded in the exception fields rather
        /// than thrown.
        /// </summary>
        private void deleteHighScores(StorageDevice device)
        {
            try
            {
                using StorageContainer container = device.OpenContainer(mUniqueGameName);

                string filepath = Path.Combine(container.Path, "highscores.sav");

                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
            catch (Exception e)
            {
                StoreExceptionStrings(e, "deleteHighScores");
            }
        }

        /// <summary>
        /// Writes all tables as XML; the post-save hook runs only when writing succeeded, and on
        /// failure the stream and container are closed and the error is recorded.
        /// </summary>
        private void saveHighScores(StorageDevice device)
        {
            StorageContainer container = null;
            Stream highScoreFile = null;

            try
            {
                container = device.OpenContainer(mUniqueGameName);

                string filepath = Path.Combine(container.Path, "highscores.sav");

                if (File.Exists(filepath))
                {
                    // Truncate empties the existing file, so a shorter document leaves no bytes of
                    // the old one behind.
                    highScoreFile = File.Open(filepath, FileMode.Truncate);
                }
                else
                {
                    highScoreFile = File.Open(filepath, FileMode.OpenOrCreate);
                }

                #region Serialize the high scores file

                XmlSerializer x = new XmlSerializer(typeof(List<HighScoreList>));
                x.Serialize(highScoreFile, mLocalScoreLists);
                highScoreFile.Close();

                container.Dispose();

                XNACommon.XNALog.debug(mDebugString + "\n");
                #endregion Serialize the high scores file

                // Runs on the background thread, not the game thread.
                if (mPostSaveCallback != null)
                {
                    mPostSaveCallback();
                }
            }
            catch (Exception e)
            {
                StoreExceptionStrings(e, "saveHighScores");

                if (highScoreFile != null)
                {
                    highScoreFile.Close();
                }

                if (container != null)
                {
                    container.Dispose();
                }
            }
        }

        public int getNumTables()
        {
            return (mLocalScoreLists.Count);
        }

        /// <summary>
        /// Replaces the whole table collection with the file's content; a missing file or a
        /// deserialization error leaves the current tables and still runs the post-load hook, while
        /// a failure to open the container or file skips the hook.
        /// </summary>
        private void loadHighScores(StorageDevice device)
        {
            mTimeSinceRatingStringInfo = 0;
            XNACommon.XNALog.debug(mDebugString + "\n");
            StorageContainer container = null;
            FileStream highScoreFile = null;

            try
            {
                container = device.OpenContainer(mUniqueGameName);

                string filepath = Path.Combine(container.Path, "highscores.sav");

                // Open the file
                if (File.Exists(filepath))
                {
                    highScoreFile = File.Open(filepath, FileMode.Open);

                    XmlSerializer x = new XmlSerializer(typeof(List<HighScoreList>));

                    try
                    {
                        // The deserialized collection replaces the reference outright, so its
                        // table count comes from the file.
                        mLocalScoreLists = (List<HighScoreList>)x.Deserialize(highScoreFile);
                    }
                    catch (Exception e)
                    {
                        StoreExceptionStrings(e, "loadHighScores");
                        mTimeSinceRatingStringInfo = 0;
                    }
                    highScoreFile.Close();
                    mTimeSinceRatingStringInfo = 0;
                    XNACommon.XNALog.debug(mDebugString + "\n");
                }
                else
                {
                    XNACommon.XNALog.debug(mDebugString + "\n");
                    mTimeSinceRatingStringInfo = 0;
                }

                // Disposed before the hook runs so the hook can open the container itself.
                container.Dispose();

                if (mPostLoadCallback != null)
                {
                    mPostLoadCallback();
                }
            }
            catch (Exception e)
            {
                StoreExceptionStrings(e, "loadHighScores");

                if (highScoreFile != null)
                {
                    highScoreFile.Close();
                }

                if (container != null)
                {
                    container.Dispose();
                }
            }
        }

        /// <summary>
        /// Clearing the session and all three async results makes the loop's no-session, no-search
        /// condition true again, so the next pass begins a fresh BeginFind; mSessionList and
        /// mNumSearchAttempts are kept.
        /// </summary>
        private void restartSearch()
        {
            if (mNetworkSession != null)
            {
                mNetworkSession.Dispose();
            }
            mSessionSearchResult = null;
            mSessionCreateResult = null;
            mSessionJoinResult = null;

            mNetworkSession = null;
            mSessionSearchObject = null;
            mSessionJoinObject = null;
            mSessionCreateObject = null;
        }


        /// <summary>
        /// Callback for every find; it either tries the next session from a list it already holds
        /// or reads the new find result, then joins, searches again or hosts a session.
        /// </summary>
        private void searchCompleteResult(IAsyncResult ar)
        {
            try
            {
                // After a failed join resets the search, the next find's completion advances to
                // the next session in the old list instead of reading the new result; for example,
                // with three sessions and a failed join at index 0, the next callback joins index
                // 1, and EndFind is called again only after index 2.
                if (mSessionList != null)
                {
                    mCurrentSessionJoinIndex++;
                    if (mCurrentSessionJoinIndex >= mSessionList.Count)
                    {
                        mSessionList = null;
                    }
                }

                if (mSessionList == null)
                {
                    mSessionList = NetworkSession.EndFind(ar);
                    mCurrentSessionJoinIndex = 0;
                }

                // An empty result counts as a failed attempt; attempts 1 through 9 search again,
                // and the 10th resets the counter and hosts a session for one local gamer and up
                // to 31 gamers.
                if (mSessionList.Count == 0)
                {
                    mNumSearchAttempts++;
                    mSessionList = null;
                    if (mNumSearchAttempts < 10)
                    {
                        mDebugString = "Searching for other users";
                        mTimeSinceRatingStringInfo = 0;
                        AsyncCallback callback = new AsyncCallback(searchCompleteResult);
                        mSessionSearchResult = NetworkSession.BeginFind(mSessionType, 1, null, callback, mSessionSearchObject);
                    }
                    else
                    {
                        mNumSearchAttempts = 0;
                        mSessionCreateResult = NetworkSession.BeginCreate(mSessionType, 1, 31, new AsyncCallback(createCompleteResult), mSessionCreateObject);
                        mDebugString = "No other users currently online";
                        mTimeSinceRatingStringInfo = 0;
                    }
                }
                else
                {
                    // Join attempts also increase the counter, which is reset only when a session
                    // is hosted.
                    mNumSearchAttempts++;

                    // A null entry abandons the search, and the loop starts over on its next pass.
                    AvailableNetworkSession currentSession = mSessionList[mCurrentSessionJoinIndex];

                    if (currentSession != null)
                    {
                        mSessionJoinResult = NetworkSession.BeginJoin(currentSession, new AsyncCallback(joinCompleteResult), mSessionJoinObject);
                        mDebugString = "Other users found - now connecting";
                        mTimeSinceRatingStringInfo = 0;
                    }
                    else
                    {
                        restartSearch();
                    }
                }
            }
            catch (Exception e)
            {
                StoreExceptionStrings(e, "searchCompleteResult");
                restartSearch();
                mDebugString = "Searching for other users";
                XNACommon.XNALog.debug(mDebugString + "\n");
            }
        }

        /// <summary>
        /// Both message fields are set to null first, so a null value afterwards means the
        /// exception had no message or no inner exception.
        /// </summary>
        private void StoreExceptionStrings(Exception e, string funcName)
        {
            mExceptionFunction = funcName;
            mExceptionMessage = null;
            mExceptionInnerText = null;

            if (e.Message != null)
            {
                mExceptionMessage = e.Message;
            }

            if (e.InnerException != null)
            {
                if (e.InnerException.Message != null)
                {
                    mExceptionInnerText = e.InnerException.Message;
                }
            }
        }

        /// <summary>
        /// Hosts the session found to be needed after 10 empty searches, allowing join in progress
        /// and host migration so remote gamers can still join and the session survives the host
        /// leaving.
        /// </summary>
        private void createCompleteResult(IAsyncResult ar)
        {
            try
            {
                mNetworkSession = NetworkSession.EndCreate(ar);

                if (mNetworkSession != null)
                {
                    mNetworkSession.MaxGamers = 31;
                    mNetworkSession.AllowJoinInProgress = true;
                    mNetworkSession.AllowHostMigration = true;
                    mDebugString = "No other users currently online";
                    mTimeSinceRatingStringInfo = 0;
                }
            }
            catch (Exception e)
            {
                StoreExceptionStrings(e, "createCompleteResult");
                restartSearch();
                mDebugString = "Error when creating network session";
                mTimeSinceRatingStringInfo = 0;
            }
        }

        /// <summary>
        /// Uses the singular only when exactly one remote gamer is present: 1 gives "other user", 0
        /// or 3 give "other users".
        /// </summary>
        private void joinCompleteResult(IAsyncResult ar)
        {
            try
            {
                mNetworkSession = NetworkSession.EndJoin(ar);

                // If EndJoin throws, the catch below resets the search and the status.
                if (mNetworkSession.RemoteGamers.Count != 1)
                {
                    mDebugString = "Sharing ratings with " + mNetworkSession.RemoteGamers.Count.ToString() + " other users";
                }
                else
                {
                    mDebugString = "Sharing ratings with " + mNetworkSession.RemoteGamers.Count.ToString() + " other user";
                }
                mTimeSinceRatingStringInfo = 0;
            }
            catch (Exception e)
            {
                StoreExceptionStrings(e, "joinCompleteResult");
                restartSearch();
                mDebugString = "Searching for other users";
                mTimeSinceRatingStringInfo = 0;
            }
        }

        /// <summary>
        /// Loop body of the background thread: pump the session, then when no request is pending do
        /// network work and drain queued scores, then serve sort, save, load, clear, delete and
        /// forced-restart requests in that order.
        /// </summary>
        private void Update()
        {
            // Pins the thread to the one processor index listed in this array.
            int[] cpuCores = new int[1];
            cpuCores[0] = 3;

            // Set the processor affinities. 
            mScoreUpdateThread.SetProcessorAffinity(cpuCores);

            while (true)
            {
                mUpdates++;
                // Each pass sleeps at least 3 ms, so a send round every 10 passes comes no more
                // often than every 30 ms, and the 1000-pass status refresh takes at least 3 s.
                Thread.Sleep(3);

                //***********************************************************
                
                if (mNetworkSession != null)
                {
                    try
                    {
                        // Errors from pumping the session are recorded but do not end the loop or
                        // drop the session.
                        mNetworkSession.Update();
                    }
                    catch (Exception e)
                    {
                        StoreExceptionStrings(e, "Update");
                    }
                }

                //***********************************************************

                if (!mSaveRequested && !mLoadRequested && !mDeleteRequested && !mClearRequested && !mRequestSortList 
                    && !mNetworkSessionDisabled)
                {
                    // In trial mode no network work is done, but queued scores are still moved
                    // into the tables.
                    if (!Guide.IsTrialMode)
                    {
                        try
                        {
                            // A search starts only when there is no session and no search in
                            // flight; the search result is cleared only by restartSearch.
                            if (mNetworkSession == null && mSessionSearchResult == null)
                            {
                                bool allowOnlineSessions = true;
                                // If the gamer at the game's player index lacks the
                                // online-sessions privilege, no search starts, and since the
                                // search result stays null this check repeats on every pass.
                                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                                {
                                    if ((signedInGamer.PlayerIndex == mGame.mGameState.mnPlayerIndex) && (!signedInGamer.Privileges.AllowOnlineSessions))
                                    {
                                        allowOnlineSessions = false;
                                        mDebugString = "Gold account required to share ratings online";
                                        mTimeSinceRatingStringInfo = 0;
                                    }
                                }

                                if (allowOnlineSessions)
                                {
                                    AsyncCallback callback = new AsyncCallback(searchCompleteResult);
                                    mSessionSearchResult = NetworkSession.BeginFind(mSessionType, 1, null, callback, mSessionSearchObject);
                                }
                            }
                            else if (mNetworkSession != null)
                            {
                                //rate avatars on network


                                //**************************

                                mTimeSinceRatingStringInfo++;
                                // The counter is not reset here, so once past 1000 the status is
                                // rewritten on every pass until something else changes it.
                                if (mTimeSinceRatingStringInfo > 1000)
                                {
                                    if (mNetworkSession.RemoteGamers.Count != 1)
                                    {
                                        mDebugString = "Sharing ratings with " + mNetworkSession.RemoteGamers.Count.ToString() + " other users";
                                    }
                                    else
                                    {
                                        mDebugString = "Sharing ratings with " + mNetworkSession.RemoteGamers.Count.ToString() + " other user";
                                    }
                                }

                                //**************************

                                if (mUpdates % 10 == 0)
                                {
                                    // The send cursor is shared across all remote gamers, so each
                                    // gamer receives the next sendable entry: with real entries A,
                                    // B, C and two remote gamers, the first gets A, the second
                                    // gets B, and the following round starts at C.
                                    foreach (LocalNetworkGamer localgamer in mNetworkSession.LocalGamers)
                                    {
                                        foreach (NetworkGamer networkGamer in mNetworkSession.RemoteGamers)
                                        {
                                            bool finishedSending = false;
                                            // An empty table sends nothing in this round.
                                            if (mLocalScoreLists[mCurrentScoreTableIndex].mList.Count == 0)
                                            {
                                                finishedSending = true;
                                            }

                                            // Skips fake entries and entries without a description
                                            // until one is sent or the end of the table is
                                            // reached.
                                            while (!finishedSending && mSendNextPacket)
                                            {
                                                if (mCurrentScoreSendIndex < mLocalScoreLists[mCurrentScoreTableIndex].mList.Count)
                                                {
                                                    AvatarRating holder = mLocalScoreLists[mCurrentScoreTableIndex].mList[mCurrentScoreSendIndex];

                                                    // Fake entries and entries without an avatar
                                                    // description are never broadcast.
                                                    if ((!holder.mIsFake) && (holder.mDescription != null))
                                                    {
                                                        finishedSending = true;


                                                        // Packet layout: name, score, revision, player
                                                        // rating count, description length, description
                                                        // bytes, table index, rater count, then that many
                                                        // triples of rating number, score and rater; the
                                                        // read code below consumes the same order.
                                                        mPacketWriter.Write(holder.Name);
                                                        mPacketWriter.Write(holder.Score);
                                                        mPacketWriter.Write(holder.mRevisionIndex);
                                                        mPacketWriter.Write(holder.mNumberPlayerRatings);
                                                        mPacketWriter.Write(holder.mDescription.GetLength(0));
                                                        mPacketWriter.Write(holder.mDescription, 0, holder.mDescription.GetLength(0));
                                                        mPacketWriter.Write(mCurrentScoreTableIndex);
                                                        
                                                        int numRatings = holder.mRatingList.Count;

                                                        if (numRatings == 0)
                                                        {
                                                            mPacketWriter.Write(0);
                                                        }
                                                        else
                                                        {
                                                            // The rater count is either 0 or a fixed 20, however
                                                            // many ratings the entry holds.
                                                            mPacketWriter.Write(20);
                                                        }

                                                        if (numRatings > 0)
                                                        {
                                                            // Starts at a random rating and wraps around, so
                                                            // with 3 ratings and a start of 2 the indices sent
                                                            // are 2, 0, 1, 2, 0 and so on until 20 have been
                                                            // written.
                                                            int offset = mGame.mRand.Next(0, numRatings);

                                                            for (int i = 0; i < 20; i++)
                                                            {
                                                                if (offset >= numRatings)
                                                                {
                                                                    offset = 0;
                                                                }

                                                                AvatarRating.CountedRatingValue rating = holder.mRatingList[offset];
                                                                mPacketWriter.Write(rating.ratingNumber);
                                                                mPacketWriter.Write(rating.score);
                                                                mPacketWriter.Write(rating.rater);

                                                                offset++;
                                                            }
                                                        }

                                                        // SendDataOptions.None gives no delivery or ordering
                                                        // guarantee; a lost packet is simply covered by
                                                        // later rounds.
                                                        localgamer.SendData(mPacketWriter, SendDataOptions.None, networkGamer);
                                                    }
                                                    mCurrentScoreSendIndex++;

                                                    // At the end of the table the round ends, also
                                                    // when no entry in it could be sent.
                                                    if (mCurrentScoreSendIndex >= mLocalScoreLists[mCurrentScoreTableIndex].mList.Count)
                                                    {
                                                        mCurrentScoreSendIndex = 0;
                                                        finishedSending = true;
                                                    }
                                                }
                                                else
                                                {
                                                    mCurrentScoreSendIndex = 0;
                                                    finishedSending = true;
                                                }
                                            }
                                        }
                                    }
                                    // Set false after every round, including rounds that sent
                                    // nothing.
                                    mSendNextPacket = false;
                                }

                                #region read incoming scores

                                for (int j = 0; j < mNetworkSession.LocalGamers.Count; j++)
                                {
                                    while (mNetworkSession.LocalGamers[j].IsDataAvailable)
                                    {
                                        // Each packet received replaces the reader's contents and
                                        // names the remote sender.
                                        mNetworkSession.LocalGamers[j].ReceiveData(mPacketReader, out mIncomingSender);

                                        mIncomingName = mPacketReader.ReadString();
                                        mIncomingScore = mPacketReader.ReadInt32();

                                        int revisionIndex = mPacketReader.ReadInt32();
                                        int numPlayerRatings = mPacketReader.ReadInt32();

                                        int descl = mPacketReader.ReadInt32();
                                        // A description length that is negative or longer than the
                                        // bytes left abandons this packet and moves on to the
                                        // next.
                                        if ((descl < 0) || (descl > mPacketReader.Length - mPacketReader.Position))
                                        {
                                            continue;
                                        }
                                        byte[] lDescription = new byte[descl];
                                        mPacketReader.Read(lDescription, 0, descl);
                                        mIncomingTable = mPacketReader.ReadInt32();
                                        // A table index outside the local tables also abandons the
                                        // packet.
                                        if ((mIncomingTable < 0) || (mIncomingTable >= mLocalScoreLists.Count))
                                        {
                                            continue;
                                        }

                                        AvatarDescription testAvatarDesc = null;
                                        if (lDescription != null)
                                        {
                                            testAvatarDesc = new AvatarDescription(lDescription);
                                        }

                                        // Only a name new to the table triggers the overlay check,
                                        // a save request and a status update; for a known name,
                                        // AddHighScoreInternal can still update its description,
                                        // revision and rating count without these.
                                        if ((testAvatarDesc.IsValid) && (AddHighScoreInternal(mIncomingName, mIncomingScore, mIncomingTable, lDescription, false, revisionIndex, numPlayerRatings, false)))
                                        {
                                            ShowRatingOverlayIfRequired(mIncomingName, mIncomingSender.Gamertag, mIncomingScore);
                                            requestSave();
                                            mDebugString = "Received rating data from " + mIncomingSender.Gamertag;
                                            mTimeSinceRatingStringInfo = 0;
                                        }
                                        #region rating messages

                                        {
                                            // Ratings are always merged into table 0, whatever
                                            // table the packet named; if no entry in table 0 has
                                            // the name, the rater triples are left unread and
                                            // dropped with the packet.
                                            int numRatersInPacket = mPacketReader.ReadInt32();

                                            List<AvatarRating> tableToUse = mLocalScoreLists[0].mList;
                                            foreach (AvatarRating u in tableToUse)
                                            {
                                                if (u.Name == mIncomingName)
                                                {
                                                    for (int i = 0; i < numRatersInPacket; i++)
                                                    {
                                                        int ratingNumber = mPacketReader.ReadInt32();
                                                        int score = mPacketReader.ReadInt32();
                                                        string gamertag = mPacketReader.ReadString();

                                                        bool foundRater = false;

                                                        for (int k = 0; k < u.mRatingList.Count; k++)
                                                        {
                                                            AvatarRating.CountedRatingValue rating = u.mRatingList[k];
                                                            if (rating.rater == gamertag)
                                                            {
                                                                foundRater = true;

                                                                // A newer rating number from the same rater wins: a
                                                                // stored 4 is replaced by an incoming 5, while an
                                                                // incoming 4 or lower is ignored.
                                                                if (ratingNumber > rating.ratingNumber)
                                                                {
                                                                    mDebugString = "Received rating data from " + mIncomingSender.Gamertag;
                                                                    mTimeSinceRatingStringInfo = 0;
                                                                    u.RateAvatar(gamertag, score, true, ratingNumber);
                                                                    ShowRatingOverlayIfRequired(u.Name, gamertag, score);
                                                                    requestSave();
                                                                }
                                                            }
                                                        }

                                                        // A rater not yet present on this entry is added
                                                        // with the received rating.
                                                        if (!foundRater)
                                                        {
                                                            u.RateAvatar(gamertag, score, true, ratingNumber);
                                                            ShowRatingOverlayIfRequired(u.Name, gamertag, score);
                                                            requestSave();
                                                        }
                                                    }
                                                    // Stops at the first entry with the name, so a
                                                    // duplicate name further down never receives
                                                    // ratings.
                                                    break;
                                                }
                                            }
                                        }
                                        #endregion rating messages
                                    }
                                }
                                #endregion read incoming scores
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure in the network section abandons the session and starts
                            // the search over.
                            StoreExceptionStrings(e, "Update2");
                            mDebugString = "Searching for other users";
                            mTimeSinceRatingStringInfo = 0;
                            restartSearch();
                        }
                    }
                    // Copies and clears the queue under the lock, then applies the copy outside
                    // it, so callers of AddHighScore wait only for the copy.
                    mMutex.WaitOne();
                    List<PendingHighScore> localPending = new List<PendingHighScore>(mPendingScores.Count);
                    foreach (PendingHighScore lph in mPendingScores)
                    {
                        localPending.Add(lph);
                    }

                    mPendingScores.Clear();
                    mMutex.ReleaseMutex();

                    // A save is requested whenever anything was queued, even if every entry turned
                    // out to be a name already in the table.
                    bool listAltered = (localPending.Count > 0);

                    foreach (PendingHighScore lph in localPending)
                    {
                        // Revision and rating count of -1 mean neither is taken over for an
                        // existing name, though a missing description is still filled in; this is
                        // how a friend added without a description gets one from a later
                        // AddHighScore.
                        AddHighScoreInternal(lph.Score.Name, lph.Score.Score, lph.TableIndex, lph.Score.mDescription, lph.Score.mIsFake,-1,-1, lph.Score.mIsFriend);
                    }

                    if (listAltered)
                    {
                        requestSave();
                    }
                }
                //***********************************************************

                if (mRequestSortList)
                {
                    // Only table 0 is sorted, and this runs whether or not network work is
                    // disabled.
                    mLocalScoreLists[0].mList.Sort();
                    mRequestSortList = false;
                }

                // Needs a connected device: with one, save and clear the flag; otherwise collect
                // the result of a finished selector, or open a selector if the Guide is not
                // showing and none is pending; the flag stays set so a later pass retries.
                if (mSaveRequested && mbSafeToAccessDisk)
                {
                    if (mDevice != null && mDevice.IsConnected)
                    {
                        saveHighScores(mDevice);
                        // Cleared even if saveHighScores caught an error, so a failed save is not
                        // retried.
                        mSaveRequested = false;
                    }
                    else if (mAsyncResult != null && mAsyncResult.IsCompleted)
                    {
                        mDevice = Guide.EndShowStorageDeviceSelector(mAsyncResult);
                        mAsyncResult = null;
                    }
                    else if (!Guide.IsVisible && mAsyncResult == null)
                    {
                        mAsyncResult = Guide.BeginShowStorageDeviceSelector(mActivePlayerIndex, null, null);
                    }
                }

                // Same device handling as for saving; because the selector result is shared, a
                // device chosen for one request is used by the others.
                if (mLoadRequested && mbSafeToAccessDisk)
                {
                    if (mDevice != null && mDevice.IsConnected)
                    {
                        loadHighScores(mDevice);
                        mLoadRequested = false;
                    }
                    else if (mAsyncResult != null && mAsyncResult.IsCompleted)
                    {
                        mDevice = Guide.EndShowStorageDeviceSelector(mAsyncResult);
                        mAsyncResult = null;
                    }
                    else if (!Guide.IsVisible && mAsyncResult == null)
                    {
                        mAsyncResult = Guide.BeginShowStorageDeviceSelector(mActivePlayerIndex, null, null);
                    }
                }

                // Only table 0 is emptied, and no save is requested.
                if (mClearRequested)
                {
                    clearList(0);
                    mClearRequested = false;
                }

                // Not gated by mbSafeToAccessDisk, unlike save and load.
                if (mDeleteRequested)
                {
                    if (mDevice != null && mDevice.IsConnected)
                    {
                        deleteHighScores(mDevice);
                        mDeleteRequested = false;
                    }
                    else if (mAsyncResult != null && mAsyncResult.IsCompleted)
                    {
                        mDevice = Guide.EndShowStorageDeviceSelector(mAsyncResult);
                        mAsyncResult = null;
                    }
                    else if (!Guide.IsVisible && mAsyncResult == null)
                    {
                        mAsyncResult = Guide.BeginShowStorageDeviceSelector(mActivePlayerIndex, null, null);
                    }
                }

                // Done last so that any work already done in this pass finishes before the session
                // is torn down.
                if (mForceRestartSearch)
                {
                    mForceRestartSearch = false;
                    restartSearch();
                }
            }
        }

        /// <summary>
        /// An index past the last table is ignored.
        /// </summary>
        public void reverseTableSortOrder(int index, bool reverse)
        {
            if (index < mLocalScoreLists.Count)
            {
                mLocalScoreLists[index].mAscendingOrder = !reverse;
            }
        }

        /// <summary>
        /// Returns the score of the first entry with the name and throws when the name is absent.
        /// </summary>
        private int GetCurrentScore(string name, int tableIndex)
        {
            foreach (AvatarRating v in mLocalScoreLists[tableIndex].mList)
            {
                if (v.Name == name)
                {
                    return v.Score;
                }
            }
            throw new Exception("Name not found");
        }


        /// <summary>
        /// Only queues the score; it reaches the table on a later loop pass when no request flag is
        /// set, and the method returns true whenever it returns.
        /// </summary>
        public bool AddHighScore(string name, int lnscore, int tableIndex, byte[] lDescription, bool isFake)
        {
            mMutex.WaitOne();

            if (lDescription == null)
            {
                throw new Exception("Null avatar");
            }

            PendingHighScore ph = new PendingHighScore();
            ph.Score.Name = name;
            ph.Score.Score = lnscore;
            ph.TableIndex = tableIndex;
            ph.Score.mIsFake = isFake;
            ph.Score.mDescription = lDescription;
            mPendingScores.Add(ph);

            mMutex.ReleaseMutex();
            return (true);
        }

        /// <summary>
        /// Checks table 0 for the name even when queueing into another table; a friend entry starts
        /// with score 0 and no description, so it is not broadcast until a description arrives.
        /// </summary>
        public bool AddFriend(string name, int tableIndex)
        {
            mMutex.WaitOne();

            if (GetGlobalPosition(name, 0) == -1)
            {
                PendingHighScore ph = new PendingHighScore();
                ph.Score.Name = name;
                ph.Score.Score = 0;
                ph.TableIndex = tableIndex;
                ph.Score.mIsFake = false;
                ph.Score.mDescription = null;
                ph.Score.mIsFriend = true;
                mPendingScores.Add(ph);
            }

            mMutex.ReleaseMutex();

            return (true);
        }

        /// <summary>
        /// Removes straight from the table on the calling thread instead of going through the
        /// queue.
        /// </summary>
        public bool DeleteHighScore(int index, int tableIndex)
        {
            if ((tableIndex < mLocalScoreLists.Count) && (index < mLocalScoreLists[tableIndex].mList.Count))
            {
                mLocalScoreLists[tableIndex].mList.RemoveAt(index);
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Returns true when the name was new and appended; for a known name it returns false after
        /// updating that entry: the description is replaced when the incoming revision is higher,
        /// filled in when the entry had none, and the rating count only rises.
        /// </summary>
        private bool AddHighScoreInternal(string name, int lnscore, int tableIndex, 
            byte [] lDesc, bool fake, int revisionIndex, int numPlayerRatings, bool isFriend)
        {
            AvatarRating h = new AvatarRating();
            h.Name = name;
            h.Score = lnscore;
            h.mDescription = lDesc;
            h.mIsFake = fake;
            h.mIsFriend = isFriend;

            if (numPlayerRatings >= 0)
            {
                // The local player's own rating count is never taken from incoming data.
                if (name != GameState.mPlayerGamerTag)
                {
                    h.mNumberPlayerRatings = numPlayerRatings;
                }
            }

            bool foundName = false;
            if (mLocalScoreLists[tableIndex].mList.Count == 0)
            {
                mLocalScoreLists[tableIndex].mList.Add(h);
                mListHasGrown = true;
            }
            else
            {
                for (int i = 0; i < mLocalScoreLists[tableIndex].mList.Count; i++)
                {
                    if (!foundName)
                    {
                        if (mLocalScoreLists[tableIndex].mList[i].Name == name)
                        {
                            foundName = true;

                            // With a stored revision of 2, an incoming 3 replaces the description,
                            // while an incoming 2 does so only if the entry had no description.
                            if ((revisionIndex >= 0) && (revisionIndex > mLocalScoreLists[tableIndex].mList[i].mRevisionIndex))
                            {
                                mLocalScoreLists[tableIndex].mList[i].mDescription = lDesc;
                                mLocalScoreLists[tableIndex].mList[i].mRevisionIndex = revisionIndex;
                            }
                            else if (mLocalScoreLists[tableIndex].mList[i].mDescription == null)
                            {
                                mLocalScoreLists[tableIndex].mList[i].mDescription = lDesc;
                                mLocalScoreLists[tableIndex].mList[i].mRevisionIndex = revisionIndex;
                            }

                            if (numPlayerRatings > mLocalScoreLists[tableIndex].mList[i].mNumberPlayerRatings)
                            {
                                mLocalScoreLists[tableIndex].mList[i].mNumberPlayerRatings = numPlayerRatings;
                            }

                            return (false);
                        }
                    }
                }

                if (!foundName)
                {
                    mLocalScoreLists[tableIndex].mList.Add(h);
                    mListHasGrown = true;
                }
            }
            return (!foundName);
        }

        /// <summary>
        /// Shows the new-rating overlay when the local player's entry was rated by someone else,
        /// unless the local player's entry in table 0 is found with mPlayerHasRated false.
        /// </summary>
        private void ShowRatingOverlayIfRequired(string whoWasRated, string whoRated, int score)
        {
            string localPlayerTag = "";
            if (Gamer.SignedInGamers.Count > 0)
            {
                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                {
                    if (signedInGamer.PlayerIndex == mGame.mGameState.mnPlayerIndex)
                    {
                        localPlayerTag = signedInGamer.Gamertag;
                    }
                }
            }
            {
                // The scan length comes from getNumHighScores, so in the capped sort modes only
                // the first 10 entries are checked; if the local player is not among them the
                // overlay may still be shown.
                for (int i = 0; i < getNumHighScores(0); i++)
                {
                    AvatarRating r = getHighScore(i, 0);
                    if (r.Name == localPlayerTag)
                    {
                        if (r.mPlayerHasRated)
                        {
                            break;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                if ((localPlayerTag == whoWasRated) && (localPlayerTag != whoRated))
                {
                    mGame.mNewRatingOverlay.mStarRating.mCurrentRating = score;
                    mGame.mNewRatingOverlay.mRaterName = whoRated;
                    mGame.mNewRatingOverlay.Activate();
                }
            }
        }

        /// <summary>
        /// Returns null for an index outside the table rather than throwing.
        /// </summary>
        public AvatarRating getHighScore(int index, int tableIndex)
        {
            if ((tableIndex < mLocalScoreLists.Count) && (index >= 0) && (index < mLocalScoreLists[tableIndex].mList.Count))
            {
                return (mLocalScoreLists[tableIndex].mList[index]);
            }
            return (null);
        }



        private void clearList(int tableIndex)
        {
            if (tableIndex < mLocalScoreLists.Count)
            {
                mLocalScoreLists[tableIndex].mList.Clear();
            }
        }

        /// <summary>
        /// Depends on the game's last sort mode: the three ranked modes cap the count at 10, so 25
        /// entries give 10; the friends mode returns the game's friend total regardless of the
        /// table; other modes return the full count.
        /// </summary>
        public int getNumHighScores(int tableIndex)
        {
            if ((GameState.mLastSortMode == GameState.eSortMode.sortHighToLow)
                || (GameState.mLastSortMode == GameState.eSortMode.sortLowToHigh)
                || (GameState.mLastSortMode == GameState.eSortMode.sortTopRaters))
            {
                return (Math.Min(10, mLocalScoreLists[tableIndex].mList.Count));
            }

            else if (GameState.mLastSortMode == GameState.eSortMode.sortFriends)
            {
                return (mGame.mGameState.mTotalFriends);
            }

            else if (tableIndex < mLocalScoreLists.Count)
            {
                return (mLocalScoreLists[tableIndex].mList.Count);
            }
            return (0);
        }

        /// <summary>
        /// Counts entries that carry an avatar description, which are the only ones that can be
        /// broadcast.
        /// </summary>
        public int getNumNonNullScores(int tableIndex)
        {
            int numScores = 0;
            if (tableIndex < mLocalScoreLists.Count)
            {
                for (int i = 0; i < mLocalScoreLists[tableIndex].mList.Count; i++)
                {
                    if (mLocalScoreLists[tableIndex].mList[i].mDescription != null)
                    {
                        numScores++;
                    }
                }
            }
            return (numScores);
        }


        /// <summary>
        /// Returns the index of the first entry with a strictly lower score, so ties go after
        /// existing entries: in scores 100, 80, 80, 50, a score of 80 gives 3 and a score below all
        /// gives 4.
        /// </summary>
        public int GetGlobalPosition(int lnScore, int tableIndex)
        {
            if (mLocalScoreLists[tableIndex].mList.Count > 0)
            {
                for (int i = 0; i < mLocalScoreLists[tableIndex].mList.Count; i++)
                {
                    if (lnScore > mLocalScoreLists[tableIndex].mList[i].Score)
                    {
                        return (i);
                    }
                }
            }
            return (mLocalScoreLists[tableIndex].mList.Count);
        }

        /// <summary>
        /// Returns -1 when no entry has the name.
        /// </summary>
        public int GetGlobalPosition(string name, int tableIndex)
        {
            for (int i = 0; i < mLocalScoreLists[tableIndex].mList.Count; i++)
            {
                if (name == mLocalScoreLists[tableIndex].mList[i].Name)
                {
                    return (i);
                }
            }
            return (-1);
        }

        /// <summary>
        /// In scores 100, 80, 80, 50, a score of 60 gives position 3 and rank 1, whose score 80 is
        /// not 60, so the result is 20; positions 0 and 1 give 0.
        /// </summary>
        public int GetScoreUntilNextPosition(int lnScore, int tableIndex)
        {
            int position = GetGlobalPosition(lnScore, tableIndex);
            if (position > 0)
            {
                int rank = position - 2;
                while ((rank > 0) && (getHighScore(rank, tableIndex).Score == lnScore))
                {
                    rank--;
                }

                if (rank >= 0)
                {
                    int nextScore = getHighScore(rank, tableIndex).Score;
                    return (nextScore - lnScore);
                }
            }
            return (0);
        }

    }
}
