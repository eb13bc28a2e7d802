// Stand-in for Unity (not Unity): UnityEvent, the event system, EventTrigger and the Input System UI
// module, which sends pointer enter and click to the EventTriggers under the mouse on overlay canvases.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> oyentes = new List<UnityAction>();
        public void AddListener(UnityAction call) => oyentes.Add(call);
        public void Invoke() { foreach (var o in oyentes.ToArray()) o(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> oyentes = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => oyentes.Add(call);
        public void Invoke(T0 arg0) { foreach (var o in oyentes.ToArray()) o(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class BaseEventData
    {
        internal BaseEventData() { }
    }

    public enum EventTriggerType { PointerEnter = 0, PointerClick = 4 }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        internal void Ejecutar(EventTriggerType tipo, BaseEventData datos)
        {
            for (int i = 0; i < triggers.Count; i++)
                if (triggers[i].eventID == tipo) triggers[i].callback?.Invoke(datos);
        }
    }

    // What the graphic raycaster finds under a screen point, and event delivery up the hierarchy.
    internal static class Puntero
    {
        // Topmost raycast target under the point, among the graphics of the enabled canvases that have a
        // GraphicRaycaster: highest canvas sortingOrder, then drawn last.
        internal static GameObject Golpe(Vector2 p)
        {
            GameObject mejor = null; int orden = int.MinValue;
            foreach (var gr in Object.FindObjectsByType<GraphicRaycaster>())
            {
                var c = gr.GetComponent<Canvas>();
                if (gr.enabled && c && c.enabled) Buscar(gr.transform, c, Canvas.Raiz(c.transform).sortingOrder, p, ref mejor, ref orden);
            }
            return mejor;
        }

        static void Buscar(Transform t, Canvas c, int o, Vector2 p, ref GameObject mejor, ref int orden)
        {
            if (!t.gameObject.activeSelf) return;
            foreach (var g in t.GetComponents<Graphic>())
                if (g.enabled && g.raycastTarget && o >= orden && g.canvas == c && Bloquea(t)
                    && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, p, null))
                { mejor = t.gameObject; orden = o; }
            for (int i = 0; i < t.childCount; i++) Buscar(t.GetChild(i), c, o, p, ref mejor, ref orden);
        }

        // CanvasGroups above with blocksRaycasts off let the pointer through.
        static bool Bloquea(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        internal static void Enviar(GameObject go, EventTriggerType tipo)
        {
            if (!go) return;
            foreach (var et in go.GetComponents<EventTrigger>())
                if (et && et.isActiveAndEnabled) et.Ejecutar(tipo, new BaseEventData());
        }

        // First object from go upwards with an active EventTrigger (the one that takes the click).
        internal static GameObject Manejador(GameObject go)
        {
            for (var t = go ? go.transform : null; t != null; t = t.parent)
                foreach (var et in t.GetComponents<EventTrigger>())
                    if (et.isActiveAndEnabled) return t.gameObject;
            return null;
        }

        internal static bool EsAncestro(Transform a, Transform b)
        {
            for (; b != null; b = b.parent) if (b == a) return true;
            return false;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Each frame: pointer enter for the objects newly under the mouse (up to the common parent with
    // the last frame's), and a click when the left button is released over the object that took the press.
    [RequireComponent(typeof(EventSystem))]
    public class InputSystemUIInputModule : MonoBehaviour
    {
        GameObject encima, pulsado;

        void Update()
        {
            var m = Mouse.current;
            GameObject nuevo = Cursor.lockState == CursorLockMode.Locked ? null : Puntero.Golpe(m.position.ReadValue());
            if (!encima) encima = null;
            if (nuevo != encima)
            {
                Transform viejo = encima ? encima.transform : null;
                for (var t = nuevo ? nuevo.transform : null; t != null && !Puntero.EsAncestro(t, viejo); t = t.parent)
                    Puntero.Enviar(t.gameObject, EventTriggerType.PointerEnter);
                encima = nuevo;
            }
            if (m.leftButton.wasPressedThisFrame) pulsado = Puntero.Manejador(nuevo);
            if (m.leftButton.wasReleasedThisFrame)
            {
                var p = pulsado; pulsado = null;
                if (p && Puntero.Manejador(nuevo) == p) Puntero.Enviar(p, EventTriggerType.PointerClick);
            }
        }
    }
}
