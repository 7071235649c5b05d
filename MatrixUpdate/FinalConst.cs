/*
 * Holds the shared settings of the firmware update tool: device-type indices, protocol command
 * bytes, packet and buffer sizes, window-message numbers, INI section and key names, and display
 * names for firmware files. Nearly every member is a compile-time const, so its value is copied
 * into the code that uses it, and changing one means rebuilding those callers. The exceptions are
 * the static ip field, the firmware name strings and the two arrays. These are shared mutable
 * state that any part of the program can read or reassign.
 */
using System;

namespace MatrixUpdate
{
    /// <summary>
    /// Only static members are declared, so callers reach everything through the class name and
    /// never need an instance.
    /// </summary>
    public class FinalConst
    {
        /// <summary>
        /// The address of the chosen network card, which the UDP connection binds to.
        /// </summary>
        public static string ip;

        /// <summary>
        /// The FVM_ values run without gaps from 0 to 14, fifteen in all, which matches
        /// MaxFileWareNum, so they can serve as indices into an array of that length.
        /// </summary>
        public const int FVM_MCUI = 0;              // M-808D64 MCUI
        public const int FVM_MCUI1 = 1;              // M-808D64 MCUI1
        public const int FVM_MCUI_O = 2;              // M-808D64 MCUI old
        public const int FVM_FDSP = 3;              // M-808D64 DSPI
        public const int FVM_FDSP_O = 4;              // M-808D64 DSPI old
        public const int FVM_FMCUII = 5;              // M-808D64 MCUII
        public const int FVM_FRPM = 6;              // M-800RM 
        public const int FVM_FRPM_O = 7;                      // M-800RM old
        public const int FVM_FRIO = 8;              // M-822IO
        public const int FVM_FRVA = 9;              // M-802RC
        public const int FVM_FRVC = 10;              // M-800RC
        public const int FVM_RD_100EX = 11;              // M-800EX telescopic
        public const int FVM_RD_100EX_O = 12;              // M-804EX old
        public const int FVM_FRVC2 = 13;              // M-800RC2
        public const int FVM_FRVC2_O = 14;              // M-800RC2 old
        /// <summary>
        /// These two values lie outside the 0 to 14 range of the FVM_ indices, so neither can be
        /// mistaken for one of them when both kinds of number are compared.
        /// </summary>
        public const int AP_RD_100EX = 34;              // M-804EXの判定用
        public const int AP_RVC_100D = 33;              // M-800RCTの判定用 念のために使用可
        /// <summary>
        /// This is one past the highest FVM_ value, 14, so a loop from 0 while below it visits
        /// every FVM_ entry exactly once.
        /// </summary>
        public const int MaxFileWareNum = 15;

        /// <summary>
        /// Together with the next constant this bounds one memory transfer: 33 packets of 3020
        /// bytes give at most 33 × 3020 = 99,660 bytes in a single setting.
        /// </summary>
        public const int Memory_Max_Package = 33;        //33个包最大一次设置.
        public const int Meory_Per_Packeg_len = 3020;    //每一个包3020个字节

        public const string MATRIXA8 = "M-8080D";
        public const string RPM200 = "M-800RM";     // 操作盤
        public const string RVC100 = "M-800RC";     // 外部台座型ユニット DSP+OLED
        public const string RIO200 = "M-822IO";     // 外部台座型ユニット DIO
        public const string RVA200 = "M-802RC";     // 演算ユニット
        public const string RD100EX = "M-804EX";    // 伸縮ユニット
        public const string RVC100D = "M-800RCT";    // 台座型ユニット AD+DSP(RD用)
        public const string Title = "M-8080D Firmware Update Tool 1.0.5";

        /// <summary>
        /// 0x400 is 1024, so each firmware transfer unit is 1024 + 16 = 1040 bytes. The MCU and DSP
        /// lengths are equal, and both follow any change made here.
        /// </summary>
        public const int Firmware_Max_len = 0x400;
        public const int Firmware_MCU_TransLen = Firmware_Max_len + 16;
        public const int Firmware_DSP_TransLen = Firmware_Max_len + 16;
        //文件分类窗口名称
        public const string FirmwareUpdateClass = "FirmwareUpdateWindow";
        public const string DspReadFormClass = "DSPReadWindow";
        // 用户消息 消息处理函数
        public const int USER_MSG_Boot_Info = 0x401;                                               // 进BootLoader的消息
        public const int USER_MSG_MCU_FirmwareUpdate = 0x402;                                      // 固件升级的消息
        public const int USER_MSG_DSP_FirmwareRead = 0x403;
        public const int USER_MSG_DSP_FirmwareUpdate = 0x404;                                      // 固件升级的消息
        public const int USER_MSG_Memory_ReadWrite = 0x405;

        /// <summary>
        /// Every other MSG_ value is an offset from this base of 0x300, so moving the base moves
        /// the whole group together; for example MSG_DSP_FinishUpdate is 0x300 + 5 = 0x305.
        /// </summary>
        public const int MSG_MCU_setProgresMax = (0x0300);                                          // 设置M-8080D MCU升级进度条上限
        public const int MSG_Note_ProgresUpdate = (MSG_MCU_setProgresMax + 1);                      // 刷新M-8080D MCU升级进度条上限
        public const int MSG_MCU_FinishUpdate = (MSG_MCU_setProgresMax + 2);                        // 固件升级结束 M-8080D MCU

        public const int MSG_DSP_setProgresMax = (MSG_MCU_setProgresMax + 3);                      // 设置M-8080D DSP升级进度条上限
        public const int MSG_DSP_ProgresUpdate = (MSG_MCU_setProgresMax + 4);                      // 刷新M-8080D DSP升级进度条上限
        public const int MSG_DSP_FinishUpdate = (MSG_MCU_setProgresMax + 5);                       // 固件升级结束M-8080D DSP
        /// <summary>
        /// This message uses offset 16, giving 0x310, which keeps it apart from the offsets 1 to 9
        /// used by the rest of the group, so all values stay distinct.
        /// </summary>
        public const int MSG_MCU1763_FinishUpdate = (MSG_MCU_setProgresMax + 16);                  // 固件升级结束M-8080D MCU1763

        public const int MSG_DSP_Reading = (MSG_MCU_setProgresMax + 6);
        public const int MSG_DSP_ReadFinish = (MSG_MCU_setProgresMax + 7);

        public const int MSG_Memory_Export = (MSG_MCU_setProgresMax + 8);
        public const int MSG_Memory_Import = (MSG_MCU_setProgresMax + 9);


        /// <summary>
        /// The string follows the file dialog filter form: a label, a vertical bar, then a wildcard
        /// pattern, so only files with that extension are listed.
        /// </summary>
        public const string FILE_MEMORY_Filter = "Memory File|*.Memy";


        public const int MIN_LEN_PACK = 14;


        public const int FILE_Len_Max = 3000;














        public const int ID_MACHINE = 0x0002;    // M-8080D
        public const int ID_LOCAL = 0x1000;      // 本机ID(PC)
        public const int UTRAL_H0 = 0x01;
        public const int UTRAL_H1 = 0x20;
        public const int UTRAL_H2 = 0x03;
        public const int UTRAL_End = 0x40;

        public const int CMD_CHECK_DEVICE = 0xAA;
        public const int CMD_MCU_IAP_Enter_IN_App = 0xEE;                                   // MCU IAP HOST  中指令
        public const int CMD_MCU_READY_PROGRAM = 0xEF;
        public const int CMD_MCU_DO_PROGRAM = 0xF0;
        public const int CMD_MCU_FINISH_PROGRAM = 0xF1;
        public const int CMD_FINISH_PROGRAM = 0xEA;
        /// <summary>
        /// This value is 0xE0, the same as CMD_READY_STOP, so one switch statement can't hold both
        /// as separate case labels, because C# rejects duplicate case values.
        /// </summary>
        public const int CMD_A8FINISH_PROGRAM = 0xE0;  // M-800 RCA8开始升级命令


        public const int CMD_DSP_EnterUpdateBegin = 0xF2;                                   // DSP IAP
        public const int CMD_DSP_DO_PROGRAM = 0xF3;
        public const int CMD_DSP_Finish_PROGRAM = 0xF5;

        /// <summary>
        /// 0xFFFF is the largest value a 16-bit field can hold, with every bit set.
        /// </summary>
        public const int SCAN_ALL_APID = 0xFFFF;
        public const int CMD_Read_DSPCode = 0xF4;                                           // Host请求数据  涉及到文件格式  根据这个区分第一部分文件 与 第二部分文件。
        public const int MAX_DSP_Package = 322;

        public const int CMD_READY_STOP = 0xE0;


        public const int CMD_GETADDRS_RECALL = 0x21;


        public const int CMD_MemoryExport = 0x66;
        public const int CMD_MemoryExportAck = 0x6A;
        public const int CMD_MemoryImport = 0x69;
        public const int CMD_Restore_Factory = 0xE5;   // [0] 1: restore factory settings after the next image

        public const int MAX_DSP_Read_OneSeg = 256;

        public const int DSP_Header_index_begin = 13;

        public const int LEN_DeviceName = 16;



        // INI的选项
        public const string INI_IP_Section = "IP-Config";
        public const string INI_KEY_IP = "DeviceIP";

        /// <summary>
        /// Keys in this section come in pairs per unit, where the key ending in _O mirrors the
        /// plain one; for example MRM_Ver goes with MRM_OVer, and MRM_N goes with MRM_O.
        /// </summary>
        public const string INI_Firmware_Section = "Firmware-Config";
        public const string Title_Dev_N = "TN";
        public const string Title_Ver = "Ver";
        public const string Title_Dev_Key_N = "Title";
        public const string Title_Key_Ver = "Ver_Str";
        public const string INI_KEY_MCUV = "MCU1_Ver";
        public const string INI_KEY_MCUV1 = "MCU11_Ver";
        public const string INI_KEY_MCUV_O = "MCU1_OVer";

        public const string INI_KEY_DSPV = "DSP1_Ver";
        public const string INI_KEY_DSPV_O = "DSP1_OVer";

        public const string INI_KEY_MCUIIV = "MCU2_Ver";

        public const string INI_KEY_RPM = "MRM_Ver";
        public const string INI_KEY_RPM_O = "MRM_OVer";

        public const string INI_KEY_RIO = "MIO_Ver";

        public const string INI_KEY_RVA = "M2RC_Ver";

        public const string INI_KEY_RVC = "MRC_Ver";

        public const string INI_KEY_RD100EX = "MEX_Ver";
        public const string INI_KEY_RD100EX_O = "MEX_OVer";

        public const string INI_KEY_RVC100D = "MRCT_Ver";
        public const string INI_KEY_RVC100D_O = "MRCT_OVer";

        public const string INI_KEY_MCU_Name = "MCU1_N";
        public const string INI_KEY_MCU_Name1 = "MCU11_N";
        public const string INI_KEY_MCU_Name_O = "MCU1_O";

        public const string INI_KEY_DSP_Name = "DSP1_N";
        public const string INI_KEY_DSP_Name_O = "DSP1_O";

        public const string INI_KEY_MCUII_Name = "MCU2_N";

        public const string INI_KEY_RPM_Name = "MRM_N";
        public const string INI_KEY_RPM_Name_O = "MRM_O";

        public const string INI_KEY_RIO_Name = "MIO_N";

        public const string INI_KEY_RVA_Name = "M2RC_N";

        public const string INI_KEY_RVC_Name = "MRC_N";


        public const string INI_KEY_RD100EX_Name = "MEX_N";
        public const string INI_KEY_RD100EX_Name_O = "MEX_O";

        public const string INI_KEY_RVC100D_Name = "MRCT_N";
        public const string INI_KEY_RVC100D_Name_O = "MRCT_O";


        /// <summary>
        /// The nine checksum keys cover the same nine units as FIRMWARE_Files, but M-800RC comes
        /// before M-822IO here, so the two lists can't be walked with a shared index.
        /// </summary>
        public const string INI_KEY_MCUV_CHECK = "MCU_CheckSum";
        public const string INI_KEY_DSPV_CHECK = "DSP_CheckSum";
        public const string INI_KEY_MCUIIV_CHECK = "MCU2_CheckSum";
        public const string INI_KEY_RPM_CHECK = "M-800RM_CheckSum";
        public const string INI_KEY_RVC_CHECK = "M-800RC_CheckSum";
        public const string INI_KEY_RIO_CHECK = "M-822IO_CheckSum";
        public const string INI_KEY_RVA_CHECK = "M-802RC_CheckSum";
        public const string INI_KEY_RD100EX_CHECK = "M-804EX_CheckSum";
        public const string INI_KEY_RVC100D_CHECK = "M-800RCT_CheckSum";
        public const string INI_KEY_ISCHECK = "IsCheck";
       
        //文本显示内容
        public static string DLM808_MCU_Fimware_Name = "M-8080DMCU1";

        /// <summary>
        /// Unlike the const names above, these name strings are static fields, so any code can
        /// reassign them at run time.
        /// </summary>
        public static string DLM808_DSP_Fimware_Name = "M-8080DDSP1";

        public static string DLM808_MCU1763_Fimware_Name = "M-8080DMCU2";

        public static string RPM_MCU_Firmware_Name = "M-800RM";  //微型主机

        public static string RIO_MCU_Firmware_Name = "M-822IO";

        public static string RVA_MCU_Firmware_Name = "M-802RC";

        public static string RVC_MCU_Firmware_Name = "M-800RC";

        public static string RD100EX_MCU_Firmware_Name = "M-804EX";

        /// <summary>
        /// Static field initializers run in textual order, so these names must stay above
        /// FIRMWARE_Files. The array copies their references once at type initialization, so
        /// reassigning a name later does not change the array entry.
        /// </summary>
        public static string RVC100D_MCU_Firmware_Name = "M-800RCT";

        //文件分类
        public static string[] FIRMWARE_Files = new string[9] {
                                    DLM808_MCU_Fimware_Name,
                                    DLM808_DSP_Fimware_Name,
                                    DLM808_MCU1763_Fimware_Name,
                                    RPM_MCU_Firmware_Name,
                                    RIO_MCU_Firmware_Name,
                                    RVA_MCU_Firmware_Name,
                                    RVC_MCU_Firmware_Name,
                                    RD100EX_MCU_Firmware_Name,
                                    RVC100D_MCU_Firmware_Name
                                    };

        //文件读取
        public static string[] STRFirmares = new string[]
                {
                    "MCU1 ",
                    "DSP ",
                    "MCUII ",
                    "M-800RM ",
                    "M-822IO ",
                    "M-802RC ",
                    "M-800RC",
                    "M-804EX",
                    "M-800RCT"
                };
    }
}
