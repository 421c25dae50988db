/*
 * Tells Windows through SetThreadExecutionState that the system is needed, so it does not sleep;
 * the restore call withdraws that request.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaRa.LineGene.Commons.IO
{
    /// <summary>
    /// Keeps Windows from sleeping while a run goes on. Off Windows it does nothing.
    /// </summary>
    public static class WinSysHelper
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static void DisableSystemSleep()
        {
            if (IsWindows)
            {
                // ES_CONTINUOUS keeps the request in force until it is changed, rather than
                // resetting the idle timer once.
                SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
            }
        }

        public static void RestoreSystemSleepState()
        {
            if (IsWindows)
            {
                // ES_CONTINUOUS alone clears the earlier system-required flag.
                SetThreadExecutionState(ES_CONTINUOUS);
            }
        }
    }
}
