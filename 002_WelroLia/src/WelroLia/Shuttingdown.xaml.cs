/*
 * Confirmation dialog shown before the application closes, which also lets the user switch
 * background monitoring tasks on or off. On load it asks its own MonitorsService whether tasks are
 * enabled and binds localized texts to match: the toggle button reads Disable when tasks are on
 * and Enable when they are off. Clicking that button flips both the bound texts and the task
 * state. Yes sets ShutdownApplication and hides the window, while No and the window's close box
 * only hide it, so the same instance can be shown again.
 */
using System;
using System.Windows;
using Interfaces;

namespace WelroLia
{
    /// <summary>
    /// Interakční logika pro Shuttingdown.xaml
    /// </summary>
    public partial class Shuttingdown : Window
    {
        /// <summary>
        /// Set only by the Yes button and never reset here, so once true it stays true for later
        /// showings of this instance; No and closing leave it unchanged.
        /// </summary>
        public bool ShutdownApplication { get; private set; }
        private Interfaces.ILocalizer localizer;
        /// <summary>
        /// Created per dialog; its TasksAreEnabled result decides which set of texts is bound, both
        /// on load and on each toggle.
        /// </summary>
        private readonly MonitorsService monitorsService = new MonitorsService();

        public Shuttingdown(ILocalizer localizer, IWindowProperty windowProperty)
        {
            this.localizer = localizer;

            Loaded += delegate(object sender, RoutedEventArgs e)
            {
                if (monitorsService.TasksAreEnabled())
                {
                    DataContext = new
                    {
                        Description1 = localizer.GetLocalizedString("ShutdownMonitoringTaskIsEnabled1"),
                        Description = localizer.GetLocalizedString("ShuttingdownDesc"),
                        ButtonContent1 = localizer.GetLocalizedString("Yes"),
                        ButtonContent2 = localizer.GetLocalizedString("No"),
                        ButtonContent3 = localizer.GetLocalizedString("Disable")
                    };
                }
                else
                {
                    DataContext = new
                    {
                        Description1 = localizer.GetLocalizedString("ShutdownMonitoringTaskIsDisabled1"),
                        Description = localizer.GetLocalizedString("ShuttingdownDesc"),
                        ButtonContent1 = localizer.GetLocalizedString("Yes"),
                        ButtonContent2 = localizer.GetLocalizedString("No"),
                        ButtonContent3 = localizer.GetLocalizedString("Enable")
                    };
                }
            };

            // Recentres over the owner on every activation, not just the first showing; e.g. owner
            // Top 100, owner height 600 and dialog height 201 give 100 + (300 - 100) = 300.
            Activated += delegate(object sender, EventArgs e)
            {
                Top = windowProperty.Top + (Math.Floor(windowProperty.ActualHeight / 2) - Math.Floor(ActualHeight / 2));
                Left = windowProperty.Left + (Math.Floor(windowProperty.ActualWidth / 2) - Math.Floor(ActualWidth / 2));
            };

            InitializeComponent();
            FlowDirection = windowProperty.FlowDirection;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Topmost = true;
        }

        /// <summary>
        /// Texts are switched to the opposite state along with the call to EnableTasks, so the
        /// button always offers the action that would undo the current state.
        /// </summary>
        public void YesRunMonitoringTask(object sender, RoutedEventArgs e)
        {
            if (monitorsService.TasksAreEnabled())
            {
                DataContext = new
                {
                    Description1 = localizer.GetLocalizedString("ShutdownMonitoringTaskIsDisabled1"),
                    Description = localizer.GetLocalizedString("ShuttingdownDesc"),
                    ButtonContent1 = localizer.GetLocalizedString("Yes"),
                    ButtonContent2 = localizer.GetLocalizedString("No"),
                    ButtonContent3 = localizer.GetLocalizedString("Enable")
                };
                monitorsService.EnableTasks(false);
            }
            else
            {
                DataContext = new
                {
                    Description1 = localizer.GetLocalizedString("ShutdownMonitoringTaskIsEnabled1"),
                    Description = localizer.GetLocalizedString("ShuttingdownDesc"),
                    ButtonContent1 = localizer.GetLocalizedString("Yes"),
                    ButtonContent2 = localizer.GetLocalizedString("No"),
                    ButtonContent3 = localizer.GetLocalizedString("Disable")
                };
                monitorsService.EnableTasks(true);
            }
        }
        public void YesShutdownApplication(object sender, RoutedEventArgs e)
        {
            this.ShutdownApplication = true;
            Hide();
        }

        private void CancelShutdownApplication(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window alive for reuse; hiding it is the only effect.
            e.Cancel = true;
            Hide();
        }
    }
}
