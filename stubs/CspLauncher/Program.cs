// Stands in for the WPF application host, which cannot start on Linux: like App.OnStartup it
// creates CSPController and waits for Start(), and does no more. CSPController reads the same
// command line as the real exe: mono CspLauncher.exe <commands> <paths> [flags].
namespace CameraSurveyProgram
{
    internal static class CspLauncher
    {
        private static void Main()
        {
            var csp = new CSPController();
            csp.Start().Wait();
        }
    }
}
