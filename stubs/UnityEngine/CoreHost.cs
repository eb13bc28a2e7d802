// Stand-in for Unity (not Unity): the host that plays the player's part: start-up, scene load, frames, input from stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

namespace StandIn;

public static class Host
{
    static readonly HashSet<Key> held = new HashSet<Key>();
    static Vector2 mPos, mDelta, mScroll;
    static bool mLeft, mRight;

    public static bool QuitRequested => Application.quit;

    // The whole player: start-up, then one command a line from stdin; when it ends, frames until Application.Quit.
    public static void Run(Action buildScene)
    {
        Boot(buildScene);
        string line;
        while (!QuitRequested && (line = Console.In.ReadLine()) != null) { Command(line); Console.Out.Flush(); }
        while (!QuitRequested) Frame();
        PlayerPrefs.Save();
        Console.Out.Flush();
    }

    // [RuntimeInitializeOnLoadMethod] methods in Unity's order around the first scene load.
    public static void Boot(Action buildScene)
    {
        // A fixed seed on every boot makes runs repeat; Unity seeds UnityEngine.Random differently
        // at each launch.
        UnityEngine.Random.Seed(12345);
        Loop.builder = buildScene;
        var inits = InitMethods();
        foreach (var when in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                                     RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
            RunInits(inits, when);
        Loop.LoadScene();
        RunInits(inits, RuntimeInitializeLoadType.AfterSceneLoad);
    }

    static List<(MethodInfo m, RuntimeInitializeLoadType when)> InitMethods()
    {
        var l = new List<(MethodInfo, RuntimeInitializeLoadType)>();
        var me = typeof(GameObject).Assembly;
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm != me && !asm.GetReferencedAssemblies().Any(a => a.Name == me.GetName().Name)) continue;
            Type[] types;
            try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
            {
                if (t.ContainsGenericParameters) continue;
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } a && m.GetParameters().Length == 0) l.Add((m, a.loadType));
            }
        }
        return l;
    }

    static void RunInits(List<(MethodInfo m, RuntimeInitializeLoadType when)> inits, RuntimeInitializeLoadType when)
    {
        foreach (var (m, w) in inits)
            if (w == when)
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
    }

    public static void Frame()
    {
        // Key and mouse state come only from the values set through Press, Hold and MouseState,
        // never from a device as in Unity.
        Keyboard.current.SetFrame(held.ToList());
        Mouse.current.SetFrame(mPos, mDelta, mScroll, mLeft, mRight, false);
        mDelta = mScroll = Vector2.zero;
        Loop.Frame();
    }

    static int Frames(float seconds) => Math.Max(1, (int)Math.Ceiling(seconds / Time.unscaledDeltaTime - 1e-4));

    public static void Wait(float seconds)
    {
        for (int i = Frames(seconds); i > 0 && !QuitRequested; i--) Frame();
    }

    // Down for exactly one frame, then one frame up.
    public static void Press(Key k)
    {
        held.Add(k);
        Frame();
        held.Remove(k);
        if (!QuitRequested) Frame();
    }

    public static void Hold(Key k, float seconds)
    {
        held.Add(k);
        Wait(seconds);
        held.Remove(k);
        if (!QuitRequested) Frame();
    }

    // Mouse for the next frame: delta and scroll count once, position and buttons stay.
    public static void MouseState(Vector2 position, Vector2 delta, Vector2 scroll, bool left, bool right)
    {
        mPos = position; mDelta = delta; mScroll = scroll; mLeft = left; mRight = right;
    }

    public static List<string> Screen() => Screen2D.VisibleTexts();

    public static void Command(string line)
    {
        var p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (p.Length == 0) return;
        try
        {
            switch (p[0].ToLowerInvariant())
            {
                case "press": Press(Enum.Parse<Key>(p[1], true)); break;
                case "hold": Hold(Enum.Parse<Key>(p[1], true), float.Parse(p[2], CultureInfo.InvariantCulture)); break;
                case "wait": Wait(float.Parse(p[1], CultureInfo.InvariantCulture)); break;
                case "quit": Application.Quit(); break;
                case "screen":
                    Console.Out.WriteLine("--- screen ---");
                    foreach (var s in Screen()) Console.Out.WriteLine(s.Replace("\r", "").Replace("\n", " / "));
                    Console.Out.WriteLine("--- end ---");
                    break;
                default: Console.Error.WriteLine("unknown command: " + line); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
        {
            Console.Error.WriteLine("bad command: " + line);
        }
    }

    // For tests running several boots in one process: everything goes, without callbacks.
    public static void Reset()
    {
        Loop.Reset();
        Time.Reset();
        held.Clear();
        mPos = mDelta = mScroll = Vector2.zero; mLeft = mRight = false;
        for (int i = 0; i < 2; i++)
        {
            Keyboard.current.SetFrame(new List<Key>());
            Mouse.current.SetFrame(Vector2.zero, Vector2.zero, Vector2.zero, false, false, false);
        }
        GUI.BeginFrame();
        Application.Reset();
        UnityEngine.SceneManagement.SceneManager.Reset();
        PlayerPrefs.Forget();
        Resources.Reset();
        UnityEngine.Screen.Reset();
        Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
        AudioListener.Reset();
    }
}
