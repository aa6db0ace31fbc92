// Runs the stand-in of the company's server standalone, for local runs:
//   dotnet run --project stubs/Server -- <dataFolder> [port]
// Prints the URL and serves until killed (Ctrl+C). The server writes to the data folder, so
// point it at a copy of stubs/Server/data.
namespace Streamline.StubServer;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || !Directory.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: Streamline.StubServer <dataFolder> [port]   (dataFolder must exist)");
            return 2;
        }

        var port = args.Length > 1 ? int.Parse(args[1]) : 0;
        using var server = new StubServer(args[0]);
        server.Start(port);
        Console.WriteLine($"Stub server listening on {server.Url} (data: {server.DataFolder})");

        var stopped = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stopped.Set();
        };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.Set();
        stopped.Wait();
        return 0;
    }
}
