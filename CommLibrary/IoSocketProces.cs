/*
 * Reassembles frames from the byte stream of the active connection. receive appends bytes to a
 * shared buffer and skips to the next header. Once a whole frame with the right end byte and sum
 * is present, it removes that frame and raises FrameReceived with it. Cilent.startReceive sets
 * client and calls receive from its reading thread.
 */
using System;
using System.Collections.Generic;

namespace CommLibrary
{
    /// <summary>
    /// Cuts the bytes the active connection receives into frames and hands each whole frame on.
    /// </summary>
    public class IoSocketProces
    {
        public static IoSocketProces ioProc = new IoSocketProces();
        const int MAX_LEN = 4096;

        public Cilent client;   // the active connection, TCP or UDP
        public event Action<List<byte>> FrameReceived;
        readonly List<byte> buffer = new List<byte>();

        public bool IsConnected
        {
            get { return client != null && client.isConnected(); }
        }

        public void receive(byte[] data, int count)
        {
            lock (buffer)
            {
                for (int i = 0; i < count; i++)
                    buffer.Add(data[i]);

                while (true)
                {
                    // Drops junk before the header but keeps a partial header at the end: for FF
                    // 01 20, only FF goes.
                    buffer.RemoveRange(0, findHeader());
                    if (buffer.Count < 5)
                        break;

                    int len = IPProces.getUShort(buffer, 3);
                    // A length outside 14 to 4096 marks a false header, so only its first byte is
                    // dropped before the search resumes.
                    if (len < IPProces.MIN_LEN || len > MAX_LEN)
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    if (buffer.Count < len)
                        break;

                    List<byte> frame = buffer.GetRange(0, len);
                    if (frame[len - 1] != IPProces.END || IPProces.getUShort(frame, len - 3) != IPProces.checkSum(frame, len))
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    buffer.RemoveRange(0, len);
                    // Handlers run while the buffer lock is still held.
                    FrameReceived?.Invoke(frame);
                }
            }
        }

        /// <summary>
        /// Index of the first header, or of a header's beginning at the end of the buffer.
        /// </summary>
        int findHeader()
        {
            for (int i = 0; i < buffer.Count; i++)
            {
                int j = 0;
                while (j < 3 && i + j < buffer.Count && buffer[i + j] == IPProces.HEADER[j])
                    j++;
                // A header prefix that runs to the buffer's end also counts, so a header split
                // across two reads survives.
                if (j == 3 || i + j == buffer.Count)
                    return i;
            }
            return buffer.Count;
        }
    }
}
