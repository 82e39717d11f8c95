/*
 * Hosts the Harmony page and routes its messages to the peripheral manager, the trigger processor,
 * the app resources and an Auth0 client. Incoming messages arrive on a WebView thread in
 * ProcessJsMessage and are dispatched by Type. Outgoing data is serialized to JSON and run as
 * script through EvaluateJavaScript, which, like Reload and ClearCache, moves to the UI thread and
 * reaches the platform through Handler.Invoke. Reader status is pushed when the page asks for it,
 * on BridgeReady, and on every peripheral group change once bridgeReady is set. Login and logout
 * end by changing Source, which the handler then loads.
 */
using System.Text.Json;
using AsyncAwaitBestPractices;
using Auth0.OidcClient;
using HarmonyApp.Models;
using HarmonyApp.Peripherals;
using HarmonyCommon;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyReaderCommon.Interfaces;
using Microsoft.Maui.Controls;
using Serilog;

namespace HarmonyApp.Views;

/// <summary>
/// Shows the Harmony web app and connects its page to the app: the page sends JavaScriptMessages
/// through the bridge, and the app answers by calling window.harmony.receive in the page with a
/// message of the same shape.
/// </summary>
public class HarmonyWebView : View
{
    private static readonly ILogger Log = Serilog.Log.ForContext<HarmonyWebView>();
    /// <summary>
    /// Web defaults give camelCase keys, so the page receives "type" and "data"; the enum type is
    /// written as a number because no converter is added here.
    /// </summary>
    private static readonly JsonSerializerOptions PageJsonOptions = new(JsonSerializerDefaults.Web);

    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(string), typeof(HarmonyWebView));

    private readonly ScanningPeripheralManager peripheralManager;
    private readonly ITriggerProcessorInterface triggerProcessor;
    private readonly Auth0Options auth0Options;
    private readonly Auth0Client auth0Client;
    /// <summary>
    /// This is set only by the BridgeReady message; until then, peripheral group changes are not
    /// pushed to the page.
    /// </summary>
    private bool bridgeReady;

    public HarmonyWebView(ScanningPeripheralManager peripheralManager, ITriggerProcessorInterface triggerProcessor,
        Auth0Options auth0Options)
    {
        this.peripheralManager = peripheralManager;
        this.triggerProcessor = triggerProcessor;
        this.auth0Options = auth0Options;
        auth0Client = new Auth0Client(new Auth0ClientOptions
        {
            Domain = auth0Options.Domain,
            ClientId = auth0Options.ClientId,
            Scope = auth0Options.Scope,
            RedirectUri = auth0Options.RedirectUri,
            PostLogoutRedirectUri = auth0Options.PostLogoutRedirectUri
        });

        // The page learns of every change of the peripheral groups once its bridge is up.
        peripheralManager.PeripheralGroupsChanged += () =>
        {
            if (bridgeReady)
            {
                SendReaderStatus();
            }
        };
    }

    public string Source
    {
        get => (string)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public event Action? PageStartedLoading;
    public event Action<bool>? PageLoadingFinished;

    public void SendPageStartedLoading() => PageStartedLoading?.Invoke();

    public void SendPageLoadingFinished(bool error) => PageLoadingFinished?.Invoke(error);

    /// <summary>
    /// Each command runs on the UI thread and is looked up by name in the handler's command mapper;
    /// with no handler attached it does nothing.
    /// </summary>
    public void Reload() => Dispatcher.Dispatch(() => Handler?.Invoke(nameof(Reload)));

    public void ClearCache() => Dispatcher.Dispatch(() => Handler?.Invoke(nameof(ClearCache)));

    public void EvaluateJavaScript(string script) => Dispatcher.Dispatch(() => Handler?.Invoke(nameof(EvaluateJavaScript), script));

    /// <summary>
    /// Called by the bridge on a WebView thread; anything that touches the view goes through its
    /// dispatcher.
    /// </summary>
    public void ProcessJsMessage(JavaScriptMessage message)
    {
        Log.Debug("Processing message {Type} from the page", message.Type);
        switch (message.Type)
        {
            case JavaScriptMessageType.TriggerReadPoint:
                // Data is a Newtonsoft JToken, so it is converted with Newtonsoft settings from
                // HarmonySerializerOptions rather than with PageJsonOptions.
                var trigger = message.Data.ToObject<ReadPointTrigger>(
                    Newtonsoft.Json.JsonSerializer.Create(HarmonySerializerOptions.GetJsonSerializerOptions));
                triggerProcessor.Trigger(trigger);
                break;
            case JavaScriptMessageType.UpdateReaderStatus:
                SendReaderStatus();
                break;
            case JavaScriptMessageType.ChangePeripheralGroupActive:
                peripheralManager.ChangePeripheralGroupActive(message.Data.ToObject<int>());
                break;
            case JavaScriptMessageType.StartScanningForAvailablePeripheralGroups:
                peripheralManager.StartScanningForAvailablePeripheralGroups();
                break;
            case JavaScriptMessageType.ClearCache:
                ClearCache();
                break;
            case JavaScriptMessageType.SyncWorkspaceColors:
                var primary = Color.FromArgb(message.Data.Value<string>("primary"));
                // Resources are changed on the UI thread because this method runs on a WebView
                // thread.
                Dispatcher.Dispatch(() => Application.Current!.Resources["Primary"] = primary);
                break;
            case JavaScriptMessageType.TriggerAuth0Login:
                // Fire-and-forget keeps the bridge call from waiting on the browser login;
                // exceptions are only logged.
                Login().SafeFireAndForget(ex => Log.Error(ex, "Exception in the login"));
                break;
            case JavaScriptMessageType.TriggerAuth0Logout:
                Logout().SafeFireAndForget(ex => Log.Error(ex, "Exception in the logout"));
                break;
            case JavaScriptMessageType.BridgeReady:
                // The status is sent right away, so the page gets the current groups and not only
                // later changes.
                bridgeReady = true;
                SendReaderStatus();
                break;
            default:
                Log.Warning("Message {Type} from the page is not handled", message.Type);
                break;
        }
    }

    /// <summary>
    /// A failed or cancelled login is only logged; the page stays.
    /// </summary>
    private async Task Login()
    {
        var result = await auth0Client.LoginAsync(new { audience = auth0Options.Audience });
        if (result.IsError)
        {
            Log.Warning("Login failed: {Error}", result.Error);
            return;
        }

        // Setting Source makes the handler's MapSource load the new address; the change is
        // dispatched to the UI thread.
        Dispatcher.Dispatch(() => Source = auth0Options.PostLoginWebViewSource);
    }

    private async Task Logout()
    {
        await auth0Client.LogoutAsync();
        Dispatcher.Dispatch(() => Source = auth0Options.PostLogoutWebViewSource);
    }

    private void SendReaderStatus()
    {
        SendToPage(JavaScriptMessageType.UpdateReaderStatus, peripheralManager.PeripheralGroups);
    }

    private void SendToPage(JavaScriptMessageType type, object? data)
    {
        // For example, a status push produces {"type":<number>,"data":[...groups]}, and the script
        // becomes window.harmony.receive({...}), with the JSON serving as a JavaScript object
        // literal.
        var json = JsonSerializer.Serialize(new { type, data }, PageJsonOptions);
        EvaluateJavaScript($"window.harmony.receive({json})");
    }
}
