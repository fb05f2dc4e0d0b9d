/*
 * Defines the send format for CPA data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the CPA target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// CPA送信用Xmlコントローラ
    /// </summary>
    class CPAXmlController : XmlControllerBase
    {
        /// <summary>
        /// CPA送信用Xmlコントローラ
        /// </summary>
        public CPAXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.CPA,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.CPAXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
