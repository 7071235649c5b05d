/*
 * Turns a unit's answer to the scan command into read-only fields and formats them as one display
 * line, which ToString returns so that list controls show it. The two IDs come from the frame
 * header, and the remaining fields come from the payload, which begins at frame offset 11.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommLibrary
{
    /// <summary>
    /// A unit as its answer to CMD_CHECK_DEVICE describes it.
    /// </summary>
    public class CDeviceInfo
    {
        public ushort AppID { get; }
        public ushort DeviceID { get; }
        public int int_iFirmwareVersion { get; }
        public int Mcu_Type { get; }
        public int Ser_Type { get; }
        public string DeviceName { get; } = "";

        /// <summary>
        /// Leaves the IDs and numbers at zero and the name empty, so the object can hold a place
        /// before a real unit is chosen.
        /// </summary>
        public CDeviceInfo()
        {
        }

        /// <summary>
        /// Payload: [0] firmware version, [1] MCU type, [2] series type, [3..18] name in ASCII.
        /// </summary>
        public CDeviceInfo(IList<byte> frame)
        {
            AppID = (ushort)IPProces.getUShort(frame, 5);
            DeviceID = (ushort)IPProces.getUShort(frame, 7);
            int_iFirmwareVersion = frame[11];
            Mcu_Type = frame[12];
            Ser_Type = frame[13];
            // The name takes frame bytes 14 to 29, and trailing NULs and spaces are removed. On a
            // shorter frame, Take stops early and the name is shorter.
            DeviceName = Encoding.ASCII.GetString(frame.Skip(14).Take(16).ToArray()).TrimEnd('\0', ' ');
        }

        public string getDevInfo()
        {
            // X4 writes each ID as four hex digits, so an AppID of 6 shows as 0006.
            return string.Format("{0}  APP_ID: {1:X4}  Device_ID: {2:X4}  Version: {3}  MCU type: {4}",
                DeviceName, AppID, DeviceID, int_iFirmwareVersion, Mcu_Type);
        }

        public override string ToString()
        {
            return getDevInfo();
        }
    }
}
