// Stand-in for the cloud storage service of the settings page's log upload: the console host.
// Usage: StorageServer.exe [port] [folder]   (defaults 5085 and ./storage; loopback only). It prints
// the STORAGE_EMULATOR_HOST to set before starting the program, then every object it stores.
using System;
using System.IO;
using System.Threading;

namespace StorageServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5085;
            var folder = Path.GetFullPath(args.Length > 1 ? args[1] : "storage");
            var server = new Server(folder);
            server.Stored += (path, size) => Console.WriteLine($"Stored {path} ({size} bytes)");
            server.Start($"http://127.0.0.1:{port}/");
            Console.WriteLine($"STORAGE_EMULATOR_HOST=http://127.0.0.1:{port}   objects go to {folder}");
            Console.WriteLine("Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
