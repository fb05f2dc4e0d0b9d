/*
 * Defines the send format for EVU data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the EVU target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// EVU送信用Xmlコントローラ
    /// </summary>
    class EVUXmlController : XmlControllerBase
    {
        /// <summary>
        /// EVU送信用Xmlコントローラ
        /// </summary>
        public EVUXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.EVU,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.EVUXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
