using System;
using System.Diagnostics;
using System.Threading;

namespace FLListServerChecker
{
    /// <summary>
    /// Polls every ten seconds for the crash-report process and, when it is found, ends both it and
    /// the server process so an outside supervisor can start the server again.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Main thread.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        static void Main(string[] args)
        {
            Console.Title = "FLServer Guard";
            Console.WriteLine("FLServer Guard started successfully and is ready to pwn Dr. Watson. -Jordan");
            while (true)
            {
                // Names are matched without the ".exe" extension, as ProcessName reports them.
                if (IsProcessOpen("dw15"))
                {
                    Console.WriteLine("Closing Error Report window and FLServer.exe");

                    Process drWatsonProcess = GetProcess("dw15");
                    Process flSrvProcess = GetProcess("FLServer");

                    // Ending the server makes it exit, which the outside supervisor relies on to
                    // restart it.
                    flSrvProcess?.Kill();
                    drWatsonProcess?.Kill();
                }

                // 10 seconds
                Thread.Sleep(10 * 1000);
            }
        }


        /// <summary>
        /// Check if a process is open.
        /// </summary>
        /// <param name="name">Name of process to look for.</param>
        /// <returns>Process is open.</returns>
        static bool IsProcessOpen(string name)
        {
            Process[] processlist = Process.GetProcesses();
            for (int i = 0; i < processlist.Length; i++) {
                Process process = processlist[i];
                // Equals is exact and case-sensitive, so a name that differs only in letter case
                // is not matched.
                if (process.ProcessName.Equals(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a process by using the name of it.
        /// </summary>
        /// <param name="name">Name of the process.</param>
        /// <returns>Process by name.</returns>
        static Process GetProcess(string name)
        {
            Process[] processlist = Process.GetProcesses();
            for (int i = 0; i < processlist.Length; i++)
            {
                Process process = processlist[i];
                if (process.ProcessName.Equals(name))
                {
                    return process;
                }
            }

            // Returned only when no running process has the given name.
            return null;
        }
    }
}
