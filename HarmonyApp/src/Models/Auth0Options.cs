/*
 * Settings bag of Auth0 strings with no defaults or validation, so each property is null until
 * set.
 */
namespace HarmonyApp.Models;

public class Auth0Options
{
    public string Domain { get; set; }

    public string ClientId { get; set; }

    public string Audience { get; set; }

    public string Scope { get; set; }

    public string RedirectUri { get; set; }

    public string PostLogoutRedirectUri { get; set; }

    public string PostLoginWebViewSource { get; set; }

    public string PostLogoutWebViewSource { get; set; }
}
