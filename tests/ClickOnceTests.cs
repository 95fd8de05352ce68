/*
 * Xunit tests for ClickOnce's version lookup, Add/Remove Programs icon setter and elevation
 * helper. They simulate a deployment by setting the CLICKONCE_VERSION and CLICKONCE_FIRST_RUN
 * environment variables, and they create uninstall entries under the current user's registry.
 * xUnit makes a new instance for each test, so the field initializers open the Uninstall key and
 * create an icon file for each test. Dispose then deletes both test entries, the icon file and the
 * variables. Results are checked by reading each entry's DisplayIcon back.
 */
using System;
using System.IO;
using System.Reflection;
using clickonce;
using Microsoft.Win32;
using Xunit;

namespace clickonce.Tests
{
    // One class: the tests share the process's environment variables and the registry.
    public class ClickOnceTests : IDisposable
    {
        private const string UninstallPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// CreateSubKey opens the key and creates it if absent, so the tests also run where no
        /// Uninstall key exists yet.
        /// </summary>
        private readonly RegistryKey uninstallKey = Registry.CurrentUser.CreateSubKey(UninstallPath);
        /// <summary>
        /// GetTempFileName creates an empty file, so this icon path really exists.
        /// </summary>
        private readonly string iconPath = Path.GetTempFileName();

        public void Dispose()
        {
            // Passing false means a missing subkey raises no error, since some tests never create
            // entry B.
            uninstallKey.DeleteSubKeyTree("ClickOnceTestA", false);
            uninstallKey.DeleteSubKeyTree("ClickOnceTestB", false);
            File.Delete(iconPath);
            // Both nulls remove the variables, so the next test starts undeployed.
            Deploy(null, null);
        }

        private static void Deploy(string version, string firstRun)
        {
            Environment.SetEnvironmentVariable("CLICKONCE_VERSION", version);
            Environment.SetEnvironmentVariable("CLICKONCE_FIRST_RUN", firstRun);
        }

        private void Entry(string name, string displayName)
        {
            using (RegistryKey key = uninstallKey.CreateSubKey(name))
            {
                key.SetValue("DisplayName", displayName);
            }
        }

        // Read through a new handle: under Mono, a key closed elsewhere leaves other open handles stale.
        private object DisplayIcon(string name)
        {
            using (RegistryKey key = uninstallKey.OpenSubKey(name))
            {
                return key.GetValue("DisplayIcon");
            }
        }

        /// <summary>
        /// Used as the error handler wherever any call at all means the test has failed.
        /// </summary>
        private static void Fail(Exception ex)
        {
            Assert.Fail("Handler called: " + ex.Message);
        }

        [Fact]
        public void GetAppVersionIsDeploymentVersionWhenDeployedElseEntryAssemblyVersion()
        {
            Deploy("3.1.4.1", null);
            Assert.Equal("3.1.4.1", ClickOnce.GetAppVersion());

            // The test host may run the tests with no entry assembly: then the result is empty.
            Deploy(null, null);
            Assembly entry = Assembly.GetEntryAssembly();
            Assert.Equal(entry == null ? string.Empty : entry.GetName().Version.ToString(), ClickOnce.GetAppVersion());
        }

        [Fact]
        public void SetAddRemoveProgramsIconSetsDisplayIconOfMatchingEntryOnFirstRun()
        {
            Entry("ClickOnceTestA", "ClickOnce Test Product");
            Entry("ClickOnceTestB", "ClickOnce Test Product 2");
            Deploy("1.0.0.0", "true");

            ClickOnce.SetAddRemoveProgramsIcon("ClickOnce Test Product", iconPath, Fail);

            Assert.Equal(iconPath, DisplayIcon("ClickOnceTestA"));
            // B's display name only begins with the product name, so the icon must go only to the
            // exact match.
            Assert.Null(DisplayIcon("ClickOnceTestB"));
        }

        [Fact]
        public void SetAddRemoveProgramsIconReportsMissingIconAndSkipsLaterRuns()
        {
            Entry("ClickOnceTestA", "ClickOnce Test Product");
            Exception caught = null;
            Deploy("1.0.0.0", "true");
            ClickOnce.SetAddRemoveProgramsIcon("ClickOnce Test Product", iconPath + ".missing", ex => caught = ex);
            Assert.StartsWith("Icon not found at", caught.Message);

            // A null first-run flag means a later run. Even though the icon now exists, entry A
            // must stay without DisplayIcon.
            Deploy("1.0.0.0", null);
            ClickOnce.SetAddRemoveProgramsIcon("ClickOnce Test Product", iconPath, Fail);
            Assert.Null(DisplayIcon("ClickOnceTestA"));
        }

        [Fact]
        public void RunAsAdministratorReturnsWithoutShutdownWhenAdministrator()
        {
            bool shutdown = false;
            // The callback only records the call, so a shutdown fails the assertion instead of
            // ending the test process.
            ClickOnce.RunAsAdministrator(Assembly.GetExecutingAssembly(), () => shutdown = true);
            Assert.False(shutdown);
        }
    }
}
