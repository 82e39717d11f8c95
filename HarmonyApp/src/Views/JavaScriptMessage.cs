using Newtonsoft.Json.Linq;

namespace HarmonyApp.Views;

/// <summary>
/// A message between the web page and the app; Data depends on Type.
/// </summary>
public class JavaScriptMessage
{
    public JavaScriptMessageType Type { get; set; }

    public JToken Data { get; set; }
}
