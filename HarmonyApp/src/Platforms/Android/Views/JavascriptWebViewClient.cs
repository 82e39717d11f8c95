/*
 * Tracks WebView page loads to report one finished event per navigation, with a flag for whether
 * any error occurred. It also injects a given script after every page finish. OnPageStarted clears
 * the error and finished flags, and the error callbacks set the error flag.
 * ShouldOverrideUrlLoading marks a redirect when a navigation begins before the current load has
 * finished, so the matching OnPageFinished skips the callback.
 */
using Android.Graphics;
using Android.Net.Http;
using Android.Webkit;
using Serilog;

namespace HarmonyApp.Platforms.Android.Views;

public class JavascriptWebViewClient : WebViewClient
{
    private static readonly ILogger Log = Serilog.Log.ForContext<JavascriptWebViewClient>();
    private bool isLoadingFinished;
    private bool loadingErrorOccurred;
    private bool redirect;
    private string javascript;

    public JavascriptWebViewClient(string javascript)
    {
        this.javascript = javascript;
    }

    /// <summary>
    /// Receives true when an HTTP, SSL or general load error was reported since the last page
    /// start.
    /// </summary>
    public Action<bool>? PageLoadingFinished;
    public Action? PageStartedLoading;

    public override bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request)
    {
        // Example: a page starts and the server redirects before it finishes, so redirect becomes
        // true. The first OnPageFinished only clears the flag, and the target page's finish fires
        // PageLoadingFinished.
        if (!isLoadingFinished)
        {
            redirect = true;
        }

        return base.ShouldOverrideUrlLoading(view, request);
    }

    public override void OnPageStarted(WebView? view, string? url, Bitmap? favicon)
    {
        loadingErrorOccurred = false;
        isLoadingFinished = false;
        try
        {
            PageStartedLoading?.Invoke();
        }
        catch (Java.Lang.Exception e)
        {
            Log.Error(e, "Exception in OnPageStartedLoading");
        }

        base.OnPageStarted(view, url, favicon);
    }

    public override void OnPageFinished(WebView? view, string? url)
    {
        base.OnPageFinished(view, url);

        if (!redirect)
        {
            isLoadingFinished = true;
            try
            {
                PageLoadingFinished?.Invoke(loadingErrorOccurred);
            }
            catch (Java.Lang.Exception e)
            {
                Log.Error(e, "Exception in OnPageLoadingFinished");
            }
        }
        else
        {
            redirect = false;
        }

        // The script runs after every finish, including redirects and pages that reported errors.
        view?.EvaluateJavascript(javascript, null!);
    }

    public override void OnReceivedHttpError(WebView? view, IWebResourceRequest? request, WebResourceResponse? errorResponse)
    {
        loadingErrorOccurred = true;
        base.OnReceivedHttpError(view, request, errorResponse);
        Log.Information("Received HTTP error on {Method} {Url}: {StatusCode} {Message}", request?.Method, request?.Url,
            errorResponse?.StatusCode, errorResponse?.ReasonPhrase);
    }

    public override void OnReceivedSslError(WebView? view, SslErrorHandler? handler, SslError? error)
    {
        loadingErrorOccurred = true;
        base.OnReceivedSslError(view, handler, error);
        Log.Warning("Received SSL error on {Url}: {Message}", error?.Url, error?.PrimaryError);
    }

    public override void OnReceivedError(WebView? view, IWebResourceRequest? request, WebResourceError? error)
    {
        loadingErrorOccurred = true;
        base.OnReceivedError(view, request, error);
        Log.Information("Received error on {Method} {Url}: {Message}", request?.Method, request?.Url, error?.Description);
    }
}
