/*
 * Message windows for an unexpected error and for a failed startup check. Both take the text flow
 * direction that UserInterface sets for all windows.
 */
using System.Windows;
using System.Windows.Controls;
using Interfaces;

namespace WelroLia
{
    public class ExceptionWindow : Window
    {
        private static FlowDirection TextFlowDirection { get; set; }

        public static void SetFlowDirection(FlowDirection direction)
        {
            TextFlowDirection = direction;
        }

        public ExceptionWindow(ILocalizer localizer, string message)
        {
            Title = localizer.GetLocalizedString("ExceptionWindowTitle");
            Content = new TextBlock { Text = message, Margin = new Thickness(20), TextWrapping = TextWrapping.Wrap };
            SizeToContent = SizeToContent.WidthAndHeight;
            FlowDirection = TextFlowDirection;
        }
    }

    public class CheckStartupEnvironment : ExceptionWindow
    {
        public CheckStartupEnvironment(ILocalizer localizer, string environmentKey)
            : base(localizer, localizer.GetLocalizedString(environmentKey))
        {
        }
    }
}
