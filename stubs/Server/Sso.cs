// The single sign-on page of the stand-in of the company's server (for local runs and tests): GET
// /pages/login_mc_sso?redirect_uri=<the app's callback> shows a form for an account's login and
// password; POSTing a good pair redirects to the callback with access_token=<a one-time token>,
// which users/login takes as sso_token; a wrong pair shows the form again (with the login) saying so.
using System.Net;
using System.Text;

namespace Streamline.StubServer;

public sealed partial class StubServer
{
    private const string SsoPath = "/pages/login_mc_sso";

    private void ServeSso(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var form = request.HttpMethod == "POST"
            ? System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(ReadBody(request)))
            : request.QueryString;
        var redirect = form["redirect_uri"];
        if (!Uri.TryCreate(redirect, UriKind.Absolute, out _))
        {
            WriteSsoPage(response, 400, "The sign-in needs the app's redirect_uri", "", "");
            return;
        }

        if (request.HttpMethod != "POST")
        {
            WriteSsoPage(response, 200, null, redirect, "");
            return;
        }

        var token = Accounts.IssueSsoToken(form["login"], form["password"]);
        if (token == null)
        {
            WriteSsoPage(response, 200, "Incorrect login or password", redirect, form["login"]);
            return;
        }

        response.StatusCode = 302;
        response.RedirectLocation = $"{redirect}{(redirect.Contains('?') ? '&' : '?')}access_token={Uri.EscapeDataString(token)}";
    }

    private static void WriteSsoPage(HttpListenerResponse response, int status, string message, string redirect, string login)
    {
        var error = message == null ? "" : $"<p class=\"error\">{WebUtility.HtmlEncode(message)}</p>";
        var html = $"""
            <!DOCTYPE html>
            <html><head><title>Single sign-on</title></head><body>
            <h1>Single sign-on</h1>
            {error}
            <form method="post" action="{SsoPath}">
            <input type="hidden" name="redirect_uri" value="{WebUtility.HtmlEncode(redirect)}">
            <label for="login">Login</label> <input id="login" name="login" type="text" value="{WebUtility.HtmlEncode(login)}">
            <label for="password">Password</label> <input id="password" name="password" type="password">
            <button type="submit">Sign in</button>
            </form>
            </body></html>
            """;
        var bytes = Encoding.UTF8.GetBytes(html);
        response.StatusCode = status;
        response.ContentType = "text/html; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
