using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// El visor de inspección: una copia del objeto se pone delante de la cámara
// (rota con el ratón; Usar, Esc o el botón derecho lo dejan)
public class Visor : MonoBehaviour
{
    public static Visor I;
    public bool Mirando { get; private set; }
    GameObject copia;
    Light luz;
    float desde;
    Quaternion giro;
    System.Action alCerrar;      // lo que se ejecuta al dejarlo
    TMP_Text pie;
    GameObject piePanel;

    void Awake() { I = this; }

    public void Mostrar(Examinable e)
    {
        // The remark only plays when the viewer actually opened.
        if (Mostrar(e, null, null)) e.Comentar();
    }

    // Examinar lo que sea (una pista también): la mano se lo queda, el
    // panelito de abajo dice qué es, y al dejarlo se llama a "cerrar".
    public bool Mostrar(Interactuable e, string texto, System.Action cerrar)
    {
        // Returns false and creates nothing while the player is missing or already locked, e.g.
        // another view is open.
        if (Jugador.I == null || Jugador.I.Bloqueado) return false;
        var cam = Jugador.I.camara;
        // Reunir los meshes del objeto (pueden ser varios hijos)
        Bounds b = new Bounds(); bool primero = false;
        foreach (var r in e.GetComponentsInChildren<MeshRenderer>())
        {
            if (!r.enabled) continue;
            // The flag keeps the first bounds from being merged with an empty box at the world
            // origin.
            if (!primero) { b = r.bounds; primero = true; }
            else b.Encapsulate(r.bounds);
        }
        if (!primero) return false;

        // The pivot sits at the combined bounds centre, so mouse rotation turns the copy around
        // its middle.
        var raiz = new GameObject("Piv");
        raiz.transform.position = b.center;
        foreach (var f in e.GetComponentsInChildren<MeshFilter>())
        {
            var mr = f.GetComponent<MeshRenderer>();
            if (!mr || !mr.enabled || f.sharedMesh == null) continue;
            var h = new GameObject(f.name);
            // Copies take the original's world pose and lossy scale; meshes and materials are
            // shared, so the original object is not touched.
            h.transform.SetPositionAndRotation(f.transform.position, f.transform.rotation);
            h.transform.localScale = f.transform.lossyScale;
            h.transform.SetParent(raiz.transform, true);
            h.AddComponent<MeshFilter>().sharedMesh = f.sharedMesh;
            var r2 = h.AddComponent<MeshRenderer>();
            r2.sharedMaterials = mr.sharedMaterials;
            r2.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        copia = new GameObject("Examinando");
        copia.transform.SetParent(cam, false);
        // Tamaño ~ 30cm delante, centrado en el bounds y mirando hacia la cámara
        float maxLado = Mathf.Max(new[] { b.size.x, b.size.y, b.size.z });
        bool tableta = e is Coleccionable;
        // La tableta se recoge más pequeña que una nota (24 cm contra 30)
        float escala = (tableta ? 0.24f : 0.3f) / Mathf.Max(maxLado, 0.01f);
        raiz.transform.SetParent(copia.transform, false);
        raiz.transform.localPosition = Vector3.zero;
        raiz.transform.localScale = Vector3.one * escala;
        // Cara hacia la cámara (invertimos su rotación actual)
        raiz.transform.localRotation = Quaternion.Inverse(cam.rotation);
        if (tableta)
        {
            // La tableta se gira con su cara hacia la cámara y su frente hacia
            // abajo en pantalla, para que se lea.
            Quaternion rot = Quaternion.FromToRotation(e.transform.up, -cam.forward);
            Vector3 delante = Vector3.ProjectOnPlane(rot * e.transform.forward, cam.forward);
            // When forward lies almost along the view axis the spin has no defined direction and
            // is skipped.
            if (delante.sqrMagnitude > 0.0001f) rot = Quaternion.FromToRotation(delante.normalized, -cam.up) * rot;
            raiz.transform.localRotation = Quaternion.Inverse(cam.rotation) * rot;
        }
        // Starts 2 cm low and 0.5 m ahead; Update eases it to 0.42 m, centred.
        copia.transform.localPosition = new Vector3(0f, -0.02f, 0.5f);
        giro = raiz.transform.localRotation;

        // Luz propia para que se vea bien
        luz = new GameObject("Luz_examinar").AddComponent<Light>();
        luz.transform.SetParent(cam, false);
        luz.transform.localPosition = new Vector3(0.15f, 0.25f, 0.1f);
        luz.type = LightType.Point;
        luz.range = 1.6f;
        luz.intensity = tableta ? 0.35f : 1.6f;   // la tableta trae su propia pantalla
        luz.color = new Color(1f, 0.9f, 0.78f);
        luz.shadows = LightShadows.None;

        Jugador.I.Bloqueado = true;
        Mirando = true;
        // Close input is ignored for 0.3 s, so the same press that opened the viewer does not
        // close it.
        desde = Time.time;
        var clip = Resources.Load<AudioClip>("Sonidos/papel");
        if (clip) AudioSource.PlayClipAtPoint(clip, cam.position, 0.3f);
        alCerrar = cerrar;
        Pie(texto);
        return true;
    }

    // Panel de abajo con lo que pone el objeto (la pista) y cómo se deja
    void Pie(string texto)
    {
        // Without a narrator there is no panel; it is built once from the subtitle and reused
        // afterwards.
        if (!Narrador.I) return;
        if (!pie)
        {
            var parent = Narrador.I.subtitulo.canvas.transform;
            // El fondo es un panel aparte y el texto va DENTRO, copiado del
            // subtítulo del narrador para que la letra se vea igual.
            piePanel = new GameObject("Visor_panel", typeof(RectTransform), typeof(Image));
            piePanel.transform.SetParent(parent, false);
            var pr = (RectTransform)piePanel.transform;
            pr.anchorMin = pr.anchorMax = new Vector2(0.5f, 0.1f);
            pr.pivot = new Vector2(0.5f, 0.5f);
            pr.sizeDelta = new Vector2(1500, 200);
            var img = piePanel.GetComponent<Image>();
            img.color = new Color(0, 0, 0, 0.78f);
            img.raycastTarget = false;
            pie = Object.Instantiate(Narrador.I.subtitulo, piePanel.transform);
            pie.name = "Visor_pie";
            var rt = pie.rectTransform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(40, 12); rt.offsetMax = new Vector2(-40, -12);
            pie.alignment = TextAlignmentOptions.Center;
            pie.fontSize = Narrador.I.subtitulo.fontSize * 0.85f;
            pie.alpha = 1f;
        }
        string pista = Idioma.Ingles
            ? "Mouse: turn   ·   E / Esc: put down"
            : "Ratón: girar   ·   E / Esc: dejar";
        bool hay = !string.IsNullOrEmpty(texto);
        pie.text = (hay ? texto + "\n" : "") +
            "<size=60%><alpha=#88>" + pista;
        piePanel.SetActive(true);
        pie.gameObject.SetActive(true);
        // The mesh update makes preferredHeight match the new text in this same frame.
        pie.ForceMeshUpdate();
        ((RectTransform)piePanel.transform).sizeDelta =
            new Vector2(1500, hay ? Mathf.Clamp(pie.preferredHeight + 30f, 70f, 200f) : 60f);
        piePanel.GetComponent<Image>().color = new Color(0, 0, 0, hay ? 0.78f : 0.35f);
    }

    void Cerrar()
    {
        if (copia) Destroy(copia);
        if (luz) Destroy(luz.gameObject);
        Mirando = false;
        if (Jugador.I) Jugador.I.Bloqueado = false;
        LectorNotas.FrameCerrado = Time.frameCount;
        if (piePanel) piePanel.SetActive(false);
        // The callback is cleared before it runs, so a callback that opens a new view keeps that
        // view's own callback.
        var f = alCerrar; alCerrar = null;
        f?.Invoke();
    }

    void Update()
    {
        if (!Mirando || Menu.Pausado) return;
        // If the copy was destroyed elsewhere, the viewer closes and unlocks the player.
        if (!copia) { Cerrar(); return; }
        var m = Mouse.current;
        var kb = Keyboard.current;

        var raiz = copia.transform.GetChild(0);
        if (m != null)
        {
            Vector2 d = m.delta.ReadValue() * 0.25f;
            // Each unit of mouse movement turns 0.25 degrees; multiplying on the left turns about
            // the camera's axes, not the object's.
            giro = Quaternion.AngleAxis(-d.x, Vector3.up) * Quaternion.AngleAxis(d.y, Vector3.right) * giro;
        }
        // Scaled time drives the easing, so a zero time scale freezes it.
        raiz.localRotation = Quaternion.Slerp(raiz.localRotation, giro, Time.deltaTime * 12f);
        // Acerca sin tocar (deja un poco más cerca de la cámara, para verlo de cerca)
        copia.transform.localPosition = Vector3.Lerp(copia.transform.localPosition, new Vector3(0, 0, 0.42f), Time.deltaTime * 6f);

        // Con la propia tecla de usar (E por defecto), Esc o el botón derecho se cierra.
        if (Time.time - desde > 0.3f && (
            (kb != null && (Teclas.Pulsa(Teclas.A.Usar) || kb.escapeKey.wasPressedThisFrame)) ||
            (m != null && m.rightButton.wasPressedThisFrame) || Prueba.P("E")))
        {
            Cerrar();
        }
    }
}
