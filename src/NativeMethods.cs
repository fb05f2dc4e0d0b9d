/*
 * Declares native entry points: window-style get and set from user32, and three log-server
 * functions from a native library that take Unicode strings and use cdecl. OpenLogServer returns
 * an IntPtr handle and takes a uint pointer, so callers need an unsafe context. SendLogServer and
 * CloseLogServer take such a handle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CameraSurveyProgram
{
    static class NativeMethods
    {
        [DllImport("user32.dll")]
        public extern static int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public extern static int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("IJPLMCOM.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public extern unsafe static IntPtr OpenLogServer(string url, string name, string pass, uint* version);

        [DllImport("IJPLMCOM.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public extern static bool SendLogServer(IntPtr plog, string fileName, UInt32 n);

        [DllImport("IJPLMCOM.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static bool CloseLogServer(IntPtr plog);
    }
}
