using System.Net.Sockets;

namespace BrameRo
{
    // Класс для упаковки до 100 000 байт из очереди
    public class StateObject
    {
        /// <summary>
        /// The buffer is allocated anew for each object and holds up to 100000 bytes.
        /// </summary>
        public byte[] m_arBuffer = new byte[m_nBufferSize];
        public const int m_nBufferSize = 100000;
        public Socket m_oSocket = null;

    }
}
