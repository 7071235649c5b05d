/*
 * Builds each command with IPProces.buildFrame from the app and device IDs, a command byte and an
 * optional payload, then writes it with the client's sendByte. Program commands put a two-byte
 * segment index ahead of the data. The two update-start commands carry a 16-bit count, high byte
 * first. Memory import takes its block straight from XCoreData's stored export and sends it to the
 * unit chosen there.
 */
using System;
using CommLibrary;

namespace MatrixUpdate
{
    /// <summary>
    /// Builds and sends the commands to the unit.
    /// </summary>
    class CMDSender
    {
        static void send(Cilent client, ushort app, ushort dev, int cmd, params byte[] payload)
        {
            // The command is cut to one byte, so only values 0 to 255 survive unchanged.
            client.sendByte(IPProces.buildFrame(app, dev, (byte)cmd, payload));
        }

        static byte[] indexAndData(int index, byte[] data)
        {
            byte[] payload = new byte[2 + data.Length];
            // The index fills payload bytes 0 and 1 and the data starts at byte 2, so a 100-byte
            // segment gives a 102-byte payload.
            IPProces.putUShort(payload, 0, index);
            data.CopyTo(payload, 2);
            return payload;
        }

        public static void sendCMD_scanDevicesID(Cilent client)
        {
            // Uses SCAN_ALL_APID as both IDs. Each answer comes back as a CMD_CHECK_DEVICE frame
            // for CMDReceiver.
            send(client, FinalConst.SCAN_ALL_APID, FinalConst.SCAN_ALL_APID, FinalConst.CMD_CHECK_DEVICE);
        }

        public static void sendCMD_MCU_GotoRest(Cilent client, ushort app, ushort dev)
        {
            send(client, app, dev, FinalConst.CMD_MCU_IAP_Enter_IN_App);
        }

        public static void Is_Restore_factory_setting(Cilent client, ushort app, ushort dev, byte IS)
        {
            send(client, app, dev, FinalConst.CMD_Restore_Factory, IS);
        }

        public static void sendCMD_MCU_EnterReady(Cilent client, ushort app, ushort dev, int totalSegmentData)
        {
            // Splits the count high byte first, so 300 is sent as 0x01, 0x2C.
            send(client, app, dev, FinalConst.CMD_MCU_READY_PROGRAM, (byte)(totalSegmentData >> 8), (byte)totalSegmentData);
        }

        public static void sendCMD_A8FINISH_PROGRAM(Cilent client, ushort app, ushort dev)
        {
            send(client, app, dev, FinalConst.CMD_A8FINISH_PROGRAM);
        }

        public static void sendCMD_MCU_FirmwareUpdate(Cilent client, int index, byte[] data, ushort app, ushort dev)
        {
            send(client, app, dev, FinalConst.CMD_MCU_DO_PROGRAM, indexAndData(index, data));
        }

        /// <summary>
        /// Starts a DSP update; lastSegment is the index of the image's last segment.
        /// </summary>
        public static void sendCMD_DSP_GotoRest(Cilent client, ushort app, ushort dev, int lastSegment)
        {
            // Split the same way as the MCU count, high byte first.
            send(client, app, dev, FinalConst.CMD_DSP_EnterUpdateBegin, (byte)(lastSegment >> 8), (byte)lastSegment);
        }

        public static void sendCMD_DSP_FirmwareUpdate(Cilent client, int index, byte[] data, ushort app, ushort dev)
        {
            send(client, app, dev, FinalConst.CMD_DSP_DO_PROGRAM, indexAndData(index, data));
        }

        /// <summary>
        /// Asks the unit for its memory; it answers with all 33 blocks.
        /// </summary>
        public static void readExportAllMemory_toFile(Cilent client, ushort app, ushort dev)
        {
            send(client, app, dev, FinalConst.CMD_MemoryExport);
        }

        /// <summary>
        /// Sends block index of the exported memory: its block number and 3005 bytes of data.
        /// </summary>
        public static void sendCMD_ImportMemory(int index)
        {
            XCoreData core = XCoreData.coreData;
            // Each stored block is Meory_Per_Packeg_len bytes long, and only its data after the
            // frame header is sent again.
            byte[] payload = new byte[FinalConst.Meory_Per_Packeg_len - FinalConst.MIN_LEN_PACK];
            // Skips the 11 header bytes at the start of each stored block. Block 2 is read from
            // offset 2 * Meory_Per_Packeg_len + 11.
            Array.Copy(core.m_meoryRead, index * FinalConst.Meory_Per_Packeg_len + 11, payload, 0, payload.Length);
            // Goes to the unit whose IDs MainWindow stored when the update window was opened.
            send(core.m_Client, core.APP_ID, core.Device_ID, FinalConst.CMD_MemoryImport, payload);
        }
    }
}
