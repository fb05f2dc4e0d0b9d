/*
 * Defines the send format for EULauncher data: the constructor registers a single XmlTypeInfo with
 * the caller's app name, the EULauncher target tag and XML version, PC and app version
 * information, and screen information not requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// EULauncher送信用Xmlコントローラ
    /// </summary>
    class EULauncherXmlController : XmlControllerBase
    {
        /// <summary>
        /// EULauncher送信用Xmlコントローラ
        /// </summary>
        public EULauncherXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.EULauncher,
                NeedsPCInfo = true,
                NeedsScreenInfo = false,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.EULauncherXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
