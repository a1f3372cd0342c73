/*
 * Runs the game as one end of a System Link session, with Peer objects in the same process as the
 * other players, and checks the packets that cross between them. Neither side advances on its own.
 * Until alternates GameRun.Step with Update on each listed Peer, so every wait must name the peers
 * whose traffic it depends on. Setup helpers build on one another: ToLiveMenu, then
 * HostedAndJoined, then Racing. Each test ends in Leave, which closes the session and returns the
 * shared game to the title. A packet is a type byte followed by its fields, and Peer.Last finds
 * packets by type and an optional match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace ObmeVia.Tests
{
    /// <summary>
    /// The multiplayer jobs: System Link sessions between this program and another one on this machine,
    /// the LIVE browser, the lobby and the race. The game is driven with the gamepad stand-in's
    /// keys; the other program is a Peer that speaks NetworkController's packets.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// The property is read afresh on every use, so it follows whatever NetworkController the
        /// game holds at the time.
        /// </summary>
        static NetworkController Net => GameRun.Game.NetworkController;

        static string Me => Gamer.SignedInGamers[0].Gamertag;

        /// <summary>
        /// Runs the game's frames and the peers' updates until the condition holds, or fails.
        /// </summary>
        static void Until(Func<bool> condition, string what, params Peer[] peers)
        {
            // The loop runs at most 1000 frames. The condition is checked again afterwards, so a
            // timeout fails with the given description instead of hanging.
            for (int i = 0; i < 1000 && !condition(); i++)
            {
                GameRun.Step();
                foreach (Peer peer in peers)
                    peer.Update();
            }
            Assert.True(condition(), what);
        }

        /// <summary>
        /// Returns null when no player has that gamertag, and Info dereferences the result. Callers
        /// therefore check the player count first, as the four-player wait does with &amp;&amp;.
        /// </summary>
        static NetworkGamer Player(string gamertag) => new List<NetworkGamer>(Net.Players).Find(g => g.Gamertag == gamertag);

        /// <summary>
        /// The game's PlayerInfo of a player, and its fields.
        /// </summary>
        static object Info(string gamertag) => Player(gamertag).Tag;

        static T Info<T>(string gamertag, string field) => GameRun.Get<T>(Info(gamertag), field);

        /// <summary>
        /// This list is the browser's sorted session list on the top listener, so it is valid only
        /// while the LIVE menu is on top.
        /// </summary>
        static List<AvailableNetworkSession> Sessions => GameRun.Get<List<AvailableNetworkSession>>(GameRun.Game.controlListeners[0], "sortedSessions");

        static void ToLiveMenu()
        {
            GameRun.ToMainMenu();
            // One press down from the first main-menu item selects the LIVE entry.
            GameRun.Press(GameRun.Down);
            GameRun.Press(GameRun.A);
            Assert.Equal("LiveMenuController", GameRun.Screen);
        }

        /// <summary>
        /// X in the LIVE menu hosts; then the peer joins and gets the players' colours.
        /// </summary>
        static Peer HostedAndJoined()
        {
            ToLiveMenu();
            GameRun.Press(GameRun.X);
            Assert.Equal("LobbyController", GameRun.Screen);
            // Hosted once the own player has had his GamerJoined (the session's first update).
            Until(() => Net.IsActive && Net.Players[0].Tag != null, "hosting");
            // The join completes only while the host runs frames, so GameRun.Step is passed as the
            // frame action.
            Peer peer = Peer.Join("Peer", Me, () => GameRun.Step());
            // The wait needs both the player count and a type-3 colour packet naming the peer. The
            // count can rise before the host has sent that colour.
            Until(() => Net.Players.Count == 2 && peer.Last(3, p => p.ReadString() == "Peer") != null, "the peer in the lobby", peer);
            return peer;
        }

        /// <summary>
        /// Both ready, with the host's settings: level03 once.
        /// </summary>
        static Peer Racing()
        {
            Peer peer = HostedAndJoined();
            // Two RB presses choose the map that the summary names. X marks the game ready, and
            // the peer's own flag completes the ready state for both players.
            GameRun.Press(GameRun.RB);
            GameRun.Press(GameRun.RB);
            GameRun.Press(GameRun.X);
            peer.Me.IsReady = true;
            Until(() => GameRun.Screen == "GameplayController" && peer.Session.SessionState == NetworkSessionState.Playing, "race started", peer);
            // Twelve extra frames let both sides settle into the race before a test acts.
            GameRun.Step(12);
            return peer;
        }

        static void Leave(Peer peer)
        {
            // The game leaves the session before the peer is disposed. Inventory is reset by hand
            // so the next test starts with no powerup held.
            Net.ExitGame();
            peer?.Dispose();
            GameRun.Game.Inventory = null;
            GameRun.ToTitle();
        }

        [Fact]
        public void TheBrowserListsAnotherProgramsSessionYRefreshesAndBGoesBack()
        {
            // The peer hosts before the LIVE menu opens, so the browser's first search can find
            // it.
            Peer peer = Peer.Host("Peer");
            try
            {
                ToLiveMenu();
                Until(() => Sessions.Exists(s => s.HostGamertag == "Peer"), "the peer's session listed", peer);
                // Under 100 ms the browser draws the host in green.
                Assert.InRange(Sessions.Find(s => s.HostGamertag == "Peer").QualityOfService.AverageRoundtripTime.TotalMilliseconds, 0, 100);

                // Disposing the peer ends its session. After the Y refresh, the peer's entry must
                // be gone once searching has stopped.
                peer.Dispose();
                GameRun.Press(GameRun.Y);
                Until(() => !Net.IsSearching && !Sessions.Exists(s => s.HostGamertag == "Peer"), "gone after a refresh");

                GameRun.Press(GameRun.B);
                Assert.Equal("MainMenuController", GameRun.Screen);
            }
            finally
            {
                Leave(peer);
            }
        }

        [Fact]
        public void XHostsAnotherProgramJoinsAndBothListBothPlayersWithTheirColours()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console output is captured so the test can check for an exception message printed
            // while the lobby was shown.
            Console.SetOut(output);
            Peer peer = null, third = null, fourth = null;
            try
            {
                peer = HostedAndJoined();
                // The lobby was shown while hosting, before the session was there.
                Assert.DoesNotContain("Object reference", output.ToString());

                Color own = Net.LocalPlayerColor, other = Info<Color>("Peer", "color");
                Assert.NotEqual(own, other);
                // Each type-3 packet the peer received must carry the colour that the game holds
                // for that player.
                Assert.Equal(own.ToVector4(), ReadColour(peer.Last(3, p => p.ReadString() == Me)));
                Assert.Equal(other.ToVector4(), ReadColour(peer.Last(3, p => p.ReadString() == "Peer")));
                // The game, not the peer, is the host of this session.
                Assert.True(peer.Gamer(Me).IsHost);

                // Two more fill the session: four players, four colours.
                third = Peer.Join("Third", Me, () => { peer.Update(); GameRun.Step(); });
                // Each later joiner's frame action also updates the peers already in the session,
                // so their join traffic gets handled.
                fourth = Peer.Join("Fourth", Me, () => { peer.Update(); third.Update(); GameRun.Step(); });
                Until(() => Net.Players.Count == 4 && Info("Fourth") != null, "four players", peer, third, fourth);
                // A set of four distinct colours shows that no two players share one.
                Assert.Equal(4, new HashSet<Color> { own, other, Info<Color>("Third", "color"), Info<Color>("Fourth", "color") }.Count);
            }
            finally
            {
                Console.SetOut(console);
                third?.Dispose();
                fourth?.Dispose();
                Leave(peer);
            }
        }

        /// <summary>
        /// Reads a type-3 packet that is already past its type byte: the gamertag string first,
        /// then the colour as four singles (RGBA).
        /// </summary>
        static Vector4 ReadColour(BinaryReader packet)
        {
            packet.ReadString();
            return new Vector4(packet.ReadSingle(), packet.ReadSingle(), packet.ReadSingle(), packet.ReadSingle());
        }

        [Fact]
        public void AJoinsAnotherProgramsSessionTakesItsSettingsAndColoursAlsoOfALaterPlayer()
        {
            Peer host = Peer.Host("Peer"), third = null;
            try
            {
                ToLiveMenu();
                Until(() => Sessions.Exists(s => s.HostGamertag == "Peer"), "the peer's session listed", host);
                // Down moves the browser selection until it rests on the peer's session.
                // selectedSession indexes the same sorted list.
                while (Sessions[GameRun.Get<int>(GameRun.Game.controlListeners[0], "selectedSession")].HostGamertag != "Peer")
                    GameRun.Press(GameRun.Down);
                GameRun.Press(GameRun.A);
                Until(() => Net.IsActive && Net.Players.Count == 2, "joined", host);
                Assert.False(Net.LocalPlayer.IsHost);

                // The host sends the race settings and the colours, as 001 does.
                host.Writer.Write((byte)2); host.Writer.Write(2); host.Writer.Write(1); host.Writer.Write(true); host.Send();
                SendColour(host, Me, Color.Yellow);
                // The first int of the type-2 packet becomes RaceStartMap and its bool becomes
                // ForceDarkness. The second int's effect is not checked here.
                Until(() => Net.RaceStartMap == 2 && Net.ForceDarkness && Net.LocalPlayerColor == Color.Yellow, "settings and colour", host);

                // A third program joins after this one; the host sends its colour.
                third = Peer.Join("Third", "Peer", () => { host.Update(); GameRun.Step(); });
                Until(() => Net.Players.Count == 3, "the third player listed", host, third);
                SendColour(host, "Third", Color.Red);
                Until(() => Info<Color>("Third", "color") == Color.Red, "the third player's colour", host, third);
            }
            finally
            {
                third?.Dispose();
                Leave(host);
            }
        }

        /// <summary>
        /// A type-3 packet carries a gamertag followed by a colour as a Vector4, and goes to every
        /// player.
        /// </summary>
        static void SendColour(Peer host, string gamertag, Color color)
        {
            host.Writer.Write((byte)3);
            host.Writer.Write(gamertag);
            host.Writer.Write(color.ToVector4());
            host.Send();
        }

        [Fact]
        public void TheHostsLobbySettingsReachTheOtherAndTheRaceStartsOnBothWhenAllAreReady()
        {
            Peer peer = null;
            try
            {
                peer = HostedAndJoined();
                GameRun.Press(GameRun.X);
                // X toggles ready, and the peer must see both the flag being set and the flag
                // being cleared.
                Until(() => peer.Gamer(Me).IsReady, "ready at the peer", peer);
                GameRun.Press(GameRun.X);
                Until(() => !peer.Gamer(Me).IsReady, "not ready at the peer", peer);

                // Start map 1 (its length falls to 2), one map less, storm on.
                GameRun.Press(GameRun.RB);
                GameRun.Press(GameRun.LT);
                GameRun.Press(GameRun.Y);
                // The peer must receive a type-2 packet with start map 1, length 1 and the storm
                // flag set.
                Until(() => peer.Last(2, p => p.ReadInt32() == 1 && p.ReadInt32() == 1 && p.ReadBoolean()) != null, "settings at the peer", peer);
                GameRun.Press(GameRun.RT);
                // RT adds one map back, so the second int becomes 2 while the start map stays 1.
                Until(() => peer.Last(2, p => p.ReadInt32() == 1 && p.ReadInt32() == 2) != null, "one map more at the peer", peer);

                GameRun.Press(GameRun.X);
                // Five frames pass to show that the game's own ready flag does not start the race
                // while the peer is still not ready.
                GameRun.Step(5);
                Assert.Equal("LobbyController", GameRun.Screen);
                peer.Me.IsReady = true;
                Until(() => GameRun.Screen == "GameplayController" && peer.Session.SessionState == NetworkSessionState.Playing, "race started", peer);
                // The race runs on map index 1, the start map chosen in the lobby.
                Assert.Equal(1, GameRun.Game.ActiveMapIndex);
                GameRun.Step(10);
                Assert.False(Net.IsInLobby);
                Assert.Equal(NetworkSessionState.Playing, peer.Session.SessionState);
            }
            finally
            {
                Leave(peer);
            }
        }

        [Fact]
        public void InTheRaceEachDrawsTheOthersBallWithItsIceAndFire()
        {
            Peer peer = null;
            try
            {
                peer = Racing();
                Ball ball = GameRun.Scene.PlayerBall;
                // A type-0 packet is the ball state: the position as two singles, then a single,
                // an int, a bool and the map index. Only the position and the map are checked.
                Until(() => peer.Last(0) != null, "the game's ball at the peer", peer);
                BinaryReader sent = peer.Last(0);
                Vector2 position = new Vector2(sent.ReadSingle(), sent.ReadSingle());
                // The 36-unit tolerance allows for the ball moving between the packet being sent
                // and this read.
                Assert.True(Vector2.Distance(position, ball.Position) < 36, position + " " + ball.Position);
                sent.ReadSingle();
                sent.ReadInt32();
                sent.ReadBoolean();
                // Map index 2 is the map chosen in Racing.
                Assert.Equal(2, sent.ReadInt32());

                // The peer's ball, frozen and lit, on the same map.
                peer.Writer.Write((byte)0); peer.Writer.Write(new Vector2(300, 100)); peer.Writer.Write(1f);
                peer.Writer.Write(2000); peer.Writer.Write(true); peer.Writer.Write(2);
                // This packet is sent with SendDataOptions.None, unlike Peer.Send, which always
                // uses ReliableInOrder.
                peer.Me.SendData(peer.Writer, SendDataOptions.None);
                // remoteBall is fetched once and its fields are then polled, so the game must
                // update that same object in place.
                object remote = Info<object>("Peer", "remoteBall");
                Until(() => GameRun.Get<bool>(remote, "exists"), "the peer's ball", peer);
                Assert.Equal(new Vector2(300, 100), GameRun.Get<Vector2>(remote, "position"));
                GameRun.Step(5);
                GameRun.Scene.Draw(GameRun.Game.GraphicsDevice, new GameTime());
                Assert.Equal(Info<Color>("Peer", "color"), GameRun.Get<Color>(remote, "color"));
                // A freeze time between 1 and 2000 means the sent value of 2000 has started
                // counting down but not run out.
                Assert.InRange(GameRun.Get<int>(remote, "freezeTime"), 1, 2000);
                Assert.NotEmpty(GameRun.Get<System.Collections.IList>(remote, "fireParticles"));
            }
            finally
            {
                Leave(peer);
            }
        }

        [Fact]
        public void MultiplayerPowerupsAreUsedOnTheChosenPlayerAndActOnTheOther()
        {
            Peer peer = null;
            try
            {
                peer = Racing();
                // Picked up on level03, used with the right stick up-right: player slot 1, the peer.
                Ball ball = GameRun.Scene.PlayerBall;
                // There are four pickup tiles on level03. After the loop, powerup ids 2, 3, 5 and
                // 6 must each have reached the peer.
                foreach (Point tile in new[] { new Point(3, 5), new Point(6, 5), new Point(12, 5), new Point(14, 5) })
                {
                    // Touching it from half a tile above, clear of the finish below the last one.
                    ball.Position = Maps.Tile(tile.X, tile.Y) - new Vector2(0, 18);
                    GameRun.Step(2);
                    // Out of the finish's way while it shrinks, into the closed room of the start.
                    ball.Position = Maps.Tile(1, 1);
                    Until(() => GameRun.Game.Inventory != null, "picked up at " + tile, peer);
                    // The id is read before use because using the powerup clears Inventory.
                    byte id = GameRun.Game.Inventory.ID();
                    // Holding the stick up-right for two frames aims the powerup at player slot 1.
                    GameRun.Hold(GameRun.RightStickUp, true);
                    GameRun.Hold(GameRun.RightStickRight, true);
                    GameRun.Step(2);
                    GameRun.Hold(GameRun.RightStickUp, false);
                    GameRun.Hold(GameRun.RightStickRight, false);
                    Assert.Null(GameRun.Game.Inventory);
                    Until(() => peer.Last(4, p => p.ReadByte() == id) != null, "powerup " + id + " at the peer", peer);
                }
                Assert.NotNull(peer.Last(4, p => p.ReadByte() == 2));
                Assert.NotNull(peer.Last(4, p => p.ReadByte() == 3));
                Assert.NotNull(peer.Last(4, p => p.ReadByte() == 5));
                Assert.NotNull(peer.Last(4, p => p.ReadByte() == 6));
                // The forced gravity lets this program turn the peer's maze.
                Until(() => peer.Last(5) != null, "control at the peer", peer);

                // The peer's powerups act on this program.
                NetworkGamer game = peer.Gamer(Me);
                // In these type-4 packets to the game, id 2 turns the maze by pi, 6 forces
                // gravity, 5 restarts the level on the same map and 3 grants protection.
                SendPowerup(peer, game, 2);
                Until(() => GameRun.Get<float>(GameRun.Scene, "rotationModifier") == MathHelper.Pi, "maze turned", peer);
                SendPowerup(peer, game, 6);
                Until(() => GameRun.Game.IsGravityForced, "gravity forced", peer);
                // The scene is kept so the restart can be detected as a new Scene object.
                Scene scene = GameRun.Scene;
                SendPowerup(peer, game, 5);
                Until(() => GameRun.Scene != scene, "level restarted", peer);
                Assert.Equal(2, GameRun.Game.ActiveMapIndex);
                SendPowerup(peer, game, 3);
                Until(() => GameRun.Game.HasProtection, "protected", peer);
                // Protected, a powerup goes back to its sender.
                peer.Received.Clear();
                SendPowerup(peer, game, 2);
                Until(() => peer.Last(4, p => p.ReadByte() == 2) != null, "reflected to the peer", peer);
            }
            finally
            {
                Leave(peer);
            }
        }

        /// <summary>
        /// A type-4 packet carries one powerup id and is sent only to the given gamer.
        /// </summary>
        static void SendPowerup(Peer peer, NetworkGamer to, byte id)
        {
            peer.Writer.Write((byte)4);
            peer.Writer.Write(id);
            peer.Send(to);
        }

        [Fact]
        public void AfterTheRaceBothTimesShowAndTheHostReturnsEveryoneToTheLobby()
        {
            Peer peer = null;
            try
            {
                peer = Racing();
                // A type-1 packet carries an int finish time, which the game stores on the peer's
                // remote ball.
                peer.Writer.Write((byte)1); peer.Writer.Write(42); peer.Send();
                Until(() => GameRun.Get<int>(Info<object>("Peer", "remoteBall"), "finishTime") == 42, "the peer's time", peer);

                // level03's finish is tile (14, 6).
                GameRun.Scene.PlayerBall.Position = Maps.Tile(14, 6);
                Until(() => GameRun.Screen == "LobbyController" && GameRun.Get<bool>(GameRun.Game.controlListeners[0], "endGameStat"), "statistics", peer);
                // The game's own finish time goes out to the peer as a type-1 packet too.
                Until(() => peer.Last(1, p => p.ReadInt32() == GameRun.Game.FinishDuration) != null, "the game's time at the peer", peer);
                Until(() => Net.IsInLobby && peer.Session.SessionState == NetworkSessionState.Lobby, "back in the lobby state on both", peer);
                // Back in the lobby, the local player's ready flag has been cleared.
                Assert.False(Net.LocalPlayer.IsReady);

                GameRun.Press(GameRun.X);
                // Pressing X while the statistics are shown clears endGameStat.
                Assert.False(GameRun.Get<bool>(GameRun.Game.controlListeners[0], "endGameStat"));
            }
            finally
            {
                Leave(peer);
            }
        }

        [Fact]
        public void AvatarsAreExchangedAndAPlayerWhoLeavesIsRemoved()
        {
            Peer peer = null;
            try
            {
                peer = Racing();
                Until(() => peer.Last(8) != null, "the game's avatar at the peer", peer);
                BinaryReader avatar = peer.Last(8);
                // A type-8 packet is the raw avatar description, so it fills the whole packet
                // after the type byte.
                Assert.Equal(Gamer.SignedInGamers[0].Avatar.Description, avatar.ReadBytes((int)avatar.BaseStream.Length - 1));

                peer.Writer.Write((byte)8); peer.Writer.Write(peer.Me.SignedInGamer.Avatar.Description); peer.Send();
                Until(() => Info<AvatarRenderer>("Peer", "avatarRenderer") != null, "the peer's avatar", peer);
                AvatarAnimation animation = Info<AvatarAnimation>("Peer", "avatarAnimation");
                // A type-9 packet carries an animation preset as an int, and the peer's animation
                // object must be replaced.
                peer.Writer.Write((byte)9); peer.Writer.Write((int)AvatarAnimationPreset.Celebrate); peer.Send();
                Until(() => Info<AvatarAnimation>("Peer", "avatarAnimation") != animation, "the peer's animation", peer);
                // The game's next idle animation reaches the peer.
                peer.Received.Clear();
                GameRun.Game.ChangeLocalPlayerAvatarAnimation();
                Until(() => peer.Last(9) != null, "the game's animation at the peer", peer);

                peer.Dispose();
                // Once the peer is disposed, the game must drop it, keep only its own player and
                // stay in the lobby screen.
                Until(() => Net.Players.Count == 1, "the peer removed");
                Assert.Equal("LobbyController", GameRun.Screen);
            }
            finally
            {
                Leave(peer);
            }
        }

        [Fact]
        public void WhenTheLastOtherPlayerLeavesAfterTheFinishTheOwnTimeStays()
        {
            Peer peer = null;
            try
            {
                peer = Racing();
                GameRun.Scene.PlayerBall.Position = Maps.Tile(14, 6);
                Until(() => GameRun.Screen == "LobbyController", "finished", peer);
                // This is the finish time recorded when the game crossed the finish.
                int time = GameRun.Game.FinishDuration;
                // More frames pass after the finish before the peer leaves.
                GameRun.Step(12, 500);

                peer.Dispose();
                Until(() => Net.Players.Count == 1, "the peer removed");
                GameRun.Step(2);
                // The peer's removal must not change the game's own finish time.
                Assert.Equal(time, GameRun.Game.FinishDuration);
            }
            finally
            {
                Leave(peer);
            }
        }
    }
}
