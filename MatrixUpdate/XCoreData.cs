/*
 * Holds the shared state of a firmware update session and sends the commands for it. shareData
 * gives one instance, whose constructor sizes the firmware tables and creates the resend timer.
 * Firmware images are loaded into segment buffers by initFirmwareData and sent one segment at a
 * time by the sendCMD_*_FirmwareUpdate methods through getArayData. Replies are gathered back into
 * the m_dspRead and m_meoryRead buffers. dspReadStatus records which DSP packets have arrived, so
 * isDsp_Recev_Finish can tell when a read is complete. The send methods all go through m_Client,
 * which must be set before any of them are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MatrixUpdate
{
    class XCoreData
    {
        public string[] m_fileWareVer;
        public string[] STRFirmares;
        public byte[] m_fileWareCheckSum;
        public bool isFPClose = false;
        public CommLibrary.Cilent m_Client;
        public ushort APP_ID { get; set; }
        public ushort Device_ID { get; set; }
        public ushort backDevice_ID { get; set; }
        public ushort devid1763;
        public const ushort F16Header= 0xff00;
        /// <summary>
        /// Keeps the high byte of mdevid and sets the low byte to 0x80. For example, 0x1234 &amp;
        /// 0xFF00 gives 0x1200, and adding 0x80 gives 0x1280.
        /// </summary>
        public void setDevID1763(ushort mdevid){
            devid1763 = (ushort)(mdevid & F16Header);

            devid1763 += 0x80;

            System.Diagnostics.Debug.WriteLine("devid1763 is  " + devid1763.ToString("X4"));

        }
        public bool isMCU1763()
        {
            return (Device_ID == devid1763);
        }

        public void clearMemoryRead()
        {
            // Clears the whole buffer that pushMemoryData_toExport fills.
            Array.Clear(m_meoryRead, 0, FinalConst.Memory_Max_Package * FinalConst.Meory_Per_Packeg_len);
        }

        public byte[] m_updateFlag = null;

        public XCoreData() {
            createFirmwareData();
            initTimer();
        }

        public System.Timers.Timer resendTimer=null;
        /// <summary>
        /// The timer is created stopped with a 3000 ms period. A caller must set reData and
        /// m_Client, then Start it.
        /// </summary>
        void initTimer()
        {
            resendTimer = new System.Timers.Timer(3000);
            resendTimer.Elapsed += resend;
            resendTimer.Stop();
        }
        public byte[] reData = null;
        void resend(object sender, System.Timers.ElapsedEventArgs e)
        {
            CommLibrary.IPProces.printAryByte("resend-- ", reData);
            m_Client.sendByte(reData);

            // index is compared before it is incremented. Starting from 0, ticks with index 0 to 5
            // keep going, and the seventh send (index 6) stops the timer and resets index. That
            // makes seven sends per run.
            if (index++ > 5) {
                resendTimer.Stop();
                index = 0;
            }
        }
        public String[] FIRMWARE_Files = new string[FinalConst.MaxFileWareNum];
        public byte[] dspReadStatus = new byte[FinalConst.MAX_DSP_Package];
        public byte[] m_dspRead = new byte[FinalConst.MAX_DSP_Package * FinalConst.MAX_DSP_Read_OneSeg]; // max size is(328*255) then we use 322 package 
        public byte[] m_meoryRead = new byte[FinalConst.Memory_Max_Package * FinalConst.Meory_Per_Packeg_len];
        public byte[][] m_fileWare = new byte[FinalConst.MaxFileWareNum][];
        public int[] firmware_segment = new int[FinalConst.MaxFileWareNum];
        public bool[] firmware_loaded = new bool[FinalConst.MaxFileWareNum];
        public int index = 0;
        public bool m_fileWareIsCheck = false;
        public ushort A8APP_ID = 6;
        public ushort A8DEVICE_ID { get; set; }

        public void pushDspData_toExport(List<byte> mdata)
        {

            // The packet must hold the header plus one full segment. Bytes 11 and 12 are combined
            // in base 100, so 3 and 7 give slot 307.
            if (mdata.Count >= FinalConst.DSP_Header_index_begin + FinalConst.MAX_DSP_Read_OneSeg) // P_P_P_P_P : 11, 12   Num_Num : 13 14
            {
                int pos = mdata[11] * 100 + mdata[12];

                // Packets whose slot would run past the end of m_dspRead are dropped instead of
                // overflowing.
                if (pos * FinalConst.MAX_DSP_Read_OneSeg + FinalConst.MAX_DSP_Read_OneSeg <= m_dspRead.Length)
                {
                    // This only stores the data. The caller marks arrival through
                    // iReciveDspFirmware_withPindex.
                    mdata.CopyTo(FinalConst.DSP_Header_index_begin, m_dspRead, pos * FinalConst.MAX_DSP_Read_OneSeg, FinalConst.MAX_DSP_Read_OneSeg);
                }
            }
        }
        public void pushMemoryData_toExport(List<byte> mdata)
        {

            // Only packets of exactly one packet length are accepted, and byte 11 must be a valid
            // slot. The whole packet, header included, is copied into that slot.
            if ((mdata.Count == FinalConst.Meory_Per_Packeg_len) && (mdata[11] < FinalConst.Memory_Max_Package))
            {
                int m = mdata[11];
                mdata.CopyTo(0, m_meoryRead, m * FinalConst.Meory_Per_Packeg_len, FinalConst.Meory_Per_Packeg_len);
            }
        }
        /// <summary>
        /// Resets the arrival flags and the data buffer before a new DSP read.
        /// </summary>
        public void cxhDSP_readData()
        {
            Array.Clear(dspReadStatus, 0, FinalConst.MAX_DSP_Package);
            Array.Clear(m_dspRead, 0, FinalConst.MAX_DSP_Package * FinalConst.MAX_DSP_Read_OneSeg);
        }
        /// <summary>
        /// Returns true only when every packet flag is nonzero. One missing packet makes it false.
        /// </summary>
        public bool isDsp_Recev_Finish()
        {
            bool isFinished = true;


            for (int i = 0; i < FinalConst.MAX_DSP_Package; i++)
            {
                if (dspReadStatus[i] == 0)
                {
                    isFinished = false;
                    break;
                }
            }
            return isFinished;

        }

        public void iReciveDspFirmware_withPindex(int index) {

            // Indexes outside the range are ignored, so they cannot mark a packet as arrived.
            if (index >= 0 && index < FinalConst.MAX_DSP_Package)
                dspReadStatus[index] = 1;
        }

        public void resetUpdateFalg()
        {
            for (int i = 0; i < FinalConst.MaxFileWareNum; i++)
            {
                m_updateFlag[i] = 0;
            }
        }

        /// <summary>
        /// Copies the firmware names into an array owned by this instance, so changes to
        /// STRFirmares here do not reach FinalConst.
        /// </summary>
        private void createFirmwareData()
        {
            m_fileWareVer = new string[FinalConst.MaxFileWareNum];
            STRFirmares = new string[FinalConst.MaxFileWareNum];
            FinalConst.STRFirmares.CopyTo(STRFirmares, 0);
            m_fileWareCheckSum = new byte[FinalConst.MaxFileWareNum];

            if (m_updateFlag == null)
                m_updateFlag = new byte[FinalConst.MaxFileWareNum];

            if (firmware_segment == null)
                firmware_segment = new int[FinalConst.MaxFileWareNum];

            if (firmware_loaded == null)
                firmware_loaded = new bool[FinalConst.MaxFileWareNum];
        }

        public byte[] getArayData(int flag, int index)
        {
            int m = index;
            // A negative index is treated as segment 0.
            if (index < 0)
                m = 0;

            byte[] data = new byte[FinalConst.Firmware_Max_len];
            // The offset is index times Firmware_Max_len. initFirmwareData must have allocated
            // m_fileWare[flag] first, and Array.Copy throws if the segment runs past its end.
            Array.Copy(m_fileWare[flag], m*FinalConst.Firmware_Max_len, data, 0, FinalConst.Firmware_Max_len);

            return data;
        }

        public void printMCU() {
         
        }
        
        // check file exists
        public bool isMCUCommFileExist() {

            // Loaded flags 0 and 1 must both be set.
            return (firmware_loaded[0]&&firmware_loaded[1]);
        }

        public void initFirmwareData(int len, int flag) {
            byte defauleValue = 0xff;
            // The buffer holds whole segments: the segment count for len times Firmware_Max_len.
            int seglen = CommLibrary.IOBinaryOperation.calcDataSegments_fromFileLen(len) * FinalConst.Firmware_Max_len;
           
            System.Diagnostics.Debug.WriteLine("new array length is : {0} -----------------------------",seglen);
            m_fileWare[flag] = new byte[seglen];
            // Filling with 0xFF means any padding past the file data reads as 0xFF.
            ArrayList.Repeat(defauleValue, seglen).CopyTo(m_fileWare[flag], 0);
        }

        public static XCoreData coreData = null;
        /// <summary>
        /// Creates the instance lazily on the first call and then returns that same one.
        /// </summary>
        public static XCoreData shareData(){
            if (coreData == null)
                coreData = new XCoreData();

            return coreData;
        
        }

        // comm way
        public void sendCMD_scanDevices() {

            CMDSender.sendCMD_scanDevicesID(m_Client);
        }

        public void sendCMD_GotoReset() {

            CMDSender.sendCMD_MCU_GotoRest(m_Client, APP_ID, Device_ID);
        }

        public void Is_Restore_Factory_setting(byte IS)
        {
            CMDSender.Is_Restore_factory_setting(m_Client, APP_ID, Device_ID, IS);
        }

        public void sendCMD_MCU_EnterReady(int totalSegmentData)
        {

            CMDSender.sendCMD_MCU_EnterReady(m_Client, APP_ID, Device_ID, totalSegmentData);
        }

        public void sendCMD_FINISH_PROGRAM()
        {
            // Addressed with A8APP_ID and A8DEVICE_ID.
            CMDSender.sendCMD_A8FINISH_PROGRAM(m_Client, A8APP_ID, this.A8DEVICE_ID);
        }
        
        public void sendCMD_A8FINISH_PROGRAM()
        {
            // Addressed with APP_ID and Device_ID.
            CMDSender.sendCMD_A8FINISH_PROGRAM(m_Client, APP_ID, Device_ID);
        }

        public void sendCMD_MCU_FirmwareUpdate(int index, int flag)
        {
            var data = getArayData(flag, index);

            CMDSender.sendCMD_MCU_FirmwareUpdate(m_Client, index, data, APP_ID, Device_ID);
        }

        public void sendCMD_DSP_GotoRest(int app, int id, int sgN)
        {

            // Addressed with this instance's APP_ID and Device_ID, together with sgN.
            CMDSender.sendCMD_DSP_GotoRest(m_Client, APP_ID, Device_ID, sgN);
        }

        public void sendCMD_DSP_FirmwareUpdate(int index, int flag)
        {

            var data = getArayData(flag, index);

            CMDSender.sendCMD_DSP_FirmwareUpdate(m_Client, index, data, APP_ID, Device_ID);
        }
    }
}
