// Stand-in for the TalvaLio Crono race-timing server (which can't be had here): answers the app's ping and appends each batch of records it receives to a file.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace TalvaLioServer
{
    /// <summary>
    /// Usage: TalvaLioServer [port] [batchFile]. Port defaults to TALVALIO_PORT or 5080, the file
    /// to TALVALIO_BATCHES or talvalio-batches.txt. Listens on 127.0.0.1 only.
    ///   GET  /ping                  200 "OK"
    ///   POST /data?deviceId={id}    text/plain, one record a line; the batch is appended to the
    ///                               file after a "# batch" line, and the answer is a JSON list of
    ///                               messages: one CpList message whose Body is the content of the
    ///                               file named by TALVALIO_CHECKPOINTS (a JSON list of Pc), or [].
    ///                               With TALVALIO_REJECT=1 it answers 405 (device not registered).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TALVALIO_PORT") ?? "5080";
            string batchFile = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("TALVALIO_BATCHES") ?? "talvalio-batches.txt";
            string checkpoints = Environment.GetEnvironmentVariable("TALVALIO_CHECKPOINTS");
            bool reject = Environment.GetEnvironmentVariable("TALVALIO_REJECT") == "1";

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("TalvaLio Crono stand-in on http://127.0.0.1:" + port + "/, batches in " + Path.GetFullPath(batchFile));

            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                int status = 404;
                string answer = "";

                if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/ping")
                {
                    status = 200;
                    answer = "OK";
                }
                else if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/data")
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();

                    if (reject)
                    {
                        status = 405;
                        answer = "Device not registered";
                    }
                    else
                    {
                        var lines = body.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                        File.AppendAllText(batchFile, "# batch " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " deviceId=" + request.QueryString["deviceId"] + " records=" + lines.Length + "\n" + string.Join("\n", lines) + "\n");
                        status = 200;
                        answer = checkpoints == null ? "[]" : JsonSerializer.Serialize(new[] { new { Id = 1, MessageType = 1, Subject = "CpList", Body = File.ReadAllText(checkpoints) } });
                    }
                }

                Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status);
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
