// Stand-in for the Java classes the app's Android code calls: files, line readers and starting a
// process, each done on this machine's file system and processes.
namespace Java.IO
{
    public class File
    {
        private readonly string _path;

        public File(string path) => _path = path;

        public bool Exists() => global::System.IO.File.Exists(_path) || global::System.IO.Directory.Exists(_path);
    }

    public abstract class Reader
    {
        public abstract string ReadLine();
    }

    public class InputStreamReader : Reader
    {
        private readonly global::System.IO.StreamReader _reader;

        public InputStreamReader(global::System.IO.Stream stream) => _reader = new global::System.IO.StreamReader(stream);

        public override string ReadLine() => _reader.ReadLine();
    }

    public class BufferedReader : Reader, global::System.IDisposable
    {
        private readonly Reader _reader;

        public BufferedReader(Reader reader) => _reader = reader;

        public override string ReadLine() => _reader.ReadLine();

        public void Dispose()
        {
        }
    }
}

namespace Java.Lang
{
    public class Runtime
    {
        private static readonly Runtime Instance = new();

        public static Runtime GetRuntime() => Instance;

        /// <summary>
        /// Starts the program on this machine; a missing program throws, as on Android.
        /// </summary>
        public Process Exec(string[] command)
        {
            var startInfo = new global::System.Diagnostics.ProcessStartInfo(command[0])
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            for (var i = 1; i < command.Length; i++)
                startInfo.ArgumentList.Add(command[i]);
            return new Process(global::System.Diagnostics.Process.Start(startInfo));
        }
    }

    public class Process
    {
        private readonly global::System.Diagnostics.Process _process;

        public Process(global::System.Diagnostics.Process process) => _process = process;

        public global::System.IO.Stream InputStream => _process.StandardOutput.BaseStream;
    }
}
