using System;
using System.IO;

namespace CommLibrary
{
    public class IOBinaryOperation
    {
        /// <summary>
        /// Number of 1024-byte segments that hold len bytes, the last one rounded up.
        /// </summary>
        public static int calcDataSegments_fromFileLen(int len)
        {
            return (len + 1023) / 1024;
        }

        /// <summary>
        /// Length of the file, 0 when it does not exist.
        /// </summary>
        public static long fileLength(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public static byte[] readBinaryFile(string path, int len)
        {
            byte[] data = File.ReadAllBytes(path);
            Array.Resize(ref data, len);
            return data;
        }

        public static void writeBinaryToFile(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }
    }
}
