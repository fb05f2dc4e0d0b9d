/*
 * Defines the send format for XFU data: the constructor registers a single XmlTypeInfo with the
 * caller's app name, the XFU target tag and XML version, and PC, screen and app version
 * information all requested.
 */
namespace CameraSurveyProgram
{
    /// <summary>
    /// XFU送信用Xmlコントローラ
    /// </summary>
    class XFUXmlController : XmlControllerBase
    {
        /// <summary>
        /// XFU送信用Xmlコントローラ
        /// </summary>
        public XFUXmlController(string appNameBase)
        {
            XmlTypeInfo typeInfo = new XmlTypeInfo()
            {
                AppNameBase = appNameBase,
                TargetTag = TargetTag.XFU,
                NeedsPCInfo = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion = CSPXmlVersion.XFUXmlVersion
            };
            xmlTypeInfo.Add(typeInfo);
        }
    }
}
