// Stand-in for Unity (not Unity): Transform hierarchy and RectTransform with real local/world math.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World = 0, Self = 1 }

public class Transform : Component, IEnumerable
{
    internal Transform parentT;
    internal List<Transform> kids = new List<Transform>();
    internal Vector3 lp;
    internal Quaternion lr = Quaternion.identity;
    internal Vector3 ls = Vector3.one;

    internal Transform() { }

    internal virtual Vector3 GetLP() => lp;
    internal virtual void SetLP(Vector3 v) => lp = v;

    public Vector3 localPosition { get => GetLP(); set => SetLP(value); }
    public Quaternion localRotation { get => lr; set => lr = value; }
    public Vector3 localScale { get => ls; set => ls = value; }
    public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
    public Transform parent => parentT;
    public int childCount => kids.Count;
    public Transform GetChild(int index) => kids[index];

    public Vector3 position
    {
        get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
        set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get { var q = lr; for (var t = parentT; t != null; t = t.parentT) q = t.lr * q; return q; }
        set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    /// <summary>
    /// Scales are multiplied axis by axis and parent rotation is ignored, so under a rotated parent
    /// this can differ from Unity, whose lossyScale takes that rotation into account.
    /// </summary>
    public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Matrix4x4 localToWorldMatrix
    {
        get { var m = Matrix4x4.TRS(localPosition, lr, ls); return parentT == null ? m : parentT.localToWorldMatrix * m; }
    }

    static Vector3 Div(Vector3 a, Vector3 b) =>
        new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);

    public Vector3 TransformPoint(Vector3 p)
    {
        for (var t = this; t != null; t = t.parentT) p = t.localPosition + t.lr * Vector3.Scale(t.ls, p);
        return p;
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (parentT != null) p = parentT.InverseTransformPoint(p);
        return Div(Quaternion.Inverse(lr) * (p - localPosition), ls);
    }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    public Vector3 InverseTransformVector(Vector3 v)
    {
        if (parentT != null) v = parentT.InverseTransformVector(v);
        return Div(Quaternion.Inverse(lr) * v, ls);
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
    public void LookAt(Vector3 worldPosition)
    {
        var d = worldPosition - position;
        if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
    }
    public void Rotate(Vector3 axis, float angle, Space relativeTo)
    {
        var q = Quaternion.AngleAxis(angle, axis);
        if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
    }
    public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(xAngle, yAngle, zAngle, Space.Self);
    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
    {
        var q = Quaternion.Euler(xAngle, yAngle, zAngle);
        if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
    }
    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        var q = Quaternion.AngleAxis(angle, axis);
        position = point + q * (position - point);
        rotation = q * rotation;
    }

    public bool IsChildOf(Transform parent)
    {
        for (var t = this; t != null; t = t.parentT) if (ReferenceEquals(t, parent)) return true;
        return false;
    }

    public Transform Find(string n)
    {
        var t = this;
        foreach (var part in n.Split('/'))
        {
            Transform hit = null;
            foreach (var k in t.kids) if (k.go.nm == part) { hit = k; break; }
            if (hit == null) return null;
            t = hit;
        }
        return t;
    }

    public IEnumerator GetEnumerator() { for (int i = 0; i < kids.Count; i++) yield return kids[i]; }

    IList Siblings => parentT != null ? (IList)parentT.kids : World.roots;
    object Me => parentT != null ? this : go;
    public int GetSiblingIndex() => Siblings.IndexOf(Me);
    public void SetSiblingIndex(int index)
    {
        var s = Siblings;
        s.Remove(Me);
        s.Insert(System.Math.Clamp(index, 0, s.Count), Me);
    }

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (ReferenceEquals(p, parentT) || (p != null && p.IsChildOf(this))) return;
        bool before = go.activeInHierarchy;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        Siblings.Remove(Me);
        parentT = p;
        Siblings.Add(Me);
        if (worldPositionStays)
        {
            position = wp; rotation = wr;
            ls = p == null ? ws : Div(ws, p.lossyScale);
        }
        if (before != go.activeInHierarchy) Loop.RefreshTree(go);
    }
}

public sealed class RectTransform : Transform
{
    internal Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
    internal Vector2 ap, sd = new Vector2(100f, 100f);

    internal RectTransform() { }

    public Vector2 anchorMin { get => aMin; set => aMin = value; }
    public Vector2 anchorMax { get => aMax; set => aMax = value; }
    public Vector2 pivot { get => piv; set => piv = value; }
    public Vector2 anchoredPosition { get => ap; set => ap = value; }
    public Vector2 sizeDelta { get => sd; set => sd = value; }
    public Vector2 offsetMin
    {
        get => ap - Mul(sd, piv);
        set { var d = value - offsetMin; sd = sd - d; ap = ap + Mul(d, Vector2.one - piv); }
    }
    public Vector2 offsetMax
    {
        get => ap + Mul(sd, Vector2.one - piv);
        set { var d = value - offsetMax; sd = sd + d; ap = ap + Mul(d, piv); }
    }
    public Rect rect { get { var s = Size(); return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y); } }

    static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

    // A root canvas drawn over the screen covers the whole screen (divided by the scale its scaler gives it).
    bool ScreenCanvas => parentT == null && go != null && go.GetComponent<Canvas>() is Canvas c && c.renderMode == RenderMode.ScreenSpaceOverlay;

    internal Vector2 Size()
    {
        if (ScreenCanvas)
            return new Vector2(ls.x != 0f ? Screen.width / ls.x : 0f, ls.y != 0f ? Screen.height / ls.y : 0f);
        return parentT is RectTransform p ? Mul(p.Size(), aMax - aMin) + sd : sd;
    }

    // Where the pivot sits in the parent's space when anchoredPosition is zero.
    Vector2 AnchorRef()
    {
        if (!(parentT is RectTransform p)) return Vector2.zero;
        var ps = p.Size();
        var corner = new Vector2(-p.piv.x * ps.x, -p.piv.y * ps.y);
        return corner + Mul(ps, aMin + Mul(aMax - aMin, piv));
    }

    internal override Vector3 GetLP()
    {
        if (ScreenCanvas) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        var r = AnchorRef() + ap;
        return new Vector3(r.x, r.y, lp.z);
    }
    internal override void SetLP(Vector3 v)
    {
        if (ScreenCanvas) return;
        ap = new Vector2(v.x, v.y) - AnchorRef();
        lp.z = v.z;
    }
}
