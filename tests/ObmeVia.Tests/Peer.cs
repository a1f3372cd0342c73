using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace ObmeVia.Tests
{
    /// <summary>
    /// The other program of a System Link session, played by the test: a session of a gamer of its
    /// own name over the Net stand-in's loopback connections, which sends and reads packets in
    /// NetworkController's layout (a type byte, then the fields).
    /// </summary>
    sealed class Peer : IDisposable
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        public readonly NetworkSession Session;
        public readonly List<byte[]> Received = new List<byte[]>();
        public readonly PacketWriter Writer = new PacketWriter();
        readonly PacketReader reader = new PacketReader();

        Peer(NetworkSession session)
        {
            Session = session;
        }

        /// <summary>
        /// Starts a session call as a gamer of the given name (the stand-in's sessions take the
        /// first signed-in gamer, so a gamer of that name stands first until the call is done)
        /// and runs the other side's frames until it is done.
        /// </summary>
        static Peer AsGamer(string gamertag, Func<IAsyncResult> begin, Func<IAsyncResult, NetworkSession> end, Action frame)
        {
            FieldInfo all = typeof(SignedInGamer).GetField("all", Members);
            object signedIn = all.GetValue(null);
            string setting = Environment.GetEnvironmentVariable("XNA_GAMERTAG");
            Environment.SetEnvironmentVariable("XNA_GAMERTAG", gamertag);
            try
            {
                SignedInGamer gamer = (SignedInGamer)Activator.CreateInstance(typeof(SignedInGamer), Members, null, new object[] { PlayerIndex.One }, null);
                all.SetValue(null, Activator.CreateInstance(typeof(GamerCollection<SignedInGamer>), Members, null, new object[] { new[] { gamer } }, null));
                IAsyncResult result = begin();
                for (int i = 0; i < 1000 && !result.IsCompleted; i++)
                    frame();
                return new Peer(end(result));
            }
            finally
            {
                all.SetValue(null, signedIn);
                Environment.SetEnvironmentVariable("XNA_GAMERTAG", setting);
            }
        }

        static NetworkSessionProperties Race()
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = 0;
            return properties;
        }

        /// <summary>
        /// Hosts a race session as 001 does.
        /// </summary>
        public static Peer Host(string gamertag)
        {
            return AsGamer(gamertag, () => NetworkSession.BeginCreate(NetworkSessionType.SystemLink, 1, 4, 0, Race(), null, null),
                NetworkSession.EndCreate, () => Thread.Sleep(2));
        }

        /// <summary>
        /// Joins the race session that the given gamer hosts, running the host's frames meanwhile.
        /// </summary>
        public static Peer Join(string gamertag, string hostGamertag, Action hostFrame)
        {
            AvailableNetworkSession found = null;
            foreach (AvailableNetworkSession session in NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.SystemLink, 1, Race(), null, null)))
                if (session.HostGamertag == hostGamertag)
                    found = session;
            Assert.NotNull(found);
            return AsGamer(gamertag, () => NetworkSession.BeginJoin(found, null, null), NetworkSession.EndJoin, hostFrame);
        }

        public LocalNetworkGamer Me => Session.LocalGamers[0];

        public NetworkGamer Gamer(string gamertag) => new List<NetworkGamer>(Session.AllGamers).Find(g => g.Gamertag == gamertag);

        /// <summary>
        /// Handles what arrived and keeps the packets.
        /// </summary>
        public void Update()
        {
            Session.Update();
            while (Me.IsDataAvailable)
            {
                NetworkGamer sender;
                Me.ReceiveData(reader, out sender);
                Received.Add(reader.ReadBytes(reader.Length));
            }
        }

        /// <summary>
        /// The last packet of the type that matches, read past its type byte; null if none came.
        /// </summary>
        public BinaryReader Last(byte type, Func<BinaryReader, bool> match = null)
        {
            for (int i = Received.Count - 1; i >= 0; i--)
            {
                if (Received[i][0] == type && (match == null || match(Packet(i))))
                    return Packet(i);
            }
            return null;
        }

        BinaryReader Packet(int i)
        {
            BinaryReader packet = new BinaryReader(new MemoryStream(Received[i]));
            packet.ReadByte();
            return packet;
        }

        /// <summary>
        /// Sends what the writer holds, to everybody or to one gamer.
        /// </summary>
        public void Send(NetworkGamer to = null)
        {
            if (to == null)
                Me.SendData(Writer, SendDataOptions.ReliableInOrder);
            else
                Me.SendData(Writer, SendDataOptions.ReliableInOrder, to);
        }

        public void Dispose()
        {
            Session.Dispose();
        }
    }
}
