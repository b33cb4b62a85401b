// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (Xbox Live / System Link sessions), which MonoGame lacks:
// the packet reader and writer that LocalNetworkGamer receives into and sends from.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Builds one packet; SendData takes what was written and empties it.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        /// <summary>An empty packet.</summary>
        public PacketWriter() : base(new MemoryStream())
        {
        }

        /// <summary>Bytes written since the last send.</summary>
        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        internal byte[] Take()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    /// <summary>
    /// Reads the packet that ReceiveData last filled in.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        /// <summary>An empty reader.</summary>
        public PacketReader() : base(new MemoryStream())
        {
        }

        internal void Fill(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
