/*
 * Exposes invokeCodeInCs to page JavaScript. The JSON string it receives is deserialized into a
 * JavaScriptMessage and forwarded to the owning HarmonyWebView.
 */
using Android.Webkit;
using HarmonyApp.Views;
using Java.Interop;
using Newtonsoft.Json;
using Serilog;

namespace HarmonyApp.Platforms.Android.Views;

public class JsBridge : Java.Lang.Object
{
    private static readonly ILogger Log = Serilog.Log.ForContext<JsBridge>();
    private readonly HarmonyWebView webView;

    public JsBridge(HarmonyWebView webView)
    {
        this.webView = webView;
    }

    [JavascriptInterface]
    [Export("invokeCodeInCs")]
    public void InvokeCodeInCs(string messageString)
    {
        JavaScriptMessage? jsMessage = null;
        try
        {
            jsMessage = JsonConvert.DeserializeObject<JavaScriptMessage>(messageString);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in deserializing message {Message}", messageString);
        }

        // Malformed JSON is logged and dropped. Input such as the literal null deserializes to
        // null. Neither reaches the web view.
        if (jsMessage == null)
        {
            return;
        }

        webView.ProcessJsMessage(jsMessage);
    }
}
