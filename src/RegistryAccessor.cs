/*
 * Reads and writes single registry values under a given root key. A read returns the type's
 * default instead of throwing when the key or value is missing or has another type.
 */
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace CameraSurveyProgram
{
    public class RegistryAccessor
    {
        [SuppressMessage( "Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes",
       Justification = "This is the method 'RegistryKey.OpenSubKey' to be used." )]
        public static T GetRegistryValue<T>( string keyName, string valueName, RegistryKey regKey )
        {
            T result = default;
            using (RegistryKey key = regKey.OpenSubKey( keyName ))
            {
                if ( key != null )
                {
                    // An absent value yields string.Empty. A string read therefore gives null for
                    // a missing key but an empty string for a missing value, while an int read
                    // gives 0 for both.
                    object value = key.GetValue( valueName, string.Empty );
                    result = value is T ? ( T )value : default;
                }
            }
            return result;
        }

        [SuppressMessage( "Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes",
               Justification = "This is the method 'RegistryKey.SetValue' to be used." )]
        public static void SetRegistryValue<T>( string keyName, string valueName, RegistryKey regkey, T value )
        {
            // CreateSubKey opens the key, or creates it along with any missing parent keys.
            using (RegistryKey key = regkey.CreateSubKey( keyName ))
            {
                if ( key != null )
                {
                    key.SetValue( valueName, value );
                }
            }
        }
    }
}
