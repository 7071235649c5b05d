using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CommLibrary
{
    /// <summary>
    /// The frame both sides use, all multi-byte values big-endian: header 01 20 03, whole length,
    /// APP_ID, Device_ID, command, 0, payload, 16-bit sum of bytes 3 to length-4, end byte 0x40.
    /// </summary>
    public class IPProces
    {
        public const int DEVICE_PORT = 5000;           // the unit's port, TCP and UDP alike
        public static readonly byte[] HEADER = { 0x01, 0x20, 0x03 };
        public const byte END = 0x40;
        public const int MIN_LEN = 14;                 // a frame without payload

        public static byte[] buildFrame(ushort appId, ushort devId, byte cmd, params byte[] payload)
        {
            int len = MIN_LEN + payload.Length;
            byte[] frame = new byte[len];
            HEADER.CopyTo(frame, 0);
            putUShort(frame, 3, len);
            putUShort(frame, 5, appId);
            putUShort(frame, 7, devId);
            frame[9] = cmd;
            payload.CopyTo(frame, 11);
            putUShort(frame, len - 3, checkSum(frame, len));
            frame[len - 1] = END;
            return frame;
        }

        public static int checkSum(IList<byte> frame, int len)
        {
            int sum = 0;
            for (int i = 3; i < len - 3; i++)
                sum += frame[i];
            return sum & 0xFFFF;
        }

        public static int getUShort(IList<byte> data, int pos)
        {
            return data[pos] << 8 | data[pos + 1];
        }

        public static void putUShort(byte[] data, int pos, int value)
        {
            data[pos] = (byte)(value >> 8);
            data[pos + 1] = (byte)value;
        }

        public static void printAryByte(string title, byte[] data)
        {
            Debug.WriteLine(title + BitConverter.ToString(data));
        }
    }
}
