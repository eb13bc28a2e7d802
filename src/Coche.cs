using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Coche conducible: el jugador se sienta, ve por la ventanilla (cámara en el asiento), conduce con WASD
/// y baja por la puerta de bajar. Modelo arcade: el coche avanza por tracción local y gira con el
/// radio de giro de Ackermann; las ruedas bajan al suelo y el chasis se inclina.</summary>
public class Coche : MonoBehaviour
{
    public Transform asiento, puertaBajar, aparcamiento, carroceria;
    public GameObject interior;
    public Transform volante;
    public Interactuable zonaSubir;
    public bool sinMotor;
    public AudioSource motor;
    public Light[] faros;
    public bool puedeSubir = true;          // si es falso no se puede montar
    public System.Action AlBajar;           // aviso para quien monta
    public TMP_Text aviso;
    /// <summary>
    /// NaN means no forced yaw. It must be tested with float.IsNaN, since NaN never equals itself.
    /// </summary>
    public float yawForzado = float.NaN;    // si no es NaN: la cámara gira hacia ese ángulo y se clava (IA montando)

    // Estado que se lee desde fuera.
    public bool Conduciendo { get; private set; }
    public bool Aparcado { get; private set; }
    public bool JuntoACabana => aparcamiento && Vector3.Distance(transform.position, aparcamiento.position) < 16f;
    /// <summary>
    /// When boarding is disabled, getting out is allowed only within 16 m of the parking spot.
    /// Either way the speed must be under 1.5 m/s.
    /// </summary>
    public bool PuedeBajar => Conduciendo && Mathf.Abs(vel) < 1.5f && (puedeSubir || JuntoACabana);
    public bool CercaDeAparcar => Conduciendo && aparcamiento && Vector3.Distance(transform.position, aparcamiento.position) < 30f;

    // Conducción arcade y suspensión.
    public float velMax = 12f, aceleracion = 2.3f, frenada = 6f, rozamiento = 1.1f;
    public float distanciaEjes = 3.2f, giroMax = 32f;       // grados del volante en las ruedas
    public float sensibilidad = 0.09f;

    float vel, volanteAng;
    float yawCabeza, pitchCabeza;
    float traqueteo, cabeceo, alabeo, velAntes;
    Quaternion rotCarroceria, rotVolante;
    Vector3 camLag;
    float sigGolpe; int golpes;
    Transform cam;
    Jugador jugador;

    void Awake()
    {
        if (carroceria) rotCarroceria = carroceria.localRotation;
        if (volante) rotVolante = volante.localRotation;
        if (interior) interior.SetActive(false);
    }

    void Start()
    {
        if (!Conduciendo)
            foreach (Light l in faros) if (l) l.enabled = false;
        // Snapshot taken so that uses before Start do not count as boarding.
        usos0 = Interactuable.Usos;
    }

    void Update()
    {
        if (aviso)
        {
            if (Conduciendo || PuedeBajar)
                aviso.text = sinMotor ? ""
                    : PuedeBajar ? Teclas.N(Teclas.A.Usar) + (Idioma.Ingles ? "   Get out" : "   Bajar")
                    : CercaDeAparcar ? (Idioma.Ingles ? "Stop next to the cabin to get out"
                        : "Para junto a la cabaña para bajarte")
                    : "";
        }

        if (zonaSubir) zonaSubir.activo = !Conduciendo && puedeSubir;

        // Si la IA usó la zona de subir (N4: montarse solos), nos montamos nosotros.
        if (Interactuable.Usos != usos0)
        {
            usos0 = Interactuable.Usos;
            // Any Interactuable use bumps Usos. Only the last id is checked, so boarding happens
            // only when the zone was the latest one used.
            if (Interactuable.UltimoId == "subir_coche" && !Conduciendo)
            {
                Jugador j = Jugador.I ? Jugador.I : FindFirstObjectByType<Jugador>();
                if (puedeSubir && j && asiento) Subir(j);
                else Debug.LogWarning($"[Coche] no sube: puedeSubir={puedeSubir} jugador={j != null} asiento={asiento != null}");
            }
        }

        if (!Conduciendo) return;

        float dt = Time.deltaTime;

        // Entrada.
        var t = Keyboard.current;
        var mouse = Mouse.current;
        float acel = 0, giroMando = 0;
        if (t != null)
        {
            if (Teclas.Mantiene(Teclas.A.Adelante)) acel += 1;
            if (Teclas.Mantiene(Teclas.A.Atras)) acel -= 1;
            if (Teclas.Mantiene(Teclas.A.Izquierda)) giroMando -= 1;
            if (Teclas.Mantiene(Teclas.A.Derecha)) giroMando += 1;
            // Return at once: after Bajar the camera belongs to the player and the car must not
            // move it.
            if (PuedeBajar && !sinMotor && (Teclas.Pulsa(Teclas.A.Usar) || Prueba.P("E"))) { Bajar(); return; }
        }
        if (Prueba.M("W")) acel += 1;
        if (Prueba.M("S")) acel -= 1;
        if (Prueba.M("A")) giroMando -= 1;
        if (Prueba.M("D")) giroMando += 1;
        // Demo values replace keyboard and test input entirely.
        if (DemoActiva) { acel = DemoAcel; giroMando = DemoDir; }

        if (sinMotor) { acel = 0; giroMando = 0; vel = 0; }

        // Motor y frenos.
        velAntes = vel;
        // Thrust fades as speed rises. At 6 of 12 m/s it is 2.3·(1-0.5·0.7) ≈ 1.5 m/s², and at top
        // speed 30% of full.
        if (acel > 0) vel += aceleracion * (1f - Mathf.Clamp01(vel / velMax) * 0.7f) * dt;
        else if (acel < 0)
            vel = vel > 0.3f ? Mathf.MoveTowards(vel, 0f, frenada * dt)
                             : Mathf.MoveTowards(vel, -velMax * 0.3f, aceleracion * 0.6f * dt);
        else vel = Mathf.MoveTowards(vel, 0f, rozamiento * dt);
        // Reverse is capped at 30% of velMax, which is 3.6 m/s with the defaults.
        vel = Mathf.Clamp(vel, -velMax * 0.3f, velMax);

        // Volante (Ackermann) y giro de la carrocería que sigue la velocidad.
        float e = Mathf.Max(1f, vel * vel);
        // The steering limit shrinks with speed so that v²·tan(angle)/L stays near 3.8 m/s². With
        // L = 3.2 the full 32° is allowed up to about 4.4 m/s. At 12 m/s it is atan(12.16/144),
        // about 4.8°.
        float maxT = Mathf.Min(giroMax, Mathf.Atan(3.8f * distanciaEjes / e) * Mathf.Rad2Deg);
        float objetivoVolante = giroMando * maxT;
        // El volante gira deprisa a izquierda y derecha y vuelve casi de golpe.
        float velV = giroMando != 0
            ? (Mathf.Sign(giroMando) != Mathf.Sign(volanteAng) && Mathf.Abs(volanteAng) > 1f ? 60f : 36f)
            : Mathf.Lerp(25f, 70f, Mathf.Abs(vel) / velMax);
        volanteAng = Mathf.MoveTowards(volanteAng, objetivoVolante, velV * dt);
        // Bicycle model: the yaw rate is v·tan(angle)/L in rad/s, converted to degrees. A negative
        // speed turns the other way, as a reversing car does.
        float giro = vel * Mathf.Tan(volanteAng * Mathf.Deg2Rad) / distanciaEjes * Mathf.Rad2Deg;
        transform.Rotate(0, giro * dt, 0, Space.World);

        // Avance hacia delante con choques suaves contra los muros.
        Vector3 mover = transform.forward * vel * dt;
        Vector3 origen = transform.position + Vector3.up * 0.9f;
        // The sphere looks 1.9 m past this frame's move, on all layers, ignoring triggers. Only
        // surfaces steeper than 50° from up count as walls, so ramps below that are driven over.
        if (mover.sqrMagnitude > 0f && Physics.SphereCast(origen, 0.85f, mover.normalized, out RaycastHit golpe,
            mover.magnitude + 1.9f, ~0, QueryTriggerInteraction.Ignore)
            && !golpe.collider.transform.IsChildOf(transform)
            && !golpe.collider.GetComponentInParent<Jugador>()
            && Vector3.Angle(golpe.normal, Vector3.up) > 50f)
        {
            float marcha = Mathf.Abs(vel);
            if (marcha > 1.2f && Time.time > sigGolpe) { sigGolpe = Time.time + 0.6f; cabeceo += 3f; traqueteo += 3f;
                if (golpes++ < 12) Debug.Log("[Coche] golpe contra " + golpe.collider.name + " a " + marcha.ToString("0.0") + " m/s"); }
            // Above 1.2 m/s the car bounces back at 20% of its speed; slower, it just stops.
            // Either way it does not move this frame.
            vel = marcha > 1.2f ? -vel * 0.2f : 0f;
        }
        else transform.position += mover;

        // Suspensión: la altura media y la inclinación del chasis siguen las cuatro ruedas al suelo.
        Vector3 dlt = transform.forward, drc = transform.right;
        Vector3 alza = Vector3.up * 3f, p = transform.position;
        // Four wheel probes at ±1.7 m along and ±0.8 m across, cast from 3 m up. If any one
        // misses, height and tilt keep last frame's values.
        if (Suelo(p + dlt * 1.7f + drc * 0.8f + alza, out Vector3 pDI) &&
            Suelo(p + dlt * 1.7f - drc * 0.8f + alza, out Vector3 pDD) &&
            Suelo(p - dlt * 1.7f + drc * 0.8f + alza, out Vector3 pTI) &&
            Suelo(p - dlt * 1.7f - drc * 0.8f + alza, out Vector3 pTD))
        {
            Vector3 medio = (pDI + pDD + pTI + pTD) * 0.25f;
            transform.position = new Vector3(transform.position.x,
                Mathf.Lerp(transform.position.y, medio.y, 5f * dt), transform.position.z);
            Vector3 ejeI = (pDI + pDD - (pTI + pTD)).normalized;
            Vector3 ejeD = (pDI + pTI - (pDD + pTD)).normalized;
            // The two axes give the ground normal, flipped to point up. The chassis then tilts
            // only 70% of the way to it.
            Vector3 normal = Vector3.Cross(ejeI, -ejeD).normalized;
            if (normal.y < 0f) normal = -normal;
            normal = Vector3.Slerp(Vector3.up, normal, 0.7f);
            Quaternion deseada = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(transform.forward, normal).normalized, normal);
            transform.rotation = Quaternion.Slerp(transform.rotation, deseada, 2.5f * dt);
        }

        // Traqueteo: sacudidas a rachas al ritmo del baile de la velocidad y cabeceo acelerador-frenazo.
        float acelAdelante = (vel - velAntes) / Mathf.Max(dt, 0.0001f);
        // Speed times yaw rate in rad/s gives the lateral acceleration felt by the body and the
        // camera.
        float fuerzaLateral = vel * giro * Mathf.Deg2Rad;
        cabeceo = Mathf.Lerp(cabeceo, Mathf.Clamp(-acelAdelante * 0.18f, -1.4f, 1.4f), 2.5f * dt);
        alabeo = Mathf.Lerp(alabeo, Mathf.Clamp(-fuerzaLateral * 0.12f, -1.8f, 1.8f), 2f * dt);
        traqueteo += dt * (4f + Mathf.Abs(vel) * 1.6f);
        // Shake scales with speed fraction 0–1, so a stopped car does not shake.
        float w = Mathf.Abs(vel) / velMax;
        float temblor = (Mathf.PerlinNoise(traqueteo * 0.5f, 3.1f) - 0.5f) * 0.45f * w;
        cabeceo = Mathf.Clamp(cabeceo, -4.5f, 4.5f); alabeo = Mathf.Clamp(alabeo, -3f, 3f);
        if (carroceria) carroceria.localRotation = rotCarroceria * Quaternion.Euler(cabeceo + temblor, 0f, alabeo);
        // The wheel turns 7× the road-wheel angle: 32° gives 224°.
        if (volante) volante.localRotation = rotVolante * Quaternion.Euler(0f, -volanteAng * 7f, 0f);

        if (!float.IsNaN(yawForzado))
        {
            // La IA monta: la cámara gira hacia el ángulo forzado y se clava (no atiende al ratón).
            yawCabeza = Mathf.MoveTowards(yawCabeza, yawForzado, 150f * dt);
            pitchCabeza = Mathf.MoveTowards(pitchCabeza, 2f, 60f * dt);
        }
        else if (mouse != null)
        {
            Vector2 raton = mouse.delta.ReadValue() * sensibilidad;
            yawCabeza = Mathf.Clamp(yawCabeza + raton.x, -110f, 110f);
            pitchCabeza = Mathf.Clamp(pitchCabeza - raton.y * Jugador.InvY, -35f, 30f);
        }
        camLag = Vector3.Lerp(camLag,
            new Vector3(Mathf.Clamp(-fuerzaLateral * 0.006f, -0.03f, 0.03f), 0f, Mathf.Clamp(-acelAdelante * 0.005f, -0.025f, 0.025f)), 2.5f * dt);
        // cam is always set here, because Conduciendo only becomes true in Subir.
        cam.localPosition = camLag + new Vector3(0f, (Mathf.PerlinNoise(traqueteo * 0.6f, 0f) - 0.5f) * 0.01f * w, 0f);
        cam.localRotation = Quaternion.Euler(pitchCabeza + cabeceo * 0.3f + (Mathf.PerlinNoise(0f, traqueteo * 0.6f) - 0.5f) * 0.35f * w,
                                             yawCabeza + volanteAng * 0.15f, alabeo * 0.3f);

        if (motor)
        {
            motor.pitch = Mathf.Lerp(motor.pitch, 0.8f + w * 0.7f + (acel > 0 ? 0.08f : 0f), 3f * dt);
            motor.volume = 0.45f + (acel > 0 ? 0.15f : 0f);
        }
    }

    /// <summary>Sube al coche: el jugador pasa a ser ocupante (bloqueado) y la cámara se acopla al asiento.</summary>
    public void Subir(Jugador j)
    {
        jugador = j;
        Conduciendo = true; Aparcado = false;
        j.Bloqueado = true;
        // The controller is disabled so it does not fight the seated camera while the car carries
        // the player.
        j.GetComponent<CharacterController>().enabled = false;
        cam = j.camara;
        // Local zero under the seat puts the camera exactly at the seat.
        cam.SetParent(asiento, false);
        cam.localPosition = Vector3.zero; cam.localRotation = Quaternion.identity;
        yawCabeza = pitchCabeza = 0f; yawForzado = float.NaN;
        if (interior) interior.SetActive(true);
        if (motor && !sinMotor) { motor.loop = true; motor.Play(); }
        foreach (Light l in faros) if (l) l.enabled = !sinMotor;
    }

    /// <summary>Enciende el motor y los faros.</summary>
    public void EncenderMotor()
    {
        // Unlike Subir, this turns the lights on even when sinMotor is set.
        if (motor) { motor.loop = true; motor.Play(); }
        foreach (Light l in faros) if (l) l.enabled = true;
    }

    /// <summary>Apaga el motor.</summary>
    public void ApagarMotor()
    {
        if (motor) motor.Stop();
    }

    /// <summary>Baja del coche si se está conduciendo y hay jugador y puerta de bajar.</summary>
    public void Salir() { if (Conduciendo && jugador && puertaBajar) Bajar(); }

    public void Bajar()
    {
        Conduciendo = false;
        // A car that cannot be boarded again counts as parked wherever it is left.
        Aparcado = JuntoACabana || !puedeSubir;   // aparcado solo si está al lado de una cabaña concreta
        vel = 0f;
        if (interior) interior.SetActive(false);
        // El jugador recupera el control, sale por la puerta y mira hacia delante.
        cam.SetParent(jugador.transform, false);
        cam.localPosition = new Vector3(0, jugador.alturaOjos, 0);
        cam.localRotation = Quaternion.identity;
        var cc = jugador.GetComponent<CharacterController>();
        // Se suelta junto a la puerta, mirando al frente.
        jugador.transform.position = puertaBajar.position;
        // Forward is flattened so the player stands upright even on a tilted car.
        jugador.transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, Vector3.up));
        // The teleported transform is pushed to physics before the CharacterController is turned
        // back on, so it starts from the door.
        Physics.SyncTransforms();
        cc.enabled = true;
        jugador.Bloqueado = false;
        if (motor) motor.Stop();
        foreach (Light l in faros) if (l) l.enabled = false;
        AlBajar?.Invoke();
    }

    /// <summary>Usos de Interactuable vistos la última vez (para notar que se usó la zona de subir).</summary>
    int usos0;

    // Modo demo: mientras esté activo, estos valores de acelerador y dirección mandan sobre el teclado.
    public static bool DemoActiva;
    /// <summary>
    /// Static: the values are shared by every car.
    /// </summary>
    public static float DemoAcel, DemoDir;

    /// <summary>
    /// RaycastAll returns hits in no order, so the nearest one is kept. The car's own colliders and
    /// the player are skipped. The ray reaches 5 m below the car.
    /// </summary>
    bool Suelo(Vector3 desde, out Vector3 punto)
    {
        float mejor = float.MaxValue; punto = Vector3.zero; bool hallado = false;
        foreach (RaycastHit h in Physics.RaycastAll(desde, Vector3.down, 8f, ~0, QueryTriggerInteraction.Ignore))
        {
            if (h.collider.transform.IsChildOf(transform) || h.distance >= mejor
                || h.collider.GetComponentInParent<Jugador>()) continue;
            mejor = h.distance; punto = h.point; hallado = true;
        }
        return hallado;
    }
}
