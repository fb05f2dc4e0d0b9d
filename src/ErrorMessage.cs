/*
 * Shows a localized error box only when CommandList is set and contains a change-agreement
 * command; otherwise Show does nothing. The message and title are read from the resource manager
 * in the culture named by Lang. A non-zero errorCode is formatted into the message's placeholder.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows;
using CameraSurveyProgram.Properties;
using Resources = CameraSurveyProgram.Properties.Resources;

namespace CameraSurveyProgram
{
    public static class ErrorMessage
    {
        public static List<string> CommandList { get; set; }

        public static string Lang { get; set; }

        public static void Show(string errorID, int errorCode = 0)
        {
            if (null != CommandList)
            {
                if (AppMode.isContainChangeAgreement(CommandList))
                {
                    ResourceManager rm = Resources.ResourceManager;
                    string errorMessage = string.Empty;
                    // Zero means no code, so the resource string is shown unformatted.
                    if (0 == errorCode)
                    {
                        // Lang must hold a culture name that CultureInfo accepts; it is parsed
                        // again for each lookup.
                        errorMessage = rm.GetString(errorID, new CultureInfo(Lang));
                    }
                    else
                    {
                        errorMessage = string.Format(rm.GetString(errorID, new CultureInfo(Lang)), errorCode);
                    }
                    string title = rm.GetString(CommonStrings.ERROR_TITLE, new CultureInfo(Lang));
                    MessageBox.Show(errorMessage, title);
                }
            }
        }
    }
}
