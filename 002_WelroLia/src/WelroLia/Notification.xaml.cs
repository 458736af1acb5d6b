/*
 * Notification dialog that shows localized texts looked up from the caller's keys and writes an
 * event log entry when OK is clicked. ShowUI checks whether the main interface is already running
 * and logs event 422 ("Show UI") if it is, or 421 ("Launch UI") if it is not. Flow direction
 * follows the current UI culture rather than an owner window.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using ToolFrameworkPackage;

namespace WelroLia
{
    /// <summary>
    /// Interakční logika pro Notification.xaml
    /// </summary>
    public partial class NotificationWindow : Window
    {
        public NotificationWindow(Interfaces.ILocalizer localizer, string textKey1, string textKey2, string textKey3, string textKey4)
        {
            Loaded += delegate(object sender, RoutedEventArgs e)
            {
                DataContext = new
                {
                    Description2 = localizer.GetLocalizedString(textKey2),
                    Description3 = localizer.GetLocalizedString(textKey3),
                    Description4 = localizer.GetLocalizedString(textKey4),
                    ButtonContent1 = localizer.GetLocalizedString("Yes"),
                    ButtonContent2 = localizer.GetLocalizedString("Ok")
                };
            };
            InitializeComponent();
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Topmost = true;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // The log entry is written before the window hides; logging is the only action this
            // class takes when OK is clicked.
            ShowUI();
            Hide();
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            Close();
        }

        private static void ShowUI()
        {
            if (MonitorsService.UIisRunning())
                new EventLogger("HP Diagnostics").Information("Notification", 422L, "Show UI");
            else
                new EventLogger("HP Diagnostics").Information("Notification", 421L, "Launch UI");
        }
    }
}
