/*
 * Defines the send format for MRV data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the MRV target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// MRV送信用Xmlコントローラ
    /// </summary>
    class MRVXmlController : XmlControllerBase
    {
        /// <summary>
        /// MRV送信用Xmlコントローラ
        /// </summary>
        public MRVXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.MRV,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.MRVXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
