/*
 * Code-behind class for a XAML resource dictionary; its constructor is empty.
 */
using System.Windows;

namespace WelroLia
{
    /// <summary>
    /// Interaction logic for officestylewindow.xaml
    /// </summary>
    public partial class OfficeStyleWindow : ResourceDictionary
    {
        public OfficeStyleWindow()
        {
        }
    }
}
