// Stand-in for the Auth0 sign-in service and its client library Auth0.OidcClient.MAUI (not served): the client the app
// signs the user in and out with. LoginAsync makes the authorize request an Auth0 tenant gets and shows it to the
// sign-in page (SignInPage), where the user signs in unless a caller has the page refuse or cancel; LogoutAsync signs
// out. It only signs in: it grants nothing else.
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;

namespace Auth0.OidcClient;

public class Auth0ClientOptions
{
    public string Domain { get; set; }
    public string ClientId { get; set; }
    public string Scope { get; set; }
    public string RedirectUri { get; set; }
    public string PostLogoutRedirectUri { get; set; }
}

public class Auth0Client(Auth0ClientOptions options)
{
    /// <summary>
    /// The user on the sign-in page: given the authorize request, answers null to sign in, or the error the client
    /// returns ("access_denied" when refused, "UserCancel" when the page is closed). Signs in unless a caller sets another.
    /// </summary>
    public static Func<Uri, string?> SignInPage { get; set; } = _ => null;

    /// <summary>extraParameters' properties (e.g. audience) go into the authorize request.</summary>
    public Task<LoginResult> LoginAsync(object? extraParameters = null, CancellationToken cancellationToken = default)
    {
        var parameters = new Dictionary<string, object?>
        {
            ["response_type"] = "code",
            ["client_id"] = options.ClientId,
            ["redirect_uri"] = options.RedirectUri,
            ["scope"] = options.Scope
        };
        foreach (var property in extraParameters?.GetType().GetProperties() ?? [])
        {
            parameters[property.Name] = property.GetValue(extraParameters);
        }

        var query = string.Join("&", parameters.Select(p => $"{p.Key}={Uri.EscapeDataString($"{p.Value}")}"));
        var error = SignInPage(new Uri($"https://{options.Domain}/authorize?{query}"));
        return Task.FromResult(new LoginResult(error));
    }

    public Task<BrowserResultType> LogoutAsync(bool federated = false, object? extraParameters = null,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult(BrowserResultType.Success);
    }
}
