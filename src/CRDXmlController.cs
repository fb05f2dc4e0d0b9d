/*
 * Defines the send format for CRD data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the CRD target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// CRD送信用Xmlコントローラ
    /// </summary>
    class CRDXmlController : XmlControllerBase
    {
        /// <summary>
        /// CRD送信用Xmlコントローラ
        /// </summary>
        public CRDXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.CRD,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.CRDXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
