/*
 * Shows a fixed-size, borderless "Loading..." window centred on the screen, kept out of the
 * taskbar and above other windows while the application starts. It builds its own content and
 * needs nothing set from outside.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valletra.WPF.Windows
{
    /// <summary>
    /// Borderless window shown in the middle of the screen while the application loads.
    /// </summary>
    public class SplashWindow : Window
    {
        public SplashWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            Topmost = true;
            Width = 400;
            Height = 200;
            TextBlock text = new TextBlock();
            text.Text = "Loading...";
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            Content = text;
        }
    }
}
