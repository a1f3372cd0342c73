/*
 * Wraps one multiplayer network session for a racing game: hosting, finding, joining (also by
 * invite), starting, ending and leaving it, and relaying game state between players as typed
 * packets. Every outgoing message writes a leading type byte and then its fields into the shared
 * PacketWriter, and sends it from the first local gamer. Update pumps the session, which raises
 * the session events handled here, then drains incoming packets through CheckNetworkTraffic, which
 * dispatches on that byte. The host owns the four-color palette and the race settings and
 * rebroadcasts them when players join, leave or settings change; clients accept them only from the
 * host. Per-player state lives in each gamer's Tag as a PlayerInfo.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace ObmeVia
{
    public class NetworkController
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        /// <summary>
        /// Null means no session. IsActive, Update and most send methods test it. ExitGame disposes
        /// it and clears it again.
        /// </summary>
        private NetworkSession networkSession;
        /// <summary>
        /// Set to Pending by StartAsyncSessionSearch, and back to Idle by FinishAsyncSessionSearch
        /// or ExitGame.
        /// </summary>
        private AsyncState searching = AsyncState.Idle;
        /// <summary>
        /// Index into GameConfig.mapRotation. RaceLength counts the maps raced from there, and the
        /// setters keep start plus length within the rotation.
        /// </summary>
        private int raceStartMap;
        private int raceLength;
        private bool forceDarkness = false;
        /// <summary>
        /// The local player's color is kept here rather than in a PlayerInfo. A host reserves it
        /// from the palette when the session is created; a client receives it in a type 3 packet
        /// that carries its own gamertag.
        /// </summary>
        private Color localPlayerColor;
        /// <summary>
        /// Handle of the pending BeginFind. While it is non-null, FinishAsyncSessionSearch will
        /// still end the search.
        /// </summary>
        private IAsyncResult findResult;

        /// <summary>
        /// Reused by every send method. Each message is written in full and then handed to SendData
        /// before the next one starts.
        /// </summary>
        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        /// <summary>
        /// Colors the host can still hand out. ReserveColor takes from the front and UnreserveColor
        /// puts a color back at the front.
        /// </summary>
        List<Color> availableColors = new List<Color>();

        public bool IsSearching { get { return searching == AsyncState.Pending; } }
        public bool IsActive { get { return networkSession != null; } }
        /// <summary>
        /// These members dereference networkSession, so they are only valid while IsActive is true.
        /// LocalPlayer is the first local gamer, and sessions here are created and found with one
        /// local gamer.
        /// </summary>
        public GamerCollection<NetworkGamer> Players { get { return networkSession.AllGamers; } }
        public LocalNetworkGamer LocalPlayer { get { return networkSession.LocalGamers[0]; } }
        public bool IsEveryoneReady { get { return networkSession.IsEveryoneReady; } }
        public bool IsInLobby { get { return networkSession.SessionState == NetworkSessionState.Lobby; } }
        /// <summary>
        /// Slot index in NetworkSessionProperties. Hosting and searching both set slot 0 to Race,
        /// so a search matches only sessions created with that value.
        /// </summary>
        enum SessionProperty
        {
            GameMode = 0,
        }
        enum GameModes
        {
            Race
        }

        /// <summary>
        /// Re-scans the signed-in profiles on every read, looking for the one whose PlayerIndex
        /// matches Game.ActivePlayerIndex. When no profile matches, the getter sends the game back
        /// to the title screen as a side effect and returns null.
        /// </summary>
        public static SignedInGamer LocalPlayerOffline
        {
            get
            {
                foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == Game.ActivePlayerIndex)
                    {
                        return gamer;
                    }
                }
                
                // All signed-in gamers may have been removed while we were running.
                Game.ReturnToTitleScreen();
                return null;
            }
        }

        public static bool IsLiveAvailable
        {
            get
            {
                // Each use of LocalPlayerOffline is a fresh search. The null test comes first, so
                // the member reads after it are skipped when no profile is found.
                if (LocalPlayerOffline != null && LocalPlayerOffline.IsSignedInToLive && LocalPlayerOffline.Privileges.AllowOnlineSessions)
                {
                    return true;
                }
                return false;
            }
        }

        public Color LocalPlayerColor
        {
            get { return localPlayerColor; }
        }

        public int RaceStartMap
        {
            get { return raceStartMap; }
            set
            {
                // Out-of-range values, below 0 or at or beyond the rotation length, are ignored
                // and nothing is broadcast. Example: rotation length 10, race length 4, start set
                // to 8 gives 8 + 4 = 12 > 10, so the length shrinks to 2.
                if (value > -1 && value < GameConfig.mapRotation.Length)
                {
                    raceStartMap = value;
                    if (raceStartMap + raceLength > GameConfig.mapRotation.Length)
                    {
                        raceLength = GameConfig.mapRotation.Length - raceStartMap;
                    }
                    // Broadcasts only when hosting; SendMatchProperties returns at once otherwise.
                    SendMatchProperties();
                }
            }
        }

        public int RaceLength
        {
            get { return raceLength; }
            set
            {
                // The length is first clamped to the maps remaining after the start, then raised
                // to at least 1. Example: start 7 in a rotation of 10, value 5 becomes 3; value 0
                // becomes 1.
                raceLength = value;
                if (raceStartMap + raceLength > GameConfig.mapRotation.Length)
                {
                    raceLength = GameConfig.mapRotation.Length - raceStartMap;
                }
                if (raceLength < 1)
                    raceLength = 1;
                SendMatchProperties();
            }
        }

        public bool ForceDarkness
        {
            get { return forceDarkness; }
            set
            {
                // Any change is pushed to clients through SendMatchProperties.
                forceDarkness = value;
                SendMatchProperties();
            }
        }

        public NetworkController()
        {
            // The handler is attached to the static event, so an invite accepted at any time, even
            // outside a session, is recorded in invitedGamerList.
            NetworkSession.InviteAccepted += OnInviteAccepted;
        }

        /// <summary>
        /// Filled by OnInviteAccepted, then consumed and cleared by JoinInvitedGame.
        /// </summary>
        List<SignedInGamer> invitedGamerList;

        public bool HasPendingInvite
        {
            get { return invitedGamerList != null && invitedGamerList.Count > 0; }
        }

        public PlayerIndex InvitedPlayerIndex
        {
            get
            {
                // Falls back to PlayerIndex.One when nothing is pending, so callers should test
                // HasPendingInvite first.
                if (!HasPendingInvite)
                    return PlayerIndex.One;
                return invitedGamerList[0].PlayerIndex;
            }
        }

        /// <summary>
        /// Must run every frame. networkSession.Update raises the GameStarted, GamerJoined and
        /// related events below, and the packets it receives are then read in CheckNetworkTraffic.
        /// </summary>
        public void Update()
        {
            if (networkSession != null)
            {
                networkSession.Update();
                CheckNetworkTraffic();
            }
        }

        /// <summary>
        /// Starts an asynchronous create with 1 local gamer, up to 4 gamers and 0 private slots.
        /// The cap of 4 equals the number of palette colors. The callback is expected to pass its
        /// result to GetHostingResults.
        /// </summary>
        public void StartHostingGame(AsyncCallback callback)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[(int)SessionProperty.GameMode] = (int)GameModes.Race;
            NetworkSession.BeginCreate(GameConfig.NetworkSessionTypeToUse, 1, 4, 0, properties, callback, null);
        }

        /// <summary>
        /// Order matters here. The palette is reset before the host reserves a color (Green, the
        /// first entry), and colors are broadcast before event handlers are attached. If
        /// GamerJoined is later raised for the local gamer, OnGamerJoined reuses localPlayerColor
        /// instead of reserving a second color.
        /// </summary>
        public void GetHostingResults(IAsyncResult createResult)
        {
            networkSession = NetworkSession.EndCreate(createResult);
            networkSession.AllowHostMigration = true;
            ResetColors();
            localPlayerColor = ReserveColor();
            SendColorProperties();
            SubscribeToEvents();
        }

        /// <summary>
        /// The callback is expected to pass its result to GetJoiningResults.
        /// </summary>
        public void StartJoiningGame(AvailableNetworkSession session, AsyncCallback callback)
        {
            NetworkSession.BeginJoin(session, callback, null);
        }

        /// <summary>
        /// Any exception from EndJoin is logged and leaves networkSession null. Returning false
        /// tells the caller that no session exists.
        /// </summary>
        public bool GetJoiningResults(IAsyncResult joinResult)
        {
            try
            {
                networkSession = NetworkSession.EndJoin(joinResult);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                networkSession = null;
            }

            if (networkSession == null)
            {
                return false;
            }

            return DoJoiningStuff();
        }

        /// <summary>
        /// Tags every gamer already present with a white placeholder PlayerInfo; the real colors
        /// arrive later in type 3 packets from the host. Also attaches the session event handlers,
        /// and it returns true on every path shown.
        /// </summary>
        public bool DoJoiningStuff()
        {
            networkSession.AllowHostMigration = true;
            foreach (NetworkGamer gamer in Players)
            {
                gamer.Tag = new PlayerInfo(null, Color.White);
            }
            SubscribeToEvents();
            return true;
        }

        public void StartGame()
        {
            // Only the host can start, and only once every gamer is ready.
            if (networkSession != null && networkSession.IsHost && networkSession.IsEveryoneReady)
            {
                networkSession.StartGame();

                //Change status here
                if (Game.NetworkController.Players.Count < 3)
                {
                    Game.NetworkController.SetPresence(GamerPresenceMode.OnlineVersus, 0);
                }
                else
                {
                    Game.NetworkController.SetPresence(GamerPresenceMode.Multiplayer, 0);
                }
            }
        }

        public void EndGame()
        {
            // Only the host ends the game; the others learn of it through the GameEnded event.
            if (networkSession != null && networkSession.IsHost)
            {
                networkSession.EndGame();
            }
        }

        /// <summary>
        /// Disposes the session and resets the search state. findResult is not touched here.
        /// </summary>
        public void ExitGame()
        {
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }
            searching = AsyncState.Idle;
        }

        /// <summary>
        /// Searches for sessions with one local gamer and the same game-mode property used when
        /// hosting. The callback is expected to pass its result to FinishAsyncSessionSearch.
        /// </summary>
        public void StartAsyncSessionSearch(AsyncCallback callback)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[(int)SessionProperty.GameMode] = (int)GameModes.Race;
            findResult = NetworkSession.BeginFind(GameConfig.NetworkSessionTypeToUse, 1, properties, callback, null);
            searching = AsyncState.Pending;
        }

        /// <summary>
        /// Returns null when no find is pending, for example after AbortFind has already ended it.
        /// findResult is cleared before EndFind, so a repeated call returns null.
        /// </summary>
        public AvailableNetworkSessionCollection FinishAsyncSessionSearch(IAsyncResult searchResult)
        {
            if (findResult == null)
                return null;
            findResult = null;
            AvailableNetworkSessionCollection sessionCollection =
                NetworkSession.EndFind(searchResult);
            searching = AsyncState.Idle;
            return sessionCollection;
        }

        /// <summary>
        /// Ends a pending search through FinishAsyncSessionSearch using the stored handle, and
        /// discards the sessions it found.
        /// </summary>
        public void AbortFind()
        {
            if (findResult != null)
            {
                FinishAsyncSessionSearch(findResult);
                findResult = null;
            }
        }

        /// <summary>
        /// Joins using the gamer recorded by OnInviteAccepted. Errors are logged and reported as
        /// false.
        /// </summary>
        public bool JoinInvitedGame()
        {
            try
            {
                networkSession = NetworkSession.JoinInvited(invitedGamerList);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                networkSession = null;
            }
            // The invite is cleared whether or not the join worked, so HasPendingInvite turns
            // false either way.
            invitedGamerList = null;

            if (networkSession == null)
            {
                return false;
            }

            return DoJoiningStuff();
        }

        /// <summary>
        /// Called once for each new session, from GetHostingResults or DoJoiningStuff.
        /// </summary>
        private void SubscribeToEvents()
        {
            networkSession.GameStarted += OnGameStarted;
            networkSession.GameEnded += OnGameEnded;
            networkSession.GamerLeft += OnGamerLeft;
            networkSession.GamerJoined += OnGamerJoined;
            networkSession.HostChanged += OnHostChanged;
        }

        private void OnInviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            if (e.IsCurrentSession)
                return; // Already in this game.

            // A new list replaces any earlier one, so only the latest invited gamer is kept.
            invitedGamerList = new List<SignedInGamer>();
            invitedGamerList.Add(e.Gamer);
        }

        /// <summary>
        /// Each machine sends its own avatar description when the game starts. Every remote gamer
        /// then gets a fresh RemoteBall, and ball and finish-time packets are ignored until that
        /// exists. Finally the control listeners are cleared and a new GameplayController is
        /// constructed without keeping a reference to it.
        /// </summary>
        private void OnGameStarted(object sender, GameStartedEventArgs e)
        {
            SendAvatarDescription(networkSession.LocalGamers[0].SignedInGamer.Avatar);
            foreach (NetworkGamer gamer in Players)
            {
                if (!gamer.IsLocal)
                {
                    (gamer.Tag as PlayerInfo).RemoteBall = new RemoteBall(17f);
                }
            }
            Game.controlListeners.Clear();
            new GameplayController();
        }

        private void OnGameEnded(object sender, GameEndedEventArgs e)
        {
            // Clearing ready means the next StartGame waits for everyone to ready up again.
            LocalPlayer.IsReady = false;
        }

        private void OnGamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Drops the local reference to the leaving gamer if it was the one being controlled.
            if (Game.ControlledPlayer == e.Gamer)
            {
                Game.ControlledPlayer = null;
            }
            // If no remote gamer is left mid-race on an active map, the race is finished for the
            // local player.
            if (networkSession.RemoteGamers.Count < 1 && networkSession.SessionState == NetworkSessionState.Playing && Game.ActiveMapIndex > -1)
            {
                Game.OnLastMapFinished();
            }
            if (networkSession == null || !networkSession.LocalGamers[0].IsHost)
            {
                return;
            }

            // The host returns the leaver's color to the front of the palette, so the next joiner
            // receives it, and rebroadcasts all colors.
            UnreserveColor((e.Gamer.Tag as PlayerInfo).Color);
            SendColorProperties();
        }

        private void OnGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Clients tag the newcomer with a white placeholder until the host's color packet
            // arrives.
            if (networkSession == null || !networkSession.LocalGamers[0].IsHost)
            {
                e.Gamer.Tag = new PlayerInfo(null, Color.White);
                return;
            }
            // The host gives the local gamer its own color and every remote gamer the next free
            // one. Example: host Green, the first remote gets Blue. It then broadcasts colors and
            // race settings so the newcomer has both.
            e.Gamer.Tag = new PlayerInfo(null, e.Gamer.IsLocal ? localPlayerColor : ReserveColor());
            SendColorProperties();
            SendMatchProperties();
        }

        private void OnHostChanged(object sender, HostChangedEventArgs e)
        {
            // A newly promoted host rebuilds the palette from what is currently assigned. Example:
            // the old Green host left, we are Blue and another player is Yellow, so the palette
            // becomes Green, Red.
            if (e.NewHost == LocalPlayer)
            {
                ResetColors();
                availableColors.Remove(localPlayerColor);
                foreach (NetworkGamer gamer in Players)
                {
                    if (!gamer.IsLocal)
                    {
                        availableColors.Remove((gamer.Tag as PlayerInfo).Color);
                    }
                }
                SendColorProperties();
                SendMatchProperties();
            }
        }

        /// <summary>
        /// Type 0, sent unreliably and only during play. The field order must match the reads in
        /// case 0 of CheckNetworkTraffic.
        /// </summary>
        public void SendBallData(Ball ball)
        {
            if (networkSession == null || networkSession.SessionState != NetworkSessionState.Playing)
            {
                return;
            }

            byte type = 0;
            packetWriter.Write(type);
            packetWriter.Write(ball.Position);
            packetWriter.Write(ball.Rotation);
            packetWriter.Write(ball.FreezeTime);
            packetWriter.Write(ball.LightUp);
            packetWriter.Write(Game.ActiveMapIndex);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
        }

        public void SendFinishTime(int seconds)
        {
            if (networkSession == null)
            {
                return;
            }

            // Type 1 is sent reliably and in order, so a finish time is not lost the way a ball
            // update may be.
            byte type = 1;
            packetWriter.Write(type);
            packetWriter.Write(seconds);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// Drains every queued packet. Packets whose sender is local are skipped, so every send
        /// method that also needs a local effect applies it directly. The first byte selects the
        /// message, and the reads that follow must match the write order of the matching send
        /// method.
        /// </summary>
        private void CheckNetworkTraffic()
        {
            if (networkSession == null)
            {
                return;
            }

            while (networkSession.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender;
                networkSession.LocalGamers[0].ReceiveData(packetReader, out sender);

                if (!sender.IsLocal)
                {
                    byte type = packetReader.ReadByte();
                    switch (type)
                    {
                        case 0: //update info of the ball
                            // Ignored until OnGameStarted has created a RemoteBall for this
                            // sender.
                            if ((sender.Tag as PlayerInfo).RemoteBall != null)
                            {
                                (sender.Tag as PlayerInfo).RemoteBall.Position = packetReader.ReadVector2();
                                (sender.Tag as PlayerInfo).RemoteBall.Rotation = packetReader.ReadSingle();
                                (sender.Tag as PlayerInfo).RemoteBall.FreezeTime = packetReader.ReadInt32();
                                // The lit flag is read before the map index because SendBallData
                                // writes LightUp before ActiveMapIndex.
                                bool lit = packetReader.ReadBoolean();
                                (sender.Tag as PlayerInfo).RemoteBall.MapIndex = packetReader.ReadInt32();
                                (sender.Tag as PlayerInfo).RemoteBall.Exists = true;
                                if (lit)
                                {
                                    (sender.Tag as PlayerInfo).RemoteBall.LightUp();
                                }
                            }
                            break;
                        case 1: //send finishing time
                            if ((sender.Tag as PlayerInfo).RemoteBall != null)
                            {
                                (sender.Tag as PlayerInfo).RemoteBall.FinishTime = packetReader.ReadInt32();
                            }
                            break;
                        case 2: //send race info
                            // Applied only when we are a client and the packet comes from the
                            // host. The values go through the property setters so their clamping
                            // applies. Those setters call SendMatchProperties, which returns at
                            // once for a client.
                            if (!LocalPlayer.IsHost && sender.IsHost)
                            {
                                RaceStartMap = packetReader.ReadInt32();
                                RaceLength = packetReader.ReadInt32();
                                ForceDarkness = packetReader.ReadBoolean();
                            }
                            else
                            {
                                packetReader.ReadInt32();
                                packetReader.ReadInt32();
                            }
                            break;
                        case 3: //send player colors
                            // The payload is a gamertag and a color, and the color is applied to
                            // the gamer with that tag. Packets from non-hosts are read and then
                            // dropped.
                            string gamertag = packetReader.ReadString();
                            Color color = new Color(packetReader.ReadVector4());
                            if (!sender.IsHost)
                            {
                                break;
                            }
                            foreach (NetworkGamer gamer in Players)
                            {
                                if (gamer.Gamertag == gamertag)
                                {
                                    if (gamer.IsLocal)
                                    {
                                        localPlayerColor = color;
                                    }
                                    else
                                    {
                                        (gamer.Tag as PlayerInfo).Color = color;
                                    }
                                }
                            }
                            break;
                        case 4:  //usePowerup
                            // The sender targeted us with a powerup; the byte overload of
                            // UsePowerup decides between applying it and reflecting it back.
                            byte powerup = packetReader.ReadByte();
                            UsePowerup(powerup, sender);
                            break;
                        case 5:  //change control
                            float sceneRotation = packetReader.ReadSingle();
                            // The sender's color is passed along with the angle.
                            Game.ForceGravityAngle(sceneRotation, (sender.Tag as PlayerInfo).Color);
                            break;
                        case 6:  //add teleport effect
                            Vector2 position = packetReader.ReadVector2();
                            Game.AddTeleportEffect(position);
                            break;
                        case 7:  //play powerup sound
                            byte id = packetReader.ReadByte();
                            Game.PlayPowerupSound(id);
                            break;
                        case 8:  //receiving someone's avatar data
                            // Everything after the type byte is the avatar description, so the
                            // buffer size is the packet length minus 1.
                            byte[] desc = new byte[packetReader.Length - 1];
                            packetReader.Read(desc, 0, packetReader.Length - 1);
                            AvatarDescription avatarDescription = new AvatarDescription(desc);

                            foreach (NetworkGamer gamer in Players)
                            {
                                if (gamer.Gamertag == sender.Gamertag)
                                {
                                    (gamer.Tag as PlayerInfo).InitAvatar(avatarDescription);
                                }
                            }
                            break;
                        case 9:
                            // The animation preset travels as an int, matching the cast in
                            // SendAvatarAnim.
                            AvatarAnimationPreset animation = (AvatarAnimationPreset)packetReader.ReadInt32();
                            foreach (NetworkGamer gamer in Players)
                            {
                                if (gamer.Gamertag == sender.Gamertag)
                                {
                                    (gamer.Tag as PlayerInfo).ChangeAvatarAnimation(animation);
                                }
                            }
                            break;
                    }
                }
            }
        }

        public void SendMatchProperties()
        {
            // Only the host broadcasts race settings; type 2 is reliable and in order.
            if (networkSession == null || !LocalPlayer.IsHost)
            {
                return;
            }

            byte type = 2;
            packetWriter.Write(type);
            packetWriter.Write(raceStartMap);
            packetWriter.Write(raceLength);
            packetWriter.Write(forceDarkness);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
        }

        public void SendColorProperties()
        {
            if(networkSession == null || !LocalPlayer.IsHost)
            {
                return;
            }

            byte type;
            // Sends one type 3 packet per gamer. Example: 3 players produce 3 packets, each
            // carrying a gamertag and that gamer's color as a Vector4.
            foreach (NetworkGamer gamer in Players)
            {
                type = 3;
                packetWriter.Write(type);
                packetWriter.Write(gamer.Gamertag);
                if (gamer.IsLocal)
                {
                    packetWriter.Write(localPlayerColor.ToVector4());
                }
                else
                {
                    packetWriter.Write((gamer.Tag as PlayerInfo).Color.ToVector4());
                }
                networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
            }
        }

        private void ResetColors()
        {
            // A fixed order, so a fresh host always takes Green and joiners follow in the order
            // Blue, Yellow, Red.
            availableColors = new List<Color>();
            availableColors.Add(Color.Green);
            availableColors.Add(Color.Blue);
            availableColors.Add(Color.Yellow);
            availableColors.Add(Color.Red);
        }

        private Color ReserveColor()
        {
            // Throws if the palette is empty. The session cap of four gamers matches the four
            // colors.
            Color color = availableColors[0];
            availableColors.RemoveAt(0);
            return color;
        }

        private void UnreserveColor(Color color)
        {
            // The color goes back at the front, so it is the next one handed out.
            availableColors.Insert(0, color);
        }

        public NetworkGamer FindGamerForColor(Color color)
        {
            // The local color is checked first because the local gamer's PlayerInfo does not hold
            // it. Returns null when no gamer has the color.
            if (localPlayerColor == color)
            {
                return LocalPlayer;
            }

            foreach (NetworkGamer gamer in Players)
            {
                if (!gamer.IsLocal && (gamer.Tag as PlayerInfo).Color == color)
                {
                    return gamer;
                }
            }
            return null;
        }

        public void UsePowerup(NetworkGamer targetGamer, Powerup powerup)
        {
            // ForceGravity also acts on the user through AffectSelf before it is applied to the
            // target.
            if (powerup is ForceGravity)
            {
                powerup.AffectSelf(targetGamer);
            }
            // A local target has the powerup applied directly. A remote target gets a type 4
            // packet sent only to it, while a type 7 sound packet goes to everyone; the local
            // avatar reacts unless Game.HasProtection is set.
            if (targetGamer.IsLocal)
            {
                powerup.Affect();
            }
            else
            {
                byte type = 4;
                packetWriter.Write(type);
                packetWriter.Write(powerup.ID());
                networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder, targetGamer);

                type = 7;
                packetWriter.Write(type);
                packetWriter.Write(powerup.ID());
                networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);

                if (!Game.HasProtection)
                {
                    Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleIdleLookAround);
                }
            }
        }

        /// <summary>
        /// Maps a received powerup id to its powerup and, unless protected, starts a matching local
        /// avatar animation; Reflect has no animation. An unknown id does nothing. With protection,
        /// the powerup is reflected back to the sender through the other overload; without it, the
        /// powerup is applied locally.
        /// </summary>
        public void UsePowerup(byte id, NetworkGamer sender)
        {
            Powerup powerup = null;
            switch (id)
            {
                case Scene.PowerupHighGravity:
                    powerup = new HighGravity();
                    if (!Game.HasProtection)
                    {
                        Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleIdleStretch);
                    }
                    break;
                case Scene.PowerupLowGravity:
                    powerup = new LowGravity();
                    if (!Game.HasProtection)
                    {
                        Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleLaugh);
                    }
                    break;
                case Scene.PowerupRotateMap:
                    powerup = new RotateMap();
                    if (!Game.HasProtection)
                    {
                        Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleIdleCheckHand);
                    }
                    break;
                case Scene.PowerupReflect:
                    powerup = new Reflect();
                    break;
                case Scene.PowerupTeleport:
                    powerup = new Teleport();
                    if (!Game.HasProtection)
                    {
                        Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleCry);
                    }
                    break;
                case Scene.PowerupRestartLevel:
                    powerup = new RestartLevel();
                    if (!Game.HasProtection)
                    {
                        Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleIdleShiftWeight);
                    }
                    break;
                case Scene.PowerupForceGravity:
                    powerup = new ForceGravity();
                    if (!Game.HasProtection)
                    {
                        Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.MaleIdleStretch);
                    }
                    break;
            }

            if (powerup == null)
            {
                return;
            }

            if (!sender.IsLocal)
            {
                // The reflect cue plays for any powerup coming from a remote sender, whether or
                // not it gets reflected.
                Game.ReflectCue.Play();
            }

            if (Game.HasProtection)
            {
                UsePowerup(sender, powerup);
            }
            else
            {
                powerup.Affect();
            }
        }

        public void ControlGamer(float sceneRotation, NetworkGamer controlledGamer)
        {
            // Type 5 is sent unreliably to the controlled gamer only, who then calls
            // ForceGravityAngle with our color.
            byte type = 5;
            packetWriter.Write(type);
            packetWriter.Write(sceneRotation);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None, controlledGamer);
        }

        public void AddTeleportEffect(Vector2 position)
        {
            // Type 6 goes to everyone, who each add the effect at the given position.
            byte type = 6;
            packetWriter.Write(type);
            packetWriter.Write(position);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
        }

        public void SendAvatarDescription(AvatarDescription avatarDescription)
        {
            // Type 8 carries the raw description bytes after the type byte. Our own PlayerInfo is
            // set directly, because local packets are skipped on receipt.
            byte type = 8;
            packetWriter.Write(type);
            packetWriter.Write(avatarDescription.Description);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);

            foreach (NetworkGamer gamer in Players)
            {
                if (gamer.Gamertag == networkSession.LocalGamers[0].Gamertag)
                {
                    (gamer.Tag as PlayerInfo).InitAvatar(avatarDescription);
                }
            }
        }

        public void SetPresence(GamerPresenceMode presenceMode, int presenceValue)
        {
            // Skipped when no profile matches; in that case LocalPlayerOffline has already sent
            // the game back to the title screen.
            if (LocalPlayerOffline != null)
            {
                LocalPlayerOffline.Presence.PresenceMode = presenceMode;
                LocalPlayerOffline.Presence.PresenceValue = presenceValue;
            }
        }

        public void AnimateAvatars(GameTime gameTime)
        {
            foreach (NetworkGamer gamer in Players)
            {
                // Gamers without a Tag yet are skipped.
                if (gamer.Tag != null)
                    (gamer.Tag as PlayerInfo).Animate(gameTime);
            }
        }

        public void SendAvatarAnim(AvatarAnimationPreset animation)
        {
            // Type 9 is sent unreliably and also applied to our own entry directly, since our own
            // packets are not processed on receipt.
            byte type = 9;
            packetWriter.Write(type);
            packetWriter.Write((int)animation);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
            foreach (NetworkGamer gamer in Players)
            {
                if (gamer.Gamertag == networkSession.LocalGamers[0].Gamertag)
                {
                    (gamer.Tag as PlayerInfo).ChangeAvatarAnimation(animation);
                }
            }
        }

        public enum AsyncState
        {
            /// <summary>
            /// There is no search pending.
            /// </summary>
            Idle,

            /// <summary>
            /// An asynchronous operation is pending.
            /// </summary>
            Pending,

            /// <summary>
            /// The search has finished.
            /// </summary>
            Completed,
        }
    }
}
