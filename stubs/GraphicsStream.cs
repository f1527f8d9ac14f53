// Stand-in for Managed DirectX's GraphicsStream, which can't be had here: a stream over the bytes
// of one .x data object, handed out by XFileData.Lock.
using System.IO;
using System.Text;

namespace Microsoft.DirectX
{
    public class GraphicsStream : MemoryStream
    {
        internal GraphicsStream(byte[] data)
        {
            Write(data);
            Position = 0;
        }

        /// <summary>
        /// Reads the rest of the stream as text, UTF-16 or ASCII.
        /// </summary>
        public string Read(bool unicode)
        {
            byte[] bytes = new byte[Length - Position];
            Read(bytes, 0, bytes.Length);
            return (unicode ? Encoding.Unicode : Encoding.ASCII).GetString(bytes);
        }

        public void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }
    }
}
