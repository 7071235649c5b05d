/*
 * Opens the TCP connection to the unit and waits at most three seconds. It then hands startReceive
 * a read function that returns each chunk from the stream, or null once the peer closes. Writes go
 * to the stream under a lock. A failed connect or write closes the connection, after which
 * isConnected reports false.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;

namespace CommLibrary
{
    /// <summary>
    /// The TCP connection to the unit.
    /// </summary>
    public class NetCilent : Cilent
    {
        /// <summary>
        /// Set by MainWindow when it builds the client in TCP mode.
        /// </summary>
        public static NetCilent netCilent;
        TcpClient tcp;

        public NetCilent(string deviceIP, int port = IPProces.DEVICE_PORT) : base(deviceIP, null, port)
        {
        }

        public override bool connect()
        {
            try
            {
                tcp = new TcpClient();
                // Wait returns false on timeout, and the throw sends that case to the same catch
                // as a refused connection.
                if (!tcp.ConnectAsync(deviceIP, port).Wait(3000))
                    throw new TimeoutException("no answer from " + deviceIP);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                close();
                return false;
            }
            NetworkStream stream = tcp.GetStream();
            startReceive(() =>
            {
                byte[] buf = new byte[4096];
                int n = stream.Read(buf, 0, buf.Length);
                if (n == 0)
                    return null;
                // Shrinks the array to the bytes actually read, so a 120-byte read yields a
                // 120-byte array.
                Array.Resize(ref buf, n);
                return buf;
            });
            return true;
        }

        public override void sendByte(byte[] data)
        {
            // The lock lets one whole frame reach the stream before another write starts.
            lock (this)
            {
                try
                {
                    tcp?.GetStream().Write(data, 0, data.Length);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    close();
                }
            }
        }

        public override bool isConnected()
        {
            // Reads the field once, so a close that sets it to null between the check and the use
            // cannot throw.
            TcpClient t = tcp;
            return t != null && t.Connected;
        }

        public override void close()
        {
            tcp?.Close();
            tcp = null;
        }
    }
}
