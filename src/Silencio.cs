using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// El minijuego de aguantar la respiración. Mientras se respira el ruido sube
/// poco a poco (y también con el micrófono, si está activado). Aguantando la
/// respiración el ruido baja, pero el aire se gasta; al acabarse, se da una
/// bocanada que delata.
/// </summary>
public class Silencio : MonoBehaviour
{
    public static Silencio I;
    public bool Activo { get; private set; }
    public float Ruido { get; private set; }
    /// <summary>Aire que queda, de 0 (ahogado) a 1.</summary>
    public float Aire { get; private set; } = 1f;
    /// <summary>Sube el ruido.</summary>
    public void Sumar(float r) => Ruido = Mathf.Clamp01(Ruido + r);
    /// <summary>Muestra la barra de espera («AGUANTA») durante un momento; hay
    /// que volver a ponerla para que siga a la vista.</summary>
    public float Espera { set { espera = value; esperaHasta = Time.time + 0.4f; if (!hud) Hud(); } }

    /// <summary>
    /// An espera below 0 means no wait bar.
    /// </summary>
    float espera = -1, esperaHasta, jadeoHasta, micNivel, aguantado;
    AudioSource resp, latido, golpe;
    TMP_Text hud;
    AudioClip mic;
    string micNombre;
    readonly float[] muestras = new float[512];

    /// <summary>Opcional: el micrófono. Lo que se oye por encima de un umbral
    /// sube el ruido.</summary>
    public static bool UsarMicro
    {
        get => PlayerPrefs.GetInt("micro", 0) == 1;
        set { PlayerPrefs.SetInt("micro", value ? 1 : 0); PlayerPrefs.Save(); }
    }

    void Awake() { I = this; }

    AudioSource Fuente(string clip, bool bucle)
    {
        var s = gameObject.AddComponent<AudioSource>();
        s.clip = Resources.Load<AudioClip>("Sonidos/" + clip);
        // Sources are 2D and start silent. Update fades them in.
        s.loop = bucle; s.playOnAwake = false; s.spatialBlend = 0; s.volume = 0;
        return s;
    }

    public void Empezar()
    {
        // The sources are made once and reused on every Empezar.
        if (!resp)
        {
            resp = Fuente("respiracion", true);
            latido = Fuente("latido", true);
            golpe = Fuente("jadeo", false);
        }
        Hud();
        Activo = true; Ruido = 0; Aire = 1f; jadeoHasta = 0; aguantado = 0; EnPausa = false;
        if (resp.clip) resp.Play();
        if (latido.clip) latido.Play();
        if (hud) hud.gameObject.SetActive(true);

        if (UsarMicro && Microphone.devices.Length > 0)
        {
            micNombre = Microphone.devices[0];
            // A looping one-second buffer at 16 kHz holds 16000 samples.
            mic = Microphone.Start(micNombre, true, 1, 16000);
        }
    }

    /// <summary>En pausa el minijuego no corre, la barra se oculta y la
    /// respiración se queda a media voz.</summary>
    public bool EnPausa { get; set; }

    void Hud()
    {
        if (!hud && Narrador.I)
        {
            hud = Instantiate(Narrador.I.subtitulo.gameObject, Narrador.I.subtitulo.transform.parent).GetComponent<TMP_Text>();
            hud.name = "Silencio_hud";
            var rt = hud.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0); rt.pivot = new Vector2(0.5f, 0);
            rt.anchoredPosition = new Vector2(0, 40); rt.sizeDelta = new Vector2(900, 150);
            hud.alignment = TextAlignmentOptions.Bottom;
            hud.fontSize = Narrador.I.subtitulo.fontSize * 0.8f;
        }
    }

    public void Parar()
    {
        Activo = false; EnPausa = false;
        if (resp) resp.Stop();
        if (latido) latido.Stop();
        if (hud) hud.gameObject.SetActive(false);
        if (mic) { Microphone.End(micNombre); mic = null; }
    }

    static string Barra(float v, int n = 20)
    {
        // With v 0.5 and n 20, 10 bars are filled and 10 are dimmed.
        int k = Mathf.Clamp(Mathf.RoundToInt(v * n), 0, n);
        return "<mspace=0.55em>[" + new string('|', k) + "<alpha=#30>" + new string('|', n - k) + "<alpha=#FF>]</mspace>";
    }

    void Update()
    {
        bool esperando = espera >= 0 && Time.time < esperaHasta;
        bool en = Idioma.Ingles;
        string wait = esperando
            ? $"\n<alpha=#CC>" + (en ? "HOLD ON" : "AGUANTA") + "  " + Barra(espera) + "<alpha=#FF>" : "";
        if (hud)
            hud.gameObject.SetActive((Activo || esperando) && !EnPausa);
        // While the minigame is inactive, only the wait bar is drawn.
        if (!Activo && esperando && hud && !EnPausa) hud.text = wait.TrimStart('\n');

        if (Activo && !EnPausa && !Menu.Pausado)
        {
            // The loops start again if anything stopped them while running.
            if (resp && resp.clip && !resp.isPlaying) resp.Play();
            if (latido && latido.clip && !latido.isPlaying) latido.Play();
        }
        if (!Activo || Menu.Pausado || EnPausa)
        {
            // In pause, breathing fades toward 0.35 at one unit per second.
            if (resp && EnPausa) resp.volume = Mathf.MoveTowards(resp.volume, 0.35f, Time.deltaTime);
            return;
        }
        float dt = Time.deltaTime;
        var m = Mouse.current;
        // Holding needs air left and no gasp in progress.
        bool aguantando = (m != null && m.rightButton.isPressed || Teclas.Mantiene(Teclas.A.Respirar) || Prueba.M("aire")) && Aire > 0 && Time.time > jadeoHasta;

        // Aire: se gasta mientras se aguanta
        if (aguantando)
        {
            // Full air lasts 7 s of holding. An empty tank refills in 4 s of breathing.
            Aire = Mathf.Max(0, Aire - dt / 7f);
            aguantado += dt;
            Ruido = Mathf.Max(0, Ruido - dt * 0.08f);
            // At zero air there is a gasp and +0.45 noise. For 1.6 s holding is blocked and noise
            // rises at 0.12/s.
            if (Aire <= 0) // se ahoga: da una bocanada que delata
            {
                if (golpe && golpe.clip) { golpe.volume = 1; golpe.Play(); }
                Ruido = Mathf.Min(1, Ruido + 0.45f);
                jadeoHasta = Time.time + 1.6f;
            }
        }
        else
        {
            Aire = Mathf.Min(1, Aire + dt / 4f);
            // Breathing normally, noise goes from 0 to 1 in about 29 s.
            Ruido = Mathf.Min(1, Ruido + dt * (Time.time < jadeoHasta ? 0.12f : 0.035f));
        }

        // Sonido: respiración / latidos
        if (resp) resp.volume = Mathf.MoveTowards(resp.volume, aguantando ? 0 : 0.55f, dt * 3f);
        if (latido) { latido.volume = Mathf.MoveTowards(latido.volume, aguantando ? 0.7f : 0.25f + Ruido * 0.4f, dt * 2f); latido.pitch = 1 + Ruido * 0.35f; }
        // Del micrófono solo cuenta lo que pasa de un umbral.
        micNivel = 0;
        if (mic)
        {
            // This reads the last 512 samples before the write head, wrapping across the end of
            // the buffer. A position of 100 gives 100 - 512 + 16000 = 15588.
            int pos = Microphone.GetPosition(micNombre) - muestras.Length;
            if (pos < 0) pos += mic.samples;
            mic.GetData(muestras, pos);
            float suma = 0; foreach (float x in muestras) suma += x * x;
            // The level is the RMS of the samples.
            micNivel = Mathf.Sqrt(suma / muestras.Length);
            // An RMS of 0.13 adds 0.1 × 14 = 1.4 noise per second.
            if (micNivel > 0.03f) Ruido = Mathf.Min(1, Ruido + (micNivel - 0.03f) * dt * 14f);
        }

        if (hud)
        {
            bool ena = Idioma.Ingles;
            // Noise above 0.45 turns orange, and above 0.75 red.
            string c = Ruido > 0.75f ? "#ff4a3a" : Ruido > 0.45f ? "#ffb04a" : "#ffffff";
            // The hint shows until 1.5 s of holding in this run.
            hud.text = "<color=" + c + ">" + (ena ? "NOISE" : "RUIDO") + "  " + Barra(Ruido) + "</color>\n"
                     + (ena ? "BREATH" : "AIRE") + "   " + Barra(Aire) + "\n"
                     + (aguantado < 1.5f ? $"<size=70%><alpha=#AA>" + (ena ? "Hold RIGHT CLICK or SPACE to hold your breath" : "Mantén CLIC DERECHO o ESPACIO para aguantar la respiración") + (mic ? ena ? "   ·   MIC ON" : "   ·   MICRÓFONO ACTIVADO" : "") + "</size>" : (mic ? $"<size=70%><alpha=#AA>" + (ena ? "MIC ON" : "MICRÓFONO ACTIVADO") + "</size>" : "")) + wait;
        }
    }
}
