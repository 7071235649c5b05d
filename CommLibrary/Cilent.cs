using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CommLibrary
{
    /// <summary>
    /// The UDP connection to the unit: bound to the local address when one is given, else to any,
    /// it sends to the unit's address and port. Base of NetCilent, the TCP connection.
    /// </summary>
    public class Cilent
    {
        protected readonly string deviceIP;
        protected readonly int port;
        readonly string localIP;
        UdpClient udp;

        public Cilent(string deviceIP, string localIP = null, int port = IPProces.DEVICE_PORT)
        {
            this.deviceIP = deviceIP;
            this.localIP = localIP;
            this.port = port;
        }

        /// <summary>
        /// Opens the connection, makes it the active one of IoSocketProces.ioProc and receives
        /// into it until the connection closes.
        /// </summary>
        public virtual bool connect()
        {
            try
            {
                IPAddress local = String.IsNullOrEmpty(localIP) ? IPAddress.Any : IPAddress.Parse(localIP);
                udp = new UdpClient(new IPEndPoint(local, 0));
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return false;
            }
            UdpClient socket = udp;
            startReceive(() =>
            {
                IPEndPoint from = null;
                return socket.Receive(ref from);
            });
            return true;
        }

        protected void startReceive(Func<byte[]> read)
        {
            IoSocketProces.ioProc.client = this;
            new Thread(() =>
            {
                while (isConnected())
                {
                    try
                    {
                        byte[] data = read();
                        if (data == null)
                            break;
                        IoSocketProces.ioProc.receive(data, data.Length);
                    }
                    catch (SocketException e)
                    {
                        Debug.WriteLine(e.Message);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        break;
                    }
                }
                close();
            }) { IsBackground = true }.Start();
        }

        public virtual void sendByte(byte[] data)
        {
            try
            {
                udp?.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(deviceIP), port));
            }
            catch (SocketException e)
            {
                Debug.WriteLine(e.Message);
            }
        }

        public virtual bool isConnected()
        {
            return udp != null;
        }

        public virtual void close()
        {
            udp?.Close();
            udp = null;
        }
    }
}
