// Stand-in for MahApps.Metro's window (see ThemeManager.cs): a Window in the application's
// accent and theme colours.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, ThemeManager.BackgroundKey);
            SetResourceReference(ForegroundProperty, ThemeManager.ForegroundKey);
            SetResourceReference(BorderBrushProperty, ThemeManager.AccentKey);
            BorderThickness = new Thickness(1);
        }
    }
}
