// A plain stand-in for Xbox LIVE / System Link sessions carried over loopback TCP
// (Microsoft.Xna.Framework.Net.NetworkSession of XNA 3.1). Every session listens on the first free
// port of a small range at the address named by the XNA_SYSTEMLINK_ADDRESS setting (by default this
// machine's loopback). The host answers searches and joins there and relays every message between its
// clients; Find asks each port of the range. When the host leaves, the gamer who joined first becomes
// host and the others reconnect to him. Received messages and the events they cause are handled
// inside Update. Begin* work runs on a pool thread; its callback runs later on the game's thread
// (GamerServicesComponent.Update), never inside the Begin call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        const int FirstPort = 31310, PortCount = 8, Pings = 4, HandshakeTimeout = 10000;
        const byte Query = 1, Info = 2, Join = 3, Welcome = 4, Refused = 5, Rejoin = 6, Joined = 7, Left = 8,
            Ready = 9, Start = 10, End = 11, Data = 12;

        /// <summary>The setting XNA_SYSTEMLINK_ADDRESS names this machine's address for sessions; unset, the loopback.</summary>
        static readonly IPAddress Address = IPAddress.Parse(Environment.GetEnvironmentVariable("XNA_SYSTEMLINK_ADDRESS") ?? IPAddress.Loopback.ToString());
        /// <summary>Sessions of other programs are not listed or joined.</summary>
        static readonly string Title = Assembly.GetEntryAssembly() == null ? "" : Assembly.GetEntryAssembly().GetName().Name;

        internal readonly object Sync = new object();
        readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
        readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly List<Connection> clients = new List<Connection>();
        readonly ConcurrentQueue<KeyValuePair<Connection, byte[]>> inbox = new ConcurrentQueue<KeyValuePair<Connection, byte[]>>();
        readonly List<Action> events = new List<Action>();
        NetworkSessionType type;
        NetworkSessionProperties properties = new NetworkSessionProperties();
        NetworkSessionState state = NetworkSessionState.Lobby;
        TcpListener listener;
        Connection hostConnection;
        LocalNetworkGamer local;
        int nextId;
        bool disposed;

        internal NetworkGamer Host;

        NetworkSession()
        {
            AllGamers = new GamerCollection<NetworkGamer>(gamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(remoteGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
        }

        /// <summary>
        /// This stub never raises this event, since it has no invites; XNA 3.1 raises it when a
        /// local gamer accepts a game invite.
        /// </summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public int MaxGamers { get; set; }
        /// <summary>
        /// Lost hands the session to the gamer who joined first whatever this is set to, unlike XNA
        /// 3.1, where a session without host migration ends when its host leaves.
        /// </summary>
        public bool AllowHostMigration { get; set; }
        public bool AllowJoinInProgress { get; set; }
        public NetworkSessionState SessionState { get { return state; } }
        public bool IsHost { get { return Host == local; } }

        public bool IsEveryoneReady
        {
            get
            {
                lock (Sync)
                {
                    return gamers.TrueForAll(delegate(NetworkGamer gamer) { return gamer.isReady; });
                }
            }
        }

        bool Joinable
        {
            get { return !disposed && IsHost && gamers.Count < MaxGamers && (state == NetworkSessionState.Lobby || AllowJoinInProgress); }
        }

        #region Create, find and join

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            AsyncCallback callback, object asyncState)
        {
            return BeginCreate(sessionType, maxLocalGamers, maxGamers, 0, null, callback, asyncState);
        }

        /// <summary>The session's one local gamer is the first signed-in gamer.</summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            // Here maxLocalGamers and privateGamerSlots have no effect and only the first
            // signed-in gamer joins, whereas XNA 3.1 limits the local gamers by maxLocalGamers and
            // keeps privateGamerSlots for invited gamers.
            return Run(delegate
            {
                NetworkSession session = new NetworkSession();
                session.type = sessionType;
                session.MaxGamers = maxGamers;
                session.properties = sessionProperties ?? session.properties;
                session.Listen();
                session.Add(session.local = new LocalNetworkGamer(session, session.nextId, Gamer.SignedInGamers[0], session.Port), false);
                session.Host = session.local;
                return session;
            }, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)Wait(result);
        }

        /// <summary>Lists the joinable sessions of this program, of the type and properties asked for,
        /// hosted at the configured address.</summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // Only the PortCount ports from FirstPort, at one configured address, are asked, so at
            // most that many sessions can be found, whereas XNA 3.1 searches Xbox LIVE or the
            // local subnet; maxLocalGamers has no effect here.
            return Run(delegate
            {
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                for (int port = FirstPort; port < FirstPort + PortCount; port++)
                {
                    IPEndPoint endPoint = new IPEndPoint(Address, port);
                    try
                    {
                        Connection connection = Connection.Open(endPoint);
                        Stopwatch watch = Stopwatch.StartNew();
                        BinaryReader info = null;
                        for (int i = 0; i < Pings; i++)
                        {
                            connection.Send(Frame(Query, null));
                            info = new BinaryReader(new MemoryStream(connection.Read()));
                        }
                        TimeSpan roundtrip = watch.Elapsed / Pings;
                        connection.Close();

                        info.ReadByte();
                        bool joinable = info.ReadBoolean();
                        string hostGamertag = info.ReadString();
                        NetworkSession session = new NetworkSession();
                        session.ReadSettings(info);
                        if (joinable && session.type == sessionType && Matches(searchProperties, session.properties))
                        {
                            found.Add(new AvailableNetworkSession(endPoint, hostGamertag, roundtrip));
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (SocketException)
                    {
                    }
                }
                return new AvailableNetworkSessionCollection(found);
            }, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)Wait(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Run(delegate
            {
                NetworkSession session = new NetworkSession();
                try
                {
                    session.Listen();
                    SignedInGamer signedInGamer = Gamer.SignedInGamers[0];
                    Connection connection = Connection.Open(availableSession.EndPoint);
                    session.hostConnection = connection;
                    connection.Send(Frame(Join, delegate(BinaryWriter w)
                    {
                        w.Write(Title);
                        w.Write(signedInGamer.Gamertag);
                        w.Write(session.Port);
                    }));
                    BinaryReader welcome = new BinaryReader(new MemoryStream(connection.Read()));
                    if (welcome.ReadByte() != Welcome)
                    {
                        // A full or closed session makes EndJoin throw InvalidOperationException
                        // in this stub, unlike XNA 3.1, which throws NetworkSessionJoinException.
                        throw new InvalidOperationException("The session is full or no longer open to joining gamers.");
                    }
                    connection.Handshaken();
                    session.ReadSettings(welcome);
                    int localId = welcome.ReadInt32();
                    int hostId = welcome.ReadInt32();
                    for (int count = welcome.ReadInt32(); count > 0; count--)
                    {
                        int id = welcome.ReadInt32();
                        string gamertag = welcome.ReadString();
                        bool ready = welcome.ReadBoolean();
                        int port = welcome.ReadInt32();
                        session.Add(id == localId ? session.local = new LocalNetworkGamer(session, id, signedInGamer, port)
                            : new NetworkGamer(session, id, gamertag, port), ready);
                    }
                    session.Host = session.FindGamer(hostId);
                    session.StartReading(connection);
                }
                catch (Exception)
                {
                    session.Dispose();
                    throw;
                }
                return session;
            }, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)Wait(result);
        }

        /// <summary>The stand-in has no invites, so no invite can have been accepted.</summary>
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            // This always throws, unlike XNA 3.1, which joins the session whose invite a local
            // gamer accepted.
            throw new InvalidOperationException("No game invite has been accepted.");
        }

        static bool Matches(NetworkSessionProperties search, NetworkSessionProperties hosted)
        {
            for (int i = 0; search != null && i < search.values.Length; i++)
            {
                if (search.values[i].HasValue && search.values[i] != hosted.values[i])
                {
                    return false;
                }
            }
            return true;
        }

        void WriteSettings(BinaryWriter w)
        {
            w.Write((int)type);
            w.Write(MaxGamers);
            w.Write((int)state);
            foreach (int? value in properties.values)
            {
                w.Write(value.HasValue);
                w.Write(value ?? 0);
            }
        }

        void ReadSettings(BinaryReader r)
        {
            type = (NetworkSessionType)r.ReadInt32();
            MaxGamers = r.ReadInt32();
            state = (NetworkSessionState)r.ReadInt32();
            for (int i = 0; i < properties.values.Length; i++)
            {
                bool hasValue = r.ReadBoolean();
                int value = r.ReadInt32();
                properties.values[i] = hasValue ? value : (int?)null;
            }
        }

        #endregion

        #region Game calls

        /// <summary>Handles what the peers sent since the last call and raises the events it causes.</summary>
        public void Update()
        {
            lock (Sync)
            {
                KeyValuePair<Connection, byte[]> message;
                while (inbox.TryDequeue(out message))
                {
                    Handle(message.Key, message.Value);
                }
                for (int i = 0; i < events.Count; i++)
                {
                    events[i]();
                }
                events.Clear();
            }
        }

        /// <summary>As in XNA, the state changes and GameStarted is raised at the next Update, here as at the peers.</summary>
        public void StartGame()
        {
            lock (Sync)
            {
                if (state == NetworkSessionState.Lobby)
                {
                    inbox.Enqueue(new KeyValuePair<Connection, byte[]>(null, Frame(Start, null)));
                    Forward(Frame(Start, null), null, -1);
                }
            }
        }

        /// <summary>As in XNA, the state changes and GameEnded is raised at the next Update, here as at the peers.</summary>
        public void EndGame()
        {
            lock (Sync)
            {
                if (state == NetworkSessionState.Playing)
                {
                    inbox.Enqueue(new KeyValuePair<Connection, byte[]>(null, Frame(End, null)));
                    Forward(Frame(End, null), null, -1);
                }
            }
        }

        public void Dispose()
        {
            lock (Sync)
            {
                disposed = true;
                if (listener != null)
                {
                    listener.Stop();
                }
                if (hostConnection != null)
                {
                    hostConnection.Close();
                }
                foreach (Connection client in clients)
                {
                    client.Close();
                }
            }
        }

        internal void SetReady(NetworkGamer gamer, bool ready)
        {
            lock (Sync)
            {
                gamer.isReady = ready;
                Forward(Frame(Ready, delegate(BinaryWriter w) { w.Write(gamer.Id); w.Write(ready); }), null, -1);
            }
        }

        /// <summary>Sends to the recipient, or to every gamer when it is null.</summary>
        internal void Send(LocalNetworkGamer sender, byte[] data, NetworkGamer recipient)
        {
            lock (Sync)
            {
                int to = recipient == null ? -1 : recipient.Id;
                Deliver(sender, to, data);
                if (to != local.Id)
                {
                    Forward(Frame(Data, delegate(BinaryWriter w)
                    {
                        w.Write(sender.Id);
                        w.Write(to);
                        w.Write(data.Length);
                        w.Write(data);
                    }), null, to);
                }
            }
        }

        #endregion

        #region Messages

        void Handle(Connection from, byte[] frame)
        {
            if (frame == null)
            {
                Lost(from);
                return;
            }
            BinaryReader r = new BinaryReader(new MemoryStream(frame));
            switch (r.ReadByte())
            {
                case Join:
                    Admit(from, r.ReadString(), r.ReadString(), r.ReadInt32());
                    break;
                case Rejoin:
                    from.Gamer = FindGamer(r.ReadInt32());
                    clients.Add(from);
                    break;
                case Joined:
                    Add(new NetworkGamer(this, r.ReadInt32(), r.ReadString(), r.ReadInt32()), false);
                    break;
                case Left:
                    Remove(FindGamer(r.ReadInt32()));
                    break;
                case Ready:
                    FindGamer(r.ReadInt32()).isReady = r.ReadBoolean();
                    Forward(frame, from, -1);
                    break;
                case Start:
                    SetState(NetworkSessionState.Playing);
                    break;
                case End:
                    SetState(NetworkSessionState.Lobby);
                    break;
                case Data:
                    NetworkGamer sender = FindGamer(r.ReadInt32());
                    int to = r.ReadInt32();
                    Deliver(sender, to, r.ReadBytes(r.ReadInt32()));
                    Forward(frame, from, to);
                    break;
            }
        }

        /// <summary>The host lets a gamer in: he gets the session and its gamers, the others get him.</summary>
        void Admit(Connection from, string title, string gamertag, int port)
        {
            if (!Joinable || title != Title)
            {
                from.Send(Frame(Refused, null));
                from.Close();
                return;
            }
            NetworkGamer gamer = new NetworkGamer(this, nextId, gamertag, port);
            Forward(Frame(Joined, delegate(BinaryWriter w) { w.Write(gamer.Id); w.Write(gamertag); w.Write(port); }), null, -1);
            Add(gamer, false);
            from.Gamer = gamer;
            clients.Add(from);
            from.Send(Frame(Welcome, delegate(BinaryWriter w)
            {
                WriteSettings(w);
                w.Write(gamer.Id);
                w.Write(Host.Id);
                w.Write(gamers.Count);
                foreach (NetworkGamer g in gamers)
                {
                    w.Write(g.Id);
                    w.Write(g.Gamertag);
                    w.Write(g.isReady);
                    w.Write(g.Port);
                }
            }));
        }

        /// <summary>A connection closed: a client left the host, or the host left and the gamer who
        /// joined first takes over.</summary>
        void Lost(Connection from)
        {
            if (from == hostConnection)
            {
                hostConnection = null;
                Remove(Host);
                Host = gamers[0];
                if (Host != local)
                {
                    try
                    {
                        hostConnection = Connection.Open(new IPEndPoint(Address, Host.Port));
                        hostConnection.Handshaken();
                        hostConnection.Send(Frame(Rejoin, delegate(BinaryWriter w) { w.Write(local.Id); }));
                        StartReading(hostConnection);
                    }
                    catch (SocketException)
                    {
                    }
                }
                NetworkGamer newHost = Host;
                events.Add(delegate { if (HostChanged != null) HostChanged(this, new HostChangedEventArgs(newHost)); });
            }
            else if (clients.Remove(from) && from.Gamer != null && gamers.Contains(from.Gamer))
            {
                Forward(Frame(Left, delegate(BinaryWriter w) { w.Write(from.Gamer.Id); }), from, -1);
                Remove(from.Gamer);
            }
        }

        /// <summary>The host passes a message on to the clients it is meant for; a client sends its
        /// own messages to the host.</summary>
        void Forward(byte[] frame, Connection from, int to)
        {
            if (IsHost)
            {
                foreach (Connection client in clients)
                {
                    if (client != from && client.Gamer != null && (to < 0 || client.Gamer.Id == to))
                    {
                        client.Send(frame);
                    }
                }
            }
            else if (from == null && hostConnection != null)
            {
                hostConnection.Send(frame);
            }
        }

        void Deliver(NetworkGamer sender, int to, byte[] data)
        {
            if (to < 0 || to == local.Id)
            {
                local.Received.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, data));
            }
        }

        void SetState(NetworkSessionState newState)
        {
            if (state == newState)
            {
                return;
            }
            state = newState;
            if (newState == NetworkSessionState.Playing)
            {
                events.Add(delegate { if (GameStarted != null) GameStarted(this, new GameStartedEventArgs()); });
            }
            else
            {
                events.Add(delegate { if (GameEnded != null) GameEnded(this, new GameEndedEventArgs()); });
            }
        }

        void Add(NetworkGamer gamer, bool ready)
        {
            gamer.isReady = ready;
            gamers.Add(gamer);
            if (gamer is LocalNetworkGamer)
            {
                localGamers.Add((LocalNetworkGamer)gamer);
            }
            else
            {
                remoteGamers.Add(gamer);
            }
            nextId = Math.Max(nextId, gamer.Id + 1);
            events.Add(delegate { if (GamerJoined != null) GamerJoined(this, new GamerJoinedEventArgs(gamer)); });
        }

        void Remove(NetworkGamer gamer)
        {
            gamers.Remove(gamer);
            remoteGamers.Remove(gamer);
            events.Add(delegate { if (GamerLeft != null) GamerLeft(this, new GamerLeftEventArgs(gamer)); });
        }

        NetworkGamer FindGamer(int id)
        {
            return gamers.Find(delegate(NetworkGamer gamer) { return gamer.Id == id; });
        }

        #endregion

        #region Connections

        int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>Listens on the first free port of the range; every connection is read on its own thread.</summary>
        void Listen()
        {
            for (int port = FirstPort; listener == null; port++)
            {
                TcpListener candidate = new TcpListener(Address, port);
                try
                {
                    candidate.Start();
                    listener = candidate;
                }
                catch (SocketException)
                {
                    if (port == FirstPort + PortCount - 1)
                    {
                        throw;
                    }
                }
            }
            Thread thread = new Thread(delegate()
            {
                try
                {
                    while (true)
                    {
                        StartReading(new Connection(listener.AcceptTcpClient()));
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Answers searches at once; queues everything else, and the closing, for Update.</summary>
        void StartReading(Connection connection)
        {
            Thread thread = new Thread(delegate()
            {
                try
                {
                    while (true)
                    {
                        byte[] frame = connection.Read();
                        if (frame[0] == Query)
                        {
                            connection.Send(InfoFrame());
                        }
                        else
                        {
                            inbox.Enqueue(new KeyValuePair<Connection, byte[]>(connection, frame));
                        }
                    }
                }
                catch (Exception)
                {
                    inbox.Enqueue(new KeyValuePair<Connection, byte[]>(connection, null));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        byte[] InfoFrame()
        {
            lock (Sync)
            {
                return Frame(Info, delegate(BinaryWriter w)
                {
                    w.Write(Joinable);
                    w.Write(Host.Gamertag);
                    WriteSettings(w);
                });
            }
        }

        static byte[] Frame(byte kind, Action<BinaryWriter> body)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(kind);
            if (body != null)
            {
                body(w);
            }
            w.Flush();
            return stream.ToArray();
        }

        /// <summary>A TCP connection carrying length-prefixed frames.</summary>
        sealed class Connection
        {
            readonly TcpClient client;
            readonly BinaryReader reader;
            readonly BinaryWriter writer;
            public NetworkGamer Gamer;

            public Connection(TcpClient client)
            {
                this.client = client;
                client.NoDelay = true;
                reader = new BinaryReader(client.GetStream());
                writer = new BinaryWriter(client.GetStream());
            }

            /// <summary>Connects; replies must come within the handshake timeout until Handshaken.</summary>
            public static Connection Open(IPEndPoint endPoint)
            {
                TcpClient client = new TcpClient(endPoint.AddressFamily);
                client.Connect(endPoint);
                client.ReceiveTimeout = HandshakeTimeout;
                return new Connection(client);
            }

            public void Handshaken()
            {
                client.ReceiveTimeout = 0;
            }

            public byte[] Read()
            {
                int length = reader.ReadInt32();
                byte[] frame = reader.ReadBytes(length);
                if (frame.Length < length)
                {
                    throw new EndOfStreamException();
                }
                return frame;
            }

            public void Send(byte[] frame)
            {
                try
                {
                    lock (writer)
                    {
                        writer.Write(frame.Length);
                        writer.Write(frame);
                        writer.Flush();
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }

            public void Close()
            {
                client.Close();
            }
        }

        #endregion

        #region Asynchronous calls

        /// <summary>Runs the work on a pool thread; End waits for it, and the callback is posted to
        /// the game's thread once the work is done.</summary>
        static IAsyncResult Run(Func<object> work, AsyncCallback callback, object asyncState)
        {
            AsyncResult result = new AsyncResult(asyncState);
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    result.Value = work();
                }
                catch (Exception e)
                {
                    result.Error = e;
                }
                result.Done.Set();
                if (callback != null)
                {
                    GamerServicesComponent.Post(delegate { callback(result); });
                }
            });
            return result;
        }

        static object Wait(IAsyncResult asyncResult)
        {
            AsyncResult result = (AsyncResult)asyncResult;
            result.Done.WaitOne();
            if (result.Error != null)
            {
                throw result.Error;
            }
            return result.Value;
        }

        sealed class AsyncResult : IAsyncResult
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public object Value;
            public Exception Error;

            public AsyncResult(object asyncState) { AsyncState = asyncState; }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return Done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return Done.WaitOne(0); } }
        }

        #endregion
    }
}
