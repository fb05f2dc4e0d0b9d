/*
 * Collects the shared constants that the program reads by name: registry key and value names,
 * server addresses with their test file names, file name formats, timestamp formats, keys for
 * error text and numeric error codes.
 */
namespace CameraSurveyProgram
{
    public static class CommonStrings
    {
        public static readonly string COUNTRY                       = "Country";
        /// <summary>
        /// Value name under REG_CSP_KEYNAME in the local machine hive; PespRequiredInfo joins this
        /// value with the country to build Locale.
        /// </summary>
        public static readonly string LANG                          = "SelectedCulture";

        public static readonly string PESP_SERVER_URL               = "https://survey-upload.example/pesp";
        public static readonly string PESP_TEST_SERVER_TEXT         = "CSP_PESP_URL.txt";
        public static readonly string RMDS_SERVER_URL               = "https://survey-download.example/rmds/ic/camerasurveyprogram/";
        public static readonly string RMDS_TEST_SERVER_TEXT         = "CSP_RMDS_URL.txt";

        public static readonly string AGREE_INDEX_FILE_NAME_FORMAT_AFTERKISA = "csp_{0}_agree_index_afterkisa.xml";
        public static readonly string AGREE_FILE_NAME_FORMATE       = "{0}__{1}__ANY";

        /// <summary>
        /// The agree history key below is a subkey of this one, so both sit under the same root.
        /// </summary>
        public static readonly string REG_CSP_KEYNAME               = @"SOFTWARE\Selnevel_Inc_IC\CameraSurveyProgram";
        public static readonly string REG_CSP_AGREE_HISTORY         = @"SOFTWARE\Selnevel_Inc_IC\CameraSurveyProgram\AgreeHistory";
        /// <summary>
        /// PCInfo reads REG_ARCHITECTURE from this key in the local machine hive, and its HDR check
        /// goes ahead only when the value is AMD64.
        /// </summary>
        public static readonly string REG_ENVIRONMENT               = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
        public static readonly string REG_ARCHITECTURE              = "PROCESSOR_ARCHITECTURE";

        /// <summary>
        /// Used for test mode copy names; the fff milliseconds keep two copies made within the same
        /// second apart.
        /// </summary>
        public static readonly string DATETIME_FILENAME             = "yyyyMMdd_HHmmss_fff";
        /// <summary>
        /// The zzz part adds the UTC offset with a colon, such as +09:00. PespRequiredInfo formats
        /// with an en-US Gregorian culture, so the digits and year do not follow the user's
        /// settings.
        /// </summary>
        public static readonly string DATETIME_XMLDATA              = "yyyy-MM-ddTHH:mm:sszzz";

        public static readonly string ERROR_MULTIPLE                = "Error_SetttingFailedBusy";
        public static readonly string ERROR_NETWORK                 = "Error_NetworkUnavailable";
        public static readonly string ERROR_UNKNOWN                 = "Error_Unknown";
        public static readonly string ERROR_TITLE                   = "Title_ErrorDialog";
        public static readonly string ERROR_NOTSUPPORTAREA          = "Error_NotSupportArea";
        public static readonly string LANGAGE_CODE                  = "Language_Code";

        /// <summary>
        /// Numeric error codes, each distinct, running from 1 to 6.
        /// </summary>
        public static readonly int ERROR_PARAM               = 1;
        public static readonly int ERROR_XML_PARSE           = 2;
        public static readonly int ERROR_AGREE_INDEX         = 3;
        public static readonly int ERROR_AGREE_VERSION       = 4;
        public static readonly int ERROR_AGREE_FORMAT        = 5;
        public static readonly int ERROR_AGREE_STRING        = 6;
    }
}
