using UnityEngine;

/// <summary>
/// El bombillo que falla. Fondo: un ruido lento sube y baja la intensidad un punto.
/// De vez en cuando (al azar) hay un bajón: la luz cae a penumbra durante una
/// fracción de segundo y luego vuelve. Con <see cref="llama"/>, en cambio, la luz
/// y la llamita se agitan como fuego.
/// </summary>
public class Parpadeo : MonoBehaviour
{
    /// <summary>
    /// Nivel de red inestable de la partida, 0‥1: cuanto más alto, más largos y más
    /// seguidos los bajones. A 0 solo hay alguno de tarde en tarde.
    /// </summary>
    public static float Inestable = 0f;

    public bool llama = false;
    public Transform llamita;
    public AudioSource zumbido;
    Light l;
    /// <summary>
    /// finBajon starts at 0, so there is no dip until the first scheduled one.
    /// </summary>
    float baseI, semilla, sigBajon, finBajon, fondoBajon = 1f;
    Vector3 escLlama;

    /// <summary>
    /// Start overwrites this with the light's own intensity, so a value set before Start is lost.
    /// </summary>
    public float Base { get => baseI; set => baseI = value; }

    void Start()
    {
        l = GetComponent<Light>();
        baseI = l ? l.intensity : 1f;
        semilla = Random.value * 100f;
        // The first dip comes 15 to 50 s after start.
        sigBajon = Time.time + Random.Range(15f, 50f);
        if (llamita) escLlama = llamita.localScale;
    }

    void Update()
    {
        if (!l) return;
        if (zumbido) zumbido.mute = !l.enabled;
        if (!l.enabled) return;   // apagada por romperse: no zumba ni hace guiños
        float t = Time.time;
        if (llama)
        {
            float n = Mathf.PerlinNoise(semilla, t * 5.5f) * 0.7f
                + Mathf.PerlinNoise(semilla + 7f, t * 13f) * 0.3f;      // agitación de fuego
            // n in 0..1 gives 0.78 to 1.08 times the base intensity.
            float gira = 0.78f + 0.3f * n;
            l.intensity = baseI * gira;
            if (llamita)
                llamita.localScale = new Vector3(escLlama.x, escLlama.y * (0.85f + 0.3f * n), escLlama.z);
            return;
        }
        // Outside dips the light only dims by up to 3 %.
        float nivel = 1f - 0.03f * Mathf.PerlinNoise(semilla, t * 2.3f);
        // Above 0.3, a dip more than 6 s away is pulled in to 1.5 to 6 s from now.
        if (Inestable > 0.3f && sigBajon - t > 6f)
            sigBajon = t + Random.Range(1.5f, 6f);          // la red se pone tonta: se acumulan
        if (t > sigBajon)
        {
            float dur = Random.Range(0.06f, 0.22f) * (1f + Inestable);
            finBajon = t + dur;
            // At Inestable 1 this ranges from 0.05 to 0.45. The 0.05 floor below keeps the light
            // from going fully dark.
            fondoBajon = Random.Range(0.35f, 0.75f) - Inestable * 0.3f;
            // The gap lerps from 18 to 55 s at Inestable 0 to 1.5 to 6 s at 1.
            float hasta = Mathf.Lerp(Random.Range(18f, 55f), Random.Range(1.5f, 6f),
                Mathf.Clamp01(Inestable));                        // y los bajones se acercan
            sigBajon = t + dur + hasta;
            if (zumbido) zumbido.pitch = Random.Range(0.9f, 1.05f);   // el tono se va desafinando
        }
        if (t < finBajon)
            nivel *= Mathf.Max(0.05f, fondoBajon + Mathf.PerlinNoise(semilla, t * 40f) * 0.2f);
        l.intensity = baseI * nivel;
    }

}
