// Stand-in for the Android host's launch of the app (see AndroidLauncher): starts it and feeds it standard input.
// Arguments "<brand> <model>" say which device it runs on (e.g. "Zebra TC20"; default a generic Android device).
using Android.OS;
using Launcher;

if (args.Length == 2)
{
    (Build.Brand, Build.Model) = (args[0], args[1]);
}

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
