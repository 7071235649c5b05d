using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.InteropServices;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using CommLibrary;
namespace MatrixUpdate
{
    /// <summary>
    /// FirmwareProcess.xaml 的交互逻辑
    /// </summary>
    public partial class FirmwareProcess : MetroWindow
    {
        //for sync window message with matrix
        static readonly MessageReceiver m_MsgRecver = new MessageReceiver(FinalConst.FirmwareUpdateClass, FinalConst.FirmwareUpdateClass);
        private const int DelayWaitTime = 60;   //60s
        private const int DELAYS = 3000;    //3000ms
        public static CDeviceInfo devtest = new CDeviceInfo();  //record device info
        readonly DispatcherTimer mcuLoopTimer = new DispatcherTimer();//timer for update
        readonly OpenFileDialog openDlg = new OpenFileDialog();
        readonly SaveFileDialog saveDlg = new SaveFileDialog();

        private CDeviceInfo currentWinDev;  //record currently device ino

        private int enterReadyCount;
        private double ResetElaps = DELAYS;
        private bool hasGetDeviceInfo;
        public bool isBootMode;

        public bool Is_Dspupdata_ing = false;

        static readonly ReverClock rclock = new ReverClock(DelayWaitTime);//device rebooting time

        public MainWindow parentWindow;
        private int[] Name_Local = new int[]{
        0,0,0,
        1,1,
        2,3,3,
        4,5,6,7,7,
        8,8
        };
        public FirmwareProcess()
        {
            InitializeComponent();
            XCoreData.shareData();
            m_MsgRecver.WndProc += WindowMsg_recevierWndProc;

            //register device rebooting event
            rclock.countDownEvent += clockCountDown;
            rclock.clockOverEvent += clockOverProces;
            //init Dealy Timer
            initialTimer();
        }

        /// <summary>
        /// init Delay Timer
        /// </summary>
        private void initialTimer()
        {
            isBootMode = false;
            mcuLoopTimer.Interval = new TimeSpan(0, 0, 3);	//delay 3 s
            mcuLoopTimer.Tick += acktimer_ElapsedHandle;
            mcuLoopTimer.Stop();
        }

        /// <summary>
        /// process timer's timeout event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void acktimer_ElapsedHandle(object sender, EventArgs e)
        {
            if (enterReadyCount > 2)
            {
                if (hasGetDeviceInfo)
                    XCoreData.coreData.sendCMD_GotoReset();

                isBootMode = true;
                enterReadyCount = 0;

                if (XCoreData.coreData.m_updateFlag[2] != 1)
                    hasGetDeviceInfo = false;
            }
            else
            {
                if (isBootMode && !hasGetDeviceInfo)
                    sendLoop_Get_Info();
                else
                    sendLoop_MCU_EnterReady();

                enterReadyCount++;
            }
        }

        public void stopTimer()
        {
            mcuLoopTimer.Stop();
        }

        public void updateLed(bool sts)
        {
            if (sts)
            {
                XCover.setLedStatus(XCover.LED_Status.led_green, conLed);
            }
            else
            {
                XCover.setLedStatus(XCover.LED_Status.led_default, conLed);
            }
        }

        public void addLog(string str)
        {
            logbox.AppendText(Environment.NewLine);
            logbox.AppendText(str);
            logbox.ScrollToEnd();
        }

        public void updateDeviceInfo(CDeviceInfo dev)
        {
            devinfoLb.Text = dev.getDevInfo();
            currentWinDev = dev;
        }

        #region Msg Receive

        /// <summary>
        /// receive message from Matrix main window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WindowMsg_recevierWndProc(object sender, MessageEventArgs e)
        {
            if (e.Message == FinalConst.USER_MSG_MCU_FirmwareUpdate)//MCU
            {
#if DEBUG
                System.Diagnostics.Debug.WriteLine("recevie MCU  Firmware Update");
#endif
                var recvMsg = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, typeof(COPYDATASTRUCT));

                switch (recvMsg.preWph)
                {
                    case FinalConst.MSG_MCU_setProgresMax:
                        {
                            int maxProcess = recvMsg.preWpl;
#if DEBUG
                            System.Diagnostics.Debug.WriteLine("recevie msg will set the proegess max is :{0}", maxProcess);
#endif
                            mcuLoopTimer.Stop();
                            pbar.Maximum = maxProcess;
                            pbar.Value = 0;
                            lbprecent.Text = "0";
#if DEBUG
                            System.Diagnostics.Debug.WriteLine("recevie msg  APP ID is :{0}", XCoreData.coreData.APP_ID);
#endif
                            switch (XCoreData.coreData.APP_ID)
                            {
                                case 6:
                                    if(XCoreData.coreData.isMCU1763())
                                    {
                                        addLog("Begin to update MCU2 firmware, wait...");
                                    }
                                    else
                                    {
                                        addLog("Begin to update MCU firmware, wait...");
                                    }
                                break;
                                case FinalConst.AP_RD_100EX:
                                    addLog(String.Format("Begin to update {0} firmware, wait...",XCoreData.coreData.STRFirmares[7]));
                                    break;
                                case FinalConst.AP_RVC_100D:
                                    addLog(String.Format("Begin to update {0} firmware, wait...", XCoreData.coreData.STRFirmares[8]));
                                    break;
                                case 8:
                                    addLog(String.Format("Begin to update {0} firmware, wait...", XCoreData.coreData.STRFirmares[3]));
                                    break;
                                case 10:
                                    addLog(String.Format("Begin to update {0} firmware, wait...", XCoreData.coreData.STRFirmares[5]));
                                    break;
                                case 9:
                                    addLog(String.Format("Begin to update {0} firmware, wait...", XCoreData.coreData.STRFirmares[6]));
                                    break;
                                case 11:
                                    addLog(String.Format("Begin to update {0} firmware, wait...", XCoreData.coreData.STRFirmares[4]));
                                    break;
                                case 7:
                                    break;
                            }
                        }
                        break;
                    case FinalConst.MSG_DSP_setProgresMax:
                        {
                            int maxProcess = recvMsg.preWpl;
#if DEBUG
                            System.Diagnostics.Debug.WriteLine("recevie msg will set the proegess max is :{0}", maxProcess);
#endif
                            pbar.Maximum = maxProcess;
                            pbar.Value = 0;
                            lbprecent.Text = "0";
                            addLog("Begin to update DSP firmware, wait....");

                        }
                        break;
                    case FinalConst.MSG_Note_ProgresUpdate:
                        {
                            if (mcuLoopTimer.IsEnabled)//更新完一包回去之后，进度条再自动更新
                                mcuLoopTimer.Stop();

                            int procressPos = recvMsg.preWpl;
#if DEBUG
                            System.Diagnostics.Debug.WriteLine("the progress is " + procressPos + ", max is " + pbar.Maximum);
#endif
                            pbar.Value = procressPos + 1;
                            updatePrecent(procressPos);
                        }
                        break;
                    case FinalConst.MSG_MCU_FinishUpdate:
                        {
                            updateBtn.IsEnabled = false;
                            pbar.Value = 0;
                            switch (XCoreData.coreData.APP_ID)
                            {
                                case 6:
                                    /*Check Mcu Type as currently ui device */
                                    if (currentWinDev.int_iFirmwareVersion > 0)
                                    {
                                        if (currentWinDev.Mcu_Type == 1)
                                        {
                                            if (!XCoreData.coreData.isMCU1763() && XCoreData.coreData.m_updateFlag[0] == 0)
                                            {
                                                lbprecent.Text = "MCU firmware updated successfully....";
                                                addLog("MCU firmware updated successfully....");
                                                XCoreData.coreData.m_updateFlag[0] = 1;
                                                if (XCoreData.coreData.firmware_loaded[3])
                                                {
                                                    rclock.startClock();
                                                    isBootMode = true;

                                                    addLog("DSP updating will continue after device rebooting, please wait...");
                                                }
                                            }
                                        }
                                        else if (!XCoreData.coreData.isMCU1763() && XCoreData.coreData.m_updateFlag[1] == 0)
                                        {
                                            lbprecent.Text = "MCU firmware updated successfully....";
                                            addLog("MCU firmware updated successfully....");
                                            XCoreData.coreData.m_updateFlag[1] = 1;
                                            if (XCoreData.coreData.firmware_loaded[3])
                                            {
                                                rclock.startClock();
                                                isBootMode = true;
                                                addLog("DSP updating will continue after device rebooting, please wait...");
                                            }
                                        }

                                    }
                                    else
                                    {
                                        //update 1763 mcu 
                                        if (!XCoreData.coreData.isMCU1763() && XCoreData.coreData.m_updateFlag[2] == 0)
                                        {
                                            lbprecent.Text = "MCU1 firmware updated successfully....";
                                            addLog("MCU1 firmware updated successfully....");
                                            XCoreData.coreData.m_updateFlag[2] = 1;
                                            if (XCoreData.coreData.firmware_loaded[5])
                                            {
                                                rclock.startClock();
                                                isBootMode = true;
                                                addLog("MCU2 updating will continue after device rebooting, please wait...");
                                            }
#if DEBUG
                                            System.Diagnostics.Debug.WriteLine("matrix MCUI update finish....");
#endif
                                        }
                                        else if (XCoreData.coreData.m_updateFlag[2] == 1 && XCoreData.coreData.isMCU1763() && XCoreData.coreData.m_updateFlag[5] ==0)
                                        {
#if DEBUG
                                            System.Diagnostics.Debug.WriteLine("update  mcu1763 finish here.. updateflag is .{0}",XCoreData.coreData.m_updateFlag[2]);
#endif
                                            if(XCoreData.coreData.m_updateFlag[5] == 0)
                                            {
                                                XCoreData.coreData.m_updateFlag[5] = 1;
                                                lbprecent.Text = "MCU2 firmware updated successfully....";
                                                addLog("MCU2 firmware updated successfully....");
#if DEBUG
                                                System.Diagnostics.Debug.WriteLine("at the finally the device id is  {0}", XCoreData.coreData.Device_ID);
#endif
                                                if (XCoreData.coreData.firmware_loaded[4])
                                                {
                                                    //use old dev 
                                                    XCoreData.coreData.Device_ID = XCoreData.coreData.backDevice_ID;
                                                    ushort app = XCoreData.coreData.APP_ID;
                                                    ushort id = XCoreData.coreData.Device_ID;
                                                    int seg = XCoreData.coreData.firmware_segment[4] - 1;
                                                    XCoreData.coreData.sendCMD_DSP_GotoRest(app, id, seg);
                                                    lbprecent.Text = "";
                                                    addLog("Begin to update DSP firmware now...");
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case FinalConst.AP_RD_100EX:
                                    XCoreData.coreData.sendCMD_FINISH_PROGRAM();
                                    lbprecent.Text = String.Format("{0} firmware updated successfully....",XCoreData.coreData.STRFirmares[7]);
                                    addLog(String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[7]));
                                    updateBtn.IsEnabled = true;

                                    if (!XCoreData.coreData.isFPClose)
                                    {
                                        XCoreData.coreData.isFPClose = true;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            MessageBox.Show("Update successful", "Info", MessageBoxButton.OK);
                                        }));
                                    }
                                    break;
                                case FinalConst.AP_RVC_100D:
                                    XCoreData.coreData.sendCMD_FINISH_PROGRAM();
                                    lbprecent.Text = String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[8]);
                                    addLog(String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[8]));
                                    updateBtn.IsEnabled = true;

                                    if (!XCoreData.coreData.isFPClose)
                                    {
                                        XCoreData.coreData.isFPClose = true;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            MessageBox.Show("Update successful", "Info", MessageBoxButton.OK);
                                        }));
                                    }
                                    break;
                                case 8:
                                    XCoreData.coreData.sendCMD_FINISH_PROGRAM();
                                    lbprecent.Text = String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[3]);
                                    addLog(String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[3]));
                                    updateBtn.IsEnabled = true;
                                    if (!XCoreData.coreData.isFPClose)
                                    {
                                        XCoreData.coreData.isFPClose = true;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            MessageBox.Show("Update successful", "Info", MessageBoxButton.OK);
                                        }));
                                    }
                                    break;
                                case 10:
                                    XCoreData.coreData.sendCMD_FINISH_PROGRAM();
                                    lbprecent.Text = String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[5]);
                                    addLog(String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[5]));
                                    updateBtn.IsEnabled = true;
                                    if (!XCoreData.coreData.isFPClose)
                                    {
                                        XCoreData.coreData.isFPClose = true;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            MessageBox.Show("Update successful", "Info", MessageBoxButton.OK);
                                        }));
                                    }
                                    break;
                                case 9:
                                    XCoreData.coreData.sendCMD_FINISH_PROGRAM();
                                    lbprecent.Text = String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[6]);
                                    addLog(String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[6]));
                                    updateBtn.IsEnabled = true;
                                    if (!XCoreData.coreData.isFPClose)
                                    {
                                        XCoreData.coreData.isFPClose = true;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            MessageBox.Show("Update successful", "Info", MessageBoxButton.OK);
                                        }));
                                    }
                                    break;
                                case 11:
                                    XCoreData.coreData.sendCMD_FINISH_PROGRAM();
                                    lbprecent.Text = String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[4]);
                                    addLog(String.Format("{0} firmware updated successfully....", XCoreData.coreData.STRFirmares[4]));
                                    updateBtn.IsEnabled = true;
                                    if (!XCoreData.coreData.isFPClose)
                                    {
                                        XCoreData.coreData.isFPClose = true;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            MessageBox.Show("Update successful", "Info", MessageBoxButton.OK);
                                        }));
                                    }

                                    break;
                                case 7:

                                    break;
                            }
                        }
                        break;
                    case FinalConst.MSG_DSP_FinishUpdate:
                        {
                            XCoreData.coreData.sendCMD_FINISH_PROGRAM();
                            pbar.Value = 0;
                            lbprecent.Text = "DSP firmware updated successfully....";
                            addLog("DSP firmware updated successfully....");
                            XCoreData.coreData.resetUpdateFalg();
                            System.Threading.Thread.Sleep(DELAYS);
                            updateBtn.IsEnabled = true;
                            if (!XCoreData.coreData.isFPClose)
                            {
                                XCoreData.coreData.isFPClose = true;
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    MessageBox.Show("Update successful", "Info", MessageBoxButton.OK);
                                }));
                            }
                        }
                        break;
                    case FinalConst.MSG_MCU1763_FinishUpdate:
                        {

                        }
                        break;
                    case FinalConst.MSG_DSP_ProgresUpdate:
                        {

                        }
                        break;
                    default:
                        break;
                }

            }
            else if (e.Message == FinalConst.USER_MSG_Memory_ReadWrite)
            {
                var recvMsg = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, typeof(COPYDATASTRUCT));
                switch (recvMsg.preWph)
                {
                    case FinalConst.MSG_Memory_Export:
                        {
                            int procressPos = recvMsg.preWpl;
                            updatePrecent(procressPos, exportLb);
                            if (procressPos == 0)
                            {
                                exportBtn.IsEnabled = false;
                            }
                            else if (procressPos == 32)//0x20
                            {
                                exportLb.Content = "100%";
                                popupDialogForChoose();
                            }
                        }
                        break;
                    case FinalConst.MSG_Memory_Import:
                        {
                            int procressPos = recvMsg.preWpl;
                            updatePrecent(procressPos, importLb);
                            if (procressPos == 0)
                            {
                                imptMemoryBtn.IsEnabled = false;
                            }
                            else if (procressPos == 32)
                            {
                                importLb.Content = "100%";
                                imptMemoryBtn.IsEnabled = true;
                            }
                        }
                        break;

                }
            }
            else if (e.Message == FinalConst.USER_MSG_Boot_Info)//scan device
            {
                var recvMsg = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, typeof(COPYDATASTRUCT));
                rclock.StopClock();
#if DEBUG
                Debug.WriteLine("Scan new device id " + XCoreData.coreData.Device_ID);
#endif

                if (currentWinDev.AppID != (ushort)recvMsg.preWph)
                    return;

                XCoreData.coreData.APP_ID = (ushort)recvMsg.preWph;

                XCoreData.coreData.backDevice_ID = (ushort)recvMsg.preWpl;
                XCoreData.coreData.Device_ID = (ushort)recvMsg.preWpl;

                hasGetDeviceInfo = true;//yes device found

                if (currentWinDev.int_iFirmwareVersion > 0)   /*This device has mcu1,mcu2*/
                {
                    // for dsp, update after mcu all finished
                    if (!(currentWinDev.Mcu_Type != 1 || XCoreData.coreData.m_updateFlag[0] != 1)
                        || (currentWinDev.Mcu_Type == 2 && XCoreData.coreData.m_updateFlag[1] == 1))
                    {
                        if (Is_Dspupdata_ing)
                            return;

                        XCoreData.coreData.Device_ID = XCoreData.coreData.backDevice_ID;
                        ushort app = XCoreData.coreData.APP_ID;
                        ushort id = XCoreData.coreData.Device_ID;
                        int seg = XCoreData.coreData.firmware_segment[3] - 1;

                        XCoreData.coreData.sendCMD_DSP_GotoRest(app, id, seg);
                        lbprecent.Text = "";
                        Is_Dspupdata_ing = true;
                        addLog("Begin to update DSP firmware now...");
                    }
                } //for 1763's mcu 
                else
                {
                    //for mcuii
                    if (XCoreData.coreData.m_updateFlag[2] == 1)
                        sendcmd_MCU1763();
                }

            }
        }

        /// <summary>
        ///  for mcu1763 update
        /// </summary>
        public void sendcmd_MCU1763()
        {
            if (!XCoreData.coreData.firmware_loaded[5])
            {
                MessageBox.Show("Firmware MCUII is not exists or has been damaged.");
            }
            else
            {

                //reset dev id 
                XCoreData.coreData.setDevID1763(XCoreData.coreData.Device_ID);
                XCoreData.coreData.Device_ID = XCoreData.coreData.devid1763;

                if (XCoreData.coreData.Device_ID != 0x1080)
                    XCoreData.coreData.sendCMD_GotoReset();

                isBootMode = false;
                mcuLoopTimer.Start();

                System.Diagnostics.Debug.WriteLine("send mcu1763 update now.............");
                addLog("Begin to update MCU2 now...");
            }
        }

        /// <summary>
        /// popup confimration dialog
        /// </summary>
        public void popupDialogForChoose()
        {

            if (MessageBox.Show("Do you want to save to file ?", "Confirmation", MessageBoxButton.YesNo)
                == MessageBoxResult.Yes)
            {
                Debug.WriteLine("you choose yes item to save");
                saveDlg.InitialDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
                saveDlg.Filter = FinalConst.FILE_MEMORY_Filter;
                saveDlg.OverwritePrompt = true;
                if (saveDlg.ShowDialog() == true)
                {
                    string fileToSave = saveDlg.FileName;
                    IOBinaryOperation.writeBinaryToFile(fileToSave, XCoreData.coreData.m_meoryRead);
                }
            }
            exportBtn.IsEnabled = true;
        }

        /// <summary>
        /// update memoery operation percent 
        /// </summary>
        /// <param name="index"></param>
        /// <param name="lb"></param>
        public void updatePrecent(int index, Label lb)
        {
            int size = FinalConst.Memory_Max_Package;
            double per1 = (index + 1) / (double)(size);
            int per2 = (int)(per1 * 100);
            lb.Content = String.Format("{0}%", per2);
        }


        /// <summary>
        /// update label per
        /// </summary>
        /// <param name="index"></param>
        public void updatePrecent(int index)
        {
            int size = (int)pbar.Maximum;
            double per1 = (index + 1) / (double)(size);
            int per2 = (int)(per1 * 100);
            if (per2 > 100)
                per2 = 100;

            lbprecent.Text = String.Format("{0}% ", per2);
        }

        #endregion

        #region Operation
        private void updateBtn_Click(object sender, RoutedEventArgs e)
        {
            Is_Dspupdata_ing = false;
            if (!XCoreData.coreData.isMCUCommFileExist())
            {
                MessageBox.Show("The mcu or dsp firmware file is missing or validated.");
                return;
            }

            lbprecent.Text = "";

            XCoreData.coreData.setDevID1763(XCoreData.coreData.Device_ID);
            XCoreData.coreData.resetUpdateFalg();

            if (parentWindow.IsTcpMode && !NetCilent.netCilent.isConnected())
            {
                MessageBox.Show("No net work connected, please check.");
                return;
            }

            var btn = (Button)sender;
            btn.IsEnabled = false;

            addLog(Load_Str);

            ushort app = XCoreData.coreData.APP_ID;
            ushort id = XCoreData.coreData.Device_ID;

            if (MainWindow.Ser_Type == 1)
            {
                MessageBoxResult result = MessageBox.Show("Do you need to restore factory setting after upgrading the firmware?", "Confirmation", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    XCoreData.coreData.Is_Restore_Factory_setting(1);
                }
            }

            switch (app)
            {
                case 7:
                    return;
                case 6:
                    {
                        if (currentWinDev.int_iFirmwareVersion > 0)//两个mcu
                        {
                            if (currentWinDev.Mcu_Type == 1 && XCoreData.coreData.firmware_loaded[0])//firmware_loaded[0] 为MCU1
                            {
                                XCoreData.coreData.sendCMD_GotoReset();
                                hasGetDeviceInfo = false;
                                isBootMode = true;
                                mcuLoopTimer.Start();
                            }
                            else if (currentWinDev.Mcu_Type == 2 && XCoreData.coreData.firmware_loaded[1])
                            {
                                XCoreData.coreData.sendCMD_GotoReset();
                                hasGetDeviceInfo = false;
                                isBootMode = true;
                                mcuLoopTimer.Start();
                            }
                            else
                            {
                                int seg = XCoreData.coreData.firmware_segment[3] - 1;
                                XCoreData.coreData.sendCMD_DSP_GotoRest(app, id, seg);
                            }

                        }
                        else
                        {
                            if (XCoreData.coreData.firmware_loaded[2])
                            {
                                XCoreData.coreData.sendCMD_GotoReset();
                                hasGetDeviceInfo = false;
                                isBootMode = true;
                                mcuLoopTimer.Start();
                            }
                            else
                            {
                                int seg = XCoreData.coreData.firmware_segment[4] - 1;
                                XCoreData.coreData.sendCMD_DSP_GotoRest(app, id, seg);
                            }
                        }
                    }
                    break;
                case FinalConst.AP_RD_100EX:
                    if ((currentWinDev.int_iFirmwareVersion >= 3 && XCoreData.coreData.firmware_loaded[11])
                        || (currentWinDev.int_iFirmwareVersion < 3 && XCoreData.coreData.firmware_loaded[12]))
                    {
                        XCoreData.coreData.sendCMD_GotoReset();
                        mcuLoopTimer.Start();
                    }
                    break;
                case FinalConst.AP_RVC_100D:
                    if ((currentWinDev.int_iFirmwareVersion >= 5 && XCoreData.coreData.firmware_loaded[13])
                    || (currentWinDev.int_iFirmwareVersion < 5 && XCoreData.coreData.firmware_loaded[14]))
                    {
                        XCoreData.coreData.sendCMD_GotoReset();
                        mcuLoopTimer.Start();
                    }
                    break;
                case 8:
                    if ((currentWinDev.int_iFirmwareVersion >= 5 && XCoreData.coreData.firmware_loaded[6])
                        || (currentWinDev.int_iFirmwareVersion < 5 && XCoreData.coreData.firmware_loaded[7]))
                    {
                        XCoreData.coreData.sendCMD_GotoReset();
                        mcuLoopTimer.Start();
                    }
                    break;
                case 9:
                    if (XCoreData.coreData.firmware_loaded[10])
                    {
                        XCoreData.coreData.sendCMD_GotoReset();
                        mcuLoopTimer.Start();
                    }
                    break;
                case 10:
                    if (XCoreData.coreData.firmware_loaded[9])
                    {
                        XCoreData.coreData.sendCMD_GotoReset();
                        mcuLoopTimer.Start();
                    }
                    break;
                case 11:
                    if (XCoreData.coreData.firmware_loaded[8])
                    {
                        XCoreData.coreData.sendCMD_GotoReset();
                        mcuLoopTimer.Start();
                    }
                    break;
                default:
                    return;

            }

        }
        /// <summary>
        /// only for scandevices
        /// </summary>
        public void sendLoop_Get_Info()
        {
            XCoreData.coreData.sendCMD_scanDevices();
        }
        /// <summary>
        /// send the command that puts the MCU into ready mode
        /// </summary>
        public void sendLoop_MCU_EnterReady()
        {
            if (parentWindow.IsTcpMode && !NetCilent.netCilent.isConnected())
                return;

            ushort app = XCoreData.coreData.APP_ID;
            ushort id = XCoreData.coreData.Device_ID;
            int seg = 0;

            //JUST FOR MCU
            switch (app)
            {
                case 6:
                    if (id != XCoreData.coreData.devid1763)//!=1763
                    {
                        if (currentWinDev.int_iFirmwareVersion > 0)
                        {
                            if (currentWinDev.Mcu_Type == 1)
                            {
                                if (XCoreData.coreData.firmware_loaded[0])
                                    seg = XCoreData.coreData.firmware_segment[0];
                            }
                            else
                            {
                                if (XCoreData.coreData.firmware_loaded[1])
                                    seg = XCoreData.coreData.firmware_segment[1];
                            }
                        }
                        else
                        {
                            if (XCoreData.coreData.firmware_loaded[2])
                                seg = XCoreData.coreData.firmware_segment[2];
                        }
                    }
                    else
                    {
                        if (XCoreData.coreData.firmware_loaded[5])
                            seg = XCoreData.coreData.firmware_segment[5];
                    }
                    break;
                case FinalConst.AP_RD_100EX:
                    if (XCoreData.coreData.firmware_loaded[11] &&
                        (currentWinDev.int_iFirmwareVersion >= 3))
                    {
                        seg = XCoreData.coreData.firmware_segment[11];
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("RD_100EX  read segment is : {0}", seg);
#endif

                    }
                    else if (XCoreData.coreData.firmware_loaded[12] &&
                        (currentWinDev.int_iFirmwareVersion < 3))
                    {
                        seg = XCoreData.coreData.firmware_segment[12];
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("RD_100EX  read segment is : {0}", seg);
#endif
                    }

                    break;
                case FinalConst.AP_RVC_100D:
                    if (XCoreData.coreData.firmware_loaded[13] &&
                        currentWinDev.int_iFirmwareVersion >= 5)
                    {
                        seg = XCoreData.coreData.firmware_segment[13];
                    }
                    else if (XCoreData.coreData.firmware_loaded[14] &&
                        currentWinDev.int_iFirmwareVersion < 5)
                    {
                        seg = XCoreData.coreData.firmware_segment[14];
                    }
                    break;
                case 8:
                    if (XCoreData.coreData.firmware_loaded[6] &&
                        currentWinDev.int_iFirmwareVersion >= 5)
                    {
                        seg = XCoreData.coreData.firmware_segment[6];
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("rpm200  read segment is : {0}", seg);
#endif
                    }
                    else if (XCoreData.coreData.firmware_loaded[7] &&
                        currentWinDev.int_iFirmwareVersion < 5)
                    {
                        seg = XCoreData.coreData.firmware_segment[7];
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("rpm200  read segment is : {0}", seg);
#endif
                    }
                    break;
                case 11:
                    if (XCoreData.coreData.firmware_loaded[8])
                        seg = XCoreData.coreData.firmware_segment[8];
                    break;
                case 10:
                    if (XCoreData.coreData.firmware_loaded[9])
                        seg = XCoreData.coreData.firmware_segment[9];
                    break;
                case 9:
                    if (XCoreData.coreData.firmware_loaded[10])
                        seg = XCoreData.coreData.firmware_segment[10];
                    break;
                case 7:

                    break;
            }
#if DEBUG
            Debug.WriteLine("MCU : " + seg);
#endif
            XCoreData.coreData.sendCMD_MCU_EnterReady(seg);
        }

        //choose firmware
        private void updateRadioType1_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton _currentRadio = (RadioButton)e.OriginalSource;
            string tag = (string)_currentRadio.Tag;
            int index = 0;
            if (int.TryParse(tag, out index))
                Debug.WriteLine("tag print is : {0} ", index);
        }

        public void clearTimer()
        {
            mcuLoopTimer.Stop();
            rclock.StopClock();

            System.GC.Collect();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_MsgRecver.WndProc -= WindowMsg_recevierWndProc;
            rclock.countDownEvent -= clockCountDown;
            rclock.clockOverEvent -= clockOverProces;
            parentWindow.firmpro_Show = false;

            isBootMode = false;
            clearTimer();
            ((MainWindow)this.Owner).canAddNewDev = true;

        }

        private void exportBtn_Click(object sender, RoutedEventArgs e)
        {
            CMDSender.readExportAllMemory_toFile(XCoreData.coreData.m_Client, XCoreData.coreData.APP_ID, XCoreData.coreData.Device_ID);
        }


        public void clockOverProces(EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
            }));
        }

        public void clockCountDown(int cDown, EventArgs e)
        {

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
             {
                 logbox.Undo();
                 logbox.Undo();
                 if (cDown < DelayWaitTime - 20)
                     sendLoop_Get_Info();
                 addLog("The device is rebooting. Please wait" + (cDown % 2 == 0 ? "..." : ""));
             }));

        }

        #region ImportMemory
        /// <summary>
        /// read memory file from local dir
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public bool readMemoryFileFromLocal(String filepath)
        {
            XCoreData.shareData();
            bool ret = false;
            int fileLen = (int)IOBinaryOperation.fileLength(filepath);
            Debug.WriteLine("read file length is : {0}", fileLen);
            if (fileLen > 0)
            {
                XCoreData.coreData.clearMemoryRead();
                if (File.Exists(filepath) && fileLen == FinalConst.Memory_Max_Package * FinalConst.Meory_Per_Packeg_len)
                {
                    XCoreData.coreData.m_meoryRead = IOBinaryOperation.readBinaryFile(filepath, fileLen);
                    ret = true;
                }
            }
            return ret;
        }
        #endregion

        #region Firmware loading

        /// <summary>
        /// read a file from local dir
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool readFileFromLocal(String filepath, int flag)
        {

            XCoreData.shareData();
            bool ret = false;
            int fileLen = (int)IOBinaryOperation.fileLength(filepath);

#if DEBUG
            System.Diagnostics.Debug.WriteLine("Read file length is : {0}   flag is :{1}", fileLen, flag);
#endif

            if (fileLen > 0)
            {
                int seg = XCoreData.coreData.firmware_segment[flag] = IOBinaryOperation.calcDataSegments_fromFileLen(fileLen);
#if DEBUG
                Debug.WriteLine("read file with seg flag {0} segment {1}", flag, seg);
#endif

              XCoreData.coreData.initFirmwareData(fileLen, flag);
                byte[] tmpData = new byte[fileLen];
                if (File.Exists(filepath))
                    {
                        tmpData = IOBinaryOperation.readBinaryFile(filepath, fileLen);
                        Array.Copy(tmpData, XCoreData.coreData.m_fileWare[flag], fileLen);
                        ret = XCoreData.coreData.m_fileWareIsCheck ? GetCheck(XCoreData.coreData.m_fileWare[flag], XCoreData.coreData.m_fileWareCheckSum[flag])  :  true;
                        int iLen = XCoreData.coreData.m_fileWare[flag].Length;
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("file mcu length is : {0}  tmp length is : {1} ", iLen, tmpData.Length);
                        System.Diagnostics.Debug.WriteLine(BitConverter.ToString(XCoreData.coreData.m_fileWare[flag]));
#endif
                         }
            }

            return ret;
        }
        private bool GetCheck(byte[] data, byte checkSum)
        {
            int temp = 0;
            for (int i = 0; i < data.Length; i++)
            {
                temp = temp ^ data[i];
            }
#if DEBUG
            Debug.WriteLine("CheckSum:" + temp);
#endif
            return temp==checkSum;
        }

        #endregion

        #region os operation
        public void loadMemory_fromLocal()
        {
#if DEBUG
            System.Diagnostics.Debug.WriteLine("load memory from local");
#endif
            openDlg.InitialDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            openDlg.Filter = FinalConst.FILE_MEMORY_Filter;
            openDlg.CheckFileExists = true;
            if (openDlg.ShowDialog() == true)
            {
                string filepath = openDlg.FileName;
                if (readMemoryFileFromLocal(filepath) == true)
                {
                    if (IoSocketProces.ioProc.IsConnected)
                        CMDSender.sendCMD_ImportMemory(0);
                }
            }
        }
        #endregion


        public string gNumFiles()
        {
            return string.Format("There are {0} firmware updates that will be updated from top to bottom, please wait", Load_Success_Count);
        }
        public void load_fimwareFile(int flag, bool Is_Show)  //对应要升级的文件
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\lib\\" + XCoreData.coreData.FIRMWARE_Files[flag];
            bool _checksuccess = false;
            XCoreData.coreData.firmware_loaded[flag] = false;
#if DEBUG
            System.Diagnostics.Debug.WriteLine("file name is : " + path);
#endif
            if (File.Exists(path))
            {
#if DEBUG
                System.Diagnostics.Debug.WriteLine("file is exist ");
#endif
                _checksuccess = readFileFromLocal(path, flag);
                XCoreData.coreData.firmware_loaded[flag] = _checksuccess;
            }
            else
            {
#if DEBUG
                System.Diagnostics.Debug.WriteLine("file is not exist ");
#endif
                _checksuccess = XCoreData.coreData.firmware_loaded[flag] = false;
            }


            if (Is_Show)
            {

                string success = string.Format("{0} loaded successfully, firmware version: {1}", XCoreData.coreData.STRFirmares[Name_Local[flag]], XCoreData.coreData.m_fileWareVer[Name_Local[flag]]);
                string failed = string.Format("{0} firmware file does not exists or loaded failure ", XCoreData.coreData.STRFirmares[Name_Local[flag]]);
                Load_Str = Load_Str + Environment.NewLine + (_checksuccess ? success: failed);

                if (_checksuccess)
                    Load_Success_Count++;

            }
        }

        public string getFirmwareVerStr()
        {
            return string.Format("\nDsp Ver: {0} Mcu Ver: {1}  McuII Ver: {2}",
                XCoreData.coreData.m_fileWareVer[1],
                XCoreData.coreData.m_fileWareVer[0], XCoreData.coreData.m_fileWareVer[2]);

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            XCoreData.coreData.isFPClose = false;
            loadFirmwares();
        }
        string Load_Str = "";
        int Load_Success_Count = 0;
        public void loadFirmwares() //加载对应机型的升级文件
        {
            Load_Str = "";
            Load_Success_Count = 0;
            bool[] Update_Mode = new bool[FinalConst.MaxFileWareNum];
            if (currentWinDev.AppID == 6)
            {
                Update_Mode[6] = true;
                Update_Mode[8] = true;
                Update_Mode[9] = true;
                Update_Mode[10] = true;
                Update_Mode[11] = true;
                Update_Mode[13] = true;

                if (currentWinDev.int_iFirmwareVersion > 0)
                {
                    if (currentWinDev.Mcu_Type == 1)
                    {
                        Update_Mode[0] = true;
                        Update_Mode[3] = true;
                    }
                    else
                    {
                        Update_Mode[1] = true;
                        Update_Mode[3] = true;
                    }
                }
                else
                {
                    Update_Mode[2] = true;
                    Update_Mode[5] = true;
                    Update_Mode[4] = true;
                }
            }
            else if (currentWinDev.AppID != 0)
            {
                Update_Mode[0] = true;
                Update_Mode[5] = true;
                Update_Mode[3] = true;
                if (currentWinDev.AppID == FinalConst.AP_RVC_100D)
                {
                    Update_Mode[6] = true;
                    Update_Mode[8] = true;
                    Update_Mode[9] = true;
                    Update_Mode[10] = true;
                    Update_Mode[11] = true;
                    if (currentWinDev.int_iFirmwareVersion >= 5)
                        Update_Mode[13] = true;
                    else
                        Update_Mode[14] = true;
                }
                else if (currentWinDev.AppID == 8)
                {
                    Update_Mode[8] = true;
                    Update_Mode[9] = true;
                    Update_Mode[10] = true;
                    Update_Mode[11] = true;
                    Update_Mode[13] = true;
                    if (currentWinDev.int_iFirmwareVersion >= 5)
                        Update_Mode[6] = true;
                    else
                        Update_Mode[7] = true;
                }
                else if (currentWinDev.AppID == FinalConst.AP_RD_100EX)
                {
                    Update_Mode[6] = true;
                    Update_Mode[8] = true;
                    Update_Mode[9] = true;
                    Update_Mode[10] = true;
                    Update_Mode[13] = true;
                    if (currentWinDev.int_iFirmwareVersion >= 3)
                        Update_Mode[11] = true;
                    else
                        Update_Mode[12] = true;
                }
            }

            for (int i = 0; i < FinalConst.MaxFileWareNum; i++)
            {
                try
                {
                    load_fimwareFile(i, Update_Mode[i]);
                    XCoreData.coreData.resetUpdateFalg();
                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.ToString());
                }
            }
            if (Load_Success_Count > 0)
                Load_Str = Load_Str + Environment.NewLine + gNumFiles();   // If no file was loaded, do not display it
        }
        private void imptMemoryBtn_Click(object sender, RoutedEventArgs e)
        {
            loadMemory_fromLocal();
        }
        #endregion
        private void DSpTest_Click(object sender, RoutedEventArgs e)
        {

            sendcmd_MCU1763();
        }

        private void logbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
