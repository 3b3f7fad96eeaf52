/*
 * Per-connection state for asynchronous socket reads: the socket, a fixed-size receive buffer, and
 * text-decoding state kept between reads.
 */
using System.Net.Sockets;
using System.Text;

namespace SydeLix.MultiFamily.LocalServer
{
    internal class AsyncObject
    {
        internal Socket _socket { get; private set; }
        internal readonly int _bufferSize;
        internal byte[] _buffer { get; private set; }
        // What has been read of a message whose ETX has not arrived yet.
        internal readonly StringBuilder _pending = new StringBuilder();
        /// <summary>
        /// A stateful decoder carries a UTF-8 character split across two reads over into the next
        /// call.
        /// </summary>
        internal readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

        public AsyncObject(Socket socket, int bufferSize)
        {
            _socket = socket;
            _bufferSize = bufferSize;
            _buffer = new byte[_bufferSize];
        }

        public void ClearBuffer()
        {
            // Leaves _pending and the decoder's state untouched.
            System.Array.Clear(_buffer, 0, _bufferSize);
        }
    }
}
