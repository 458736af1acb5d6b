using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WelroLia.Tests
{
    public class InstallerTests
    {
        static (int exitCode, string output) RunInstaller(string folder, string record)
        {
            foreach (var file in new[] { "InstallUWP.exe", "System.Management.Automation.dll" })
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InstallerTests).Assembly.Location), file), Path.Combine(folder, file));
            var windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var start = new ProcessStartInfo(windows ? Path.Combine(folder, "InstallUWP.exe") : "mono", windows ? "" : "InstallUWP.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["APPX_STANDIN_RECORD"] = record;
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "installuwp-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void InstallsTheBundleOverThePlainPackageWithTheLicence()
        {
            var folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "packages"));
            File.WriteAllText(Path.Combine(folder, "packages", "app.appx"), "appx");
            using (var zip = System.IO.Compression.ZipFile.Open(Path.Combine(folder, "packages", "it's.msixbundle"), System.IO.Compression.ZipArchiveMode.Create))
                zip.CreateEntry("AppxMetadata/AppxBundleManifest.xml");
            File.WriteAllText(Path.Combine(folder, "packages", "licence.xml"), "<License/>");
            var record = Path.Combine(folder, "record.txt");

            var (exitCode, output) = RunInstaller(folder, record);

            Assert.Equal(0, exitCode);
            Assert.Contains("Finished!", output);
            var bundle = Path.Combine(folder, "packages", "it's.msixbundle");
            Assert.Equal(new[] { $"Provisioned\t{bundle}\t{Path.Combine(folder, "packages", "licence.xml")}", $"Installed\t{bundle}" },
                File.ReadAllLines(record));
        }

        [Fact]
        public void ReturnsMinusOneWithoutAPackage()
        {
            var folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "licence.xml"), "<License/>");

            var (exitCode, _) = RunInstaller(folder, Path.Combine(folder, "record.txt"));

            Assert.Equal(windowsOrMono(-1), exitCode);
            Assert.False(File.Exists(Path.Combine(folder, "record.txt")));
        }

        [Fact]
        public void ReturnsMinusOneWhenThePackageCannotBeInstalled()
        {
            var folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "app.msix"), "not a package");
            File.WriteAllText(Path.Combine(folder, "licence.xml"), "<License/>");

            var (exitCode, _) = RunInstaller(folder, Path.Combine(folder, "record.txt"));

            Assert.Equal(windowsOrMono(-1), exitCode);
            Assert.False(File.Exists(Path.Combine(folder, "record.txt")));
        }

        static int windowsOrMono(int code) => Environment.OSVersion.Platform == PlatformID.Win32NT ? code : code & 0xff;
    }
}
