/*
 * Reads a single /nav:N argument, looks N up in the application's appSettings to get an executable
 * path, and either brings a running process with that executable's name to the front, maximized,
 * or starts the executable. A missing or malformed argument prints a usage banner built from the
 * assembly's attributes. Most failures print a message and wait for Enter, so the console stays
 * readable. Launch drives the flow and checks for a running instance before LaunchProcess runs, so
 * an open program is reused instead of duplicated.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MceLauncher
{
    class Program
    {
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private const int SW_SHOWMAXIMIZED = 3;
        /// <summary>
        /// The anchors make the whole argument match; group 1 captures an optional minus sign and
        /// digits, so "/nav:-2" yields "-2". The key is the captured text as written, so "/nav:07"
        /// looks up "07", not "7".
        /// </summary>
        private const string ArgumentPattern = "^/nav:(-{0,1}\\d+)$";

        static void Main(string[] args)
        {
            Launch(args);
        }
        private static void Launch(IEnumerable<string> args)
        {
            // Only the first argument is read; any others are ignored.
            string arg = args.FirstOrDefault();
            Match match;

            if(arg == null) {
                PrintUsageInfo();
                return;
            }

            match = Regex.Match(arg, ArgumentPattern);
            // A failed match is Match.Empty, which holds a single group, so this rejects an argument
            // that does not fit the pattern.
            if (match.Groups.Count != 2 ) {
                PrintUsageInfo();
                return;
            }

            string appsetKey = match.Groups[1].Value;
            // An ID with no entry in appSettings yields null.
            string exePath = ConfigurationManager.AppSettings[appsetKey];
            if(exePath == null) {
                Console.WriteLine("No path defined for {0}", appsetKey);
                Console.ReadLine();
                return;
            }
            else if(exePath.ToLower() == "nothing") {
                return;
            }

            string exeName;
            try {
                // Processes are found by file name without extension, so "C:\Apps\player.exe"
                // gives "player"; a path this call rejects is reported below.
                exeName = Path.GetFileNameWithoutExtension(exePath);
            }
            catch(Exception e) {
                Console.WriteLine("Invalid path defined for {0}: {1} ; {2}", appsetKey, exePath, e);
                Console.ReadLine();
                return;
            }

            // When a matching process is found, it is focused and nothing new is started.
            if(!BringProcessToForeground(exeName))
                LaunchProcess(exePath);
        }

        private static bool BringProcessToForeground(string processName)
        {
            Process[] running;
            try { 
                running = Process.GetProcessesByName(processName);
            }
            catch(Exception e) {
                Console.WriteLine("Cannot retrieve currently running processes, assuming launch is necessary... {0}", e);
                return false;
            }
            // When several processes share the name, only the first one returned is brought
            // forward.
            var firstRunning = running.FirstOrDefault();
            if(firstRunning == null)
                return false;

            var handle = firstRunning.MainWindowHandle;
            // The window is shown maximized first, which also restores a minimized one, before it
            // is made the foreground window. True is returned even when this block throws, so no
            // second copy is launched.
            try { 
                ShowWindow(handle, SW_SHOWMAXIMIZED); 
                SetForegroundWindow(handle);
            } catch(Exception e){
                Console.WriteLine("Error setting {0} to foreground window: {1}", processName, e);
                Console.ReadLine();
            }

            return true;
        }

        private static void LaunchProcess(string path)
        {
            // Disposing the Process object only releases this launcher's handle; the started
            // program keeps running.
            using (var p = new Process()){
                p.StartInfo = new ProcessStartInfo(path);
                try { 
                    p.Start();
                } catch(Exception e) {
                    Console.WriteLine("Cannot start process {0}: {1}", path, e);
                    Console.ReadLine();
                }
            }
        }

        private static void PrintUsageInfo()
        {
            Console.WriteLine("{1} {2}{0}{3}{0}{4}{0}{0}"
                             +"Usage: ehtray.exe /nav:X{0}"
                             +"Where X is the ID of the program as defined in ehtray.exe.config"
                             , Environment.NewLine
                             , Util.AssemblyProduct
                             , Util.AssemblyVersion
                             , Util.AssemblyDescription
                             , Util.AssemblyCopyright);
            Console.ReadLine();
        }
    }
    class Util
    {
        public static string AssemblyVersion {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
        public static string AssemblyDescription {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if(attributes.Length == 0)
                    return "";
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }
        public static string AssemblyProduct {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if(attributes.Length == 0)
                    return "";
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
        public static string AssemblyCopyright {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if(attributes.Length == 0)
                    return "";
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }     
    }
}
