/*
 * Tests that running the survey program's send commands inside a Sandbox produces the expected
 * received XML files, and that the consent checks and bad parameters stop anything from being
 * sent. Each test creates a Sandbox in a using block and records consent with Consent. It writes
 * survey input with Survey, calls Run with one or more '|'-joined commands and inputs, then
 * inspects ReceivedFiles and the sandbox folders. The static helpers AppName, Values and Header
 * read the received XDocuments, so every assertion goes through the same parsing.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace CameraSurveyProgram.Tests
{
    public class SurveyJobTests
    {
        public const string Eu3Shared = @"SOFTWARE\Selnevel_Inc_IC\EOS Utility Shared";
        /// <summary>
        /// A survey fragment used by several tests. The ModelID element has Type="Camera", and the
        /// tests expect these values in a separate file named Camera rather than in the
        /// application's file.
        /// </summary>
        private const string CameraValues = "<ModelID Type=\"Camera\">80000421</ModelID><SerialNumber>123456</SerialNumber>";

        /// <summary>
        /// Single throws unless the document has exactly one Application element, so a received
        /// file with none or with several fails the calling test here.
        /// </summary>
        public static string AppName(XDocument file)
        {
            return (string)file.Descendants("Application").Single().Attribute("Name");
        }

        /// <summary>
        /// The values under Application, as Name=Value, in order.
        /// </summary>
        public static string[] Values(XDocument file)
        {
            // e.Name has no namespace in these files, so it prints as the bare element name,
            // giving entries such as "LvDisplay=5".
            return file.Descendants("Application").Single().Elements().Select(e => e.Name + "=" + e.Value).ToArray();
        }

        /// <summary>
        /// Reads a direct child of the root; a missing header element throws a
        /// NullReferenceException and so fails the test.
        /// </summary>
        private static string Header(XDocument file, string name)
        {
            return file.Root.Element(name).Value;
        }

        [Fact]
        public void SendDataSendsTheEU3AndCameraFilesWithTheirChecksums()
        {
            using (var box = new Sandbox())
            {
                box.Consent("EOSUtility3", Eu3Shared);
                // Taken before Run, because the end of the test counts the files Run leaves in
                // this log directory.
                string log = box.CspLog();
                string input = box.Survey("eu3.xml", "EOS Utility 3",
                    "<ConnectionType>USB</ConnectionType><LvDisplay Type=\"EU3\">5</LvDisplay>" + CameraValues);

                box.Run("SendData", input);

                var files = box.ReceivedFiles();
                // Names are sorted before comparing, so the test does not depend on the order in
                // which ReceivedFiles returns them.
                Assert.Equal(new[] { "Camera", "EOS Utility 3" }, files.Select(AppName).OrderBy(n => n));
                // The ID header of every received file must equal the UUID stored under CspKey.
                string uuid = box.GetUserValue(Sandbox.CspKey, "UUID");
                foreach (XDocument file in files)
                {
                    Assert.Equal("15011", Header(file, "Version"));
                    Assert.Equal(uuid, Header(file, "ID"));
                    Assert.Equal("en-US_JP", Header(file, "Locale"));
                    // The checksum input is the header values in this exact order, followed by
                    // every Application value with no separators. Changing the order or adding a
                    // separator would give a different hash.
                    string data = string.Concat(new[] { "Version", "OSVersion", "Date", "Locale", "ID" }.Select(n => Header(file, n)))
                        + string.Concat(file.Descendants("Application").Single().Elements().Select(e => e.Value));
                    // Each of MD5's 16 bytes becomes two uppercase hex digits, so the expected SUM
                    // attribute is a 32-character string.
                    string sum = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(data)).Select(b => b.ToString("X2")));
                    Assert.Equal(sum, (string)file.Root.Attribute("SUM"));
                }
                string[] eu3 = Values(files.Single(f => AppName(f) == "EOS Utility 3"));
                // The application file starts with ProgressDays, then DevID set to the application
                // name, then AppVersion. Only these first three are checked by position, because
                // the machine values after them vary.
                Assert.Equal(new[] { "ProgressDays=90", "DevID=EOS Utility 3", "AppVersion=1.2.3" }, eu3.Take(3));
                Assert.Contains(eu3, v => v.StartsWith("Processor=") && v.Length > "Processor=".Length);
                Assert.Contains(eu3, v => v.StartsWith("MemoryMB=") && v != "MemoryMB=0");
                Assert.Contains("TotalScreenNum=1", eu3);
                // The survey's own values come last, in input order, without their Type
                // attributes.
                Assert.Equal(new[] { "ConnectionType=USB", "LvDisplay=5" }, eu3.Skip(eu3.Length - 2));
                // The camera file gets ProgressDays and a DevID copied from ModelID, then the
                // camera values. None of the application's values appear in it.
                Assert.Equal(new[] { "ProgressDays=90", "DevID=80000421", "ModelID=80000421", "SerialNumber=123456" },
                    Values(files.Single(f => AppName(f) == "Camera")));
                // A successful send removes the input file.
                Assert.False(File.Exists(input));
                // Exactly one file of each pattern must appear in the log directory.
                foreach (string pattern in new[] { "*.log", "received_*.xml", "EU3_*.xml", "Camera_*.xml" })
                {
                    Assert.Single(Directory.GetFiles(log, pattern));
                }
            }
        }

        /// <summary>
        /// Each row gives the command, the application name, the key passed to Consent, the Type
        /// tag used in the input, the expected Version header and the expected sorted file names
        /// joined by '|'. Only the second row expects a Camera file, although every input carries
        /// CameraValues.
        /// </summary>
        [Theory]
        [InlineData("SendData_EULauncher", "EOS Utility 3", Eu3Shared, "EULauncher", "15011", "EULauncher")]
        [InlineData("SendData_Auto", "Image Transfer Utility 2", @"SOFTWARE\Selnevel_Inc_IC\ImageTransferUtility2 Shared", "ITU2Auto", "15021", "Camera|Image Transfer Utility 2 AutoTransfer")]
        [InlineData("SendData_Upload", "Image Transfer Utility 2", @"SOFTWARE\Selnevel_Inc_IC\ImageTransferUtility2 Shared", "ITU2Upload", "15021", "Image Transfer Utility 2 Upload")]
        [InlineData("SendData_Pairing", "Image Transfer Utility 2", @"SOFTWARE\Selnevel_Inc_IC\ImageTransferUtility2 Shared", "ITU2Pairing", "15021", "Image Transfer Utility 2 Pairing")]
        [InlineData("SendData_DPP4", "Digital Photo Professional 4", Sandbox.CspKey, "DPP4", "15031", "Digital Photo Professional 4")]
        [InlineData("SendData_EVU", "EOS VR Utility", @"SOFTWARE\Selnevel_Inc_IC\VU Shared", "EVU", "15041", "EOS VR Utility")]
        [InlineData("SendData_EVP", "EOS VR Plugin", @"SOFTWARE\Selnevel_Inc_IC\VP Shared", "EVP", "15051", "EOS VR Plugin")]
        [InlineData("SendData_XFU", "XF Utility 3", @"SOFTWARE\Selnevel_Inc_IC\XU Shared", "XFU", "15061", "XF Utility 3")]
        [InlineData("SendData_CRD", "Cinema RAW Development", @"SOFTWARE\Selnevel_Inc_IC\CRD Shared", "CRD", "15071", "Cinema RAW Development")]
        [InlineData("SendData_CPA", "CV Metadata Plugin for After Effects", @"SOFTWARE\Selnevel_Inc_IC\CPA Shared", "CPA", "15081", "CV Metadata Plugin for After Effects")]
        [InlineData("SendData_PSE", "Picture Style Editor", @"SOFTWARE\Selnevel_Inc_IC\Picture Style Editor Shared", "PSE", "15091", "Picture Style Editor")]
        [InlineData("SendData_NNUT", "Neuralnetwork Upscaling Tool", @"SOFTWARE\Selnevel_Inc_IC\NNUT Shared", "NNUT", "15101", "Neuralnetwork Upscaling Tool")]
        [InlineData("SendData_NNIPT", "Neuralnetwork Image Processing Tool", @"SOFTWARE\Selnevel_Inc_IC\NNIPT Shared", "NNIPT", "15111", "Neuralnetwork Image Processing Tool")]
        [InlineData("SendData_MRP", "MREAL Platform", @"SOFTWARE\Selnevel_Inc_IC\MREAL Platform Shared", "MRP", "15112", "MREAL Platform")]
        [InlineData("SendData_MRV", "MREAL Visualizer", @"SOFTWARE\Selnevel_Inc_IC\MREAL Visualizer Shared", "MRV", "15113", "MREAL Visualizer")]
        public void EachSendCommandSendsTheFilesOfItsController(string command, string appName, string countryKey, string tag, string version, string expectedNames)
        {
            using (var box = new Sandbox())
            {
                // The consent identifier is the application name with its spaces removed.
                box.Consent(appName.Replace(" ", ""), countryKey);
                string input = box.Survey("in.xml", appName,
                    "<Value Type=\"" + tag + "\">v-" + tag + "</Value><Foreign Type=\"Other\">x</Foreign>" + CameraValues);

                box.Run(command, input);

                var files = box.ReceivedFiles();
                Assert.Equal(expectedNames.Split('|'), files.Select(AppName).OrderBy(n => n));
                foreach (XDocument file in files)
                {
                    Assert.Equal(version, Header(file, "Version"));
                    string[] values = Values(file);
                    Assert.DoesNotContain(values, v => v.StartsWith("Foreign="));
                    // Values are split by Type: the camera file gets DevID from ModelID and none
                    // of the tagged value, and the application file gets the tagged value and no
                    // ModelID.
                    if (AppName(file) == "Camera")
                    {
                        Assert.Contains("DevID=80000421", values);
                        Assert.DoesNotContain(values, v => v.StartsWith("Value="));
                    }
                    else
                    {
                        Assert.Contains("Value=v-" + tag, values);
                        Assert.DoesNotContain(values, v => v.StartsWith("ModelID="));
                    }
                }
                Assert.False(File.Exists(input));
            }
        }

        /// <summary>
        /// With no camera elements only the application file is sent. The XML comment in the second
        /// row must not stop the Camera file from being built.
        /// </summary>
        [Theory]
        [InlineData("", "EOS Utility 3")]
        [InlineData("<!-- camera -->" + CameraValues, "Camera|EOS Utility 3")]
        public void SendDataSendsTheFilesThatTheInputHasValuesFor(string elements, string expectedNames)
        {
            using (var box = new Sandbox())
            {
                box.Consent("EOSUtility3", Eu3Shared);

                box.Run("SendData", box.Survey("eu3.xml", "EOS Utility 3", "<LvDisplay Type=\"EU3\">5</LvDisplay>" + elements));

                Assert.Equal(expectedNames.Split('|'), box.ReceivedFiles().Select(AppName).OrderBy(n => n));
            }
        }

        /// <summary>
        /// Each gate string selects one setup; in every case nothing may be sent, the input must be
        /// deleted and Temp must hold no files.
        /// </summary>
        [Theory]
        [InlineData("stored Non_Agreement")]
        [InlineData("country CN")]
        [InlineData("index without the country")]
        [InlineData("index missing")]
        [InlineData("ConfirmAgreementStatus")]
        [InlineData("agreement text without the language")]
        public void ConsentAndCountryGatesSendNothing(string gate)
        {
            using (var box = new Sandbox())
            {
                // The stored state is Non_Agreement or Unconfirmed only for the matching gates and
                // Agreement otherwise; only the CN gate changes the country from JP.
                box.Consent("EOSUtility3", Eu3Shared,
                    gate == "stored Non_Agreement" ? AgreeState.Non_Agreement : gate == "agreement text without the language" ? AgreeState.Unconfirmed : AgreeState.Agreement,
                    gate == "country CN" ? "CN" : "JP");
                if (gate == "index without the country")
                {
                    // Writes an index entry for country US, while the consent above used JP.
                    box.AgreeIndex("EOSUtility3", "US", "0001");
                }
                if (gate == "index missing")
                {
                    File.Delete(Path.Combine(box.Rmds, "csp_eosutility3_agree_index_afterkisa.xml"));
                }
                // The agreement text offers only the "fr" language; this is the situation the
                // "agreement text without the language" gate tests.
                File.WriteAllText(Path.Combine(box.Rmds, "agree_0001.xml"), "<CSPAgreeText Format=\"0001\"><Text Lang=\"fr\"><Title>t</Title></Text></CSPAgreeText>");
                string input = box.Survey("eu3.xml", "EOS Utility 3", "<LvDisplay Type=\"EU3\">5</LvDisplay>" + CameraValues);

                // Only this gate runs ConfirmAgreementStatus instead of SendData.
                box.Run(gate == "ConfirmAgreementStatus" ? "ConfirmAgreementStatus" : "SendData", input);

                Assert.Empty(box.ReceivedFiles());
                Assert.False(File.Exists(input));
                Assert.Empty(Directory.GetFiles(box.Temp, "*", SearchOption.AllDirectories));
            }
        }

        /// <summary>
        /// For this model ID, BatteryName must be removed from the camera file and BatteryQuality
        /// kept.
        /// </summary>
        [Fact]
        public void BatteryNameIsRemovedForModel80000350()
        {
            using (var box = new Sandbox())
            {
                box.Consent("EOSUtility3", Eu3Shared);
                string input = box.Survey("eu3.xml", "EOS Utility 3",
                    "<LvDisplay Type=\"EU3\">5</LvDisplay><ModelID Type=\"Camera\">80000350</ModelID><BatteryName Type=\"Camera\">LP-E6</BatteryName><BatteryQuality Type=\"Camera\">2</BatteryQuality>");

                box.Run("SendData", input);

                Assert.Equal(new[] { "ProgressDays=90", "DevID=80000350", "ModelID=80000350", "BatteryQuality=2" },
                    Values(box.ReceivedFiles().Single(f => AppName(f) == "Camera")));
            }
        }

        [Fact]
        public void TwoCommandsInOneRunSendAllFilesAndKeepACopyOfEachInput()
        {
            using (var box = new Sandbox())
            {
                box.Consent("EOSUtility3", Eu3Shared);
                box.Consent("DigitalPhotoProfessional4", Sandbox.CspKey);
                string log = box.CspLog();
                string eu3 = box.Survey("eu3.xml", "EOS Utility 3", "<LvDisplay Type=\"EU3\">5</LvDisplay>" + CameraValues);
                string dpp4 = box.Survey("dpp4.xml", "Digital Photo Professional 4", "<Value Type=\"DPP4\">v</Value>");

                // Commands and input paths are both joined with '|', and are paired by position.
                box.Run("SendData|SendData_DPP4", eu3 + "|" + dpp4);

                Assert.Equal(new[] { "Camera", "Digital Photo Professional 4", "EOS Utility 3" }, box.ReceivedFiles().Select(AppName).OrderBy(n => n));
                // One received copy is kept for each of the two inputs.
                Assert.Equal(2, Directory.GetFiles(log, "received_*.xml").Length);
                // The survey queue folder must no longer exist after both sends.
                Assert.False(Directory.Exists(box.SurveyQueue));
            }
        }

        /// <summary>
        /// An unknown second command, or a second input path that does not exist, must stop the
        /// whole run. No file is sent, the first input stays where it is and Temp is left empty.
        /// </summary>
        [Theory]
        [InlineData("SendData|SendData_Unknown", false)]
        [InlineData("SendData|SendData_DPP4", true)]
        public void BadParametersMoveAndSendNothing(string commands, bool secondPathMissing)
        {
            using (var box = new Sandbox())
            {
                box.Consent("EOSUtility3", Eu3Shared);
                string first = box.Survey("eu3.xml", "EOS Utility 3", "<LvDisplay Type=\"EU3\">5</LvDisplay>" + CameraValues);
                // The second input has no camera values, so it would only add an application file
                // if it were sent.
                string second = box.Survey("second.xml", "EOS Utility 3", "<LvDisplay Type=\"EU3\">6</LvDisplay>");
                if (secondPathMissing)
                {
                    File.Delete(second);
                }

                box.Run(commands, first + "|" + second);

                Assert.Empty(box.ReceivedFiles());
                Assert.True(File.Exists(first));
                Assert.Empty(Directory.GetFileSystemEntries(box.Temp));
            }
        }
    }
}
