/*
 * Maps each application mode string to a signed number and answers questions about modes and mode
 * lists from that table. A positive number marks a send mode and a negative one marks a setting
 * mode, so isSendMode, isSettingMode and the PESP list check all read the sign of the same table
 * entry. The error-log and camera-setting modes are positive but are singled out by plain string
 * comparison. The PESP check excludes those two, while the two dedicated list checks look only for
 * them. Methods that index the table require a known mode string.
 */
using System;
using System.Collections.Generic;

namespace CameraSurveyProgram
{
    /// <summary>
    /// アプリケーションモード
    /// </summary>
    public static class AppMode
    {
        /// <summary>
        /// Every constant here is also a key of AppModeDictionary below; a new mode needs an entry
        /// there too, or the lookups that use the indexer throw KeyNotFoundException for it.
        /// </summary>
        public const string EU3 = "SendData";
        public const string EULauncher = "SendData_EULauncher";
        public const string ChangeAgree = "ChangeAgreementStatus";
        public const string ConfirmAgree = "ConfirmAgreementStatus";
        public const string ITU2Auto = "SendData_Auto";
        public const string ITU2Upload = "SendData_Upload";
        public const string ITU2Pairing = "SendData_Pairing";
        public const string DPP4 = "SendData_DPP4";
        public const string EVU = "SendData_EVU";
        public const string EVP = "SendData_EVP";
        public const string XFU = "SendData_XFU";
        public const string CRD = "SendData_CRD";
        public const string CPA = "SendData_CPA";
        public const string PSE = "SendData_PSE";
        public const string NNUT = "SendData_NNUT";
        public const string NNIPT = "SendData_NNIPT";
        public const string MRP = "SendData_MRP";
        public const string MRV = "SendData_MRV";
        public const string EU3_ErrLog = "SendErrLogData";
        public const string EU3_CIAO = "SendCameraSettingData";

        /// <summary>
        /// The numbers matter only through their sign: 1 to 18 are send modes, and -1 and -2 are
        /// setting modes. No entry is 0, so every known mode is exactly one of the two kinds.
        /// </summary>
        private static readonly Dictionary<string, int> AppModeDictionary = new Dictionary<string, int>() {
            { EU3, 1 },
            { EULauncher, 2 },
            { ITU2Auto, 3},
            { ITU2Upload, 4},
            { ITU2Pairing, 5},
            { DPP4, 6},
            { EU3_ErrLog, 7},
            { EVU, 8},
            { EVP, 9},
            { XFU, 10},
            { EU3_CIAO, 11},
            { CRD, 12},
            { CPA, 13},
            { PSE, 14},
            { NNUT, 15},
            { NNIPT, 16},
            { MRP, 17},
            { MRV, 18},
            { ChangeAgree, -1},
            { ConfirmAgree, -2},
        };

        /// <summary>
        /// 送信モードか判定
        /// </summary>
        /// <param name="appMode">アプリケーションモード</param>
        /// <returns>true:送信モード、false:設定モード</returns>
        public static bool isSendMode(string appMode) {
            // Example: "SendData_CPA" maps to 13, so the result is true; "ChangeAgreementStatus"
            // maps to -1, giving false. An unknown string throws here rather than returning false.
            int modeValue = AppModeDictionary[appMode];
            if (0 < modeValue) return true;
            else return false;
        }

        /// <summary>
        /// 設定モードか判定
        /// </summary>
        /// <param name="appMode">アプリケーションモード</param>
        /// <returns>true:設定モード、false:送信モード</returns>
        public static bool isSettingMode(string appMode) {
            if (AppModeDictionary[appMode] < 0) return true;
            else return false;
        }

        /// <summary>
        /// EULauncherのChangeAgreementStatusのモードか判定
        /// </summary>
        /// <param name="appMode">アプリケーションモード</param>
        /// <returns>true:ChangeAgreeモード、false:ChangeAgree以外のモード</returns>
        public static bool isChangeAgreement(string appMode)
        {
            if (appMode == ChangeAgree) return true;
            else return false;
        }

        /// <summary>
        /// EULauncherのChangeAgreementStatusのモードが存在しているか判定
        /// </summary>
        /// <param name="appModeList">アプリケーションモードリスト</param>
        /// <returns>true:ChangeAgreeモード、false:ChangeAgree以外のモード</returns>
        public static bool isContainChangeAgreement(List<string> appModeList)
        {
            // A null list answers false instead of throwing.
            if (appModeList != null && appModeList.Contains(ChangeAgree)) return true;
            else return false;
        }

        /// <summary>
        /// アプリケーションモードか判定
        /// </summary>
        /// <param name="appMode">アプリケーションモード</param>
        /// <returns>true:CSPのアプリケーションモード, false:EU3やITU2のアプリケーションモード</returns>
        public static bool isAppMode(string appMode) {
            // An unknown string is answered before the two checks, whose dictionary indexer throws.
            if (!AppModeDictionary.ContainsKey(appMode)) return false;
            if (isSendMode(appMode)) return true;
            if (isSettingMode(appMode)) return true;
            // Reached only for a known mode whose number is 0, which no current entry has.
            return false;
        }

        /// <summary>
        /// EU3のログ送信モードか判定
        /// </summary>
        /// <param name="appMode">アプリケーションモード</param>
        /// <returns>true:ログ送信モード, false:ログ送信モード以外</returns>
        public static bool isErrLogSendMode(string appMode) {
            if (appMode == EU3_ErrLog) return true;
            return false;
        }

        /// <summary>
        /// EU3のCIAO送信モードか判定
        /// </summary>
        /// <param name="appMode">アプリケーションモード</param>
        /// <returns>true:ログ送信モード, false:ログ送信モード以外</returns>
        public static bool isCameraSettingSendMode(string appMode)
        {
            if (appMode == EU3_CIAO) return true;
            return false;
        }

        /// <summary>
        /// modeリスト内にPESPログ送信モードが存在するかを判定
        /// </summary>
        /// <param name="appModeList">アプリケーションモードリスト</param>
        /// <returns>true:PESPログ送信モードが存在, false:ログ送信モード以外</returns>
        public static bool isContainPESPSendMode(List<string> appModeList)
        {
            // Precondition: the list is non-null and every entry is a known mode, since each one
            // goes through the dictionary indexer.
            foreach (string appMode in appModeList)
            {
                int modeValue = AppModeDictionary[appMode];
                // Example: for ["SendErrLogData", "SendData_CPA"] the first entry (7) is skipped
                // as the error-log mode and the second (13) returns true; for ["SendErrLogData",
                // "ChangeAgreementStatus"] the result is false because -1 is not positive.
                if (0 < modeValue && !isErrLogSendMode(appMode) && !isCameraSettingSendMode(appMode)) return true;
            }
            return false;
        }

        /// <summary>
        /// modeリスト内にPESP以外のログ送信モードが存在するかを判定
        /// </summary>
        /// <param name="appModeList">アプリケーションモードリスト</param>
        /// <returns>true:PESP以外ログ送信モードが存在, false:ログ送信モード以外</returns>
        public static bool isContainErrLogSendMode(List<string> appModeList)
        {
            foreach (string appMode in appModeList)
            {
                // Plain string comparison, so entries that are not modes at all are skipped
                // instead of throwing.
                if (isErrLogSendMode(appMode)) return true;
            }
            return false;
        }

        /// <summary>
        /// modeリスト内にCIAO送信モードが存在するかを判定
        /// </summary>
        /// <param name="appModeList">アプリケーションモードリスト</param>
        /// <returns>true:ログ送信モードが存在, false:ログ送信モード以外</returns>
        public static bool isContainCameraSettingSendMode(List<string> appModeList)
        {
            foreach (string appMode in appModeList)
            {
                if (isCameraSettingSendMode(appMode)) return true;
            }
            return false;
        }
    }
}
