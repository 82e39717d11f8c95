/*
 * Backs HarmonyWebView on Android. The property mapper loads Source into the WebView, and the
 * command mapper turns the view's Handler.Invoke calls into WebView calls. CreatePlatformView
 * wires page start and finish back to the view's events and registers JsBridge under the name the
 * bridge script calls.
 */
using HarmonyApp.Views;
using Microsoft.Maui.Handlers;
using AndroidWebView = Android.Webkit.WebView;

namespace HarmonyApp.Platforms.Android.Views;

/// <summary>
/// Creates the Android WebView for a HarmonyWebView with the page script that defines
/// invokeCSharpAction, the console logging and the bridge, and loads the view's Source.
/// </summary>
public class HarmonyWebViewHandler : ViewHandler<HarmonyWebView, AndroidWebView>
{
    /// <summary>
    /// The jsBridge named here must match the name given to AddJavascriptInterface, or the page's
    /// invokeCSharpAction calls find no object.
    /// </summary>
    private const string BridgeScript = "function invokeCSharpAction(data){jsBridge.invokeCodeInCs(data);}";

    public static readonly IPropertyMapper<HarmonyWebView, HarmonyWebViewHandler> PropertyMapper =
        new PropertyMapper<HarmonyWebView, HarmonyWebViewHandler>(ViewMapper)
        {
            [nameof(HarmonyWebView.Source)] = MapSource
        };

    /// <summary>
    /// Keys are the nameof of the view's methods, which pass the same names to Handler.Invoke; the
    /// script argument is cast to string and its result is dropped by the null callback.
    /// </summary>
    public static readonly CommandMapper<HarmonyWebView, HarmonyWebViewHandler> WebViewCommandMapper =
        new(ViewCommandMapper)
        {
            [nameof(HarmonyWebView.Reload)] = (handler, _, _) => handler.PlatformView.Reload(),
            [nameof(HarmonyWebView.ClearCache)] = (handler, _, _) => handler.PlatformView.ClearCache(true),
            [nameof(HarmonyWebView.EvaluateJavaScript)] = (handler, _, script) =>
                handler.PlatformView.EvaluateJavascript((string)script!, null)
        };

    public HarmonyWebViewHandler() : base(PropertyMapper, WebViewCommandMapper)
    {
    }

    protected override AndroidWebView CreatePlatformView()
    {
        var webView = new AndroidWebView(global::Android.App.Application.Context);
        webView.Settings.JavaScriptEnabled = true;
        webView.Settings.DomStorageEnabled = true;

        var client = new JavascriptWebViewClient(BridgeScript);
        // VirtualView is read when the callback fires, so with no view attached the event is
        // simply dropped.
        client.PageStartedLoading = () => VirtualView?.SendPageStartedLoading();
        client.PageLoadingFinished = error => VirtualView?.SendPageLoadingFinished(error);
        webView.SetWebViewClient(client);
        webView.SetWebChromeClient(new WebChromeClientWithLogging());
        webView.AddJavascriptInterface(new JsBridge(VirtualView), "jsBridge");
        return webView;
    }

    private static void MapSource(HarmonyWebViewHandler handler, HarmonyWebView view)
    {
        // A null or empty Source leaves the current page in place.
        if (!string.IsNullOrEmpty(view.Source))
        {
            handler.PlatformView.LoadUrl(view.Source);
        }
    }
}
