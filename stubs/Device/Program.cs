// Starts the app on this stand-in phone against a server, for local runs:
//   dotnet run --project stubs/Device -- <server url, e.g. http://127.0.0.1:8080/> [device folder]
// Installs the device services over the device folder (kept from run to run; by default
// streamline-device in the temp folder), points the app's Host, Port and UseSecureConnection
// preferences at the server, starts the app through MauiProgram.CreateMauiApp, prints the screen
// and takes touches from the input, one a line:
//   tap <text> | tap <day> <hh>:00 | type <field> <text> | back | pick <path> |
//   draw <surface> <x,y> <x,y> ... | network off|on | web <url> | show | quit
// tap <day> <hh>:00: a free hour of a day a calendar's week shows (e.g. "tap WED 19 10:00"; an
// item there is tapped by its title); type: a date as yyyy-MM-dd, a time as HH:mm; pick: the file
// the phone's chooser hands over next; draw: a finger's stroke through the points; network: the
// phone's airplane mode on (off) or off (on); web: the web page on the screen goes to the URL, as
// its script does (the map's events, e.g. streamline-map://{"type":"emptyTapped","lat":52.36,"lng":4.9}),
// which plays the map the phone cannot show.
using Microsoft.Maui.Networking;
using Streamline.Infrastructure.Persistence;

namespace Streamline.Device;

public static class Program
{
    /// <summary>
    /// How long the screen must stay the same after a touch before it is printed, and how long to
    /// wait at most for that.
    /// </summary>
    private static readonly TimeSpan Still = TimeSpan.FromMilliseconds(300);
    private static readonly TimeSpan StillAtMost = TimeSpan.FromSeconds(10);

    private const string Usage =
        "tap <text> | tap <day> <hh>:00 (a free hour in a week) | type <field> <text> (a date yyyy-MM-dd, a time HH:mm) | back | " +
        "pick <path> | draw <surface> <x,y> <x,y> ... | network off|on | web <url> | show | quit";

    public static int Main(string[] args)
    {
        if (args.Length < 1 || !Uri.TryCreate(args[0], UriKind.Absolute, out var server))
        {
            Console.Error.WriteLine("usage: Streamline.Device <server url, e.g. http://127.0.0.1:8080/> [device folder]");
            return 2;
        }

        DeviceServices.Install(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "streamline-device"));
        _ = new SettingDefaultUser
        {
            UseSecureConnection = server.Scheme == Uri.UriSchemeHttps,
            Host = server.Host,
            Port = server.Port.ToString(),
        };

        using var device = DeviceHost.Start(MauiProgram.CreateMauiApp);
        Console.WriteLine(WhenStill(device));
        while (Console.ReadLine() is { } line)
        {
            var (command, rest) = Split(line.Trim());
            try
            {
                switch (command)
                {
                    case "tap":
                        device.Tap(rest);
                        break;
                    case "type":
                        var field = device.Fields().Where(name => rest.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase))
                            .MaxBy(name => name.Length);
                        if (field != null)
                            device.Type(field, rest[(field.Length + 1)..]);
                        else
                        {
                            var (name, text) = Split(rest);
                            device.Type(name, text);
                        }

                        break;
                    case "back":
                        device.Back();
                        break;
                    case "pick":
                        DeviceServices.FilePicker.Choose(Path.GetFullPath(rest));
                        break;
                    case "draw":
                        var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                        var points = new List<Point>();
                        while (words.Count > 1 && Point.TryParse(words[^1], out var point))
                        {
                            points.Insert(0, point);
                            words.RemoveAt(words.Count - 1);
                        }

                        device.Draw(string.Join(' ', words), points.ToArray());
                        break;
                    case "network" when rest is "off" or "on":
                        if (rest == "off")
                            DeviceServices.Connectivity.Set(NetworkAccess.None);
                        else
                            DeviceServices.Connectivity.Set(NetworkAccess.Internet, ConnectionProfile.WiFi);
                        break;
                    case "web":
                        device.Navigate(rest);
                        break;
                    case "show":
                        break;
                    case "quit":
                        return 0;
                    default:
                        Console.WriteLine(Usage);
                        continue;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
            {
                Console.WriteLine(ex.Message);
                continue;
            }

            Console.WriteLine("----");
            Console.WriteLine(WhenStill(device));
        }

        return 0;
    }

    private static (string, string) Split(string text)
    {
        var space = text.IndexOf(' ');
        return space < 0 ? (text, string.Empty) : (text[..space], text[(space + 1)..]);
    }

    /// <summary>
    /// The screen once the app has stopped changing it (or after StillAtMost).
    /// </summary>
    private static string WhenStill(DeviceHost device)
    {
        var screen = device.Screen();
        var since = DateTime.UtcNow;
        var start = since;
        while (DateTime.UtcNow - since < Still && DateTime.UtcNow - start < StillAtMost)
        {
            Thread.Sleep(50);
            var now = device.Screen();
            if (now != screen)
                (screen, since) = (now, DateTime.UtcNow);
        }

        return screen;
    }
}
