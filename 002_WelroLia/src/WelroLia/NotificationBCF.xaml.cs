/*
 * Shows a title and two message lines, each fetched from the localizer by key, above a localized
 * OK button. The constructor builds the window and sets its layout direction, placement and
 * topmost state. The texts are bound only once the window has loaded, and both OK and a close
 * request end in Hide and Close.
 */
using Interfaces;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace WelroLia
{
    /// <summary>
    /// Interaction logic for NotificationBCF.xaml
    /// </summary>
    public partial class NotificationBCFWindow : Window
    {
        public NotificationBCFWindow(ILocalizer localizer, string titleKey, string textKey1, string textKey2)
        {
            // Localizing waits for Loaded, so the bindings have no DataContext and show nothing
            // until then.
            this.Loaded += (sender, e) =>
            {
                // A null or empty key gives an empty line without asking the localizer. The OK
                // label is always looked up.
                this.DataContext = new
                {
                    Description0 = String.IsNullOrEmpty(titleKey) ? "" : localizer.GetLocalizedString(titleKey),
                    Description1 = String.IsNullOrEmpty(textKey1) ? "" : localizer.GetLocalizedString(textKey1),
                    Description2 = String.IsNullOrEmpty(textKey2) ? "" : localizer.GetLocalizedString(textKey2),
                    ButtonContent1 = localizer.GetLocalizedString("Ok")
                };
            };

            this.InitializeComponent();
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
    }
}
