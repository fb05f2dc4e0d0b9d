/*
 * Describes one output file: its target tag, name base, XML version and which extra values MakeXml
 * merges in.
 */
namespace CameraSurveyProgram
{
    internal class XmlTypeInfo
    {
        public string AppNameBase { get; set; }
        public string TargetTag { get; set; }
        public bool NeedsPCInfo { get; set; }
        public bool NeedsScreenInfo { get; set; }
        public bool NeedsAppVersion { get; set; }
        public string XmlVersion { get; set; }
    }
}
