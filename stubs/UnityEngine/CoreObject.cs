// Stand-in for Unity (not Unity): Object, Component, Behaviour, MonoBehaviour, GameObject and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public class Object
{
    internal static int nextId;
    internal static readonly ConditionalWeakTable<Object, object> assets = new ConditionalWeakTable<Object, object>();
    internal static readonly object mark = new object();
    internal int id;
    internal bool destroyed, dying;
    internal string nm = "";

    public Object()
    {
        id = ++nextId;
        if (!(this is Component) && !(this is GameObject)) assets.AddOrUpdate(this, mark);
    }

    public string name
    {
        get => this is Component c && c.go != null ? c.go.nm : nm;
        set { if (this is Component c && c.go != null) c.go.nm = value; else nm = value; }
    }

    // Called on each cloned object after Instantiate copied it and remapped its fields.
    internal virtual void AfterClone() { }
    internal Object CloneRaw() => (Object)MemberwiseClone();

    static bool Same(Object a, Object b)
    {
        bool an = a is null, bn = b is null;
        if (an && bn) return true;
        if (bn) return a.destroyed;
        if (an) return b.destroyed;
        return ReferenceEquals(a, b);
    }
    public static bool operator ==(Object a, Object b) => Same(a, b);
    public static bool operator !=(Object a, Object b) => !Same(a, b);
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public override bool Equals(object other) => other is Object o ? Same(this, o) : other == null && destroyed;
    public override int GetHashCode() => id;
    public override string ToString() => name + " (" + GetType().FullName + ")";

    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t) { if (obj) Loop.QueueDestroy(obj, t); }
    public static void DestroyImmediate(Object obj) { if (obj) Loop.DestroyNow(obj); }

    public static void DontDestroyOnLoad(Object target)
    {
        GameObject g = target as GameObject ?? (target as Component)?.go;
        if (!g) return;
        if (g.tr.parentT != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
        g.keep = true;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Loop.Clone(original, null, false, true);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Loop.Clone(original, parent, true, false);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        => (T)Loop.Clone(original, parent, true, worldPositionStays);

    public static T[] FindObjectsByType<T>() where T : Object => Find<T>(false, false);
    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Find<T>(false, sortMode == FindObjectsSortMode.InstanceID);
    public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        => Find<T>(findObjectsInactive == FindObjectsInactive.Include, false);
    public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        => Find<T>(findObjectsInactive == FindObjectsInactive.Include, sortMode == FindObjectsSortMode.InstanceID);
    public static T FindAnyObjectByType<T>() where T : Object => Find<T>(false, false).FirstOrDefault();
    public static T FindFirstObjectByType<T>() where T : Object => Find<T>(false, true).FirstOrDefault();

    internal static T[] Find<T>(bool inactive, bool sorted) where T : Object
    {
        var l = new List<T>();
        foreach (var g in World.All(inactive))
        {
            if (g is T gt) l.Add(gt);
            foreach (var c in g.comps) if (c is T t && !c.destroyed) l.Add(t);
        }
        if (sorted) l.Sort((a, b) => a.id.CompareTo(b.id));
        return l.ToArray();
    }
}

public class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go?.tr;
    public string tag { get => go.tag; set => go.tag = value; }

    // Called right after the component is attached to its GameObject (before Awake).
    internal virtual void OnComponentAdded() { }

    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
}

public class Behaviour : Component
{
    internal bool en = true;
    public bool enabled
    {
        get => en;
        set { if (en == value) return; en = value; if (this is MonoBehaviour m) Loop.Refresh(m); }
    }
    public bool isActiveAndEnabled => en && go != null && go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, onEn, started, queued, hasCo;
    internal long seq;
    internal Loop.Info inf;

    public Coroutine StartCoroutine(IEnumerator routine) => Loop.StartCo(this, routine);
    public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
    public Coroutine StartCoroutine(string methodName, object value)
    {
        const BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        MethodInfo mi = null;
        for (var t = GetType(); mi == null && t != null; t = t.BaseType)
            mi = t.GetMethods(bf | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
        if (mi == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
        var args = mi.GetParameters().Length == 1 ? new[] { value } : null;
        return StartCoroutine(mi.Invoke(this, args) as IEnumerator);
    }
    public void StopCoroutine(Coroutine routine) => Loop.StopCo(this, routine);
    public void StopAllCoroutines() => Loop.StopAll(this);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new List<Component>();
    internal Transform tr;
    internal bool self = true, keep;

    public GameObject(string name) : this(name, Type.EmptyTypes) { }
    public GameObject(string name, params Type[] components)
    {
        nm = name;
        Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        World.roots.Add(this);
        foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }
    internal GameObject() { }

    public Transform transform => tr;
    public GameObject gameObject => this;
    /// <summary>
    /// Any integer is stored as the layer, unlike Unity, which accepts only 0 to 31 and logs an
    /// error for other values.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string can be set as the tag and CompareTag only compares strings, unlike Unity, which
    /// rejects tags that are not defined in the project's tag list.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool CompareTag(string tag) => this.tag == tag;
    public bool activeSelf => self;
    public bool activeInHierarchy
    {
        get { for (var t = tr; t != null; t = t.parentT) if (!t.go.self) return false; return true; }
    }

    public void SetActive(bool value)
    {
        if (self == value || destroyed) return;
        bool before = activeInHierarchy;
        self = value;
        if (before != activeInHierarchy) Loop.RefreshTree(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    internal Component AddComponent(Type t)
    {
        if (destroyed) return null;
        if (typeof(Transform).IsAssignableFrom(t))
            return t == typeof(RectTransform) && !(tr is RectTransform) ? Loop.ToRect(this) : t.IsInstanceOfType(tr) ? tr : null;
        foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
            if (rc.type != null && !rc.type.IsAbstract && !comps.Any(c => rc.type.IsInstanceOfType(c))) AddComponent(rc.type);
        var k = (Component)Activator.CreateInstance(t, true);
        Attach(k);
        return k;
    }

    internal void Attach(Component c)
    {
        c.go = this;
        comps.Add(c);
        if (c is Transform t) tr = t;
        c.OnComponentAdded();
        if (c is MonoBehaviour m) { Loop.Register(m); Loop.Refresh(m); }
    }

    public T GetComponent<T>()
    {
        foreach (var c in comps) if (c is T t && !c.destroyed) return t;
        return default;
    }
    public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
    internal T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive)
    {
        var l = new List<T>();
        Collect(this, l, includeInactive, tr.parentT == null || tr.parentT.go.activeInHierarchy, true);
        return l.Count > 0 ? l[0] : default;
    }
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var l = new List<T>();
        Collect(this, l, includeInactive, tr.parentT == null || tr.parentT.go.activeInHierarchy, false);
        return l.ToArray();
    }
    static bool Collect<T>(GameObject g, List<T> l, bool inactive, bool parentActive, bool first)
    {
        bool act = parentActive && g.self;
        if (!inactive && !act) return false;
        foreach (var c in g.comps) if (c is T t && !c.destroyed) { l.Add(t); if (first) return true; }
        foreach (var k in g.tr.kids) if (Collect(k.go, l, inactive, act, first)) return true;
        return false;
    }
    internal T GetComponentInParent<T>(bool includeInactive)
    {
        for (var t = tr; t != null; t = t.parentT)
            if (includeInactive || t.go.activeInHierarchy) foreach (var c in t.go.comps) if (c is T r && !c.destroyed) return r;
        return default;
    }

    public static GameObject Find(string name)
    {
        var path = name.Split('/');
        bool rooted = name.StartsWith("/");
        foreach (var g in World.All(false))
        {
            if (g.nm != path[^1]) continue;
            var t = g.tr;
            int i = path.Length - 2;
            for (; i >= 0 && path[i] != ""; i--) { t = t.parentT; if (t == null || t.go.nm != path[i]) break; }
            if ((i < 0 || path[i] == "") && (!rooted || t.parentT == null)) return g;
        }
        return null;
    }

    public static GameObject CreatePrimitive(PrimitiveType type) => Primitives.Create(type);
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    internal Type type;
    public RequireComponent(Type requiredComponent) { type = requiredComponent; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class DefaultExecutionOrder : Attribute
{
    internal int order;
    public DefaultExecutionOrder(int order) { this.order = order; }
}

public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }

[AttributeUsage(AttributeTargets.Method)]
public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
{
    internal RuntimeInitializeLoadType loadType;
    public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
[AttributeUsage(AttributeTargets.Field)]
public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
[AttributeUsage(AttributeTargets.Field)]
public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

public class ScriptableObject : Object { }

public class TextAsset : Object
{
    readonly string txt;
    /// <summary>
    /// The constructor is internal here, unlike Unity, where scripts can build a TextAsset from a
    /// string through a public constructor.
    /// </summary>
    internal TextAsset(string text) { txt = text; }
    public string text => txt;
}
