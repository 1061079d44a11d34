/*
 * Starts the Windows Forms application after reading the installation folder from the registry,
 * and exits with a message if that folder is absent. A named mutex allows only one running
 * instance. The main form runs in a loop that logs an unhandled exception and then starts a fresh
 * form. The folder is kept in a static field so the assembly-resolve handler can load DLLs from
 * it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;

namespace JiwaTransactionProcessor
{
    internal static class Program
    {
        /// <summary>
        /// Filled in Main before LoadJiwa is attached; it is the fallback folder for probing
        /// assemblies.
        /// </summary>
        static string JiwaInstallationFolder = "";
       
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
                
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\Jiwa Financials\\Jiwa 7");
            // A missing key and an empty Path value both stop startup.
            if (regKey == null ||
                (regKey.GetValue("Path", "") as string) == "")
            {
                MessageBox.Show("The program was unable to find required Jiwa 7 software on this computer.\n" +
                    " This software can only work on computers where Jiwa 7 is installed.",
                                Config.AppInfo.Product,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1);
                return;
            }

            JiwaInstallationFolder = (string)regKey.GetValue("Path", "");
            regKey.Close();

            // Mutex name is AppId plus product name; WaitOne(0) returns at once, so a second
            // instance exits without showing anything.
            using (var mutex = new Mutex(false, Config.AppInfo.AppId + Config.AppInfo.Product))
            {
                if (!mutex.WaitOne(0, false))
                    return; //another app already running

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var currentDomain = AppDomain.CurrentDomain;
                // Attached before the form is created, so dependencies not found beside the
                // executable can be resolved from the installation folder.
                currentDomain.AssemblyResolve += LoadJiwa;

                // A normal close of the form breaks out; an exception from Application.Run is
                // logged and the loop creates a new FormMain.
                while (true)
                {
                    try
                    {
                        var mainForm = new FormMain();

                        Application.Run(mainForm);
                        break;
                    }
                    catch (Exception err)
                    {
                        var logger = Config.Logger.GetLogger(typeof(Application));
                        logger.Error("Unexpected application error occurred.", err);
                        logger.Info("Restarting....");
                    }
                }
            }
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Looks for "&lt;simple name&gt;.dll" first beside this executable, then in the
        /// installation folder; returning null leaves the runtime to report the load failure.
        /// </summary>
        private static Assembly LoadJiwa(object sender, ResolveEventArgs args)
        {
            string assemblyName = new AssemblyName(args.Name).Name + ".dll";

            var loc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string assemblyPath = Path.Combine(loc, assemblyName);

            if (!File.Exists(assemblyPath))
            {
                // try Jiwa installation folder
                assemblyPath = Path.Combine(JiwaInstallationFolder, assemblyName);
                if (!File.Exists(assemblyPath))
                    return null;
            }

            return Assembly.LoadFrom(assemblyPath);
        }
    }
}
