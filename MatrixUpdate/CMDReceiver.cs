/*
 * Dispatches each frame the unit sends by the command byte at offset 9. Scan answers become
 * CDeviceInfo objects for listeners. Programming answers drive the upload: each one posts progress
 * and then either sends the next segment or posts that the upload is finished. Memory answers are
 * stored, or answered with the next block. The image in flag is chosen by the ready or begin
 * answer and read by the later program answers, so those answers must come in that order.
 */
using System;
using System.Collections.Generic;
using CommLibrary;

namespace MatrixUpdate
{
    /// <summary>
    /// Handles each frame the unit sends: tells the firmware window by window messages and sends
    /// what follows (the next firmware segment, the next memory block).
    /// </summary>
    class CMDReceiver
    {
        public static event Action<CDeviceInfo> DeviceFound;
        /// <summary>
        /// Stays a blank device until MainWindow stores the chosen unit. Its firmware version and
        /// MCU type then decide which image is used.
        /// </summary>
        public static CDeviceInfo updateDev = new CDeviceInfo();   // the unit being updated
        /// <summary>
        /// Index into core.firmware_segment, and the image argument of the firmware send calls.
        /// </summary>
        static int flag;                                           // the image being sent

        static void post(int msg, int wph, int wpl)
        {
            MessageReceiver.SendMessage(FinalConst.FirmwareUpdateClass, msg, wph, wpl);
        }

        /// <summary>
        /// The MCU image for the unit being updated, as FirmwareProcess.sendLoop_MCU_EnterReady
        /// chooses it.
        /// </summary>
        public static int mcuImage()
        {
            // Chooses by APP_ID first and then by firmware version. For APP_ID 8, version 4 gives
            // FVM_FRPM_O and version 5 gives FVM_FRPM. For APP_ID 6, a devid1763 match gives
            // FVM_FMCUII whatever the version, and version 0 gives FVM_MCUI_O. Any unlisted APP_ID
            // falls through to FVM_FRVC.
            XCoreData core = XCoreData.coreData;
            int ver = updateDev.int_iFirmwareVersion;
            switch (core.APP_ID)
            {
                case 6:
                    if (core.Device_ID == core.devid1763)
                        return FinalConst.FVM_FMCUII;
                    return ver > 0 ? (updateDev.Mcu_Type == 1 ? FinalConst.FVM_MCUI : FinalConst.FVM_MCUI1) : FinalConst.FVM_MCUI_O;
                case FinalConst.AP_RD_100EX:
                    return ver >= 3 ? FinalConst.FVM_RD_100EX : FinalConst.FVM_RD_100EX_O;
                case FinalConst.AP_RVC_100D:
                    return ver >= 5 ? FinalConst.FVM_FRVC2 : FinalConst.FVM_FRVC2_O;
                case 8:
                    return ver >= 5 ? FinalConst.FVM_FRPM : FinalConst.FVM_FRPM_O;
                case 11:
                    return FinalConst.FVM_FRIO;
                case 10:
                    return FinalConst.FVM_FRVA;
                case 9:
                default:
                    return FinalConst.FVM_FRVC;
            }
        }

        public static void handleFrame(List<byte> frame)
        {
            XCoreData core = XCoreData.coreData;
            int cmd = frame[9];
            // value is payload byte 0, and index is the 16-bit number at offset 11. Each needs the
            // frame to reach that far, and otherwise is 0.
            int value = frame.Count > FinalConst.MIN_LEN_PACK ? frame[11] : 0;
            int index = frame.Count > FinalConst.MIN_LEN_PACK + 1 ? IPProces.getUShort(frame, 11) : 0;
            switch (cmd)
            {
                case FinalConst.CMD_CHECK_DEVICE:
                    CDeviceInfo dev = new CDeviceInfo(frame);
                    // Records the device ID whenever the answering unit has the A8 app ID.
                    if (dev.AppID == core.A8APP_ID)
                        core.A8DEVICE_ID = dev.DeviceID;
                    DeviceFound?.Invoke(dev);
                    post(FinalConst.USER_MSG_Boot_Info, dev.AppID, dev.DeviceID);
                    break;
                case FinalConst.CMD_MCU_READY_PROGRAM:
                    flag = mcuImage();
                    // The progress maximum is the image's segment count, and segment 0 follows at
                    // once.
                    post(FinalConst.USER_MSG_MCU_FirmwareUpdate, FinalConst.MSG_MCU_setProgresMax, core.firmware_segment[flag]);
                    core.sendCMD_MCU_FirmwareUpdate(0, flag);
                    break;
                case FinalConst.CMD_DSP_EnterUpdateBegin:
                    flag = updateDev.int_iFirmwareVersion > 0 ? FinalConst.FVM_FDSP : FinalConst.FVM_FDSP_O;
                    post(FinalConst.USER_MSG_MCU_FirmwareUpdate, FinalConst.MSG_DSP_setProgresMax, core.firmware_segment[flag]);
                    core.sendCMD_DSP_FirmwareUpdate(0, flag);
                    break;
                case FinalConst.CMD_MCU_DO_PROGRAM:
                case FinalConst.CMD_DSP_DO_PROGRAM:
                    post(FinalConst.USER_MSG_MCU_FirmwareUpdate, FinalConst.MSG_Note_ProgresUpdate, index);
                    bool mcu = cmd == FinalConst.CMD_MCU_DO_PROGRAM;
                    // The unit's echoed index picks the next segment. With 3 segments, answers 0
                    // and 1 send segments 1 and 2, and answer 2 posts the finish. A repeated
                    // answer resends the same next segment.
                    if (index + 1 < core.firmware_segment[flag])
                    {
                        if (mcu)
                            core.sendCMD_MCU_FirmwareUpdate(index + 1, flag);
                        else
                            core.sendCMD_DSP_FirmwareUpdate(index + 1, flag);
                    }
                    else
                        post(FinalConst.USER_MSG_MCU_FirmwareUpdate, mcu ? FinalConst.MSG_MCU_FinishUpdate : FinalConst.MSG_DSP_FinishUpdate, 0);
                    break;
                case FinalConst.CMD_MemoryExport:
                    // Export answers are kept whole, and value reports which block arrived.
                    core.pushMemoryData_toExport(frame);
                    post(FinalConst.USER_MSG_Memory_ReadWrite, FinalConst.MSG_Memory_Export, value);
                    break;
                case FinalConst.CMD_MemoryImport:
                    post(FinalConst.USER_MSG_Memory_ReadWrite, FinalConst.MSG_Memory_Import, value);
                    // Each import answer for block v sends block v+1, until block
                    // Memory_Max_Package - 1 has been confirmed.
                    if (value < FinalConst.Memory_Max_Package - 1)
                        CMDSender.sendCMD_ImportMemory(value + 1);
                    break;
            }
        }
    }
}
