/*
 * Lists the tag strings that name each survey target. MakeXml looks up the tag in conversionTable
 * to pick which element names to extract, and compares it with EU3 and Camera to decide where
 * DevID comes from. Each value here must match a conversionTable key exactly.
 */
namespace CameraSurveyProgram
{
    public static class TargetTag
    {
        public static readonly string EU3           = "EU3";
        public static readonly string EULauncher    = "EULauncher";
        public static readonly string ITU2Auto      = "ITU2Auto";
        public static readonly string ITU2Upload    = "ITU2Upload";
        public static readonly string ITU2Pairing   = "ITU2Pairing";
        public static readonly string DPP4          = "DPP4";
        public static readonly string EVU           = "EVU";
        public static readonly string EVP           = "EVP";
        public static readonly string XFU           = "XFU";
        public static readonly string CRD           = "CRD";
        public static readonly string CPA           = "CPA";
        public static readonly string PSE           = "PSE";
        public static readonly string NNUT          = "NNUT";
        public static readonly string NNIPT         = "NNIPT";
        public static readonly string MRP           = "MRP";
        public static readonly string MRV           = "MRV";
        public static readonly string DP3C          = "DP3C";
        /// <summary>
        /// Camera is not a command of its own; the EU3 and ITU2 auto controllers add it as a second
        /// item.
        /// </summary>
        public static readonly string Camera        = "Camera";
    }
}
