// Stand-in for the cloud storage service of the settings page's log upload: the HTTP side. It
// answers the resumable upload that StorageClient.UploadObjectAsync makes and nothing else:
//   POST /upload/storage/v1/b/{bucket}/o?uploadType=resumable  (body: the object's JSON metadata,
//        gzip-compressed when Content-Encoding says so) -> 200 with the upload URL in Location;
//   PUT  {upload URL}  (body: the bytes at Content-Range) -> written to {folder}/{bucket}/{name};
//        308 while bytes are still to come, then 200 with the object's bucket, name, size and crc32c.
// Anything else gets 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    public class Server
    {
        readonly string _folder;
        readonly Dictionary<string, (string Bucket, string Name)> _uploads = new Dictionary<string, (string, string)>();
        HttpListener _listener;

        /// <summary>Raised with the stored file's path and size once an object is complete.</summary>
        public event Action<string, long> Stored;

        public Server(string folder) { _folder = folder; }

        public void Start(string prefix)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Stop() => _listener?.Close();

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var start = Regex.Match(request.Url.AbsolutePath, "^/upload/storage/v1/b/([^/]+)/o$");
                var id = request.QueryString["upload_id"];
                if (request.HttpMethod == "POST" && start.Success && request.QueryString["uploadType"] == "resumable")
                {
                    var body = request.InputStream;
                    if (request.Headers["Content-Encoding"] == "gzip") body = new GZipStream(body, CompressionMode.Decompress);
                    var name = (string)JObject.Parse(new StreamReader(body).ReadToEnd())["name"];
                    id = Guid.NewGuid().ToString("N");
                    lock (_uploads) _uploads[id] = (Uri.UnescapeDataString(start.Groups[1].Value), name);
                    response.AddHeader("Location", $"{request.Url.GetLeftPart(UriPartial.Path)}?uploadType=resumable&upload_id={id}");
                }
                else if (request.HttpMethod == "PUT" && id != null && _uploads.TryGetValue(id, out var upload))
                {
                    var path = Path.Combine(_folder, upload.Bucket, upload.Name);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // "bytes first-last/total", "bytes first-last/*" while the total is unknown, or "bytes */total".
                    var range = Regex.Match(request.Headers["Content-Range"] ?? "", @"bytes (?:(\d+)-(\d+)|\*)/(\d+|\*)");
                    var first = range.Groups[1].Success ? long.Parse(range.Groups[1].Value) : 0;
                    using (var file = new FileStream(path, first == 0 ? FileMode.Create : FileMode.OpenOrCreate))
                    {
                        file.Position = first;
                        request.InputStream.CopyTo(file);
                    }
                    var end = range.Groups[2].Success ? long.Parse(range.Groups[2].Value) + 1 : 0;
                    if (range.Groups[3].Value == "*" || end < long.Parse(range.Groups[3].Value))
                    {
                        response.StatusCode = 308;
                        response.AddHeader("Range", $"bytes=0-{end - 1}");
                    }
                    else
                    {
                        lock (_uploads) _uploads.Remove(id);
                        var bytes = File.ReadAllBytes(path);
                        Stored?.Invoke(path, bytes.Length);
                        Write(response, new JObject
                        {
                            ["kind"] = "storage#object",
                            ["bucket"] = upload.Bucket,
                            ["name"] = upload.Name,
                            ["size"] = bytes.Length.ToString(),
                            ["crc32c"] = Crc32c(bytes),
                        });
                    }
                }
                else response.StatusCode = 404;
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Write(response, new JObject { ["error"] = new JObject { ["code"] = 500, ["message"] = e.Message } });
            }
            response.Close();
        }

        static void Write(HttpListenerResponse response, JObject json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToString());
            response.ContentType = "application/json; charset=UTF-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The CRC-32C (Castagnoli) of the bytes, big-endian and in base64, as the service reports it.</summary>
        static string Crc32c(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x82F63B78 : crc >> 1;
            }
            crc = ~crc;
            return Convert.ToBase64String(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
        }
    }
}
