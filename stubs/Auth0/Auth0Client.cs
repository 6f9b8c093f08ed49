// Stand-in for Auth0's sign-in client (Auth0.OidcClient.MAUI), which NuGet here does not serve; the sign-in
// service is not rebuilt. MainPage only makes a client with its options, so that is all this holds.
namespace Auth0.OidcClient;

public class Auth0ClientOptions
{
    public string? Domain { get; set; }
    public string? ClientId { get; set; }
    public string? RedirectUri { get; set; }
    public string? PostLogoutRedirectUri { get; set; }
    public string? Scope { get; set; }
}

public class Auth0Client
{
    public Auth0Client(Auth0ClientOptions options)
    {
    }
}
