/*
 * Defines the send format for PSE data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the PSE target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// PSE送信用Xmlコントローラ
    /// </summary>
    class PSEXmlController : XmlControllerBase
    {
        /// <summary>
        /// PSE送信用Xmlコントローラ
        /// </summary>
        public PSEXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.PSE,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.PSEXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
