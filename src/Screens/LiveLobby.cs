/*
 * Runs the lobby of a networked session. It lists each player's role and gamertag, shows file
 * transfer status and draws players' avatars. It also offers a text menu for sending saved scenes,
 * accepting an offered file, watching downloaded scenes or leaving. The menu comes from four flags
 * derived from NetworkHandler.LocalData and the gamer count; Update polls the network every frame
 * and rebuilds the menu when any flag changes. Avatar state lives in lists indexed like
 * NetworkHandler.PlayerData: Update loads an avatar once its description arrives, and Draw poses
 * and renders it. When the session stops being networked, the screen replaces itself with
 * OnlineMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Networking;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Renderer;
using CustomAvatarAnimation;

namespace Screens
{
    public class LiveLobby : Screen
    {
        BackdropCubes m_back;
        List<BasicTextMenuItem> m_menuItems;
        int m_iSelected;

        /// <summary>
        /// The flag values used to build the current top menu; UpdateMenu compares them with live
        /// network state to decide whether to rebuild.
        /// </summary>
        bool m_bCanReceive;
        bool m_bHasVideos;
        bool m_bIsBusy;
        bool m_bIsEmpty;

        /// <summary>
        /// Milliseconds during which HandleInput only counts down and ignores every press;
        /// InitBaseMenu sets it to 500.
        /// </summary>
        int m_iSwitchDelay;

        /// <summary>
        /// Parallel per-player lists, sized to NetworkHandler.PlayerData.Count in the constructor
        /// and indexed by the same player index in Update and Draw. A null description means no
        /// avatar is loaded for that slot.
        /// </summary>
        List<byte[]> avatarDescript;
        List<AnimatedAvatarHandler> m_ava;
        List<List<Matrix>> m_pose;
        List<AnimationType> m_animType;

        Renderer.SpriteInstance m_bg;

        public LiveLobby(BackdropCubes back)
            : base(false, false, false)
        {
            m_back = back;
            m_bg = Renderer.TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg.FlatColor = true;
            m_bg.SurfaceScale = new Vector2(600, 1300);
            m_bg.Position = new Vector2(200f, 0f);
            InitBaseMenu(NetworkHandler.LocalData.otherUserFilename != null, NetworkHandler.LocalData.downloadedFiles.Count > 0,
                NetworkHandler.LocalData.filesToTransfer != null && NetworkHandler.LocalData.filesToTransfer.Count > 0,
                NetworkHandler.AllGamers.Count == 1);

            // InitBaseMenu has just set a 500 ms delay; zeroing it here lets the first menu accept
            // input at once.
            m_iSwitchDelay = 0;

            m_ava = new List<AnimatedAvatarHandler>();
            avatarDescript = new List<byte[]>();
            m_pose = new List<List<Matrix>>();
            m_animType = new List<AnimationType>();
            for (int i = 0; i < NetworkHandler.PlayerData.Count; i++)
            {
                m_ava.Add(new AnimatedAvatarHandler());
                m_ava[i].LoadContent(Renderer.SceneRenderer.GetContentManager());
                avatarDescript.Add(null);
                m_pose.Add(new List<Matrix>());
                m_animType.Add(AnimationType.Wait);
            }
        }

        /// <summary>
        /// applicatorInfo must be non-null because Equals is called on it. For "DoingRealLoad" the
        /// backdrop and ambient track are left unchanged; any other value restores both.
        /// </summary>
        public override void OnRegainFocus(string applicatorInfo)
        {
            if (applicatorInfo.Equals("DoingRealLoad"))
            {
                return;
            }
            m_back.SetState();
            PixelAnimator3d.Game1.PlayAmbientTrack();
        }

        /// <summary>
        /// With only one gamer, or while files are transferring, the menu shows only the leave
        /// item. Otherwise it shows Choose File, then Receive File if another player has offered a
        /// file, then Watch Video if anything was downloaded. Leave is always last, so index 0
        /// always exists. Example: offer pending, no downloads, two gamers, idle gives Choose,
        /// Receive, Leave.
        /// </summary>
        private void InitBaseMenu(bool canReceive, bool hasVideos, bool isBusy, bool isEmpty)
        {
            m_bCanReceive = canReceive;
            m_bHasVideos = hasVideos;
            m_bIsBusy = isBusy;
            m_bIsEmpty = isEmpty;

            m_menuItems = new List<BasicTextMenuItem>();
            if (!isEmpty)
            {
                if (!isBusy)
                {
                    m_menuItems.Add(new BasicTextMenuItem("Choose File To Send", ChooseFile));
                    if (canReceive)
                    {
                        m_menuItems.Add(new BasicTextMenuItem("Receive File", ReceiveConf));
                    }
                }
                if (!isBusy)
                {
                    if (hasVideos)
                    {
                        m_menuItems.Add(new BasicTextMenuItem("Watch Video", WatchVideo));
                    }
                }
            }
            m_menuItems.Add(new BasicTextMenuItem("Leave Networked session", Disconnect));

            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;

            m_iSwitchDelay = 500;
        }

        /// <summary>
        /// Recomputes the four flags from live state; it also serves as the Return action of every
        /// submenu.
        /// </summary>
        private void TopMenu()
        {
            InitBaseMenu(NetworkHandler.LocalData.otherUserFilename != null, NetworkHandler.LocalData.downloadedFiles.Count > 0,
                NetworkHandler.LocalData.filesToTransfer != null && NetworkHandler.LocalData.filesToTransfer.Count > 0,
                NetworkHandler.AllGamers.Count == 1);
        }

        /// <summary>
        /// Any difference rebuilds the top menu, which also drops an open submenu and resets the
        /// selection to 0. For example, a file offer arriving while the scene list is shown returns
        /// the user to the top menu.
        /// </summary>
        private void UpdateMenu()
        {
            if (m_bCanReceive != (NetworkHandler.LocalData.otherUserFilename != null)
                || m_bHasVideos != NetworkHandler.LocalData.downloadedFiles.Count > 0
                || m_bIsBusy != (NetworkHandler.LocalData.filesToTransfer != null && NetworkHandler.LocalData.filesToTransfer.Count > 0)
                || m_bIsEmpty != (NetworkHandler.AllGamers.Count == 1))
            {
                TopMenu();
            }
        }

        private void ChangeEmo()
        {
            m_menuItems = new List<BasicTextMenuItem>();
            m_menuItems.Add(new BasicTextMenuItem("Return", TopMenu));

            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;
        }

        /// <summary>
        /// Adds one item per saved scene in SceneNames order, followed by Return, so a scene item's
        /// index equals its SceneNames index; ChangeChosenScene relies on that.
        /// </summary>
        private void ChooseFile()
        {
            m_menuItems = new List<BasicTextMenuItem>();
            for (int a = 0; a < PixelAnimator3d.SaveManager.SceneNames.Count; ++a)
            {
                m_menuItems.Add(new BasicTextMenuItem(PixelAnimator3d.SaveManager.SceneNames[a], ChangeChosenScene));
            }

            m_menuItems.Add(new BasicTextMenuItem("Return", TopMenu));

            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;
        }

        private void ReceiveConf()
        {
            if (NetworkHandler.LocalData.otherUserFilename != null)
            {
                NetworkHandler.ConfirmReceiveFile();
            }
            TopMenu();
        }

        private void ChangeChosenScene()
        {
            // m_iSelected doubles as the scene index. The Return item comes after all scenes and
            // has its own action, so it never reaches here.
            NetworkHandler.RequestSendFile(PixelAnimator3d.SaveManager.SceneNames[m_iSelected]);
            TopMenu();
        }

        private void WatchVideo()
        {
            m_menuItems = new List<BasicTextMenuItem>();
            for (int a = 0; a < NetworkHandler.LocalData.downloadedFiles.Count; ++a)
            {
                // Each label drops a leading "Downloaded Scenes/" by length, so every stored path
                // must be at least that long or Substring throws. Item order matches
                // downloadedFiles, which RealPlayIndividualVid indexes with m_iSelected.
                m_menuItems.Add(new BasicTextMenuItem(NetworkHandler.LocalData.downloadedFiles[a].Substring("Downloaded Scenes/".Length), PlayIndividualVid));
            }

            m_menuItems.Add(new BasicTextMenuItem("Return", TopMenu));

            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;
        }

        private void PlayIndividualVid()
        {
            // The actual load is in RealPlayIndividualVid, handed to a LoadingTextScreen along
            // with the "Loading" text.
            new LoadingTextScreen(m_back, RealPlayIndividualVid, "Loading");
        }

        private void RealPlayIndividualVid()
        {
            // downloadedFiles, downloadedFileOwners and downloadedFilesShortName are read at the
            // same index, so they must stay the same length and order. The editor is built from
            // the stored scene and given the short name as its display name. Playback then starts,
            // and the editor is flagged as auto-played and downloaded.
            if (NetworkHandler.LocalData.downloadedFiles.Count > 0)
            {
                SceneEditor sed = new SceneEditor(PixelAnimator3d.SaveManager.GetBinaryReader(NetworkHandler.LocalData.downloadedFiles[m_iSelected]),
                    null, Renderer.SceneRenderer.GetGraphicsDevice(), NetworkHandler.LocalData.downloadedFileOwners[m_iSelected],
                    NetworkHandler.LocalData.downloadedFilesShortName[m_iSelected], this);
                sed.DisplayName = NetworkHandler.LocalData.downloadedFilesShortName[m_iSelected];
                sed.PlayScene();
                sed.IsAutoPlayed = true;
                sed.IsDownloaded = true;
            }
        }

        private void Disconnect()
        {
            // Disconnects only a live session, but in every case pops this screen and creates a
            // MenuScreen.
            if (NetworkHandler.IsNetworked)
            {
                NetworkHandler.Disconnect();
            }
            ScreenStorage.PopScreen("");
            new MenuScreen(Renderer.SceneRenderer.GetGraphicsDevice(), m_back);
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_back.Draw(gameTime);
            m_bg.Draw(gameTime);
            // Player slot a takes a 70-unit band starting at y 180, with the role 35 above the
            // gamertag; slot 1 shows its role at 215 and its gamertag at 250. Slots with a null
            // playerID draw nothing but keep their band.
            List<PlayerGameData> players = NetworkHandler.PlayerData;
            for (int a = 0; a < players.Count; ++a)
            {
                if (players[a].playerID != null)
                {
                    if (players[a].playerID.IsHost)
                    {
                        Renderer.SceneRenderer.DrawStringCentered(Renderer.fonts.C64Regular, "Host", new Vector2(-250f, 180f + a * 70 - 35), Color.Black, 1000);
                    }
                    else
                    {
                        Renderer.SceneRenderer.DrawStringCentered(Renderer.fonts.C64Regular, "Client", new Vector2(-250f, 180f + a * 70 - 35), Color.Black, 1000);
                    }
                    Renderer.SceneRenderer.DrawStringCentered(Renderer.fonts.C64Regular, players[a].playerID.Gamertag, new Vector2(-250f, 180f + a * 70), Color.Black, 1000);
                }
            }
            LocalNetworkHandler localData = NetworkHandler.LocalData;
            // A running transfer fills the status area. Only when none is running are a pending
            // incoming offer and an outgoing request shown.
            if (localData.filesToTransfer != null && localData.filesToTransfer.Count > 0)
            {
                if (localData.sendingData)
                {
                    Renderer.SceneRenderer.DrawString(Renderer.fonts.C64Regular, "Sending " + localData.filesToTransfer.Count + " more files", new Vector2(-50f, -250f), Color.Black, 1000);
                }
                else
                {
                    Renderer.SceneRenderer.DrawString(Renderer.fonts.C64Regular, "Receiving " + localData.filesToTransfer.Count + " more files", new Vector2(-50f, -250f), Color.Black, 1000);
                }
            }
            else
            {
                if (localData.otherUserFilename != null)
                {
                    Renderer.SceneRenderer.DrawString(Renderer.fonts.C64Small, "Other player wants to send\n" + localData.otherUserFilename, new Vector2(-50f, -270f), Color.Black, 1000);
                }
                if (localData.SceneSending != null)
                {
                    Renderer.SceneRenderer.DrawString(Renderer.fonts.C64Small, "Asking to send\n" + localData.SceneSending, new Vector2(-50f, -200f), Color.Black, 1000);
                }
            }
            // The list is placed relative to the camera and scrolls so at most six items come
            // before the selection; with selection 9 it starts at item 3. Items with Y below -100
            // are not drawn but still advance the position by their height.
            Vector2 itemPos = Renderer.SceneRenderer.GetCameraPosition() + new Vector2(200f, -100f);
            for (int a = Math.Max(m_iSelected, 6) - 6; a < m_menuItems.Count; ++a)
            {
                if (itemPos.Y >= -100f)
                {
                    m_menuItems[a].Draw(gameTime, itemPos);
                }
                itemPos += new Vector2(0f, m_menuItems[a].Size.Y);
            }

            // For each avatar with a loaded description, the current pose is copied into a reused
            // list and applied back before drawing.
            for (int a = 0; a < m_ava.Count; a++)
            {
                if (avatarDescript[a] != null)
                {
                    m_pose[a].Clear();
                    for (int b = 0; b < m_ava[a].Pose.Count; b++)
                    {
                        m_pose[a].Add(m_ava[a].Pose[b]);
                    }
                    m_ava[a].SetPose(m_pose[a]);
                    if (m_ava[a].Renderer != null)
                    {
                        // World translates before it scales, so avatar a sits at x = 0.23 × (1.4 −
                        // 0.6a): 0.322 for the first and 0.184 for the second. The camera is one
                        // unit back on -Z, looking at the origin. These matrices are set only once
                        // the renderer exists, while Draw is called either way.
                        m_ava[a].World =
                            Matrix.CreateTranslation(1.4f - 0.6f * a, -0.65f, 0.2f) *
                            Matrix.CreateScale(0.23f);
                        m_ava[a].View = Matrix.CreateLookAt(
                            new Vector3(0f, 0f, -1f),
                            new Vector3(),
                            Vector3.Up);
                        m_ava[a].Projection = Matrix.CreatePerspectiveFieldOfView(
                            MathHelper.PiOver4,
                            Renderer.SceneRenderer.GetGraphicsDevice().Viewport.AspectRatio,
                            0.5f, 10000.0f);
                    }
                    m_ava[a].Draw();
                }
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // While the delay is positive, presses are ignored and the delay shrinks by the
            // elapsed milliseconds. Selection wraps at both ends; down on the last of 3 items
            // selects item 0.
            if (m_iSwitchDelay <= 0)
            {
                if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    m_iSelected++;
                    if (m_iSelected >= m_menuItems.Count)
                    {
                        m_iSelected = 0;
                    }
                    m_menuItems[m_iSelected].IsActivated = true;
                }
                else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    m_iSelected--;
                    if (m_iSelected < 0)
                    {
                        m_iSelected = m_menuItems.Count - 1;
                    }
                    m_menuItems[m_iSelected].IsActivated = true;
                }
                else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    // The action may replace m_menuItems and reset m_iSelected; nothing after it
                    // touches the old list.
                    m_menuItems[m_iSelected].ActivationAction();
                }
            }
            else
            {
                m_iSwitchDelay -= gameTime.ElapsedMilli;
            }
        }

        /// <summary>
        /// Set once the session stops being networked. After that, Update skips all network work
        /// and only waits to leave.
        /// </summary>
        bool m_bExit = false;
        public override void Update(TimeTracker gameTime)
        {
            if (!m_bExit)
            {
                // Backdrop and menu items animate only while this screen is on top, but network
                // and avatar updates run even when another screen covers it.
                if (ScreenStorage.PeekScreen() == this)
                {
                    m_back.Update(gameTime);
                    for (int a = 0; a < m_menuItems.Count; ++a)
                    {
                        m_menuItems[a].Update(gameTime);
                    }
                }
                NetworkHandler.Update(false);
                if (!NetworkHandler.IsNetworked)
                {
                    m_bExit = true;
                }
                else
                {
                    // With only one player in the session, local transfer data is cleared every
                    // frame.
                    if (NetworkHandler.PlayerCount == 1)
                    {
                        NetworkHandler.ClearLocalData();
                    }
                    for (int a = 0; a < NetworkHandler.PlayerData.Count; a++)
                    {
                        if (NetworkHandler.PlayerData[a].avatarHandler != null)
                        {
                            NetworkHandler.PlayerData[a].avatarHandler.Update();
                            // An avatar loads only the first time its description appears. When
                            // the player's handler is gone, the slot resets so that a later
                            // description loads again.
                            if (NetworkHandler.PlayerData[a].avatarHandler.AvatarDescription != null && avatarDescript[a] == null)
                            {
                                avatarDescript[a] = NetworkHandler.PlayerData[a].avatarHandler.AvatarDescription.Description;
                                m_ava[a].LoadAvatar(avatarDescript[a]);
                            }
                            if (m_ava[a].Renderer != null)
                            {
                                m_ava[a].Update(gameTime.GameTime.ElapsedGameTime);
                            }
                        }
                        else
                        {
                            avatarDescript[a] = null;
                        }
                    }
                    UpdateMenu();
                }
            }
            if (m_bExit)
            {
                // Leaving waits until this screen is on top, so it happens only after any covering
                // screen has been popped.
                if (ScreenStorage.PeekScreen() == this)
                {
                    ScreenStorage.PopScreen("");
                    new OnlineMenu(m_back);
                }
            }
        }
    }
}
