/*
 * Shows two localized message lines above a localized OK button, and can optionally be attached to
 * an owner window. The texts are bound when the window loads, and both OK and a close request end
 * in Hide and Close.
 */
using Interfaces;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace WelroLia
{
    /// <summary>
    /// Interaction logic for OkMessageWindow.xaml
    /// </summary>
    public partial class OkMessageWindow : Window
    {
        public OkMessageWindow(ILocalizer localizer, string textKey1, string textKey2, Window owner = null)
        {
            // Owner is assigned only when one is passed, so a null owner leaves the window
            // unowned. The window is centered on the screen either way.
            if (owner != null) { this.Owner = owner; }

            this.Loaded += (sender, e) =>
            {
                // Unlike the notification windows, these keys reach the localizer with no null or
                // empty check.
                this.DataContext = new
                {
                    Description1 = localizer.GetLocalizedString(textKey1),
                    Description2 = localizer.GetLocalizedString(textKey2),
                    ButtonContent2 = localizer.GetLocalizedString("Ok"),
                };
            };
            
            this.InitializeComponent();
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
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
