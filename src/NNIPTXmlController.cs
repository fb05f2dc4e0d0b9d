/*
 * Defines the send format for NNIPT data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the NNIPT target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// NNIPT送信用Xmlコントローラ
    /// </summary>
    class NNIPTXmlController : XmlControllerBase
    {
        /// <summary>
        /// NNIPT送信用Xmlコントローラ
        /// </summary>
        public NNIPTXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.NNIPT,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.NNIPTXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
