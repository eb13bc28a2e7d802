using UnityEngine;

/// <summary>
/// La lentecilla del faro: se enciende sola cuando el primer faro del coche está encendido.
/// </summary>
public class FaroLente : MonoBehaviour
{
    public Coche coche;
    public Material lente;
    bool on;
    bool visto;     // para aplicar el primer estado aunque el faro no haya cambiado

    void Update()
    {
        // Off when there is no car, no first headlight, or that light is disabled or inactive.
        bool raw = coche && coche.faros != null && coche.faros.Length > 0 && coche.faros[0]
            && coche.faros[0].enabled && coche.faros[0].gameObject.activeInHierarchy;
        // Writes only on change; visto forces the first write.
        if (visto && raw == on) return;
        visto = true; on = raw;
        // La emisión se toca sobre el material de esta lente.
        if (lente) lente.SetColor("_EmissionColor", on ? new Color(1f, .90f, .70f) * 6f : Color.black);
    }
}
