// Stands in for XNA 4.0's GamerServices (Xbox sign-in profiles), which MonoGame lacks: one local
// profile is signed in on PlayerIndex.One, named by the PIXELANIMATOR_GAMERTAG environment variable.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A player: the local profile, or a player in a network session.
    /// </summary>
    public abstract class Gamer
    {
        /// <summary>
        /// Creates a gamer; the subclass sets the Gamertag.
        /// </summary>
        protected Gamer()
        {
        }

        /// <summary>
        /// The player's name.
        /// </summary>
        public string Gamertag { get; internal set; }

        /// <summary>
        /// The profiles signed in on this machine: always the one local profile.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection(new List<SignedInGamer> { new SignedInGamer() });
    }

    /// <summary>
    /// The local profile: on PlayerIndex.One (the pad the keyboard drives), signed in to Live.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer()
        {
            string name = Environment.GetEnvironmentVariable("PIXELANIMATOR_GAMERTAG");
            Gamertag = string.IsNullOrEmpty(name) ? "Player" : name;
        }

        /// <summary>
        /// The controller the profile is signed in on.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return PlayerIndex.One; }
        }

        /// <summary>
        /// True: the profile counts as signed in to Live.
        /// </summary>
        public bool IsSignedInToLive
        {
            get { return true; }
        }

        /// <summary>
        /// What the profile may do.
        /// </summary>
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    /// <summary>
    /// Privileges of the local profile: it may play online but may not purchase (there is no store).
    /// </summary>
    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        /// <summary>
        /// True: online sessions are allowed.
        /// </summary>
        public bool AllowOnlineSessions
        {
            get { return true; }
        }

        /// <summary>
        /// False: there is no store to buy from.
        /// </summary>
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A read-only, live view of a list of gamers.
    /// </summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        /// <summary>
        /// Wraps the list; later changes to it show through.
        /// </summary>
        public GamerCollection(IList<T> list) : base(list)
        {
        }
    }

    /// <summary>
    /// The signed-in profiles, also indexed by controller.
    /// </summary>
    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> list) : base(list)
        {
        }

        /// <summary>
        /// The profile signed in on the controller, or null when none is.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }
}
