using AsyncAwaitBestPractices;
using HarmonyApp.Models;
using HarmonyApp.Peripherals;
using HarmonyApp.Views;
using HarmonyReaderCommon.Interfaces;
using Microsoft.Maui.Controls;
using Serilog;

namespace HarmonyApp;

public partial class MainPage : ContentPage
{
    private static readonly ILogger Log = Serilog.Log.ForContext<MainPage>();
    private readonly ScanningPeripheralManager peripheralManager;
    private readonly ICancellationInterface cancellation;
    private bool peripheralManagerStarted;

    public MainPage(HarmonyWebView webView, ScanningPeripheralManager peripheralManager, ICancellationInterface cancellation,
        Auth0Options auth0Options)
    {
        InitializeComponent();
        this.peripheralManager = peripheralManager;
        this.cancellation = cancellation;
        WebView = webView;

        // The loading view lies over the web view and is hidden once a page has loaded without errors.
        Root.Children.Insert(0, webView);
        webView.PageStartedLoading += () =>
        {
            LoadingView.SetLoadingState();
            LoadingView.IsVisible = true;
        };
        webView.PageLoadingFinished += error =>
        {
            if (error)
            {
                LoadingView.SetErrorState();
            }
            else
            {
                LoadingView.IsVisible = false;
            }
        };
        LoadingView.Reload = webView.Reload;
        webView.Source = auth0Options.PostLoginWebViewSource;
    }

    public HarmonyWebView WebView { get; }

    /// <summary>
    /// Permissions are asked for before the peripheral manager first runs, because the connection
    /// managers need them to find peripherals; later appearances change nothing.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (peripheralManagerStarted)
        {
            return;
        }

        peripheralManagerStarted = true;
        await peripheralManager.EnsurePermissions((title, message) => DisplayAlertAsync(title, message, "OK", "Cancel"));
        peripheralManager.Run(cancellation.GetCancellationToken())
            .SafeFireAndForget(ex => Log.Error(ex, "Exception in running the peripheral manager"));
    }
}
