/*
 * Tests first-run setup. Files are placed in streaming assets with a mainapp.txt list, then
 * InitGame runs and the tests check what ends up in persistent data. The lua bundles are written
 * but left out of the list, yet they are expected to be copied all the same.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class InitGameTests
{
    /// <summary>
    /// Ships files ("path=content") and the twelve lua bundles, listed in mainapp.txt; returns the list.
    /// </summary>
    static string Ship(params string[] files)
    {
        // The returned list names only the given files; each bundle's content is its own name, so
        // a copy can be checked by reading it back.
        string list = Host.Lay(files, (path, content) => Host.Write(Application.streamingAssetsPath, path, content));
        foreach (string bundle in "lua lua_cjson lua_comm lua_jit lua_lpeg lua_misc lua_protobuf lua_socket lua_system lua_system_injection lua_system_reflection lua_unityengine".Split(' '))
        {
            Host.Write(Application.streamingAssetsPath, "lua/" + bundle + ".unity3d", bundle);
        }
        Host.Write(Application.streamingAssetsPath, "mainapp.txt", list);
        return list;
    }

    [Fact]
    public void InitGameCopiesTheShippedFilesOutOnce()
    {
        AppUpdateAndDownloader app = Host.Reset();
        string list = Ship("res/a.txt=alpha", "b.txt=beta");
        app.InitGame();
        Host.Run();
        Assert.Equal("alpha", Host.Read("res/a.txt"));
        Assert.Equal("beta", Host.Read("b.txt"));
        Assert.Equal(12, Directory.GetFiles(Path.Combine(Application.persistentDataPath, "lua")).Length);
        Assert.Equal("lua_jit", Host.Read("lua/lua_jit.unity3d"));
        Assert.Equal(list, Host.Read("mainapp.txt"));
        // Two listed files are expected to give progress 1/3 and then 2/3.
        Assert.Equal(new[] { 1 / 3f, 2 / 3f }, Host.Progress);
        Assert.Equal(new[] { "complete mainapp" }, Host.Calls);

        // After b.txt is deleted, a second InitGame is expected to complete at once with no
        // coroutine started and without restoring b.txt, so the copy happens once.
        File.Delete(Path.Combine(Application.persistentDataPath, "b.txt"));
        app.InitGame();
        Assert.Equal(new[] { "complete mainapp", "complete mainapp" }, Host.Calls);
        Assert.False(MonoBehaviour.AnyCoroutine);
        Assert.Null(Host.Read("b.txt"));
    }

    [Fact]
    public void InitGameOnAndroidKeepsMatchingCopiesAndReplacesOthersThroughWww()
    {
        AppUpdateAndDownloader app = Host.Reset(RuntimePlatform.Android);
        Ship("a.txt=kept", "b.txt=new");
        // This overwrites the shipped a.txt after the list was hashed from "kept". The persistent
        // a.txt still matches the list, while b.txt's "stale" does not.
        Host.Write(Application.streamingAssetsPath, "a.txt", "shipped");
        Host.Write(Application.persistentDataPath, "a.txt", "kept");
        Host.Write(Application.persistentDataPath, "b.txt", "stale");
        app.InitGame();
        Host.Run();
        Assert.Equal("kept", Host.Read("a.txt"));
        Assert.Equal("new", Host.Read("b.txt"));
        Assert.Equal("lua", Host.Read("lua/lua.unity3d"));
        Assert.Equal(new[] { "complete mainapp" }, Host.Calls);
    }
}
