/*
 * Shows a modal message box that is built entirely in code. The static Show overloads go through
 * Create, which fills the properties and picks the owner; they then call ShowDialog and read
 * MessageBoxResult afterwards. The visual tree is built only in OnSourceInitialized, from
 * ButtonStyle, ImageStyle, MessageText and the optional check box, so all of these must be set
 * before the window opens. Each button carries its result in Tag, and a click stores that result
 * and closes the window.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Valletra.WPF.Windows
{
    /// <summary>
    /// The applications' message box. Either set ButtonStyle, ImageStyle and MessageText, call
    /// ShowDialog and read MessageBoxResult, or call one of the static Show methods.
    /// </summary>
    public class MessageBoxWindow : Window
    {
        /// <summary>
        /// Position of a button from the left: the one that gets the focus.
        /// </summary>
        public enum ButtonIdx
        {
            First = 0,
            Second = 1,
            Third = 2
        }

        /// <summary>
        /// Index into the button row, clamped to the first button when it is past the buttons
        /// present.
        /// </summary>
        private ButtonIdx _FocusedButton = ButtonIdx.First;
        /// <summary>
        /// Null unless the check-box overload of Show created it; only then is it added to the
        /// body.
        /// </summary>
        private CheckBox _DontShowAgain;

        public MessageBoxWindow()
        {
            ResizeMode = ResizeMode.NoResize;
            // Sizes the window to its laid-out content, whose width is capped by the body's
            // MaxWidth.
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            // Stays None unless a button is clicked, for example when the title bar close box is
            // used.
            MessageBoxResult = MessageBoxResult.None;
        }

        public MessageBoxButton ButtonStyle { get; set; }
        public MessageBoxImage ImageStyle { get; set; }
        public string MessageText { get; set; }

        /// <summary>
        /// The button the user clicked; None when the window was closed otherwise.
        /// </summary>
        public MessageBoxResult MessageBoxResult { get; private set; }

        public static MessageBoxResult Show(string text, MessageBoxButton button, MessageBoxImage image)
        {
            // Without a running application or a main window, the title is empty.
            Window main = Application.Current == null ? null : Application.Current.MainWindow;
            return Show(main == null ? "" : main.Title, text, button, image);
        }

        public static MessageBoxResult Show(string title, string text, MessageBoxButton button, MessageBoxImage image)
        {
            return Show(title, text, button, image, ButtonIdx.First);
        }

        public static MessageBoxResult Show(string title, string text, MessageBoxButton button, MessageBoxImage image, ButtonIdx focused)
        {
            MessageBoxWindow win = Create(title, text, button, image);
            // Set before ShowDialog because OnSourceInitialized reads it while the window opens.
            win._FocusedButton = focused;
            win.ShowDialog();
            return win.MessageBoxResult;
        }

        /// <summary>
        /// Shows the box with a "do not show again" check box, whose state comes back in
        /// dontShowAgain.
        /// </summary>
        public static MessageBoxResult Show(string title, string text, MessageBoxButton button, MessageBoxImage image, out bool dontShowAgain)
        {
            MessageBoxWindow win = Create(title, text, button, image);
            win._DontShowAgain = new CheckBox();
            win._DontShowAgain.Content = "Do not show this message again";
            win._DontShowAgain.Margin = new Thickness(0, 10, 0, 0);
            win.ShowDialog();
            // IsChecked is nullable, and only a definite true counts, so an unset box reports
            // false.
            dontShowAgain = win._DontShowAgain.IsChecked == true;
            return win.MessageBoxResult;
        }

        private static MessageBoxWindow Create(string title, string text, MessageBoxButton button, MessageBoxImage image)
        {
            MessageBoxWindow win = new MessageBoxWindow();
            win.Title = title;
            win.MessageText = text;
            win.ButtonStyle = button;
            win.ImageStyle = image;
            Window main = Application.Current == null ? null : Application.Current.MainWindow;
            // WPF refuses a window that has never been shown as Owner, so a hidden or missing main
            // window leaves the box unowned and centred on the screen.
            if (main != null && main.IsVisible)
            {
                win.Owner = main;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return win;
        }

        /// <summary>
        /// Builds the content from the properties just before the window opens.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 15, 0, 0);
            // Each style adds its buttons from left to right, in the order that ButtonIdx counts
            // them.
            switch (ButtonStyle)
            {
                case MessageBoxButton.OK:
                    AddButton(buttons, "OK", MessageBoxResult.OK);
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton(buttons, "OK", MessageBoxResult.OK);
                    AddButton(buttons, "Cancel", MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton(buttons, "Yes", MessageBoxResult.Yes);
                    AddButton(buttons, "No", MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton(buttons, "Yes", MessageBoxResult.Yes);
                    AddButton(buttons, "No", MessageBoxResult.No);
                    AddButton(buttons, "Cancel", MessageBoxResult.Cancel);
                    break;
            }
            // For example, ButtonIdx.Third with MessageBoxButton.OK gives 2, which is not below
            // the count of 1, so the OK button at index 0 is used.
            int focused = (int)_FocusedButton < buttons.Children.Count ? (int)_FocusedButton : 0;
            Button focusedButton = (Button)buttons.Children[focused];
            // IsDefault lets Enter click the chosen button.
            focusedButton.IsDefault = true;
            // Focus is set on Loaded because the button is not yet part of a shown visual tree at
            // this point.
            focusedButton.Loaded += new RoutedEventHandler(FocusedButton_Loaded);

            StackPanel body = new StackPanel();
            body.Margin = new Thickness(15);
            body.MaxWidth = 500;
            TextBlock message = new TextBlock();
            message.Text = MessageText;
            message.TextWrapping = TextWrapping.Wrap;
            body.Children.Add(message);
            // The check box sits between the message text and the buttons.
            if (_DontShowAgain != null)
            {
                body.Children.Add(_DontShowAgain);
            }
            body.Children.Add(buttons);

            // The DockPanel docks the icon on the left by default, and its last child, the body,
            // fills the rest.
            DockPanel content = new DockPanel();
            Icon icon = GetIcon(ImageStyle);
            if (icon != null)
            {
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Width = 32;
                image.Height = 32;
                image.Margin = new Thickness(15, 15, 0, 15);
                image.VerticalAlignment = VerticalAlignment.Top;
                // Converts the GDI icon handle into a WPF bitmap; Int32Rect.Empty takes the whole
                // icon.
                image.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                content.Children.Add(image);
            }
            content.Children.Add(body);
            Content = content;
        }

        /// <summary>
        /// The button keeps its result in Tag.
        /// </summary>
        private void AddButton(Panel panel, string text, MessageBoxResult result)
        {
            Button button = new Button();
            button.Content = text;
            button.MinWidth = 75;
            button.Margin = new Thickness(8, 0, 0, 0);
            // Button_Click reads this Tag back as the dialog result.
            button.Tag = result;
            button.Click += new RoutedEventHandler(Button_Click);
            panel.Children.Add(button);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = (MessageBoxResult)((Button)sender).Tag;
            Close();
        }

        private void FocusedButton_Loaded(object sender, RoutedEventArgs e)
        {
            ((Button)sender).Focus();
        }

        /// <summary>
        /// MessageBoxImage.Error and Stop share Hand's value, Warning shares Exclamation's and
        /// Information shares Asterisk's, so those names map here too. None and any other value
        /// give no icon and no image column.
        /// </summary>
        private static Icon GetIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Hand:
                    return SystemIcons.Hand;
                case MessageBoxImage.Question:
                    return SystemIcons.Question;
                case MessageBoxImage.Exclamation:
                    return SystemIcons.Exclamation;
                case MessageBoxImage.Asterisk:
                    return SystemIcons.Asterisk;
                default:
                    return null;
            }
        }
    }
}
