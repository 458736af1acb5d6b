/*
 * Shows a title and four message lines fetched from the localizer by key, followed by a link and a
 * localized OK button. The constructor builds the window and fixes its direction, placement and
 * topmost state, and the texts are bound when the window loads. Following the link opens its
 * address outside the program and then dismisses the window the same way OK does.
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
    /// Interaction logic for NotificationABO.xaml
    /// </summary>
    public partial class NotificationABOWindow : Window
    {
        public NotificationABOWindow(ILocalizer localizer, string titleKey, string textKey1, string textKey2, string textKey3, string textKey4)
        {
            this.Loaded += (sender, e) =>
            {
                // Each null or empty key becomes an empty string. For example, textKey3 = ""
                // leaves the fourth line blank while the other lines are still localized.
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
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // CenterOwner can only center on an Owner the caller assigns before showing the
            // window, since this constructor sets none.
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
            // Process.Start with a URL opens it through the shell. Marking the event handled stops
            // it from routing further before the window is hidden and closed.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
            this.Hide();
            this.Close();
        }

    }
}
