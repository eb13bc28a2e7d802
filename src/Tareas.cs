using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

// Pequeñas tareas que se van apuntando, para que el jugador
// no se pierda: "mírate en el espejo", "coge el frasco"…
public class Tareas : MonoBehaviour
{
    /// <summary>
    /// Set on each Awake, so with more than one Tareas in the scene the last one to wake is the one
    /// others reach.
    /// </summary>
    public static Tareas I;
    public TMP_Text lista;
    public UnityEngine.UI.Image fondo;            // panel a sus espaldas
    float verHasta;                                // hasta cuándo se ve sola
    Color colorFondo;                              // el del panel, guardado aparte
    bool hayColor;
    float sigTecho;                                // próxima comprobación del techo
    bool techoAntes;                               // si había techo la última vez

    void Awake() { I = this; }

    void Update()
    {
        // Mantener la tecla de tareas deja la lista a la vista unos segundos.
        if (Teclas.Mantiene(Teclas.A.Tareas))
            verHasta = Mathf.Max(verHasta, Time.unscaledTime + 4f);

        // Y con dos OBLIGATORIAS o más a la vista no hay nada que ocultar:
        // se quedan a la vista todo el rato.
        // Solo cuentan las obligatorias: las opcionales están como extra y no
        // hacen falta para avanzar por la partida.
        int viendo = 0;
        // Only pending tasks that are not optional count; two or more of them keep the list on
        // screen indefinitely.
        foreach (var x in t)
            if (!x.hecha && !Oculta(x.es, x.en)) viendo++;
        // Las opcionales no hacen aparecer la lista sola: el techo no la
        // revuelve.
        if (Jugador.I != null && Jugador.I.camara && Time.unscaledTime > sigTecho)
        {
            // The ceiling raycast runs at most every 0.4 s of real time, not every frame.
            sigTecho = Time.unscaledTime + 0.4f;
            // A collider within 6 m straight above the camera counts as being indoors; triggers
            // are ignored, and only a change of this result extends the display.
            bool techo = Physics.Raycast(Jugador.I.camara.position, Vector3.up, 6f, ~0, QueryTriggerInteraction.Ignore);
            if (techo != techoAntes)
            {
                techoAntes = techo;
                // Al entrar o salir de un interior se queda a la vista unos
                // segundos más (6 s) antes de caer por su cuenta.
                if (viendo > 0) verHasta = Mathf.Max(verHasta, Time.unscaledTime + 6f);
            }
        }
        // Opción "lista siempre a la vista": sin verHasta, no cae nunca.
        bool mostrar = PlayerPrefs.GetInt("tareas_siempre", 1) == 1
            || Time.unscaledTime < verHasta || Prueba.Activa || viendo >= 2;
        // Leyendo una nota, examinando algo o acercando lo que se lleva,
        // la lista no se queda flotando encima.
        if (LectorNotas.Abierto || (Visor.I && Visor.I.Mirando) || Acercar.Activo) mostrar = false;
        // Fades in at 4 per second (0.25 s from hidden to full) and out at 0.9 per second (about
        // 1.1 s), or 5 per second while a note, the viewer or Acercar is up; unscaled time keeps
        // it fading while the game is paused.
        alfa = Mathf.MoveTowards(alfa, mostrar ? 1f : 0f, Time.unscaledDeltaTime * (mostrar ? 4f : (LectorNotas.Abierto || Acercar.Activo || (Visor.I && Visor.I.Mirando) ? 5f : 0.9f)));
        // Se apaga muy despacio, y deprisa mientras se lee una nota o se
        // examina algo.
        if (lista) lista.alpha = alfa;
        if (fondo)
        {
            // The panel's authored colour is captured once, so alpha scales that value;
            // multiplying the current colour each frame would push it towards zero and never back.
            if (!hayColor) { colorFondo = fondo.color; hayColor = true; }
            var c = colorFondo;
            c.a *= alfa;
            fondo.color = c;
        }
    }

    // --- Tareas opcionales: anotaciones sin prisa ----------------------------
    // El texto empieza por "Opcional" (ES) / "Optional" (EN): el jugador
    // decide cuándo va a por ello sin que le metan prisa.
    // No hacen aparecer la lista sola, ni hacer ese ruido al completarlas.
    public static bool Oculta(string es, string en) =>
        (es != null && es.StartsWith("Opcional")) || (en != null && en.StartsWith("Optional"));

    /// <summary>
    /// The Spanish text is the key that Hecha, Cambiar, QuitarYa and Quitar match on; the English
    /// text is only shown.
    /// </summary>
    List<(string es, string en, bool hecha)> t = new List<(string, string, bool)>();
    float alfa = 1;

    // La tarea obligatoria que toca ahora, ya en el idioma correcto.
    public string Pendiente
    {
        get
        {
            // Insertion order decides which pending task is "current"; null when none is left.
            foreach (var x in t)
                if (!x.hecha && !Oculta(x.es, x.en))
                    return Idioma.Ingles ? x.en : x.es;
            return null;
        }
    }

    public void Nueva(string es, string en)
    {
        t.Add((es, en, false));
        // Optional tasks skip the repaint, since Pintar also resets verHasta and would pop the
        // list up.
        if (!Oculta(es, en)) Pintar();
    }

    public void Hecha(string es)
    {
        bool estaba = false;
        // Every pending entry with this text is marked, not just the first; a second call finds
        // none pending and returns early.
        for (int i = 0; i < t.Count; i++)
            if (t[i].es == es && !t[i].hecha)
            {
                t[i] = (t[i].es, t[i].en, true);
                estaba = true;
            }
        if (!estaba) return;

        // Cada tarea obligatoria hecha avisa al punto de guardado.
        if (!es.StartsWith("Opcional")) PuntoGuardado.TareaHecha();

        // Las opcionales completadas se van sin ruido ni alboroto.
        if (es.StartsWith("Opcional"))
        {
            // Optional tasks are never listed, so they are dropped at once with no repaint, no
            // delay and no sound.
            t.RemoveAll(x => x.es == es && x.hecha);
            return;
        }

        // The repaint also keeps the list visible for 9 s, so the struck-through task is seen.
        Pintar();
        // Se va un rato ya hecha, tachada, y luego desaparece.
        StartCoroutine(Quitar(es));
        // Y que se note que se ha cumplido: un sonido.
        if (!sonido)
        {
            sonido = gameObject.AddComponent<AudioSource>();
            sonido.playOnAwake = false;
        }
        var clip = Resources.Load<AudioClip>("Sonidos/tarea_hecha");
        // Loaded on every completion; with neither clip present the task still completes silently.
        if (!clip) clip = Resources.Load<AudioClip>("Sonidos/papel");  // si no hay sonido propio
        if (clip) sonido.PlayOneShot(clip, 0.5f);
    }
    public AudioSource sonido;

    public void Limpiar()
    {
        t.Clear();
        SoloUltima = false;
        Pintar();
    }

    // Que la muestra enseñe una sola línea: la última pendiente.
    bool soloUltima;
    public bool SoloUltima
    {
        get { return soloUltima; }
        // A repaint only when the value really changes, because each repaint restarts the 9 s
        // display.
        set { if (soloUltima == value) return; soloUltima = value; Pintar(); }
    }

    // Encuentra la tarea por su texto viejo y la deja con el nuevo; si no
    // está, la añade como nueva.
    public void Cambiar(string esViejo, string es, string en)
    {
        for (int i = 0; i < t.Count; i++)
            if (t[i].es == esViejo && !t[i].hecha)
            {
                // Replacing in place keeps the task's position in the list and clears its done
                // flag; only the first pending match is changed.
                t[i] = (es, en, false);
                Pintar();
                return;
            }
        Nueva(es, en);
    }

    // Quita la tarea sin esperar, hecha o no.
    public void QuitarYa(string es)
    {
        // Removes every entry with this text, pending or done, including ones still waiting in
        // Quitar.
        t.RemoveAll(x => x.es == es);
        Pintar();
    }

    // Acceso directo a la lista de tareas.
    public List<(string es, string en, bool hecha)> Lista => t;

    IEnumerator Quitar(string es)
    {
        yield return new WaitForSeconds(2.5f);
        // Only done entries go, so a task re-added with the same text in the 2.5 s wait survives.
        t.RemoveAll(x => x.es == es && x.hecha);
        Pintar();
    }

    void Pintar()
    {
        var texto = new StringBuilder();
        int listas = 0;
        // "Solo última": baja a enseñar una sola, la última de las que quedan.
        int elegida = -1;
        // In single-line mode only the last pending mandatory task is kept; if there is none,
        // elegida stays -1 and nothing is listed.
        if (soloUltima)
            for (int i = t.Count - 1; i >= 0; i--)
                if (!t[i].hecha && !Oculta(t[i].es, t[i].en)) { elegida = i; break; }
        for (int i = 0; i < t.Count; i++)
        {
            // Las opcionales no se listan en el panel.
            var (es, en, hecha) = t[i];
            if (Oculta(es, en)) continue;
            // Done, struck-through entries are hidden too in this mode, since only elegida passes.
            if (soloUltima && i != elegida) continue;
            listas++;
            string txt = Idioma.Ingles ? en : es;
            texto.AppendLine(hecha ? "<color=#9fd39a>- <s>" + txt + "</s></color>" : "- " + txt);
        }
        lista.text = texto.ToString();
        verHasta = Time.unscaledTime + 9f;
        if (fondo)
        {
            fondo.enabled = listas > 0;
            // Width is at least 420, else text width plus 60; height is 24 plus 42 per line, e.g.
            // 3 lines give 150.
            fondo.rectTransform.sizeDelta = new Vector2(Mathf.Max(420f, lista.preferredWidth + 60f), 24 + 42 * listas);
        }
    }
}
