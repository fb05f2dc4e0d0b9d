/*
 * Builds the identifying values sent with survey data: the caller's version, an OS version string
 * from WMI, the current local time with its offset, a locale made of language and country, and a
 * stored or newly made UUID. GetDataString joins them.
 */
using System;
using System.Globalization;
using System.Management;
using Microsoft.Win32;

namespace CameraSurveyProgram
{
    internal class PespRequiredInfo
    {
        public string Version { get; set; }
        public string OSVersion { get; set; }
        public string Date { get; set; }
        public string Locale { get; set; }
        public string ID { get; set; }

        public PespRequiredInfo( string version, string country )
        {
            Version   = version;
            OSVersion = GetOSVersion();
            var culture = new CultureInfo( "en-US" );
            culture.DateTimeFormat.Calendar = new GregorianCalendar();
            Date = DateTimeOffset.Now.ToString( CommonStrings.DATETIME_XMLDATA, culture );
            var lang = RegistryAccessor.GetRegistryValue<string>( CommonStrings.REG_CSP_KEYNAME, CommonStrings.LANG, Registry.LocalMachine );
            // With no language value in the registry, the locale is just an underscore followed by
            // the country.
            Locale = lang + "_" + country;

            // A stored UUID is reused; a new one is made only when none is found.
            var uuid = Uuid.GetUuid();
            if ( string.IsNullOrEmpty( uuid ) )
            {
                uuid = Uuid.MakeUuid();
            }
            ID = uuid;
        }

        private string GetOSVersion()
        {
            var searcher = new ManagementClass( "Win32_OperatingSystem" );
            var instances = searcher.GetInstances();
            var version = "";
            var servicePack1 = "";
            var servicePack2 = "";
            var lcid = "";
            foreach ( ManagementObject item in instances )
            {
                version = Convert.ToString( item["Version"] );
                servicePack1 = Convert.ToString( item["ServicePackMajorVersion"] );
                servicePack2 = Convert.ToString( item["ServicePackMinorVersion"] );
                lcid = Convert.ToString( item["OSLanguage"] );
            }
            // For version 10.0.19045 with service pack 0.0, the result is W.10.0.19045.0.0.0.
            return "W." + version + "." + servicePack1 + "." + servicePack2 + ".0";
        }

        public string GetDataString()
        {
            // The parts are joined with no separator between them.
            return Version + OSVersion + Date + Locale + ID;
        }
    }
}
