/*
 * A modal prompt asking the user to connect mains power. Its text is localized when the window
 * loads, and its flow direction comes from a static setting shared by all instances. Pressing the
 * button reopens the prompt while the machine runs on battery.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelroLia
{
    public partial class BatteryWarn : Window
    {
        /// <summary>
        /// Holds the most recently constructed instance, so SetFlowDirection can update a window
        /// that is already open.
        /// </summary>
        private static Window window;

        private static FlowDirection TextFlowDirection { get; set; }

        public static void SetFlowDirection(FlowDirection direction)
        {
            TextFlowDirection = direction;

            if (window != null)
            {
                window.FlowDirection = TextFlowDirection;
            }
        }

        public BatteryWarn(Interfaces.ILocalizer localizer)
        {
            Loaded += (sender, e) =>
            {
                DataContext = new
                {
                    Title = localizer.GetLocalizedString("ACPowerCheckTitle"),
                    Description1 = localizer.GetLocalizedString("ACPowerCheckDesc1"),
                    Description2 = localizer.GetLocalizedString("ACPowerCheckDesc2"),
                    ButtonContent = localizer.GetLocalizedString("Next"),
                };
            };
    
            InitializeComponent();

            window = this;
            FlowDirection = TextFlowDirection;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            // Only an Offline status brings the dialog back; Online or Unknown lets it stay
            // hidden.
            if (SystemParameters.PowerLineStatus == PowerLineStatus.Offline)
            {
                ShowDialog();
            }
        }
    }
}
