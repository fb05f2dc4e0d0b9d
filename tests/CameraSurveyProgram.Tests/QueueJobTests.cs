/*
 * Runs the launcher in a Sandbox and checks the survey queue under its TMPDIR. Files already
 * queued are sent along with a run's own input, and a queued file that is too old is dropped. An
 * input left by a run that stops, or that is past its restart limit, waits in the queue until the
 * next run sends it. QueueJobTests build DPP4 surveys on a box whose consent sits under CspKey.
 * RestartJobTests start processes named CameraSurveyProgram, so they sit in a collection that
 * never runs in parallel with other collections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CameraSurveyProgram.Tests
{
    public class QueueJobTests
    {
        private static string Dpp4Survey(Sandbox box, string fileName, string value)
        {
            // Each survey carries its own text in one DPP4 Value element, so that SentValues can
            // tell the received files apart.
            return box.Survey(fileName, "Digital Photo Professional 4", "<Value Type=\"DPP4\">" + value + "</Value>");
        }

        private static string[] SentValues(Sandbox box)
        {
            // Sorting makes the assertions independent of the order in which the files were sent
            // or named.
            return box.ReceivedFiles().Select(f => f.Descendants("Value").Single().Value).OrderBy(v => v).ToArray();
        }

        private static Sandbox Dpp4Box()
        {
            var box = new Sandbox();
            // Consent to CspKey stores the country under the value name "Country", because that
            // key ends in CameraSurveyProgram.
            box.Consent("DigitalPhotoProfessional4", Sandbox.CspKey);
            return box;
        }

        [Fact]
        public void QueuedSurveysAreResentAndOldOnesDropped()
        {
            using (var box = Dpp4Box())
            {
                string queue = box.SurveyQueue;
                Directory.CreateDirectory(queue);
                File.Move(Dpp4Survey(box, "q.xml", "queued"), Path.Combine(queue, "SendData_DPP420261201_101010_100.xml"));
                string old = Path.Combine(queue, "SendData_DPP420261120_101010_100.xml");
                File.Move(Dpp4Survey(box, "o.xml", "old"), old);
                // The file's last write time is set eleven days back, and the assertions below
                // expect it to be neither sent nor left in the queue.
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-11));

                box.Run("SendData_DPP4", Dpp4Survey(box, "own.xml", "own"));

                Assert.Equal(new[] { "own", "queued" }, SentValues(box));
                // The queue folder itself must be gone once every file in it is sent or dropped.
                Assert.False(Directory.Exists(queue));
            }
        }

        [Fact]
        public void AnInputQueuedByARunThatStopsIsSentByTheNextRun()
        {
            using (var box = Dpp4Box())
            {
                // With DISPLAY empty, the run is expected to stop without sending, and the asserts
                // check that its own input is left as the single queued file.
                box.Environment["DISPLAY"] = "";
                box.Run("SendData_DPP4", Dpp4Survey(box, "first.xml", "first"));

                Assert.Single(Directory.GetFiles(box.SurveyQueue));
                Assert.Empty(box.ReceivedFiles());

                box.Environment["DISPLAY"] = System.Environment.GetEnvironmentVariable("DISPLAY");
                box.Run("SendData_DPP4", Dpp4Survey(box, "second.xml", "second"));

                // The second run sends its own input and the one queued by the first run.
                Assert.Equal(new[] { "first", "second" }, SentValues(box));
            }
        }

        [Fact]
        public void QueuedErrorLogsAreResentToTheirServer()
        {
            using (var box = new Sandbox())
            {
                // This comes before Run because it sets the CSP_UPLOAD_* variables that each later
                // run inherits.
                box.StartUploadServer();
                box.Consent("EOSUtility3", SurveyJobTests.Eu3Shared);
                string queue = Path.Combine(box.Temp, "CameraSurveyProgramErrLog");
                Directory.CreateDirectory(queue);
                // The queued log name starts with "dev#", and the assertion expects it to be
                // stored under errlog/dev with model_id M9, while the run's own input goes to
                // errlog/prd with M1.
                File.WriteAllText(Path.Combine(queue, "dev#1_M9_S9_F9_E9.bin"), "queued log");

                box.Run("SendErrLogData", box.Input("1_M1_S1_F1_E1.bin", "own log"));

                // Key is the GET path, which the upload server used as the folder name, and
                // model_id comes from the query it kept.
                Assert.Equal(new[] { "errlog/dev M9", "errlog/prd M1" },
                    box.StoredUploads().Select(u => u.Key + " " + u.Value["model_id"]).OrderBy(u => u));
                Assert.False(Directory.Exists(queue));
            }
        }

        [Fact]
        public void PastTheRestartLimitInputsAreOnlyQueued()
        {
            using (var box = Dpp4Box())
            {
                string input = Dpp4Survey(box, "first.xml", "first");

                // With -restartcount 6 the run moves its input into the queue and sends nothing,
                // whereas RestartJobTests expect a count of 5 to restart instead.
                box.Run("SendData_DPP4", input, "-restartcount", "6");

                Assert.False(File.Exists(input));
                Assert.Single(Directory.GetFiles(box.SurveyQueue, "SendData_DPP4*.xml"));
                Assert.Empty(box.ReceivedFiles());

                box.Run("SendData_DPP4", Dpp4Survey(box, "second.xml", "second"));

                Assert.Equal(new[] { "first", "second" }, SentValues(box));
            }
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running beside any other test collection.
    /// </summary>
    [CollectionDefinition("Restart", DisableParallelization = true)]
    public class RestartCollection
    {
    }

    /// <summary>
    /// Starts processes named CameraSurveyProgram, which every run of the program counts: it must
    /// not run beside the other job tests.
    /// </summary>
    [Collection("Restart")]
    public class RestartJobTests
    {
        /// <summary>
        /// The input stays in place while Run returns, and disappears later once the restarted run
        /// moves it to the queue. The two other processes keep that run from sending.
        /// </summary>
        [Fact]
        public void AnotherCopyRunningRestartsTheRunThroughCmd()
        {
            using (var box = new Sandbox())
            {
                box.Consent("DigitalPhotoProfessional4", Sandbox.CspKey);
                string copy = Path.Combine(box.Root, "CameraSurveyProgram");
                // This is a copy of /bin/sleep named CameraSurveyProgram. Each of the two copies
                // started with "120" sleeps two minutes, which is long enough for the whole test.
                File.Copy("/bin/sleep", copy);
                Process.Start("chmod", "+x \"" + copy + "\"").WaitForExit();
                var others = Enumerable.Range(0, 2).Select(i => Process.Start(copy, "120")).ToArray();
                try
                {
                    // Commands that the run starts are looked up in StubsDir before the inherited
                    // PATH.
                    box.Environment["PATH"] = Sandbox.StubsDir + ":" + System.Environment.GetEnvironmentVariable("PATH");
                    // The space in the file name checks that the path survives the command line of
                    // the restart.
                    string input = box.Survey("with space.xml", "Digital Photo Professional 4", "<Value Type=\"DPP4\">v</Value>");

                    box.Run("SendData_DPP4", input, "-restartcount", "5");

                    Assert.True(File.Exists(input));
                    string queue = box.SurveyQueue;
                    // The loop waits at most 600 × 100 ms = 60 s for the restarted run to take the
                    // input away.
                    for (int i = 0; i < 600 && File.Exists(input); i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.False(File.Exists(input));
                    // These two further seconds let a late send reach Received before the test
                    // asserts that nothing arrived.
                    Thread.Sleep(2000);
                    Assert.Single(Directory.GetFiles(queue, "SendData_DPP4*.xml"));
                    Assert.Empty(box.ReceivedFiles());
                }
                finally
                {
                    // The sleeping copies are killed even when an assertion fails, since otherwise
                    // they would still count as CameraSurveyProgram processes in later tests.
                    foreach (Process other in others)
                    {
                        other.Kill();
                    }
                }
            }
        }
    }
}
