/*
 * Appends each message plus CRLF to the file at FilePath, and does nothing while FilePath is null
 * or empty.
 */
using System.IO;

namespace CameraSurveyProgram
{
    static class Logging
    {
        public static string FilePath { get; set; }

        public static void WriteLog(string s)
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                string saveStr = s + "\r\n";
                File.AppendAllText(FilePath, saveStr);
            }
        }
    }
}
