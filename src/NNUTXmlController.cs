/*
 * Defines the send format for NNUT data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the NNUT target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// NNUT送信用Xmlコントローラ
    /// </summary>
    class NNUTXmlController : XmlControllerBase
    {
        /// <summary>
        /// NNUT送信用Xmlコントローラ
        /// </summary>
        public NNUTXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.NNUT,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.NNUTXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
