using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;

namespace Networking
{
    /// <summary>
    /// Plain struct of transfer state; copying it copies the flags and counts, while the lists and
    /// streams are shared references.
    /// </summary>
    public struct LocalNetworkHandler
    {
        //for transing own emotions
        public bool changedEmotion;
        public byte currentEmotion;

        //for outbound data
        public List<string> filesToTransfer;
        public BinaryWriter activeTransfer;
        public BinaryReader activeTransferReader;
        /// <summary>
        /// Sizes for the outgoing files, kept alongside filesToTransfer.
        /// </summary>
        public List<int> fileSizes;
        public bool sendingData;
        public bool sendingDataHeader;
        public int TotalSize;
        public string SceneSending;

        //for in-bound data
        public bool receivingFile;
        public bool sendingReceiveRequest;
        public string requestingSendFile;

        //what is the game currently waiting on from the other side
        public string otherUserFilename;
        public string otherUserName;

        //the completed transfers, which will be loaded in the main thread
        public List<string> downloadedFiles;
        public List<string> downloadedFileOwners;
        public List<string> downloadedFilesShortName;
    }
}
