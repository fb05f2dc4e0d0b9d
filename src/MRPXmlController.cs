/*
 * Defines the send format for MRP data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the MRP target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// MRP送信用Xmlコントローラ
    /// </summary>
    class MRPXmlController : XmlControllerBase
    {
        /// <summary>
        /// MRP送信用Xmlコントローラ
        /// </summary>
        public MRPXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.MRP,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.MRPXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
