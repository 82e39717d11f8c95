/*
 * Customises WebView browser callbacks: camera requests are granted and page console output is
 * forwarded to Serilog at a matching level.
 */
using Android.Webkit;
using Serilog;
using Serilog.Events;

namespace HarmonyApp.Platforms.Android.Views;

public class WebChromeClientWithLogging : WebChromeClient
{
    private static readonly ILogger Log = Serilog.Log.ForContext<WebChromeClientWithLogging>();

    public override void OnPermissionRequest(PermissionRequest? request)
    {
        // When any requested resource is video capture, every requested resource is granted, not
        // only the camera; otherwise the base decision applies.
        if (request?.GetResources()?.Any(resource => resource.Equals(PermissionRequest.ResourceVideoCapture, StringComparison.OrdinalIgnoreCase)) == true)
        {
            request.Grant(request.GetResources());
        }
        else
        {
            base.OnPermissionRequest(request);
        }
    }

    public override bool OnConsoleMessage(ConsoleMessage? consoleMessage)
    {
        // The base result is computed first and returned unchanged, so logging does not change how
        // the WebView treats the message.
        var result = base.OnConsoleMessage(consoleMessage);
        if (consoleMessage == null)
        {
            return result;
        }

        // Verbose is the fallback, so any level not mapped below, such as Tip, is logged as
        // Verbose.
        var level = LogEventLevel.Verbose;
        if (consoleMessage.InvokeMessageLevel() == ConsoleMessage.MessageLevel.Debug)
        {
            level = LogEventLevel.Debug;
        }
        else if (consoleMessage.InvokeMessageLevel() == ConsoleMessage.MessageLevel.Log)
        {
            level = LogEventLevel.Information;
        }
        else if (consoleMessage.InvokeMessageLevel() == ConsoleMessage.MessageLevel.Warning)
        {
            level = LogEventLevel.Warning;
        }
        else if (consoleMessage.InvokeMessageLevel() == ConsoleMessage.MessageLevel.Error)
        {
            level = LogEventLevel.Error;
        }

        Log.Write(level, "Browser: {BrowserLog} ({LineNumber}, {SourceId})", consoleMessage.Message(),
            consoleMessage.LineNumber(), consoleMessage.SourceId());
        return result;
    }
}
