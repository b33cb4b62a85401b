// Stands in for the avatar description of XNA 4.0's avatar system (Xbox avatars), which MonoGame
// lacks. A description is plain bytes that the AvatarRenderer stand-in reads its colours from.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The look of one avatar, held as bytes so it can be saved and sent.
    /// </summary>
    public class AvatarDescription
    {
        /// <summary>
        /// Number of bytes in a description made here
        /// </summary>
        private const int DescriptionLength = 32;

        /// <summary>
        /// Description from saved bytes
        /// </summary>
        /// <param name="data"></param>
        public AvatarDescription(byte[] data)
        {
            Description = data;
        }

        /// <summary>
        /// The description bytes
        /// </summary>
        public byte[] Description { get; private set; }

        /// <summary>
        /// A new random avatar
        /// </summary>
        /// <returns></returns>
        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[DescriptionLength];
            Random.Shared.NextBytes(data);
            return new AvatarDescription(data);
        }

        /// <summary>
        /// The avatar of a profile; the same gamertag always gives the same avatar.
        /// </summary>
        /// <param name="gamer"></param>
        /// <returns></returns>
        public static AvatarDescription FromGamer(Gamer gamer)
        {
            return new AvatarDescription(SHA256.HashData(Encoding.UTF8.GetBytes(gamer.Gamertag)));
        }
    }
}
