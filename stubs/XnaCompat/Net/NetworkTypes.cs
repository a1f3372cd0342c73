// A plain stand-in for Xbox LIVE / System Link sessions carried over loopback TCP
// (Microsoft.Xna.Framework.Net of XNA 3.1): the enums, session properties, found sessions and
// event arguments that the games name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { SystemLink, PlayerMatch }

    public enum NetworkSessionState { Lobby, Playing }

    /// <summary>Every option travels over TCP, so all arrive reliably and in order.</summary>
    public enum SendDataOptions { None, ReliableInOrder, Chat }

    /// <summary>Searchable integer values of a session; null leaves a slot out of a search.</summary>
    public class NetworkSessionProperties
    {
        internal readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }
    }

    public class QualityOfService
    {
        internal QualityOfService(TimeSpan averageRoundtripTime) { AverageRoundtripTime = averageRoundtripTime; }

        /// <summary>Measured by the search: the mean time of a few query round trips to the host.</summary>
        public TimeSpan AverageRoundtripTime { get; private set; }
    }

    public class AvailableNetworkSession
    {
        internal readonly IPEndPoint EndPoint;

        internal AvailableNetworkSession(IPEndPoint endPoint, string hostGamertag, TimeSpan roundtrip)
        {
            EndPoint = endPoint;
            HostGamertag = hostGamertag;
            QualityOfService = new QualityOfService(roundtrip);
        }

        public string HostGamertag { get; private set; }
        public QualityOfService QualityOfService { get; private set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions) { }

        public void Dispose() { }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        internal HostChangedEventArgs(NetworkGamer newHost) { NewHost = newHost; }
        public NetworkGamer NewHost { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs { }

    public class GameEndedEventArgs : EventArgs { }

    /// <summary>Never raised: the stand-in has no invites.</summary>
    public class InviteAcceptedEventArgs : EventArgs
    {
        internal InviteAcceptedEventArgs() { }
        public SignedInGamer Gamer { get; private set; }
        public bool IsCurrentSession { get; private set; }
    }
}
