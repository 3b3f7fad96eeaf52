// Stand-in for the multifamily web API (v2) at Settings.BaseURL: the console host.
// Usage: ApiServer.exe [port]   (default 5080; loopback only). It prints the BaseURL to set and
// every SMS the real service would have sent (verification codes, keys, notices).
using System;
using System.Net;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var server = new Server();
            server.SmsSent += (phone, text) => Console.WriteLine($"SMS to {phone}: {text}");
            try { server.Start($"http://127.0.0.1:{port}/"); }
            // Windows lets a plain user listen on "localhost" only, without a URL reservation.
            catch (HttpListenerException) { server.Start($"http://localhost:{port}/"); }
            Console.WriteLine($"BaseURL: {server.BaseUrl}");
            Console.WriteLine("Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
