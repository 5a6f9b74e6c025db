// Stand-in for the D2D backup engine's SETUP program (and its update package and Uninstall.exe):
// it only records an install in the registry and on disk so that the module's code can run.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace D2DEngine
{
    /// <summary>
    /// Entry point of the stand-in setup: install (two argument families), update and uninstall.
    /// </summary>
    public static class Setup
    {
        #region Constants

        private const int ExitSuccess = 0;
        private const int ExitInstallFailure = 1603;
        private const int ExitUnknownProduct = 1605;
        private const int ExitInvalidCommandLine = 1639;
        private const string UninstallRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        #endregion Constants

        #region Families

        /// <summary>The registry names of one engine family.</summary>
        private sealed class Family
        {
            public readonly string BaseKey;
            public readonly string DisplayName;
            public readonly string UninstallSubKey;

            /// <summary>Creates the names of one family.</summary>
            public Family(string baseKey, string displayName, string uninstallSubKey)
            {
                BaseKey = baseKey;
                DisplayName = displayName;
                UninstallSubKey = uninstallSubKey;
            }
        }

        private static readonly Family m_family17 = new Family(@"SOFTWARE\CA\ARCserve Unified Data Protection\Engine",
            "arcserve Unified Data Protection", "arcserve Unified Data Protection");

        private static readonly Family m_family16 = new Family(@"SOFTWARE\CA\CA ARCserve D2D",
            "CA ARCserve D2D", "{97270DB5-DB8F-467F-9C52-1AF57C55EA60}");

        #endregion Families

        #region Main

        /// <summary>Dispatches on the own file name and the argument form.</summary>
        public static int Main(string[] args)
        {
            string exePath = Assembly.GetEntryAssembly().Location;
            bool named = string.Equals(Path.GetFileName(exePath), "Uninstall.exe", StringComparison.OrdinalIgnoreCase);

            if (named || (HasArg(args, "/q") && HasArg(args, "/p")))
            {
                return Uninstall(exePath);
            }
            if (args.Any(a => a.StartsWith("/v", StringComparison.OrdinalIgnoreCase)))
            {
                return Update();
            }
            if (args.Any(a => a.StartsWith("-Products:", StringComparison.OrdinalIgnoreCase) || a.StartsWith("-User:", StringComparison.OrdinalIgnoreCase) || a.StartsWith("-Password:", StringComparison.OrdinalIgnoreCase)))
            {
                return Install(m_family17, exePath, GetOption(args, "-User:"), GetOption(args, "-Password:"));
            }
            if (HasArg(args, "/i") || args.Any(a => a.StartsWith("/Admin", StringComparison.OrdinalIgnoreCase)))
            {
                return Install(m_family16, exePath, GetOption(args, "/AdminUser:"), GetOption(args, "/AdminPwd:"));
            }

            Console.WriteLine("Usage: -s -a -q -Products:Agent -User:<user> -Password:<pwd> | /s -a /i /AdminUser:<user> /AdminPwd:<pwd> | /s /v\"/s\" | Uninstall.exe /q /p {GUID}");
            return ExitInvalidCommandLine;
        }

        #endregion Main

        #region Actions

        /// <summary>Records an install of the given family; 1603 when user or password is missing.</summary>
        private static int Install(Family family, string exePath, string user, string password)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                Console.WriteLine("Install failed: user or password missing.");
                return ExitInstallFailure;
            }

            string root = Environment.GetEnvironmentVariable("ProgramFiles");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "ProgramFiles");
            }
            string folder = Path.Combine(root, family.DisplayName);
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, D2DWebService.AdminFileName), new[] { user, password });
            string uninstallExe = Path.Combine(folder, "Uninstall.exe");
            File.Copy(exePath, uninstallExe, true);

            string productFile = Path.Combine(Path.GetDirectoryName(exePath), "ProductName.txt");
            string productName = File.Exists(productFile) ? File.ReadAllText(productFile).Trim() : "D2D";
            string[] parts = GetFileVersion(exePath).Split('.');

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(family.BaseKey + @"\InstallPath"))
            {
                key.SetValue("Path", folder);
                key.SetValue("Version", string.Join(".", parts.Take(3)));
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(family.BaseKey + @"\Customization"))
            {
                key.SetValue("ProductName", productName);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallRoot + family.UninstallSubKey))
            {
                key.SetValue("DisplayName", family.DisplayName);
                key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                key.SetValue("UninstallString", uninstallExe + " /all");
            }

            Console.WriteLine("Installed {0} ({1}) into {2}", family.DisplayName, productName, folder);
            return ExitSuccess;
        }

        /// <summary>Stamps the update version on the installed family; 1603 when none is installed.</summary>
        private static int Update()
        {
            Family family = FindInstalled();
            if (family == null)
            {
                Console.WriteLine("Update failed: no engine installed.");
                return ExitInstallFailure;
            }

            string version = GetFileVersion(Assembly.GetEntryAssembly().Location);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(family.BaseKey + @"\InstallPath"))
            {
                key.SetValue("UpdateVersion", version);
            }
            Console.WriteLine("Updated {0} to {1}", family.DisplayName, version);
            return ExitSuccess;
        }

        /// <summary>Removes the installed family's keys and folder; 1605 when none is installed.</summary>
        private static int Uninstall(string exePath)
        {
            Family family = FindInstalled();
            if (family == null)
            {
                Console.WriteLine("Uninstall failed: no engine installed.");
                return ExitUnknownProduct;
            }

            string folder = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(family.BaseKey + @"\InstallPath"))
            {
                folder = key.GetValue("Path") as string;
            }
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.GetDirectoryName(exePath);
            }

            Registry.LocalMachine.DeleteSubKeyTree(family.BaseKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallRoot + family.UninstallSubKey, false);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Console.WriteLine("Uninstalled {0} from {1}", family.DisplayName, folder);
            return ExitSuccess;
        }

        #endregion Actions

        #region Helpers

        /// <summary>The installed family (17 first, then 16), or null.</summary>
        private static Family FindInstalled()
        {
            foreach (Family family in new[] { m_family17, m_family16 })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(family.BaseKey + @"\InstallPath"))
                {
                    if (key != null)
                    {
                        return family;
                    }
                }
            }
            return null;
        }

        /// <summary>The four-part FileVersion of the given exe.</summary>
        private static string GetFileVersion(string exePath)
        {
            string version = FileVersionInfo.GetVersionInfo(exePath).FileVersion;
            if (string.IsNullOrEmpty(version))
            {
                version = typeof(Setup).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            }
            return version;
        }

        /// <summary>True when an argument equals the given switch (case-insensitive).</summary>
        private static bool HasArg(string[] args, string name)
        {
            return args.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The text after the given prefix, quotes trimmed, or null.</summary>
        private static string GetOption(string[] args, string prefix)
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return arg == null ? null : arg.Substring(prefix.Length).Trim('"');
        }

        #endregion Helpers
    }
}
