/*
 * Runs its arguments as commands in turn against the AppUpdateAndDownloader singleton. After each
 * command it drives the player loop in Unity's place until that command reports an outcome.
 * Completions and failures go through Called, which sets s_called; the flag is cleared before each
 * command. Frames stop once the flag is set or no coroutine remains, so a command starts only
 * after the previous one has settled.
 */
using System;
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

/// <summary>
/// The start: does the host's part, running frames in Unity's place, for the commands of its command line.
/// </summary>
static class Program
{
    private static bool s_called;

    static int Main(string[] args)
    {
        AppUpdateAndDownloader app = AppUpdateAndDownloader.Instance;
        // Progress and no update only print and leave s_called unset, so frames keep running past
        // them.
        app.OnProgress = (progress) => Console.WriteLine("progress " + progress);
        app.OnComplete = (name) => Called("complete " + name);
        app.OnFail = (name) => Called("fail " + name);
        app.OnNoUpdate = () => Console.WriteLine("no update");
        for (int i = 0; i < args.Length; i++)
        {
            s_called = false;
            switch (args[i])
            {
                case "init":
                    app.InitGame();
                    break;
                case "update":
                    // Reads the app name and an integer version from the next two arguments; a
                    // missing or non-numeric one throws and ends the run.
                    app.UpdateGame(args[++i], int.Parse(args[++i]));
                    break;
                case "sonapp":
                    app.DownloadSonApp(args[++i], int.Parse(args[++i]));
                    break;
                case "file":
                    string name = args[++i], url = args[++i], local = args[++i];
                    // A trailing zip argument after the three paths is optional, and it is
                    // consumed when present.
                    bool isZip = i + 1 < args.Length && args[i + 1] == "zip";
                    i += isZip ? 1 : 0;
                    app.DownloadAFile(name, url, local, (progress) => Console.WriteLine("file progress " + progress),
                        () => Called("file complete " + local), () => Called("file fail " + local), isZip);
                    break;
                case "installed":
                    Called(app.IsAppIsInstalled(args[++i]) ? "installed" : "not installed");
                    break;
                case "delete":
                    app.DeleteApp(args[++i]);
                    Called("deleted " + args[i]);
                    break;
                case "lua":
                    List<object> luaArgs = new List<object>();
                    double number;
                    // Numbers are taken until an argument doesn't parse, and that one is read as
                    // the next command: lua 1 2 init passes [1, 2], then runs init.
                    while (i + 1 < args.Length && double.TryParse(args[i + 1], out number))
                    {
                        luaArgs.Add(number);
                        i++;
                    }
                    Called(Lua(luaArgs.ToArray()));
                    break;
                default:
                    Console.Error.WriteLine("unknown command: " + args[i]);
                    // Returns exit code 2 at once, so no later command runs.
                    return 2;
            }
            while (!s_called && MonoBehaviour.AnyCoroutine)
            {
                MonoBehaviour.RunFrame();
            }
        }
        return 0;
    }

    static void Called(string text)
    {
        Console.WriteLine(text);
        s_called = true;
    }

    /// <summary>
    /// Creates a ScrollRectEvent as a Lua script does, through the wrap's registration.
    /// </summary>
    static string Lua(object[] args)
    {
        LuaState L = new LuaState();
        UnityEngine_UI_ScrollRect_ScrollRectEventWrap.Register(L);
        try
        {
            object[] created = L.Call("UnityEngine.UI.ScrollRect.ScrollRectEvent.New", args);
            // Calls __tostring with the objects that New returned as its arguments, and takes its
            // first result as the text.
            return (string)L.Call("UnityEngine.UI.ScrollRect.ScrollRectEvent.__tostring", created)[0];
        }
        catch (LuaException e)
        {
            return e.Message;
        }
    }
}
