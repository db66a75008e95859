/*
 * Tests UpdateGame against a local FileServer that publishes a version's files and list. The tests
 * cover downloading only changed files, keeping writes inside persistent data, failing on a
 * missing file or when no server answers, and switching to update.zip above twenty changes.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class UpdateGameTests
{
    [Fact]
    public void UpdateGameDownloadsTheChangedFilesOnly()
    {
        AppUpdateAndDownloader app = Host.Reset();
        using FileServer server = new FileServer();
        // "../outside.txt" is listed to check that no file lands outside persistent data.
        server.Publish("mainapp", 1, "a.txt=new a", "b.txt=same", "dir/c.txt=new c", "../outside.txt=out");
        Host.Write(Application.persistentDataPath, "a.txt", "old a");
        Host.Write(Application.persistentDataPath, "b.txt", "same");
        app.UpdateGame("mainapp", 1);
        Host.Run();
        Assert.Equal("new a", Host.Read("a.txt"));
        Assert.Equal("new c", Host.Read("dir/c.txt"));
        // b.txt already matches its hash, so it must not be asked for.
        Assert.Equal(0, server.Count("1/b.txt"));
        Assert.Null(Host.Read("../outside.txt"));
        // The local list is expected to hold the new hash after the update.
        Assert.Contains("dir/c.txt|" + Host.Md5("new c"), Host.Read("mainapp.txt"));
        Assert.Equal(new[] { "complete mainapp" }, Host.Calls);

        app.UpdateGame("mainapp", 1);
        Host.Run();
        // An update with nothing changed is expected to report "no update" and then still
        // "complete mainapp".
        Assert.Equal(new[] { "complete mainapp", "no update", "complete mainapp" }, Host.Calls);
    }

    [Fact]
    public void UpdateGameFailsOnceForAMissingFileOrWhenNoServerAnswers()
    {
        AppUpdateAndDownloader app = Host.Reset();
        using (FileServer server = new FileServer())
        {
            server.Publish("mainapp", 1, "a.txt=a");
            // This replaces the published list with one naming gone.txt, which the server does not
            // have.
            server.Put("1/mainapp.txt", System.Text.Encoding.UTF8.GetBytes("a.txt|" + Host.Md5("a") + "\ngone.txt|" + Host.Md5("gone") + "\n"));
            app.UpdateGame("mainapp", 1);
            Host.Run();
            // Two requests for the missing file are expected, but only one failure callback.
            Assert.Equal(2, server.Count("1/gone.txt"));
            Assert.Equal(new[] { "fail mainapp" }, Host.Calls);
        }

        FileServer.PointAt(FileServer.FreeUrl());
        app.UpdateGame("mainapp", 1);
        Host.Run();
        Assert.Equal(new[] { "fail mainapp", "fail mainapp" }, Host.Calls);
    }

    [Fact]
    public void UpdateGameBringsMoreThanTwentyChangedFilesOfMainappThroughUpdateZip()
    {
        AppUpdateAndDownloader app = Host.Reset();
        using FileServer server = new FileServer();
        string[] files = Enumerable.Range(0, 21).Select((i) => "f" + i + ".txt=" + i).ToArray();
        server.Publish("mainapp", 1, files);
        // 21 changed files, so the zip is fetched once instead of each file.
        server.PutZip("1/update.zip", files);
        app.UpdateGame("mainapp", 1);
        Host.Run();
        Assert.Equal("20", Host.Read("f20.txt"));
        // The zip must not stay in persistent data after it is used.
        Assert.Null(Host.Read("update.zip"));
        Assert.Equal(1, server.Count("1/update.zip"));
        Assert.Equal(0, server.Count("1/f0.txt"));
        Assert.Equal("complete mainapp", Host.Calls.Last());
    }
}
