/*
 * The constructor lays out the folders and the two Desktop URL files, sets the child environment
 * and seeds the machine culture. Consent, AgreeIndex and the Set*Value methods then write Mono's
 * file-based registry and the agreement index that a run reads. Anything added to Environment,
 * including by StartUploadServer, must come before Run, which copies it into the mono process and
 * waits for the end. ReceivedFiles and StoredUploads read what was sent. Dispose stops the upload
 * server and deletes Root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;

namespace CameraSurveyProgram.Tests
{
    /// <summary>
    /// One machine for one job test: its own HOME (Desktop, HKEY_CURRENT_USER), TMPDIR and
    /// MONO_REGISTRY_PATH (HKEY_LOCAL_MACHINE), an agreement index folder named by
    /// Desktop/CSP_RMDS_URL.txt and a receiving folder named by Desktop/CSP_PESP_URL.txt. Runs start
    /// the launcher as a child process under Mono.
    /// </summary>
    internal sealed class Sandbox : IDisposable
    {
        public const string CspKey = @"SOFTWARE\Selnevel_Inc_IC\CameraSurveyProgram";
        public const string AgreeHistoryKey = CspKey + @"\AgreeHistory";

        /// <summary>
        /// Both values come from AssemblyMetadata attributes on the test assembly. A missing key
        /// makes First throw during type initialisation, so every test that uses Sandbox fails.
        /// </summary>
        public static readonly string StubsDir = Metadata("StubsDir");
        public static readonly string OutputPart = Metadata("OutputPart");

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each box has its own Root.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "csp-test-" + Guid.NewGuid().ToString("N"));
        public string Home => Path.Combine(Root, "home");
        public string Desktop => Path.Combine(Home, "Desktop");
        public string Temp => Path.Combine(Root, "tmp");
        /// <summary>
        /// This is the queue path a run sees through TMPDIR.
        /// </summary>
        public string SurveyQueue => Path.Combine(Temp, "CameraSurveyProgram");
        public string Received => Path.Combine(Root, "received");
        public string Rmds => Path.Combine(Root, "rmds");
        public string Uploads => Path.Combine(Root, "uploads");
        /// <summary>
        /// This is copied into each child at Run, so a change affects only later runs, as the
        /// DISPLAY test relies on.
        /// </summary>
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();
        private Process uploadServer;

        public Sandbox()
        {
            foreach (string dir in new[] { Desktop, Temp, Received, Rmds, Uploads, Path.Combine(Root, "reg"), Path.Combine(Root, "in") })
            {
                Directory.CreateDirectory(dir);
            }
            // The RMDS address keeps a trailing slash, and the PESP folder has none.
            File.WriteAllText(Path.Combine(Desktop, "CSP_RMDS_URL.txt"), Rmds + "/\n");
            File.WriteAllText(Path.Combine(Desktop, "CSP_PESP_URL.txt"), Received + "\n");
            Environment["HOME"] = Home;
            Environment["TMPDIR"] = Temp;
            Environment["MONO_REGISTRY_PATH"] = Path.Combine(Root, "reg");
            // MONO_IOMAP=all lets Mono match paths regardless of case and of backslashes.
            Environment["MONO_IOMAP"] = "all";
            // Every run finds an en-US culture in the machine hive unless a test overwrites it.
            SetMachineValue(CspKey, "SelectedCulture", "en-US");
        }

        private static string Metadata(string key)
        {
            return typeof(Sandbox).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;
        }

        /// <summary>
        /// Stores the consent answer and the country of an app (its name without spaces), and an
        /// agreement index that lists the country with version 0001.
        /// </summary>
        public void Consent(string appTaskName, string countryKey, AgreeState answer = AgreeState.Agreement, string country = "JP")
        {
            // A key ending in CameraSurveyProgram, as CspKey does, takes the value name "Country",
            // and any other key takes "CountryForCSP".
            SetMachineValue(countryKey, countryKey.EndsWith("CameraSurveyProgram") ? "Country" : "CountryForCSP", country);
            AgreeIndex(appTaskName, country, "0001");
            // For DigitalPhotoProfessional4 the value name is
            // "DigitalPhotoProfessional4__0001__ANY", and the answer is cast to int so that
            // SetValue stores it with type "int".
            SetUserValue(AgreeHistoryKey, appTaskName + "__0001__ANY", (int)answer);
        }

        public void AgreeIndex(string appTaskName, string country, string version)
        {
            // The name is lowercased, so "EOSUtility3" gives
            // csp_eosutility3_agree_index_afterkisa.xml, listing one agreement with URL
            // agree_0001.xml.
            File.WriteAllText(Path.Combine(Rmds, "csp_" + appTaskName.ToLowerInvariant() + "_agree_index_afterkisa.xml"),
                "<CSPAgreeIndex><Agreement Country=\"" + country + "\" Version=\"" + version + "\" URL=\"agree_" + version + ".xml\"/></CSPAgreeIndex>");
        }

        public void SetMachineValue(string key, string name, object value)
        {
            // The machine hive lies under Root/reg, which MONO_REGISTRY_PATH names, and the user
            // hive lies under HOME/.mono/registry.
            SetValue(Path.Combine(Root, "reg", "LocalMachine"), key, name, value);
        }

        public void SetUserValue(string key, string name, object value)
        {
            SetValue(Path.Combine(Home, ".mono", "registry", "CurrentUser"), key, name, value);
        }

        public string GetUserValue(string key, string name)
        {
            string file = ValuesFile(Path.Combine(Home, ".mono", "registry", "CurrentUser"), key);
            // This throws if the key's file or the named value does not exist.
            return XDocument.Load(file).Root.Elements("value").First(e => (string)e.Attribute("name") == name).Value;
        }

        /// <summary>
        /// Mono keeps each registry key as a folder of lower-case names holding values.xml.
        /// </summary>
        private static string ValuesFile(string hive, string key)
        {
            // AgreeHistoryKey, for example, ends in
            // .../camerasurveyprogram/agreehistory/values.xml.
            return Path.Combine(hive, key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
        }

        private static void SetValue(string hive, string key, string name, object value)
        {
            string file = ValuesFile(hive, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XDocument values = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
            // An existing value of the same name is removed first, so setting it again overwrites
            // it and each name appears once.
            values.Root.Elements("value").Where(e => (string)e.Attribute("name") == name).Remove();
            // Only int is written with type "int", and any other value is stored as a string
            // through ToString.
            values.Root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", value is int ? "int" : "string"), value.ToString()));
            values.Save(file);
        }

        /// <summary>
        /// Turns on the run's log and copies: Desktop/CSPLog holding CSPLog.txt. Gives the folder.
        /// </summary>
        public string CspLog()
        {
            string log = Path.Combine(Desktop, "CSPLog");
            Directory.CreateDirectory(log);
            // This empties a CSPLog.txt left by an earlier call.
            File.WriteAllText(Path.Combine(log, "CSPLog.txt"), "");
            return log;
        }

        public string Input(string fileName, string content)
        {
            string path = Path.Combine(Root, "in", fileName);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// A survey input: AppInfo with the app's name and version around the given elements.
        /// </summary>
        public string Survey(string fileName, string appName, string elements)
        {
            return Input(fileName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<CameraSurveyProgram>\n  <AppInfo Name=\"" + appName
                + "\" Version=\"1.2.3\">\n" + elements + "\n  </AppInfo>\n</CameraSurveyProgram>\n");
        }

        /// <summary>
        /// Runs the launcher to its end.
        /// </summary>
        public void Run(params string[] args)
        {
            // The launcher path and each argument are quoted. Run("SendData_DPP4", "/r/in/with
            // space.xml") passes "<launcher>" "SendData_DPP4" "/r/in/with space.xml".
            var start = new ProcessStartInfo("mono")
            {
                Arguments = string.Join(" ", new[] { Path.Combine(StubsDir, "CspLauncher", OutputPart, "CspLauncher.exe") }.Concat(args).Select(Quote)),
                UseShellExecute = false
            };
            foreach (var pair in Environment)
            {
                // These entries add to or override the environment the child inherits from the
                // test process.
                start.EnvironmentVariables[pair.Key] = pair.Value;
            }
            using (Process process = Process.Start(start))
            {
                // After 120000 ms, which is two minutes, the launcher is killed and the test fails
                // with TimeoutException. Processes that the launcher itself started are not waited
                // for.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("the launcher did not end");
                }
            }
        }

        private static string Quote(string arg)
        {
            // A quote inside an argument is escaped with a backslash.
            return "\"" + arg.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Starts the upload server on a free loopback port and points CSPExtLibrary at it.
        /// </summary>
        public void StartUploadServer()
        {
            // Port 0 lets the system pick a free port, which is released again at Stop so that the
            // server can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            uploadServer = Process.Start(new ProcessStartInfo("mono",
                Quote(Path.Combine(StubsDir, "UploadServer", OutputPart, "UploadServer.exe")) + " " + port + " " + Quote(Uploads) + " 300")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Reading the server's first line waits for its "listening on" message, which it
            // prints only after the listener has started.
            uploadServer.StandardOutput.ReadLine();
            Environment["CSP_UPLOAD_BASE_URL"] = "http://127.0.0.1:" + port;
            Environment["CSP_UPLOAD_ID"] = "test-id";
            Environment["CSP_UPLOAD_KEY"] = "test-key";
        }

        /// <summary>
        /// What the upload server stored: the folder below the storage, and the query's fields.
        /// </summary>
        public List<KeyValuePair<string, Dictionary<string, string>>> StoredUploads()
        {
            // Key is the folder below Uploads, so Uploads/errlog/dev/1.query gives "errlog/dev".
            // Each line is split at its first '='.
            return Directory.GetFiles(Uploads, "*.query", SearchOption.AllDirectories).Select(file => new KeyValuePair<string, Dictionary<string, string>>(
                Path.GetDirectoryName(file).Substring(Uploads.Length + 1),
                File.ReadAllLines(file).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1)))).ToList();
        }

        public XDocument[] ReceivedFiles()
        {
            // Files are loaded in path order.
            return Directory.GetFiles(Received).OrderBy(f => f).Select(XDocument.Load).ToArray();
        }

        public void Dispose()
        {
            // The server may already have exited after its 300 seconds.
            if (uploadServer != null && !uploadServer.HasExited)
            {
                uploadServer.Kill();
            }
            try
            {
                // An IOException while deleting is ignored, so a leftover file does not fail the
                // test.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
