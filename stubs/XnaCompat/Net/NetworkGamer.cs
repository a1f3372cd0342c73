// A plain stand-in for Xbox LIVE / System Link sessions carried over loopback TCP
// (Microsoft.Xna.Framework.Net of XNA 3.1): the gamers of a session. Voice is not carried, so no
// gamer has voice, talks or is muted.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession Session;
        internal readonly int Id;
        internal readonly int Port;
        internal bool isReady;

        internal NetworkGamer(NetworkSession session, int id, string gamertag, int port)
            : base(gamertag)
        {
            Session = session;
            Id = id;
            Port = port;
        }

        public bool IsLocal { get { return this is LocalNetworkGamer; } }
        public bool IsHost { get { return Session.Host == this; } }
        public bool HasVoice { get { return false; } }
        public bool IsTalking { get { return false; } }
        public bool IsMutedByLocalUser { get { return false; } }

        /// <summary>Set by the gamer's own program; the change reaches every peer.</summary>
        public bool IsReady
        {
            get { return isReady; }
            set { Session.SetReady(this, value); }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal readonly Queue<KeyValuePair<NetworkGamer, byte[]>> Received = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, int id, SignedInGamer signedInGamer, int port)
            : base(session, id, signedInGamer.Gamertag, port)
        {
            SignedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer { get; private set; }

        public bool IsDataAvailable
        {
            get { lock (Session.Sync) return Received.Count > 0; }
        }

        /// <summary>Sends to every gamer of the session, this one included.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.Send(this, data.TakeData(), null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            Session.Send(this, data.TakeData(), recipient);
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            lock (Session.Sync)
            {
                KeyValuePair<NetworkGamer, byte[]> packet = Received.Dequeue();
                sender = packet.Key;
                data.SetData(packet.Value);
                return packet.Value.Length;
            }
        }

        /// <summary>Parties are an Xbox LIVE service the stand-in does not have: nothing is sent.</summary>
        public void SendPartyInvites() { }
    }
}
