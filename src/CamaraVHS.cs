using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// La cámara de vídeo del jugador. Con la tecla de cámara se levanta
/// ante el ojo: el material del visor enciende el grano, el «rec» y la
/// vista nocturna, y la rueda del ratón hace zoom. Mientras está levantada
/// y se está registrando, guarda cada 50 ms dónde miraba la cámara
/// (posición, giro y campo de visión). En la mano, el modelo se mece al andar.
/// </summary>
public class CamaraVHS : MonoBehaviour
{
    public static CamaraVHS I;
    public bool tiene;                       // el jugador ya la lleva
    public bool libre;                       // se puede levantar con la tecla
    public bool bloqueada;                   // no se puede levantar
    public bool Levantada { get; private set; }
    public readonly List<Vector3> posiciones = new List<Vector3>();
    public readonly List<Quaternion> giros = new List<Quaternion>();
    public readonly List<float> fovs = new List<float>();
    public Material vhs;                     // _Grabando y _Nocturna del visor

    void Awake() { I = this; }
    void OnDisable()
    {
        if (vhs) { vhs.SetFloat("_Grabando", 0f); vhs.SetFloat("_Nocturna", 0f); }
    }
    public GameObject modelo;                 // el modelo de la cámara en la mano
    public float nocturna;                    // vista nocturna del visor al levantarla
    Camera Cam()
    {
        if (!cam && Jugador.I) cam = Jugador.I.camara.GetComponent<Camera>();
        return cam;
    }

    public const float PASO = 0.05f;          // un fotograma cada 50 ms, como una grabación a 20 fps
    float reloj, mezcla, zoom;
    Camera cam;
    Coroutine anim;

    void Update()
    {
        var k = Keyboard.current;
        var j = Jugador.I;
        if (libre && tiene && !bloqueada && k != null && Teclas.Pulsa(Teclas.A.Camara) && j && !j.Bloqueado) Poner(!Levantada);
        var c = Cam();
        if (Levantada && c)
        {
            var m = Mouse.current;
            if (m != null) zoom = Mathf.Clamp01(zoom + m.scroll.ReadValue().y * 0.0012f);
            // A negative fovBase means the base FOV is unset. It is read on the first raised frame
            // so that zoom and lowering have a value to return to.
            if (fovBase < 0f) fovBase = c.fieldOfView;
            // Zoom from 0 to 1 sets the target between the base FOV and 35% of it. With a base of
            // 60, full zoom aims for 21. The FOV eases toward the target at a rate of 6 per
            // second.
            c.fieldOfView = Mathf.Lerp(c.fieldOfView, Mathf.Lerp(fovBase, fovBase * 0.35f, zoom), Time.deltaTime * 6f);
            if (registrando)
            {
                reloj += Time.deltaTime;
                // The loop catches up on long frames. A 0.12 s frame adds two samples and leaves
                // 0.02 s in reloj. The three lists always grow together, so index i in each one is
                // the same sample.
                while (reloj >= PASO)
                {
                    reloj -= PASO;
                    posiciones.Add(c.transform.position);
                    giros.Add(c.transform.rotation);
                    fovs.Add(c.fieldOfView);
                }
            }
        }
        if (vhs)
        {
            vhs.SetFloat("_Grabando", mezcla);
            // While lowered, night vision follows the tape frame as long as the effect blend is
            // above zero, for example during playback or the fade after lowering.
            vhs.SetFloat("_Nocturna", Levantada ? nocturna : (mezcla > 0f ? noctCinta : 0f));
        }
    }

    /// <summary>
    /// Each sample stands for 50 ms, so 200 samples are 10 s.
    /// </summary>
    public float SegundosGrabados { get { return posiciones.Count * PASO; } }
    public void Borrar()
    {
        // Clearing reloj makes the next recording start from zero instead of from leftover time.
        posiciones.Clear(); giros.Clear(); fovs.Clear(); reloj = 0f;
    }
    public bool registrando;      // solo entonces se guardan fotogramas

    // posiciones locales del modelo: en la mano, ante el ojo y fuera de vista
    static readonly Vector3 POS_MANO  = new Vector3(0.24f, -0.25f, 0.42f);
    static readonly Vector3 POS_OJO   = new Vector3(0.02f, -0.06f, 0.20f);
    static readonly Vector3 POS_FUERA = new Vector3(0.30f, -0.60f, 0.40f);
    static readonly Vector3 ROT_MANO  = new Vector3(4f, -14f, 3f);
    static readonly Vector3 ROT_FUERA = new Vector3(40f, -25f, 0f);

    public bool enMano;
    bool animando;
    Vector3 ultimaPos;
    float paso;

    // Saca la cámara a la mano o la guarda. Duración: 0.35 s, con arranque y frenada suaves.
    public void EnMano(bool si)
    {
        var c = Cam();
        // With no model or camera, only the flag changes and nothing animates.
        if (!modelo || !c) { enMano = si; return; }
        if (si == enMano) return;
        enMano = si;
        if (anim != null) StopCoroutine(anim);
        anim = StartCoroutine(Mover(si ? POS_FUERA : POS_MANO, si ? POS_MANO : POS_FUERA,
                                    si ? ROT_FUERA : ROT_MANO, si ? ROT_MANO : ROT_FUERA,
                                    0.35f, si));
    }

    System.Collections.IEnumerator Mover(Vector3 p0, Vector3 p1, Vector3 r0, Vector3 r1,
                                         float dur, bool queda)
    {
        var c = Cam();
        animando = true;
        modelo.SetActive(true);
        modelo.transform.SetParent(c.transform, false);
        // t rarely lands exactly on 1, so the final pose is set after the loop.
        for (float t = 0f; t < 1f; t += Time.deltaTime / dur)
        {
            float u = Mathf.SmoothStep(0f, 1f, t);
            modelo.transform.localPosition = Vector3.Lerp(p0, p1, u);
            modelo.transform.localRotation = Quaternion.Euler(Vector3.Lerp(r0, r1, u));
            yield return null;
        }
        modelo.transform.localPosition = p1;
        modelo.transform.localRotation = Quaternion.Euler(r1);
        modelo.SetActive(queda);
        animando = false;
    }

    // «La mano se mueve.» Al caminar, la cámara oscila sola con el paso:
    // cada paso baja un poco y a un lado. Al estar quieto, una respiración leve.
    void LateUpdate()
    {
        if (!enMano || Levantada || animando || !modelo
            || !modelo.activeSelf || !Jugador.I) return;
        var pj = Jugador.I.transform.position;
        // Speed comes from how far the player moved. The lower limit on deltaTime avoids dividing
        // by zero on a zero-length frame.
        float vel = (pj - ultimaPos).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
        ultimaPos = pj;
        paso += Time.deltaTime * Mathf.Clamp(vel, 0f, 6f) * 1.6f;
        // The sway reaches full strength at 3 units per second.
        float w = Mathf.Clamp01(vel / 3f);
        Vector3 vaiven = new Vector3(Mathf.Cos(paso) * 0.012f, -Mathf.Abs(Mathf.Sin(paso)) * 0.014f, 0f) * w
                       + new Vector3(0f, Mathf.Sin(Time.time * 1.3f) * 0.003f, 0f);
        modelo.transform.localPosition = Vector3.Lerp(modelo.transform.localPosition,
            POS_MANO + vaiven, Time.deltaTime * 12f);
        modelo.transform.localRotation = Quaternion.Slerp(modelo.transform.localRotation,
            Quaternion.Euler(ROT_MANO + new Vector3(vaiven.y * 200f, vaiven.x * 150f, 0f)),
            Time.deltaTime * 10f);
    }

    float fovBase = -1f;
    float noctCinta;            // noche del fotograma que se ve ahora
    public void EfectoCinta(float m, float noct)
    {
        mezcla = m; noctCinta = noct;
        if (vhs) { vhs.SetFloat("_Grabando", m); vhs.SetFloat("_Nocturna", noct); }
    }

    public void Poner(bool arriba)
    {
        if (arriba == Levantada) return;
        // Stopping the running animation keeps two coroutines from moving the model at once.
        if (anim != null) StopCoroutine(anim);
        anim = StartCoroutine(arriba ? Subir() : Bajar());
    }

    System.Collections.IEnumerator Subir()
    {
        // The flag is set before any yield, so Update and LateUpdate see the new state on the same
        // frame.
        Levantada = true;
        var c = Cam();
        if (!c) yield break;
        var on = Resources.Load<AudioClip>("Sonidos/camara_on");
        if (on) AudioSource.PlayClipAtPoint(on, c.transform.position, 0.6f);
        if (modelo) yield return Mover(enMano ? POS_MANO : POS_FUERA, POS_OJO,
                                       enMano ? ROT_MANO : ROT_FUERA, Vector3.zero, 0.4f, false);
        // Tape mode starts only after the model has reached the eye, or at once if there is no
        // model.
        Cinta.Modo = 1;
        for (float k = 0f; k < 1f; k += Time.deltaTime / 0.25f) { mezcla = k; yield return null; }
        mezcla = 1f;
    }

    System.Collections.IEnumerator Bajar()
    {
        Levantada = false;
        Cinta.Modo = 0;
        var c = Cam();
        for (float k = 1f; k > 0f; k -= Time.deltaTime / 0.2f) { mezcla = k; yield return null; }
        mezcla = 0f; zoom = 0f;
        // Restoring the FOV and unsetting fovBase makes the next raise read the base again.
        if (c && fovBase > 0f) { c.fieldOfView = fovBase; fovBase = -1f; }
        if (modelo && c) yield return Mover(POS_OJO, enMano ? POS_MANO : POS_FUERA,
                                            Vector3.zero, enMano ? ROT_MANO : ROT_FUERA,
                                            0.35f, enMano);
    }
}
