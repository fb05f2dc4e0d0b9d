/*
 * Defines the send format for EVP data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the EVP target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// EVP送信用Xmlコントローラ
    /// </summary>
    class EVPXmlController : XmlControllerBase
    {
        /// <summary>
        /// EVP送信用Xmlコントローラ
        /// </summary>
        public EVPXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.EVP,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.EVPXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
