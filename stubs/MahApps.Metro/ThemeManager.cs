// Stand-in for MahApps.Metro, which the package registry does not serve: only what MatrixUpdate
// uses. An accent and a theme are brushes that ChangeAppStyle puts into the application's
// resources, where every MetroWindow takes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro
{
    public class Accent
    {
        public string Name { get; set; }
        public Brush Brush { get; set; }
    }

    public class AppTheme
    {
        public string Name { get; set; }
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
    }

    public static class ThemeManager
    {
        public const string AccentKey = "AccentColorBrush";
        public const string BackgroundKey = "WhiteBrush";
        public const string ForegroundKey = "TextBrush";

        public static IEnumerable<Accent> Accents { get; } = new[]
        {
            new Accent { Name = "Blue", Brush = new SolidColorBrush(Color.FromRgb(0x11, 0x9E, 0xDA)) },
        };

        static readonly AppTheme[] themes =
        {
            new AppTheme { Name = "BaseLight", Background = Brushes.White, Foreground = Brushes.Black },
            new AppTheme { Name = "BaseDark", Background = new SolidColorBrush(Color.FromRgb(0x25, 0x25, 0x25)), Foreground = Brushes.White },
        };

        public static AppTheme GetAppTheme(string name)
        {
            return themes.FirstOrDefault(t => t.Name == name);
        }

        public static void ChangeAppStyle(Application app, Accent accent, AppTheme theme)
        {
            app.Resources[AccentKey] = accent.Brush;
            app.Resources[BackgroundKey] = theme.Background;
            app.Resources[ForegroundKey] = theme.Foreground;
            // controls whose own style sets their text colour, standing on the window's background
            foreach (Type type in new[] { typeof(Label), typeof(RadioButton) })
                app.Resources[type] = new Style(type) { Setters = { new Setter(Control.ForegroundProperty, theme.Foreground) } };
        }
    }
}
