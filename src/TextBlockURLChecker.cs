using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CameraSurveyProgram
{
    /// <summary>
    /// Shows the http:// and https:// addresses of the agreement text as links.
    /// </summary>
    public static class TextBlockURLChecker
    {
        /// <summary>
        /// An address runs over the characters an URL may hold and ends at the first other one,
        /// such as a space, a line break or a full-width character.
        /// </summary>
        private static readonly Regex UrlPattern = new Regex(@"https?://[A-Za-z0-9\-._~:/?#\[\]@!$&'()*+,;=%]+");

        /// <summary>
        /// Cuts the text into its pieces in order, each either plain text or one address. Joined
        /// again, the pieces give back the text.
        /// </summary>
        public static List<(string Text, bool IsLink)> CreateHyperLinkList(string text)
        {
            var pieces = new List<(string Text, bool IsLink)>();
            int position = 0;
            foreach (Match match in UrlPattern.Matches(text))
            {
                if (match.Index > position)
                {
                    pieces.Add((text.Substring(position, match.Index - position), false));
                }
                pieces.Add((match.Value, true));
                position = match.Index + match.Length;
            }
            if (position < text.Length)
            {
                pieces.Add((text.Substring(position), false));
            }
            return pieces;
        }

        /// <summary>
        /// Replaces the TextBlock's inlines with a Run for each plain piece and a Hyperlink for each
        /// address. A click raises Hyperlink.RequestNavigate on the TextBlock.
        /// </summary>
        public static void FillHyperLinks(TextBlock textBlock, List<(string Text, bool IsLink)> pieces)
        {
            textBlock.Inlines.Clear();
            foreach (var piece in pieces)
            {
                if (piece.IsLink)
                {
                    textBlock.Inlines.Add(new Hyperlink(new Run(piece.Text)) { NavigateUri = new System.Uri(piece.Text) });
                }
                else
                {
                    textBlock.Inlines.Add(new Run(piece.Text));
                }
            }
        }
    }
}
