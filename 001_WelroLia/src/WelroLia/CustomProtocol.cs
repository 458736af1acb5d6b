/*
 * Registers and removes the dorlabex: URL protocol, so a link such as
 * dorlabex://shortdst=true&launchpoint=1 starts this program with the link as its argument.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace WelroLia
{
    public class CustomProtocol
    {
        public const string KeyPath = @"Software\Classes\dorlabex";

        public void RegisterUrlProtocol()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(string.Empty, "URL:dorlabex Protocol");
                key.SetValue("URL Protocol", string.Empty);
                using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
                {
                    command.SetValue(string.Empty, $"\"{Process.GetCurrentProcess().MainModule.FileName}\" \"%1\"");
                }
            }
        }

        public void UnregisterUrlProtocol()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
        }
    }
}
