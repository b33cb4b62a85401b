// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (Xbox Live / System Link sessions), which MonoGame lacks:
// the option and session-type enums, the search results of NetworkSession.Find and the session event arguments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// How a packet is delivered; every packet of the stand-in travels reliably and in order over TCP.
    /// </summary>
    public enum SendDataOptions
    {
        ReliableInOrder = 3,
    }

    /// <summary>
    /// Kind of session; a room is only found by a search for the same kind.
    /// </summary>
    public enum NetworkSessionType
    {
        SystemLink = 1,
        PlayerMatch = 2,
    }

    /// <summary>
    /// Searchable session properties; the game sets none.
    /// </summary>
    public class NetworkSessionProperties
    {
    }

    /// <summary>
    /// Round trip to a found room, measured by the search.
    /// </summary>
    public sealed class QualityOfService
    {
        internal QualityOfService(TimeSpan roundtrip)
        {
            AverageRoundtripTime = roundtrip;
        }

        /// <summary>True: the round trip was measured.</summary>
        public bool IsAvailable
        {
            get { return true; }
        }

        /// <summary>Time from asking the room for its details to the answer.</summary>
        public TimeSpan AverageRoundtripTime { get; private set; }
    }

    /// <summary>
    /// A room found by NetworkSession.Find, which NetworkSession.Join enters.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        internal string m_address;
        internal int m_port;
        internal List<SignedInGamer> m_localGamers;

        /// <summary>Gamertag of the gamer hosting the room.</summary>
        public string HostGamertag { get; internal set; }

        /// <summary>Gamers in the room.</summary>
        public int CurrentGamerCount { get; internal set; }

        /// <summary>Places left that a search can join.</summary>
        public int OpenPublicGamerSlots { get; internal set; }

        /// <summary>Measured round trip to the host.</summary>
        public QualityOfService QualityOfService { get; internal set; }
    }

    /// <summary>
    /// The rooms a search found.
    /// </summary>
    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list)
        {
        }
    }

    /// <summary>
    /// A gamer entered the session.
    /// </summary>
    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>The gamer who joined.</summary>
        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>
    /// A gamer left the session.
    /// </summary>
    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>The gamer who left.</summary>
        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>
    /// Game start notice; the stand-in never raises it.
    /// </summary>
    public class GameStartedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Game end notice; the stand-in never raises it.
    /// </summary>
    public class GameEndedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The session ended because the host left.
    /// </summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Invitation accepted; there is no invitation service, so it is never raised.
    /// </summary>
    public class InviteAcceptedEventArgs : EventArgs
    {
        /// <summary>The signed-in gamer who accepted.</summary>
        public SignedInGamer Gamer { get; }
    }
}
