// Stand-in for the Android host's launch of the app (see AndroidLauncher): starts it and feeds it standard input.
using Launcher;

var launcher = AndroidLauncher.Start(Console.Out);
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    launcher.Stop();
    Environment.Exit(0);
};

string? line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        if (!launcher.Process(line))
        {
            break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"error {e.GetBaseException().Message}");
    }
}

launcher.Stop();
