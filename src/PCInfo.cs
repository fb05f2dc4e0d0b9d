/*
 * Gathers facts about the PC into one string-to-string dictionary, which MakeXml merges into a
 * survey file. The constructor fills it in one pass: the processor name from WMI, the OS
 * architecture from the registry, installed memory summed over WMI memory modules, and the primary
 * screen size and desktop DPI. When asked, it also adds the number of displays and of HDR
 * displays. These counts come from a native DLL on 64-bit Windows 10 or later, and from the
 * WinForms screen list otherwise or when the native call throws.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CameraSurveyProgram
{
    internal class PCInfo
    {
        /// <summary>
        /// Every value is a string. OSArchitecture can be null or empty when the registry lacks
        /// that key or value, because its entry is still added.
        /// </summary>
        public  Dictionary<string, string> Dictionary { get; set; }

        public PCInfo( bool NeedScreenInfo )
        {
            Dictionary = new Dictionary<string, string>();
            var searcher = new ManagementClass( "Win32_Processor" );
            var instances = searcher.GetInstances();
            foreach ( ManagementObject item in instances )
            {
                // One "Processor" entry: a second processor instance, as on a two-socket machine,
                // replaces the first.
                Dictionary[ "Processor" ] = Convert.ToString( item["Name"] );
            }
            Dictionary.Add("OSArchitecture", OSArchitecture);
            Dictionary.Add( "MemoryMB", MemorySize );
            Dictionary.Add( "ScreenWidth", Convert.ToString( Screen.PrimaryScreen.Bounds.Width ) );
            Dictionary.Add( "ScreenHeight", Convert.ToString( Screen.PrimaryScreen.Bounds.Height ) );
            // A Graphics for the null window handle measures the desktop, so DpiX and DpiY are the
            // system DPI: for example, 96 at 100 percent scaling and 144 at 150 percent.
            using ( var g = System.Drawing.Graphics.FromHwnd( IntPtr.Zero ) )
            {
                Dictionary.Add( "ScreenXScale", Convert.ToString( g.DpiX ) );
                Dictionary.Add( "ScreenYScale", Convert.ToString( g.DpiY ) );
            }

            if ( NeedScreenInfo == true )
            {
                int total_screen_num = 0, hdr_screen_num = 0;
                ScreenInfo(ref total_screen_num, ref hdr_screen_num);
                Dictionary.Add( "TotalScreenNum", Convert.ToString( total_screen_num ) );
                Dictionary.Add("HDRScreenNum", Convert.ToString(hdr_screen_num));
            }
        }

        private string OSArchitecture
        {
            get
            {
                return RegistryAccessor.GetRegistryValue<string>(CommonStrings.REG_ENVIRONMENT, CommonStrings.REG_ARCHITECTURE, Registry.LocalMachine);
            }
        }

        private string MemorySize
        {
            get
            {
                var searcher = new ManagementClass( "Win32_PhysicalMemory" );
                var instances = searcher.GetInstances();
                ulong mem = 0;
                foreach ( ManagementObject item in instances )
                {
                    mem += Convert.ToUInt64( item["Capacity"] );
                }
                // Capacity is in bytes. Two 8 GiB modules give 17179869184, and dividing twice by
                // 1024 gives 16384. Integer division drops any part below one MiB.
                return Convert.ToString( mem / 1024 / 1024 );
            }
        }

        void ScreenInfo(ref int total, ref int hdr)
        {
            int screen_hdr = 0;
            int screen_num = 0;
            // CanHDRCheck runs outside the try, so only failures of the native call fall back to
            // the screen list.
            if (CanHDRCheck)
            {
                try
                {
                    var cspInfo = new Callcspidxgi();
                    cspInfo.getDispInfo(ref screen_num, ref screen_hdr);
                    total = screen_num;
                    hdr = screen_hdr;
                    return;
                }
                catch (Exception){}
            }
            // CspIDXGI.DLLの情報を取得できない場合
            total = Screen.AllScreens.Length;
            hdr = 0;
        }

        /// <summary>
        /// Takes the version of the last WMI operating system instance. For 10.0.19045 the major
        /// part is 10 and the check passes, while 6.3.9600 gives 6 and fails.
        /// </summary>
        private bool CanHDRCheck
        {
            get
            {
                if ( OSArchitecture != "AMD64" )
                {
                    return false;
                }
                var o_searcher = new ManagementClass( "Win32_OperatingSystem" );
                var o_instances = o_searcher.GetInstances();
                string version = "";
                foreach ( ManagementObject o_item in o_instances )
                {
                    version = Convert.ToString( o_item["Version"] );
                }
                System.Version osVer = new System.Version( version );
                if ( osVer.Major < 10 )
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The DLL is loaded at the first call, so a missing DLL or entry point surfaces as an
        /// exception inside ScreenInfo, where it is caught.
        /// </summary>
        private class Callcspidxgi
        {
            [DllImport( "CspIDXGI.dll", EntryPoint = "getDisplayInfo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl )]
            private static extern bool getDisplayInfo( ref int totalDispNum, ref int HdrDispNum );

            public bool getDispInfo( ref int totalDisplayNum, ref int HdrDisplayNum )
            {
                return getDisplayInfo( ref totalDisplayNum, ref HdrDisplayNum );
            }
        }
    }
}
