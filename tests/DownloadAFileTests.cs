/*
 * Checks file downloads against a local FileServer. Each test starts from Host.Reset and uses
 * Host.Run to drive frames until the work settles. The first test covers a plain file, a zip
 * fetched twice and a missing file. The second cancels an update mid-download and then repeats it.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class DownloadAFileTests
{
    static void Fetch(AppUpdateAndDownloader app, string url, string local, bool isZip = false)
    {
        app.DownloadAFile("mainapp", url, local, null, () => Host.Calls.Add("file complete"), () => Host.Calls.Add("file fail"), isZip);
        Host.Run();
    }

    [Fact]
    public void DownloadAFileBringsAFileOrAZipOnceAndLeavesNothingWhenItFails()
    {
        AppUpdateAndDownloader app = Host.Reset();
        using FileServer server = new FileServer();
        server.Publish("mainapp", 1);
        server.Put("1/extra/a.png", new byte[] { 1, 2, 3 });
        server.PutZip("1/pack.zip", "x.txt=x");
        app.UpdateGame("mainapp", 1);
        Host.Run();

        Fetch(app, "1/extra/a.png", "a.png");
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "a.png")));
        // No a.png_ may remain; the second test sees such an underscore-suffixed partial file
        // while a download runs.
        Assert.Null(Host.Read("a.png_"));

        Fetch(app, "1/pack.zip", "pack.zip", true);
        Fetch(app, "1/pack.zip", "pack.zip", true);
        // Two zip fetches, but the server saw one request; the second fetch still reports file
        // complete without downloading again.
        Assert.Equal(1, server.Count("1/pack.zip"));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "pack.zip")));

        Fetch(app, "1/missing.png", "missing.png");
        Assert.Null(Host.Read("missing.png"));
        Assert.Null(Host.Read("missing.png_"));
        Assert.Equal(new[] { "no update", "complete mainapp", "file complete", "file complete", "file complete", "file fail" }, Host.Calls);
    }

    [Fact]
    public void CancelDownloadStopsAnUpdateAndClosesItsFile()
    {
        AppUpdateAndDownloader app = Host.Reset();
        using FileServer server = new FileServer();
        server.Publish("mainapp", 1, "a.txt=a", "b.txt=b");
        string part = Path.Combine(Application.persistentDataPath, "b.txt_");
        app.UpdateGame("mainapp", 1);
        // Runs at most 1000 frames, until the partial b.txt_ appears, so the cancel lands
        // mid-download.
        for (int i = 0; i < 1000 && !File.Exists(part); i++)
        {
            MonoBehaviour.RunFrame();
        }
        app.CancelDownload();
        Host.Run();
        Assert.Empty(Host.Calls);
        // Opening with FileShare.None throws while any handle on the partial file stays open, so
        // this proves the cancel closed it.
        File.Open(part, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

        app.UpdateGame("mainapp", 1);
        Host.Run();
        Assert.Equal("b", Host.Read("b.txt"));
        Assert.Equal(new[] { "complete mainapp" }, Host.Calls);
    }
}
