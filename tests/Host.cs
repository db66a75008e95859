/*
 * Gives each test a fresh temporary folder tree and records the downloader's callbacks in shared
 * lists, so tests can assert on files and call order. Reset must run first in each test, because
 * it sets the Application paths and platform that Write, Read and the downloader use. Run then
 * drives frames until the started coroutines end. Lay and Md5 build the "path|md5" lists that the
 * tests publish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Plays the host for the tests: fresh folders, the singleton's callbacks recorded, frames run.
/// </summary>
static class Host
{
    /// <summary>
    /// Each entry is "complete name", "fail name" or "no update", in the order the callbacks fire.
    /// </summary>
    public static readonly List<string> Calls = new List<string>();
    public static readonly List<float> Progress = new List<float>();
    /// <summary>
    /// The root of the previous test's folders, deleted on the next Reset; it is null before the
    /// first call.
    /// </summary>
    private static string s_root;

    public static AppUpdateAndDownloader Reset(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
    {
        if (s_root != null)
        {
            // Deletes the last test's whole tree so that no files carry over into the next test.
            Directory.Delete(s_root, true);
        }
        s_root = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(s_root, "PersistentData")).FullName;
        Application.streamingAssetsPath = Directory.CreateDirectory(Path.Combine(s_root, "StreamingAssets")).FullName;
        Application.platform = platform;
        // The lists are cleared before the callbacks are wired, so each test sees only its own
        // calls.
        Calls.Clear();
        Progress.Clear();
        AppUpdateAndDownloader app = AppUpdateAndDownloader.Instance;
        app.OnProgress = Progress.Add;
        app.OnComplete = (name) => Calls.Add("complete " + name);
        app.OnFail = (name) => Calls.Add("fail " + name);
        app.OnNoUpdate = () => Calls.Add("no update");
        return app;
    }

    /// <summary>
    /// Runs frames until no coroutine is left (at most 30 seconds).
    /// </summary>
    public static void Run()
    {
        // When the deadline passes, Run returns quietly with coroutines still pending, and the
        // test's assertions then report the state left behind.
        DateTime end = DateTime.UtcNow.AddSeconds(30);
        while (MonoBehaviour.AnyCoroutine && DateTime.UtcNow < end)
        {
            MonoBehaviour.RunFrame();
        }
    }

    public static void Write(string folder, string path, string content)
    {
        string file = Path.Combine(folder, path);
        // Creates missing parent folders first; for "res/a.txt" that means "res".
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, content);
    }

    public static string Read(string path)
    {
        string file = Path.Combine(Application.persistentDataPath, path);
        // Returns null for a missing file, which the tests use to assert that something was not
        // written.
        return File.Exists(file) ? File.ReadAllText(file) : null;
    }

    /// <summary>
    /// Lays out files ("path=content") through put and returns their list, lines "path|md5".
    /// </summary>
    public static string Lay(string[] files, Action<string, string> put)
    {
        StringBuilder list = new StringBuilder();
        foreach (string file in files)
        {
            // Only the parts before and after the first '=' are used, so content cut by a second
            // '=' loses its tail. "res/a.txt=alpha" puts "alpha" at "res/a.txt" and appends
            // "res/a.txt|" plus the MD5 of "alpha" and "\n".
            string[] pc = file.Split('=');
            put(pc[0], pc[1]);
            list.Append(pc[0] + "|" + Md5(pc[1]) + "\n");
        }
        return list.ToString();
    }

    public static string Md5(string content)
    {
        // Hashes the UTF-8 bytes and gives 32 lowercase hex digits, the form the lists use.
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(content)));
    }
}
