using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Cortinas de las casas: se pueden cerrar y abrir con E.
/// Si hay pliegues para el prefijo (Pliegues), se animan esos; si no, al cerrar dos telas crecen a lo ancho
/// sobre los planos de la ventana y cubren el hueco.</summary>
public class Cortinas : Interactuable
{
    public string prefijo;
    public bool cerrada;
    bool moviendo;
    float estado;                        // 0 = plegada · 1 = desplegada del todo
    readonly List<GameObject> panos = new List<GameObject>();
    /// <summary>
    /// Static registry filled in Awake. Entries are null-checked because destroyed objects compare
    /// as null.
    /// </summary>
    static readonly List<Cortinas> todas = new List<Cortinas>();   // las de la escena
    public static bool TareaActiva;

    /// <summary>Las cortinas de la tarea «cortinas».</summary>
    public bool DeTarea => id == "cortinas";

    public static int Cerradas
    {
        // Only curtains with id "cortinas" count towards the task.
        get { int n = 0; foreach (Cortinas c in todas) if (c && c.DeTarea && c.cerrada) n++; return n; }
    }

    public static int Total
    {
        get { int n = 0; foreach (Cortinas c in todas) if (c && c.DeTarea) n++; return n; }
    }

    void Awake() { todas.Add(this); }
    void OnDestroy() { todas.Remove(this); }

    void Reset() { accionES = "Cerrar las cortinas"; accionEN = "Close the curtains"; }

    void Rotulo()
    {
        accionES = cerrada ? "Abrir las cortinas" : "Cerrar las cortinas";
        accionEN = cerrada ? "Open the curtains" : "Close the curtains";
    }

    public override void Usar()
    {
        // Use is ignored while moving, so open and close coroutines never overlap.
        if (moviendo) return;
        if (cerrada) StartCoroutine(Abrir()); else StartCoroutine(Cerrar());
    }

    /// <summary>Activa todas las cortinas y pone al día su rótulo.</summary>
    public static void ActivarAbiertas()
    {
        foreach (Cortinas c in todas) if (c) { c.activo = true; c.Rotulo(); }
    }

    /// <summary>Abre al instante todas las cortinas.</summary>
    public static void AbrirTodas()
    {
        foreach (Cortinas c in todas) if (c) c.AbrirYa();
    }

    /// <summary>Abre al instante solo las cortinas de la tarea.</summary>
    public static void AbrirDeTarea()
    {
        foreach (Cortinas c in todas) if (c && c.DeTarea) c.AbrirYa();
    }

    /// <summary>Abre al instante: quita las telas, detiene la animación y fija el estado abierto.</summary>
    public void AbrirYa()
    {
        // Stopping the coroutine mid-way leaves moviendo set, so it is cleared here.
        StopAllCoroutines(); moviendo = false;
        foreach (GameObject p in panos) if (p) Destroy(p);
        panos.Clear();
        cerrada = false; estado = 0f; activo = true;
        Pliegues.Poner(prefijo, 0f);
        Rotulo();
    }

    IEnumerator Abrir()
    {
        moviendo = true;
        // The flag flips at the start of the animation, so Cerradas changes before the animation
        // ends.
        cerrada = false;
        var so = Resources.Load<AudioClip>("Sonidos/cortina");
        if (so) AudioSource.PlayClipAtPoint(so, transform.position, 0.7f);
        if (Pliegues.Tiene(prefijo))
        {
            // The loop may stop short of t = 1, so the final state is set after it.
            for (float t = 0; t <= 1f; t += Time.deltaTime / 1.1f)
            {
                estado = 1f - Mathf.SmoothStep(0f, 1f, t);
                Pliegues.Poner(prefijo, estado);
                yield return null;
            }
        }
        foreach (GameObject p in panos) if (p) Destroy(p);
        panos.Clear();
        estado = 0f;
        Pliegues.Poner(prefijo, 0f);
        moviendo = false;
        Rotulo();
        // The base use runs only once the animation has finished.
        base.Usar();
    }

    IEnumerator Cerrar()
    {
        cerrada = true;
        moviendo = true;
        if (Pliegues.Tiene(prefijo))
        {
            var so = Resources.Load<AudioClip>("Sonidos/cortina");
            if (so) AudioSource.PlayClipAtPoint(so, transform.position, 0.8f);
            for (float t = 0; t <= 1f; t += Time.deltaTime / 1.3f)
            {
                estado = Mathf.SmoothStep(0f, 1f, t);
                Pliegues.Poner(prefijo, estado);
                yield return null;
            }
            estado = 1f;
            Pliegues.Poner(prefijo, 1f);
            moviendo = false;
            Rotulo();
            base.Usar();
            yield break;
        }
        var planos = new List<Renderer>();
        // Matches names like prefix_3. The panes created below are named prefix_cerrada_k and are
        // never matched.
        foreach (Renderer r in Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None))
            if (r.name.StartsWith(prefijo + "_") && r.name.Length > prefijo.Length + 1 && char.IsDigit(r.name[prefijo.Length + 1]))
                planos.Add(r);
        // With no window planes the curtain still counts as closed.
        if (planos.Count == 0) { moviendo = false; Rotulo(); base.Usar(); yield break; }   // sin tela: solo se cierra
        Bounds hueco = planos[0].bounds;
        foreach (Renderer r in planos) hueco.Encapsulate(r.bounds);
        // The window planes are taken to lie along X or Z, whichever is wider.
        bool enX = hueco.size.x >= hueco.size.z;
        float largo = enX ? hueco.size.x : hueco.size.z;   // lo ancho del hueco
        float grueso = 0.03f;
        var mat = planos[0].sharedMaterial;
        float[] lados = { -1f, 1f };
        var tr = new Transform[2];
        for (int k = 0; k < 2; k++)
        {
            var p = GameObject.CreatePrimitive(PrimitiveType.Cube);
            p.name = prefijo + "_cerrada_" + k;   // no casa con prefijo_N
            // The colliders are removed so the panes never block movement.
            Destroy(p.GetComponent<Collider>());
            p.GetComponent<Renderer>().sharedMaterial = mat;
            panos.Add(p);
            tr[k] = p.transform;
        }
        var hsonido = Resources.Load<AudioClip>("Sonidos/cortina");
        if (hsonido) AudioSource.PlayClipAtPoint(hsonido, hueco.center, 0.8f);
        for (float t = 0; t <= 1f; t += Time.deltaTime / 1.3f)
        {
            float v = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t));
            // Each pane reaches half the width plus 0.02. For a 2 m gap each ends at 1.02 m,
            // overlapping 4 cm at the centre.
            float s = Mathf.Max(0.05f, v * largo * 0.5f + 0.02f);
            for (int k = 0; k < 2; k++)
            {
                float off = lados[k] * largo * 0.5f - lados[k] * s * 0.5f;   // el borde exterior queda en su sitio mientras crece
                tr[k].position = hueco.center + (enX ? new Vector3(off, 0, 0) : new Vector3(0, 0, off));
                tr[k].localScale = enX ? new Vector3(s, hueco.size.y, grueso) : new Vector3(grueso, hueco.size.y, s);
            }
            yield return null;
        }
        moviendo = false;
        Rotulo();
        base.Usar();
    }
}
