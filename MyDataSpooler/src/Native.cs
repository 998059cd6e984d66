using System;
using System.Runtime.InteropServices;

namespace com.bratanix
{
    // DLLs for console interoperability

    static class Native
    {
        // Console window visibility constants
        public const int SW_HIDE = 0;
        /// <summary>
        /// Passed to ShowWindow to make the hidden console visible again for usage output.
        /// </summary>
        public const int SW_SHOW = 5;


        /// <summary>
        /// Returns a zero handle when the process has no console attached.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow(); // Get a handle to the console window

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow); // Enable/Disable by setting show/hide commands
    }
}
