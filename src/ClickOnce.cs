using System;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;

namespace clickonce
{
    public static class ClickOnce
    {
        /// <summary>
        /// Get (download) version of the application
        /// </summary>
        /// <returns>Application version string</returns>
        public static string GetAppVersion()
        {
            string appVersion = string.Empty;
            if (ApplicationDeployment.IsNetworkDeployed) // got product from click once site?
            {
                // For a network-deployed app this is the deployment version, which can differ from
                // the assembly version.
                appVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            else // running as .exe
            {
                Assembly activeAssembly = Assembly.GetEntryAssembly();
                if (activeAssembly != null)
                {
                    // The fallback text is used only when the entry assembly has no version; with
                    // no entry assembly the result stays an empty string.
                    appVersion = activeAssembly.GetName().Version?.ToString() ?? "V?.?";
                }
            }
            return appVersion;
        }

        /// <summary>
        /// ClickOnce doesn't provide an option to assign an icon to the uninstaller's Registry entry. To hack an icon using code at install time:
        /// Update the DisplayIcon value in the uninstaller's Registry entry.
        /// </summary>
        /// <param name="publishProductName">The publish product name</param>
        /// <param name="appIconLocation">The location of the app icon file</param>
        /// <param name="caughtExceptionHandler">The application exception handling</param>
        public static void SetAddRemoveProgramsIcon(string publishProductName, string appIconLocation, Action<Exception> caughtExceptionHandler)
        {
            // Runs only on the first launch of a network-deployed install; later runs and plain
            // .exe runs leave the registry untouched.
            if (ApplicationDeployment.IsNetworkDeployed && ApplicationDeployment.CurrentDeployment.IsFirstRun)
            {
                try
                {
                    // A relative appIconLocation resolves against the application base directory;
                    // the full path is what gets written to the registry.
                    string appIconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, appIconLocation);
                    if (!File.Exists(appIconPath))
                    {
                        throw new Exception("Icon not found at: '" + appIconPath + "'");
                    }

                    using RegistryKey uninstallKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                    if (uninstallKey == null)
                    {
                        throw new Exception("Uninstall key not found");
                    }

                    // look for the uninstall key name for our product (use its display name)
                    foreach (var subKeyName in uninstallKey.GetSubKeyNames())
                    {
                        // Opened writable so DisplayIcon can be set; only the first subkey whose
                        // DisplayName matches exactly gets the icon.
                        using var subKey = uninstallKey.OpenSubKey(subKeyName, true);
                        var displayNameValue = subKey.GetValue("DisplayName");
                        // Entries without a DisplayName are skipped, and the match is
                        // case-sensitive.
                        if (displayNameValue != null && displayNameValue.ToString() == publishProductName)
                        {
                            subKey.SetValue("DisplayIcon", appIconPath);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including a missing icon or uninstall key, goes to the
                    // caller's handler instead of escaping.
                    caughtExceptionHandler(ex);
                }
            }
        }

        /// <summary>
        /// Restarts the application as a locally elevated process ('runas') when it is not already running
        /// with administrator rights, then stops the current instance.
        /// </summary>
        /// <param name="executingAssembly">Executing application Assembly</param>
        /// <param name="shutdownApplication">As per WPF or WinForms app used to stop app</param>
        public static void RunAsAdministrator(Assembly executingAssembly, Action shutdownApplication)
        {
            if (!IsRunAsAdministrator())
            {
                // Restart program and run as admin
                var exeName = executingAssembly.CodeBase;
                ProcessStartInfo startInfo = new ProcessStartInfo(exeName)
                {
                    UseShellExecute = true,
                    Verb = "runas"
                };
                try
                {
                    // Declining the elevation prompt makes Process.Start throw, which lands in the
                    // catch below.
                    Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    // The launch failure is rethrown with only its message kept, and
                    // shutdownApplication is then never called, so the current unelevated instance
                    // keeps running.
                    throw new Exception("Sorry, this application must be run as Administrator: '" + ex.Message + "'");
                }

                // Reached only after the elevated copy has been started, so exactly one instance
                // continues.
                shutdownApplication();
            }
        }

        /// <summary>
        /// Indicate whether app running under administrator (has some implications as to what is not allowed to run under administrator)
        /// </summary>
        /// <returns>True if app has admin rights</returns>
        private static bool IsRunAsAdministrator()
        {
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            WindowsPrincipal wp = new WindowsPrincipal(wi);
            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
