/*
 * Builds a single XML type description for the DP3C target from the given application name base,
 * with PC, screen and app-version info switched on, and adds it to the inherited xmlTypeInfo
 * collection.
 */
namespace CameraSurveyProgram
{
    class DP3CXmlController : XmlControllerBase
    {
        public DP3CXmlController(string appNameBase) 
        {
            #region <XmlTypeInfo>
            XmlTypeInfo typeInfo = new XmlTypeInfo 
            { 
                AppNameBase   = appNameBase,
                TargetTag     = TargetTag.DP3C,
                NeedsPCInfo   = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion    = CSPXmlVersion.DP3CXmlVersion
            };
            // The entry is added in the constructor, so it exists as soon as the controller is
            // created.
            xmlTypeInfo.Add(typeInfo);
            #endregion </XmlTypeInfo>
        }
    }
}
