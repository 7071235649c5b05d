/*
 * A start window that applies the app-wide theme and asks whether MainWindow should use TCP or UDP
 * before opening it.
 */
using MahApps.Metro;
using MahApps.Metro.Controls;
using System.Windows;
using System.Linq;

namespace MatrixUpdate
{
    public partial class FirstWindow : MetroWindow
    {
        MainWindow mainWindow;
        public FirstWindow()
        {
            InitializeComponent();
            var accent = ThemeManager.Accents.First(x => x.Name == "Blue");

            var theme = ThemeManager.GetAppTheme("BaseDark");
            // Applies the Blue accent and the BaseDark theme to the whole application.
            ThemeManager.ChangeAppStyle(Application.Current,
                                accent,
                                theme);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            mainWindow = new MainWindow();

            // If neither option is checked, IsTcpMode keeps MainWindow's default.
            if(TCPMode.IsChecked == true)
            {
                mainWindow.IsTcpMode = true;
            }
            else if(UDPMode.IsChecked == true)
            {
                mainWindow.IsTcpMode = false;
            }
            mainWindow.Show();
            // Closes this window after MainWindow is shown.
            this.Close();
        }

        private void MetroWindow_Closed(object sender, System.EventArgs e)
        {
        }
    }
}
