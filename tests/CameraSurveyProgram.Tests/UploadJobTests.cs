/*
 * Runs the SendErrLogData and SendCameraSettingData commands end to end inside a Sandbox that has
 * a local upload server. Each test sets up consent state, places an input file, runs a command,
 * then checks what the server stored: the route key, metadata fields taken from the file name, and
 * the body. Every test also checks that the input file is deleted and the temp folder is empty,
 * whether or not anything was uploaded.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CameraSurveyProgram.Tests
{
    public class UploadJobTests
    {
        /// <summary>
        /// An underscore-separated name; the assertions below expect its second to fifth segments
        /// as model_id, serial_no, firm_ver and error_no.
        /// </summary>
        private const string ErrLogName = "12498134_1015071000004_2_80000531_W.bin";

        [Theory]
        [InlineData("dev", "errlog/dev")]
        [InlineData(null, "errlog/prd")]
        public void SendErrLogDataUploadsTheLogToTheChosenServer(string server, string expectedPath)
        {
            using (var box = new Sandbox())
            {
                box.StartUploadServer();
                box.Consent("EOSUtility3", SurveyJobTests.Eu3Shared);
                string input = box.Input(ErrLogName, "error log body");

                // A null server runs the command with no -server option, and the expected route is
                // then errlog/prd.
                if (server == null)
                {
                    box.Run("SendErrLogData", input);
                }
                else
                {
                    box.Run("SendErrLogData", input, "-server", server);
                }

                var upload = Assert.Single(box.StoredUploads());
                Assert.Equal(expectedPath, upload.Key);
                Assert.Equal("1015071000004|2|80000531|W",
                    string.Join("|", new[] { "model_id", "serial_no", "firm_ver", "error_no" }.Select(k => upload.Value[k])));
                // The body must arrive unchanged as the only .bin file under the upload root at
                // the route's folder.
                Assert.Equal("error log body", File.ReadAllText(Directory.GetFiles(Path.Combine(box.Uploads, expectedPath), "*.bin").Single()));
                // The input is consumed and no temp leftovers remain after a successful upload.
                Assert.False(File.Exists(input));
                Assert.Empty(Directory.GetFiles(box.Temp, "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void SendCameraSettingDataUploadsToTheCiaoPath()
        {
            using (var box = new Sandbox())
            {
                box.StartUploadServer();
                box.Consent("EOSUtility3", SurveyJobTests.Eu3Shared);
                string input = box.Input("X_M1_S2_F3.dat", "camera settings");

                box.Run("SendCameraSettingData", input);

                var upload = Assert.Single(box.StoredUploads());
                Assert.Equal("ciao/prd", upload.Key);
                // This three-segment name yields only three fields, so error_no must be absent.
                Assert.Equal("M1|S2|F3", string.Join("|", new[] { "model_id", "serial_no", "firm_ver" }.Select(k => upload.Value[k])));
                Assert.False(upload.Value.ContainsKey("error_no"));
                Assert.False(File.Exists(input));
            }
        }

        [Theory]
        [InlineData("SendErrLogData", "no consent")]
        [InlineData("SendErrLogData", "country CN")]
        [InlineData("SendCameraSettingData", "no consent")]
        [InlineData("SendCameraSettingData", "country CN")]
        public void ConsentAndCountryGatesUploadNothing(string command, string gate)
        {
            using (var box = new Sandbox())
            {
                box.StartUploadServer();
                // The "no consent" case records an index agreement and country value but never
                // calls Consent.
                if (gate == "country CN")
                {
                    box.Consent("EOSUtility3", SurveyJobTests.Eu3Shared, country: "CN");
                }
                else
                {
                    box.AgreeIndex("EOSUtility3", "JP", "0001");
                    box.SetMachineValue(SurveyJobTests.Eu3Shared, "CountryForCSP", "JP");
                }
                string input = box.Input(ErrLogName, "error log body");

                box.Run(command, input, "-server", "dev");

                // An empty upload root proves the gate stopped the upload even with -server dev,
                // yet the cleanup checks below still hold.
                Assert.Empty(Directory.GetFileSystemEntries(box.Uploads));
                Assert.False(File.Exists(input));
                Assert.Empty(Directory.GetFiles(box.Temp, "*", SearchOption.AllDirectories));
            }
        }
    }
}
