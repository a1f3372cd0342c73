// Stands in for XNA 3.1's SignedInGamer and its profile types (Microsoft.Xna.Framework.GamerServices),
// the players signed in to the Xbox sign-in host service: a plain stand-in. PlayerIndex.One is always
// signed in; another player signs in when his gamepad is connected; nobody signs out during a run.
// The gamertag is the XNA_GAMERTAG environment variable, else the program's name: stable across runs
// and distinct per program (a second copy of the same program gets its own tag through XNA_GAMERTAG).
// Players Two to Four get that tag followed by their number. The avatar derives from the gamertag.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class SignedInGamer : Gamer
    {
        static volatile GamerCollection<SignedInGamer> all =
            new GamerCollection<SignedInGamer>(new SignedInGamer[] { new SignedInGamer(PlayerIndex.One) });

        readonly PlayerIndex playerIndex;
        readonly AvatarDescription avatar;
        readonly GamerPrivileges privileges = new GamerPrivileges();
        readonly GamerPresence presence = new GamerPresence();
        readonly GameDefaults gameDefaults = new GameDefaults();

        SignedInGamer(PlayerIndex playerIndex)
            : base(GamertagFor(playerIndex))
        {
            this.playerIndex = playerIndex;
            avatar = AvatarDescription.FromGamertag(Gamertag);
            Console.WriteLine("[GamerServices] {0} signed in as \"{1}\" (setting: XNA_GAMERTAG)", playerIndex, Gamertag);
        }

        public PlayerIndex PlayerIndex { get { return playerIndex; } }

        /// <summary>Signed in to the stand-in service, whose sessions run on this machine's network.</summary>
        public bool IsSignedInToLive { get { return true; } }

        public GamerPrivileges Privileges { get { return privileges; } }
        public GamerPresence Presence { get { return presence; } }
        public GameDefaults GameDefaults { get { return gameDefaults; } }
        public AvatarDescription Avatar { get { return avatar; } }

        /// <summary>The stand-in service keeps no friends lists: always empty.</summary>
        public FriendCollection GetFriends()
        {
            return new FriendCollection();
        }

        /// <summary>A new collection each time a gamer signs in, so a reader on another thread keeps a stable one.</summary>
        internal static GamerCollection<SignedInGamer> All { get { return all; } }

        /// <summary>Signs in the players Two to Four whose gamepad is connected (main thread).</summary>
        internal static void SignInConnectedPads()
        {
            for (PlayerIndex index = PlayerIndex.Two; index <= PlayerIndex.Four; index++)
            {
                bool signedIn = false;
                foreach (SignedInGamer gamer in all)
                {
                    signedIn |= gamer.playerIndex == index;
                }
                if (!signedIn && GamePad.GetState(index).IsConnected)
                {
                    List<SignedInGamer> gamers = new List<SignedInGamer>(all);
                    gamers.Add(new SignedInGamer(index));
                    all = new GamerCollection<SignedInGamer>(gamers);
                }
            }
        }

        static string GamertagFor(PlayerIndex index)
        {
            string gamertag = Environment.GetEnvironmentVariable("XNA_GAMERTAG");
            if (String.IsNullOrEmpty(gamertag))
            {
                gamertag = Assembly.GetEntryAssembly().GetName().Name;
            }
            return index == PlayerIndex.One ? gamertag : gamertag + " " + ((int)index + 1);
        }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return true; } }
    }

    /// <summary>What the gamer's friends would see he is doing; the stand-in only keeps it.</summary>
    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    /// <summary>
    /// The presence modes the games name; they also set modes by raw number, which the enum holds
    /// as they are.
    /// </summary>
    public enum GamerPresenceMode
    {
        AtMenu,
        Multiplayer,
        OnlineVersus,
        SinglePlayer,
        WaitingForPlayers,
        WaitingInLobby
    }

    /// <summary>The gamer's profile settings: the stand-in's profiles keep the defaults.</summary>
    public sealed class GameDefaults
    {
        public bool InvertYAxis { get { return false; } }
    }

    public sealed class FriendGamer : Gamer
    {
        FriendGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    public sealed class FriendCollection : GamerCollection<FriendGamer>
    {
        internal FriendCollection()
            : base(new FriendGamer[0])
        {
        }
    }
}
