// Stand-in for the ClickOnce runtime (Windows' System.Deployment), which Mono lacks. It plays the
// ClickOnce launcher's part from the environment: CLICKONCE_VERSION set means network-deployed at
// that version, and CLICKONCE_FIRST_RUN=true means the first run of that install.
namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        /// <summary>
        /// True when the environment variable CLICKONCE_VERSION is set
        /// </summary>
        public static bool IsNetworkDeployed
        {
            get { return Environment.GetEnvironmentVariable("CLICKONCE_VERSION") != null; }
        }

        /// <summary>
        /// The current deployment
        /// </summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get { return new ApplicationDeployment(); }
        }

        /// <summary>
        /// The deployment version, parsed from CLICKONCE_VERSION
        /// </summary>
        public Version CurrentVersion
        {
            get { return Version.Parse(Environment.GetEnvironmentVariable("CLICKONCE_VERSION")); }
        }

        /// <summary>
        /// True when CLICKONCE_FIRST_RUN is "true"
        /// </summary>
        public bool IsFirstRun
        {
            get { return Environment.GetEnvironmentVariable("CLICKONCE_FIRST_RUN") == "true"; }
        }
    }
}
