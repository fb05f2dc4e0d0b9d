/*
 * Looks up the country setting recorded in the local machine registry for a given application.
 * Each application's short name selects an ordered list of candidate locations, each a subkey path
 * paired with a value name. getCountry reads them in turn and stops at the first non-empty string.
 * Most lists fall back to the shared CameraSurveyProgram key, while the EU3 and ITU2 lists fall
 * back to a CCLInfo key of their own.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CameraSurveyProgram
{
    public class CountryInfo
    {
        /// <summary>
        /// Each array is a pair: index 0 is the subkey path under HKEY_LOCAL_MACHINE, and index 1
        /// is the value name read from it.
        /// </summary>
        private static readonly string[] EU3RegData1 = {
            "SOFTWARE\\Selnevel_Inc_IC\\EOS Utility Shared",
            "CountryForCSP"
        };
        private static readonly string[] ITU2RegData1 = {
            "SOFTWARE\\Selnevel_Inc_IC\\ImageTransferUtility2 Shared",
            "CountryForCSP"
        };
        private static readonly string[] DPP4RegData1 = {
            "SOFTWARE\\Selnevel_Inc_IC\\DPP4 Shared",
            "CountryForCSP"
        };
        private static readonly string[] PSERegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\Picture Style Editor Shared",
            "CountryForCSP"
        };
        private static readonly string[] NNUTRegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\NNUT Shared",
            "CountryForCSP"
        };
        private static readonly string[] NNIPTRegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\NNIPT Shared",
            "CountryForCSP"
        };
        private static readonly string[] MRPRegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\MREAL Platform Shared",
            "CountryForCSP"
        };
        private static readonly string[] MRVRegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\MREAL Visualizer Shared",
            "CountryForCSP"
        };
        private static readonly string[] EVURegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\VU Shared",
            "CountryForCSP"
        };
        private static readonly string[] EVPRegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\VP Shared",
            "CountryForCSP"
        };
        private static readonly string[] XFURegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\XU Shared",
            "CountryForCSP"
        };
        private static readonly string[] CRDRegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\CRD Shared",
            "CountryForCSP"
        };
        private static readonly string[] CPARegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\CPA Shared",
            "CountryForCSP"
        };
        /// <summary>
        /// The EU3 and ITU2 lists use these CCLInfo pairs as their second choice in place of
        /// CSPRegData.
        /// </summary>
        private static readonly string[] EU3RegData2 = {
            "SOFTWARE\\Selnevel_Inc_IC\\EOS Utility\\CCLInfo",
            "Country"
        };
        private static readonly string[] ITU2RegData2 = {
            "SOFTWARE\\Selnevel_Inc_IC\\ImageTransferUtility2\\CCLInfo",
            "Country"
        };
        /// <summary>
        /// Shared as the fallback pair of every list except EU3 and ITU2.
        /// </summary>
        private static readonly string[] CSPRegData = {
            "SOFTWARE\\Selnevel_Inc_IC\\CameraSurveyProgram",
            "Country"
        };

        /// <summary>
        /// Order matters: getCountry tries the first pair and reads the second only when the first
        /// gives a null or empty string.
        /// </summary>
        private static readonly List<string[]> EU3RegDataList = new List<string[]>()
        {
            EU3RegData1,
            EU3RegData2
        };

        private static readonly List<string[]> ITU2RegDataList = new List<string[]>()
        {
            ITU2RegData1,
            ITU2RegData2
        };

        private static readonly List<string[]> DPP4RegDataList = new List<string[]>()
        {
            DPP4RegData1,
            CSPRegData
        };

        private static readonly List<string[]> PSERegDataList = new List<string[]>()
        {
            PSERegData,
            CSPRegData
        };

        private static readonly List<string[]> NNUTRegDataList = new List<string[]>()
        {
            NNUTRegData,
            CSPRegData
        };

        private static readonly List<string[]> NNIPTRegDataList = new List<string[]>()
        {
            NNIPTRegData,
            CSPRegData
        };

        private static readonly List<string[]> EVURegDataList = new List<string[]>()
        {
            EVURegData,
            CSPRegData
        };

        private static readonly List<string[]> EVPRegDataList = new List<string[]>()
        {
            EVPRegData,
            CSPRegData
        };

        private static readonly List<string[]> XFURegDataList = new List<string[]>()
        {
            XFURegData,
            CSPRegData
        };

        private static readonly List<string[]> CRDRegDataList = new List<string[]>()
        {
            CRDRegData,
            CSPRegData
        };

        private static readonly List<string[]> CPARegDataList = new List<string[]>()
        {
            CPARegData,
            CSPRegData
        };

        private static readonly List<string[]> MRPRegDataList = new List<string[]>()
        {
            MRPRegData,
            CSPRegData
        };

        private static readonly List<string[]> MRVRegDataList = new List<string[]>()
        {
            MRVRegData,
            CSPRegData
        };
        
        /// <summary>
        /// Keys are the short application names accepted by getCountry; a name missing from this
        /// table makes the indexer in getCountry throw KeyNotFoundException. Example:
        /// "DigitalPhotoProfessional4" tries the DPP4 Shared key's CountryForCSP value, then the
        /// CameraSurveyProgram key's Country value.
        /// </summary>
        private static readonly Dictionary<string, List<string[]>> RegDataDictionary = new Dictionary<string, List<string[]>>()
        {
            { "EOSUtility3", EU3RegDataList },
            { "ImageTransferUtility2", ITU2RegDataList },
            { "DigitalPhotoProfessional4", DPP4RegDataList },
            { "PictureStyleEditor", PSERegDataList },
            { "NeuralnetworkUpscalingTool", NNUTRegDataList },
            { "NeuralnetworkImageProcessingTool", NNIPTRegDataList },
            { "EOSVRUtility", EVURegDataList },
            { "EOSVRPlugin", EVPRegDataList },
            { "XFUtility3", XFURegDataList },
            { "CinemaRAWDevelopment", CRDRegDataList },
            { "CVMetadataPluginforAfterEffects", CPARegDataList },
            { "MREALPlatform", MRPRegDataList },
            { "MREALVisualizer", MRVRegDataList },
        };

        /// <summary>
        /// 国を返すメソッド
        /// </summary>
        /// <param name="shortAppName">AppName</param>
        /// <returns>国名</returns>
        public static string getCountry(string shortAppName)
        {
            List<string[]> regDataList = RegDataDictionary[shortAppName];

            // レジストリの下位フォルダの値
            string registoryValue = string.Empty;

            // regDataListがNULLの時は例外発生するがここでは考慮しない。

            // 仕様が修正されて1.0.9.0では2フォルダから取得するように見直されより現在使われているフォルダのCCLInfoを参照するようにする。
            // 従って配列の0番を参照して値が取れなかった場合は1番を取れるまで参照して行くように実装するとどちらとでも取れるようになる。

            foreach (string[] regData in regDataList)
            {
                // Reads from HKEY_LOCAL_MACHINE through RegistryAccessor, passing the subkey and
                // value name of the current pair.
                registoryValue = RegistryAccessor.GetRegistryValue<string>(
                    keyName: regData[0],// サブキー文字列
                    valueName: regData[1], // 引数キー
                    regKey: Microsoft.Win32.Registry.LocalMachine
                );
                // A null or empty result moves on to the next pair; any other string ends the
                // search.
                if (String.IsNullOrEmpty(registoryValue))
                    continue;
                else break;
            }
            // When no pair yields a value, this holds whatever the last read returned, so callers
            // see null or an empty string.
            return registoryValue;
        }
    }
}
