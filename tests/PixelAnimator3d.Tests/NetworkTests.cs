/*
 * Drives the game's NetworkHandler as the host of a room over loopback, with a client
 * NetworkSession that finds the room, joins it and swaps packets with it. Before each test the
 * constructor sets up a port, and Dispose tears the session down after it. Join, Poll, Receive and
 * Send are shared by the tests. Poll pumps the host and the client together, so every wait for a
 * packet or a change in state goes through it. The file tests script the packets, with a leading
 * type byte, for both directions of a scene transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Networking;
using Screens;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// Online rooms through the game's NetworkHandler as host, with a client session of the Net stand-in
    /// on loopback that speaks NetworkHandler's packet format. Each test uses a free port of its own.
    /// </summary>
    public class NetworkTests : IDisposable
    {
        private Game1 m_game;
        private NetworkSession m_client;

        public NetworkTests()
        {
            m_game = TestGame.Start();
            // Binding to port 0 makes the operating system pick a free port. That port is read
            // back and handed to the game through PIXELANIMATOR_NET_PORT, and the listener is
            // stopped so the game can bind the port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Environment.SetEnvironmentVariable("PIXELANIMATOR_NET_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
            probe.Stop();
        }

        public void Dispose()
        {
            // The client is disposed first, and the host is disconnected only when a session is
            // still up. The port variable is then cleared so the next test picks its own.
            m_client?.Dispose();
            if (NetworkHandler.IsNetworked)
            {
                NetworkHandler.Disconnect();
            }
            Environment.SetEnvironmentVariable("PIXELANIMATOR_NET_PORT", null);
        }

        [Fact]
        public void ClientFindsTheRoomAndJoins()
        {
            Join();

            // The joining client fills index 1 of PlayerData, and the room counts two gamers, the
            // host and Friend.
            Assert.Equal("Friend", NetworkHandler.PlayerData[1].playerID.Gamertag);
            Assert.Equal(2, m_client.AllGamers.Count);
        }

        [Fact]
        public void ClientReceivesTheSavedSceneByteForByte()
        {
            byte[] scene = SaveScene("Sent");
            Join();

            NetworkHandler.RequestSendFile("Sent");
            // The host first offers the file with type 5 and its name. The client accepts with
            // type 3.
            PacketReader packet = Receive();
            Assert.Equal(5, packet.ReadByte());
            Assert.Equal("Sent", packet.ReadString());
            Send(writer => writer.Write((byte)3));
            // A type 1 header follows, holding the name, a zero, the name again and the total byte
            // count.
            packet = Receive();
            Assert.Equal(1, packet.ReadByte());
            Assert.Equal("Sent", packet.ReadString());
            Assert.Equal(0, packet.ReadInt32());
            Assert.Equal("Sent", packet.ReadString());
            Assert.Equal(scene.Length, packet.ReadInt32());
            MemoryStream received = new MemoryStream();
            while (received.Length < scene.Length)
            {
                // Each type 2 packet carries a length and then that many bytes. Chunks are
                // appended until the whole scene length has arrived.
                packet = Receive();
                Assert.Equal(2, packet.ReadByte());
                received.Write(packet.ReadBytes(packet.ReadInt32()));
            }

            Assert.Equal(scene, received.ToArray());
        }

        [Fact]
        public void SceneFromTheClientIsStoredWhereTheSceneEditorReadsIt()
        {
            byte[] scene = SaveScene("Gift");
            Join();

            // The same exchange runs the other way, with the client sending the offer.
            Send(writer => { writer.Write((byte)5); writer.Write("Gift"); });
            Poll(() => NetworkHandler.LocalData.otherUserFilename == "Gift");
            // Confirming makes the host answer with type 4. Only then does the client send the
            // header and the data, here as one chunk.
            NetworkHandler.ConfirmReceiveFile();
            Assert.Equal(4, Receive().ReadByte());
            Send(writer => { writer.Write((byte)1); writer.Write("Gift"); writer.Write(0); writer.Write("Gift"); writer.Write(scene.Length); });
            Send(writer => { writer.Write((byte)2); writer.Write(scene.Length); writer.Write(scene); });
            Poll(() => NetworkHandler.LocalData.downloadedFiles.Count > 0);

            // The file is stored under the sender's gamertag, Friend, with its short name.
            Assert.Equal("Downloaded Scenes/Friend/Gift", NetworkHandler.LocalData.downloadedFiles[0]);
            Assert.Contains("Downloaded Scenes/Friend/Gift", SaveManager.GetDownloadedScenes());
            SceneEditor editor = new SceneEditor(SaveManager.GetBinaryReader(NetworkHandler.LocalData.downloadedFiles[0]), null,
                m_game.GraphicsDevice, NetworkHandler.LocalData.downloadedFileOwners[0], NetworkHandler.LocalData.downloadedFilesShortName[0], null);
            // 12345 is the EndTime that SaveScene wrote, which shows the downloaded bytes load as
            // a scene.
            Assert.Equal(12345, editor.EndTime);
        }

        [Fact]
        public void LeavingClientFreesItsSlot()
        {
            Join();

            m_client.Dispose();
            m_client = null;

            // The host only notices the departure while it is pumped, so the slot is polled until
            // it empties.
            Poll(() => NetworkHandler.PlayerData[1].playerID == null);
        }

        [Fact]
        public void FindRoomWithNoRoomOpenShowsNoServersFound()
        {
            // The check runs outside trial mode. The finally block puts trial mode back to true
            // for the tests that follow.
            Guide.IsTrialMode = false;
            try
            {
                new MenuScreen(m_game.GraphicsDevice, new BackdropCubes(m_game.GraphicsDevice)).GoOnline();
                OnlineMenu online = Assert.IsType<OnlineMenu>(ScreenStorage.PeekScreen());
                // No session has been created, so searching with the second menu item finds
                // nothing.
                TestGame.Press(Keys.Down);
                TestGame.Press(Keys.Enter);

                Assert.Equal("No Servers Found", TestGame.Field<List<BasicTextMenuItem>>(online, "m_activeMenu")[0].Text);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        /// <summary>
        /// Saves a new empty scene as SaveMenu does and returns the saved file's bytes.
        /// </summary>
        private byte[] SaveScene(string name)
        {
            SceneEditor editor = new SceneEditor(m_game.GraphicsDevice);
            editor.EndTime = 12345;
            // NewScene registers the scene, the editor writes it, and the whole file is read back
            // so it can be compared.
            SaveManager.NewScene(name, editor.EndTime, true);
            editor.Save(SaveManager.GetSceneWriter(name));
            using (BinaryReader reader = SaveManager.GetSceneReader(name))
            {
                return reader.ReadBytes((int)reader.BaseStream.Length);
            }
        }

        /// <summary>
        /// NetworkHandler hosts a room; a client named Friend (the signed-in profile has another name) finds and joins it.
        /// </summary>
        private void Join()
        {
            Assert.True(NetworkHandler.CreateSession());
            SignedInGamer friend = new SignedInGamer { Gamertag = "Friend" };
            // Exactly one room must be visible to Friend.
            AvailableNetworkSession room = Assert.Single(NetworkSession.Find(NetworkHandler.AVAILTYPE, new[] { friend }, null));
            m_client = NetworkSession.Join(room);
            Poll(() => NetworkHandler.PlayerData[1].playerID != null);
        }

        /// <summary>
        /// Pumps host and client until the condition holds, for at most about three seconds.
        /// </summary>
        private void Poll(Func<bool> done)
        {
            // 300 passes with a 10 ms sleep each give roughly three seconds. Each pass pumps the
            // host and then the client so packets move both ways.
            for (int i = 0; i < 300 && !done(); i++)
            {
                NetworkHandler.Update(false);
                m_client?.Update();
                Thread.Sleep(10);
            }
            // If time runs out, the test fails here.
            Assert.True(done());
        }

        private PacketReader Receive()
        {
            LocalNetworkGamer gamer = m_client.LocalGamers[0];
            Poll(() => gamer.IsDataAvailable);
            PacketReader packet = new PacketReader();
            NetworkGamer sender;
            // Reads one packet for the client's first local gamer. The sender it reports is
            // ignored.
            gamer.ReceiveData(packet, out sender);
            return packet;
        }

        private void Send(Action<PacketWriter> fill)
        {
            PacketWriter writer = new PacketWriter();
            fill(writer);
            // ReliableInOrder keeps consecutive Sends, such as a header and then its data,
            // arriving in the order they were sent.
            m_client.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }
    }
}
