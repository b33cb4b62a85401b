// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (Xbox Live / System Link sessions), which MonoGame lacks.
// Like System Link on one machine: the host listens on a TCP port and the others connect to it. The address and
// port come from the environment variables PIXELANIMATOR_NET_HOST (default "localhost") and PIXELANIMATOR_NET_PORT
// (default 31074). Each message is a frame: int32 length, then a kind byte and its fields:
// 'Q' room query, answered by 'I' (host gamertag, gamer count, open public slots, session type);
// 'J' join (gamertags), answered by 'W' (every gamer's id and gamertag, the joiner's own last) or a closed connection;
// 'A' gamer added (id, gamertag); 'L' gamer left (id); 'D' data (sender id, packet bytes).
// The host relays every client frame to the other clients. Background threads only read and queue frames;
// Update handles them and raises the events on the caller's thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A room of gamers exchanging packets over loopback TCP, hosted by one copy of the game.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        private const int DefaultPort = 31074;

        private object m_lock = new object();
        private TcpListener m_listener;
        private List<TcpClient> m_clients = new List<TcpClient>();
        private Queue<byte[]> m_incoming = new Queue<byte[]>();
        private SortedList<int, string> m_roster = new SortedList<int, string>();
        private List<NetworkGamer> m_gamers = new List<NetworkGamer>();
        private List<LocalNetworkGamer> m_locals = new List<LocalNetworkGamer>();
        private NetworkSessionType m_type;
        private int m_publicSlots;
        private int m_nextId;
        private bool m_disposed;

        private NetworkSession()
        {
            AllGamers = new GamerCollection<NetworkGamer>(m_gamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(m_locals);
        }

        /// <summary>Every gamer in the session, in the host's order.</summary>
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        /// <summary>The gamers of this machine.</summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        /// <summary>True when this copy hosts the room.</summary>
        public bool IsHost
        {
            get { return m_listener != null; }
        }

        /// <summary>Kept for the caller; the host never migrates.</summary>
        public bool AllowHostMigration { get; set; }

        /// <summary>Kept for the caller; joining is always allowed while public slots are open.</summary>
        public bool AllowJoinInProgress { get; set; }

        /// <summary>Raised by Update when a gamer entered.</summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        /// <summary>Raised by Update when a gamer left.</summary>
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        /// <summary>Raised by Update when the host left.</summary>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>Never raised: the stand-in has no game start.</summary>
        public event EventHandler<GameStartedEventArgs> GameStarted
        {
            add { }
            remove { }
        }

        /// <summary>Never raised: the stand-in has no game end.</summary>
        public event EventHandler<GameEndedEventArgs> GameEnded
        {
            add { }
            remove { }
        }

        /// <summary>Never raised: there is no invitation service.</summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Hosts a room at the configured address and port; throws when it cannot listen there.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            NetworkSession session = new NetworkSession();
            session.m_type = sessionType;
            session.m_publicSlots = maxGamers - privateGamerSlots;
            foreach (SignedInGamer gamer in localGamers)
            {
                session.m_roster.Add(session.m_nextId, gamer.Gamertag);
                session.AddGamer(session.m_nextId++, gamer.Gamertag, true);
            }
            session.m_listener = new TcpListener(Dns.GetHostAddresses(Address).OrderBy(a => a.AddressFamily != AddressFamily.InterNetwork).First(), Port);
            session.m_listener.Start();
            new Thread(session.AcceptLoop) { IsBackground = true }.Start();
            return session;
        }

        /// <summary>
        /// Asks the configured address for a room of this type with open public slots, timing the answer.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            try
            {
                using (TcpClient client = Connect(Address, Port))
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    Send(client, new byte[] { (byte)'Q' });
                    BinaryReader reader = new BinaryReader(new MemoryStream(ReadFrame(client)));
                    AvailableNetworkSession room = new AvailableNetworkSession();
                    room.QualityOfService = new QualityOfService(watch.Elapsed);
                    reader.ReadByte();
                    room.HostGamertag = reader.ReadString();
                    room.CurrentGamerCount = reader.ReadInt32();
                    room.OpenPublicGamerSlots = reader.ReadInt32();
                    room.m_address = Address;
                    room.m_port = Port;
                    room.m_localGamers = localGamers.ToList();
                    if (reader.ReadInt32() == (int)sessionType && room.OpenPublicGamerSlots > 0)
                    {
                        found.Add(room);
                    }
                }
            }
            catch (Exception)
            {
                // No room answers at the configured address.
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>
        /// Enters a found room with the gamers given to Find; throws when the room is gone or full.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            TcpClient client = Connect(availableSession.m_address, availableSession.m_port);
            try
            {
                List<SignedInGamer> gamers = availableSession.m_localGamers;
                Send(client, Frame('J', writer =>
                {
                    writer.Write(gamers.Count);
                    foreach (SignedInGamer gamer in gamers)
                    {
                        writer.Write(gamer.Gamertag);
                    }
                }));
                BinaryReader reader = new BinaryReader(new MemoryStream(ReadFrame(client)));
                reader.ReadByte();
                NetworkSession session = new NetworkSession();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    session.AddGamer(reader.ReadInt32(), reader.ReadString(), i >= count - gamers.Count);
                }
                client.ReceiveTimeout = 0;
                session.m_clients.Add(client);
                new Thread(() => session.ReadLoop(client)) { IsBackground = true }.Start();
                return session;
            }
            catch (Exception)
            {
                client.Close();
                throw;
            }
        }

        /// <summary>
        /// There is no invitation service: always throws.
        /// </summary>
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            throw new InvalidOperationException("There is no invitation service.");
        }

        /// <summary>
        /// Handles what arrived: adds and removes gamers, hands packets to the local gamers and raises the events.
        /// </summary>
        public void Update()
        {
            while (!m_disposed)
            {
                byte[] frame;
                lock (m_lock)
                {
                    if (m_incoming.Count == 0)
                    {
                        return;
                    }
                    frame = m_incoming.Dequeue();
                }
                if (frame == null)
                {
                    SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs());
                    return;
                }
                BinaryReader reader = new BinaryReader(new MemoryStream(frame));
                char kind = (char)reader.ReadByte();
                if (kind == 'A')
                {
                    NetworkGamer joined = AddGamer(reader.ReadInt32(), reader.ReadString(), false);
                    GamerJoined?.Invoke(this, new GamerJoinedEventArgs(joined));
                    continue;
                }
                int id = reader.ReadInt32();
                NetworkGamer gamer = m_gamers.Find(g => g.m_id == id);
                if (kind == 'L')
                {
                    m_gamers.Remove(gamer);
                    GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer));
                }
                else
                {
                    byte[] data = reader.ReadBytes(frame.Length - 5);
                    foreach (LocalNetworkGamer local in m_locals)
                    {
                        local.m_inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(gamer, data));
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the room; when the host leaves, the room closes for everyone.
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                m_disposed = true;
                m_listener?.Stop();
                foreach (TcpClient client in m_clients)
                {
                    client.Close();
                }
            }
        }

        internal void Send(LocalNetworkGamer sender, byte[] data)
        {
            byte[] frame = Frame('D', writer =>
            {
                writer.Write(sender.m_id);
                writer.Write(data);
            });
            lock (m_lock)
            {
                SendAll(frame, null);
            }
        }

        private static string Address
        {
            get { return Environment.GetEnvironmentVariable("PIXELANIMATOR_NET_HOST") ?? "localhost"; }
        }

        private static int Port
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("PIXELANIMATOR_NET_PORT"), out port) ? port : DefaultPort;
            }
        }

        private NetworkGamer AddGamer(int id, string gamertag, bool local)
        {
            NetworkGamer gamer = local ? new LocalNetworkGamer(this, id, gamertag) : new NetworkGamer(id, gamertag);
            m_gamers.Add(gamer);
            if (local)
            {
                m_locals.Add((LocalNetworkGamer)gamer);
            }
            return gamer;
        }

        private int OpenPublicSlots
        {
            get { return Math.Max(0, m_publicSlots - m_roster.Count); }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped by Dispose.
            }
        }

        /// <summary>
        /// Host side of one connection: answers a query, or admits the joiner and relays its frames until it leaves.
        /// </summary>
        private void Serve(TcpClient client)
        {
            List<int> ids = new List<int>();
            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(ReadFrame(client)));
                lock (m_lock)
                {
                    if (reader.ReadByte() == 'Q')
                    {
                        Send(client, Frame('I', writer =>
                        {
                            writer.Write(m_roster.Values[0]);
                            writer.Write(m_roster.Count);
                            writer.Write(OpenPublicSlots);
                            writer.Write((int)m_type);
                        }));
                        client.Close();
                        return;
                    }
                    int count = reader.ReadInt32();
                    if (m_disposed || count > OpenPublicSlots)
                    {
                        client.Close();
                        return;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        int id = m_nextId++;
                        string gamertag = reader.ReadString();
                        m_roster.Add(id, gamertag);
                        ids.Add(id);
                        Announce(Frame('A', writer =>
                        {
                            writer.Write(id);
                            writer.Write(gamertag);
                        }), null);
                    }
                    Send(client, Frame('W', writer =>
                    {
                        writer.Write(m_roster.Count);
                        foreach (KeyValuePair<int, string> gamer in m_roster)
                        {
                            writer.Write(gamer.Key);
                            writer.Write(gamer.Value);
                        }
                    }));
                    m_clients.Add(client);
                }
                while (true)
                {
                    byte[] frame = ReadFrame(client);
                    lock (m_lock)
                    {
                        Announce(frame, client);
                    }
                }
            }
            catch (Exception)
            {
                // The client left, or Dispose closed the connection.
            }
            lock (m_lock)
            {
                client.Close();
                m_clients.Remove(client);
                foreach (int id in ids)
                {
                    m_roster.Remove(id);
                    Announce(Frame('L', writer => writer.Write(id)), null);
                }
            }
        }

        /// <summary>
        /// Client side: queues the host's frames for Update, then a null when the host is gone.
        /// </summary>
        private void ReadLoop(TcpClient client)
        {
            try
            {
                while (true)
                {
                    byte[] frame = ReadFrame(client);
                    lock (m_lock)
                    {
                        m_incoming.Enqueue(frame);
                    }
                }
            }
            catch (Exception)
            {
                lock (m_lock)
                {
                    m_incoming.Enqueue(null);
                }
            }
        }

        /// <summary>
        /// Host side, under m_lock: queues a frame for the host's own Update and sends it to the other clients.
        /// </summary>
        private void Announce(byte[] frame, TcpClient from)
        {
            m_incoming.Enqueue(frame);
            SendAll(frame, from);
        }

        /// <summary>
        /// Under m_lock: sends a frame to every connection but the one it came from.
        /// </summary>
        private void SendAll(byte[] frame, TcpClient from)
        {
            foreach (TcpClient client in m_clients)
            {
                if (client != from)
                {
                    Send(client, frame);
                }
            }
        }

        private static byte[] Frame(char kind, Action<BinaryWriter> fill)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)kind);
            fill(writer);
            writer.Flush();
            return stream.ToArray();
        }

        private static TcpClient Connect(string address, int port)
        {
            TcpClient client = new TcpClient();
            client.NoDelay = true;
            if (!client.ConnectAsync(address, port).Wait(2000))
            {
                client.Close();
                throw new TimeoutException();
            }
            client.ReceiveTimeout = 2000;
            return client;
        }

        private static void Send(TcpClient client, byte[] frame)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                stream.Write(BitConverter.GetBytes(frame.Length));
                stream.Write(frame);
            }
            catch (Exception)
            {
                // A closed connection: its reader notices the leave.
            }
        }

        private static byte[] ReadFrame(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] length = new byte[4];
            stream.ReadExactly(length);
            byte[] frame = new byte[BitConverter.ToInt32(length)];
            stream.ReadExactly(frame);
            return frame;
        }
    }
}
