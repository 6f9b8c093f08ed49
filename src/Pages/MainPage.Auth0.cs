/*
 * Keeps one shared Auth0 client for MainPage, set up to return to the app's custom URI scheme.
 */
using System.Net.Http;
using System.Text.Json;
using Auth0.OidcClient;
using Bible_Bot.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Bible_Bot;

public partial class MainPage
{
    /// <summary>
    /// Static, so every page instance uses this one client.
    /// </summary>
    public static Auth0Client auth0Client = new Auth0Client(new Auth0ClientOptions
    {
        Domain = "YOUR_AUTH0_DOMAIN",
        ClientId = "YOUR_AUTH0_CLIENT_ID",
        RedirectUri = "auth0biblebot://callback",
        PostLogoutRedirectUri = "auth0biblebot://callback",
        Scope = "openid profile email"
    });
}
