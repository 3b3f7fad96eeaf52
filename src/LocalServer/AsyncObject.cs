using System.Net.Sockets;

namespace SydeLix.MultiFamily.LocalServer
{
    /// <summary>
    /// Pairs a socket with a fixed-length buffer; ClearBuffer zeroes the whole buffer so it can be
    /// reused.
    /// </summary>
    internal class AsyncObject
    {
        internal Socket _socket { get; private set; }
        internal readonly int _bufferSize;
        internal byte[] _buffer { get; private set; }

        public AsyncObject(Socket socket, int bufferSize)
        {
            _socket = socket;
            _bufferSize = bufferSize;
            _buffer = new byte[_bufferSize];
        }

        public void ClearBuffer()
        {
            System.Array.Clear(_buffer, 0, _bufferSize);
        }
    }
}
