// Stand-in for the Unity engine, which hosts these scripts and is not rebuilt: only the members
// that the project calls, doing their work for real, and the player loop (MonoBehaviour.RunFrame,
// MonoBehaviour.AnyCoroutine) that the start and the tests drive in Unity's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Destroys a behaviour, or every behaviour of a GameObject, calling its OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which destroys objects at the end of the frame, this removes them at
            // once and calls OnDestroy immediately; for a GameObject only its behaviours go, not
            // the object itself.
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (MonoBehaviour component in go.components.ToArray())
                {
                    Destroy(component);
                }
                return;
            }
            MonoBehaviour behaviour = (MonoBehaviour)obj;
            behaviour.StopAllCoroutines();
            behaviour.SendMessage("OnDestroy");
            behaviour.gameObject.components.Remove(behaviour);
        }

        /// <summary>
        /// No scene is ever unloaded here, so every object stays already.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public T AddComponent<T>() where T : MonoBehaviour
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            // Only Awake is sent; unlike Unity, which then calls OnEnable and later Start, this
            // stub calls neither.
            component.SendMessage("Awake");
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// Whether any coroutine is left to run.
        /// </summary>
        public static bool AnyCoroutine { get { return s_coroutines.Count > 0; } }

        /// <summary>
        /// Runs one frame: every coroutine whose wait is over, then those waiting for the end of the frame.
        /// </summary>
        public static void RunFrame()
        {
            Thread.Sleep(5);
            foreach (bool endOfFrame in new bool[] { false, true })
            {
                foreach (Coroutine c in s_coroutines.ToArray())
                {
                    if ((c.wait is WaitForEndOfFrame) == endOfFrame)
                    {
                        c.Step();
                    }
                }
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        /// <summary>
        /// Starts a coroutine and runs it up to its first yield at once.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            s_coroutines.Add(c);
            c.Step();
            return c;
        }

        /// <summary>
        /// Ends every coroutine of this behaviour, the one running now included.
        /// </summary>
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.owner == this)
                {
                    c.End();
                }
            }
        }

        internal void SendMessage(string method)
        {
            // Unlike Unity's SendMessage, which reaches every component of the GameObject and logs
            // an error when none has the method, this calls only this behaviour and ignores a
            // missing method.
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
            {
                m.Invoke(this, null);
            }
        }
    }

    /// <summary>
    /// Waited on by the scheduler through MoveNext, as Unity does: it goes on once keepWaiting is false.
    /// </summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    /// <summary>
    /// A running coroutine: a stack of nested IEnumerators, the innermost on top.
    /// </summary>
    public sealed class Coroutine : CustomYieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal object wait;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        public override bool keepWaiting { get { return !_done; } }

        internal void End()
        {
            _done = true;
            MonoBehaviour.s_coroutines.Remove(this);
        }

        internal void Step()
        {
            while (!_done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    End();
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        End();
                    }
                    continue;
                }
                wait = top.Current;
                if (!(wait is IEnumerator))
                {
                    return;
                }
                _stack.Push((IEnumerator)wait);
            }
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public sealed class WaitForSeconds : CustomYieldInstruction
    {
        private readonly DateTime _end;

        public WaitForSeconds(float seconds)
        {
            // Counts wall-clock time, unlike Unity's WaitForSeconds, which counts scaled game
            // time.
            _end = DateTime.UtcNow.AddSeconds(seconds);
        }

        public override bool keepWaiting { get { return DateTime.UtcNow < _end; } }
    }

    public class AsyncOperation : CustomYieldInstruction
    {
        private readonly Task _task;

        internal AsyncOperation(Task task)
        {
            _task = task;
        }

        public bool isDone { get { return _task.IsCompleted; } }

        public override bool keepWaiting { get { return !isDone; } }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    /// <summary>
    /// The folders default to PersistentData/ and StreamingAssets/ under the current folder; tests may set all three.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Unlike Unity's read-only per-application folder, this is a writable field resolved
        /// against the working folder when the class is first used.
        /// </summary>
        public static string persistentDataPath = Path.GetFullPath("PersistentData");
        public static string streamingAssetsPath = Path.GetFullPath("StreamingAssets");
        public static RuntimePlatform platform = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    /// <summary>
    /// Kept in PlayerPrefs.txt in the persistent folder, so that a later run reads them back.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> s_unsaved = new Dictionary<string, int>();

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        private static Dictionary<string, int> Load()
        {
            Dictionary<string, int> prefs = new Dictionary<string, int>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string[] kv = line.Split('=');
                    prefs[kv[0]] = int.Parse(kv[1]);
                }
            }
            foreach (KeyValuePair<string, int> kv in s_unsaved)
            {
                prefs[kv.Key] = kv.Value;
            }
            return prefs;
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Load().TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            // Kept in memory until Save; unlike Unity, which also saves prefs when the application
            // quits, anything not saved is lost when the process ends.
            s_unsaved[key] = value;
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> kv in Load())
            {
                lines.Add(kv.Key + "=" + kv.Value);
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, lines);
            s_unsaved.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Unlike Unity's JsonUtility, which fills only serializable fields, System.Text.Json with
        /// IncludeFields also sets public properties.
        /// </summary>
        private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, s_options);
        }
    }

    /// <summary>
    /// Loads file: URLs (and plain paths) from disk; other URLs end in an error.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public byte[] bytes = new byte[0];
        public string error;

        public WWW(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                if (!uri.IsFile)
                {
                    throw new NotSupportedException("only file: URLs load here: " + url);
                }
                // Read during construction, so isDone is already true; Unity's WWW loads in the
                // background.
                bytes = File.ReadAllBytes(uri.LocalPath);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone { get { return true; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose()
        {
            bytes = new byte[0];
        }
    }

    /// <summary>
    /// Empty here, unlike Unity's Vector2 with its x and y.
    /// </summary>
    public struct Vector2
    {
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data;

        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
    }

    /// <summary>
    /// A real HTTP GET through HttpClient, run in the background once Send is called.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient s_client = new HttpClient();
        private readonly string _url;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private AsyncOperation _operation;
        private long _length;
        private long _received;

        public int timeout;
        public long responseCode;
        public bool isError;
        /// <summary>
        /// Ignored by this stub: Dispose only cancels the request and never disposes the download
        /// handler, which Unity does when this is true.
        /// </summary>
        public bool disposeDownloadHandlerOnDispose;
        public DownloadHandler downloadHandler = new DownloadHandler();

        private UnityWebRequest(string url)
        {
            _url = url;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref _received); } }

        public float downloadProgress
        {
            get
            {
                if (_operation != null && _operation.isDone)
                {
                    return 1f;
                }
                long length = Interlocked.Read(ref _length);
                return length > 0 ? downloadedBytes / (float)length : 0f;
            }
        }

        public AsyncOperation Send()
        {
            if (timeout > 0)
            {
                _cancel.CancelAfter(timeout * 1000);
            }
            _operation = new AsyncOperation(Task.Run(Receive));
            return _operation;
        }

        private async Task Receive()
        {
            try
            {
                using (HttpResponseMessage response = await s_client.GetAsync(_url, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
                {
                    responseCode = (long)response.StatusCode;
                    Interlocked.Exchange(ref _length, response.Content.Headers.ContentLength ?? 0);
                    Stream body = await response.Content.ReadAsStreamAsync(_cancel.Token);
                    MemoryStream data = new MemoryStream();
                    byte[] buffer = new byte[81920];
                    int n;
                    while ((n = await body.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
                    {
                        data.Write(buffer, 0, n);
                        Interlocked.Add(ref _received, n);
                    }
                    downloadHandler.data = data.ToArray();
                }
            }
            catch (Exception)
            {
                isError = true;
            }
        }

        /// <summary>
        /// Aborts the request if it still runs; a second call does nothing more.
        /// </summary>
        public void Dispose()
        {
            _cancel.Cancel();
        }
    }
}

namespace UnityEngine.Events
{
    /// <summary>
    /// No members here, unlike Unity's UnityEvent&lt;T0&gt; with AddListener, RemoveListener and
    /// Invoke.
    /// </summary>
    public abstract class UnityEvent<T0>
    {
    }
}

namespace UnityEngine.UI
{
    public class ScrollRect
    {
        public class ScrollRectEvent : UnityEngine.Events.UnityEvent<Vector2>
        {
        }
    }
}
