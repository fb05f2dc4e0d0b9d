/*
 * Declares the controllers that turn a command into a list of XmlTypeInfo items, each describing
 * one output file for MakeXml. EU3 and ITU2 auto add a second Camera item, which carries device
 * values but no PC facts or app version; the other controllers here add one item each. EU3 and
 * DPP4 take their name base from the caller, while the ITU2 controllers ignore the argument and
 * use fixed names.
 */
namespace CameraSurveyProgram
{
    internal class EU3XmlController: XmlControllerBase
    {
        public EU3XmlController( string appNameBase )
        {
            // EU3 and DPP4 items also ask for display counts, so their PC facts include
            // TotalScreenNum and HDRScreenNum.
            var item = new XmlTypeInfo
            {
                AppNameBase     = appNameBase,
                TargetTag       = TargetTag.EU3,
                NeedsPCInfo     = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion      = CSPXmlVersion.EU3XmlVersion
            };
            xmlTypeInfo.Add( item );

            // The Camera item shares the EU3 XML version; its DevID comes from the extracted
            // ModelID.
            item = new XmlTypeInfo
            {
                AppNameBase     = "Camera",
                TargetTag       = TargetTag.Camera,
                NeedsPCInfo     = false,
                NeedsScreenInfo = false,
                NeedsAppVersion = false,
                XmlVersion      = CSPXmlVersion.EU3XmlVersion
            };
            xmlTypeInfo.Add( item );
        }
    }

    internal class ITU2AutoXmlController : XmlControllerBase
    {
        public ITU2AutoXmlController( string appNameBase )
        {
            var item = new XmlTypeInfo
            {
                AppNameBase     = "Image Transfer Utility 2 AutoTransfer",
                TargetTag       = TargetTag.ITU2Auto,
                NeedsPCInfo     = true,
                NeedsScreenInfo = false,
                NeedsAppVersion = true,
                XmlVersion      = CSPXmlVersion.ITU2XmlVersion
            };
            xmlTypeInfo.Add( item );
            // Unlike the EU3 Camera item, this one is stamped with the ITU2 version.
            item = new XmlTypeInfo
            {
                AppNameBase     = "Camera",
                TargetTag       = TargetTag.Camera,
                NeedsPCInfo     = false,
                NeedsScreenInfo = false,
                NeedsAppVersion = false,
                XmlVersion      = CSPXmlVersion.ITU2XmlVersion
            };
            xmlTypeInfo.Add( item );
        }
    }

    internal class ITU2PairingXmlController : XmlControllerBase
    {
        public ITU2PairingXmlController( string appNameBase )
        {
            // Pairing and upload items need no PC facts, only the app version.
            var item = new XmlTypeInfo
            {
                AppNameBase     = "Image Transfer Utility 2 Pairing",
                TargetTag       = TargetTag.ITU2Pairing,
                NeedsPCInfo     = false,
                NeedsScreenInfo = false,
                NeedsAppVersion = true,
                XmlVersion      = CSPXmlVersion.ITU2XmlVersion
            };
            xmlTypeInfo.Add( item );
        }
    }

    internal class ITU2UploadXmlController: XmlControllerBase
    {
        public ITU2UploadXmlController( string appNameBase )
        {
            var item = new XmlTypeInfo
            {
                AppNameBase     = "Image Transfer Utility 2 Upload",
                TargetTag       = TargetTag.ITU2Upload,
                NeedsPCInfo     = false,
                NeedsScreenInfo = false,
                NeedsAppVersion = true,
                XmlVersion      = CSPXmlVersion.ITU2XmlVersion
            };
            xmlTypeInfo.Add( item );
        }
    }

    internal class DPP4XmlController : XmlControllerBase
    {
        public DPP4XmlController( string appNameBase )
        {
            // DPP4 is the only single-item controller here that asks for PC facts and display
            // counts.
            var item = new XmlTypeInfo
            {
                AppNameBase     = appNameBase,
                TargetTag       = TargetTag.DPP4,
                NeedsPCInfo     = true,
                NeedsScreenInfo = true,
                NeedsAppVersion = true,
                XmlVersion      = CSPXmlVersion.DPP4XmlVersion
            };
            xmlTypeInfo.Add( item );
        }
    }
}
