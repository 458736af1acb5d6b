/*
 * Shows a title, four localized message lines, a link and a localized OK button, all resolved by
 * key. The constructor sets the layout direction, screen placement and topmost state, and the
 * Loaded handler supplies the texts. Clicking the link hands its address to the shell and
 * dismisses the window, and OK dismisses it directly.
 */
using Interfaces;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace WelroLia
{
    /// <summary>
    /// Interaction logic for NotificationBHM.xaml
    /// </summary>
    public partial class NotificationBHMWindow : Window
    {
        public NotificationBHMWindow(ILocalizer localizer, string titleKey, string textKey1, string textKey2, string textKey3, string textKey4)
        {
            this.Loaded += (sender, e) =>
            {
                // Empty or null keys skip the localizer and bind "" instead. For example, titleKey
                // = null leaves the title TextBlock in place but blank.
                this.DataContext = new
                {
                    Description0 = String.IsNullOrEmpty(titleKey) ? "" : localizer.GetLocalizedString(titleKey),
                    Description1 = String.IsNullOrEmpty(textKey1) ? "" : localizer.GetLocalizedString(textKey1),
                    Description2 = String.IsNullOrEmpty(textKey2) ? "" : localizer.GetLocalizedString(textKey2),
                    Description3 = String.IsNullOrEmpty(textKey3) ? "" : localizer.GetLocalizedString(textKey3),
                    Description4 = String.IsNullOrEmpty(textKey4) ? "" : localizer.GetLocalizedString(textKey4),
                    ButtonContent1 = localizer.GetLocalizedString("Ok")
                };
            };

            this.InitializeComponent();
            // The UI culture is read once here, and the child controls inherit the chosen
            // direction.
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.Topmost = true;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window is already closing, so it is only hidden here and then closes.
            this.Hide();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // AbsoluteUri passes the full address string to Process.Start, which opens it with the
            // system handler.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
            this.Hide();
            this.Close();
        }

    }
}
