using UnityEngine;

/// <summary>Linterna: sigue con retraso a la cámara, cabecea un poco y se atenúa cerca de las paredes.</summary>
public class Linterna : MonoBehaviour
{
    public Transform camara;
    public Light halo;
    public float retraso = 9f;
    float baseHaz = 27f, baseHalo = 2.5f;
    /// <summary>
    /// Start at -1 so the first frame takes the lights' current intensity as base.
    /// </summary>
    float puestoHaz = -1, puestoHalo = -1, cerca = 1;
    Light haz;
    Vector3 offset;
    float t;

    void Awake()
    {
        haz = GetComponent<Light>();
        // Read before Start reparents, so it holds the offset relative to the camera.
        offset = transform.localPosition;
        haz.cullingMask &= ~(1 << 2);   // no ilumina la capa 2
        if (!halo)
        {
            halo = new GameObject("Linterna_halo").AddComponent<Light>();
            halo.transform.SetParent(transform, false);
            halo.type = LightType.Spot; halo.spotAngle = 95; halo.innerSpotAngle = 40; halo.range = 14; halo.intensity = 1.9f;
            halo.color = new Color(1f, 0.93f, 0.82f); halo.shadows = LightShadows.None;
            halo.cullingMask &= ~(1 << 2);
        }
    }
    void Start()
    {
        if (!camara) camara = transform.parent;
        // Detached from the camera but keeping its world pose, so its rotation can lag behind.
        transform.SetParent(camara ? camara.parent : null, true);
    }

    void LateUpdate()
    {
        if (!camara) return;
        halo.enabled = haz.enabled;                   // el halo también se va al apagar
        if ((halo.cullingMask & (1 << 2)) != 0) halo.cullingMask &= ~(1 << 2);   // la capa 2 sigue fuera del halo
        t += Time.deltaTime;
        var jug = Jugador.I;
        float agit = jug && !jug.Bloqueado ? 1f : 0.3f;    // leve cabeceo; casi quieta si el jugador está bloqueado
        Quaternion salto = Quaternion.Euler(Mathf.Sin(t * 3.1f) * 0.8f * agit, Mathf.Sin(t * 1.7f) * 1.1f * agit, 0);
        transform.position = camara.TransformPoint(offset);
        // Frame-rate independent smoothing: with retraso 9 at 60 fps, each frame covers about 14%
        // of the remaining angle.
        transform.rotation = Quaternion.Slerp(transform.rotation, camara.rotation * salto, 1 - Mathf.Exp(-retraso * Time.deltaTime));   // sigue a la cámara con retraso
        if (Mathf.Abs(haz.intensity - puestoHaz) > 0.001f) baseHaz = haz.intensity;     // la intensidad es base×cerca: si cambió por fuera…
        if (Mathf.Abs(halo.intensity - puestoHalo) > 0.001f) baseHalo = halo.intensity; // …se acepta como nueva base
        float objetivo = 1;
        if (haz.enabled && Physics.SphereCast(camara.position, 0.12f, camara.forward, out var h, 4f, ~0, QueryTriggerInteraction.Ignore))
            objetivo = Mathf.Clamp(Mathf.Pow(h.distance / 3.2f, 2), 0.03f, 1);   // pared a 3,2+ m = intacta; muy cerca apenas una brasa
        // At 3 per second, dropping from 1 to 0.03 takes about a third of a second.
        cerca = Mathf.MoveTowards(cerca, objetivo, Time.deltaTime * 3f);
        haz.intensity = puestoHaz = baseHaz * cerca; halo.intensity = puestoHalo = baseHalo * cerca;
    }
}
