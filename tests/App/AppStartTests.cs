/*
 * Starts the whole app once through AndroidLauncher, with a local HttpListener serving its pages,
 * and drives it with text commands passed to Launcher.Process ("settings", "trigger", "js", "key",
 * "tap"). The tests check what reaches services taken from the app's container, the WebView and
 * the lines the launcher writes into AppFixture.Output. Every test in the class shares one
 * AppFixture, so WebView source, settings and subscriptions carry from test to test, and several
 * tests set the page source back when they finish. Most effects arrive asynchronously, so
 * assertions poll through AppFixture.Eventually.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android;
using Auth0.OidcClient;
using Devices;
using HarmonyApp;
using HarmonyApp.Models;
using HarmonyApp.Peripherals;
using HarmonyApp.Views;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using Launcher;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Harmony.Tests.App;

/// <summary>
/// The app started once, as the launcher starts it, with its web page served on 127.0.0.1: "/" (after login) and
/// "/logged-out" load, "/flaky" answers 404 until Healthy is set.
/// </summary>
public sealed class AppFixture : IDisposable
{
    /// <summary>
    /// Serves BaseUrl: every path answers 200 with an empty HTML document, except "/flaky" while
    /// Healthy is false.
    /// </summary>
    private readonly HttpListener pageServer = new();
    /// <summary>
    /// Read before the app starts, so Dispose can put the process-wide flag back after the app has
    /// set it.
    /// </summary>
    private readonly bool appBefore = HardwareInformation.App;
    /// <summary>
    /// Filled by LineWriter and never cleared, so tests count matching lines before and after a
    /// command instead of looking for a line's presence.
    /// </summary>
    public readonly ConcurrentQueue<string> Output = new();
    /// <summary>
    /// Volatile because Serve reads it on another thread while tests write it.
    /// </summary>
    public volatile bool Healthy;

    public AppFixture()
    {
        // Binding to port 0 makes the system choose a free port, and the probe is stopped at once
        // so the HttpListener can take that port for BaseUrl.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        pageServer.Prefixes.Add(BaseUrl);
        pageServer.Start();
        // Not awaited: Serve keeps taking requests until the listener is closed in Dispose.
        _ = Serve();
        // The configure callback makes the app's post-login page BaseUrl and its post-logout page
        // BaseUrl + "logged-out". The last argument gives each fixture a new temporary directory.
        Launcher = AndroidLauncher.Start(new LineWriter(Output),
            services =>
            {
                var auth0 = services.GetRequiredService<Auth0Options>();
                (auth0.PostLoginWebViewSource, auth0.PostLogoutWebViewSource) = (BaseUrl, BaseUrl + "logged-out");
            },
            Directory.CreateTempSubdirectory("app-tests").FullName);
        Page = Launcher.Services.GetRequiredService<MainPage>();
    }

    public string BaseUrl { get; }
    public AndroidLauncher Launcher { get; }
    public MainPage Page { get; }
    /// <summary>
    /// Looked up by name on every read, so it always reflects the page's current tree.
    /// </summary>
    public LoadingView LoadingView => Page.FindByName<LoadingView>("LoadingView");

    /// <summary>
    /// Runs the condition through AndroidHost.Invoke every 20 ms and fails with an assertion after
    /// ten seconds. A condition that never becomes true therefore costs about ten seconds.
    /// </summary>
    public static void Eventually(Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        while (!AndroidHost.Invoke(condition))
        {
            Assert.True(DateTime.UtcNow < until, "condition not met in time");
            Thread.Sleep(20);
        }
    }

    private async Task Serve()
    {
        while (pageServer.IsListening)
        {
            var context = await pageServer.GetContextAsync();
            // Only the exact path counts: "/flaky" with Healthy false gives 404, while "/" or
            // "/logged-out" give 200.
            context.Response.StatusCode = context.Request.Url!.AbsolutePath == "/flaky" && !Healthy ? 404 : 200;
            context.Response.Close(Encoding.UTF8.GetBytes("<html></html>"), false);
        }
    }

    /// <summary>
    /// The launcher stops before the page server closes. Closing the listener makes IsListening
    /// false, which ends the Serve loop.
    /// </summary>
    public void Dispose()
    {
        Launcher.Stop();
        pageServer.Close();
        HardwareInformation.App = appBefore;
    }

    /// <summary>
    /// Captures only whole lines. The base TextWriter's Write(char) does nothing, so text written
    /// without a line end is not recorded.
    /// </summary>
    private sealed class LineWriter(ConcurrentQueue<string> lines) : TextWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
        public override void WriteLine(string? value) => lines.Enqueue(value ?? string.Empty);
    }
}

/// <summary>In "Network" because the app sets HardwareInformation.App, which is process-wide.</summary>
[Collection("Network")]
public partial class AppStartTests(AppFixture app) : IClassFixture<AppFixture>, IAsyncLifetime
{
    /// <summary>
    /// The same port is used for the KeyenceBlDevice listener and for the settings that point the
    /// app at it.
    /// </summary>
    private const int KeyencePort = 19014;
    /// <summary>
    /// Set only by ListKeyence. DisposeAsync uses it to decide whether there is a reader to remove.
    /// </summary>
    private KeyenceBlDevice? keyence;

    private ScanningPeripheralManager Manager => app.Launcher.Services.GetRequiredService<ScanningPeripheralManager>();

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>The sign-in page signs in again, and a test that listed the Keyence reader takes it out of the settings.</summary>
    public async Task DisposeAsync()
    {
        // Some tests replace the sign-in hook with one that refuses. Resetting it after every test
        // keeps a refusal from reaching later tests.
        Auth0Client.SignInPage = _ => null;
        if (keyence == null) return;
        // Sends an empty peripheral list and waits until no groups remain before disposing the
        // device, so the app has dropped it first.
        app.Launcher.Process("""settings {"Peripherals":[]}""");
        AppFixture.Eventually(() => Manager.PeripheralGroups!.Count == 0);
        await keyence.DisposeAsync();
    }

    /// <summary>The backend sends settings listing the Keyence stand-in; returns once the app is connected to it.</summary>
    private void ListKeyence()
    {
        // Created before the settings are sent, so the device is already listening when the app
        // first tries to connect.
        keyence = new KeyenceBlDevice(KeyencePort);
        app.Launcher.Process($$"""settings {"Peripherals":[{"PeripheralType":"KeyenceBl","IpAddress":"127.0.0.1","Port":{{KeyencePort}}}]}""");
        AppFixture.Eventually(() => Manager.PeripheralGroups!.SelectMany(g => g.Peripherals)
            .Any(p => p.PeripheralInstance?.ConnectionState == ConnectionStateEnum.Connected));
    }

    [Fact]
    public void NetworkReaderInTheSettings_IsConnected_AndABarcodeReadTriggerReturnsItsBarcode()
    {
        // Subscribes before the reader is listed and the trigger is sent, so no action can be
        // missed.
        var actions = new BlockingCollection<ReadPointAction>();
        app.Launcher.Services.GetRequiredService<IActionProcessorInterface>().OnAction += actions.Add;
        ListKeyence();

        app.Launcher.Process("""trigger {"Type":"BarcodeRead"}""");

        Assert.True(actions.TryTake(out var action, 5000));
        Assert.Equal((ReadPointActionType.BarcodeRead, "4901234567894"), (action.Type, action.Barcode.Value));
    }

    [Fact]
    public void ChangePeripheralGroupActiveFromThePage_StopsTheGroup_AndAgainStartsIt()
    {
        ListKeyence();
        var group = Manager.PeripheralGroups!.Single();
        // A type 3 message carrying the group's Id toggles the group's Active state. Sending it
        // twice stops the group and then starts it again.
        var toggle = $$"""js {"type":3,"data":{{group.Id}}}""";

        app.Launcher.Process(toggle);
        // The device's ConnectionCount falls to 0 only once the app has closed its socket.
        AppFixture.Eventually(() => group.Active == false && keyence!.ConnectionCount == 0);

        app.Launcher.Process(toggle);
        AppFixture.Eventually(() => group.Active == true && keyence!.ConnectionCount == 1);
    }

    [Fact]
    public void Start_LoadsThePageWithTheBridgeScriptAndHidesTheLoadingView()
    {
        // The loading view hides once the first page has loaded. The assertions below depend on
        // that load.
        AppFixture.Eventually(() => !app.LoadingView.IsVisible);

        // The most recently created WebView is the one the page uses.
        var webView = AndroidHost.WebViews.Last();
        Assert.True(HardwareInformation.App);
        Assert.Equal(app.BaseUrl, webView.Url);
        Assert.True(webView.Settings.JavaScriptEnabled);
        Assert.Contains("function invokeCSharpAction(data){jsBridge.invokeCodeInCs(data);}", webView.EvaluatedScripts);
    }

    [Fact]
    public void FailedLoad_ShowsTheErrorState_AndReloadLoadsAgain()
    {
        // Cleared before the source changes, so the first load of "/flaky" gets the 404.
        app.Healthy = false;
        AndroidHost.Invoke(() => app.Page.WebView.Source = app.BaseUrl + "flaky");
        var reload = app.LoadingView.FindByName<Button>("ReloadButton");
        AppFixture.Eventually(() => app.LoadingView.IsVisible && reload.IsVisible);

        app.Healthy = true;
        // The page turns healthy before Reload is tapped, so the reload gets 200 and the loading
        // view can hide.
        app.Launcher.Process("tap Reload");

        AppFixture.Eventually(() => !app.LoadingView.IsVisible);
        // Points the page back at BaseUrl for the tests that share the fixture.
        AndroidHost.Invoke(() => app.Page.WebView.Source = app.BaseUrl);
    }

    [Fact]
    public void TriggerReadPointFromThePage_ReachesTheTriggerProcessor()
    {
        var received = new BlockingCollection<ReadPointTrigger>();
        app.Launcher.Services.GetRequiredService<ITriggerProcessorInterface>().OnTrigger += received.Add;

        // A type 1 message carries a trigger; its type and readPointId must arrive unchanged.
        app.Launcher.Process("""js {"type":1,"data":{"type":"BarcodeRead","readPointId":"rp-1"}}""");

        Assert.True(received.TryTake(out var trigger, 5000));
        Assert.Equal((ReadPointTriggerType.BarcodeRead, "rp-1"), (trigger.Type, trigger.ReadPointId));
    }

    [Fact]
    public void UpdateReaderStatusAndBridgeReady_SendThePeripheralGroupsToThePage()
    {
        // Both type 2 and type 9 messages each send this page call. The count starts from the
        // existing total, so if 3 lines are already there the test waits for at least 5.
        const string status = """page window.harmony.receive({"type":2,"data":[]})""";
        var before = app.Output.Count(l => l == status);

        app.Launcher.Process("""js {"type":2}""");
        app.Launcher.Process("""js {"type":9}""");

        AppFixture.Eventually(() => app.Output.Count(l => l == status) >= before + 2);
    }

    [Fact]
    public void MalformedPageMessage_IsDroppedWithoutReachingTheApp()
    {
        var received = 0;
        Action<ReadPointTrigger> count = _ => received++;
        app.Launcher.Services.GetRequiredService<ITriggerProcessorInterface>().OnTrigger += count;

        var error = Record.Exception(() =>
        {
            // One message is cut-off JSON and the other is a literal null. Record.Exception turns
            // any throw into a value, so neither may throw.
            app.Launcher.Process("""js {"type":1,"data":{"type":""");
            app.Launcher.Process("js null");
        });

        // Unsubscribed before the assertions, so a failure does not leave the counter attached for
        // later tests.
        app.Launcher.Services.GetRequiredService<ITriggerProcessorInterface>().OnTrigger -= count;
        Assert.Null(error);
        Assert.Equal(0, received);
    }

    [Fact]
    public void ClearCacheAndSyncWorkspaceColors_ReachTheWebViewAndTheAppColour()
    {
        var webView = AndroidHost.WebViews.Last();
        // Baseline for this WebView, because earlier tests may already have cleared its cache.
        var clears = webView.CacheClears;

        app.Launcher.Process("""js {"type":5}""");
        app.Launcher.Process("""js {"type":6,"data":{"primary":"#112233"}}""");

        // The type 5 message must raise CacheClears by exactly one, and the type 6 message must
        // set the app's "Primary" resource to the colour it sent.
        AppFixture.Eventually(() => webView.CacheClears == clears + 1 &&
                                    Microsoft.Maui.Controls.Application.Current!.Resources["Primary"].Equals(Microsoft.Maui.Graphics.Color.FromArgb("#112233")));
    }

    [Fact]
    public void SyncWorkspaceColors_RecoloursTheLoadingView()
    {
        app.Launcher.Process("""js {"type":6,"data":{"primary":"#445566"}}""");

        AppFixture.Eventually(() => app.LoadingView.BackgroundColor.Equals(Microsoft.Maui.Graphics.Color.FromArgb("#445566")));
    }

    [Fact]
    public void KeyPress_ReachesTheKeyEventCallbacksOnlyWhenTheKeyChanges()
    {
        var received = new BlockingCollection<(int, bool)>();
        // The callback is registered under this test instance as the key and removed under the
        // same key at the end.
        KeyEventBroadcastReceiver.AddKeyEventCallback(this, (code, pressed) => received.Add((code, pressed)));

        app.Launcher.Process("key 188 down");
        // A second "down" for a key that is already down must not be delivered, so only (188,
        // true) and (188, false) arrive.
        app.Launcher.Process("key 188 down");
        app.Launcher.Process("key 188 up");

        Assert.True(received.TryTake(out var first, 5000));
        Assert.True(received.TryTake(out var second, 5000));
        Assert.Equal(((188, true), (188, false)), (first, second));
        // A 200 ms wait shows that no third event follows.
        Assert.False(received.TryTake(out _, 200));
        KeyEventBroadcastReceiver.RemoveKeyEventCallBack(this);
    }

    [Fact]
    public void SettingsFromTheBackend_ReachTheApp()
    {
        var settings = app.Launcher.Services.GetRequiredService<ISettingsInterface>();

        // Asserted right after Process without polling, so the settings must already be applied
        // when Process returns.
        app.Launcher.Process("""settings {"Rfid":{"Mode":"Triggered"}}""");

        Assert.Equal(Mode.Triggered, settings.Settings.Rfid.Mode);
    }
}
