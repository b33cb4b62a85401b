using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Avatar
{
    /// <summary>
    /// The avatar of one player in a network session, shown in the lobby
    /// </summary>
    public class AvatarHandler
    {
        private AvatarDescription m_description;

        /// <summary>
        /// Avatar handler for a gamer in the session
        /// </summary>
        /// <param name="gamer"></param>
        public AvatarHandler(NetworkGamer gamer)
        {
            m_description = AvatarDescription.FromGamer(gamer);
        }

        /// <summary>
        /// Keep the avatar up to date; a gamer's avatar does not change during a session, so the
        /// description read on joining is kept.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// The gamer's avatar
        /// </summary>
        public AvatarDescription AvatarDescription
        {
            get
            {
                return m_description;
            }
        }
    }
}
