/*
 * Reads the settings once the window has loaded, then builds a TCP or UDP client, hooks up frame
 * handling and discovery, connects and scans. Each answering unit is added once to the bound list.
 * The update button copies the selected unit into XCoreData and CMDReceiver before it opens
 * FirmwareProcess. While that window is open, no new units are listed and a second one cannot be
 * opened.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using CommLibrary;

namespace MatrixUpdate
{
    /// <summary>
    /// Connects to the unit, lists the units that answer the scan and opens FirmwareProcess for one.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Decides in connect whether a NetCilent or a plain Cilent is built.
        /// </summary>
        public bool IsTcpMode = false;
        public static int Ser_Type;
        /// <summary>
        /// Both flags are set by updateBtn_Click. While firmpro_Show is true, the update button
        /// does nothing.
        /// </summary>
        public bool firmpro_Show = false;
        public bool canAddNewDev = true;
        readonly ObservableCollection<CDeviceInfo> devices = new ObservableCollection<CDeviceInfo>();

        public MainWindow()
        {
            InitializeComponent();
            Title = FinalConst.Title;
            deviceList.ItemsSource = devices;
            XCoreData.shareData();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // after the click that opened this window, which sets FinalConst.ip
            Dispatcher.BeginInvoke(new Action(connect));
        }

        void connect()
        {
            string deviceIP = IniFile.loadSettings(AppDomain.CurrentDomain.BaseDirectory + "MatrixUpdate.ini");
            Cilent client = IsTcpMode ? NetCilent.netCilent = new NetCilent(deviceIP) : new Cilent(deviceIP, FinalConst.ip);
            XCoreData.coreData.m_Client = client;
            // Removing first keeps exactly one handleFrame subscription on the shared processor.
            IoSocketProces.ioProc.FrameReceived -= CMDReceiver.handleFrame;
            IoSocketProces.ioProc.FrameReceived += CMDReceiver.handleFrame;
            CMDReceiver.DeviceFound += deviceFound;
            // The connect result only changes the status text, and the scan is sent either way.
            statusLb.Text = (client.connect() ? "Connected to " : "No connection to ") + deviceIP + (IsTcpMode ? " (TCP)" : " (UDP)");
            XCoreData.coreData.sendCMD_scanDevices();
        }

        void deviceFound(CDeviceInfo dev)
        {
            // May be raised on the receive thread. BeginInvoke moves the list change to the UI
            // thread that owns the bound collection. Units count as the same when both AppID and
            // DeviceID match.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (canAddNewDev && !devices.Any(d => d.AppID == dev.AppID && d.DeviceID == dev.DeviceID))
                    devices.Add(dev);
            }));
        }

        private void scanBtn_Click(object sender, RoutedEventArgs e)
        {
            XCoreData.coreData.sendCMD_scanDevices();
        }

        private void updateBtn_Click(object sender, RoutedEventArgs e)
        {
            CDeviceInfo dev = deviceList.SelectedItem as CDeviceInfo;
            if (dev == null || firmpro_Show)
                return;

            FirmwareProcess firmwareProcess = new FirmwareProcess();
            firmwareProcess.Owner = this;
            firmwareProcess.parentWindow = this;
            firmwareProcess.updateDeviceInfo(dev);
            // Must be set before the upload starts, because CMDReceiver and CMDSender read these
            // IDs and updateDev.
            XCoreData.coreData.APP_ID = dev.AppID;
            XCoreData.coreData.Device_ID = dev.DeviceID;
            XCoreData.coreData.backDevice_ID = dev.DeviceID;
            CMDReceiver.updateDev = dev;
            Ser_Type = dev.Ser_Type;
            canAddNewDev = false;
            firmpro_Show = true;
            firmwareProcess.updateLed(IoSocketProces.ioProc.IsConnected);
            firmwareProcess.Show();
        }

        private void networkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing this window runs Window_Closed, which closes the client.
            new NetwordCardSelection().Show();
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unsubscribes from the static event so the closed window is no longer called or kept
            // alive by it.
            CMDReceiver.DeviceFound -= deviceFound;
            XCoreData.coreData.m_Client?.close();
        }
    }
}
