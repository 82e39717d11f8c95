// Stand-in for IdentityModel.OidcClient's LoginResult and BrowserResultType (the types Auth0.OidcClient.MAUI returns).
namespace IdentityModel.OidcClient
{
    public class LoginResult(string? error)
    {
        public bool IsError => Error != null;

        public string? Error { get; } = error;
    }
}

namespace IdentityModel.OidcClient.Browser
{
    public enum BrowserResultType
    {
        Success
    }
}
