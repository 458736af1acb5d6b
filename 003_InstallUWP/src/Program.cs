/*
 * Installs an app package found beside the executable, relaunching itself with elevation first
 * when it lacks administrator rights. It searches the executable's folder tree for package files
 * and an XML license, then runs a PowerShell script that provisions the package with that license
 * and adds it. Missing files, declined elevation or pipeline errors return -1, and success returns
 * 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Language;
using System.Reflection;
using System.Security.Principal;
using System.Threading;

namespace InstallUWP
{
    internal class Program
    {
        /// <summary>
        /// Under UAC a non-elevated administrator holds a filtered token, so this returns false
        /// until the process runs elevated.
        /// </summary>
        private static bool IsRunAsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Single quotes stop PowerShell variable expansion, and embedded quotes are doubled, so
        /// C:\Bob's\a.appx becomes 'C:\Bob''s\a.appx' and stays one literal argument.
        /// </summary>
        private static string QuotePath(string path)
        {
            return "'" + CodeGeneration.EscapeSingleQuotedStringContent(path) + "'";
        }

        private static int Main(string[] args)
        {
            if (!IsRunAsAdmin())
            {
                ProcessStartInfo proc = new ProcessStartInfo();
                proc.UseShellExecute = true;
                proc.WorkingDirectory = Environment.CurrentDirectory;
                proc.FileName = Assembly.GetEntryAssembly().CodeBase;

                foreach (string argument in args)
                {
                    // Each argument is wrapped in double quotes with a trailing space, so
                    // arguments a and b c arrive as "a" "b c" and keep their spaces.
                    proc.Arguments += string.Format("\"{0}\" ", argument);
                }
                // The runas verb needs UseShellExecute to raise the UAC prompt. Declining the
                // prompt throws, which is caught here. The elevated copy does the install, and
                // this one returns its exit code.
                proc.Verb = "runas";

                try
                {
                    Process elevated = Process.Start(proc);
                    elevated.WaitForExit();
                    return elevated.ExitCode;
                }
                catch
                {
                    Console.WriteLine("This application requires elevated credentials in order to operate correctly!");
                    return -1;
                }
            }


            // BaseDirectory ends with a separator, so GetDirectoryName drops only that separator
            // and the search starts at the executable's own folder.
            var appxFiles = Directory.GetFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "*.appx", SearchOption.AllDirectories);
            var licenseFiles = Directory.GetFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "*.xml", SearchOption.AllDirectories);
            var msixFiles = Directory.GetFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "*.msix", SearchOption.AllDirectories);
            var appxBundleFiles = Directory.GetFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "*.appxbundle", SearchOption.AllDirectories);
            var msixBundleFiles = Directory.GetFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "*.msixbundle", SearchOption.AllDirectories);

            // Later checks overwrite earlier ones, so the order is msixbundle, then appxbundle,
            // then msix, then appx; a folder with a.appx and b.msixbundle installs b.msixbundle.
            string file = string.Empty;
            if (appxFiles.Length > 0)
            {
                file = appxFiles[0];
            }
            if (msixFiles.Length > 0)
            {
                file = msixFiles[0];
            }
            if (appxBundleFiles.Length > 0)
            {
                file = appxBundleFiles[0];
            }
            if (msixBundleFiles.Length > 0)
            {
                file = msixBundleFiles[0];
            }

            // Any .xml file counts as the license, and the first one found is used.
            if (file.Length == 0 || licenseFiles.Length == 0)
                return -1;

            string script = @"Add-ProvisionedAppxPackage -Online -PackagePath ";
            script += QuotePath(file);
            script += " -LicensePath ";
            script += QuotePath(licenseFiles[0]);
            script += ";Add-AppxPackage -Path ";
            script += QuotePath(file);
            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                powerShellInstance.AddScript(script);
                // The loop below prints a waiting line about once per second until the pipeline
                // finishes.
                IAsyncResult result = powerShellInstance.BeginInvoke();

                while (!result.IsCompleted)
                {
                    Console.WriteLine("Waiting for pipeline to finish...");
                    Thread.Sleep(1000);
                }
                Console.WriteLine("Finished!");

                // Ending the pipeline rethrows what stopped it; a command that failed on its own
                // leaves HadErrors set, and the install counts as failed.
                powerShellInstance.EndInvoke(result);
                if (powerShellInstance.HadErrors)
                    return -1;
            }

            return 0;
        }
    }
}
