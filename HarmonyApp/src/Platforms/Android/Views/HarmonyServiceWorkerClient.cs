/*
 * Returns null for every service worker request, so the WebView loads each one itself without
 * substitution.
 */
using Android.Webkit;

namespace HarmonyApp.Platforms.Android.Views;

public class HarmonyServiceWorkerClient : ServiceWorkerClient
{
    public override WebResourceResponse? ShouldInterceptRequest(IWebResourceRequest? request) => null!;
}
