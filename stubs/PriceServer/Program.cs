// Stand-in for the vendor's site and price-list server: on 127.0.0.1 it answers the site's page
// and GET or HEAD for the files of a folder under /upload/priceExport/last/ (404 when not there).
// Usage: PriceServer.exe [port, 8765] [folder, the sample files beside the program]
namespace PriceServer
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    public static class Program
    {
        const string Folder = "/upload/priceExport/last/";

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files");
            Start(port, folder);
            Console.WriteLine("http://127.0.0.1:" + port + "/ serves " + folder);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string folder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Answer(context, folder);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context, string folder)
        {
            var response = context.Response;
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            byte[] body;
            if (!path.StartsWith(Folder))
            {
                // Every path outside the price folder, including the site's own page, gets this
                // one fixed body with status 200, whereas the real site serves its actual pages.
                response.ContentType = "text/html; charset=utf-8";
                body = Encoding.UTF8.GetBytes("<html><body>VALVANIA</body></html>");
            }
            else
            {
                string file = Path.Combine(folder, Path.GetFileName(path));
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }
                response.ContentType = "application/zip";
                body = File.ReadAllBytes(file);
            }
            response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD") response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
