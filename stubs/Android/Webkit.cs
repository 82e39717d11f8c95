// Stand-in for Android.Webkit (the system WebView) and the Android.Graphics / Android.Net types its callbacks carry.
// The WebView loads its URL over HTTP (no script engine): it reports start, HTTP/network errors and finish to its
// WebViewClient on the main thread, records the scripts evaluated in the page, and lets the host call the page's
// JavaScript interfaces (CallFromPage), as the page script would.
using System.Reflection;
using Java.Interop;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uri;

        public Uri(string uri)
        {
            this.uri = uri;
        }

        public override string ToString() => uri;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
        public string? Url { get; init; }
        public int PrimaryError { get; init; }
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object? value);
    }

    public interface IWebResourceRequest
    {
        string? Method { get; }
        global::Android.Net.Uri? Url { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public int StatusCode { get; init; }
        public string? ReasonPhrase { get; init; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public string? Description { get; init; }
    }

    public class SslErrorHandler : Java.Lang.Object
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class ServiceWorkerWebSettings : Java.Lang.Object
    {
        public bool AllowContentAccess { get; set; }
    }

    public class ServiceWorkerClient : Java.Lang.Object
    {
        public virtual WebResourceResponse? ShouldInterceptRequest(IWebResourceRequest? request) => null;
    }

    public class ServiceWorkerController : Java.Lang.Object
    {
        public static ServiceWorkerController Instance { get; } = new();
        public ServiceWorkerWebSettings ServiceWorkerWebSettings { get; } = new();
        public ServiceWorkerClient? Client { get; private set; }

        public void SetServiceWorkerClient(ServiceWorkerClient? client) => Client = client;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request) => false;
        public virtual void OnPageStarted(WebView? view, string? url, global::Android.Graphics.Bitmap? favicon) { }
        public virtual void OnPageFinished(WebView? view, string? url) { }
        public virtual void OnReceivedHttpError(WebView? view, IWebResourceRequest? request, WebResourceResponse? errorResponse) { }
        public virtual void OnReceivedSslError(WebView? view, SslErrorHandler? handler, global::Android.Net.Http.SslError? error) { }
        public virtual void OnReceivedError(WebView? view, IWebResourceRequest? request, WebResourceError? error) { }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        public const string ResourceVideoCapture = "android.webkit.resource.VIDEO_CAPTURE";
        private readonly string[] resources;

        public PermissionRequest(string[] resources)
        {
            this.resources = resources;
        }

        public string[]? Granted { get; private set; }
        public string[] GetResources() => resources;
        public void Grant(string[]? granted) => Granted = granted;
    }

    public class ConsoleMessage : Java.Lang.Object
    {
        public enum MessageLevel
        {
            Tip,
            Log,
            Warning,
            Error,
            Debug
        }

        private readonly string message;
        private readonly MessageLevel level;
        private readonly int lineNumber;
        private readonly string sourceId;

        public ConsoleMessage(string message, string sourceId, int lineNumber, MessageLevel level)
        {
            this.message = message;
            this.sourceId = sourceId;
            this.lineNumber = lineNumber;
            this.level = level;
        }

        public MessageLevel InvokeMessageLevel() => level;
        public string Message() => message;
        public int LineNumber() => lineNumber;
        public string SourceId() => sourceId;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest? request) { }
        public virtual bool OnConsoleMessage(ConsoleMessage? consoleMessage) => false;
    }

    public class WebView : Java.Lang.Object
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new();
        private WebViewClient client = new();

        public WebView(global::Android.Content.Context? context)
        {
            AndroidHost.WebViews.Add(this);
        }

        public WebSettings Settings { get; } = new();
        public string? Url { get; private set; }
        public WebChromeClient? WebChromeClient { get; private set; }
        public int CacheClears { get; private set; }

        /// <summary>The scripts evaluated in the page so far, oldest first.</summary>
        public List<string> EvaluatedScripts { get; } = new();

        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void SetWebChromeClient(WebChromeClient? client) => WebChromeClient = client;
        /// <summary>
        /// The object is callable through CallFromPage at once in this stub, while in WebView an
        /// added interface shows up in the page only after the next load or reload.
        /// </summary>
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => javascriptInterfaces[name] = obj;
        /// <summary>
        /// This only counts the call and clears nothing, unlike WebView, which drops its resource
        /// cache.
        /// </summary>
        public void ClearCache(bool includeDiskFiles) => CacheClears++;

        public void LoadUrl(string url)
        {
            Url = url;
            _ = Load(url);
        }

        public void Reload()
        {
            if (Url != null)
            {
                _ = Load(Url);
            }
        }

        /// <summary>
        /// No script runs in this stub: the callback gets null at once, on the caller's thread,
        /// while WebView runs the script and later passes the callback its result as a JSON string
        /// on the main thread.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback? resultCallback)
        {
            lock (EvaluatedScripts)
            {
                EvaluatedScripts.Add(script);
            }

            AndroidHost.RaiseScriptEvaluated(this, script);
            resultCallback?.OnReceiveValue(null);
        }

        /// <summary>
        /// What the page script does with <c>name.method(argument)</c>: calls the [Export]ed method of the interface
        /// added under that name, on the caller's thread (WebView calls them on a background thread, not the main one).
        /// </summary>
        public void CallFromPage(string name, string method, string argument)
        {
            var target = javascriptInterfaces[name];
            var exported = target.GetType().GetMethods()
                .First(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null &&
                            m.GetCustomAttribute<ExportAttribute>()?.Name == method);
            exported.Invoke(target, new object[] { argument });
        }

        /// <summary>A new load stops the one in flight: the stopped load reports nothing more.</summary>
        private async Task Load(string url)
        {
            var load = Interlocked.Increment(ref loads);
            void Post(Action callback) => AndroidHost.Post(() =>
            {
                if (load == loads)
                {
                    callback();
                }
            });

            var request = new Request("GET", new global::Android.Net.Uri(url));
            Post(() => client.OnPageStarted(this, url, null));
            try
            {
                using var response = await Http.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    var errorResponse = new WebResourceResponse { StatusCode = (int)response.StatusCode, ReasonPhrase = response.ReasonPhrase };
                    Post(() => client.OnReceivedHttpError(this, request, errorResponse));
                }
            }
            catch (Exception e)
            {
                // A failed TLS certificate check also ends up here as an exception, because this
                // stub never calls OnReceivedSslError, which WebView calls for SSL errors.
                Post(() => client.OnReceivedError(this, request, new WebResourceError { Description = e.Message }));
            }

            Post(() => client.OnPageFinished(this, url));
        }

        private int loads;

        private sealed record Request(string? Method, global::Android.Net.Uri? Url) : IWebResourceRequest;
    }
}
