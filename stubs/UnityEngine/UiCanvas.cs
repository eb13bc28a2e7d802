// Stand-in for Unity (not Unity): Canvas, CanvasGroup, CanvasRenderer, CanvasScaler, GraphicRaycaster
// and RectTransformUtility. A root overlay canvas covers the screen: its RectTransform is driven so that
// world units are screen pixels (origin bottom left), scaled by its CanvasScaler.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode modo;
        public RenderMode renderMode { get => modo; set { modo = value; Ajustar(); } }
        public int sortingOrder { get; set; }

        internal override void OnComponentAdded() => Ajustar();

        // The outermost canvas at or above t (null when there is none).
        internal static Canvas Raiz(Transform t)
        {
            Canvas r = null;
            for (; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c) r = c; }
            return r;
        }

        // Places a root overlay canvas over the screen, as Unity drives its RectTransform.
        internal void Ajustar()
        {
            if (modo != RenderMode.ScreenSpaceOverlay || Raiz(transform) != this || !(transform is RectTransform rt)) return;
            float w = Screen.width, h = Screen.height;
            var cs = GetComponent<CanvasScaler>();
            float s = cs && cs.enabled ? cs.Factor(w, h) : 1f;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / s, h / s);
            Vector3 l = rt.parent ? rt.parent.lossyScale : Vector3.one;
            rt.localScale = new Vector3(s / l.x, s / l.y, s / l.z);
            rt.rotation = Quaternion.identity;
            rt.position = new Vector3(w * 0.5f, h * 0.5f, 0f);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        internal bool ignoreParentGroups;
    }

    public sealed class CanvasRenderer : Component
    {
        internal float alfa = 1f;
        public void SetAlpha(float alpha) => alfa = alpha;
    }

    public static class RectTransformUtility
    {
        // Screen point against the rect's plane (looking along +z, as an overlay canvas is seen),
        // then tested inside the rect in its local space.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!rect) return false;
            var c = Canvas.Raiz(rect);
            if (c) c.Ajustar();
            Vector3 n = rect.rotation * Vector3.back, o = new Vector3(screenPoint.x, screenPoint.y, 0f);
            float d = Vector3.Dot(n, Vector3.forward);
            if (Math.Abs(d) < 1e-6f) return false;
            Vector3 p = rect.InverseTransformPoint(o + Vector3.forward * (Vector3.Dot(n, rect.position - o) / d));
            Rect r = rect.rect;
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

        ScaleMode modo;
        Vector2 referencia = new Vector2(800f, 600f);
        float mezcla;
        public ScaleMode uiScaleMode { get => modo; set { modo = value; Aplicar(); } }
        public Vector2 referenceResolution { get => referencia; set { referencia = value; Aplicar(); } }
        public float matchWidthOrHeight { get => mezcla; set { mezcla = value; Aplicar(); } }

        // Screen-size scaling: log2 of the width and height ratios, blended by matchWidthOrHeight.
        internal float Factor(float w, float h)
        {
            if (modo != ScaleMode.ScaleWithScreenSize || referencia.x <= 0f || referencia.y <= 0f || w <= 0f || h <= 0f) return 1f;
            float lw = MathF.Log2(w / referencia.x), lh = MathF.Log2(h / referencia.y);
            return MathF.Pow(2f, lw + (lh - lw) * mezcla);
        }

        void Aplicar() { var c = GetComponent<Canvas>(); if (c) c.Ajustar(); }
        void Update() => Aplicar();
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : MonoBehaviour { }
}
