/*
 * Runs two nighttime scripted sequences as coroutines on the partial Guion class. The first is a
 * lightning scare at the last window the player closes: it makes a temporary point light and a
 * glowing quad outside, briefly stands the imitator figure there in silhouette, then removes
 * everything and restores the fog. The second is the window boarding task: it waits for the player
 * to pick up the boards, then counts windows as each one gets all its boards nailed. FiguraAbuelo
 * and QuitarFigura share the figuraPropia flag. Relampago and NieblaComoAntes share the saved fog
 * colour in nieblaAntes and hayNieblaAntes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public partial class Guion : MonoBehaviour
{
    IEnumerator SustoVentana()
    {
        // The scare needs the imitator object and at least one curtain; without either, the
        // coroutine ends at once.
        if (!imitador || Cortinas.Total == 0) yield break;
        // esperar a que quede una sola ventana abierta y a que la cierren
        Cortinas cv = null;
        float t0 = Time.time;
        // Only task curtains are collected, once at the start. Curtains destroyed later are
        // skipped by the null check in the loop.
        Cortinas[] todas = UnityEngine.Object.FindObjectsByType<Cortinas>(FindObjectsSortMode.None).Where(c => c.DeTarea).ToArray();
        while (!cv)
        {
            // A 900-second limit from the start stops the coroutine if the player never gets down
            // to a single window.
            if (Time.time - t0 > 900f) yield break;
            int cerradas = 0; Cortinas c1 = null;
            foreach (var c in todas)
                if (c && !c.cerrada) { cerradas++; c1 = c; }
            if (cerradas == 0) yield break;
            if (cerradas == 1) cv = c1;      // con una sola, en esa
            yield return null;
        }
        while (cv && !cv.cerrada)
        {
            if (Time.time - t0 > 900f) yield break;
            yield return null;
        }
        // If the figure is already active for another scene, the scare is skipped rather than
        // taking it over.
        if (!cv || imitador.activeSelf) yield break;
        Bounds cb = CasaB();
        Collider col = cv.GetComponent<Collider>();
        Vector3 centro = col ? col.bounds.center : cv.transform.position;
        Vector3 fuera = Eje(centro - cb.center);
        // This is a horizontal vector perpendicular to the outward axis. It nudges the figure,
        // light and glow slightly sideways so they are not exactly on the window's centre line.
        Vector3 lado = Vector3.Cross(Vector3.up, fuera);
        Vector3 pie = centro + fuera * 0.95f + lado * 0.12f;
        // The feet sit 1.5 units below the window centre, so the figure stands on the ground
        // outside instead of floating at sill height.
        pie.y = centro.y - 1.5f;
        // The light is also stored in luzSusto so it can be reached outside this coroutine.
        Light luz = luzSusto = new GameObject("Luz_susto_ventana").AddComponent<Light>();
        luz.type = LightType.Point;
        luz.color = new Color(0.66f, 0.76f, 1f);
        luz.range = 14f;
        luz.shadows = LightShadows.Soft;
        luz.shadowStrength = 1f;
        luz.shadowNearPlane = 0.1f;
        luz.intensity = 0f;
        luz.transform.position = centro + fuera * 4.6f + Vector3.up * 1.1f + lado * 0.8f;
        Texture2D mancha = Mancha(128, 1.3f);
        Material mResp = MatAditivo(mancha, new Color(EXTRA_SUSTO, 0.72f, 1f, 0f));
        GameObject resp = GameObject.CreatePrimitive(PrimitiveType.Quad);
        resp.name = "Resplandor_susto";
        Destroy(resp.GetComponent<Collider>());
        // Parenting the glow to the light means that destroying the light's GameObject also
        // removes the quad.
        resp.transform.SetParent(luz.transform, true);
        resp.transform.position = centro + fuera * 3.2f + Vector3.up * 0.2f;
        resp.transform.rotation = Quaternion.LookRotation(fuera, Vector3.up);
        resp.transform.localScale = new Vector3(9f, 5.5f, 1f);
        var mr = resp.GetComponent<MeshRenderer>();
        mr.sharedMaterial = mResp;
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;
        // The current fog colour is saved before any flash, so that NieblaComoAntes can put it
        // back.
        nieblaAntes = RenderSettings.fogColor;
        hayNieblaAntes = true;
        Color nieblaClara = new Color(0.16f, 0.2f, 0.3f);
        if (Prueba.Activa) Debug.Log("[Noche] SUSTO ventana en " + centro.ToString());
        yield return new WaitForSeconds(0.22f);
        // If the figure cannot be placed, only the light (and with it the glow) is destroyed and
        // the fog is restored before quitting.
        if (!FiguraAbuelo(pie, centro - fuera * 2f, true, "quieto"))
        {
            Destroy(luz.gameObject);
            NieblaComoAntes();
            yield break;
        }
        // Setting the animator speed to zero freezes the figure in a single pose during the flash.
        // It is set back to 1 before the figure is removed.
        if (imit)
        {
            var an = imitador.GetComponentInChildren<Animator>();
            if (an) an.speed = 0f;
        }
        for (float t = 0f; t < 0.16f; t += Time.deltaTime)
        {
            // The flash is at strength 1, except between 0.06 and 0.09 seconds where it drops to
            // 0.35. That gives a single flicker inside the 0.16-second burst.
            Relampago(t < 0.06f || t > 0.09f ? 1f : 0.35f, luz, mResp, nieblaClara);
            if (Prueba.Activa && t > 0.03f && Prueba.Aviso == null && !fotoSusto)
            {
                fotoSusto = true;
                Prueba.Aviso = "susto_ventana";
            }
            yield return null;
        }
        Relampago(0f, luz, mResp, nieblaClara);
        Sonar("trueno", 1f);
        Sonar("trueno", 0.8f);
        Sonar("golpe_grave", 0.75f);
        yield return new WaitForSeconds(0.1f);
        var anim = imitador.GetComponentInChildren<Animator>();
        if (anim) anim.speed = 1f;
        QuitarFigura();
        yield return new WaitForSeconds(0.38f);
        for (float t = 0f; t < 0.11f; t += Time.deltaTime)
        {
            // A second, weaker flash at 0.7 comes about half a second later, after the figure is
            // gone, so the window is shown empty.
            Relampago(0.7f, luz, mResp, nieblaClara);
            if (Prueba.Activa && !fotoSusto2)
            {
                fotoSusto2 = true;
                Prueba.Aviso = "susto_ventana_vacia";
            }
            yield return null;
        }
        Relampago(0f, luz, mResp, nieblaClara);
        NieblaComoAntes();
        Destroy(luz.gameObject);
        Destroy(mResp);
        Destroy(mancha);
        // Clearing both test flags lets a later scare trigger its captures again.
        fotoSusto = fotoSusto2 = false;
        yield return new WaitForSeconds(2.2f);
        Duke("perro_grunido", 0.55f);
    }

    // La figura del abuelo (la última forma del imitador) de pie en «pie», vuelta hacia «mirar» y con
    // ese clip; «negra», en silueta. Falso si no hay figura o si ya está en escena por otra cosa.
    bool FiguraAbuelo(Vector3 pie, Vector3 mirar, bool negra, string clip)
    {
        if (!imitador || imitador.activeSelf) return false;
        // The figure is detached from any parent, keeping its world pose, so it can be placed
        // freely in world space.
        imitador.transform.SetParent(null, true);
        imitador.SetActive(true);
        // The last entry of formas is used as the abuelo form.
        if (imit) { imit.Forma(imit.formas.Length - 1); imit.Velocidad(1f); imit.Animar(clip, 0f); }
        SiluetaNegra(imitador, negra);
        // Only the horizontal direction is used, so the figure turns without tilting. If mirar is
        // directly above or below pie, the current rotation is kept.
        Vector3 h = mirar - pie; h.y = 0f;
        imitador.transform.SetPositionAndRotation(pie,
            h.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(h.normalized, Vector3.up) : imitador.transform.rotation);
        // This marks the figure as placed here, so that QuitarFigura only hides a figure this code
        // placed.
        figuraPropia = true;
        return true;
    }

    // Quita la figura que puso FiguraAbuelo; la que está en escena por otra cosa no se toca.
    void QuitarFigura()
    {
        if (!figuraPropia) return;
        // The flag is cleared before the null check, so ownership is dropped even if the imitator
        // no longer exists.
        figuraPropia = false;
        if (!imitador) return;
        SiluetaNegra(imitador, false);
        imitador.SetActive(false);
    }

    // Un relámpago de fuerza k (0 apagado, 1 pleno): la luz de fuera, su resplandor y la niebla aclarada.
    void Relampago(float k, Light luz, Material resplandor, Color nieblaClara)
    {
        if (luz) luz.intensity = 8f * k;
        // The glow's visibility is carried in the alpha of _BaseColor. For example, k = 0.35 gives
        // alpha 0.35 and a light intensity of 2.8.
        if (resplandor) { Color c = resplandor.GetColor("_BaseColor"); c.a = k; resplandor.SetColor("_BaseColor", c); }
        // Fog is only changed while a saved colour exists, so a flash after NieblaComoAntes leaves
        // the fog alone.
        if (hayNieblaAntes) RenderSettings.fogColor = Color.Lerp(nieblaAntes, nieblaClara, k);
    }

    // La niebla vuelve al color que tenía antes del primer relámpago.
    void NieblaComoAntes()
    {
        if (!hayNieblaAntes) return;
        RenderSettings.fogColor = nieblaAntes;
        // Clearing the flag makes a second call do nothing.
        hayNieblaAntes = false;
    }

    // --- Tapiar las ventanas ---
    public class Ventanal
    {
        public Interactuable zona;
        public GameObject grupo;
        // El centro del hueco en el mundo y el eje del suelo que va de él hacia dentro de la casa.
        public Vector3 centro, dentro;
        public List<Transform> tablas = new List<Transform>();
        public int puestas;
    }
    IEnumerator TapiarTodo()
    {
        if (ventanales.Count == 0) yield break;
        if (tablasPorche) tablasPorche.SetActive(true);
        yield return Tarea("Coge las tablas y el martillo (en el suelo del porche, junto al tocón)", "Grab the boards and the hammer (on the porch floor, by the stump)", "tablas");
        if (tablasPorche)
        {
            // Up to two child meshes whose names start with "Tabla" are held as the armful. If
            // none are found, the whole porch group is used.
            var pilas = tablasPorche.GetComponentsInChildren<MeshFilter>(true).Where(m => m.name.StartsWith("Tabla")).Take(2).Select(m => m.transform).ToArray();
            SostenerBrazada(0.62f, pilas.Length > 0 ? pilas : new[] { tablasPorche.transform });
            tablasPorche.SetActive(false);
        }
        if (martilloPorche) martilloPorche.SetActive(false);
        var caja = GameObject.Find("Caja_clavos"); if (caja) caja.SetActive(false);
        Sonar("coger_lena", 0.7f);
        foreach (var v in ventanales)
        {
            v.puestas = 0;
            foreach (var t in v.tablas) t.gameObject.SetActive(false);
            v.grupo.SetActive(true);
            // Each window is reset: its boards are hidden, its group is shown and its interaction
            // zone is enabled.
            v.zona.activo = true;          // ya son ventanas a medio tapar: cuenta de aquí hasta clavar todas
        }
        int total = ventanales.Count, hechas = 0;
        // The Spanish task text also serves as the task id, so the id changes every time the count
        // changes.
        string id = TextoTapiar(false, hechas, total);
        Tareas.I.Nueva(id, TextoTapiar(true, hechas, total));
        ultimoUsado = null;
        while (hechas < total)
        {
            // The first unfinished window is only exposed as PruebaId. The nailing itself follows
            // whichever window the player used.
            var foco = ventanales.FirstOrDefault(x => x.puestas < x.tablas.Count);
            PruebaId = foco != null ? foco.zona.id : null;
            if (ultimoUsado != null && ultimoUsado.StartsWith("tapiar_"))
            {
                int idx;
                // The 7 characters of "tapiar_" are stripped before the window index is parsed.
                // For example, "tapiar_2" gives index 2.
                if (int.TryParse(ultimoUsado.Substring(7), out idx) && idx < ventanales.Count)
                {
                    // ultimoUsado is cleared before nailing so the same use is not handled twice.
                    ultimoUsado = null;
                    var vent = ventanales[idx];
                    yield return ClavarTabla(vent);
                    // When a window's last board goes in, its zone is disabled and the task text
                    // is renamed, for example from "(0/4)" to "(1/4)". Every window except the
                    // last also saves a checkpoint; the last one marks the task as done instead.
                    if (vent.puestas >= vent.tablas.Count) { vent.zona.activo = false; string a = id; hechas++; id = TextoTapiar(false, hechas, total); Tareas.I.Cambiar(a, id, TextoTapiar(true, hechas, total)); if (hechas < total) { PuntoGuardado.TareaHecha(); Sonar("tarea_hecha", 0.35f); } else Tareas.I.Hecha(id); }
                }
            }
            yield return null;
        }
        PruebaId = null; Soltar();
    }

    // El texto de la tarea de tapiar con la cuenta de ventanas, «Tapia las ventanas (1/4)»; en inglés si «en».
    static string TextoTapiar(bool en, int hechas, int total) => (en ? "Board up the windows (" : "Tapia las ventanas (") + hechas + "/" + total + ")";
}
