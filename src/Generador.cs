using UnityEngine;
using TMPro;

// Un generador que arranca a tirones de cuerda. Cada clic carga la barra, y
// si no tiras se vacía. Cuando la barra se llena, el motor arranca y suena.
public class Generador : Interactuable
{
    public UnityEngine.UI.Image barra;            // el fillAmount, de la barra de carga del canvas
    public UnityEngine.CanvasGroup grupoBarra;    // y el grupo que se ve solo al tirar
    public float porTiron = 0.16f;
    public float vaciado = 0.28f;                 // lo que se vacía por segundo si no tiras
    public TMP_Text ayuda;
    public AudioSource sonido;
    public AudioClip tiron, arranque, motor;      // el del motor suena en bucle tras el arranque

    bool tirando;
    float carga;

    public bool Funciona { get; private set; }
    static int tirandoN;   // cuántos generadores se están arrancando ahora mismo
    public static bool Tirando => tirandoN > 0;
    /// <summary>
    /// The static count changes only when the value actually changes, so setting the same value
    /// twice does not skew it.
    /// </summary>
    bool Tir { get => tirando; set { if (value != tirando) tirandoN += value ? 1 : -1; tirando = value; } }

    /// <summary>
    /// Sets it running without playing any sound.
    /// </summary>
    public void Encender() { Funciona = true; activo = false; }   // en marcha sin tirones
    // Lo apaga: deja de sonar y vuelve a poder usarse.
    public void Apagar()
    {
        Funciona = false;
        activo = true;
        if (sonido) { sonido.loop = false; sonido.Stop(); }
    }

    void Reset() { accionES = "Arrancar"; accionEN = "Start"; }

    public override void Usar()
    {
        if (Funciona || tirando) return;
        Tir = true;
        carga = 0;
        // El jugador se queda quieto mientras tira.
        if (Jugador.I) Jugador.I.Bloqueado = true;
        if (ayuda) ayuda.text = Idioma.Ingles ? "Click to pull the cord" : "Clic para tirar de la cuerda";
    }

    void Update()
    {
        // La barra se ve SOLO mientras tiras.
        if (grupoBarra) grupoBarra.alpha =
            Mathf.MoveTowards(grupoBarra.alpha, tirando ? 1f : 0f, Time.deltaTime * 6f);
        if (!tirando) return;
        var raton = UnityEngine.InputSystem.Mouse.current;
        var tec = UnityEngine.InputSystem.Keyboard.current;
        if ((raton != null && raton.leftButton.wasPressedThisFrame) || Teclas.Pulsa(Teclas.A.Usar) || Prueba.P("clic"))
        {
            carga += porTiron;
            if (sonido && tiron) { sonido.pitch = Random.Range(0.9f, 1.1f); sonido.PlayOneShot(tiron); }
        }
        // The drain runs every frame. With the defaults, two pulls a second add 0.32 and drain
        // 0.28, a net gain of only 0.04 per second.
        carga = Mathf.Max(0, carga - vaciado * Time.deltaTime);
        if (barra) barra.fillAmount = carga;
        // Escape cancels the start and frees the player. The charge is reset on the next Usar.
        if (tec != null && tec.escapeKey.wasPressedThisFrame) { Tir = false; if (Jugador.I) Jugador.I.Bloqueado = false; return; }
        if (carga >= 1f)
        {
            Tir = false;
            Funciona = true;
            activo = false;
            if (Jugador.I) Jugador.I.Bloqueado = false;
            if (sonido)
            {
                sonido.pitch = 1f;
                if (arranque) sonido.PlayOneShot(arranque);
                // The engine loop starts at 80 percent of the starter clip's length, so the two
                // overlap at the end.
                if (motor) { sonido.clip = motor; sonido.loop = true; sonido.PlayDelayed(arranque ? arranque.length * 0.8f : 0f); }
            }
            base.Usar();
        }
    }
}
