/*
 * Sends a list of files to the PESP log server over one native connection. The server URL is the
 * first line of a desktop text file named by CommonStrings.PESP_TEST_SERVER_TEXT when that file
 * exists and the line is non-empty; otherwise it is CommonStrings.PESP_SERVER_URL.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CameraSurveyProgram
{
    public class Transfer
    {
        public void SendData(List<string> fileList)
        {
            string serverPath = GetPESPPath();

            IJPLMCOM com_upload = new IJPLMCOM();
            IntPtr plog = com_upload.OpenServer(serverPath);

            // Each send reports how many files remain, counting the current one: three files are
            // sent with 3, 2 and 1.
            int count = fileList.Count;
            foreach (string filePath in fileList)
            {
                Logging.WriteLog("    send file start");
                if (!com_upload.SendServer(plog, filePath, count))
                {
                    Logging.WriteLog("        send error");
                    // The first failed send stops the loop; the connection is still closed below.
                    break;
                }
                Logging.WriteLog("    send success");
                count--;
            }
            com_upload.CloseServer(plog);
        }

        protected string GetPESPPath()
        {
            string path = GetServerPath(CommonStrings.PESP_TEST_SERVER_TEXT);
            if (string.IsNullOrEmpty(path)) {
                path = CommonStrings.PESP_SERVER_URL;
            }
            Logging.WriteLog("    PESP path " + path);

            return path;
        }

        protected string GetServerPath(string serverText)
        {
            string setFilePath =
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) +
                "\\" +
                serverText;
            string url = string.Empty;
            if (System.IO.File.Exists(setFilePath))
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(setFilePath);
                url = sr.ReadLine();
                sr.Close();
            }

            return url;
        }
    }
}
