/*
 * These tests run the built checker as a separate dotnet process, read its standard output line by
 * line, and launch the FLServer and dw15 programs from the stubs folder. The first test checks
 * that a running FLServer is left alone when no dw15 is running. The second checks that each dw15
 * launch makes the checker print its closing message and end both programs. Each test kills every
 * process it started, in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FLListServerChecker.Tests
{
    /// <summary>
    /// Runs the guard as its user does, beside the stand-ins in stubs/.
    /// </summary>
    public class GuardTests
    {
        static Process Stub(string name)
        {
            // The relative part climbs four folders from the test output directory before entering
            // stubs.
            return Process.Start(Path.Combine(AppContext.BaseDirectory, "../../../../stubs", name));
        }

        static Process Guard()
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "FLListServerChecker.dll");
            // Standard output is redirected so that ReadLine can read the checker's messages.
            return Process.Start(new ProcessStartInfo("dotnet", new[] { dll }) { RedirectStandardOutput = true });
        }

        static string ReadLine(Process guard)
        {
            var line = guard.StandardOutput.ReadLineAsync();
            // A bounded wait fails the test instead of hanging when the checker prints nothing.
            // Result then returns without blocking.
            Assert.True(line.Wait(TimeSpan.FromSeconds(15)));
            return line.Result;
        }

        static void End(params Process[] processes)
        {
            foreach (Process process in processes)
            {
                // The null check is needed because the second test can pass a null server or
                // report.
                process?.Kill();
                process?.WaitForExit();
            }
        }

        [Fact]
        public void LeavesTheServerAloneWhileNoCrashReportRuns()
        {
            Process server = Stub("FLServer");
            Process guard = Guard();
            try
            {
                Assert.StartsWith("FLServer Guard started successfully", ReadLine(guard));
                // A false result means the server was still running after three seconds.
                Assert.False(server.WaitForExit(3000));
            }
            finally
            {
                End(guard, server);
            }
        }

        [Fact]
        public void EndsTheServerAndTheCrashReportOnEachCrash()
        {
            Process guard = Guard();
            Process server = null, report = null;
            try
            {
                // This discards the startup line, so the next read is the closing message.
                ReadLine(guard);
                for (int crash = 0; crash < 2; crash++)
                {
                    // The first crash report outlives a server that has already exited.
                    server = crash == 0 ? null : Stub("FLServer");
                    report = Stub("dw15");
                    Assert.Equal("Closing Error Report window and FLServer.exe", ReadLine(guard));
                    // With no server on the first crash, the ?? true lets the assertion pass.
                    Assert.True(server?.WaitForExit(5000) ?? true);
                    Assert.True(report.WaitForExit(5000));
                }
            }
            finally
            {
                End(guard, server, report);
            }
        }
    }
}
