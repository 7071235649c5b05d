/*
 * Parses an INI file into one map keyed by section and key, ignoring case. loadSettings then
 * copies the firmware section into XCoreData: a file name and checksum for each firmware image, a
 * version string for each display slot, and the check flag. It returns the address from the IP
 * section. Images reach their slot through slotOfImage, so the images of one family share a
 * version and a checksum.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MatrixUpdate
{
    /// <summary>
    /// Reads MatrixUpdate.ini: [section] lines and key=value lines.
    /// </summary>
    class IniFile
    {
        /// <summary>
        /// Keys are "section|key". A later duplicate line overwrites an earlier one.
        /// </summary>
        readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // the name keys in FVM_ order; the version and checksum keys in display-slot order
        static readonly string[] nameKeys = {
            FinalConst.INI_KEY_MCU_Name, FinalConst.INI_KEY_MCU_Name1, FinalConst.INI_KEY_MCU_Name_O,
            FinalConst.INI_KEY_DSP_Name, FinalConst.INI_KEY_DSP_Name_O, FinalConst.INI_KEY_MCUII_Name,
            FinalConst.INI_KEY_RPM_Name, FinalConst.INI_KEY_RPM_Name_O, FinalConst.INI_KEY_RIO_Name,
            FinalConst.INI_KEY_RVA_Name, FinalConst.INI_KEY_RVC_Name, FinalConst.INI_KEY_RD100EX_Name,
            FinalConst.INI_KEY_RD100EX_Name_O, FinalConst.INI_KEY_RVC100D_Name, FinalConst.INI_KEY_RVC100D_Name_O };
        static readonly string[] versionKeys = {
            FinalConst.INI_KEY_MCUV, FinalConst.INI_KEY_DSPV, FinalConst.INI_KEY_MCUIIV, FinalConst.INI_KEY_RPM,
            FinalConst.INI_KEY_RIO, FinalConst.INI_KEY_RVA, FinalConst.INI_KEY_RVC, FinalConst.INI_KEY_RD100EX,
            FinalConst.INI_KEY_RVC100D };
        static readonly string[] checkSumKeys = {
            FinalConst.INI_KEY_MCUV_CHECK, FinalConst.INI_KEY_DSPV_CHECK, FinalConst.INI_KEY_MCUIIV_CHECK,
            FinalConst.INI_KEY_RPM_CHECK, FinalConst.INI_KEY_RIO_CHECK, FinalConst.INI_KEY_RVA_CHECK,
            FinalConst.INI_KEY_RVC_CHECK, FinalConst.INI_KEY_RD100EX_CHECK, FinalConst.INI_KEY_RVC100D_CHECK };
        /// <summary>
        /// One entry per nameKeys entry, giving that image's slot. Image 4 (DSP_Name_O) maps to
        /// slot 1 and so reads the DSP checksum.
        /// </summary>
        static readonly int[] slotOfImage = { 0, 0, 0, 1, 1, 2, 3, 3, 4, 5, 6, 7, 7, 8, 8 };

        public IniFile(string path)
        {
            string section = "";
            // File.ReadAllLines throws if the file is missing, so loadSettings then fails before
            // it changes XCoreData.
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                // Lines before any section header are filed under the empty section name.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith(";"))
                    values[section + "|" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string read(string section, string key)
        {
            string value;
            // A missing key reads as an empty string, never null.
            return values.TryGetValue(section + "|" + key, out value) ? value : "";
        }

        /// <summary>
        /// Fills XCoreData with the firmware settings and returns the unit's address.
        /// </summary>
        public static string loadSettings(string path)
        {
            IniFile ini = new IniFile(path);
            XCoreData core = XCoreData.shareData();
            string section = FinalConst.INI_Firmware_Section;
            // Only the exact text "1" turns checking on.
            core.m_fileWareIsCheck = ini.read(section, FinalConst.INI_KEY_ISCHECK) == "1";
            for (int i = 0; i < FinalConst.MaxFileWareNum; i++)
            {
                core.FIRMWARE_Files[i] = ini.read(section, nameKeys[i]);
                string sum = ini.read(section, checkSumKeys[slotOfImage[i]]);
                // The checksum is read as hex, so "A5" gives 165 and an empty value gives 0. Text
                // that is not hex, or a value above FF, makes Convert.ToByte throw.
                core.m_fileWareCheckSum[i] = sum == "" ? (byte)0 : Convert.ToByte(sum, 16);
            }
            for (int i = 0; i < versionKeys.Length; i++)
                core.m_fileWareVer[i] = ini.read(section, versionKeys[i]);
            return ini.read(FinalConst.INI_IP_Section, FinalConst.INI_KEY_IP);
        }
    }
}
