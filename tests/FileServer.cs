using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// A resource server for the tests: serves a temp folder on 127.0.0.1 at a free port, logs each path
/// asked for, and points MAIN_APP_URLS at itself.
/// </summary>
sealed class FileServer : IDisposable
{
    public readonly List<string> Requests = new List<string>();
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    public FileServer()
    {
        string url = FreeUrl();
        _listener.Prefixes.Add(url);
        _listener.Start();
        PointAt(url);
        Task.Run(Serve);
    }

    /// <summary>
    /// A URL on 127.0.0.1 that nothing listens on now.
    /// </summary>
    public static string FreeUrl()
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    public static void PointAt(string url)
    {
        string urls = "[{\"url\":\"" + url + "\",\"slash\":\"/\",\"suffix\":\"\"}]";
        Environment.SetEnvironmentVariable("MAIN_APP_URLS", "{\"urls\":" + urls + ",\"test_urls\":" + urls + "}");
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context = await _listener.GetContextAsync();
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            lock (Requests)
            {
                Requests.Add(path);
            }
            string file = Path.Combine(_root, path.TrimStart('/'));
            if (File.Exists(file))
            {
                byte[] data = File.ReadAllBytes(file);
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    /// <summary>
    /// How often a path under the resource root (ios/production/) was asked for.
    /// </summary>
    public int Count(string path)
    {
        lock (Requests)
        {
            return Requests.FindAll((r) => r == "/ios/production/" + path).Count;
        }
    }

    public void Put(string path, byte[] data)
    {
        string file = Path.Combine(_root, "ios/production", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, data);
    }

    /// <summary>
    /// Puts an app's files ("path=content") for a version, their list and the probe "app.zip.txt"; returns the list.
    /// </summary>
    public string Publish(string app, int version, params string[] files)
    {
        string list = Host.Lay(files, (path, content) => Put(version + "/" + path, Encoding.UTF8.GetBytes(content)));
        Put(version + "/" + app + ".txt", Encoding.UTF8.GetBytes(list));
        Put(version + "/" + app + ".zip.txt", Encoding.UTF8.GetBytes("probe"));
        return list;
    }

    /// <summary>
    /// Puts a zip of files ("path=content") and its meta "path.txt", md5|size.
    /// </summary>
    public void PutZip(string path, params string[] files)
    {
        MemoryStream stream = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            Host.Lay(files, (path, content) =>
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(path).Open()))
                {
                    writer.Write(content);
                }
            });
        }
        byte[] data = stream.ToArray();
        Put(path, data);
        Put(path + ".txt", Encoding.UTF8.GetBytes(Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(data)) + "|" + data.Length));
    }

    public void Dispose()
    {
        _listener.Close();
        Directory.Delete(_root, true);
    }
}
