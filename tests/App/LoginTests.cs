/*
 * Shares AppStartTests' fixture and adds login and logout checks. The tests replace
 * Auth0Client.SignInPage to see the authorize request and to answer it, send the page's login
 * (type 7) or logout (type 8) message, and check which URL the WebView shows. DisposeAsync puts
 * the hook back after each test.
 */
using Android;
using Auth0.OidcClient;

namespace Harmony.Tests.App;

/// <summary>Login and logout from the page through the sign-in stand-in; the app's options point both pages at 127.0.0.1.</summary>
public partial class AppStartTests
{
    /// <summary>
    /// Returns only after the newest WebView reports the URL, so the next step starts from a known
    /// page.
    /// </summary>
    private void ShowPage(string url)
    {
        AndroidHost.Invoke(() => app.Page.WebView.Source = url);
        AppFixture.Eventually(() => AndroidHost.WebViews.Last().Url == url);
    }

    [Fact]
    public void LoginFromThePage_SignsInWithTheAppsOptions_AndShowsThePostLoginSource()
    {
        Uri? request = null;
        // Keeps the authorize request for the assertions; returning null lets the sign-in
        // complete.
        Auth0Client.SignInPage = authorize => { request = authorize; return null; };
        ShowPage(app.BaseUrl + "logged-out");

        app.Launcher.Process("""js {"type":7}""");

        AppFixture.Eventually(() => AndroidHost.WebViews.Last().Url == app.BaseUrl);
        Assert.Equal("login.harmony.example", request!.Host);
        Assert.Contains("client_id=harmony-app", request.Query);
        Assert.Contains("audience=https%3A%2F%2Fapi.harmony.example", request.Query);
    }

    [Fact]
    public void LogoutFromThePage_ShowsThePostLogoutSource()
    {
        app.Launcher.Process("""js {"type":8}""");

        AppFixture.Eventually(() => AndroidHost.WebViews.Last().Url == app.BaseUrl + "logged-out");
        ShowPage(app.BaseUrl);
    }

    [Fact]
    public void RefusedLogin_LeavesTheCurrentPage()
    {
        var asked = false;
        Auth0Client.SignInPage = _ =>
        {
            asked = true;
            // A non-null answer refuses the sign-in.
            return "access_denied";
        };
        ShowPage(app.BaseUrl + "logged-out");

        app.Launcher.Process("""js {"type":7}""");

        // Checked without polling, so login must call the hook before Process returns.
        Assert.True(asked);
        Assert.Equal(app.BaseUrl + "logged-out", AndroidHost.Invoke(() => app.Page.WebView.Source));
        // Puts the page back on BaseUrl for the tests that follow.
        ShowPage(app.BaseUrl);
    }
}
