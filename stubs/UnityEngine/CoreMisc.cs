// Stand-in for Unity (not Unity): Debug, Application, PlayerPrefs, Resources, Screen and device settings, primitives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine;

public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
public enum FindObjectsInactive { Exclude = 0, Include = 1 }
public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

public static class Debug
{
    public static void Log(object message) => Write(message, LogType.Log);
    /// <summary>
    /// The context is dropped; Unity uses it to highlight that object from the Editor console.
    /// </summary>
    public static void Log(object message, Object context) => Write(message, LogType.Log);
    public static void LogWarning(object message) => Write(message, LogType.Warning);
    public static void LogError(object message) => Write(message, LogType.Error);
    internal static void LogError(object message, Object context) => Write(message, LogType.Error);
    // The trace stops where the loop's reflective call begins, as Unity's ends at the engine.
    internal static void LogException(Exception e, Object context = null)
        => Emit(e.GetType().Name + ": " + e.Message,
                string.Join("\n", (e.StackTrace ?? "").Split('\n').TakeWhile(l => !l.Contains("InvokeStub_") && !l.Contains("System.Reflection."))), LogType.Exception);

    static void Write(object message, LogType type)
    {
        string trace = Application.Listening ? new System.Diagnostics.StackTrace(2, false).ToString() : "";
        Emit(message?.ToString() ?? "Null", trace, type);
    }
    static void Emit(string condition, string trace, LogType type)
    {
        Console.Out.WriteLine(type == LogType.Exception ? condition + "\n" + trace : condition);
        Application.Raise(condition, trace, type);
    }
}

public static class Application
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    internal static bool Listening => logMessageReceived != null;
    internal static bool quit;

    internal static void Raise(string condition, string trace, LogType type)
    {
        foreach (LogCallback h in logMessageReceived?.GetInvocationList() ?? Array.Empty<Delegate>())
            try { h(condition, trace, type); } catch (Exception) { }
    }
    internal static void Reset() { logMessageReceived = null; quit = false; runInBackground = false; }

    public static void Quit() => quit = true;
    public static bool isEditor => false;
    public static bool runInBackground { get; set; }
    /// <summary>
    /// Fixed here; Unity returns the version set in the project's Player settings.
    /// </summary>
    public static string version => "1.0";
    /// <summary>
    /// Unity derives this path from the company and product names and reads no environment
    /// variable.
    /// </summary>
    public static string persistentDataPath
    {
        get
        {
            var env = Environment.GetEnvironmentVariable("STANDIN_DATA_PATH");
            return !string.IsNullOrEmpty(env) ? env
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Juego");
        }
    }
}

// One line per key: type (i/f), key and value separated by tabs; \ tab and line breaks escaped.
public static class PlayerPrefs
{
    static Dictionary<string, object> data;
    static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

    static Dictionary<string, object> D
    {
        get
        {
            if (data != null) return data;
            data = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return data;
            foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                var p = line.Split('\t');
                if (p.Length != 3) continue;
                string k = Unescape(p[1]);
                if (p[0] == "i" && int.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) data[k] = i;
                else if (p[0] == "f" && float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) data[k] = f;
            }
            return data;
        }
    }

    static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
    static string Unescape(string s)
    {
        var b = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] != '\\' || i + 1 >= s.Length) { b.Append(s[i]); continue; }
            char c = s[++i];
            b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
        }
        return b.ToString();
    }

    public static int GetInt(string key, int defaultValue) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue) => D.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
    public static void SetInt(string key, int value) => D[key] = value;
    public static void SetFloat(string key, float value) => D[key] = value;
    public static bool HasKey(string key) => D.ContainsKey(key);
    public static void DeleteKey(string key) => D.Remove(key);

    /// <summary>
    /// Unity keeps PlayerPrefs in the registry on Windows and in a plist on macOS, not in a text
    /// file under persistentDataPath.
    /// </summary>
    public static void Save()
    {
        if (data == null) return;
        Directory.CreateDirectory(Application.persistentDataPath);
        var b = new StringBuilder();
        foreach (var kv in data)
            b.Append(kv.Value is int ? "i\t" : "f\t").Append(Escape(kv.Key)).Append('\t')
             .Append(kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : ((int)kv.Value).ToString(CultureInfo.InvariantCulture)).Append('\n');
        string tmp = FilePath + ".tmp";
        File.WriteAllText(tmp, b.ToString(), new UTF8Encoding(false));
        File.Move(tmp, FilePath, true);
    }
    internal static void Forget() => data = null;
}

// Reads what the build ships in a Resources folder beside the program; missing art comes back as a blank placeholder.
public static class Resources
{
    static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
    static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
    static readonly string[] text = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
    static readonly string[] audio = { ".wav", ".ogg", ".mp3", ".aif", ".aiff", ".flac" };
    static readonly string[] image = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".exr", ".tif", ".tiff", ".bmp", ".gif" };
    static readonly string[] font = { ".ttf", ".otf" };

    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    internal static Object Load(string path, Type t)
    {
        if (cache.TryGetValue((path, t), out var o) && o) return o;
        string dir = Path.GetDirectoryName(Path.Combine(Root, path)), n = Path.GetFileName(path);
        string file = Directory.Exists(dir) ? Directory.EnumerateFiles(dir, n + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
        o = Make(n, t, file);
        if (o != null) cache[(path, t)] = o;
        return o;
    }

    static Object Make(string name, Type t, string file)
    {
        Object o = null;
        if (file != null)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (text.Contains(ext) && t.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllText(file));
            else if (audio.Contains(ext) && t.IsAssignableFrom(typeof(AudioClip))) o = new AudioClip(name);
            else if (image.Contains(ext) && t.IsAssignableFrom(typeof(Texture2D))) o = new Texture2D(name);
            else if (font.Contains(ext) && t.IsAssignableFrom(typeof(Font))) o = new Font(name);
        }
        else if (t == typeof(AudioClip)) o = new AudioClip(name);
        else if (t == typeof(Texture2D) || t == typeof(Texture)) o = new Texture2D(name);
        else if (t == typeof(Font)) o = new Font(name);
        if (o != null) o.name = name;
        return o;
    }

    public static T[] LoadAll<T>(string path) where T : Object
    {
        string dir = Path.Combine(Root, path);
        if (!Directory.Exists(dir)) return new T[0];
        var l = new List<T>();
        foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            if (f.EndsWith(".meta")) continue;
            string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
            rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
            if (Load(rel, typeof(T)) is T o && !l.Contains(o)) l.Add(o);
        }
        return l.ToArray();
    }

    public static T[] FindObjectsOfTypeAll<T>() where T : Object
    {
        var l = Object.Find<T>(true, false).ToList();
        foreach (var kv in (IEnumerable<KeyValuePair<Object, object>>)Object.assets)
            if (kv.Key is T t && !kv.Key.destroyed) l.Add(t);
        return l.ToArray();
    }
    internal static void Reset() => cache.Clear();
}

public static class Screen
{
    /// <summary>
    /// Fixed start values; Unity reports the real window size.
    /// </summary>
    internal static int w = 1920, h = 1080;
    internal static FullScreenMode mode = FullScreenMode.FullScreenWindow;
    public static int width => w;
    public static int height => h;
    public static bool fullScreen
    {
        get => mode != FullScreenMode.Windowed;
        set => mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
    }
    /// <summary>
    /// Takes effect at once here; Unity switches the resolution when the current frame ends.
    /// </summary>
    public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { w = width; h = height; mode = fullscreenMode; }
    internal static void Reset() { w = 1920; h = 1080; mode = FullScreenMode.FullScreenWindow; }
}

public static class Cursor
{
    /// <summary>
    /// The values are only stored and nothing is locked or hidden, unlike Unity's cursor.
    /// </summary>
    public static CursorLockMode lockState { get; set; }
    public static bool visible { get; set; } = true;
}

public class Display
{
    internal Display() { }
    public static Display main { get; } = new Display();
    /// <summary>
    /// Always 1920x1080 here; Unity reports the monitor's native resolution.
    /// </summary>
    public int systemWidth => 1920;
    public int systemHeight => 1080;
}

public static class QualitySettings
{
    public static bool realtimeReflectionProbes { get; set; } = true;
}

// What a player with no graphics device reports.
public static class SystemInfo
{
    public static string graphicsDeviceName => "Null Device";
    public static int graphicsMemorySize => 0;
}

internal static class Primitives
{
    static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
    static Material material;

    internal static GameObject Create(PrimitiveType type)
    {
        var g = new GameObject(type.ToString());
        var mf = g.AddComponent<MeshFilter>();
        mf.sharedMesh = MeshOf(type);
        if (!material) material = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };
        g.AddComponent<MeshRenderer>().sharedMaterial = material;
        switch (type)
        {
            case PrimitiveType.Sphere: g.AddComponent<SphereCollider>(); break;
            case PrimitiveType.Capsule: case PrimitiveType.Cylinder: g.AddComponent<CapsuleCollider>(); break;
            case PrimitiveType.Cube: g.AddComponent<BoxCollider>(); break;
            default: g.AddComponent<MeshCollider>().sharedMesh = mf.sharedMesh; break;
        }
        return g;
    }

    static Mesh MeshOf(PrimitiveType type)
    {
        if (meshes.TryGetValue(type, out var m) && m) return m;
        var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var tri = new List<int>();
        switch (type)
        {
            case PrimitiveType.Cube:
                foreach (var f in new[] { Vector3.up, Vector3.down, Vector3.right, Vector3.left, Vector3.forward, Vector3.back })
                    Face(v, n, uv, tri, f * 0.5f, f, f.y != 0f ? Vector3.right : f.x != 0f ? Vector3.forward : Vector3.right, 0.5f);
                break;
            case PrimitiveType.Quad: Face(v, n, uv, tri, Vector3.zero, Vector3.back, Vector3.right, 0.5f); break;
            case PrimitiveType.Plane: Face(v, n, uv, tri, Vector3.zero, Vector3.up, Vector3.right, 5f); break;
            default:
                var prof = new List<Vector2>();
                if (type == PrimitiveType.Cylinder) prof.AddRange(new[] { new Vector2(0f, -1f), new Vector2(0.5f, -1f), new Vector2(0.5f, 1f), new Vector2(0f, 1f) });
                else
                    for (int k = 0; k <= 12; k++)
                    {
                        float a = Mathf.PI * k / 12f - Mathf.PI / 2f, r = 0.5f * Mathf.Cos(a), y = 0.5f * Mathf.Sin(a);
                        if (type == PrimitiveType.Sphere) prof.Add(new Vector2(r, y));
                        else { if (k <= 6) prof.Add(new Vector2(r, y - 0.5f)); if (k >= 6) prof.Add(new Vector2(r, y + 0.5f)); }
                    }
                Lathe(v, uv, tri, prof, 24);
                break;
        }
        m = new Mesh { name = type.ToString(), vertices = v.ToArray(), uv = uv.ToArray(), triangles = tri.ToArray() };
        if (n.Count > 0) m.normals = n.ToArray(); else m.RecalculateNormals();
        m.RecalculateBounds();
        return meshes[type] = m;
    }

    // A square face of half size h centred on c, facing nrm (clockwise seen from the front, as Unity draws).
    static void Face(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> tri, Vector3 c, Vector3 nrm, Vector3 u, float h)
    {
        var w = Vector3.Cross(u, nrm);
        int b = v.Count;
        v.AddRange(new[] { c - u * h - w * h, c - u * h + w * h, c + u * h + w * h, c + u * h - w * h });
        uv.AddRange(new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) });
        for (int i = 0; i < 4; i++) n.Add(nrm);
        tri.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
    }

    // A surface of revolution about Y from a profile of (radius, height) points.
    static void Lathe(List<Vector3> v, List<Vector2> uv, List<int> tri, List<Vector2> prof, int seg)
    {
        for (int i = 0; i < prof.Count; i++)
            for (int j = 0; j <= seg; j++)
            {
                float a = 2f * Mathf.PI * j / seg;
                v.Add(new Vector3(prof[i].x * Mathf.Cos(a), prof[i].y, prof[i].x * Mathf.Sin(a)));
                uv.Add(new Vector2((float)j / seg, (float)i / (prof.Count - 1)));
            }
        for (int i = 0; i < prof.Count - 1; i++)
            for (int j = 0; j < seg; j++)
            {
                int a = i * (seg + 1) + j, b = a + seg + 1;
                tri.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
            }
    }
}
