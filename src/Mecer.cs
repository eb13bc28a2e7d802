using UnityEngine;

/// <summary>Guion 064: la linterna y la mano se mecen al caminar;
/// al girar se atrasan un poco y se adelantan.</summary>
public class Mecer : MonoBehaviour
{
    Vector3 base0;
    Quaternion rot0, rotAntes;
    float fase;
    Vector2 giro;

    void Start()
    {
        base0 = transform.localPosition; rot0 = transform.localRotation;
        // Starts from the parent's current rotation so the first frame doesn't swing.
        rotAntes = transform.parent ? transform.parent.rotation : Quaternion.identity;
    }

    void LateUpdate()
    {
        var padre = transform.parent;
        if (!padre) return;
        float dt = Time.deltaTime;

        // cuánto ha girado la cámara este fotograma
        var dRot = Quaternion.Inverse(rotAntes) * padre.rotation;
        rotAntes = padre.rotation;
        var gr = dRot.eulerAngles;
        // Turns per-frame rotation into degrees per 60 Hz frame. Zero dt gives none.
        float dt60 = dt > 0.00001f ? (1f / 60f) / dt : 0;
        giro = Vector2.Lerp(giro, new Vector2(Mathf.Clamp(Mathf.DeltaAngle(0, gr.y) * dt60, -6, 6),
                                              Mathf.Clamp(Mathf.DeltaAngle(0, gr.x) * dt60, -6, 6)), dt * 9f);

        var ju = Jugador.I;
        var cc = ju ? ju.GetComponent<CharacterController>() : null;
        const float PASSO = 2.2f;                                   // mismo ritmo que la cabeza
        float vel = cc && cc.enabled ? new Vector2(cc.velocity.x, cc.velocity.z).magnitude : 0;
        fase += dt * (PASSO + vel * 2.6f);
        float amp = 0.003f + Mathf.Clamp01(vel / 3f) * 0.016f;       // "a cuatro patas": vertical y de lado

        // guion 073: la posición se escala con el FOV de la cámara padre respecto al de por defecto.
        var cam = padre.GetComponent<Camera>();
        // Ratio of half-FOV tangents. Default 60° and current 90° give about 1.73. Without a
        // camera or a usable default, k stays 1.
        float k = cam && Jugador.FovDefecto > 1 ? Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Tan(Jugador.FovDefecto * 0.5f * Mathf.Deg2Rad) : 1f;
        // Only x and y spread; depth keeps its original value.
        Vector3 cerca = new Vector3(base0.x * k, base0.y * k, base0.z);   // lo cercano abulta menos en gran angular
        transform.localPosition = cerca
            + new Vector3(Mathf.Sin(fase) * amp, Mathf.Abs(Mathf.Cos(fase)) * amp - amp * 0.5f, 0)
            + new Vector3(-giro.x, giro.y, 0) * 0.006f;
        // The roll follows the step phase, from about 0.18° at rest to 1.14° at full speed.
        transform.localRotation = rot0 * Quaternion.Euler(giro.y * 0.6f, -giro.x * 0.8f, Mathf.Sin(fase) * amp * 60f);
    }
}
