using UnityEngine;

/// <summary>
/// El perro, vivo del todo: respira solo y <b>habla</b> con su boca. Se mueven el cuello y el pecho al ritmo
/// de su voz, <i>solo cuando suena</i>: cuando no, sigue respirando. Además, en silencio mira a su
/// alrededor, para que no parezca una estatua entre frase y frase.
///
/// Los ejes de giro se sacan de cómo están puestos los huesos, no se adivinan.
/// </summary>
public class DukeVivo : MonoBehaviour
{
    Transform cuello, pecho;
    Quaternion rot0;
    Vector3 ejeLocal, ejeArriba, esc0;          // cabecear arriba/abajo y mirar a los lados (en el espacio de cada hueso)
    AudioSource voz;
    float[] env;                                // sobre de su voz, para mover el morro al ritmo
    AudioClip clipEnv;
    int paso = 512;
    float fase, alza, sentido = 1f, golpe;      // alza: comprometida con la voz · golpe: la parte que aporta el sobre
    float giro, giroObj, sigGiro;               // de mirar a un lado y a otro

    /// <summary>Se engancha a los huesos del cuello y del pecho.</summary>
    public void Preparar(Transform raiz)
    {
        foreach (var t in GetComponentsInChildren<Transform>(true))
        {
            if (t.name == "Cuello") cuello = t;
            else if (t.name == "Pecho") pecho = t;
        }
        if (cuello)
        {
            rot0 = cuello.localRotation;
            // Both axes are stored in the neck's own space at start, so they follow the neck's
            // rest orientation.
            ejeLocal = Quaternion.Inverse(cuello.rotation) * raiz.right;
            ejeArriba = Quaternion.Inverse(cuello.rotation) * Vector3.up;
        }
        if (pecho) esc0 = pecho.localScale;
        // A random phase of 0–6 s keeps several dogs from breathing in step.
        fase = Random.value * 6f;
        sigGiro = Time.time + 6f;
    }

    /// <summary>
    /// El clip que está sonando ahora por esta boca (y cuánto pesa el bocado de esa clase de voz).
    /// </summary>
    public void Oir(AudioSource a, float cuanto = 1f)
    {
        voz = a; sentido = cuanto;
        if (!a || !a.clip) return;
        // Each block of 512 frames (512 × channels values) keeps its peak, divided by the clip's
        // peak to give 0..1. For example, 1 s of stereo at 44100 Hz is 88200 values, paso 1024, 87
        // entries.
        if (a.clip != clipEnv)   // el sobre del clip, una vez por clip, normalizado a su pico
        {
            clipEnv = a.clip; env = null;
            try
            {
                var clip = a.clip;
                var buf = new float[clip.samples * clip.channels];
                if (clip.GetData(buf, 0))
                {
                    paso = 512 * clip.channels;
                    env = new float[buf.Length / paso + 1];
                    // Starts at 0.0001 so a silent clip does not divide by zero.
                    float topeGlobal = 0.0001f;
                    for (int i = 0; i < buf.Length; i++)
                    {
                        float v = Mathf.Abs(buf[i]);
                        int b = i / paso; if (v > env[b]) env[b] = v;
                        if (v > topeGlobal) topeGlobal = v;
                    }
                    for (int i = 0; i < env.Length; i++) env[i] /= topeGlobal;
                }
            } catch (System.Exception) { env = null; }
        }
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        fase += dt;
        bool habla = voz && voz.isPlaying;
        float golpeVoz = 0f;
        if (habla)
            golpeVoz = env != null
                ? env[Mathf.Clamp((int)voz.timeSamples * (voz.clip ? voz.clip.channels : 1) / paso, 0, env.Length - 1)]
                : 0.5f + 0.5f * Mathf.Sin(Time.time * 18f);
        // Rises at 4.5 per second and falls at 0.7, so dropping from 1 to 0 takes about 1.4 s.
        alza = Mathf.MoveTowards(alza, habla ? sentido : 0f, dt * (habla ? 4.5f : 0.7f));   // baja más despacio
        // Follows the envelope signed by sentido, scaled by |sentido| × 1.5 and capped at 1.
        golpe = Mathf.Lerp(golpe, habla ? golpeVoz * Mathf.Sign(sentido) * Mathf.Min(1f, Mathf.Abs(sentido) * 1.5f) : 0f, dt * 22f);

        // Lo de mirar a un lado y a otro solo cuenta cuando está mudo: mientras habla, la cabeza vuelve al centro.
        if (Time.time > sigGiro) { sigGiro = Time.time + Random.Range(7f, 16f); giroObj = Random.Range(-9f, 9f); }
        giro = Mathf.Lerp(giro, habla ? 0f : giroObj, dt * 0.9f);

        // Respiración lenta, SIEMPRE.
        float res = Mathf.Sin(fase * 2f) * 0.5f + 0.5f;
        // Breathing adds up to 3% scale and the voice up to 3.5% more.
        if (pecho) pecho.localScale = esc0 * (1f + 0.030f * res + 0.035f * Mathf.Abs(golpe));
        // La cabeza: cabecea arriba/abajo y, en silencio, mira a los lados; primero el cabeceo y luego el giro.
        if (cuello)
            cuello.localRotation = rot0 * Quaternion.AngleAxis(-(alza * 10f + golpe * 8f) + (res - .5f) * 1.2f, ejeLocal)
                                        * Quaternion.AngleAxis(giro, ejeArriba);
    }
}
