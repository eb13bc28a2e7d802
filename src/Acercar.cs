/*
 * Each frame this dims the hand-held model under the camera while a light named "Linterna" is on.
 * While the close-up key is held or Forzar is set, it also moves that model toward the camera,
 * lets the mouse turn it and locks the player. Entering close-up saves the pivot's local pose,
 * Mecer state and the player lock, and leaving restores them. The static Activo flag, with the
 * note reader and viewer, drives Guion's reading toggle. Desenfocar ramps a global blur value in
 * step with close-up.
 */
using System.Collections.Generic; using System.Reflection; using UnityEngine; using UnityEngine.InputSystem;
public class Acercar : MonoBehaviour
{
    float atenua = 1f;
    /// <summary>
    /// Parallel lists: index i holds a material and its original _BaseColor, so dimming always
    /// scales from the original colour.
    /// </summary>
    readonly List<Material> mats = new List<Material>(); readonly List<Color> colores = new List<Color>();
    Light linterna; Transform vestido; float sigBusca;
    bool leyendo; int altoAntes;
    public static bool Forzar; public static bool Activo;
    Transform pivote; Vector3 p0; Quaternion r0; Mecer mecer; bool bloqueoAntes;
    float k; Vector2 giro; Transform camT;
    float dofK; bool profPedida;
    void Update()
    {
        var j = Jugador.I; if (!j || !j.camara) return;
        var kb = Keyboard.current; var raton = Mouse.current;
        // altoAntes of 0 marks the first frame, so the retro effect is reapplied only on later
        // height changes and never while reading.
        if (Screen.height != altoAntes) { bool primero = altoAntes == 0; altoAntes = Screen.height; if (!primero && !leyendo) Guion.AplicarRetro(Guion.Retro); }
        { bool enVitrina = Activo || LectorNotas.Abierto || Visor.I && Visor.I.Mirando; if (enVitrina != leyendo) { leyendo = enVitrina; Guion.RetroLeer(enVitrina); } }
        Transform v = null;
        foreach (Transform h in j.camara) if (h.name == "En_mano_pivote") { v = h; break; }
        if (!linterna && Time.unscaledTime > sigBusca)
        { sigBusca = Time.unscaledTime + 2f;
          foreach (var l in FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None)) if (l.name == "Linterna") linterna = l; }

        // Materials are collected again only when the pivot object changes.
        if (v && v != vestido)
        { vestido = v; mats.Clear(); colores.Clear(); atenua = 1f;
          foreach (var rr in v.GetComponentsInChildren<Renderer>(true)) foreach (var m in rr.materials)
              if (m && m.HasProperty("_BaseColor")) { mats.Add(m); colores.Add(m.GetColor("_BaseColor")); } }
        if (v && mats.Count > 0)
        {
            // At 4 per second, fading from 1 to 0.11 takes about 0.22 s; alpha stays untouched.
            float dest = (linterna && linterna.enabled) ? 0.11f : 1f;
            atenua = Mathf.MoveTowards(atenua, dest, Time.deltaTime * 4f);
            for (int i = 0; i < mats.Count; i++) if (mats[i])
            { var c = colores[i] * atenua; c.a = colores[i].a; mats[i].SetColor("_BaseColor", c); }
        }

        // Once Activo, the player lock it set itself does not cancel close-up; Forzar bypasses
        // both key and lock.
        bool quiere = v && (Teclas.Mantiene(Teclas.A.Acercar) || Forzar) && !Menu.Pausado && !LectorNotas.Abierto
                      && (Activo || !j.Bloqueado || Forzar);
        if (quiere && !Activo)
        {
            Activo = true; pivote = v; mecer = pivote.GetComponent<Mecer>(); if (mecer) mecer.enabled = false;
            p0 = pivote.localPosition; r0 = pivote.localRotation;
            // Saved so that leaving restores the earlier lock rather than forcing it off.
            bloqueoAntes = j.Bloqueado; j.Bloqueado = true;
            giro = Vector2.zero; k = 0f;
        }
        Desenfocar(Activo && quiere && pivote);
        if (Activo)
        {
            if (!quiere || !pivote) { Activo = false;
                if (pivote) { pivote.localPosition = p0; pivote.localRotation = r0; if (mecer) mecer.enabled = true; }
                j.Bloqueado = bloqueoAntes; pivote = null; return; }
        }
        if (!Activo) return;

        // en escena: el modelo avanza hacia la cámara y gira con el ratón
        k = Mathf.MoveTowards(k, 1f, Time.unscaledDeltaTime * 5f);
        if (raton != null) { var d = raton.delta.ReadValue() * 0.25f; giro += new Vector2(-d.x, d.y); }   // ratón: gira el modelo
        Vector3 adecuado = new Vector3(0f, -0.02f, 0.42f);    // delante de la cámara
        // k reaches 1 after 0.2 unscaled seconds; position eases with SmoothStep while rotation
        // slerps toward identity, with the mouse offset applied on top.
        pivote.localPosition = Vector3.Lerp(p0, adecuado, Mathf.SmoothStep(0f, 1f, k));
        pivote.localRotation = Quaternion.Euler(giro.y, giro.x, 0f) * Quaternion.Slerp(r0, Quaternion.identity, k);
    }
    void OnDisable() { Activo = false; Desenfocar(false); }
    // desenfoca solo lo de fuera del modelo en vitrina; para eso el renderer
    // debe leer el depth (FullScreenPassRendererFeature.requirements)
    void Desenfocar(bool si)
    {
        // The flag is set before the try, so a failed reflection attempt is not retried.
        if (!profPedida) { profPedida = true;
            try { var rpA = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
                var fld = typeof(UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset).GetField("m_RendererDataList", BindingFlags.Instance | BindingFlags.NonPublic);
                if (rpA && fld != null && fld.GetValue(rpA) is UnityEngine.Rendering.Universal.ScriptableRendererData[] ds)
                    foreach (var d in ds) if (d) foreach (var f in d.rendererFeatures)
                        if (f is UnityEngine.Rendering.Universal.FullScreenPassRendererFeature fp)
                            fp.requirements |= UnityEngine.Rendering.Universal.ScriptableRenderPassInput.Depth;
            } catch (System.Exception e) { Debug.LogWarning("[Desenfoque] " + e.Message); }
        }
        float antes = dofK; dofK = Mathf.MoveTowards(dofK, si ? 1f : 0f, Time.unscaledDeltaTime * 4f);
        // Writes the global only on change, or while it rests at 0 and blur is off, which keeps it
        // at zero.
        if (dofK != antes || (dofK == 0f && !si)) Shader.SetGlobalFloat("_TI_Desenfoque", dofK);
    }
}
