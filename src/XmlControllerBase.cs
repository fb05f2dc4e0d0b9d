/*
 * Turns one input survey XML into output files, one for each item a derived controller registers
 * in xmlTypeInfo. MakeXml reads the app name and country once. For each item it narrows the shared
 * extractor to that item's tag and element list, then builds a merged dictionary of device ID, app
 * version, PC facts and extracted values. It passes this dictionary, the item and the country to
 * the serializer, which returns the written file name. Two static helpers work on raw files:
 * CopeWithBatteryName deletes a BatteryName element from files of one camera model, and GetAppName
 * reads the AppInfo name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;

namespace CameraSurveyProgram
{
    // 継承はするが処理をオーバーライドする必要はない
    internal class XmlControllerBase
    {
        /// <summary>
        /// Every item that MakeXml processes shares this serializer and extractor, so the extractor
        /// is reinitialized before each item.
        /// </summary>
        protected CSPXmlSerializer cspSerializer;
        protected DataExtractor dataExtractor;
        /// <summary>
        /// Filled by the derived constructors. MakeXml walks it in order, so the order of items is
        /// the order of the returned file names.
        /// </summary>
        protected List<XmlTypeInfo> xmlTypeInfo;
        /// <summary>
        /// Keys must equal the TargetTag strings, because MakeXml indexes this table with an item's
        /// tag and an absent tag throws KeyNotFoundException. The arrays it points to are static,
        /// so they are set before this instance initializer reads them.
        /// </summary>
        public  Dictionary<string, string[]> conversionTable = new Dictionary<string, string[]>()
        {
            { "EU3"     , EU3CompatibleList},
            { "EULauncher", EULauncherCompatibleList },
            { "Camera", CameraCompatibleList },
            { "ITU2Auto", Itu2autoCompatibleList },
            { "ITU2Upload", Itu2uploadCompatibleList },
            { "ITU2Pairing", Itu2pairingCompatibleList },
            { "DPP4", Dpp4CompatibleList },
            { "PSE", PseCompatibleList },
            { "NNUT", NnutCompatibleList },
            { "NNIPT", NniptCompatibleList },
            { "EVU", EvuCompatibleList },
            { "EVP", EvpCompatibleList },
            { "XFU", XfuCompatibleList },
            { "CRD", CrdCompatibleList },
            { "CPA", CpaCompatibleList },
            { "MRP", MrpCompatibleList },
            { "MRV", MrvCompatibleList },
            { "DP3C", Dp3cCompatibleList }
        };

        /// <summary>
        /// Targets with nothing to extract by name get a one-element array holding an empty string,
        /// not an empty array.
        /// </summary>
        protected static string[] Dpp4CompatibleList = new[]{ string.Empty };
        protected static string[] PseCompatibleList = new[]{ string.Empty };
        protected static string[] NnutCompatibleList = new[]{ string.Empty };
        protected static string[] NniptCompatibleList = new[]{ string.Empty };
        protected static string[] EvuCompatibleList = new[]{ string.Empty };
        protected static string[] EvpCompatibleList = new[]{ string.Empty };
        protected static string[] XfuCompatibleList = new[]{ string.Empty };
        protected static string[] CrdCompatibleList = new[]{ string.Empty };
        protected static string[] CpaCompatibleList = new[]{ string.Empty };
        protected static string[] MrpCompatibleList = new[]{ string.Empty };
        protected static string[] MrvCompatibleList = new[]{ string.Empty };
        protected static string[] Dp3cCompatibleList = new[]{ string.Empty };
        protected static string[] EULauncherCompatibleList = new[]{ string.Empty };
        /// <summary>
        /// ModelID from this list also becomes the Camera item's DevID in MakeXml.
        /// </summary>
        protected static string[] CameraCompatibleList = new[]
            {
                "ModelName",
                "ModelID",
                "UUID",
                "SerialNumber",
                "FWVersion",
                "LensName",
                "BatteryQuality",
                "BatteryName",
                "LensHistory1Name",
                "LensHistory1SerialNo",
                "LensHistory2Name",
                "LensHistory2SerialNo",
                "LensHistory3Name",
                "LensHistory3SerialNo",
                "LensHistory4Name",
                "LensHistory4SerialNo",
                "LensHistory5Name",
                "LensHistory5SerialNo",
                "StrobeHistory1ModelID",
                "StrobeHistory2ModelID",
                "StrobeHistory3ModelID",
                "ErrorHistory1ErrorID",
                "ErrorHistory1LensID",
                "ErrorHistory2ErrorID",
                "ErrorHistory2LensID",
                "ErrorHistory3ErrorID",
                "ErrorHistory3LensID",
                "ErrorHistory4ErrorID",
                "ErrorHistory4LensID",
                "ErrorHistory5ErrorID",
                "ErrorHistory5LensID",
                "ErrorHistory6ErrorID",
                "ErrorHistory6LensID",
                "ErrorHistory7ErrorID",
                "ErrorHistory7LensID",
                "ErrorHistory8ErrorID",
                "ErrorHistory8LensID",
                "ShutterCounter",
                "ReleaseCounter"
            };
        protected static string[] EU3CompatibleList =
        {
            "ConnectionType", "AppUpdateCheck", "AppSettingLaunchBehavior", "AppSettingSaveFolder", "AppSettingSaveFileName", "AppSettingRemoteRotateImage", "AppSettingRemoteLvSync", "AppSettingRemoteLvStartTftOn",
            "AppSettingLinkedAppName", "CamSetPictureStyleRegister", "CamSetDateSetting", "CamSetUserSetting", "CamSetLensDataRegister", "CamSetFirmUpdate",
            "CamSetIPTCSetting", "CamSetWFTCaptionSetting", "CamSetBGMSetting", "CamSetCustomWBSetting",
            "AutoImportJPGNum", "AutoImportRAWNum", "AutoImportMOVNum", "AutoImportStart", "AutoImportSetting", "AutoImportGPSLog",
            "SelImportJPGNum", "SelImportRAWNum", "SelImportMOVNum", "SelImportStart", "SelImportSettingSort", "SelImportDispInfo", "SelImportDispList", "SelImportInvertSelectCheck", "SelImportSelectImageFilter", "SelImportDateFilter", "SelImportDeleteImages", "SelImportImageScaling", "SelImportCardFormat",
            "DirectImportJPGNum", "DirectImportRAWNum", "DirectImportMOVNum",
            "ImageNumCurrentMedia",
            "RemoteShootingLaunch", "RemoteShootingSavedNum",
            "RemoteDppMode",
            "RemoteRecodingNum", "RemoteSaveTo", "RemoteImageQualitySetting", "RemoteAEModeSetting", "RemoteWBModeSetting", "RemotePictureStyle",
            "RemoteMovieOnOff", "RemotePCIntervalTimer", "RemoteCameraIntervalTimer", "RemoteWBShift", "RemoteHDRSetting", "RemoteBulbTimer", "RemoteFocusBracket", "RemoteAFMFSelect", "RemoteStorobeSetting", "RemoteStorobePopup", "RemoteLiveViewSetting", "RemotePictureStyleEditor", "RemoteMovieTransfer",
            "LvDisplay", "LvClickWBFlag", "LvFocusStart", "LvMFControl", "LvOverlayDisp", "LvGridDisp", "LvGuideDisp", "LvRotate", "LvLevelDisp", "LvZoomDisp",
            "PowerZoomControl"
        };

        protected static string[] Itu2autoCompatibleList =
        {
            "AutoTransferJPGNum", "AutoTransferRAWNum", "AutoTransferMOVNum", "AutoTransferTime",
            "ExitStatus"
        };
        protected static string[] Itu2pairingCompatibleList =
        {
            "PairingPageNum", "PairingPageResult", "GuidePageButtonState", "PrivateNetworkNum", "PublicNetworkNum", "DomainNetworkNum", "PrivateNetworkDiscoveryStatus", "PublicNetworkDiscoveryStatus", "DomainNetworkDiscoveryStatus"
        };
        protected static string[] Itu2uploadCompatibleList =
        {
            "ModelName", "SerialNumber", "UploadJPGNum", "UploadRAWNum", "UploadMOVNum", "UploadTime", "ImageReduction", "UploadJPGState", "UploadRAWState", "UploadMOVState", "UploadResizeState", "UploadRatingState0", "UploadRatingState1", "UploadRatingState2", "UploadRatingState3", "UploadRatingState4", "UploadRatingState5"
        };

        /// <summary>
        /// Markers for plain text search in the raw file. The attributed BatteryName form has no
        /// closing bracket, so it matches that opening tag whatever follows the attribute. The
        /// attributed ModelID form must match exactly.
        /// </summary>
        private static readonly string BATTERY_NAME = "<BatteryName>";
        private static readonly string BATTERY_NAME_ATT = "<BatteryName Type=\"Camera\"";
        private static readonly string _BATTERY_NAME = "</BatteryName>";
        private static readonly string MODEL_ID = "<ModelID>";
        private static readonly string MODEL_ID_ATT = "<ModelID Type=\"Camera\">";
        private static readonly string _MODEL_ID = "</ModelID>";

        /// <summary>
        /// Derived constructors run after this one, so xmlTypeInfo already exists when they add
        /// their items.
        /// </summary>
        public XmlControllerBase()
        {
            cspSerializer  = new CSPXmlSerializer();
            dataExtractor  = new DataExtractor();
            xmlTypeInfo    = new List<XmlTypeInfo>();
        }

        public List<string> MakeXml( string xmlPath )
        {
            List<string> outputFileList = new List<string>();
            // Spaces are removed before the lookup, so a name such as Image Transfer Utility 2
            // Upload is looked up as ImageTransferUtility2Upload.
            string country = CountryInfo.getCountry( GetAppName( xmlPath ).Replace( " ", "" ) );

            foreach ( var item in xmlTypeInfo )
            {
                dataExtractor.Initialize( item.TargetTag, conversionTable[item.TargetTag] );
                var extractedData = dataExtractor.Extract( xmlPath );
                var mergedData = new Dictionary<string, string>();
                if ( item.TargetTag == TargetTag.EU3 )
                {
                    mergedData.Add( "DevID", item.AppNameBase );
                }
                else if ( item.TargetTag == TargetTag.Camera && extractedData != null && extractedData.ContainsKey( "ModelID" ) )
                {
                    // Without a ModelID the item has no DevID. With no camera values at all its
                    // data stays empty, and MakeFile writes no file for it.
                    mergedData.Add( "DevID", extractedData["ModelID"] );
                }
                // AppVersion is read from the extractor after Extract has run for this item.
                if ( item.NeedsAppVersion )
                {
                    mergedData.Add( "AppVersion", dataExtractor.AppVersion );
                }
                // Dictionary.Add throws on a repeated key. An extracted element named like a PC
                // fact, DevID or AppVersion would therefore make MakeXml throw an
                // ArgumentException.
                if ( item.NeedsPCInfo )
                {
                    var pcInfo = new PCInfo( item.NeedsScreenInfo );
                    pcInfo.Dictionary.ToList().ForEach(x =>
                    { mergedData.Add( x.Key, x.Value ); } );
                }
                if ( extractedData != null )
                {
                    extractedData.ToList().ForEach( x => { mergedData.Add( x.Key, x.Value ); } );
                }
                // An empty or null name means no file was written for this item, so the item is
                // left out of the list.
                string xmlName = cspSerializer.MakeFile( item, mergedData, country );
                if ( !string.IsNullOrEmpty( xmlName ) )
                {
                    outputFileList.Add( xmlName );
                    if ( CSPController.IsTestMode )
                    {
                        var dir = Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory );
                        var datetime = CSPController.Datetime.ToString( CommonStrings.DATETIME_FILENAME, CSPController.CultureInfo );
                        // File.Copy throws if the CSPLog folder does not exist or the name is
                        // already taken. The millisecond timestamp, set afresh for each command, keeps names apart.
                        string fileName = dir + @"\CSPLog\" + item.TargetTag + "_" + datetime + ".xml";
                        File.Copy( xmlName, fileName );
                    }
                }
            }
            return outputFileList;
        }

        /// <summary>
        /// Reads the whole file as text. Only when checkModel finds the fixed model ID does it
        /// remove everything from the first BatteryName opening tag through the end of the first
        /// closing tag, then write the rest back as UTF-8. For
        /// &lt;A&gt;&lt;BatteryName&gt;X&lt;/BatteryName&gt;&lt;/A&gt;, sIndex is 3 and eIndex is
        /// 17 plus 14, so 28 characters go and &lt;A&gt;&lt;/A&gt; remains. Returns false when the
        /// model matches but the tags are absent. Returns true otherwise, including when the model
        /// does not match and the file is left untouched.
        /// </summary>
        public static bool CopeWithBatteryName( string xmlPath )
        {
            string strBuffer;
            using ( var fs = new FileStream( xmlPath, FileMode.Open ) )
            {
                var oBReader = new BinaryReader( fs );
                // ReadChars asks for as many characters as the file has bytes. With multibyte
                // UTF-8 it returns fewer, stopping at end of file.
                strBuffer = new string( oBReader.ReadChars( ( int )fs.Length ) );
            }
            if ( checkModel( strBuffer ) )
            {
                Logging.WriteLog( "    cope with BatteryName" );
                if ( !strBuffer.Contains( _BATTERY_NAME ) )
                {
                    return false;
                }

                string s_tag;
                // When both forms occur, the plain opening tag is used.
                if ( strBuffer.Contains( BATTERY_NAME ) )
                {
                    s_tag = BATTERY_NAME;
                }
                else if ( strBuffer.Contains( BATTERY_NAME_ATT ) )
                {
                    s_tag = BATTERY_NAME_ATT;
                }
                else
                {
                    return false;
                }

                int sIndex = strBuffer.IndexOf( s_tag );
                int eIndex = strBuffer.IndexOf( _BATTERY_NAME ) + _BATTERY_NAME.Length;
                if ( sIndex == -1 || eIndex == -1 )
                {
                    return false;
                }
                int length = ( eIndex - sIndex );

                var strChanged = strBuffer.Remove( sIndex, length );
                Logging.WriteLog( "    remove BatteryName" );
                byte[] bytes = Encoding.UTF8.GetBytes( strChanged );

                // FileMode.Create truncates the original before the shortened text is written.
                using ( var fs = new FileStream( xmlPath, FileMode.Create ) )
                {
                    fs.Write( bytes, 0, bytes.Length );
                }

                if ( CSPController.IsTestMode )
                {
                    var dir = Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory );
                    var datetime = CSPController.Datetime.ToString( CommonStrings.DATETIME_FILENAME, CSPController.CultureInfo );
                    string fileName = dir + @"\CSPLog\" + "receive_fix" + "_" + datetime + ".xml";
                    File.Copy( xmlPath, fileName );
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the text between the first ModelID opening tag, trying the plain form first, and
        /// the first closing tag. It compares that text as a string with one fixed ID, so any other
        /// content, including spaces around the ID, gives false.
        /// </summary>
        private static bool checkModel( string xmlData )
        {
            if ( !xmlData.Contains( _MODEL_ID ) )
            {
                return false;
            }

            string s_tag;
            if ( xmlData.Contains( MODEL_ID ) )
            {
                s_tag = MODEL_ID;
            }
            else if ( xmlData.Contains( MODEL_ID_ATT ) )
            {
                s_tag = MODEL_ID_ATT;
            }
            else
            {
                return false;
            }

            int sIndex = xmlData.IndexOf( s_tag ) + s_tag.Length;
            int length = xmlData.IndexOf( _MODEL_ID ) - sIndex;

            string modelID = xmlData.Substring( sIndex, length );
            if ( "80000350" == modelID )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the whole document and returns the Name attribute of the first AppInfo under the
        /// CameraSurveyProgram root. If that element or attribute is missing, the following access
        /// throws a NullReferenceException.
        /// </summary>
        public static string GetAppName( string xmlPath )
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load( xmlPath );
            XmlNodeList xmlNodeList = xmlDoc.SelectNodes( "/CameraSurveyProgram/AppInfo" );
            return xmlNodeList[0].Attributes["Name"].InnerXml;
        }
    }
}
