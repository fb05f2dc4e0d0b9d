/*
 * Checks three pieces of rule code directly, without the launcher. It checks how AppMode
 * classifies single mode names and command lists, and how DataExtractor takes AppInfo elements for
 * one target scope plus a compatible list. It also checks how TextBlockURLChecker cuts text into
 * plain pieces and addresses.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CameraSurveyProgram;
using Xunit;

namespace CameraSurveyProgram.Tests
{
    public class AppModeTests
    {
        [Fact]
        public void SendAndSettingModesFollowTheModeTable()
        {
            Assert.True(AppMode.isSendMode(AppMode.DPP4));
            Assert.False(AppMode.isSettingMode(AppMode.EU3_ErrLog));
            Assert.True(AppMode.isSettingMode(AppMode.ConfirmAgree));
            Assert.False(AppMode.isSendMode(AppMode.ChangeAgree));
            Assert.True(AppMode.isAppMode(AppMode.MRV));
            // A name shaped like a send mode but absent from the mode table is not a mode.
            Assert.False(AppMode.isAppMode("SendData_Unknown"));
        }

        [Fact]
        public void ChangeAgreementIsFoundOnlyInAList()
        {
            Assert.True(AppMode.isChangeAgreement(AppMode.ChangeAgree));
            Assert.False(AppMode.isChangeAgreement(AppMode.ConfirmAgree));
            Assert.True(AppMode.isContainChangeAgreement(new List<string> { AppMode.EU3, AppMode.ChangeAgree }));
            // A null list gives false rather than throwing.
            Assert.False(AppMode.isContainChangeAgreement(null));
        }

        /// <summary>
        /// Each row holds a '|'-separated command list, then the expected answers for PESP,
        /// error-log and camera-setting resends. For example, a bare "SendData" counts as a PESP
        /// send.
        /// </summary>
        [Theory]
        [InlineData("SendErrLogData|SendCameraSettingData", false, true, true)]
        [InlineData("SendErrLogData|SendData_DPP4", true, true, false)]
        [InlineData("ChangeAgreementStatus|ConfirmAgreementStatus", false, false, false)]
        [InlineData("SendData", true, false, false)]
        public void CommandListsChooseTheResends(string commands, bool pesp, bool errLog, bool cameraSetting)
        {
            var list = commands.Split('|').ToList();
            Assert.Equal(pesp, AppMode.isContainPESPSendMode(list));
            Assert.Equal(errLog, AppMode.isContainErrLogSendMode(list));
            Assert.Equal(cameraSetting, AppMode.isContainCameraSettingSendMode(list));
        }
    }

    public class DataExtractorTests
    {
        private static string WriteXml(string appInfo)
        {
            string path = Path.GetTempFileName();
            // The given AppInfo text is wrapped in the CameraSurveyProgram root element, the same
            // root a survey input has.
            File.WriteAllText(path, "<CameraSurveyProgram>" + appInfo + "</CameraSurveyProgram>");
            return path;
        }

        [Fact]
        public void TakesTheTargetScopeAndTheCompatibleList()
        {
            string path = WriteXml(
                "<AppInfo Name=\"EOS Utility 3\" Version=\"3.18\">" +
                "<LvDisplay Type=\"EU3\">5</LvDisplay>" +
                "<ConnectionType>USB</ConnectionType>" +
                "<ModelID Type=\"Camera\">80000421</ModelID>" +
                "<TwoAttributes Type=\"EU3\" Extra=\"x\">7</TwoAttributes>" +
                "<Empty Type=\"EU3\"/>" +
                "</AppInfo>");
            var extractor = new DataExtractor();
            // Expected trace: LvDisplay is kept because its Type is EU3, and ConnectionType is
            // kept because it is in the list. ModelID (Type Camera), TwoAttributes (an extra
            // attribute) and Empty (no value) are all left out.
            extractor.Initialize("EU3", new[] { "ConnectionType" });

            var data = extractor.Extract(path);

            Assert.Equal(new[] { "LvDisplay=5", "ConnectionType=USB" }, data.Select(x => x.Key + "=" + x.Value));
            Assert.Equal("3.18", extractor.AppVersion);
        }

        /// <summary>
        /// Each row lacks one of the AppInfo Name, its Version, or the AppInfo element itself.
        /// </summary>
        [Theory]
        [InlineData("<AppInfo Version=\"1.0\"><A Type=\"EU3\">1</A></AppInfo>")]
        [InlineData("<AppInfo Name=\"EOS Utility 3\"><A Type=\"EU3\">1</A></AppInfo>")]
        [InlineData("<Other Name=\"EOS Utility 3\" Version=\"1.0\"><A Type=\"EU3\">1</A></Other>")]
        public void IsNullWithoutAppInfoNameOrVersion(string appInfo)
        {
            var extractor = new DataExtractor();
            // A compatible list holding only an empty string, so that only the target scope can
            // select elements.
            extractor.Initialize("EU3", new[] { string.Empty });

            Assert.Null(extractor.Extract(WriteXml(appInfo)));
        }
    }

    public class TextBlockURLCheckerTests
    {
        [Theory]
        [InlineData("No address here.", "T:No address here.")]
        [InlineData("See http://a.example/x?y=1 now", "T:See |L:http://a.example/x?y=1|T: now")]
        [InlineData("https://a.example/ and http://b.example/p", "L:https://a.example/|T: and |L:http://b.example/p")]
        [InlineData("one https://a.example/x\nhttps://b.example/y", "T:one |L:https://a.example/x|T:\n|L:https://b.example/y")]
        [InlineData("詳細はhttps://a.example/privacyをご覧ください。", "T:詳細は|L:https://a.example/privacy|T:をご覧ください。")]
        [InlineData("http:// alone", "T:http:// alone")]
        public void CutsTheTextIntoPlainPiecesAndAddresses(string text, string expected)
        {
            var pieces = TextBlockURLChecker.CreateHyperLinkList(text);

            Assert.Equal(expected, string.Join("|", pieces.Select(p => (p.IsLink ? "L:" : "T:") + p.Text)));
            // Joining the pieces again must give back the input unchanged.
            Assert.Equal(text, string.Concat(pieces.Select(p => p.Text)));
        }
    }
}
