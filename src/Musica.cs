using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Música ambiental del juego:
// • un tema de fondo a petición, con un fundido suave al cambiar;
// • un latido de tensión que sube con el nivel pedido y se apaga solo al bajar a cero.
// Vive en su propio objeto de audio que sobrevive a los cambios de escena.
public class Musica : MonoBehaviour
{
    private static Musica I;
    /// <summary>
    /// Clears the instance at startup so a stale one is not reused when the editor skips reloading
    /// the domain.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reiniciar() { I = null; }

    private AudioSource tema, tens;
    private string pedido, sonando;
    private float volTema, objTens, gTema, gTens;

    // Volumen propio de la música (PlayerPrefs "vol_musica").
    public static float Vol => PlayerPrefs.GetFloat("vol_musica", 0.8f);

    /// <summary>
    /// Created on first use. Both sources loop, are 2D and start silent, and only Update sets their
    /// volume.
    /// </summary>
    private static Musica Yo()
    {
        if (I) return I;
        GameObject go = new GameObject("Musica");
        DontDestroyOnLoad(go);
        I = go.AddComponent<Musica>();
        I.tema = go.AddComponent<AudioSource>();
        I.tens = go.AddComponent<AudioSource>();
        foreach (AudioSource a in new[] { I.tema, I.tens })
        {
            a.playOnAwake = false; a.spatialBlend = 0f; a.loop = true; a.volume = 0f;
            a.priority = 10;                 // suena por encima de efectos y foco
            a.ignoreListenerVolume = true;   // el volumen del oyente no la amortigua
        }
        SceneManager.sceneLoaded += I.AlCargar;
        return I;
    }

    // Pide el tema de fondo: sólo se cambia el pedido y Update hace el fundido al nuevo clip.
    // «enBucle»: false para piezas cortas que suenan una sola vez.
    public static void Tema(string nombre, float vol = 0.6f, bool enBucle = true)
    {
        Musica m = Yo();
        m.pedido = nombre;
        m.volTema = vol;
        m.bucle = enBucle;
        // Update swaps clips only when the name changes, so a repeat request for the current theme
        // applies the loop flag here.
        if (m.sonando == nombre) m.tema.loop = enBucle;
    }
    /// <summary>
    /// A level of 0.5 gives 0.22 + 0.3 = 0.52 and 1 gives 0.82. At or below 0.01 the target is
    /// zero, so the heartbeat fades and stops.
    /// </summary>
    public static void Tension(float nivel)       // 0…1
        => Yo().objTens = nivel <= 0.01f ? 0f : Mathf.Clamp01(0.22f + nivel * 0.6f);

    private void AlCargar(Scene s, LoadSceneMode m)
    {
        objTens = 0f;                        // la tensión se apaga al cambiar de escena
    }

    void OnDestroy() { SceneManager.sceneLoaded -= AlCargar; }

    bool bucle = true;                       // ¿repite el tema? (false si es una pieza corta)
    // El volumen sale de los ajustes propios del juego (música × general), no del oyente.
    void Update()
    {
        // The cap keeps one long frame from jumping a fade.
        float dt = Mathf.Min(0.05f, Time.unscaledDeltaTime);   // se apaga también con el juego parado
        {
        float vMus = Vol * PlayerPrefs.GetFloat("volumen", 0.9f);
        if (sonando != pedido)                               // cambio de tema: menos lento que la tensión
        {
            // Fading out at 0.9 per second, a volume of 0.6 is gone in about 0.67 s. Fading back
            // in at 0.25 per second takes 2.4 s.
            gTema = Mathf.MoveTowards(gTema, 0f, dt * 0.9f);
            // The swap waits for silence, or happens at once if the old clip has already ended, as
            // a one-shot piece does.
            if (gTema <= 0.001f || !tema.isPlaying)
            {
                tema.Stop();
                sonando = pedido;
                AudioClip c = string.IsNullOrEmpty(pedido) ? null
                           : Resources.Load<AudioClip>("Musica/" + pedido);
                tema.clip = c; tema.loop = bucle; gTema = 0f;
                if (c) { tema.volume = 0f; tema.Play(); }
            }
        }
        else if (tema.clip) gTema = Mathf.MoveTowards(gTema, volTema, dt * 0.25f);   // fundido largo al entrar
        tema.volume = Mathf.Clamp01(gTema * vMus);

        float objetivo = (SonidoAmbiente.Mudo || Menu.EnMenu) ? 0f : objTens;   // sin jugador ni en el menú
        if (objetivo > 0.001f && !tens.isPlaying)
        {
            if (!tens.clip) tens.clip = Resources.Load<AudioClip>("Musica/musica_tension");
            if (tens.clip)
            {
                // Starts at a random point in the first 80% of the clip so each rise does not
                // begin the same way.
                tens.time = Random.Range(0f, tens.clip.length * 0.8f);
                tens.Play();
            }
        }
        // Rises at 0.12 per second and falls at 0.45. Reaching 0.52 takes about 4.3 s, and
        // dropping from it about 1.2 s.
        gTens = Mathf.MoveTowards(gTens, objetivo, dt * (objetivo < gTens ? 0.45f : 0.12f));
        tens.volume = Mathf.Clamp01(gTens * vMus);
        // Stops only once both the volume and the target are silent, so a fade-out is never cut
        // short.
        if (tens.isPlaying && gTens <= 0.001f && objetivo <= 0.001f) tens.Stop();
        }
    }
}
