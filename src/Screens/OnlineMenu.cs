/*
 * Runs a layered menu for online sharing: a top layer leads to room creation, a room list, or a
 * list of downloaded scenes. Each layer replaces m_activeMenu and resets the selection to its
 * first item. Every sub-layer ends with an item that calls FirstLayer, which also clears m_videos,
 * so m_videos is non-null only while the downloaded-scene list is showing. Joining or creating a
 * room pops this screen and opens a LiveLobby, and a failure shows a one-item error layer.
 * Deleting a downloaded scene goes through a DeleteConfirm screen, and its answer arrives in
 * OnRegainFocus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using PixelAnimator3d;

namespace Screens
{
	/// <summary>
	/// Menus to allow searching and creation of online lobbies to share
	/// videos with people
	/// </summary>
    public class OnlineMenu : Screen
    {
        private BackdropCubes m_back;
        /// <summary>
        /// Items of the current layer; each layer method replaces the whole list rather than
        /// editing it.
        /// </summary>
        private List<BasicTextMenuItem> m_activeMenu;
        /// <summary>
        /// Index into m_activeMenu, wrapped within 0..Count-1 by HandleInput; the item at this
        /// index is the only one with IsActivated set.
        /// </summary>
        private int m_iSelectIndex;

        private Renderer.SpriteInstance m_bg;

        /// <summary>
        /// Full paths of downloaded scenes, index-aligned with the first m_videos.Count items of
        /// the video layer; null in every other layer.
        /// </summary>
        private List<string> m_videos;
        private Renderer.SpriteInstance m_deleteSpr;
        /// <summary>
        /// Caption drawn beside m_deleteSpr; FirstLayer sets it to "Delete Scene" and nothing else
        /// here changes it.
        /// </summary>
        private string m_deleteText;

        public OnlineMenu(BackdropCubes back) : base(false, false, false)
        {
            m_back = back;
            m_bg = Renderer.TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 900);
            m_bg.FlatColor = true;
            m_bg.SurfaceScale = new Vector2(600, 1300);
            m_deleteSpr = ButtonManager.GetButton(BUTTON_TYPES.X);
            // Placed once from the camera position at construction, and Draw never moves it.
            m_deleteSpr.Position = Renderer.SceneRenderer.GetCameraPosition() + new Vector2(-100, 260);
            FirstLayer();
        }
        public void FirstLayer()
        {
            m_activeMenu = new List<BasicTextMenuItem>();
            m_activeMenu.Add(new BasicTextMenuItem("Create Room", new MenuAction(CreateServer)));
            m_activeMenu.Add(new BasicTextMenuItem("Find Room", new MenuAction(ChooseServer)));
            m_activeMenu.Add(new BasicTextMenuItem("Watch Downloaded Videos", new MenuAction(WatchVideos)));
            m_activeMenu.Add(new BasicTextMenuItem("Return to Main Menu", new MenuAction(ReturnMenu)));
            m_iSelectIndex = 0;
            m_activeMenu[0].IsActivated = true;
            m_videos = null;
            m_deleteText = "Delete Scene";
        }
        public void ReturnMenu()
        {
            ScreenStorage.PopScreen("");
            // The MenuScreen is built after this screen is popped, with the device taken from
            // SceneRenderer and the shared backdrop.
            new MenuScreen(Renderer.SceneRenderer.GetGraphicsDevice(), m_back);
        }
        /// <summary>
        /// Lists downloaded scenes by their path with the "Downloaded Scenes/" prefix cut off, so
        /// each entry reads "senderTag/sceneName". Menu index a matches m_videos[a], and "Back" is always
        /// last, so "Back" is the only item when nothing is downloaded.
        /// </summary>
        public void WatchVideos()
        {
            m_videos = SaveManager.GetDownloadedScenes();
            m_activeMenu = new List<BasicTextMenuItem>();
            for (int a = 0; a < m_videos.Count; a++)
            {
                m_activeMenu.Add(new BasicTextMenuItem(m_videos[a].Substring("Downloaded Scenes/".Length), new MenuAction(WatchScene)));
            }
            m_activeMenu.Add(new BasicTextMenuItem("Back", new MenuAction(FirstLayer)));
            m_iSelectIndex = 0;
            m_activeMenu[0].IsActivated = true;
        }
        /// <summary>
        /// Splits the selected text at its first "/"; e.g. "Bob/Beach" gives senderTag "Bob" and
        /// sceneName "Beach". A name with no "/" makes IndexOf return -1 and Substring throw.
        /// </summary>
        public void WatchScene()
        { 
            string senderTag = m_activeMenu[m_iSelectIndex].Text.Substring(0, 
                        m_activeMenu[m_iSelectIndex].Text.IndexOf("/"));                   
            string sceneName = m_activeMenu[m_iSelectIndex].Text.Substring(senderTag.Length + 1);
            // The reader is opened from the full stored path, not the trimmed menu text, which
            // only works because menu index and m_videos index match.
            SceneEditor viddy = new SceneEditor(SaveManager.GetBinaryReader(m_videos[m_iSelectIndex]),
                                null, Renderer.SceneRenderer.GetGraphicsDevice(), senderTag, sceneName, null);
            viddy.DisplayName = sceneName;
            viddy.PlayScene();
            viddy.IsAutoPlayed = true;
            viddy.IsDownloaded = true;
        }
        public void ChooseServer()
        {
            m_activeMenu = new List<BasicTextMenuItem>();

            // Polling happens before the count is read; server a becomes menu item a.
            Networking.NetworkHandler.PollAvailableSessions();
            int numServers = Networking.NetworkHandler.NumAvailableSessions();
            List<Renderer.SpriteInstance> serverIcons = new List<Renderer.SpriteInstance>();
            for (int a = 0; a < numServers; a++)
            {
                serverIcons.Add(Renderer.TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 140));
                serverIcons.Last().FlatColor = true;
                serverIcons.Last().Color = Color.Gray;

                m_activeMenu.Add(new BasicTextMenuItem(Networking.NetworkHandler.GetServerHostName(a), new MenuAction(JoinAction)));
            }
            // With no servers the only item is "No Servers Found", which leads back to FirstLayer;
            // otherwise "Back" follows the server entries.
            if (numServers == 0)
            {
                m_activeMenu.Add(new BasicTextMenuItem("No Servers Found", new MenuAction(FirstLayer)));
            }
            else
            {
                m_activeMenu.Add(new BasicTextMenuItem("Back", new MenuAction(FirstLayer)));
            }
            m_iSelectIndex = 0;
            m_activeMenu[0].IsActivated = true;
        }
        /// <summary>
        /// m_iSelectIndex is passed as the session index; server entries come first in the list, so
        /// it matches the host name shown.
        /// </summary>
        public void JoinAction()
        {
            //if we successfully joined, open the lobby
            if (Networking.NetworkHandler.JoinSession(m_iSelectIndex))
            {
                ScreenStorage.PopScreen("");
                new LiveLobby(m_back);
            }
            else
            {
                // On failure the menu becomes a single error item that returns to FirstLayer.
                m_activeMenu = new List<BasicTextMenuItem>();
                m_activeMenu.Add(new BasicTextMenuItem("Unable To Join Room", new MenuAction(FirstLayer)));
                m_iSelectIndex = 0;
                m_activeMenu[0].IsActivated = true;
            }
        }
        public void CreatePublic()
        {
            if (Networking.NetworkHandler.CreateSession())
            {
                ScreenStorage.PopScreen("");
                new LiveLobby(m_back);
            }
            else
            {
                m_activeMenu = new List<BasicTextMenuItem>();
                m_activeMenu.Add(new BasicTextMenuItem("Unable To Create Room", new MenuAction(FirstLayer)));
                m_iSelectIndex = 0;
                m_activeMenu[0].IsActivated = true;
            }
        }
        public void CreatePrivate()
        {
            if (Networking.NetworkHandler.CreatePrivateSession())
            {
                ScreenStorage.PopScreen("");
                new LiveLobby(m_back);
                // The invite is shown for the player of the active menu controller, after the
                // lobby has been opened.
                Microsoft.Xna.Framework.GamerServices.Guide.ShowGameInvite(ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex), null);
            }
            else
            {
                m_activeMenu = new List<BasicTextMenuItem>();
                m_activeMenu.Add(new BasicTextMenuItem("Unable To Create Room", new MenuAction(FirstLayer)));
                m_iSelectIndex = 0;
                m_activeMenu[0].IsActivated = true;
            }
        }
        public void CreateServer()
        {
            m_activeMenu = new List<BasicTextMenuItem>();
            
            m_activeMenu.Add(new BasicTextMenuItem("Create Public Room", new MenuAction(CreatePublic)));
            m_activeMenu.Add(new BasicTextMenuItem("Invite Friend", new MenuAction(CreatePrivate)));
            m_activeMenu.Add(new BasicTextMenuItem("Back", new MenuAction(FirstLayer)));
            m_iSelectIndex = 0;
            m_activeMenu[0].IsActivated = true;
        }
        
        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_back.Draw(gameTime);
            Vector2 offset = Renderer.SceneRenderer.GetCameraPosition() - new Vector2(0f, 200f);
            // Draws at most ten rows above the selection. For example, index 14 starts the loop at
            // 4, and any index up to 10 starts at 0.
            for (int a = Math.Max(10, m_iSelectIndex) - 10; a < m_activeMenu.Count; a++)
            {
                m_activeMenu[a].Draw(gameTime, offset);
                offset += new Vector2(0, m_activeMenu[a].Size.Y);
            }
            // The delete prompt shows only on a scene entry of the video layer; "Back" has index
            // m_videos.Count and is excluded.
            if (m_videos != null && m_iSelectIndex < m_videos.Count)
            {
                m_deleteSpr.Draw(gameTime);
                Renderer.SceneRenderer.DrawString(Renderer.fonts.SegoeSmall, m_deleteText,
                                                  m_deleteSpr.Position + new Vector2(20, -20), Color.Black, 1000);
            
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Count - 1 is the "Back" item, so X works only on a scene entry, whose text is handed
            // to DeleteConfirm. This check sits outside the Up/Down/activate chain, so navigation
            // still runs in the same frame.
            if (m_videos != null && ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.X) &&
                m_iSelectIndex < m_activeMenu.Count - 1)
            {
                new DeleteConfirm(m_activeMenu[m_iSelectIndex].Text, m_back);
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_activeMenu[m_iSelectIndex].IsActivated = false;
                m_iSelectIndex++;
                if (m_iSelectIndex >= m_activeMenu.Count)
                    m_iSelectIndex = 0;
                m_activeMenu[m_iSelectIndex].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_activeMenu[m_iSelectIndex].IsActivated = false;
                m_iSelectIndex--;
                if (m_iSelectIndex < 0)
                    m_iSelectIndex = m_activeMenu.Count - 1;
                m_activeMenu[m_iSelectIndex].IsActivated = true;
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_activeMenu[m_iSelectIndex].ActivationAction();
            }
        }
        public override void Update(TimeTracker gameTime)
        {
            m_back.Update(gameTime);
            for (int a = 0; a < m_activeMenu.Count; a++)
            {
                m_activeMenu[a].Update(gameTime);
            }
        }

        public override void OnRegainFocus(string applicatorInfo)
        {
            m_back.SetState();
            // SetState runs on every return of focus. Only a "ConfirmDelete" result deletes:
            // m_iSelectIndex still points at the confirmed entry, whose text is split at its first
            // "/" as in WatchScene. The scene is then removed, and WatchVideos rebuilds the list
            // with the selection back at 0.
            if (applicatorInfo.Equals("ConfirmDelete"))
            {
                string senderTag = m_activeMenu[m_iSelectIndex].Text.Substring(0,
                                        m_activeMenu[m_iSelectIndex].Text.IndexOf("/"));
                string sceneName = m_activeMenu[m_iSelectIndex].Text.Substring(senderTag.Length + 1);
                SaveManager.RemoveDownloadedScene(senderTag, sceneName);
                WatchVideos();
            }
            else
            {
                // Any other result only restarts the ambient track.
                Game1.PlayAmbientTrack();
            }
        }
	}
}
