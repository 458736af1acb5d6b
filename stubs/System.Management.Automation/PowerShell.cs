/*
 * Stand-in for Windows PowerShell (System.Management.Automation) and the Appx cmdlets
 * Add-ProvisionedAppxPackage and Add-AppxPackage, which exist only on Windows. It runs the
 * commands of a script one after another: each checks that its paths exist and records the
 * provisioned or installed package in a file (APPX_STANDIN_RECORD, else appx-packages.txt in the
 * user's local application data); a missing path or a package that is not a zip archive is
 * reported on the error output as the cmdlet would, the rest of the script still runs, and
 * HadErrors is set.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        readonly List<string> scripts = new List<string>();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            scripts.Add(script);
            return this;
        }

        public bool HadErrors { get; private set; }

        public IAsyncResult BeginInvoke()
        {
            return Task.Run(() =>
            {
                foreach (var script in scripts)
                    foreach (var command in Parse(script))
                        if (!Run(command)) HadErrors = true;
            });
        }

        public void EndInvoke(IAsyncResult result)
        {
            ((Task)result).Wait();
        }

        public void Dispose()
        {
        }

        public static string RecordFile =>
            Environment.GetEnvironmentVariable("APPX_STANDIN_RECORD") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "appx-packages.txt");

        /// <summary>
        /// Returns false when the command wrote an error.
        /// </summary>
        static bool Run(List<string> command)
        {
            var name = command[0];
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < command.Count; i++)
            {
                var parameter = command[i].TrimStart('-');
                bool hasValue = i + 1 < command.Count && !command[i + 1].StartsWith("-");
                parameters[parameter] = hasValue ? command[++i] : "true";
            }

            string[] paths;
            if (name.Equals("Add-ProvisionedAppxPackage", StringComparison.OrdinalIgnoreCase))
                paths = new[] { "PackagePath", "LicensePath" };
            else if (name.Equals("Add-AppxPackage", StringComparison.OrdinalIgnoreCase))
                paths = new[] { "Path" };
            else
            {
                Console.Error.WriteLine($"{name} : The term '{name}' is not recognized as the name of a cmdlet.");
                return false;
            }

            foreach (var path in paths)
            {
                if (!parameters.TryGetValue(path, out var value) || !File.Exists(value))
                {
                    Console.Error.WriteLine($"{name} : Cannot find path '{value}' because it does not exist.");
                    return false;
                }
            }

            // A package is a zip archive; any other file is refused as the deployment would be.
            var package = parameters[paths[0]];
            try
            {
                ZipFile.OpenRead(package).Dispose();
            }
            catch (InvalidDataException)
            {
                Console.Error.WriteLine($"{name} : Deployment failed. The package '{package}' is not a valid app package.");
                return false;
            }

            var line = name.StartsWith("Add-Provisioned", StringComparison.OrdinalIgnoreCase)
                ? $"Provisioned\t{parameters["PackagePath"]}\t{parameters["LicensePath"]}"
                : $"Installed\t{parameters["Path"]}";
            File.AppendAllText(RecordFile, line + Environment.NewLine);
            return true;
        }

        /// <summary>
        /// Splits a script into commands at semicolons and each command into words, where a
        /// single-quoted word keeps its spaces and a doubled quote inside it stands for one quote.
        /// </summary>
        static List<List<string>> Parse(string script)
        {
            var commands = new List<List<string>> { new List<string>() };
            var word = new StringBuilder();
            bool quoted = false, inWord = false;
            for (int i = 0; i < script.Length; i++)
            {
                char c = script[i];
                if (quoted)
                {
                    if (Language.CodeGeneration.IsSingleQuote(c))
                    {
                        if (i + 1 < script.Length && Language.CodeGeneration.IsSingleQuote(script[i + 1])) word.Append(script[++i]);
                        else quoted = false;
                    }
                    else word.Append(c);
                }
                else if (Language.CodeGeneration.IsSingleQuote(c)) { quoted = true; inWord = true; }
                else if (c == ';' || char.IsWhiteSpace(c))
                {
                    if (inWord) commands[commands.Count - 1].Add(word.ToString());
                    word.Clear();
                    inWord = false;
                    if (c == ';') commands.Add(new List<string>());
                }
                else { word.Append(c); inWord = true; }
            }
            if (inWord) commands[commands.Count - 1].Add(word.ToString());
            commands.RemoveAll(command => command.Count == 0);
            return commands;
        }
    }
}

namespace System.Management.Automation.Language
{
    public static class CodeGeneration
    {
        internal static bool IsSingleQuote(char c)
        {
            return c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201a' || c == '\u201b';
        }

        /// <summary>
        /// Doubles every kind of single quote, so the text can stand between single quotes.
        /// </summary>
        public static string EscapeSingleQuotedStringContent(string value)
        {
            var escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                escaped.Append(c);
                if (IsSingleQuote(c)) escaped.Append(c);
            }
            return escaped.ToString();
        }
    }
}
