/*
 * Takes commands and received files from the command line, stages each file in a temp folder for
 * its kind, and sends it once the consent and country checks pass. Files left from earlier runs
 * are retried afterwards. The constructor must run before Start, because it sets the shared
 * culture, the Datetime timestamp used in file names and the test-mode logging. Start pairs each
 * command with the path at the same index and moves the file with MoveXmlFile, MoveErrLogFile or
 * MoveCameraSettingFile. It then hands the moved path to Execute, ExecuteErrLogSend or
 * ExecuteCameraSettingSend. If another instance is running, the program relaunches itself through
 * cmd after a delay with a higher restart count; once that count passes MAX_RESTART it only stages
 * files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace CameraSurveyProgram
{
    internal class CSPController
    {
        /// <summary>
        /// Set only by the constructor when the marker file exists; Execute then also copies each
        /// received XML into the desktop log folder.
        /// </summary>
        public static bool IsTestMode = false;

        /// <summary>
        /// Shared timestamp for log and temp file names; Start and resend refresh it before each
        /// file, so MoveXmlFile and Execute use the current time.
        /// </summary>
        public static DateTimeOffset Datetime;

        /// <summary>
        /// Start treats a restart count above this as exhausted: counts 0 to 5 still allow a
        /// relaunch, and count 6 only stages files.
        /// </summary>
        public static int MAX_RESTART = 5;

        /// <summary>
        /// A fixed en-US culture with a Gregorian calendar, so DATETIME_FILENAME gives the same
        /// digits whatever the regional settings; it is assigned in the constructor, so Start needs
        /// an instance built first.
        /// </summary>
        public static System.Globalization.CultureInfo CultureInfo;

        public CSPController()
        {
            CultureInfo = new System.Globalization.CultureInfo("en-US");
            CultureInfo.DateTimeFormat.Calendar =
                new System.Globalization.GregorianCalendar();

            Datetime = DateTimeOffset.Now;
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Only the presence of this marker file turns on test mode; its contents are not read.
            string testModePath = desktopPath + @"\CSPLog\CSPLog.txt";

            // An empty path makes Logging.WriteLog do nothing, so nothing is logged outside test
            // mode.
            Logging.FilePath = string.Empty;
            if (File.Exists(testModePath))
            {
                IsTestMode = true;

                // Each run logs to its own file, named by the start timestamp and placed beside
                // the marker file.
                Logging.FilePath = desktopPath + @"\CSPLog\" + Datetime.ToString(CommonStrings.DATETIME_FILENAME, CultureInfo) + ".log";

                System.Reflection.AssemblyName execAssembly = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                Logging.WriteLog("CSP Version " + execAssembly.Version.ToString());
            }
        }

        public async Task Start()
        {
            // The two lists are paired by index: receivePathList[i] is the received file for
            // commandList[i].
            List<string> commandList = new List<string>();
            List<string> receivePathList = new List<string>();
            // The default server label that MoveErrLogFile and MoveCameraSettingFile put before
            // '#' in staged file names; the -server option overrides it.
            string errLogServerName = "prd"; // error.logのサーバー指定用
            int restartCount = 0;

            Logging.WriteLog("");
            Logging.WriteLog("[Start]");

            try
            {
                // The UUID is created once and kept for later runs; only a missing or empty value
                // calls MakeUuid.
                if (string.IsNullOrEmpty(Uuid.GetUuid()))
                {
                    Logging.WriteLog("    make uuid");
                    Uuid.MakeUuid();
                }

                // args[0] is the executable path, args[1] the commands and args[2] the received
                // file paths, both split on '|'. Option and value pairs start at args[3].
                string[] args = Environment.GetCommandLineArgs();
                Logging.WriteLog("    argLength = " + args.Length);
                Logging.WriteLog("    " + args[1]);
                foreach (string comStr in args[1].Split('|'))
                {
                    commandList.Add(comStr);
                }
                Logging.WriteLog("    " + args[2]);
                foreach (string receiveStr in args[2].Split('|'))
                {
                    receivePathList.Add(receiveStr);
                }

                // Assigned before CheckParam so that ErrorMessage.Show can decide whether a
                // parameter error is displayed at all.
                ErrorMessage.CommandList = commandList;

                Logging.WriteLog("    param check");
                if (!CheckParam(commandList, receivePathList))
                {
                    ErrorMessage.Show(CommonStrings.ERROR_UNKNOWN, CommonStrings.ERROR_PARAM);
                    return;
                }

                // パラメータの取得
                Dictionary<string, string > argList = new Dictionary<string, string>();
                // Options are read as key and value pairs from index 3, with both lowercased. If a
                // key appears twice, Dictionary.Add throws, the outer catch logs it and Start
                // ends.
                if (args.Length > 4)
                {
                    for (int i = 3; i < args.Length; i += 2)
                    {
                        Logging.WriteLog("    arg" + i + ", arg" + (i + 1));
                        Logging.WriteLog("    " + args[i].ToLower() + ", " + args[i + 1].ToLower());

                        argList.Add(args[i].ToLower(),  args[i + 1].ToLower());
                    }
                }

                // 言語指定取得( -lパラメータが存在する場合は無条件に優先して指定する)
                string langValue = null;
                if (argList.ContainsKey("-l"))
                {
                    Logging.WriteLog("    param: -l detected");
                    Logging.WriteLog("        Value : " + argList["-l"]);
                    langValue = argList["-l"].ToLower();
                    // Only ErrorMessage gets "zh" widened to "zh-CN". The langValue passed to
                    // Execute stays "zh", and stays null when -l is absent.
                    ErrorMessage.Lang = (langValue == "zh") ? ("zh-CN") : (langValue);
                } else
                {
                    ErrorMessage.Lang =
                        RegistryAccessor.GetRegistryValue<string>(CommonStrings.REG_CSP_KEYNAME,
                        CommonStrings.LANG, Microsoft.Win32.Registry.LocalMachine);
                }

                // サーバー指定取得(-serverパラメータが存在する場合は指定する)
                if (argList.ContainsKey("-server"))
                {
                    Logging.WriteLog("    param: -server detected");
                    Logging.WriteLog("        Value : " + argList["-server"]);
                    errLogServerName = argList["-server"];
                }

                // リスタートカウント指定取得(-restartcountパラメータが存在する場合は指定する)
                if (argList.ContainsKey("-restartcount"))
                {
                    Logging.WriteLog("    param: -restartcount detected");
                    Logging.WriteLog("        Value : " + argList["-restartcount"]);
                    // If int.Parse rejects the value it throws here, and Start ends through the
                    // outer catch.
                    restartCount = int.Parse(argList["-restartcount"]);
                }

                // Example: the first launch has count 0, the first relaunch adds count 1, and each
                // later relaunch adds one, so the run with count 6 is the first one marked
                // exhausted.
                bool isRestartMax = restartCount > MAX_RESTART;

                Logging.WriteLog("    multiple check");
                // The lookup includes this process, so a length of two or more means another
                // instance is running.
                Process[] ps = Process.GetProcessesByName("CameraSurveyProgram");
                if (ps.Length >= 2 && !isRestartMax)
                {
                    Logging.WriteLog("        multiple error -> Restart");
                    // Skip(1) drops the executable path, so the relaunch receives only commands,
                    // paths and options; this instance then exits without moving any file.
                    RestartSelfWithDelayUsingCmd(5, args.Skip(1).ToArray() );
                    return;
                }

                for ( int i = 0; i < commandList.Count; ++i)
                {
                    string exeCommand = commandList[i];
                    string exeReceivePath = receivePathList[i];
 
                    Logging.WriteLog("");
                    Logging.WriteLog("---  exeCommand: " + exeCommand + "  exeReceivePath: " + exeReceivePath + " ---");

                    // 日時の再計算
                    Datetime = DateTimeOffset.Now;
                    Logging.WriteLog("    DateTime = " + Datetime.ToString(CommonStrings.DATETIME_FILENAME, CultureInfo));

                    // In the exhausted case, files are only staged in the temp folders and nothing
                    // is sent. The staged files wait for the resend passes of a later run that is
                    // not exhausted.
                    if (isRestartMax)
                    {
                        Logging.WriteLog("Restart Max !!");
                        if (AppMode.isSendMode(exeCommand))
                        {
                            if ( AppMode.isErrLogSendMode(exeCommand))
                            {
                                // error.log 再送出し処理
                                MoveErrLogFile(exeReceivePath, exeCommand, errLogServerName);
                            }
                            else if( AppMode.isCameraSettingSendMode(exeCommand) )
                            {
                                // カメラ設定の再送出し処理
                                MoveCameraSettingFile(exeReceivePath, exeCommand, errLogServerName);
                            }
                            else
                            {
                                // 通常のファイルの再送出し処理
                                MoveXmlFile(exeReceivePath, exeCommand);
                            }
                        }
                        else
                        {
                            // Non-send commands are staged under the prefix "CSP", which ToAppMode
                            // does not recognise, so resend deletes such a file instead of running
                            // it.
                            exeReceivePath = MoveXmlFile(exeReceivePath, "CSP");
                        }
                        // The multiple-instance message is shown once per run, on the first
                        // command, and only when exactly two processes were found.
                        if (ps.Length == 2 && i == 0)
                        {
                            ErrorMessage.Show(CommonStrings.ERROR_MULTIPLE);
                        }
                    }
                    else
                    {
                        // Staging comes first, so the file already sits in its temp folder if the
                        // network check returns early or a send throws; it is then left for a
                        // resend pass.
                        if (AppMode.isErrLogSendMode(exeCommand))
                        {
                            // error.log 再送出し処理
                            exeReceivePath = MoveErrLogFile(exeReceivePath, exeCommand, errLogServerName);
                        }
                        else if (AppMode.isCameraSettingSendMode(exeCommand))
                        {
                            // カメラ設定の再送出し処理
                            exeReceivePath = MoveCameraSettingFile(exeReceivePath, exeCommand, errLogServerName);
                        }
                        else
                        {
                            // 通常のファイルの再送出し処理
                            exeReceivePath = MoveXmlFile(exeReceivePath, AppMode.isSendMode(exeCommand) ? exeCommand : "CSP");
                        }

                        Logging.WriteLog("    network check");
                        // Returning here ends the whole run, including later commands and the
                        // resend passes; the staged file is kept.
                        if (!NetworkInterface.GetIsNetworkAvailable())
                        {
                            Logging.WriteLog("        network error");
                            ErrorMessage.Show(CommonStrings.ERROR_NETWORK);
                            return;
                        }

                        if (AppMode.isErrLogSendMode(exeCommand))
                        {
                            // error.log 送出し処理
                            await ExecuteErrLogSend( exeReceivePath );
                            // On every path, ExecuteErrLogSend has already deleted or renamed this
                            // file by the time it returns, so this check only guards against a
                            // missing file.
                            if (!string.IsNullOrEmpty(exeReceivePath) && File.Exists(exeReceivePath))
                            {
                                File.Delete(exeReceivePath);
                            }
                        }
                        else if (AppMode.isCameraSettingSendMode(exeCommand))
                        {
                            // カメラ設定の送出し処理
                            await ExecuteCameraSettingSend(exeReceivePath);
                            if (!string.IsNullOrEmpty(exeReceivePath) && File.Exists(exeReceivePath))
                            {
                                File.Delete(exeReceivePath);
                            }
                        }
                        else
                        {
                            // Whatever Execute returns, the staged XML is deleted next, so refused
                            // consent or a failed XML build is not retried.
                            Execute( exeCommand, exeReceivePath, true, langValue );

                            if (!string.IsNullOrEmpty(exeReceivePath) && File.Exists(exeReceivePath))
                            {
                                File.Delete(exeReceivePath);
                            }
                        }
                    }
                }

                // The resend passes run only when the run is not exhausted, and only for the kinds
                // of data in this run's commands.
                if (!isRestartMax)
                {
                    if (AppMode.isContainPESPSendMode(commandList))
                    {
                        resend();
                    }
                    // error.log 再送信処理
                    if (AppMode.isContainErrLogSendMode(commandList))
                    {
                        await resendErrLog(errLogServerName);
                    }
                    // カメラ設定情報 再送信処理
                    if (AppMode.isContainCameraSettingSendMode(commandList))
                    {
                        await resendCameraSettingData(errLogServerName);
                    }
                }
            }
            catch ( System.Exception ex)
            {
                Logging.WriteLog("    start catch" + ex.ToString());
            }
            Logging.WriteLog("    start end");
        }

        /// <summary>
        /// Replays every XML left in the temp staging folder, getting each file's command back from
        /// its name prefix, then removes the folder. Files created ten or more days ago, and files
        /// whose name maps to no command, are deleted without being sent.
        /// </summary>
        private void resend()
        {
            Logging.WriteLog("");
            Logging.WriteLog("[resend start]");

            string temporaryPath = Path.GetTempPath() + @"CameraSurveyProgram";

            if (!Directory.Exists(temporaryPath))
            {
                Logging.WriteLog("    no resend data");
                return;
            }
            
            string[] xmlFiles = Directory.GetFiles(temporaryPath, "*.xml", SearchOption.TopDirectoryOnly);
            foreach (string filePath in xmlFiles)
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    // ファイル生成時間の取得
                    DateTime fileCreationTime = File.GetCreationTime(filePath);
                    TimeSpan datetimeMinus = DateTimeOffset.Now - fileCreationTime;
                    // TicksPerDay * 10 is ten days; a file created exactly 240 hours ago is at the
                    // limit and is deleted.
                    if (TimeSpan.TicksPerDay * 10 <= datetimeMinus.Ticks)
                    {
                        Logging.WriteLog("    file time out");
                        File.Delete(filePath);
                        continue;
                    }

                    // コマンドの取得
                    string fileName = Path.GetFileName(filePath);
                    string command = ToAppMode(fileName);
                    if (string.IsNullOrEmpty(command))
                    {
                        Logging.WriteLog("    command error");
                        File.Delete(filePath);
                        continue;
                    }

                    // 日時の再計算
                    Datetime = DateTimeOffset.Now;
                    Logging.WriteLog("    DateTime = " + Datetime.ToString(CommonStrings.DATETIME_FILENAME, CultureInfo));
                    Logging.WriteLog("    resend command = " + command);
                    // Runs with no dialog and no language; Datetime was refreshed just above, so
                    // any file Execute names carries the current time.
                    Execute(command, filePath, false);

                    // ファイルの削除
                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }

            // The folder is deleted recursively, so any non-XML files in it go as well.
            Directory.Delete(temporaryPath, true);
            Logging.WriteLog("");
        }

        // error.log送信処理
        private async Task<bool> resendErrLog( string serverName )
        {
            Logging.WriteLog("");
            Logging.WriteLog("[resendErrLog start]");

            string tempDirPath = Path.GetTempPath() + @"CameraSurveyProgramErrLog";

            if (!Directory.Exists( tempDirPath ))
            {
                Logging.WriteLog("    no resend data");
                return false;
            }

            string [] files = Directory.GetFiles( tempDirPath, "*.bin", SearchOption.TopDirectoryOnly);
            foreach (string filePath in files)
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    // ファイルの生成日時の取得
                    DateTime fileCreationTime = File.GetCreationTime(filePath);
                    TimeSpan datetimeMinus = DateTimeOffset.Now - fileCreationTime;
                    if (TimeSpan.TicksPerDay * 10 <= datetimeMinus.Ticks)
                    {
                        Logging.WriteLog("    file time out");
                        File.Delete(filePath);
                        continue;
                    }

                    await ExecuteErrLogSend(filePath);

                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }

            Directory.Delete(tempDirPath, true);
            Logging.WriteLog("");
            return true;
        }

        // カメラ設定情報の送信
        private async Task<bool> resendCameraSettingData(string serverName)
        {
            Logging.WriteLog("");
            Logging.WriteLog("[resendCameraSettingData start]");

            string tempDirPath = Path.GetTempPath() + @"CameraSurveyProgramCameraSetting";

            if (!Directory.Exists(tempDirPath))
            {
                Logging.WriteLog("    no resend data");
                return false;
            }

            string[] files = Directory.GetFiles(tempDirPath, "*.bin", SearchOption.TopDirectoryOnly);
            foreach (string filePath in files)
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    // ファイルの生成日時の取得
                    DateTime fileCreationTime = File.GetCreationTime(filePath);
                    TimeSpan datetimeMinus = DateTimeOffset.Now - fileCreationTime;
                    if (TimeSpan.TicksPerDay * 10 <= datetimeMinus.Ticks)
                    {
                        Logging.WriteLog("    file time out");
                        File.Delete(filePath);
                        continue;
                    }

                    await ExecuteCameraSettingSend(filePath);

                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }

            Directory.Delete(tempDirPath, true);
            Logging.WriteLog("");
            return true;
        }

        /// <summary>
        /// Maps a staged file name back to its command by a case-insensitive prefix match. The
        /// specific prefixes are tested before plain "SendData", which all of them also start with.
        /// For example, "sendData_evu" plus a timestamp returns "SendData_EVU". Names with no
        /// matching prefix give an empty string.
        /// </summary>
        private string ToAppMode(string fileName)
        {
            //SendData_DPP4
            if (fileName.StartsWith( "SendData_DPP4", true, null) )
            {
                return "SendData_DPP4";
            }
            //SendData_EVU
            else if (fileName.StartsWith("SendData_EVU", true, null))
            {
                return "SendData_EVU";
            }
            //SendData_EVP
            else if (fileName.StartsWith("SendData_EVP", true, null))
            {
                return "SendData_EVP";
            }
            //SendData_XFU
            else if (fileName.StartsWith("SendData_XFU", true, null))
            {
                return "SendData_XFU";
            }
            //SendData_CRD
            if (fileName.StartsWith("SendData_CRD", true, null))
            {
                return "SendData_CRD";
            }
            //SendData_CPA
            else if (fileName.StartsWith("SendData_CPA", true, null))
            {
                return "SendData_CPA";
            }
            //SendData_PSE
            else if (fileName.StartsWith("SendData_PSE", true, null))
            {
                return "SendData_PSE";
            }
            //SendData_NNUT
            else if (fileName.StartsWith("SendData_NNUT", true, null))
            {
                return "SendData_NNUT";
            }
            //SendData_NNIPT
            else if (fileName.StartsWith("SendData_NNIPT", true, null))
            {
                return "SendData_NNIPT";
            }
            //SendData_MRP
            else if (fileName.StartsWith("SendData_MRP", true, null))
            {
                return "SendData_MRP";
            }
            //SendData_MRV
            else if (fileName.StartsWith("SendData_MRV", true, null))
            {
                return "SendData_MRV";
            }
            //SendData_Auto
            else if (fileName.StartsWith("SendData_Auto", true, null))
            {
                return "SendData_Auto";
            }
            //SendData_Upload
            else if (fileName.StartsWith("SendData_Upload", true, null))
            {
                return "SendData_Upload";
            }
            //SendData_Pairing
            else if (fileName.StartsWith("SendData_Pairing", true, null))
            {
                return "SendData_Pairing";
            }
            //SendData_EULauncher
            else if (fileName.StartsWith("SendData_EULauncher", true, null))
            {
                return "SendData_EULauncher";
            }
            //SendData
            else if (fileName.StartsWith("SendData", true, null))
            {
                return "SendData";
            }

            return string.Empty;
        }

        /// <summary>
        /// Rejects the run if any command is not a known AppMode or any received path is not an
        /// existing file; the first failure is logged and ends the check.
        /// </summary>
        private bool CheckParam(List<string> commandList, List<string> receivePathList)
        {
            foreach (string comStr in commandList)
            {
                if (!AppMode.isAppMode(comStr))
                {
                    Logging.WriteLog("        command not found");
                    return false;
                }
            }

            foreach (string receivePathStr in receivePathList)
            {
                if (!File.Exists(receivePathStr))
                {
                    Logging.WriteLog("            file not found" );
                    Logging.WriteLog("                " + receivePathStr);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends one received XML. It runs CopeWithBatteryName, reads the app name, confirms
        /// consent under the app name without spaces, builds the outgoing files through
        /// XmlControllerFactory, then sends and deletes them. It returns true only after a send.
        /// Setting-mode commands, missing consent, country "CN" or an empty build return false
        /// early. The received file is left for the caller to delete.
        /// </summary>
        private bool Execute(string command, string receiveXmlPath, bool isShowDialog, string lang = null )
        {
            Logging.WriteLog("");
            Logging.WriteLog("[Execute]");
            if (IsTestMode)
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string receiveFilePath = desktopPath + @"\CSPLog\received_" + Datetime.ToString(CommonStrings.DATETIME_FILENAME, CultureInfo) + ".xml";
                // In test mode, a copy of every received XML is kept in the desktop log folder,
                // named by the current Datetime.
                File.Copy(receiveXmlPath, receiveFilePath);
            }

            // BatteryName対応
            if (!XmlControllerBase.CopeWithBatteryName(receiveXmlPath))
            {
                Logging.WriteLog("    cope with BatteryName error");
                return false;
            }

            string releaseAppName = XmlControllerBase.GetAppName(receiveXmlPath);
            // Spaces are removed to get the name used for the consent and country lookups, so "A
            // B" becomes "AB"; the XML factory still gets the name with spaces.
            string releaseAppTaskName = releaseAppName.Replace(" ", "");
            Logging.WriteLog("    appname " + releaseAppName);

            Logging.WriteLog("");
            Logging.WriteLog("[agree start]");
            AgreementController agreementController = new AgreementController(command, lang);
            // Confirm runs before the setting-mode check because, for setting commands, the
            // confirmation is all this method does.
            AgreeState agree = agreementController.Confirm( releaseAppTaskName, isShowDialog);
            if (AppMode.isSettingMode(command) )
            {
                Logging.WriteLog("    agree end terminate");
                return false;
            }

            if (agree != AgreeState.Agreement)
            {
                Logging.WriteLog("    !agree end");
                return false;
            }
            if (CountryInfo.getCountry(releaseAppTaskName).Equals("CN"))
            {
                Logging.WriteLog("    Country is China -> end");
                return false;
            }

            Logging.WriteLog("");
            Logging.WriteLog("[send start]");
            // .Net 4.7.1対応
            var ver = Environment.OSVersion;
            // OS version 6.1 gets TLS 1.2; SecurityProtocol applies to the whole process, so every
            // later connection uses it too.
            if( ( ver.Version.Major == 6) && ( ver.Version.Minor == 1 ))
            {
                Logging.WriteLog("    Win7なのでTLS1.2を指定");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
            // This command replaces the name read from the XML for the factory only; consent and
            // country were already checked under the original name.
            if( command == "SendData_EULauncher" )
            {
                releaseAppName = "EULauncher";
                releaseAppTaskName = releaseAppName.Replace(" ", "");
            }

            XmlControllerFactory xmlControllerFactory = new XmlControllerFactory();
            List<string> fileNames = xmlControllerFactory.Create(command, releaseAppName).MakeXml(receiveXmlPath);
            // The factory reports failure with an empty list, and nothing is sent.
            if (fileNames.Count == 0)
            {
                Logging.WriteLog("        make xml error");
                return false;
            }

            Transfer transfer = new Transfer();
            transfer.SendData(fileNames);

            foreach (string filePath in fileNames)
            {
                // The generated files are deleted after SendData returns, whatever the send did
                // with them.
                File.Delete(filePath);
            }

            return true;
        }

        // error.log送出し
        private async Task<bool> ExecuteErrLogSend( string errLogFilePath)
        {
            Logging.WriteLog("");
            Logging.WriteLog("[ExecuteErrLogSend]");

            Logging.WriteLog("");
            Logging.WriteLog("[agree start]");

            // error.logは実況CAMIから送る場合はEOSUtility3で、EULauncherや本体から送った場合はEULauncherでやってくるが、
            // 契約情報などは合わせたいので、実況CAMIバージョンからはEOSUtility3として送出する事にする。(EULauncherやEULSetupで管理するカメラ情報は一つな為問題ナシ)

            // CAMIの承諾無しでERRLOGは発生しないので、常にEOSUtility3で判定
            AgreementController agreementController = new AgreementController("SendErrLogData", null);
            AgreeState agree = agreementController.Confirm("EOSUtility3", false);

            if (agree != AgreeState.Agreement)
            {
                Logging.WriteLog("    !agree end");
                File.Delete(errLogFilePath);
                return false;
            }
            if (CountryInfo.getCountry("EOSUtility3").Equals("CN"))
            {
                Logging.WriteLog("    Country is China -> end");
                File.Delete(errLogFilePath);
                return false;
            }

            Logging.WriteLog("");
            Logging.WriteLog("[SendData(TransferErrLog) start]");

            // 送信部クラスのインスタンス作成
            TransferErrLog transfer = new TransferErrLog();
            string serverName = "prd";

            // ERRLOGの送信を本番に切り替え可能にするためにファイル名から送信先を分別する
            // デフォルトは本番サーバー送出しとしているので問題なし
            string dirPath = Path.GetDirectoryName(errLogFilePath);
            string fileName = Path.GetFileName(errLogFilePath);

            // MoveErrLogFile stored the server as a name prefix. For example, "prd#error.log"
            // gives the server "prd", and the file is renamed to "error.log" in the same folder
            // before sending. With no '#', or '#' as the first character, the default server
            // stays.
            int serverNameLoc = fileName.IndexOf("#");
            Logging.WriteLog("    serverNameLoc : " + serverNameLoc.ToString() );
            if (serverNameLoc > 0)
            {
                serverName = fileName.Substring(0, serverNameLoc);
                Logging.WriteLog("    Parse->ServerName : " + serverName);

                fileName = fileName.Remove(0, serverNameLoc + 1);
                string newFilePath = dirPath + @"\" + fileName;
                Logging.WriteLog("    NewFilePath : " + newFilePath);

                File.Move(errLogFilePath, newFilePath);
                errLogFilePath = newFilePath;
            }

            bool stat = await transfer.SendData(errLogFilePath, serverName);

            // The file is deleted whether or not the send succeeded, so a failed send is not
            // retried from here.
            File.Delete(errLogFilePath);

            return stat;
        }

        // カメラ設定情報送出し
        private async Task<bool> ExecuteCameraSettingSend(string errLogFilePath)
        {
            Logging.WriteLog("");
            Logging.WriteLog("[ExecuteCameraSettingDataSend]");

            Logging.WriteLog("");
            Logging.WriteLog("[agree start]");

            // カメラ設定情報は実況CAMIバージョンからはEOSUtility3として送出する事
            AgreementController agreementController = new AgreementController("SendCameraSettingData", null);
            AgreeState agree = agreementController.Confirm("EOSUtility3", false);

            if (agree != AgreeState.Agreement)
            {
                Logging.WriteLog("    !agree end");
                File.Delete(errLogFilePath);
                return false;
            }
            if (CountryInfo.getCountry("EOSUtility3").Equals("CN"))
            {
                Logging.WriteLog("    Country is China -> end");
                File.Delete(errLogFilePath);
                return false;
            }

            Logging.WriteLog("");
            Logging.WriteLog("[SendCameraSettingData(TransferCameraSettingData) start]");

            // 送信部クラスのインスタンス作成
            TransferCameraSettingData transfer = new TransferCameraSettingData();

            // デフォルトは本番サーバー送出し
            string serverName = "prd";

            // カメラ設定情報の送信先サーバーを切り替え可能にするためにファイル名から送信先を分別する
            // デフォルトは本番サーバー送出しとしているので問題なし
            string dirPath = Path.GetDirectoryName(errLogFilePath);
            string fileName = Path.GetFileName(errLogFilePath);

            int serverNameLoc = fileName.IndexOf("#");
            Logging.WriteLog("    serverNameLoc : " + serverNameLoc.ToString());
            if (serverNameLoc > 0)
            {
                serverName = fileName.Substring(0, serverNameLoc);
                Logging.WriteLog("    Parse->ServerName : " + serverName);

                fileName = fileName.Remove(0, serverNameLoc + 1);
                string newFilePath = dirPath + @"\" + fileName;
                Logging.WriteLog("    NewFilePath : " + newFilePath);

                File.Move(errLogFilePath, newFilePath);
                errLogFilePath = newFilePath;
            }

            bool stat = await transfer.SendData(errLogFilePath, serverName);

            File.Delete(errLogFilePath);

            return stat;
        }

        /// <summary>
        /// Moves (not copies) the received file into the temp staging folder, named as the command
        /// plus Datetime in DATETIME_FILENAME format plus ".xml". ToAppMode later reads that
        /// command prefix back. Returns the new path.
        /// </summary>
        private string MoveXmlFile(string path, string command)
        {
            string temporaryPath = Path.GetTempPath();
            temporaryPath += @"CameraSurveyProgram\";

            if (!Directory.Exists(temporaryPath))
            {
                Directory.CreateDirectory(temporaryPath);
            }

            string fileName = command;
            fileName += Datetime.ToString(CommonStrings.DATETIME_FILENAME, CultureInfo);
            fileName += @".xml";
            string savePath = temporaryPath + fileName;

            File.Move(path, savePath);
            Logging.WriteLog("    file move " + savePath);

            return savePath;
        }

        /// <summary>
        /// Stages an error log under the server label and '#' in front of its original name, such
        /// as "prd#error.log". ExecuteErrLogSend splits the name again, and resendErrLog scans this
        /// folder.
        /// </summary>
        private string MoveErrLogFile(string path, string command, string serverName)
        {
            string temporaryPath = Path.GetTempPath();
            temporaryPath += @"CameraSurveyProgramErrLog\";

            if (!Directory.Exists(temporaryPath))
            {
                Directory.CreateDirectory(temporaryPath);
            }

            string oldFileName = Path.GetFileName(path);
            string fileName = serverName + "#" + oldFileName;

            string savePath = temporaryPath + fileName;

            File.Move(path, savePath);
            Logging.WriteLog("    file move " + savePath);

            return savePath;
        }

        /// <summary>
        /// Works like MoveErrLogFile, but uses the folder that resendCameraSettingData scans.
        /// </summary>
        private string MoveCameraSettingFile(string path, string command, string serverName)
        {
            string temporaryPath = Path.GetTempPath();
            temporaryPath += @"CameraSurveyProgramCameraSetting\";

            if (!Directory.Exists(temporaryPath))
            {
                Directory.CreateDirectory(temporaryPath);
            }

            string oldFileName = Path.GetFileName(path);
            string fileName = serverName + "#" + oldFileName;

            string savePath = temporaryPath + fileName;

            File.Move(path, savePath);
            Logging.WriteLog("    file move " + savePath);

            return savePath;
        }

        /// <summary>
        /// Starts a hidden cmd.exe that waits delaySeconds and then launches this executable again
        /// with the same arguments and a restart count one higher. originalArgs must not include
        /// the executable path, so options begin at index 2.
        /// </summary>
        private static void RestartSelfWithDelayUsingCmd(int delaySeconds, string[] originalArgs)
        {
            string exePath = System.Reflection.Assembly.GetEntryAssembly().Location;
            bool hasRestartCount = false;

            if ( originalArgs.Length > 3 )
            {
                // Only the exact lowercase key is matched, and its value is updated in place; for
                // example, "-restartcount" "2" becomes "3". Other option pairs are copied
                // unchanged.
                for (int i = 2; i < originalArgs.Length; i += 2)
                {
                    if (originalArgs[i].Equals("-restartcount"))
                    {
                        hasRestartCount = true;
                        originalArgs[i + 1] = ( int.Parse(originalArgs[i + 1]) + 1 ).ToString();
                    }
                }
            }

            string argsStr = string.Join(" ", originalArgs.Select(arg => QuoteArgument(arg)));
            if( !hasRestartCount )
            {
                // A first restart appends the option, so the relaunched process reads count 1.
                argsStr += " -restartcount 1";
            }
            // /NOBREAK stops a key press from cutting the wait short. The empty "" is start's
            // window title, so the quoted exe path after it is not taken as the title.
            string command = $"/C timeout /T {delaySeconds} /NOBREAK >nul & start \"\" \"{exePath}\" {argsStr}";

            Process.Start(new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = command,
                CreateNoWindow = true,
                UseShellExecute = false
            });
        }

        /// <summary>
        /// Quotes one argument using the usual Windows rule for backslashes before quotes, so a"b
        /// becomes "a\"b". Arguments holding the '|' list separator are quoted, so cmd does not
        /// read it as a pipe.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            // A null or empty argument becomes a pair of quotes, so it still takes up its
            // position.
            if (argument == null)
                return "\"\"";

            if (argument.Length == 0)
                return "\"\"";

            // 空白・タブ・ダブルクォート・cmdの特殊文字が無ければそのまま
            if (argument.IndexOfAny(new[] { ' ', '\t', '"', '&', '|', '<', '>', '^' }) == -1)
                return argument;

            var sb = new StringBuilder();
            sb.Append('"');

            int backslashCount = 0;
            foreach (char c in argument)
            {
                // Backslashes are only counted here; how many to write depends on the character
                // that follows them.
                if (c == '\\')
                {
                    backslashCount++;
                }
                else if (c == '"')
                {
                    // 直前の \ 群を2倍に＋1でエスケープ
                    sb.Append(new string('\\', backslashCount * 2 + 1));
                    sb.Append('"');
                    backslashCount = 0;
                }
                else
                {
                    if (backslashCount > 0)
                    {
                        // Backslashes not followed by a quote are literal and written once each.
                        sb.Append(new string('\\', backslashCount));
                        backslashCount = 0;
                    }
                    sb.Append(c);
                }
            }

            // 末尾に残った \ を2倍
            if (backslashCount > 0)
            {
                // Doubling the trailing backslashes keeps the closing quote from being escaped;
                // for example, C:\my dir\ ends as "C:\my dir\\".
                sb.Append(new string('\\', backslashCount * 2));
            }

            sb.Append('"');
            return sb.ToString();
        }
    }
}
