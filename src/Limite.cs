using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>El jugador no se aleja demasiado de su cuadra (sería cruzar a otro barrio).</summary>
public class Limite : MonoBehaviour
{
    public float radio = 45f;                 // metros desde el punto más cercano de sus calles
    public Vector3[] puntos;                  // muestras de las calles que lo llaman
    bool avisado;

    /// <summary>
    /// Runs after movement, so the push-back applies in the same frame.
    /// </summary>
    void LateUpdate()
    {
        if (puntos == null || puntos.Length == 0) return;
        Vector3 p = transform.position;
        Vector3 cual = p;
        float dMin = float.MaxValue;
        foreach (var q in puntos)
        {
            Vector3 d = p - q; d.y = 0;                        // por encima del piso cuenta igual
            float m = d.magnitude;
            if (m < dMin) { dMin = m; cual = q; }
        }
        // Example: with radio 45 and the nearest point 50 m away, the player is moved back 5 m
        // along the same line, to 45 m.
        if (dMin <= radio) return;
        Vector3 hacia = p - cual; hacia.y = 0;
        hacia = hacia.normalized * radio;
        var cc = GetComponent<CharacterController>();
        // Only x and z change. Without an enabled CharacterController nothing moves, but the
        // warning still plays.
        if (cc && cc.enabled)   // mover manteniendo la altura
            cc.Move(new Vector3(cual.x + hacia.x - p.x, 0, cual.z + hacia.z - p.z));
        // The warning plays only once per component.
        if (!avisado && Narrador.I) { avisado = true; Narrador.I.Decir("No debería alejarme tanto. Me voy a perder.", "I shouldn't wander off this far. I'll get lost.", Guion.Voz("i_shouldn_t_wander_off_this_far_i_ll_get_lost")); }
    }
}
