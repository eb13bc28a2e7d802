using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Scripted failed hiding. Only "armario" gets wardrobe handling (sounds, eye height, closing
    /// door). Any other name is treated like lying under the bed. Always ends in Muerte with
    /// alcanzado set.
    /// </summary>
    private IEnumerator EsconditeMalo(string cual)
    {
        Jugador j = Jugador.I;
        j.Bloqueado = true;
        // el escondite queda bloqueado por el guion: el jugador no puede abrirlo y luego quedarse esperando dentro
        foreach (string otro in new[] { "trampilla", "armario", "cama" })
        { Activar(otro, false); }
        objetos.TryGetValue(cual, out Interactuable a);
        // Needs at least one Renderer under the object, since Aggregate throws on an empty
        // sequence. With no object under that name, a 1 m box around the player stands in. Bounds
        // is a struct, so the lambda grows its own copy and returns it.
        Bounds b = a ? a.GetComponentsInChildren<Renderer>().Select(r => r.bounds).Aggregate((x, y) => { x.Encapsulate(y); return x; }) : new Bounds(j.transform.position, Vector3.one);
        // Horizontal direction from the hiding spot toward the wake point (or toward the player
        // without one). After flattening, Normalize leaves a zero vector if the two points are
        // vertically aligned.
        Vector3 fuera = (puntoDespertar ? puntoDespertar.position : j.transform.position) - b.center;
        fuera.y = 0f;
        fuera.Normalize();
        Sonar(cual == "armario" ? "puerta_abrir" : "arbusto", EXTRA_SUSTO);            // te escondes
        yield return Fundido.I.A(1f, 0.4f);
        // Disabled before teleporting, since an enabled CharacterController would override the
        // transform change. It stays off while the player only looks around.
        j.GetComponent<CharacterController>().enabled = false;
        float altura = cual == "armario" ? 1.5f : 0.22f;                            // ojos entre las rendijas, o tumbado bajo la cama
        // Starts at the floor under the spot's centre and moves against fuera, deeper into the
        // hiding place: 0.05 m in the wardrobe, 0.2 m for anything else.
        Vector3 posEscondite = new Vector3(b.center.x, b.min.y, b.center.z) - fuera * (cual == "armario" ? 0.05f : 0.2f);
        j.transform.SetPositionAndRotation(posEscondite, Quaternion.LookRotation(fuera, Vector3.up));
        j.camara.localPosition = new Vector3(0f, altura, 0f);
        j.camara.localRotation = Quaternion.identity;
        j.SoloMirar = true;
        if (cual == "armario") Sonar("puerta_cerrar", 0.5f);
        yield return Fundido.I.A(0f, EXTRA_SUSTO);

        j.Bloqueado = false;
        D("Ni un ruido.", "Don't make a sound.");
        // Muerte sets this back to false, so every exit through death releases interaction.
        Interaccion.Escondido = true;                                              // no puedes abrir nada mientras te escondes
        if (Silencio.I) Silencio.I.Empezar();
        yield return new WaitForSeconds(7f);
        SonarEn("puerta_golpe", puntoPorche ? puntoPorche.position : j.transform.position, 1f);
        yield return new WaitForSeconds(5f);
        SonarEn("pasos_dentro", puntoSalon ? puntoSalon.position : j.transform.position, 1f);
        yield return new WaitForSeconds(6f);
        D("ABUELO: Sé que estás ahí arriba, Danny.", "GRANDPA: I know you're up there, Danny.");
        yield return new WaitForSeconds(5f);

        // Entra por la puerta del dormitorio y camina hasta tu escondite
        Transform puertaDorm = Buscar("Puerta_dormitorio");
        if (imitador && puertaDorm)
        {
            Puerta puertaAbuelo = puertaDorm.GetComponentInParent<Puerta>();
            Bounds hueco;
            if (puertaAbuelo)
            {
                puertaAbuelo.CerrarDeGolpe();
                // Pushes the door's new pose to the physics scene straight away, so queries made
                // this frame see it shut instead of where it was last frame.
                Physics.SyncTransforms();                                 // y a medir el hueco con la puerta cerrada
                hueco = Caja(puertaAbuelo.gameObject);
                puertaAbuelo.AbrirDeGolpe(85f);                               // vuelve a abrir de un empujón
            }
            else
            {
                hueco = Caja(puertaDorm.gameObject);
            }
            SonarEn("puerta_abrir", puertaDorm.position, 1f);
            yield return new WaitForSeconds(1.2f);
            // Flushes again after the door swung open, before the path is built.
            Physics.SyncTransforms();

            Vector3 meta = j.transform.position + fuera * 1f;
            meta.y = b.min.y;                                                // a la altura del suelo, no a la de tus ojos
            List<Vector3> camino = CaminoEscondite(hueco, meta, b.min.y, j.transform.position);
            // CaminoEscondite must return at least two points, because [0] and [1] are read
            // unconditionally.
            Vector3 inicio = camino[0];
            // mira hacia el primer tramo del camino y echa a andar despacio
            Vector3 rumboI = camino[1] - camino[0]; rumboI.y = 0f;
            if (rumboI.sqrMagnitude < 0.01f) rumboI = -fuera;
            imitador.SetActive(true);
            // Uses the last entry of formas, so formas must not be empty.
            if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("andar", 0.2f); imit.Velocidad(0.7f); }
            imitador.transform.SetPositionAndRotation(inicio, Quaternion.LookRotation(rumboI.normalized, Vector3.up));
            StartCoroutine(Tension(0.7f, 6f));
            // el tiempo del recorrido sale de la longitud del camino
            float largo = 0f;
            for (int i = 1; i < camino.Count; i++) largo += Vector3.Distance(camino[i - 1], camino[i]);
            // For example, if EXTRA_SUSTO were 1, a 6 m path takes 6 s, while a 2 m path is
            // stretched to 3 s and walked at about 0.67 m/s. A zero-length path gives velI 0, but
            // every segment is then skipped by the L check.
            float tEsca = Mathf.Clamp(largo / EXTRA_SUSTO, 3f, 10f);              // EXTRA_SUSTO m/s, entre 3 y 10 s
            float velI = largo / tEsca;
            float sigPaso = 0f, tI = 0f, sigFoto = 0f; int nFoto = 0;
            Quaternion giroI = imitador.transform.rotation;   // gira sus 200°/s hacia cada tramo, no salta
            for (int i = 1; i < camino.Count; i++)
            {
                Vector3 pa = camino[i - 1], pb = camino[i];
                Vector3 seg = pb - pa; seg.y = 0f;
                float L = seg.magnitude;
                if (L < 0.01f) continue;
                Quaternion rumbo = Quaternion.LookRotation(seg / L, Vector3.up);
                // d grows by this frame's distance, so d/L stays below 1 inside the loop. The
                // exact end point is only set afterwards, when meta is assigned.
                for (float d = 0f; d < L; d += velI * Time.deltaTime)
                {
                    imitador.transform.position = Vector3.Lerp(pa, pb, d / L);
                    giroI = Quaternion.RotateTowards(giroI, rumbo, 200f * Time.deltaTime);   // 200°/s, no instantáneo
                    imitador.transform.rotation = giroI;
                    tI += Time.deltaTime;
                    // The first creak plays on the first frame, because sigPaso starts at 0. After
                    // that, one plays every 0.85 s of walking.
                    if (tI > sigPaso) { SonarEn("crujido_2", imitador.transform.position + Vector3.up * 0.1f, 0.5f); sigPaso = tI + 0.85f; }
                    // Captures are taken every 0.45 s. The notice name is numbered from 00, while
                    // the log prints the count after incrementing, so it starts at 1.
                    if (Prueba.Activa && tI > sigFoto) { sigFoto = tI + 0.45f; Prueba.Aviso = "abuelo_camino_" + cual + "_" + (nFoto++).ToString("00"); Debug.Log("[Escondite] paso " + nFoto + " en " + imitador.transform.position.ToString("F2")); }
                    yield return null;
                }
            }
            // llega a tu escondite, se para y se vuelve hacia ti
            meta = camino[camino.Count - 1];
            Vector3 mira = j.transform.position - meta; mira.y = 0f;
            if (mira.sqrMagnitude < 0.01f) mira = -fuera;
            Quaternion girado = Quaternion.LookRotation(mira.normalized, Vector3.up);
            imitador.transform.position = meta;
            if (imit) imit.Animar("quieto", 0f);
            for (float d = 0f; d < EXTRA_SUSTO; d += Time.deltaTime)
            {
                // Turns at 260°/s for EXTRA_SUSTO seconds. The snap afterwards finishes any turn
                // that is left.
                imitador.transform.rotation = Quaternion.RotateTowards(imitador.transform.rotation, girado, 260f * Time.deltaTime);
                yield return null;
            }
            imitador.transform.rotation = girado;
            if (Prueba.Activa) Prueba.Aviso = "escondite_" + cual;
            yield return new WaitForSeconds(3f);
        }
        else
        {
            // Without the mimic or the bedroom door, only a sound and 8 s of waiting stand in for
            // the walk.
            SonarEn("pasos_dentro", b.center + fuera * 2.5f, 1f);
            StartCoroutine(Tension(0.7f, 4f));
            yield return new WaitForSeconds(5.5f);
            yield return new WaitForSeconds(2.5f);
        }
        // el muñeco entra a matarte: se queda enfrente de donde te escondes
        if (imitador)
        {
            // If the mimic already walked in, it keeps its spot. Otherwise it is placed 1 m out on
            // the wake side, facing the hiding place.
            bool yaEstaba = imitador.activeSelf;
            imitador.SetActive(true);
            if (imit) { imit.Forma(imit.formas.Length - 1); imit.Velocidad(1f); }
            if (!yaEstaba)
            {
                Vector3 a1 = j.transform.position + fuera * 1f; a1.y = b.min.y;
                imitador.transform.SetPositionAndRotation(a1, Quaternion.LookRotation(-fuera, Vector3.up));
            }
        }
        if (cual == "armario") Sonar("puerta_golpe", 1f);

        if (Silencio.I && Silencio.I.Activo) Silencio.I.Parar();
        j.SoloMirar = false;
        yield return Muerte(false, true);
    }

    private IEnumerator SubirAtico()
    {
        Jugador j = Jugador.I;
        j.Bloqueado = true;
        Sonar("escalera_madera", 0.8f);
        yield return Fundido.I.A(1f, 0.5f);
        if (luzAtico) luzAtico.SetActive(true);
        // Night attic lights only while the moon is enabled. They are switched off on the way down
        // in every case.
        if (luna && luna.enabled) LucesAticoNoche(true);
        if (notaAtico) notaAtico.SetActive(true);
        j.GetComponent<CharacterController>().enabled = false;
        // The body goes 0.75 m below the point and the camera 0.75 m above the body, so the eyes
        // land exactly on puntoAtico. Only the yaw of the point is kept.
        if (puntoAtico) j.transform.SetPositionAndRotation(puntoAtico.position - Vector3.up * 0.75f, Quaternion.Euler(0f, puntoAtico.eulerAngles.y, 0f));
        j.camara.localPosition = new Vector3(0f, 0.75f, 0f);
        j.SoloMirar = true;
        yield return new WaitForSeconds(EXTRA_SUSTO);
        yield return Fundido.I.A(0f, EXTRA_SUSTO);
        j.Bloqueado = false;
    }

    // Bajar del ático al pasillo
    private IEnumerator BajarAtico()
    {
        Jugador j = Jugador.I;
        j.Bloqueado = true;
        Sonar("escalera_madera", 0.8f);
        yield return Fundido.I.A(1f, 0.5f);
        if (luzAtico) luzAtico.SetActive(false);
        LucesAticoNoche(false);
        j.SoloMirar = false;
        Activar("bajar", false);
        Poner(puntoPasillo);
        yield return new WaitForSeconds(0.4f);
        yield return Fundido.I.A(0f, EXTRA_SUSTO);
        j.Bloqueado = false;
    }

    // Grabación de prueba: un barrido desde fuera, encuadrado hacia la puerta de entrada
    private IEnumerator CintaDePrueba()
    {
        CamaraVHS camara = CamVHS();
        camara.Borrar();
        Vector3 destino = puertaEntrada ? Caja(puertaEntrada.gameObject).center : puntoPorche ? puntoPorche.position : Vector3.zero;
        Vector3 base0 = puntoPorche ? puntoPorche.position : destino;
        Vector3 fuera = base0 - destino;
        fuera.y = 0f;
        // The porch and the target can coincide, for example with no door, where base0 falls back
        // to destino. In that case the camera backs off along -Z.
        if (fuera.sqrMagnitude < 0.01f) fuera = Vector3.back;
        fuera.Normalize();
        Vector3 posGrab = base0 + fuera * 7f;
        posGrab.y = (puntoPorche ? puntoPorche.position.y : 0f) + 1.55f;                 // a la altura de los ojos sobre el suelo de fuera
        // Casts from 5 m above, 20 m down, on all layers and ignoring triggers. On a miss, the
        // porch-based height stays.
        if (Physics.Raycast(posGrab + Vector3.up * 5f, Vector3.down, out RaycastHit alSuelo, 20f, ~0, QueryTriggerInteraction.Ignore)) posGrab.y = alSuelo.point.y + 1.55f;
        int n = 300;
        for (int i = 0; i < n; i++)
        {
            // k runs from 0 to 1 inclusive over 300 frames. The sideways offset is 0 at both ends
            // and 2.5 m at k = 0.5. The yaw swings +38° at k = 0.25 and −38° at k = 0.75. The −2°
            // pitch tilts slightly upward.
            float k = i / (float)(n - 1);
            Vector3 pos = posGrab + Vector3.Cross(Vector3.up, fuera) * Mathf.Sin(k * Mathf.PI) * 2.5f;
            Quaternion giro = Quaternion.LookRotation((destino - pos).normalized) * Quaternion.Euler(-2f, Mathf.Sin(k * Mathf.PI * 2f) * 38f, 0f);
            camara.posiciones.Add(pos);
            camara.giros.Add(giro);
            camara.fovs.Add(55f);
        }
        yield return VerGrabacion();
    }

    // Sube al ático y muere allí
    private IEnumerator SubirYMorir()
    {
        yield return SubirAtico();
        yield return new WaitForSeconds(0.5f);
        yield return Muerte(false);
    }

    // Herramienta del configurador: monta un susto concreto sin pasar por la escena de antes
    public void ProbarSusto(string tipo)
    {
        // Stops every coroutine on this component, including Tension and Tiron started from here.
        // The lines below undo what they may have left behind.
        StopAllCoroutines();
        // que no quede nada de la prueba anterior
        LimpiarMuerte();
        if (Silencio.I) Silencio.I.Parar();
        caraRotaOn = false;
        if (vhs) vhs.SetFloat("_CaraRotura", 0f);
        Glitch(0f);
        Desenfocar();
        foreach (AudioSource a in GetComponents<AudioSource>())
            if (a.clip && a.clip.name == "latido") Destroy(a);
        if (tipo == "atico") { StartCoroutine(SubirYMorir()); return; }
        if (tipo == "cinta") { StartCoroutine(CintaDePrueba()); return; }
        if (tipo == "mano") { StartCoroutine(PruebaMano()); return; }
        if (tipo == "persecucion")
        {
            // Te planta a 3,6 m de la puerta de entrada, mirando al porche, y empieza la persecución.
            Jugador j = Jugador.I;
            j.Bloqueado = true;
            if (puertaEntrada && puntoPorche)
            {
                Vector3 c = Caja(puertaEntrada.gameObject).center;
                Vector3 f = c - puntoPorche.position; f.y = 0f; f.Normalize();
                CharacterController cc = j.GetComponent<CharacterController>();
                if (cc) cc.enabled = false;
                Vector3 pp = c + f * 3.6f;
                // Keeps the current feet height. The door centre sits mid-door, not on the floor.
                pp.y = j.transform.position.y;
                j.transform.SetPositionAndRotation(pp, Quaternion.LookRotation(-f, Vector3.up));   // mirando al porche
                j.camara.localRotation = Quaternion.identity;
                if (cc) cc.enabled = true;
            }
            StartCoroutine(Persecucion());
            return;
        }
        if (tipo == "puerta" && puertaEntrada && puntoPorche)
        {
            // te sitúa delante de la puerta y mirando al porche: si no, el jumpscare queda a un lado y no se ve
            Jugador j = Jugador.I;
            Vector3 dentro = Caja(puertaEntrada.gameObject).center;
            Vector3 f = dentro - puntoPorche.position; f.y = 0f; f.Normalize();
            CharacterController cc = j.GetComponent<CharacterController>();
            if (cc) cc.enabled = false;
            Vector3 pp = dentro + f * 1.2f; pp.y = j.transform.position.y;
            j.transform.SetPositionAndRotation(pp, Quaternion.LookRotation(-f, Vector3.up));
            j.camara.localRotation = Quaternion.identity;
            if (cc) cc.enabled = true;
        }
        // "puerta" also reaches this line after repositioning. "puerta_sola" and any unrecognised
        // tipo start without repositioning.
        StartCoroutine(AbrirYMorir(tipo == "puerta_sola"));
    }

    private IEnumerator Muerte(bool enLaPuerta, bool alcanzado = false)
    {
        Jugador j = Jugador.I;
        j.Bloqueado = true;
        j.SoloMirar = false;
        Desenfocar();
        Interaccion.Escondido = false;                                             // el silencio se acabó
        if (Silencio.I && Silencio.I.Activo) Silencio.I.Parar();
        if (enLaPuerta && puertaEntrada)
        {
            puertaEntrada.cerradaConLlave = false;
            if (!puertaEntrada.abierta) puertaEntrada.AbrirDeGolpe(puertaEntrada.anguloAbierta);   // si estaba cerrada, se abre de golpe
            Sonar("puerta_golpe", 1f);
            StartCoroutine(Tiron(0.7f, 0.25f));
            yield return new WaitForSeconds(0.45f);
        }
        // Scare index: 1 at the door, 0 when caught hiding, 2 otherwise.
        yield return Jumpscare(enLaPuerta ? 1 : (alcanzado ? 0 : 2));
        yield return FinCinta(j);
    }

    private IEnumerator ApagarLuz(Light l, float seg)
    {
        if (!l) yield break;
        float i0 = l.intensity;
        // A seg of 0 skips the fade and destroys the light at once. The loop also ends if the
        // light is destroyed elsewhere. The whole GameObject is removed, as with lights made by
        // LuzDeSusto.
        for (float t = 0; t < seg && l; t += Time.deltaTime) { l.intensity = Mathf.Lerp(i0, 0f, t / seg); yield return null; }
        if (l) Destroy(l.gameObject);                          // limpia la luz
    }

    // Gira al muñeco -solo en planta, sin que se hunda- para que su cara quede encarada a tus ojos en el instante del golpe
    private void CaraHacia(Vector3 ojo, System.Func<Vector3> cara, float extra = 0f)
    {
        Transform cabeza = Cabeza(imitador);
        Transform headfront = HuesoI("headfront");
        Vector3 f;
        if (headfront && cabeza) f = headfront.position - cabeza.position;        // su frente real: hacia donde miran los ojos
        else if (cabeza) f = cabeza.forward;
        else return;
        f.y = 0f;
        Vector3 a = ojo - cara();
        a.y = 0f;
        if (f.sqrMagnitude < 0.00001f || a.sqrMagnitude < 0.00001f) return;
        // gira sobre el punto de la cara, no sobre los pies
        float giro = Vector3.SignedAngle(f, a, Vector3.up);
        Vector3 c = cara();
        imitador.transform.RotateAround(c, Vector3.up, giro + extra);
    }

    // Rotura del visor sobre la cara: _CaraUV lleva la posición de la cara en el visor y el radio del agujero,
    // _CaraRotura la fuerza del efecto, que parpadea mientras la cara está en pantalla.
    private IEnumerator CaraRota(Camera c, System.Func<Vector3> cara)
    {
        while (caraRotaOn && c)
        {
            Vector3 vp = c.WorldToViewportPoint(cara() - Vector3.up * 0.13f);
            // el radio sale de la altura visible a esa distancia
            float anchuraFoto = 2f * Mathf.Max(0.15f, vp.z) * Mathf.Tan(c.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float r = Mathf.Clamp(0.33f / anchuraFoto, 0.08f, 0.85f);
            // Zero when the face is behind the camera or more than 10% outside the viewport.
            // Otherwise 0.65, raised to 1.0 on about 30% of frames to make it flicker.
            float pulso = (vp.z > 0f && vp.x > -0.1f && vp.x < 1.1f && vp.y > -0.1f && vp.y < 1.1f) ? (0.65f + (Random.value < 0.3f ? 0.35f : 0f)) : 0f;
            if (vhs)
            {
                vhs.SetVector("_CaraUV", new Vector4(vp.x, vp.y, r, 0f));
                vhs.SetFloat("_CaraRotura", pulso);
            }
            yield return null;
        }
        if (vhs) vhs.SetFloat("_CaraRotura", 0f);
    }

    private Transform HuesoI(string n)
    {
        foreach (Transform t in imitador.GetComponentsInChildren<Transform>(false))
        { if (t.name == n || t.name.EndsWith(":" + n)) { return t; } }
        return null;
    }

    // Cuánto sube la cara sobre el hueso, medido en la malla visible del muñeco
    private float SubeCaraDe(Transform hueso)
    {
        float dist = 0.17f;
        if (!hueso) return dist;
        float coronilla = float.MinValue;
        foreach (Renderer r in imitador.GetComponentsInChildren<Renderer>())
            if (r.enabled && r.gameObject.activeInHierarchy) coronilla = Mathf.Max(coronilla, r.bounds.max.y);
        if (coronilla > hueso.position.y)
            dist = Mathf.Max(0.05f, coronilla - hueso.position.y - 0.2f);   // 0,2 por debajo del punto más alto
        return dist;
    }
    private Light LuzDeSusto(Transform cam, float intensidad)
    {
        GameObject go = new GameObject("Luz_susto");
        Light l = go.AddComponent<Light>();
        l.type = LightType.Spot;
        l.color = new Color(0.72f, 0.8f, 1f);                      // fría, de linterna
        l.intensity = intensidad; l.range = 3.8f; l.spotAngle = 70f; l.innerSpotAngle = 25f;
        l.shadows = LightShadows.None; l.renderMode = LightRenderMode.ForcePixel;
        // worldPositionStays false, so the pose below is relative to the camera: 0.2 m up, 0.05 m
        // right, pitched 10° down.
        l.transform.SetParent(cam, false);
        l.transform.localPosition = new Vector3(0.05f, 0.2f, 0f);
        l.transform.localRotation = Quaternion.Euler(10f, 0f, 0f);  // apunta al bicho que tienes delante
        return l;
    }

    private AudioSource Latido()
    {
        AudioSource s = gameObject.AddComponent<AudioSource>();
        s.clip = S("latido"); s.loop = true; s.volume = 0.9f; s.spatialBlend = 0f;
        if (s.clip) s.Play();
        return s;
    }

    // Prepara la cabeza estirable y el brazo IK del muñeco para el susto
    private (EstirarCabeza, BrazoIK) PrepararBicho()
    {
        Transform cabeza = Cabeza(imitador);
        // Only a bone whose name contains "head", in any case, is stretched.
        if (!cabeza || !cabeza.name.ToLowerInvariant().Contains("head")) cabeza = null;
        EstirarCabeza e = null;
        if (cabeza)
        {
            e = cabeza.GetComponent<EstirarCabeza>();            // puede estar de una vez anterior: reutilízalo y resetéalo
            if (!e) e = cabeza.gameObject.AddComponent<EstirarCabeza>();
            e.eje = imitador.transform;
            e.factor = 1f;
            e.inclinar = 0f; e.ladear = 0f;
        }
        BrazoIK brazo = imitador.GetComponent<BrazoIK>();
        if (!brazo) brazo = imitador.AddComponent<BrazoIK>();
        brazo.hombro = HuesoI("RightArm");
        brazo.codo = HuesoI("RightForeArm");
        brazo.mano = HuesoI("RightHand");
        brazo.peso = 0f;
        brazo.polo = Vector3.down;
        return (e, brazo);
    }

    // Deja al bicho sin el estirado, el brazo y el giro del susto
    private void SoltarBicho(EstirarCabeza e, BrazoIK ik)
    {
        if (e) { e.factor = 1f; e.inclinar = 0f; e.ladear = 0f; }
        if (ik) ik.peso = 0f;
        // Sets world rotation to identity; it does not restore the facing before the scare.
        imitador.transform.rotation = Quaternion.identity;
    }

    // Fin de la cinta: corte, títulos y rebobinado a la noche 4
    private IEnumerator FinCinta(Jugador j)
    {
        Glitch(0f);
        // Instant black with no fade, so the cut hides the mimic disappearing.
        Fundido.I.negro.alpha = 1f;
        if (tension) { tension.Stop(); tension.volume = 0f; }
        Musica.Tension(0f);
        if (imitador) imitador.SetActive(false);
        Sonar("cinta_corte", 0.8f);
        Tareas.I.Limpiar();
        yield return new WaitForSeconds(1.2f);
        yield return Fundido.I.Titulo("FIN DE LA CINTA", "END OF TAPE", "Daniel Moreno sigue desaparecido.", "Daniel Moreno is still missing.", 4f);
        yield return Fundido.I.Titulo("Rebobinando...", "Rewinding...", "", "", 1.5f);
        // The hiding place and the attic moved the camera, so eye height is restored before the
        // night restarts.
        j.camara.localPosition = new Vector3(0f, j.alturaOjos, 0f);
        j.camara.localRotation = Quaternion.identity;
        reintentosN4++;
        yield return Noche4();
    }

    private IEnumerator FinalBueno()
    {
        Jugador j = Jugador.I;
        j.Bloqueado = true;
        Enfocar(policia);
        Personaje cop = policia ? policia.GetComponent<Personaje>() : null;
        if (cop) cop.Animar("quieto", 0f);
        D("AGENTE: Tranquilo, chico. Ya está. ¿Estás herido?", "OFFICER: Easy, kid. It's over. Are you hurt?");
        if (Prueba.Activa) StartCoroutine(AvisoTras("sheriff", 1.4f));
        // With 5 or more recorded clues, a third option appears that skips straight to FinalCinta.
        if (PistasGrabadas >= 5)
        {
            // Con suficientes pistas grabadas aparece la opción de levantar la cámara
            yield return Callar();
            yield return Narrador.I.Elegir(new[] { "Yo... no. Creo que no.", "¿Lo han visto? Había algo ahí fuera.", "( Levantar la cámara )" },
                                           new[] { "I... no. I don't think so.", "Did you see it? There was something out there.", "( Raise the camcorder )" });
            // A negative Elegido is treated as the first answer.
            eleccion = Mathf.Max(0, Narrador.I.Elegido);
            if (eleccion == 2)
            {
                Narrador.I.Saltar();              // que el narrador no hable encima del final
                yield return FinalCinta();
                yield break;
            }
            if (eleccion == 0) D("Yo... no. Creo que no.", "I... no. I don't think so.");
            else D("¿Lo han visto? Había algo ahí fuera.", "Did you see it? There was something out there.");
        }
        else
        {
            yield return Responder(("Yo... no. Creo que no.", "I... no. I don't think so."),
                                   ("¿Lo han visto? Había algo ahí fuera.", "Did you see it? There was something out there."));
        }
        if (eleccion == 1) D("AGENTE: Aquí no hay nadie, chico. Solo tú.", "OFFICER: There's nobody here, kid. Just you.");
        D("AGENTE: Venga, vámonos. Tu madre te está esperando.", "OFFICER: Come on, let's go. Your mom's waiting.");
        yield return Callar();
        Desenfocar();
        yield return new WaitForSeconds(1f);
        yield return Fundido.I.A(1f, 2.5f);
        // Epílogo en negro: puertas del coche, motor, perro.
        Sonar("puertas_coche", 0.8f);
        yield return new WaitForSeconds(1.4f);
        Sonar("motor_coche", 0.35f);
        yield return new WaitForSeconds(2.2f);
        Duke("perro_aullido", 0.9f);
        yield return new WaitForSeconds(4.2f);
        D("AGENTE: Hace mucho frío aquí fuera, hijo.", "OFFICER: It's so cold out here, son.");
        yield return Callar();
        yield return new WaitForSeconds(2f);

        Tareas.I.Limpiar();
        this.Ambiente(null, 0.5f);
        yield return Fundido.I.Titulo("El sheriff Barlow llegó a la cabaña a las 6:10. No había mandado a nadie.",
                                      "Sheriff Barlow reached the cabin at 6:10 a.m. He hadn't sent anyone.",
                                      "Daniel Moreno sigue desaparecido.", "Daniel Moreno is still missing.", 5.5f);
        yield return new WaitForSeconds(1f);

        // La coda de la cinta: la cámara del trípode, y él en la ventana mirándola
        Camera camPrincipal = j.camara.GetComponent<Camera>();
        if (camaraTripode && imitador && puntoVentana)
        {
            Sonar("cinta_ruido", EXTRA_SUSTO);
            AjustarTripode();
            camPrincipal.enabled = false;
            camaraTripode.enabled = true;
            Luces(false);
            Fuego(false);
            imitador.SetActive(true);
            if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("quieto", 0f); }
            imitador.transform.SetPositionAndRotation(puntoVentana.position, Quaternion.LookRotation(camaraTripode.transform.position - puntoVentana.position, Vector3.up));
            Vector3 mirar = imitador.transform.eulerAngles;
            // Keeps only yaw, dropping the pitch LookRotation adds when the tripod is higher or
            // lower than the window.
            imitador.transform.eulerAngles = new Vector3(0f, mirar.y, 0f);                       // de pie, recto: no prono
            cinta.Poner(new System.DateTime(1994, 11, 15, 4, 12, 0));                            // 4:12
            yield return Fundido.I.A(0f, 0.3f);
            yield return new WaitForSeconds(4.5f);
            StartCoroutine(Tiron(1f, EXTRA_SUSTO));
            yield return new WaitForSeconds(0.3f);
            // Goes black before switching cameras so the switch is never seen. The main camera is
            // re-enabled below even when the coda is skipped.
            Fundido.I.negro.alpha = 1f;
            camaraTripode.enabled = false;
            imitador.SetActive(false);
        }
        camPrincipal.enabled = true;
        yield return new WaitForSeconds(1.5f);

        yield return Cierre(3);
    }

    private CamaraVHS CamVHS()
    {
        if (!CamaraVHS.I) gameObject.AddComponent<CamaraVHS>();
        CamaraVHS camara = CamaraVHS.I;
        // Gives the camera this script's vhs material only when it has none.
        if (camara && !camara.vhs) camara.vhs = vhs;
        return camara;
    }
}
