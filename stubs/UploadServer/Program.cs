// Stand-in for the error-log and camera-setting upload servers: the address server that the
// base URL from CSPExtLibrary names, and the storage that the PUT goes to. It listens on
// 127.0.0.1 only: mono UploadServer.exe <port> <storage folder> [seconds to run, 600].
// GET <path>?<query>: answers 200 with {"url": "<its own address for this upload>"} and keeps
// the query. PUT <that address>: checks x-amz-meta-20210720 (URL-safe Base64 SHA-256 of the body)
// and x-amz-meta-hash-value (the same, applied 20 times to that hash followed by hash_salt), then
// stores the body as <storage>/<GET path>/<n>.bin with the query's fields beside it in <n>.query
// and answers 200; a failed check answers 400 and stores nothing.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UploadServer
{
    internal static class Program
    {
        private static readonly Dictionary<int, KeyValuePair<string, NameValueCollection>> Uploads =
            new Dictionary<int, KeyValuePair<string, NameValueCollection>>();

        private static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string storage = args[1];
            int seconds = args.Length > 2 ? int.Parse(args[2]) : 600;

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(t => Environment.Exit(0));

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, port, storage);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, int port, string storage)
        {
            HttpListenerRequest request = context.Request;
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery);
            if (request.HttpMethod == "GET")
            {
                int number = Uploads.Count + 1;
                Uploads[number] = new KeyValuePair<string, NameValueCollection>(
                    request.Url.AbsolutePath.Trim('/'), HttpUtility.ParseQueryString(request.Url.Query));
                byte[] body = Encoding.UTF8.GetBytes("{\"url\": \"http://127.0.0.1:" + port + "/upload/" + number + "\"}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                return;
            }

            KeyValuePair<string, NameValueCollection> upload;
            if (request.HttpMethod != "PUT" || !request.Url.AbsolutePath.StartsWith("/upload/")
                || !Uploads.TryGetValue(int.Parse(request.Url.AbsolutePath.Substring(8)), out upload))
            {
                context.Response.StatusCode = 404;
                return;
            }

            byte[] content;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                content = memory.ToArray();
            }
            string fileHash = UrlSafeBase64(Sha256(content));
            byte[] check = Encoding.ASCII.GetBytes(fileHash + upload.Value["hash_salt"]);
            for (int i = 0; i < 20; i++)
            {
                check = Sha256(check);
            }
            if (request.Headers["x-amz-meta-20210720"] != fileHash
                || request.Headers["x-amz-meta-hash-value"] != UrlSafeBase64(check))
            {
                Console.WriteLine("    hash check failed");
                context.Response.StatusCode = 400;
                return;
            }

            string folder = Path.Combine(storage, upload.Key);
            Directory.CreateDirectory(folder);
            string name = request.Url.AbsolutePath.Substring(8);
            File.WriteAllBytes(Path.Combine(folder, name + ".bin"), content);
            var fields = new StringBuilder();
            foreach (string key in upload.Value.AllKeys)
            {
                fields.Append(key).Append('=').Append(upload.Value[key]).Append('\n');
            }
            File.WriteAllText(Path.Combine(folder, name + ".query"), fields.ToString());
        }

        private static byte[] Sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        private static string UrlSafeBase64(byte[] data)
        {
            return Convert.ToBase64String(data).Replace("+", "-").Replace("/", "_");
        }
    }
}
