/*
 * Flashes each light on and off in a repeating cycle.
 */
using UnityEngine;

/// <summary>
/// Parpadeo de sirena en luces puntuales.
/// </summary>
public class Sirena : MonoBehaviour
{
    public Light[] luces;
    public float intensidad = 60, velocidad = 2.4f;
    void Update()
    {
        if (luces == null) return;
        for (int i = 0; i < luces.Length; i++)
        {
            // Each light is half a cycle behind the one before it. At velocidad 2.4, one cycle
            // lasts about 0.42 seconds and gives two flashes.
            float t = Mathf.Repeat(Time.time * velocidad + i * 0.5f, 1f);
            luces[i].intensity = (t < 0.25f || (t > 0.35f && t < 0.45f)) ? intensidad : 0;
        }
    }
}
