/*
 * Maps a command string from the caller to the controller that knows which files to build for it.
 * The chosen target's name is written to the log before the controller is constructed.
 */
namespace CameraSurveyProgram
{
    internal class XmlControllerFactory
    {
        public XmlControllerFactory()
        {

        }
        /// <summary>
        /// Matching is exact and case sensitive. The bare SendData command selects EU3, and every
        /// other command adds a suffix naming its target. An unknown command logs nothing and
        /// returns null, so callers must check the result before calling MakeXml.
        /// </summary>
        public XmlControllerBase Create( string command, string appNameBase )
        {
            XmlControllerBase controller = null;
            switch (command)
            {
                case "SendData":
                    Logging.WriteLog("    EU3");
                    // The same appNameBase goes to every controller; among the controllers defined
                    // here, only EU3 and DPP4 use it.
                    controller = new EU3XmlController(appNameBase); break;
                case "SendData_EULauncher":
                    Logging.WriteLog("    EULauncher");
                    controller = new EULauncherXmlController(appNameBase); break;
                case "SendData_Auto":
                    Logging.WriteLog("    ITU2Auto");
                    controller = new ITU2AutoXmlController(appNameBase); break;
                case "SendData_Upload":
                    Logging.WriteLog("    ITU2Upload");
                    controller = new ITU2UploadXmlController(appNameBase); break;
                case "SendData_Pairing":
                    Logging.WriteLog("    ITU2Pairing");
                    controller = new ITU2PairingXmlController(appNameBase); break;
                case "SendData_DPP4":
                    Logging.WriteLog("    DPP4");
                    controller = new DPP4XmlController(appNameBase); break;
                case "SendData_PSE":
                    Logging.WriteLog("    PSE");
                    controller = new PSEXmlController(appNameBase); break;
                case "SendData_NNUT":
                    Logging.WriteLog("    NNUT");
                    controller = new NNUTXmlController(appNameBase); break;
                case "SendData_NNIPT":
                    Logging.WriteLog("    NNIPT");
                    controller = new NNIPTXmlController(appNameBase); break;
                case "SendData_EVU":
                    Logging.WriteLog("    EVU");
                    controller = new EVUXmlController(appNameBase); break;
                case "SendData_EVP":
                    Logging.WriteLog("    EVP");
                    controller = new EVPXmlController(appNameBase); break;
                case "SendData_XFU":
                    Logging.WriteLog("    XFU");
                    controller = new XFUXmlController(appNameBase); break;
                case "SendData_CRD":
                    Logging.WriteLog("    CRD");
                    controller = new CRDXmlController(appNameBase); break;
                case "SendData_CPA":
                    Logging.WriteLog("    CPA");
                    controller = new CPAXmlController(appNameBase); break;
                case "SendData_MRP":
                    Logging.WriteLog("    MRP");
                    controller = new MRPXmlController(appNameBase); break;
                case "SendData_MRV":
                    Logging.WriteLog("    MRV");
                    controller = new MRVXmlController(appNameBase); break;
            }
            return controller;
        }
    }
}
