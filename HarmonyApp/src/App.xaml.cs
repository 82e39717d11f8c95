using AsyncAwaitBestPractices;
using Backend;
using HarmonyReaderCommon.Interfaces;
using Microsoft.Maui.Controls;
using Serilog;

namespace HarmonyApp;

public partial class App : Application
{
    private static readonly ILogger Log = Serilog.Log.ForContext<App>();
    private readonly IServiceProvider serviceProvider;

    /// <summary>
    /// The page is resolved only when the window is created, after the resources above are loaded,
    /// because its views look up the Primary colour.
    /// </summary>
    public App(IServiceProvider serviceProvider)
    {
        InitializeComponent();
        this.serviceProvider = serviceProvider;
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(serviceProvider.GetRequiredService<MainPage>());
    }

    /// <summary>
    /// The backend connection runs for the whole life of the app.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        var cancellation = serviceProvider.GetRequiredService<ICancellationInterface>();
        serviceProvider.GetRequiredService<StandInBackend>().Run(cancellation.GetCancellationToken())
            .SafeFireAndForget(ex => Log.Error(ex, "Exception in the backend connection"));
    }
}
