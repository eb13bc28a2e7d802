/*
 * Fades two looping night beds, crickets and draughts through gaps, toward target volumes each
 * frame, and now and then spawns a one-shot house creak near the camera. The targets depend on
 * whether Guion's luna is enabled, a near-black fade, the menu, rain intensity, camera height and
 * whether the player is inside. Both loops start silent and only ever move gradually.
 */
using UnityEngine;

public class AmbienteNoche : MonoBehaviour
{
    public Guion guion;              // la casa: manda si la luna está puesta
    AudioSource grillos, rendijas;   // bucles de ambiente de noche
    float sigCrujido;
    AudioClip cruje;

    AudioSource Bucle(string n)
    {
        var a = gameObject.AddComponent<AudioSource>();
        a.clip = Resources.Load<AudioClip>("Sonidos/" + n);
        a.loop = true; a.spatialBlend = 0f; a.volume = 0f; // se fundirán, no arrancan de golpe
        a.playOnAwake = false;
        a.priority = 200;                                  // baja prioridad: ceden ante otros sonidos
        // Starting at a random point in the first 90% of the clip keeps the loop from always
        // opening at its head; without a clip the source is returned unplayed.
        if (a.clip) { a.time = Random.Range(0f, a.clip.length * 0.9f); a.Play(); }
        return a;
    }

    void Start()
    {
        grillos = Bucle("grillos");
        rendijas = Bucle("viento_rendijas");
        cruje = Resources.Load<AudioClip>("Sonidos/casa_cruje");
        sigCrujido = Time.time + Random.Range(120f, 240f);
    }

    void Update()
    {
        if (!guion) return;
        bool dia = guion.luna && guion.luna.enabled; // la noche está puesta
        bool telocada = Fundido.I && Fundido.I.negro && Fundido.I.negro.alpha > 0.9f && !Menu.EnMenu;

        bool silencio = SonidoAmbiente.Mudo | telocada | !dia;
        float fueraTecho = Lluvia.I ? Lluvia.I.Intensidad : 0f;
        Camera cam = Camera.main;
        bool senalar = cam && cam.transform.position.y < -0.6f;
        bool dentro = !Menu.EnMenu && Jugador.I && guion.EstaDentro();

        float objetivoG = silencio ? 0f
            : (Menu.EnMenu ? 0.10f : dentro ? 0.03f : 0.15f) * Mathf.Clamp01(1f - fueraTecho * 1.6f);
        // Draughts sound only inside with the camera above y −0.6; full rain raises them from 0.06
        // to 0.13.
        float objetivoR = (silencio | !dentro | senalar) ? 0f : 0.06f + 0.07f * fueraTecho;
        grillos.volume = Mathf.MoveTowards(grillos.volume, objetivoG, Time.deltaTime * 0.12f); // lluvia fuerte los tapa un poco
        // At 0.08 per second, rising from silence to 0.13 takes about 1.6 s.
        rendijas.volume = Mathf.MoveTowards(rendijas.volume, objetivoR, Time.deltaTime * 0.08f);

        if (cruje && Time.time > sigCrujido)
        {
            // Rescheduled even when the conditions below skip this creak, so a skipped creak costs
            // a whole interval.
            sigCrujido = Time.time + Random.Range(180f, 360f); // pocos y dispersos
            if (!silencio && dentro && !senalar && cam && Raros.Permiso("casa_cruje", 1))
            {
                Vector3 dir = Random.onUnitSphere;
                dir.y = 0f;
                var go = new GameObject("Amb_casa_cruje");
                // Placed 3 to 5 m away on the horizontal plane, lifted 1.6 m above the camera.
                go.transform.position = cam.transform.position + dir.normalized * Random.Range(3f, 5f) + Vector3.up * 1.6f;
                var a = go.AddComponent<AudioSource>();
                a.clip = cruje;
                a.volume = Random.Range(0.3f, 0.5f);
                a.pitch = Random.Range(0.85f, 1.05f);
                a.spatialBlend = 1f;
                a.minDistance = 2f;
                a.maxDistance = 22f;
                a.Play();
                Destroy(go, cruje.length / a.pitch + 0.3f);
            }
        }
    }
}
