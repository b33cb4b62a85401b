// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (Xbox Live / System Link sessions), which MonoGame lacks:
// the gamers of a session, the local ones sending and receiving packets.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A gamer in a network session; the host gives each an id, the host's own gamer being 0.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        internal int m_id;

        internal NetworkGamer(int id, string gamertag)
        {
            m_id = id;
            Gamertag = gamertag;
        }

        /// <summary>True for the gamer hosting the session.</summary>
        public bool IsHost
        {
            get { return m_id == 0; }
        }
    }

    /// <summary>
    /// A gamer of this machine in a session.
    /// </summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private NetworkSession m_session;
        internal Queue<KeyValuePair<NetworkGamer, byte[]>> m_inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, int id, string gamertag) : base(id, gamertag)
        {
            m_session = session;
        }

        /// <summary>True while received packets wait to be read.</summary>
        public bool IsDataAvailable
        {
            get { return m_inbox.Count > 0; }
        }

        /// <summary>
        /// Sends what the writer holds to the other gamers, reliably and in order, and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            m_session.Send(this, data.Take());
        }

        /// <summary>
        /// Fills the reader with the oldest received packet and returns its length.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = m_inbox.Dequeue();
            sender = packet.Key;
            data.Fill(packet.Value);
            return packet.Value.Length;
        }
    }
}
