/*
 * Runs a two-player XNA network session and, over it, a small byte-tagged protocol that passes a
 * scene file and the prop files it uses from one player to the other. Update drives the whole
 * cycle: SendData emits at most one message per local gamer, the session is pumped, and then every
 * packet from a remote gamer goes to ReadData. Both sides keep their transfer state in
 * m_localData. A request (5) names the scene, a receive confirmation (3 or 4) prompts the header
 * (1), and data chunks (2) follow until every queued file is done. Session creation, joining,
 * invites and gamer join/leave events keep the two PlayerGameData slots in step with the session,
 * and Disconnect tears all of it down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Renderer;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using Avatar;
using Microsoft.Xna.Framework.Input;
using PixelAnimator3d;

namespace Networking
{
    /// <summary>
    /// All state is static, so Init must run before any other member; ClearLocalData, ReadData and
    /// SendData dereference m_localData without a check.
    /// </summary>
    public static class NetworkHandler
    {
        /// <summary>
        /// Null whenever not connected. IsNetworked tests this, but PlayerCount, AllGamers and
        /// IsHost dereference it without a check, so they need a live session.
        /// </summary>
        private static NetworkSession m_networkSession;
        /// <summary>
        /// One reader and one writer are reused for every packet; Update hands the same pair to
        /// ReadData and SendData for each local gamer.
        /// </summary>
        private static PacketReader m_packetReader;
        private static PacketWriter m_packetWriter;
        /// <summary>
        /// Two slots, matching the two-gamer limit passed to NetworkSession.Create. After Init,
        /// slots are only reset and reassigned, never added or removed.
        /// </summary>
        private static List<PlayerGameData> m_playerData;
        /// <summary>
        /// Holds both directions of the file transfer: queued file paths with their remaining byte
        /// counts, the open stream, and the flags that pick which message SendData emits next. The
        /// downloaded lists survive ClearLocalData but are replaced in Disconnect.
        /// </summary>
        private static LocalNetworkHandler m_localData;
        /// <summary>
        /// Result of the last successful PollAvailableSessions. JoinSession, SessionSpeed and the
        /// lobby accessors index into it.
        /// </summary>
        private static AvailableNetworkSessionCollection m_availableSessions;

        /// <summary>
        /// Session type used for finding and creating sessions. When it is SystemLink,
        /// CanPlayOnline skips the Live sign-in and privilege checks.
        /// </summary>
        public static NetworkSessionType AVAILTYPE = NetworkSessionType.PlayerMatch;

        public static void Init()
        {
            // Subscribed here, outside any session, so an invite can be accepted before this
            // player has created or joined a session.
            NetworkSession.InviteAccepted += InviteAcceptedEventHandler;

            m_playerData = new List<PlayerGameData>();
            for (int i = 0; i < 2; i++)
            {
                m_playerData.Add(new PlayerGameData());
            }

            m_packetReader = new PacketReader();
            m_packetWriter = new PacketWriter();

            // The three downloaded lists are parallel: index i gives a saved scene path, its
            // sender's gamertag and the scene name that sender offered.
            m_localData = new LocalNetworkHandler();
            m_localData.downloadedFiles = new List<string>();
            m_localData.downloadedFileOwners = new List<string>();
            m_localData.downloadedFilesShortName = new List<string>();
        }

        /// <summary>
        /// Abandons any transfer in progress but keeps the list of finished downloads.
        /// </summary>
        public static void ClearLocalData()
        {
            if (m_localData.activeTransfer != null)
            {
                m_localData.activeTransfer.Close();
                m_localData.activeTransfer = null;
            }
            if (m_localData.activeTransferReader != null)
            {
                m_localData.activeTransferReader.Close();
                m_localData.activeTransferReader = null;
            }
            // A non-empty queue means a transfer did not finish, so the partly written scene,
            // recorded under the other user's name and filename, is removed before the queue is
            // dropped.
            if ((m_localData.filesToTransfer != null) && (m_localData.filesToTransfer.Count > 0))
            {
                SaveManager.RemoveDownloadedScene(m_localData.otherUserName, m_localData.otherUserFilename);
            }

            m_localData.activeTransfer = null;
            m_localData.activeTransferReader = null;
            m_localData.changedEmotion = false;
            m_localData.currentEmotion = 0;
            m_localData.fileSizes = null;
            m_localData.filesToTransfer = null;
            m_localData.otherUserFilename = null;
            m_localData.otherUserName = null;
            m_localData.receivingFile = false;
            m_localData.requestingSendFile = null;
            m_localData.SceneSending = null;
            m_localData.sendingData = false;
            m_localData.sendingDataHeader = false;
            m_localData.sendingReceiveRequest = false;
            m_localData.TotalSize = 0;
        }

        /// <summary>
        /// Set by InviteAcceptedEventHandler and cleared at the start of JoinInvitedSession.
        /// </summary>
        public static bool IsInvited { get; set; }

        public static bool IsNetworked
        {
            get { return m_networkSession != null; }
        }

        /// <summary>
        /// Decodes one packet from a remote gamer, with the first byte picking the message. Type 0
        /// carries nothing more, 1 is a transfer header, 2 a data chunk, 3 and 4 ask this side to
        /// start sending, and 5 names a scene the other side offers. Any other type byte is
        /// ignored.
        /// </summary>
        public static void ReadData(PacketReader reader, NetworkGamer sender)
        {
            byte type = reader.ReadByte();
            if (type == 0)
                return;
            if (type == 1)
            {
                // Header layout: scene name, prop count, then each prop's file, folder and size,
                // then the scene's name and size. Every field is read before the names are judged,
                // so a rejected header is still consumed whole.
                string filename = reader.ReadString();
                m_localData.otherUserFilename = filename;
                int numfiles = reader.ReadInt32();
                List<string> propFiles = new List<string>();
                List<string> propFolders = new List<string>();
                List<int> sizes = new List<int>();
                // These names become parts of local paths, so a single name that is not plain
                // rejects the whole header.
                bool validNames = IsPlainName(filename);
                
                for (int i = 0; i < numfiles; i++)
                {
                    string file = reader.ReadString();
                    string folder = reader.ReadString();
                    int filesize = reader.ReadInt32();
                    validNames = validNames && IsPlainName(file) && IsPlainName(folder);
                    propFiles.Add(file);
                    propFolders.Add(folder);
                    sizes.Add(filesize);
                }
                string sceneName = reader.ReadString();
                int sceneSize = reader.ReadInt32();
                validNames = validNames && IsPlainName(sceneName);

                if (!validNames)
                {
                    // Leaves activeTransfer null, so the type 2 branch drops the data chunks that
                    // follow a rejected header.
                    m_localData.fileSizes = null;
                    m_localData.filesToTransfer = null;
                    m_localData.activeTransfer = null;
                    m_localData.receivingFile = false;
                    m_localData.otherUserFilename = null;
                    m_localData.sendingData = false;
                    return;
                }

                // Props are queued first and the scene last, in header order, which is the same
                // order the sender reads them. fileSizes[i] is the byte count still expected for
                // filesToTransfer[i].
                m_localData.fileSizes = new List<int>();
                m_localData.filesToTransfer = new List<string>();
                for (int i = 0; i < propFiles.Count; i++)
                {
                    // Prop paths are keyed by the sender's gamertag and the first scene name in
                    // the header; the scene path uses the second one.
                    m_localData.filesToTransfer.Add(SaveManager.GenerateDownloadedPropFilePath(sender.Gamertag, filename, propFolders[i], propFiles[i]));
                    m_localData.fileSizes.Add(sizes[i]);
                }
                m_localData.filesToTransfer.Add(SaveManager.GenerateDownloadedScenesFilePath(sender.Gamertag, sceneName));
                m_localData.fileSizes.Add(sceneSize);
                
                
                // Clearing sendingData keeps SendData from emitting data chunks on this side while
                // it receives.
                m_localData.sendingData = false;
                // Only the first file is opened now. The type 2 branch opens each later file as
                // the previous one fills.
                m_localData.activeTransfer = SaveManager.GetBinaryWriter(m_localData.filesToTransfer.First());
            }
            else if (type == 2)
            {
                if (m_localData.activeTransfer == null)
                    return;

                // One chunk may span several files. Example: queued sizes 1500, 300 and 700 arrive
                // as chunks of 1000, 1000 and 500. The second chunk writes the last 500 bytes of
                // the first prop, all 300 of the second, then 200 of the scene.
                int totalSize = reader.ReadInt32();
                while (totalSize > 0)
                {
                    int size = Math.Min(m_localData.fileSizes.First(), totalSize);
                    m_localData.fileSizes[0] -= size;
                    m_localData.activeTransfer.Write(reader.ReadBytes(size));
                    totalSize -= size;
                    if (m_localData.fileSizes[0] == 0)
                    {
                        // The last queued entry is the scene, so only a completed scene is
                        // recorded as a download, together with its sender and the offered scene
                        // name.
                        if (m_localData.filesToTransfer.Count == 1)
                        {
                            m_localData.downloadedFiles.Add(m_localData.filesToTransfer[0]);
                            m_localData.downloadedFileOwners.Add(sender.Gamertag);
                            m_localData.downloadedFilesShortName.Add(m_localData.otherUserFilename);
                        }
                        m_localData.fileSizes.RemoveAt(0);
                        m_localData.filesToTransfer.RemoveAt(0);
                        m_localData.activeTransfer.Close();
                        if (m_localData.filesToTransfer.Count > 0)
                        {
                            m_localData.activeTransfer = SaveManager.GetBinaryWriter(m_localData.filesToTransfer.First());
                        }
                        else
                        {
                            // With the queue empty the transfer is finished, and this side can
                            // accept another one.
                            m_localData.activeTransfer = null;
                            m_localData.receivingFile = false;
                            m_localData.otherUserFilename = null;
                        }
                    }

                }
            }
            else if (type == 3)
            {
                // A non-host sends type 3, and this side answers with a header only if it is not
                // receiving itself; type 4 from the host is always answered. If both sides confirm
                // at once, the host ignores the client's 3 and the client answers the host's 4, so
                // the client sends and the host receives.
                if (!m_localData.receivingFile)
                {
                    m_localData.sendingDataHeader = true;
                }
            }
            else if (type == 4)
            {
                m_localData.sendingDataHeader = true;
            }
            else if (type == 5)
            {
                // Records what the other side offers and who offers it; ClearLocalData uses the
                // same pair to remove an unfinished download. A name that is not plain is ignored.
                string requestedName = reader.ReadString();
                if (!IsPlainName(requestedName))
                    return;
                m_localData.otherUserFilename = requestedName;
                m_localData.otherUserName = sender.Gamertag;
            }
        }

        /// <summary>
        /// Accepts a single file-name component. It rejects null or empty names, the current and
        /// parent directory names, and any character from Path.GetInvalidFileNameChars, which on
        /// Windows includes both path separators.
        /// </summary>
        private static bool IsPlainName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Accepts the offered scene. Setting receivingFile also stops a type 3 from starting a
        /// send on this side, and the guard keeps a repeated call from queuing a second
        /// confirmation.
        /// </summary>
        public static void ConfirmReceiveFile()
        {
            if (!m_localData.receivingFile)
            {
                m_localData.receivingFile = true;
                m_localData.sendingReceiveRequest = true;
            }
        }

        /// <summary>
        /// The next SendData call with nothing of higher priority turns this into a type 5 message
        /// and makes the name SceneSending.
        /// </summary>
        public static void RequestSendFile(string filename)
        {
            m_localData.requestingSendFile = filename;
        }

        /// <summary>
        /// Emits at most one message per call, chosen by priority: emotion change, header, data
        /// chunk, receive confirmation, then send request. The packet is sent only if something was
        /// written.
        /// </summary>
        public static void SendData(PacketWriter writer, LocalNetworkGamer gamer)
        {
            if (m_localData.changedEmotion)
            {
                // Type 0 is the type byte alone, and ReadData returns on it without reading
                // further.
                writer.Write((byte)0);
                m_localData.changedEmotion = false;
            }
            else if (m_localData.sendingDataHeader)
            {
                writer.Write((byte)1);
                m_localData.sendingDataHeader = false;
                // Reads the scene once to learn its length and which prop files and folders it
                // references.
                BinaryReader reader = SaveManager.GetSceneReader(m_localData.SceneSending);
                int sizeOfScene = (int)reader.BaseStream.Length;
                List<string> filenames = new List<string>();
                List<string> foldernames = new List<string>();
                int version = 0;
                Screens.SceneEditor.ReadSceneTransferData(reader, filenames, foldernames, ref version);
                reader.Close();

                m_localData.fileSizes = new List<int>();
                m_localData.filesToTransfer = new List<string>();
                // The scene name goes first here and again after the props. The receiver keys prop
                // paths by the first copy and the scene path by the second.
                writer.Write(m_localData.SceneSending);
                writer.Write(filenames.Count);
                for (int i = 0; i < filenames.Count; i++)
                {
                    // Prop files are opened only to get their lengths. The local queue mirrors the
                    // header, so both sides walk the same files in the same order with the same
                    // sizes.
                    BinaryReader propReader = SaveManager.GetPropReader(filenames[i], SaveManager.Folders.IndexOf(foldernames[i]));
                    int sizeOfProp = (int)propReader.BaseStream.Length;
                    propReader.Close();

                    m_localData.fileSizes.Add(sizeOfProp);
                    m_localData.filesToTransfer.Add(SaveManager.GeneratePropFilePath(foldernames[i], filenames[i]));
                    writer.Write(filenames[i]);
                    writer.Write(foldernames[i]);
                    writer.Write(sizeOfProp);
                }
                m_localData.fileSizes.Add(sizeOfScene);
                m_localData.filesToTransfer.Add(SaveManager.GenerateSceneFilePath(m_localData.SceneSending));
                writer.Write(m_localData.SceneSending);
                writer.Write(sizeOfScene);

                // TotalSize counts the bytes not yet sent across all queued files and bounds each
                // chunk.
                m_localData.TotalSize = m_localData.fileSizes.Sum();

                if (m_localData.filesToTransfer.Count > 0)
                {
                    m_localData.activeTransferReader = SaveManager.GetBinaryReader(m_localData.filesToTransfer.First());
                }
                m_localData.sendingDataHeader = false;
                m_localData.sendingData = true;
            }
            else if (m_localData.sendingData)
            {
                writer.Write((byte)2);

                // Each chunk holds at most 1000 bytes. Example: 2500 queued bytes go out as 1000,
                // 1000 and 500 over three calls.
                int numByte = Math.Min(1000, m_localData.TotalSize);
                m_localData.TotalSize -= numByte;

                // The chunk length comes before the bytes so ReadData knows how many to read.
                writer.Write(numByte);
                while (numByte > 0)
                {
                    // How many can we write this time
                    int numByteSlice = Math.Min(numByte, m_localData.fileSizes[0]);
                    m_localData.fileSizes[0] -= numByteSlice;
                    numByte -= numByteSlice;

                    writer.Write(m_localData.activeTransferReader.ReadBytes(numByteSlice));

                    // When a file is exhausted, the next queued file is opened within the same
                    // chunk, so one chunk's bytes can come from several files.
                    if (m_localData.fileSizes[0] == 0)
                    {
                        m_localData.fileSizes.RemoveAt(0);
                        m_localData.filesToTransfer.RemoveAt(0);
                        m_localData.activeTransferReader.Close();
                        if (m_localData.filesToTransfer.Count > 0)
                        {
                            m_localData.activeTransferReader = SaveManager.GetBinaryReader(m_localData.filesToTransfer.First());
                        }
                        else
                        {
                            // All sent
                            m_localData.sendingData = false;
                            // Clearing SceneSending and requestingSendFile leaves this side ready
                            // to offer another scene.
                            m_localData.activeTransferReader = null;
                            m_localData.requestingSendFile = null;
                            m_localData.SceneSending = null;
                        }
                    }
                }
            }
            else if (m_localData.sendingReceiveRequest)
            {
                m_localData.sendingReceiveRequest = false;
                // The type tells the other side whether this confirmation comes from the host; the
                // type 3 and 4 branches of ReadData resolve a confirmation sent from both sides at
                // once.
                if (IsHost)
                {
                    writer.Write((byte)4);
                }
                else
                {
                    writer.Write((byte)3);
                }
            }
            else if ((m_localData.requestingSendFile != null) && (m_localData.requestingSendFile.Length>0))
            {
                writer.Write((byte)5);
                writer.Write(m_localData.requestingSendFile);
                // SceneSending is the file the header branch reads once the other side confirms.
                m_localData.SceneSending = m_localData.requestingSendFile;
                m_localData.requestingSendFile = null;
            }
            if (writer.Length > 0)
            {
                // In-order delivery matters because chunks carry no offsets: the receiver relies
                // on arrival order to put bytes into the right file.
                gamer.SendData(writer, SendDataOptions.ReliableInOrder);
            }
        }

        public static int PlayerCount
        {
            get
            {
                return m_networkSession.AllGamers.Count;
            }
        }

        public static GamerCollection<NetworkGamer> AllGamers
        {
            get { return m_networkSession.AllGamers; }
        }

        /// <summary>
        /// Overload that ignores the time argument.
        /// </summary>
        public static void Update(TimeTracker gameTime, bool forceSignIn)
        {
            Update(forceSignIn);
        }

        public static void Update(bool forceSignIn)
        {
            // With no session and forceSignIn set, a sign-in prompt is shown if nobody is signed
            // in. Guide.ShowSignIn(1, true) asks for one pane and online-enabled profiles only.
            if ((m_networkSession == null) && forceSignIn)
            {
                if (Gamer.SignedInGamers.Count == 0)
                {
                    Guide.ShowSignIn(1, true);
                    return;
                }
            }
            else if (m_networkSession != null)
            {
                // Sends are queued before the session update, and that update can end the session.
                foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                {
                    SendData(m_packetWriter, gamer);
                }

                // Update our Networking stacks
                m_networkSession.Update();

                NetworkGamer sender;

                // Session.Update can raise SessionEnded, whose handler calls Disconnect and nulls
                // the session, so the session is checked again before reading.
                if (m_networkSession != null)
                {
                    // Read any gamerdata that we might have received
                    foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                    {
                        while (gamer.IsDataAvailable)
                        {
                            gamer.ReceiveData(m_packetReader, out sender);

                            // Packets that a local gamer sent itself are skipped; only remote
                            // gamers' packets reach ReadData.
                            if (sender != gamer)
                            {
                                ReadData(m_packetReader, sender);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a one-element list holding the signed-in gamer on the active menu controller.
        /// The element is null when nobody on that controller is signed in.
        /// </summary>
        private static List<SignedInGamer> GetGamers()
        {
            PlayerIndex activePlayer = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
            SignedInGamer player = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == activePlayer)
                    player = gamer;
            }

            List<SignedInGamer> gamers = new List<SignedInGamer>();
            gamers.Add(player);
            return gamers;
        }

        /// <summary>
        /// Polls any currently available network sessions for a certain game mode
        /// </summary>
        public static void PollAvailableSessions()
        {
            // Refresh our available games
            try
            {
                // A failed search is swallowed and leaves the previous result in place.
                m_availableSessions = NetworkSession.Find(AVAILTYPE,
                        GetGamers(), null);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Join a found session i.e. connect to an open network game.
        /// </summary>
        /// <param name="index">The session to join</param>
        /// <returns>True or False is the start worked</returns>
        public static bool JoinSession(int index)
        {
            try
            {
                // Only the upper bound is checked; a negative index throws inside the try, which
                // makes the method return false.
                if (m_availableSessions == null || m_availableSessions.Count <= index)
                {
                    return false;
                }
                m_networkSession = NetworkSession.Join(m_availableSessions[index]);
                HookSessionEvents();
                // Slots are filled directly from the gamers present right after joining.
                FillPlayerList();
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Returns the average round-trip time in milliseconds, or -1 when the index is out of
        /// range or no measurement is available.
        /// </summary>
        public static int SessionSpeed(int index)
        {
            try
            {
                if (m_availableSessions == null || m_availableSessions.Count <= index)
                {
                    return -1;
                }
                if (m_availableSessions[index].QualityOfService.IsAvailable)
                {
                    // Built from the Seconds and Milliseconds components: 1.25 s gives 1000 * 1 +
                    // 250 = 1250.
                    return 1000 * m_availableSessions[index].QualityOfService.AverageRoundtripTime.Seconds
                        + m_availableSessions[index].QualityOfService.AverageRoundtripTime.Milliseconds;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception)
            {

            }
            return -1;
        }

        public static bool JoinInvitedSession()
        {
            // The flag is cleared first, so it stays false even if joining fails. Any existing
            // session is closed before the invited one is joined.
            IsInvited = false;
            if (m_networkSession != null)
                Disconnect();
            try
            {
                // FillPlayerList is not called here, so slots for this session are filled only
                // through GamerJoinedEventHandler.
                m_networkSession = NetworkSession.JoinInvited(GetGamers());
                HookSessionEvents();
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// The method called when somebody accepts an invite
        /// </summary>
        /// <param name="sender">Invitee</param>
        /// <param name="e">Gamer accepting the invite</param>
        public static void InviteAcceptedEventHandler(object sender, InviteAcceptedEventArgs e)
        {
            IsInvited = true;
            // The controller that accepted the invite becomes the active menu controller, so
            // GetGamers picks that gamer for the join.
            ControlManager.ActiveMenuIndex = ControlManager.GetControllerIndex(e.Gamer.PlayerIndex);
            // Existing screens are cleared, and a lobby screen is constructed after the join
            // attempt whether or not it succeeded.
            Screens.ScreenStorage.ClearScreens();

            NetworkHandler.JoinInvitedSession();
            new Screens.LiveLobby(new Screens.BackdropCubes(Renderer.SceneRenderer.GetGraphicsDevice()));
        }

        /// <summary>
        /// Create a new network session
        /// </summary>
        /// <returns>True or False if the start worked</returns>
        public static bool CreateSession()
        {
            try
            {
                // At most two gamers, with no slots reserved as private.
                m_networkSession =
                NetworkSession.Create(
                AVAILTYPE,
                GetGamers(),
                2, 0, new NetworkSessionProperties());

                HookSessionEvents();
                FillPlayerList();
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        public static bool CreatePrivateSession()
        {
            try
            {

                // Same as CreateSession, except that one of the two slots is a private slot
                // reserved for invited gamers.
                m_networkSession =
                NetworkSession.Create(
                AVAILTYPE,
                GetGamers(),
                2, 1, new NetworkSessionProperties());

                HookSessionEvents();
                FillPlayerList();
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Assigns session gamers to slots in session order, giving each a fresh AvatarHandler,
        /// then resets the slots left over.
        /// </summary>
        public static void FillPlayerList()
        {
            int count = 0;
            foreach (NetworkGamer gamer in NetworkHandler.AllGamers)
            {
                m_playerData[count].Init();
                m_playerData[count].playerID = gamer;
                m_playerData[count].avatarHandler = new AvatarHandler(gamer);
                count++;
            }

            for(int i = count; i < m_playerData.Count; i++)
            {
                m_playerData[i].Init();
            }
        }

        public static int NumAvailableSessions()
        {
            if (m_availableSessions == null)
                return 0;
            return m_availableSessions.Count;
        }

        /// <summary>
        /// No bounds check: the index must be below NumAvailableSessions.
        /// </summary>
        public static string GetServerHostName(int i)
        {
            return m_availableSessions[i].HostGamertag;
        }

        public static string OpenCounts(int i)
        {
            // The total is the gamers present plus the open public slots. Example: 1 gamer and 1
            // open slot give "1/2".
            int totalSlots = m_availableSessions[i].CurrentGamerCount + m_availableSessions[i].OpenPublicGamerSlots;
            return m_availableSessions[i].CurrentGamerCount + "/" + totalSlots;
        }

        #region Session Event Handlers

        /// <summary>
        /// Hook into the methods needed when Network Session events are fired
        /// </summary>
        public static void HookSessionEvents()
        {
            // Each call subscribes again, so it runs once per new session object.
            m_networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
            m_networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);
            m_networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(GamerLeftEventHandler);
            m_networkSession.GameStarted += new EventHandler<GameStartedEventArgs>(GameStartedEventHandler);
            m_networkSession.GameEnded += new EventHandler<GameEndedEventArgs>(GameEndedEventHandler);

            // The host turns off host migration, so the session ends rather than moving to another
            // gamer when the host leaves, and lets gamers join a game already in progress.
            if (IsHost)
            {
                m_networkSession.AllowHostMigration = false;
                m_networkSession.AllowJoinInProgress = true;
            }
        }

        /// <summary>
        /// Ignores a gamer who already holds a slot and otherwise takes the first slot whose
        /// playerID is null. If both slots are taken, the gamer gets none.
        /// </summary>
        public static void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            for (int i = 0; i < m_playerData.Count; i++)
            {
                if (m_playerData[i].playerID == e.Gamer)
                {
                    return;
                }
            }
            for (int i = 0; i < m_playerData.Count; i++)
            {
                if (m_playerData[i].playerID == null)
                {
                    m_playerData[i].Init();
                    m_playerData[i].playerID = e.Gamer;
                    m_playerData[i].avatarHandler = new AvatarHandler(e.Gamer);
                    return;
                }
            }
        }

        /// <summary>
        /// Each slot held by the leaving gamer is reset and emptied, which frees it for the next
        /// joiner.
        /// </summary>
        public static void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            for (int i = 0; i < m_playerData.Count; i++)
            {
                if (m_playerData[i].playerID == e.Gamer)
                {
                    m_playerData[i].Init();
                    m_playerData[i].playerID = null;
                    m_playerData[i].avatarHandler = null;
                }
            }
        }

        /// <summary>
        /// However the session ends, the full teardown in Disconnect runs.
        /// </summary>
        public static void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Needs a live session, since Dispose is called without a null check. ClearLocalData runs
        /// first so an unfinished download is removed; m_localData is then replaced, which also
        /// drops the downloaded lists.
        /// </summary>
        public static void Disconnect()
        {
            m_networkSession.Dispose();
            m_networkSession = null;

            ClearLocalData();

            m_localData = new LocalNetworkHandler();
            m_localData.downloadedFiles = new List<string>();
            m_localData.downloadedFileOwners = new List<string>();
            m_localData.downloadedFilesShortName = new List<string>();

            for (int i = 0; i < m_playerData.Count; i++)
            {
                m_playerData[i].Init();
            }
        }

        public static void GameStartedEventHandler(object sender, GameStartedEventArgs e)
        {
        }

        public static void GameEndedEventHandler(object sender, GameEndedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Requires a live session.
        /// </summary>
        public static bool IsHost
        {
            get
            {
                return m_networkSession.IsHost;
            }
        }

        public static List<PlayerGameData> PlayerData
        {
            get { return m_playerData; }
        }

        public static LocalNetworkHandler LocalData
        {
            get { return m_localData; }
        }

        /// <summary>
        /// SystemLink needs no Live account. Otherwise the gamer on the active menu controller must
        /// be signed in to Live and allowed online sessions.
        /// </summary>
        public static bool CanPlayOnline()
        {
            if (AVAILTYPE == NetworkSessionType.SystemLink)
                return true;

            PlayerIndex activePlayer = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
            SignedInGamer player = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == activePlayer)
                    player = gamer;
            }

            if ((player == null) ||
                !(player.IsSignedInToLive) ||
                !(player.Privileges.AllowOnlineSessions))
            {
                return false;
            }
            return true;
        }
    }
}
