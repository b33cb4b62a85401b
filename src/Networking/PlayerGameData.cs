using Microsoft.Xna.Framework.Net;
using Avatar;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Renderer;

namespace Networking
{
	/// <summary>
	/// Player game data (to be sent out over network)
	/// </summary>
	public class PlayerGameData
	{
        // Network identification for this player
		public NetworkGamer playerID;
        // Avatar information for this player
		public AvatarHandler avatarHandler;

		/// <summary>
		/// Reset the player data
		/// </summary>
		public void Init()
		{
			playerID = null;
			avatarHandler = null;
		}
	}
}
