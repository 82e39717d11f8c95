using System.Text.Json;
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
    private static readonly JsonSerializerOptions PageJsonOptions = new(JsonSerializerDefaults.Web);

    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(string), typeof(HarmonyWebView));

    private readonly ScanningPeripheralManager peripheralManager;
    private readonly ITriggerProcessorInterface triggerProcessor;
    private bool bridgeReady;

    public HarmonyWebView(ScanningPeripheralManager peripheralManager, ITriggerProcessorInterface triggerProcessor)
    {
        this.peripheralManager = peripheralManager;
        this.triggerProcessor = triggerProcessor;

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
                Dispatcher.Dispatch(() => Application.Current!.Resources["Primary"] = primary);
                break;
            case JavaScriptMessageType.BridgeReady:
                bridgeReady = true;
                SendReaderStatus();
                break;
            default:
                Log.Warning("Message {Type} from the page is not handled", message.Type);
                break;
        }
    }

    private void SendReaderStatus()
    {
        SendToPage(JavaScriptMessageType.UpdateReaderStatus, peripheralManager.PeripheralGroups);
    }

    private void SendToPage(JavaScriptMessageType type, object? data)
    {
        var json = JsonSerializer.Serialize(new { type, data }, PageJsonOptions);
        EvaluateJavaScript($"window.harmony.receive({json})");
    }
}
