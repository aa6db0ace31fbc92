// Stand-in for MAUI WebAuthenticator: the phone's browser sheet in which the user signs in on a web
// page. It loads the page, shows its headings, texts, fields and buttons as a sheet over the app
// (the device host reads and touches it as the rest of the screen), posts its form when its button
// is tapped and follows redirects; a redirect to the app's callback URL closes the sheet and hands
// the app the callback's parameters, and closing the sheet (back) hands it a cancellation.
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Maui.Authentication;

namespace Streamline.Device;

public sealed partial class WebAuthenticatorStandIn : IWebAuthenticator
{
    private readonly HttpClient _http = new(new HttpClientHandler { AllowAutoRedirect = false });
    private readonly object _lock = new();
    private TaskCompletionSource<WebAuthenticatorResult> _result;
    private Uri _callback;
    private Uri _address;
    private List<string> _lines = [];
    private List<(string Name, string Value, string Type, string Label)> _inputs = [];
    private List<string> _buttons = [];
    private string _action;

    /// <summary>
    /// True while the sheet is open.
    /// </summary>
    public bool IsOpen
    {
        get
        {
            lock (_lock)
                return _result != null;
        }
    }

    public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions) =>
        AuthenticateAsync(webAuthenticatorOptions, CancellationToken.None);

    public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions, CancellationToken cancellationToken)
    {
        var result = new TaskCompletionSource<WebAuthenticatorResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_lock)
        {
            _result?.TrySetCanceled();
            (_result, _callback, _lines, _inputs, _buttons) = (result, webAuthenticatorOptions.CallbackUrl, [], [], []);
        }

        cancellationToken.Register(() => Close(result, null));
        _ = Load(result, new HttpRequestMessage(HttpMethod.Get, webAuthenticatorOptions.Url));
        return result.Task;
    }

    /// <summary>
    /// Closes the sheet as the user does (back): the app gets a cancellation.
    /// </summary>
    public void Cancel()
    {
        lock (_lock)
            Close(_result, null);
    }

    /// <summary>
    /// The sheet over the screen: the page's address and lines, its fields by their labels and its
    /// buttons, which post the form.
    /// </summary>
    internal void Read(ScreenReader screen)
    {
        lock (_lock)
        {
            var result = _result;
            screen.Line($"== browser: {_address}");
            foreach (var line in _lines)
                screen.Line(line);
            foreach (var input in _inputs.Where(input => input.Type != "hidden"))
            {
                var value = input.Value;
                screen.Line($"[{input.Label}: {(input.Type == "password" ? new string('•', value.Length) : value)}]");
                screen.Fields.Add(new Field([input.Label, input.Name], text => Set(result, input.Name, text)));
            }

            foreach (var button in _buttons)
            {
                screen.Line($"({button})");
                screen.Touches.Add(new Touch(button, () => Submit(result)));
            }
        }
    }

    private void Set(TaskCompletionSource<WebAuthenticatorResult> result, string name, string value)
    {
        lock (_lock)
        {
            if (_result == result)
                _inputs = _inputs.Select(input => input.Name == name ? input with { Value = value.TrimEnd('\n') } : input).ToList();
        }
    }

    private void Submit(TaskCompletionSource<WebAuthenticatorResult> result)
    {
        HttpRequestMessage request;
        lock (_lock)
        {
            if (_result != result)
                return;
            request = new HttpRequestMessage(HttpMethod.Post, new Uri(_address, _action ?? string.Empty))
            {
                Content = new FormUrlEncodedContent(_inputs.Select(input => KeyValuePair.Create(input.Name, input.Value))),
            };
        }

        _ = Load(result, request);
    }

    /// <summary>
    /// Sends the request and shows the page it answers, following redirects; a redirect to the
    /// callback URL ends the sign-in with its parameters.
    /// </summary>
    private async Task Load(TaskCompletionSource<WebAuthenticatorResult> result, HttpRequestMessage request)
    {
        try
        {
            while (true)
            {
                using var response = await _http.SendAsync(request);
                var location = response.Headers.Location;
                if (location == null)
                {
                    Show(result, request.RequestUri, $"{(int)response.StatusCode}", await response.Content.ReadAsStringAsync());
                    return;
                }

                location = new Uri(request.RequestUri!, location);
                lock (_lock)
                {
                    if (_result == result && location.GetLeftPart(UriPartial.Path) == _callback.GetLeftPart(UriPartial.Path))
                    {
                        Close(result, new WebAuthenticatorResult(location));
                        return;
                    }
                }

                request = new HttpRequestMessage(HttpMethod.Get, location);
            }
        }
        catch (HttpRequestException ex)
        {
            Show(result, request.RequestUri, "This site can't be reached", ex.Message);
        }
    }

    private void Show(TaskCompletionSource<WebAuthenticatorResult> result, Uri address, string status, string html)
    {
        lock (_lock)
        {
            if (_result != result)
                return;
            _address = address;
            _lines = [];
            _inputs = [];
            _buttons = [];
            _action = null;
            string label = null;
            foreach (Match element in Element().Matches(html))
            {
                var attributes = Attribute().Matches(element.Groups["attributes"].Value)
                    .ToDictionary(a => a.Groups["name"].Value.ToLowerInvariant(), a => WebUtility.HtmlDecode(a.Groups["value"].Value));
                var text = WebUtility.HtmlDecode(element.Groups["text"].Value).Trim();
                switch (element.Groups["tag"].Value.ToLowerInvariant())
                {
                    case "form":
                        _action = attributes.GetValueOrDefault("action");
                        break;
                    case "input":
                        var name = attributes.GetValueOrDefault("name") ?? string.Empty;
                        _inputs.Add((name, attributes.GetValueOrDefault("value") ?? string.Empty, attributes.GetValueOrDefault("type") ?? "text",
                            attributes.GetValueOrDefault("placeholder") ?? label ?? name));
                        break;
                    case "button":
                        _buttons.Add(text);
                        break;
                    case "label":
                        label = text;
                        break;
                    case "h1" or "h2":
                        _lines.Add("# " + text);
                        break;
                    default:
                        _lines.Add(text);
                        break;
                }
            }

            if (_lines.Count == 0 && _inputs.Count == 0)
                _lines.Add($"{status}: {html}");
        }
    }

    private void Close(TaskCompletionSource<WebAuthenticatorResult> result, WebAuthenticatorResult callback)
    {
        lock (_lock)
        {
            if (result == null || _result != result)
                return;
            _result = null;
            if (callback != null)
                result.TrySetResult(callback);
            else
                result.TrySetCanceled();
        }
    }

    /// <summary>
    /// The parts of a page the sheet shows: a form, its inputs, buttons and labels, and headings
    /// and paragraphs.
    /// </summary>
    [GeneratedRegex(@"<(?<tag>form|input|button|label|h1|h2|p)\b(?<attributes>[^>]*)>(?:(?<text>[^<]*)</\k<tag>>)?", RegexOptions.IgnoreCase)]
    private static partial Regex Element();

    [GeneratedRegex(@"(?<name>[\w-]+)\s*=\s*""(?<value>[^""]*)""")]
    private static partial Regex Attribute();
}
