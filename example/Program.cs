using System;
using System.Reflection;
using clickonce;

namespace example
{
    public static class Program
    {
        /// <summary>
        /// Calls the three ClickOnce jobs as a deployed application would at start-up
        /// </summary>
        /// <param name="args">The publish product name and the app icon location</param>
        public static void Main(string[] args)
        {
            Console.WriteLine("Version: " + ClickOnce.GetAppVersion());
            ClickOnce.SetAddRemoveProgramsIcon(args[0], args[1], ex => Console.WriteLine(ex.Message));
            ClickOnce.RunAsAdministrator(Assembly.GetExecutingAssembly(), () => Environment.Exit(0));
            Console.WriteLine("Running as administrator");
        }
    }
}
