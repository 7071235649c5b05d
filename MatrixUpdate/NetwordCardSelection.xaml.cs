/*
 * A window that lets the user pick a network interface before the main window opens. A
 * MultiNetwork search runs at construction and again on refresh or on each timer tick, and it
 * reports its results through OnStopNetworkInterface. That handler rebuilds the combo box list and
 * selects the first entry. Selecting an entry shows its IP and MAC and enables OK only when there
 * is an address. OK stores that IP in FinalConst.ip, opens MainWindow and closes this window.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Timer = System.Timers.Timer;

namespace MatrixUpdate
{
    /// <summary>
    /// NetwordCardSelection.xaml 的交互逻辑
    /// </summary>
    public partial class NetwordCardSelection : MetroWindow
    {
        public NetwordCardSelection()
        {
            InitializeComponent();

            // The handler is attached before the first search so that the results of that search
            // reach the combo box.
            multiNetwork.OnStopNetworkInterface += MultiNetwork_OnStopNetworkInterface;
            multiNetwork.SearchNetwork();

            timer.Interval = 3000;
            timer.Elapsed += Timer_Elapsed;           
        }

        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            multiNetwork.SearchNetwork();
        }

        //网卡列表缓存
        Timer timer = new Timer();
        MultiNetworkInterfaceLib.MultiNetwork multiNetwork = new MultiNetworkInterfaceLib.MultiNetwork();
        ObservableCollection<MultiNetworkInterfaceLib.InterfaceModel> InterfaceModels = new ObservableCollection<MultiNetworkInterfaceLib.InterfaceModel>();

        void MultiNetwork_OnStopNetworkInterface(List<MultiNetworkInterfaceLib.InterfaceModel> interfaceModels)
        {
            // The collection is cleared first, so each search replaces the list instead of adding
            // to it.
            InterfaceModels.Clear();
            // "None" is appended to the list the library passed in, so it always comes last.
            interfaceModels.Add(new MultiNetworkInterfaceLib.InterfaceModel
            {
                Name = "None"
            });

            

            foreach (var item in interfaceModels)
            {
                InterfaceModels.Add(item);
            }

            NetwordCb.ItemsSource = InterfaceModels;
            // Index 0 is the first interface found. If the search found nothing, it is "None".
            NetwordCb.SelectedIndex = 0;
        }

        private void NetwordCb_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            var interfaceModel = NetwordCb.SelectedItem as MultiNetworkInterfaceLib.InterfaceModel;
            if (interfaceModel != null)
            {
                IP.Text = interfaceModel.Address;
                MAC.Text = interfaceModel.MAC;

                // IsNullOrEmpty treats a null or empty Address as no usable interface, which keeps
                // OK disabled.
                okBtn.IsEnabled = !String.IsNullOrEmpty(IP.Text);
            }
        }

        private void okBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            new MainWindow().Show();

            FinalConst.ip =  IP.Text;

            this.Close();
               
        }

        private void refreshBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            multiNetwork.SearchNetwork();
        }
    }
}
