/*
 * The test stands in for the other program and talks to the game in its packet layout. SendEntry
 * writes an entry and ReceiveEntry reads the head of one. Each test turns simulated trial mode off
 * only after the game is reset. In finally it turns trial mode back on, sets mForceRestartSearch
 * and disposes its sessions, so the next test starts in trial mode with the game searching again.
 */
using System;
using System.IO;
using BasicXNAProject;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace BasicXNAProject004.Tests
{
    /// <summary>
    /// Outside trial (the test's own SimulateTrialMode call) the game finds another program's
    /// session and shares entries and ratings with it. The test plays the other program: it hosts
    /// the session and sends and reads entries in the game's packet layout.
    /// </summary>
    [Collection("Game")]
    public class SharingTests
    {
        readonly GameFixture mGame;

        public SharingTests(GameFixture lGame)
        {
            mGame = lGame;
        }

        /// <summary>
        /// The field order must match what the game reads: the name, three zeros, the description's
        /// length and then its bytes, another zero, and then 0 or 1 depending on whether a rater is
        /// given.
        /// </summary>
        static void SendEntry(NetworkSession lPeer, string lName, byte[] laDescription, string lRater, int lnScore)
        {
            PacketWriter lWriter = new PacketWriter();
            lWriter.Write(lName);
            lWriter.Write(0);
            lWriter.Write(0);
            lWriter.Write(0);
            lWriter.Write(laDescription.Length);
            lWriter.Write(laDescription, 0, laDescription.Length);
            lWriter.Write(0);
            lWriter.Write(lRater == null ? 0 : 1);
            if (lRater != null)
            {
                // Only with a rater does the packet go on: a 1, then the score, then the rater's
                // name.
                lWriter.Write(1);
                lWriter.Write(lnScore);
                lWriter.Write(lRater);
            }
            // The packet goes reliably and in order to the first remote gamer, which in these
            // tests is the game.
            lPeer.LocalGamers[0].SendData(lWriter, SendDataOptions.ReliableInOrder, lPeer.RemoteGamers[0]);
        }

        /// <summary>Updates the peer (and the host that relays to it) until the game has sent it an entry; returns its name.</summary>
        static string ReceiveEntry(NetworkSession lPeer, NetworkSession lHost = null)
        {
            PacketReader lReader = new PacketReader();
            // The peer is polled every 20 ms for up to 60 seconds before the test fails with a
            // timeout.
            DateTime lEnd = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < lEnd)
            {
                lPeer.Update();
                if (lHost != null)
                {
                    lHost.Update();
                }
                if (lPeer.LocalGamers[0].IsDataAvailable)
                {
                    NetworkGamer lSender;
                    lPeer.LocalGamers[0].ReceiveData(lReader, out lSender);
                    string lName = lReader.ReadString();
                    // The three ints after the name are read and ignored; the rest of the packet
                    // after the description is left unread.
                    lReader.ReadInt32();
                    lReader.ReadInt32();
                    lReader.ReadInt32();
                    // The description is read with its length prefix and must come to 1000 bytes.
                    Assert.Equal(1000, lReader.ReadBytes(lReader.ReadInt32()).Length);
                    return lName;
                }
                System.Threading.Thread.Sleep(20);
            }
            throw new TimeoutException("the game sent nothing");
        }

        [Fact]
        public void OutsideTrialEntriesAndRatingsAreSharedBothWays()
        {
            mGame.StartFresh();
            mGame.Press(Keys.A);
            mGame.Press(Keys.Right);
            mGame.Press(Keys.A);
            // Trial mode is turned off only after the key presses, so the game starts sharing from
            // this point.
            Guide.SimulateTrialMode = false;
            // The session allows one local gamer and up to 31 in all; the test's gamer is its
            // host.
            NetworkSession lPeer = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, 1, 31, null, null));
            try
            {
                // The game's first packet carries its own entry, named by the fixture's gamertag.
                Assert.Equal(GameFixture.Gamertag, ReceiveEntry(lPeer));

                SendEntry(lPeer, "Remote", AvatarDescription.CreateRandom().Description, null, 0);
                // A received entry without ratings is stored by the game; the test sees this once
                // the save file holds an element with the name Remote.
                mGame.WaitUntil(g => File.Exists(GameFixture.SaveFile) && File.ReadAllText(GameFixture.SaveFile).Contains("<Name>Remote</Name>"));

                // The game's own entry is sent back with its own description and a rating of 4
                // from Remote, and that rating must reach entry 0 of hall 0.
                SendEntry(lPeer, GameFixture.Gamertag, mGame.Do(g => g.mAvatarRatings.getHighScore(0, 0).mDescription), "Remote", 4);
                mGame.WaitUntil(g => g.mAvatarRatings.getHighScore(0, 0).GetPlayerRating("Remote") == 4);
                // The new-rating overlay names the remote rater.
                Assert.Equal("Remote", mGame.Do(g => g.mNewRatingOverlay.mRaterName));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                // mForceRestartSearch makes the game search for sessions again, so it doesn't stay
                // in this peer's session after it is disposed.
                mGame.Do(g => g.mAvatarRatings.mForceRestartSearch = true);
                lPeer.Dispose();
            }
        }

        [Fact]
        public void WithNoEntryToSendTheRatingsThreadGoesOn()
        {
            mGame.StartFresh();
            mGame.Do(g =>
            {
                for (int i = 0; i < g.mAvatarRatings.getNumHighScores(0); i++)
                {
                    // Every entry in hall 0 is marked fake; the test takes this as leaving the
                    // game nothing to send.
                    g.mAvatarRatings.getHighScore(i, 0).mIsFake = true;
                }
            });
            Guide.SimulateTrialMode = false;
            NetworkSession lPeer = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, 1, 31, null, null));
            try
            {
                DateTime lEnd = DateTime.Now.AddSeconds(60);
                // The test waits up to 60 seconds for the game to join, then requires exactly one
                // remote gamer.
                while (lPeer.RemoteGamers.Count == 0 && DateTime.Now < lEnd)
                {
                    lPeer.Update();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.Single(lPeer.RemoteGamers);

                // A round of sending ends even when nothing could be sent.
                mGame.Do(g => g.mAvatarRatings.mSendNextPacket = true);
                // The test waits for the game to clear mSendNextPacket, with 20 passed as
                // WaitUntil's limit.
                mGame.WaitUntil(g => !g.mAvatarRatings.mSendNextPacket, 20);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                mGame.Do(g => g.mAvatarRatings.mForceRestartSearch = true);
                lPeer.Dispose();
            }
        }

        [Fact]
        public void EveryRemoteGamerGetsTheEntries()
        {
            mGame.StartFresh();
            Guide.SimulateTrialMode = false;
            NetworkSession lHost = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, 1, 31, null, null));
            NetworkSession lOther = null;
            try
            {
                // The game first joins the host and sends it its entry.
                Assert.Equal(GameFixture.Gamertag, ReceiveEntry(lHost));
                // A second session object finds the host's session by search and joins it
                // asynchronously.
                IAsyncResult lJoin = NetworkSession.BeginJoin(NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, null, null, null))[0], null, null);
                while (!lJoin.IsCompleted)
                {
                    // The host is updated while the join is pending, so it can take part in that
                    // join.
                    lHost.Update();
                }
                lOther = NetworkSession.EndJoin(lJoin);
                // The second gamer also gets the game's entry. The host is updated along with it,
                // since the host relays between them.
                Assert.Equal(GameFixture.Gamertag, ReceiveEntry(lOther, lHost));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                mGame.Do(g => g.mAvatarRatings.mForceRestartSearch = true);
                // lOther stays null when the test fails before the join ends, so only a session
                // that was made gets disposed.
                if (lOther != null)
                {
                    lOther.Dispose();
                }
                lHost.Dispose();
            }
        }
    }
}
