/*
 * Tests sub-apps, meaning packages fetched by name and version from a local FileServer: install,
 * delete, package download and failure with no server. The second test never calls Reset again, so
 * Calls keeps the earlier "complete game1".
 */
using System.Linq;
using Xunit;

public class SonAppTests
{
    [Fact]
    public void DownloadSonAppInstallsThePackageAndDeleteAppRemovesIt()
    {
        AppUpdateAndDownloader app = Host.Reset();
        using FileServer server = new FileServer();
        // The zip holds the game1.txt list and the file it names, under version folder 2.
        server.PutZip("2/game1.zip", "game1.txt=game1/a.txt|" + Host.Md5("a") + "\n", "game1/a.txt=a");
        app.DownloadSonApp("game1", 2);
        Host.Run();
        Assert.Equal(new[] { "complete game1" }, Host.Calls);
        Assert.True(app.IsAppIsInstalled("game1"));
        Assert.Equal("a", Host.Read("game1/a.txt"));

        // The name differs in case from "game1", and the app must still count as removed.
        app.DeleteApp("Game1");
        Assert.False(app.IsAppIsInstalled("game1"));
        Assert.Null(Host.Read("game1.zip"));
    }

    [Fact]
    public void SonAppComesAsAPackageForMoreThanTwentyChangesAndFailsWithNoServer()
    {
        AppUpdateAndDownloader app = Host.Reset();
        using (FileServer server = new FileServer())
        {
            // 21 changed files, one over twenty, so a package is expected instead of single files.
            string[] files = Enumerable.Range(0, 21).Select((i) => "game1/f" + i + ".txt=" + i).ToArray();
            string list = server.Publish("game1", 2, files);
            server.PutZip("2/game1.zip", files.Append("game1.txt=" + list).ToArray());
            app.UpdateGame("game1", 2);
            Host.Run();
            Assert.Equal("20", Host.Read("game1/f20.txt"));
            // A count of zero for a single file shows that it came from the zip.
            Assert.Equal(0, server.Count("2/game1/f0.txt"));
            Assert.Equal(new[] { "complete game1" }, Host.Calls);
        }

        // The server is already disposed; pointing at a free address makes the next download fail.
        FileServer.PointAt(FileServer.FreeUrl());
        app.DownloadSonApp("game2", 2);
        Host.Run();
        Assert.Equal(new[] { "complete game1", "fail game2" }, Host.Calls);
    }
}
