/*
 * Thin wrapper over the native log server calls: open a connection to a URL, send files through
 * the returned handle, then close it. Each open passes a stack buffer of 256 unsigned integers as
 * the response argument, and that buffer is not read afterwards.
 */
using System;

namespace CameraSurveyProgram
{
    public class IJPLMCOM {
        public IJPLMCOM() { }
        /// <summary>
        /// This constructor sends a single file as item count 1. The handle is closed whatever the
        /// send reports.
        /// </summary>
        public IJPLMCOM(string url, string fileName) {
            unsafe {
                uint* pResponse = stackalloc uint[256];
                IntPtr plog = NativeMethods.OpenLogServer(url, null, null, pResponse);
                //LogServerにログファイル送信
                NativeMethods.SendLogServer(plog, fileName, 1);
                NativeMethods.CloseLogServer(plog);
            }
        }
        unsafe public IntPtr OpenServer(string url)
        {
            uint* pResponse = stackalloc uint[256];
            return NativeMethods.OpenLogServer(url, null, null, pResponse);
        }
        public bool SendServer(IntPtr plog, string fileName, int count)
        {
            // The int count is passed on as an unsigned value.
            return NativeMethods.SendLogServer(plog, fileName, (uint)count);
        }

        public void CloseServer(IntPtr plog)
        {
            NativeMethods.CloseLogServer(plog);
        }
    }
}
