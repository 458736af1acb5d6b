/*
 * Keeps one global text flow direction for the trace window. A static setter records the direction
 * and applies it to the most recently constructed window, and each new window takes the stored
 * value when it is built. Because of this, SetFlowDirection works whether it is called before or
 * after a window exists.
 */
namespace WelroLia
{
    using System.Windows;
    using System.Windows.Controls;
    using ToolFrameworkPackage;

    /// <summary>
    /// Interaction logic for TraceWindow.xaml
    /// />
    /// </summary>
    public partial class TraceWindow : Window
    {
        /// <summary>
        /// The window.
        /// />
        /// </summary>
        private static Window window;

        /// <summary>
        /// Gets or sets the flow direction of the text
        /// />
        /// </summary>
        private static FlowDirection TextFlowDirection { get; set; }

        /// <summary>
        /// Sets the latest flow direction text
        /// />
        /// </summary>
        /// <param name="direction">flow direction of text should be set</param>
        public static void SetFlowDirection(FlowDirection direction)
        {
            // The value is stored before the window check, so a window created later still picks
            // it up.
            TextFlowDirection = direction;
            if (window != null)
            {
                window.FlowDirection = TextFlowDirection;
            }
        }

        /// <summary>
        /// Gets or sets the platform
        /// />
        /// </summary>
        public IPlatform Platform { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceWindow"/> class
        /// />
        /// </summary>
        public TraceWindow()
        {
            this.InitializeComponent();
            // The static field is overwritten on every construction, so only the latest window
            // follows later SetFlowDirection calls.
            window = this;

            // Set the FlowDirection to the current global value which may have been changed
            this.FlowDirection = TextFlowDirection;
        }

        /// <summary>
        /// Adds message to trace window
        /// />
        /// </summary>
        /// <param name="message">message which should be addedto window</param>
        public void AppendMessage(ITraceData message)
        {
        }
    }
}
