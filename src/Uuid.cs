/*
 * Keeps an identifier in the current user's registry as the UUID value under
 * CommonStrings.REG_CSP_KEYNAME. MakeUuid creates a new GUID, uppercases it with a fixed culture
 * and wraps it in braces, giving a 38-character string. It then stores that string, replacing any
 * earlier value.
 */
using System;
using Microsoft.Win32;

namespace CameraSurveyProgram
{
    public class Uuid
    {

        //UUIDをレジストリから取得し返す
        public static string GetUuid()
        {
            return RegistryAccessor.GetRegistryValue<string>(CommonStrings.REG_CSP_KEYNAME, "UUID", Microsoft.Win32.Registry.CurrentUser);
        }

        //UUIDをレジストリに登録
        public static void SetUuid(string uuid)
        {
            RegistryAccessor.SetRegistryValue<string>(CommonStrings.REG_CSP_KEYNAME, "UUID", Microsoft.Win32.Registry.CurrentUser, uuid);
        }

        //------------- UUIDを作成してレジストリに登録
        public static string MakeUuid()
        {
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US", false);
            string ret = "{" + System.Guid.NewGuid().ToString().ToUpper(ci) + "}";
            SetUuid(ret);

            return ret;
        }
    }
}
