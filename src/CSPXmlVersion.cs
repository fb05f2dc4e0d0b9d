/*
 * Holds the XML version string that each survey target writes into its files. A controller's items
 * take one of these as XmlVersion, so EU3 and its Camera item share the EU3 value, and all ITU2
 * items share a single value.
 */
namespace CameraSurveyProgram
{
    public static class CSPXmlVersion
    {
        public static readonly string EU3XmlVersion = "15011";
        public static readonly string EULauncherXmlVersion = "15011";
        public static readonly string ITU2XmlVersion = "15021";
        public static readonly string DPP4XmlVersion = "15031";
        public static readonly string EVUXmlVersion = "15041";
        public static readonly string EVPXmlVersion = "15051";
        public static readonly string XFUXmlVersion = "15061";
        public static readonly string CRDXmlVersion = "15071";
        public static readonly string CPAXmlVersion = "15081";
        public static readonly string PSEXmlVersion = "15091";
        public static readonly string NNUTXmlVersion = "15101";
        public static readonly string NNIPTXmlVersion = "15111";
        public static readonly string MRPXmlVersion = "15112";
        public static readonly string MRVXmlVersion = "15113";
        public static readonly string DP3CXmlVersion = "15114";
    }
}
