using UnityEngine;
using UnityEngine.InputSystem;

/// Controles: ratón mira · teclas configurables movimiento.
[RequireComponent(typeof(CharacterController))]
public class Jugador : MonoBehaviour
{
    public static Jugador I;
    public static float InvY = 1f;               // invertir vertical de la mirada
    public static bool Balanceo = true;          // balanceo al caminar
    /// <summary>
    /// -1 means not read yet. PonerFov does nothing until Update has read the initial value.
    /// </summary>
    float fovBase = -1f;                         // FOV leído de las preferencias la primera vez
    public static float FovDefecto = 60f;       // FOV de fábrica de la cámara
    public float velAndar = 1.9f, velCorrer = 3.6f;
    public float sensibilidad = 0.09f;
    public float gravedad = -12f;
    public float alturaOjos = 1.62f;
    public float balanceo = 0.035f;
    public Transform camara;
    public AudioSource pasos;
    public AudioClip[] sonidosPasos;
    public AudioClip[] sonidosPasosFuera;        // pasos a la intemperie (opcional). Si se quedan vacíos, usa los de dentro.

    public bool Bloqueado {
        get;
        set;
    }

    public bool SoloMirar {
        get;
        set;
    }             // el protagonista está tumbado o escondido: mirar sí, caminar no
    float yawSentado, yawBase;

    public bool Sentado {
        get;
        private set;
    }
    /// <summary>
    /// The yaw offset is measured from the current heading, so while seated the view can turn up to
    /// 75° either way from where the player sat down.
    /// </summary>
    public void Sentar(bool on, float pitchInicial = 0f)
    {
        Sentado = on;
        yawSentado = 0f;
        yawBase = transform.eulerAngles.y;
        pitch = pitchInicial;
        if (on && camara) camara.localRotation = Quaternion.Euler(pitch, 0, 0);
    }
    public bool Corriendo {
        get;
        private set;
    }

    /// Cambia el campo de visión base (entre 45 y 100), una vez leído el inicial.
    public void PonerFov(float f) {
        // Ignored before the first read; the value is clamped to 45–100.
        if (fovBase > 0f) fovBase = Mathf.Clamp(f, 45, 100);
    }

    // Agacharse: manteniendo la tecla o fijo; cambiable en el menú.
    public bool Agachado {
        get;
        private set;
    }                                   // agachado ahora mismo
    public float Ruido { get; private set; }                     // 0 quieto · 1 corriendo
    bool agachadoFijo;
    float agacha;
    /// <summary>
    /// Heights in metres. BAJA_OJOS is how far the eyes drop at full crouch: 1.62 − 0.68 = 0.94 m.
    /// </summary>
    const float ALTO = 1.75f, ALTO_AGACHADO = 1.05f, BAJA_OJOS = 0.68f;
    float mirarX, mirarY;                             // mirada suave mientras se sigue un foco

    /// Punto hacia el que se dirige la mirada; mientras lo haya, la vista lo sigue.
    public Transform Foco { get; set; }

    CharacterController cc;
    float pitch, velY, fase;
    float ampSuave;

    void Awake() {
        I = this;
        cc = GetComponent<CharacterController>();
        // Cilindro vertical de 1,75 m con paso suficiente para subir los peldaños de la escalera.
        cc.height = ALTO;
        cc.radius = 0.28f;
        // The centre is half the height so the capsule base stays at the transform origin. It is
        // kept in step whenever the height changes.
        cc.center = new Vector3(0f, ALTO * 0.5f, 0f);
        cc.stepOffset = 0.32f;
        cc.slopeLimit = 50f;
    }
    /// <summary>
    /// The cursor is locked and hidden each time this component is enabled.
    /// </summary>
    void OnEnable()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// Endereza la vista sin tocar el rumbo: al bajarse de la cama, del sillón o del taburete.
    public void NivelarVista()
    {
        pitch = 0f;
        if (camara) camara.localRotation = Quaternion.identity;
    }

    /// Gira el cuerpo y la cámara hacia un punto (lo usa el guion al sentarte o tumbarte).
    public void MirarHacia(Vector3 punto)
    {
        Vector3 dir = punto - camara.position;
        Vector3 flat = dir; flat.y = 0;
        if (flat.sqrMagnitude > 0.001f) transform.rotation = Quaternion.LookRotation(flat, Vector3.up);
        // Negative because a positive rotation about X tilts the camera down in Unity.
        pitch = -Mathf.Atan2(dir.y, flat.magnitude) * Mathf.Rad2Deg;
        camara.localRotation = Quaternion.Euler(pitch, 0, 0);
    }

    void Update()
    {
        var cam = camara ? camara.GetComponent<Camera>() : null;
        // First frame with a camera: record its factory FOV, then apply the saved preference,
        // clamped to 45–100.
        if (cam && fovBase < 0) {
            FovDefecto = cam.fieldOfView;
            fovBase = Mathf.Clamp(PlayerPrefs.GetFloat("fov", cam.fieldOfView), 45, 100); cam.fieldOfView = fovBase;
        }

        if (Foco && !Menu.Pausado)
        {
            Corriendo = false;
            var mm = Mouse.current;
            if (mm != null && !Bloqueado)
            {
                // While a focus is held, the mouse only nudges the view by ±7° of yaw and ±5° of
                // pitch at quarter sensitivity. The nudge drifts back to centre.
                Vector2 d = mm.delta.ReadValue() * sensibilidad * 0.25f;
                mirarX = Mathf.Clamp(mirarX + d.x, -7f, 7f);
                mirarY = Mathf.Clamp(mirarY - d.y * InvY, -5f, 5f);
            }
            mirarX = Mathf.Lerp(mirarX, 0, Time.deltaTime * 0.8f);
            mirarY = Mathf.Lerp(mirarY, 0, Time.deltaTime * 0.8f);

            Vector3 dir = Foco.position - camara.position;
            Vector3 flat = dir; flat.y = 0;
            if (flat.sqrMagnitude > 0.001f)
            {
                Quaternion giro = Quaternion.LookRotation(flat, Vector3.up) * Quaternion.Euler(0, mirarX, 0);
                transform.rotation = Quaternion.Slerp(transform.rotation, giro, Time.deltaTime * 4f);
                float objetivo = -Mathf.Atan2(dir.y, flat.magnitude) * Mathf.Rad2Deg + mirarY;
                pitch = Mathf.Lerp(pitch, objetivo, Time.deltaTime * 4f);
                camara.localRotation = Quaternion.Euler(pitch, 0, 0);
            }
            // The FOV narrows to 86% of the base while following a focus. Example: 60 becomes
            // 51.6. It is left alone while CamaraVHS.I.Levantada is true.
            if (cam && (!CamaraVHS.I || !CamaraVHS.I.Levantada))
                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, fovBase * 0.86f, Time.deltaTime * 2.5f);
            return;
        }
        else if (cam && fovBase > 0 && (!CamaraVHS.I || !CamaraVHS.I.Levantada))
            if (Mathf.Abs(cam.fieldOfView - fovBase) > 0.01f)
                cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, fovBase, Time.deltaTime * 20f);

        if (Sentado && !Menu.Pausado && !LectorNotas.Abierto)
        {
            Corriendo = false;
            var m = Mouse.current;
            if (m != null)
            {
                Vector2 d = m.delta.ReadValue() * sensibilidad;
                yawSentado = Mathf.Clamp(yawSentado + d.x, -75f, 75f);
                // Seated limits: yaw ±75° around yawBase, pitch from −60° to 70°.
                pitch = Mathf.Clamp(pitch - d.y * InvY, -60f, 70f);
            }
            transform.rotation = Quaternion.Euler(0, yawBase + yawSentado, 0);
            camara.localRotation = Quaternion.Euler(pitch, 0, 0);
            return;
        }

        // Noise fades out at 2.5 per second rather than dropping at once, so listeners see a
        // gradual stop.
        if (Bloqueado || Menu.Pausado) {
            Corriendo = false;
            Ruido = Mathf.MoveTowards(Ruido, 0, Time.deltaTime * 2.5f);
            return;
        }
        var mouse = Mouse.current;
        var kb = Keyboard.current;

        if (mouse != null)
        {
            Vector2 d = mouse.delta.ReadValue() * sensibilidad;
            transform.Rotate(0, d.x, 0);
            pitch = Mathf.Clamp(pitch - d.y * InvY, -80f, 80f);
        }

        if (SoloMirar)                       // tumbado o escondido: miro, no camino
        {
            Corriendo = false;
            Ruido = Mathf.MoveTowards(Ruido, 0, Time.deltaTime * 2.5f);
            camara.localRotation = Quaternion.Euler(pitch, 0, 0);
            return;
        }
        Vector2 move = Vector2.zero;
        if (kb != null)
        {
            if (Teclas.Mantiene(Teclas.A.Adelante)) move.y += 1;
            if (Teclas.Mantiene(Teclas.A.Atras)) move.y -= 1;
            if (Teclas.Mantiene(Teclas.A.Derecha)) move.x += 1;
            if (Teclas.Mantiene(Teclas.A.Izquierda)) move.x -= 1;
        }
        move = Vector2.ClampMagnitude(move, 1f);

        // Toggled on the press, not while the key is held.
        if (Teclas.Pulsa(Teclas.A.AgacharFijo)) agachadoFijo = !agachadoFijo;
        // El agachado fijo conmuta el modo; mantener la tecla de agacharse también agacha.
        bool abajo = agachadoFijo || Teclas.Mantiene(Teclas.A.Agacharse) || Prueba.M("agachar");
        // No te pongas de pie a base de chocarte contra la cabeza: espera a que haya sitio.
        if (!abajo && Agachado && Physics.SphereCast(transform.position + Vector3.up * (ALTO_AGACHADO - cc.radius), cc.radius * 0.9f,
            Vector3.up, out _, ALTO - ALTO_AGACHADO + 0.05f, ~0, QueryTriggerInteraction.Ignore)) abajo = true;
        Agachado = abajo;
        agacha = Mathf.MoveTowards(agacha, Agachado ? 1f : 0f, Time.deltaTime * 4.5f);
        float alto = Mathf.Lerp(ALTO, ALTO_AGACHADO, agacha);
        // The threshold avoids rewriting the controller every frame once the transition has
        // settled.
        if (Mathf.Abs(cc.height - alto) > 0.001f) { cc.height = alto; cc.center = new Vector3(0f, alto * 0.5f, 0f); }

        // Running only counts while moving forward and not crouched.
        Corriendo = !Agachado && Teclas.Mantiene(Teclas.A.Correr) && move.y > 0.1f;
        // Crouching halves walking speed: 1.9 gives 0.95 m/s.
        float spd = Agachado ? velAndar * 0.5f : (Corriendo ? velCorrer : velAndar);
        Vector3 v = (transform.forward * move.y + transform.right * move.x) * spd;
        // A small constant downward speed on the ground keeps the controller pressed to the floor,
        // so isGrounded stays true on the next frame.
        velY = cc.isGrounded ? -1f : velY + gravedad * Time.deltaTime;
        v.y = velY;
        if (cc.enabled) cc.Move(v * Time.deltaTime);

        // Balanceo al caminar
        bool caminando = new Vector2(cc.velocity.x, cc.velocity.z).magnitude > 0.25f && cc.isGrounded;
        float freq = Corriendo ? 2.55f : (Agachado ? 1.2f : 1.8f);
        float amp = caminando ? (Corriendo ? 0.045f : (Agachado ? 0.016f : 0.028f)) : 0f;
        if (!Balanceo) amp *= 0.12f;
        Ruido = Mathf.MoveTowards(Ruido, !caminando ? 0f : (Corriendo ? 1f : (Agachado ? 0.22f : 0.6f)), Time.deltaTime * 2.5f);
        ampSuave = Mathf.Lerp(ampSuave, amp, Time.deltaTime * 6f);
        if (caminando) {
            // One footstep each time the phase crosses a multiple of π. Phase grows by freq·π per
            // second, so walking gives 1.8 steps per second.
            int pasosAntes = Mathf.FloorToInt(fase / Mathf.PI);
            fase += Time.deltaTime * freq * Mathf.PI;
            if (Mathf.FloorToInt(fase / Mathf.PI) != pasosAntes && pasos && sonidosPasos != null && sonidosPasos.Length > 0) {
                pasos.pitch = Random.Range(0.92f, 1.08f);   // algo de variedad de suela
                // Nothing within 4 m above the head counts as outdoors. Outdoor clips are used
                // only when that array is non-empty.
                AudioClip[] grupo = (!Physics.Raycast(transform.position + Vector3.up * 1.7f, Vector3.up, 4f, ~0, QueryTriggerInteraction.Ignore)
                                     && sonidosPasosFuera != null && sonidosPasosFuera.Length > 0) ? sonidosPasosFuera : sonidosPasos;
                pasos.PlayOneShot(grupo[Random.Range(0, grupo.Length)], Corriendo ? 0.85f : (Agachado ? 0.2f : 0.5f));
            }
        }
        // Swings between +amp at each footfall and −amp mid-stride. Example: walking amp 0.028
        // gives ±2.8 cm.
        float bobY = -Mathf.Abs(Mathf.Sin(fase)) * ampSuave * 2f + ampSuave;
        float strafe = Mathf.Sin(fase) * ampSuave * 0.9f;
        camara.localPosition = new Vector3(strafe, alturaOjos - BAJA_OJOS * Mathf.SmoothStep(0, 1, agacha) + bobY, 0);
        // La cámara se ladea un poco con el balanceo, como un cuerpo real.
        camara.localRotation = Quaternion.Euler(pitch, 0, -strafe * 9f);

    }
}

/// Luz de casa: la bombilla brilla cuando está encendida.
public class LamparaVis : MonoBehaviour
{
    public Renderer vidrio; public Material encendida, apagada;
    public void Poner(bool on) { if (vidrio) vidrio.sharedMaterial = on ? encendida : apagada; }
}

/// Hilo de carne tendido entre dos puntos (un brazo y una pared).
/// Lo pinta por polilínea con ligera combadura: sigue durante la animación del brazo sin frames de pose ni mallas de cilindro.
public class HiloCarne : MonoBehaviour
{
    public Transform a, b;             // los extremos que une (la muñeca y la pared del pasillo)
    public float holgura = 0.05f;     // cuanto se dobla por en medio
    public float largoTenso = 0.5f;   // distancia a la que ya va tieso
    public bool roto;                 // ya no retiene

    LineRenderer lr;
    /// <summary>
    /// Number of polyline points, including both ends.
    /// </summary>
    const int N = 12;
    /// <summary>
    /// Created once and shared by every strand.
    /// </summary>
    static Material mat;

    public static HiloCarne Crear(Transform a, Transform b, float grosor)
    {
        var go = new GameObject("Hilo_carne");
        var h = go.AddComponent<HiloCarne>();
        h.a = a; h.b = b;
        h.grosor0 = grosor;
        var r = h.lr = go.AddComponent<LineRenderer>();
        r.useWorldSpace = true;
        r.positionCount = N;
        r.numCapVertices = 2;
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;                   // una cinta estrecha no recibe sombras dignas
        r.alignment = LineAlignment.View;           // la cinta siempre mira a cámara (cilindro falso)
        r.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0.45f), new Keyframe(1f, 0.8f));
        r.widthMultiplier = grosor;
        // Rojo oscuro con brillo (carne y sangre seca); el mismo material para todos los hilos.
        if (!mat) {
            Shader sh = Shader.Find("Universal Render Pipeline/Lit");
            mat = new Material(sh ? sh : Shader.Find("Sprites/Default"));
            mat.SetColor("_BaseColor", new Color(0.30f, 0.015f, 0.02f));
            mat.SetFloat("_Smoothness", 0.75f);
        }
        r.sharedMaterial = mat;
        // Crear always draws once. A strand created with no b draws nothing until Cabo marks it as
        // a loose end.
        h.Dibujar();
        return h;
    }

    /// Corta el hilo por la mitad: cada extremo se queda con un cabo suelto que se recoge y cae.
    /// Devuelve el punto del corte.
    public Vector3 Romper()
    {
        // A strand already broken or missing an end is not cut again; the result is only its own
        // position.
        if (roto || !a || !b) return transform.position;
        Vector3 pa = a.position, pb = b.position;              // muñeca y asidero de la pared
        Vector3 medio = (pa + pb) * 0.5f;                      // donde se corta
        float d = (pb - pa).magnitude * 0.5f;    // largo de cada mitad

        // El cabo del asidero sale hacia el corte y se recoge del todo.
        HiloCarne.Crear(b, null, grosor0 * 0.8f).Cabo(medio - pb, d, 0f);
        // Y el otro cabo sigue de la muñeca hacia el corte; se recoge hasta 7 cm como mucho.
        Cabo(medio - pa, d, Mathf.Min(0.07f, d));
        return medio;
    }

    /// Este cabo ya no tira de nada: acorta de `largoIni` a `largoFin` y cae. Si llega a cero, desaparece.
    void Cabo(Vector3 hacia, float largoIni, float largoFin)
    {
        roto = cabo = true;
        // A zero direction falls back to straight down.
        dir0 = hacia.sqrMagnitude > 1e-8f ? hacia.normalized : Vector3.down;
        largo = largoIni; resto = largoFin; tRoto = 0f;
    }

    bool cabo;          // un trozo suelto: sale disparado de una mano, se acorta y cae
    float largo, resto, tRoto;
    Vector3 dir0;

    void LateUpdate()
    {
        // A strand is destroyed as soon as its anchor is gone. A whole strand also needs b; a
        // loose end does not.
        if (!a || (!cabo && !b)) { Destroy(gameObject); return; }
        // Un cabo recogido desaparece: si no, se quedan trocitos sueltos.
        if (cabo) { tRoto += Time.deltaTime; if (resto <= 0f && tRoto >= 0.3f) { Destroy(gameObject); return; } }
        Dibujar();
    }

    void Dibujar()
    {
        if (!lr || !a) return;
        if (cabo)
        {
            // Sale en su dirección y se acorta durante 0,3 s mientras se va doblando hacia abajo.
            float f = Mathf.Clamp01(tRoto / 0.3f);
            // Ease-out shortening. Halfway through the 0.3 s it has already covered 75% of the
            // change.
            float L = Mathf.Lerp(largo, resto, 1f - (1f - f) * (1f - f));
            // It bends fully downward over 0.45 s, which is longer than the shortening, so it
            // keeps drooping after reaching its final length.
            Vector3 hacia = Vector3.Slerp(dir0, Vector3.down, Mathf.Clamp01(tRoto / 0.45f)).normalized;
            for (int i = 0; i < N; i++) lr.SetPosition(i, a.position + hacia * (L * i / (N - 1)));
            lr.widthMultiplier = grosor0;
            return;
        }
        if (!b) return;
        Vector3 pa = a.position, pb = b.position;
        // t is 0 when the ends meet and 1 at largoTenso or more. Example: 0.25 m apart with
        // largoTenso 0.5 gives t = 0.5.
        float t = Mathf.Clamp01((pb - pa).magnitude / largoTenso);   // 1 = tieso
        for (int i = 0; i < N; i++)
        {
            float s = i / (float)(N - 1);
            // The 4s(1−s) parabola peaks at 1 in the middle. With holgura 0.05 and t = 0 the
            // middle hangs 5 cm low; at t = 0.5 it hangs 2.5 cm low.
            Vector3 p = Vector3.Lerp(pa, pb, s) + Vector3.down * holgura * (1f - t) * 4f * s * (1f - s);
            lr.SetPosition(i, p);
        }
        // Width goes from 100% when slack down to 55% when taut. At t = 0.5 it is 77.5%.
        lr.widthMultiplier = grosor0 * Mathf.Lerp(1f, 0.55f, t);   // un poco más fino a medida que se tensa
    }

    float grosor0;
}
