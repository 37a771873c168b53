// Stands in for the platform that runs the MAUI app (WinUI on Windows, Android on phones), which
// has no Linux backend. It gives the app one UI thread, the Essentials services (in memory; the
// share sheet and file picker as printed text and the `file` command) and, in place of a screen,
// typed commands, one a line on standard input. It starts the real program through
// MauiProgram.CreateMauiApp() and the App's own window.
//   dotnet run --project stubs/HeadlessHost        (then type `help`)
namespace HeadlessHost;

public static class Program
{
    public static void Main()
    {
        Console.WriteLine("ClipAssist headless host: one command a line (help lists them, quit ends).");
        new Platform(Console.Out).Run(Console.ReadLine);
    }
}
