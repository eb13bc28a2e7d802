using UnityEngine;

/// <summary>
/// Los espejos: una <see cref="ReflectionProbe"/> por espejo, que no se
/// actualiza sola sino a mano, poco después de pedirlo con
/// <see cref="Refrescar"/>, con el color de la niebla de fondo.
/// </summary>
public class Reflejos : MonoBehaviour
{
    public static Reflejos I;
    public Material cristal;
    public ReflectionProbe[] sondas;
    float sig;

    void Awake()
    {
        I = this;
        // Realtime probes only render while this quality setting is on.
        QualitySettings.realtimeReflectionProbes = true;
    }

    void Start()
    {
        // Las sondas se pintan una vez poco después de empezar, no en cada fotograma.
        Refrescar();
    }

    /// <summary>
    /// Calling this again within 0.15 s pushes the render later, so a burst of calls gives one
    /// render.
    /// </summary>
    public void Refrescar() => sig = Time.time + 0.15f;

    void Update()
    {
        if (sig > 0 && Time.time > sig)
        {
            sig = 0;
            // A sig of 0 means nothing is pending. The probe background takes the fog colour
            // current at render time.
            if (sondas != null) foreach (var s in sondas)
                    if (s) { s.backgroundColor = RenderSettings.fogColor; s.RenderProbe(); }
        }
    }
}
