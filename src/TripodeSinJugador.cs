/*
 * Keeps the player out of this object's camera only. Before that camera draws, each enabled, still
 * visible renderer under the player is forced off and recorded. After it draws, they are turned
 * back on, so other cameras still see the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// Cámara que no dibuja al jugador: sus renderers se apagan mientras dibuja
// ESTA cámara y vuelven justo después: la principal no lo nota.
public class TripodeSinJugador : MonoBehaviour
{
    Camera cam;
    readonly List<Renderer> ocultos = new List<Renderer>();

    void OnEnable()
    {
        cam = GetComponent<Camera>();
        RenderPipelineManager.beginCameraRendering += Antes;
        RenderPipelineManager.endCameraRendering += Despues;
    }
    void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= Antes;
        RenderPipelineManager.endCameraRendering -= Despues;
        Devolver();
    }

    void Antes(ScriptableRenderContext c, Camera k)
    {
        if (k != cam || !Jugador.I) return;
        // Restores any leftovers first, so no renderer is recorded twice.
        Devolver();
        foreach (var r in Jugador.I.GetComponentsInChildren<Renderer>())
        {
            // Skipping renderers that are already forced off keeps Devolver from turning back on
            // ones that were hidden by something else.
            if (!r.enabled || r.forceRenderingOff) continue;
            r.forceRenderingOff = true;
            ocultos.Add(r);
        }
    }
    void Despues(ScriptableRenderContext c, Camera k)
    {
        if (k == cam) Devolver();
    }
    void Devolver()
    {
        foreach (var r in ocultos)
            if (r) r.forceRenderingOff = false;
        ocultos.Clear();
    }
}
