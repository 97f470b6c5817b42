/*
 * Sends each message as a UTF-16 UDP datagram to a local port, prefixed by the sender's managed
 * thread id.
 */
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace quavaRen
{
    public class Log
    {
        private static UdpClient udp;

        public static void Msg(string message)
        {
            if (udp == null)
            {
                udp = new UdpClient("127.0.0.1", 8080);
            }
            byte[] sendBytes = Encoding.Unicode.GetBytes(Thread.CurrentThread.ManagedThreadId.ToString() + " " + message);
            udp.Send(sendBytes, sendBytes.Length);
        }

        /// <summary>
        /// Replaces the client used by Msg, so later messages go to this port.
        /// </summary>
        public static void setStaticPort(int port)
        {
            udp = new UdpClient("127.0.0.1", port);
        }
    }
}
