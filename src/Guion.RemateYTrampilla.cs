/*
 * Stages two scripted endings with the mimic creature, imitador. RemateFormaReal(f) hides the
 * screen in black and places the creature at a spot chosen by f, frozen on the first frame of its
 * clip. It then lowers the creature under any ceiling, aims the tripod camera at its face and
 * plays the shot for dur seconds. Afterwards it restores the tripod, the player camera and every
 * hidden renderer. SustoTrampilla instead drives the player's own camera: sounds at the attic
 * hatch, the creature placed face to face, a lunge, then a cut to black. Both read the face point
 * through CaraSobre on every call, so the aim follows the animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

public partial class Guion : MonoBehaviour
{
    // Lo que leen PuntoCaraRemate y PuntoCaraTrampilla: el guion, el hueso de la cabeza del bicho y cuánto sube la cara sobre él.
    struct CaraRemate { public Guion guion; public Transform hueso; public float sube; }
    /// <summary>
    /// Same three fields as CaraRemate; SustoTrampilla fills it and passes it by ref to
    /// PuntoCaraTrampilla.
    /// </summary>
    struct CaraTrampilla { public Guion guion; public Transform hueso; public float sube; }

    /// <summary>
    /// f picks the spot: 0 beside the rocking chair, 1 on the porch outside the latch, 2 at the
    /// front window when puntoVentana is set, and anything else (including 2 without puntoVentana)
    /// just inside the opened door, using the crawling clip.
    /// </summary>
    private IEnumerator RemateFormaReal(int f)
    {
        // s is created before the guard; hueso and sube are only filled once the creature has been
        // placed and sunk.
        CaraRemate s = new CaraRemate { guion = this };
        // If any needed reference is missing, the method leaves before the screen, the tasks or
        // the player are touched.
        if (!imitador || !imit || imit.formas == null || imit.formas.Length == 0 || !imit.formas[0]
            || !camaraTripode || !puertaEntrada || !puntoPorche) yield break;

        Jugador jug = Jugador.I;
        Camera camJug = jug.camara.GetComponent<Camera>();
        Camera camTrip = camaraTripode;
        // Tripod pose and field of view are saved here and put back after the cut.
        Vector3 pos0 = camTrip.transform.position;
        Quaternion rot0 = camTrip.transform.rotation;
        float fov0 = camTrip.fieldOfView;
        // The screen stays black from here until the shot starts, so every move and measurement
        // below is hidden.
        Fundido.I.negro.alpha = 1f;
        Glitch(0f);
        Tareas.I.Limpiar();
        if (Narrador.I) Narrador.I.Saltar();
        Interaccion.Sentado = false;
        jug.Bloqueado = true;
        // LuzRemate receives this list; every object it holds is destroyed after the cut.
        List<Object> temporal = new List<Object>();

        // These are the chair-form defaults. Each branch below sets piePt and mira and overrides
        // distRem and bajaRem, only the last changes clip, reptar and dur, and fov stays 46 for
        // every form.
        Vector3 cerrojo = Vector3.zero, fuera;
        float distRem = 2.1f, bajaRem = 1.45f;
        float fov = 46f;
        string clip = "remate_cabeza";
        bool reptar = false;
        float dur = 2.3f;
        bool enMecedora = false;

        // ---- el cerrojo y hacia dónde mira desde el porche ----
        if (puertaEntrada.abierta) puertaEntrada.CerrarDeGolpe();
        yield return null;       // que la puerta aplique el ángulo y los triggers
        // Pushes the moved door into the physics scene before the door's box is read and the
        // ceiling ray is cast.
        UnityEngine.Physics.SyncTransforms();
        cerrojo = Caja(puertaEntrada.gameObject).center;
        // fuera is the flat direction from the latch to the porch; if the two are within 10 cm
        // (sqrMagnitude 0.01), fueraCasa is used instead.
        fuera = puntoPorche.position - cerrojo;
        fuera.y = 0f;
        if (fuera.sqrMagnitude < 0.01f) fuera = fueraCasa;
        fuera.Normalize();
        Vector3 dentro = -fuera;
        // lado is horizontal and perpendicular to fuera: for fuera (0,0,1), up × fuera gives
        // (1,0,0).
        Vector3 lado = Vector3.Cross(Vector3.up, fuera);
        Color azul = new Color(0.62f, 0.72f, 1f);
        Color naranja = new Color(1f, 0.58f, 0.32f);

        yield return new WaitForSeconds(0.7f);

        // Cada forma se queda en su rincón: nada convergiendo a un punto.
        Vector3 piePt;
        Vector3 mira;
        if (f == 0)
        {
            // en la casa, junto a la mecedora
            Transform meci = Buscar("Mecedora");
            // Without a chair, a 1 m box around puntoSalon is used, so haciaMec comes out near
            // zero and falls back to dentro.
            Bounds cm = meci ? Caja(meci.gameObject) : new Bounds(puntoSalon.position, Vector3.one);
            Vector3 haciaMec = puntoSalon.position - cm.center;
            haciaMec.y = 0f;
            if (haciaMec.sqrMagnitude < 0.05f) haciaMec = dentro;
            haciaMec.Normalize();
            // The feet go 0.65 m behind the chair centre, on the far side from puntoSalon, facing
            // toward it.
            piePt = AlSuelo(cm.center - haciaMec * 0.65f);
            mira = haciaMec;       // el "paso": viene hacia Layla
            // The camera sits outside the chair box along haciaMec: extents (0.4,0.5,0.3) and
            // haciaMec (1,0,0) give 0.65 + 0.4 + RemateMecDist.
            distRem = 0.65f + Mathf.Abs(Vector3.Dot(cm.extents, new Vector3(Mathf.Abs(haciaMec.x), 0f, Mathf.Abs(haciaMec.z)))) + RemateMecDist;
            bajaRem = Mathf.Max(0.55f, cm.max.y - piePt.y - RemateMecBaja);   // al sentarse cae a su altura, no la rebasa
            enMecedora = true;
            // fuego y llamas encendidos
            Fuego(true);
            Llamas(true);
            LuzRemate(temporal, cm.center + haciaMec * 1.2f + Vector3.up * 0.9f, naranja, 2.2f, 5f);
            LuzRemate(temporal, piePt - haciaMec * 0.9f + lado * EXTRA_SUSTO + Vector3.up * 2.1f, azul, 2.4f, 3.2f);
        }
        else if (f == 1)
        {
            // Feet 1.05 m out from the latch, facing outward and turned a quarter of lado to the
            // side.
            piePt = AlSuelo(cerrojo + fuera * 1.05f);
            mira = (fuera + lado * 0.25f).normalized;
            distRem = 2.5f;
            bajaRem = 1.35f;
            LuzRemate(temporal, piePt + mira * 1.4f + Vector3.up * 2.6f + lado * 0.8f, azul, 5.5f, 5f);
            LuzRemate(temporal, piePt - mira * 0.4f + Vector3.up * 2.4f - lado * 1f, new Color(0.45f, 0.5f, 0.7f), 2.5f, 3f);
        }
        else if (f == 2 && puntoVentana)
        {
            // ventana de la sala delantera: entra por el cristal que da a la calle
            Vector3 vent = puntoVentana.position;
            Bounds cas = CasaB();
            // haciaFuera points from the house centre out through the window; ladoV shifts the
            // feet 0.45 m sideways.
            Vector3 haciaFuera = vent - cas.center;
            haciaFuera.y = 0f;
            haciaFuera.Normalize();
            Vector3 ladoV = Vector3.Cross(Vector3.up, haciaFuera);
            piePt = AlSuelo(vent + haciaFuera * 0.75f + ladoV * 0.45f);
            mira = (haciaFuera + ladoV * 0.35f).normalized;  // ventana adentro + un paso hacia Layla: viene por ahí
            distRem = 2.6f;
            bajaRem = 1.4f;
            // Y las dos tablas fuera antes del plano, para que no las atraviese
            foreach (GameObject t in tablasVentanas) if (t) t.SetActive(false);
            LuzRemate(temporal, vent - haciaFuera * EXTRA_SUSTO + Vector3.up * 1.4f, naranja, 3.2f, 4f);
            LuzRemate(temporal, piePt + mira * 1.3f + Vector3.up * 2.5f - ladoV * 0.7f, azul, 3.3f, 4.5f);
        }
        else
        {
            // The last form comes in through the doorway, so the door is flung open and the
            // creature crawls outward toward the camera.
            if (!puertaEntrada.abierta) puertaEntrada.AbrirDeGolpe(puertaEntrada.anguloAbierta);
            piePt = AlSuelo(cerrojo + dentro * EXTRA_SUSTO);
            mira = fuera;
            distRem = 3f;
            bajaRem = 1.5f;
            clip = "remate_paso";
            reptar = true;
            dur = 2.2f;
            Luces(true);
            BajarFarolPorche(0.3f);
            LuzRemate(temporal, cerrojo + dentro * 2.2f + Vector3.up * 1.8f, naranja, 4.5f, 6f);
            LuzRemate(temporal, cerrojo + fuera * 1.5f + Vector3.up * 1.9f + lado * 0.4f, azul, 4.5f, 3.6f);
        }

        // ---- el bicho en su sitio, congelado en el primer fotograma del clip ----
        imitador.transform.SetParent(null, true);
        imitador.SetActive(true);
        SiluetaNegra(imitador, false);
        imit.Forma(0);
        imit.Velocidad(1f);
        // Speed 0 plus Update(0) evaluates the first frame of the clip without advancing it, so
        // bounds and the head bone are measured in that pose.
        imit.Animar(clip, 0f);
        foreach (Animator an in imitador.GetComponentsInChildren<Animator>())
        {
            an.speed = 0f;
            an.Update(0f);
        }
        imitador.transform.SetPositionAndRotation(piePt, Quaternion.LookRotation(mira, Vector3.up));
        // After one frame the animators are evaluated again at the new position, so the renderer
        // bounds read below match it.
        yield return null;

        foreach (Animator an in imitador.GetComponentsInChildren<Animator>()) an.Update(0f);

        // que no atraviese el techo (ni el dintel, si entra por la puerta)
        float altoBicho = float.MinValue;
        foreach (Renderer rd in imitador.GetComponentsInChildren<Renderer>())
            if (rd.enabled) altoBicho = Mathf.Max(altoBicho, rd.bounds.max.y);
        // The ceiling defaults to 9 m above the feet; a hit within 6 m upward, ignoring triggers,
        // lowers it, but a first hit on the creature itself leaves the default.
        float techo = piePt.y + 9f;
        if (UnityEngine.Physics.Raycast(piePt + Vector3.up * EXTRA_SUSTO, Vector3.up, out RaycastHit golpe, 6f, -1, QueryTriggerInteraction.Ignore)
            && !golpe.transform.IsChildOf(imitador.transform))
            techo = golpe.point.y;
        // When crawling through the door, the door box top also caps the height.
        if (reptar) techo = Mathf.Min(techo, Caja(puertaEntrada.gameObject).max.y);
        // Example: a top at 2.9 and a ceiling at 2.7 give 2.9 − 2.64 = 0.26 m of sinking, which
        // leaves a 6 cm gap.
        float hundido = Mathf.Max(0f, altoBicho - (techo - 0.06f));
        imitador.transform.position -= Vector3.up * hundido;

        // The face is measured after sinking, so the camera aims at where the face really is.
        s.hueso = Cabeza(imitador);
        s.sube = SubeCaraDe(s.hueso);
        Vector3 cara = PuntoCaraRemate(ref s);

        // ---- la cámara del trípode ----
        Vector3 camPos = piePt + mira * distRem;
        // A sunk creature (outside the chair form) gets the camera 15 cm below its face; otherwise
        // the height is bajaRem above the feet.
        camPos.y = hundido > 0f && !enMecedora ? cara.y - 0.15f : piePt.y + bajaRem;
        Vector3 objetivo = cara + Vector3.down * 0.35f;
        camTrip.transform.SetPositionAndRotation(camPos, Quaternion.LookRotation(objetivo - camPos));
        camTrip.fieldOfView = fov;
        AjustarTripode();
        camJug.enabled = false;
        camTrip.enabled = true;

        // lo translúcido que quede entre la cámara y la cara se esconde durante el plano
        List<Renderer> escondidos = new List<Renderer>();
        // Both the face and the aim point are tested, so anything crossing either sight line is
        // caught.
        foreach (Vector3 punto in new Vector3[] { cara, objetivo })
        {
            Ray rayo = new Ray(camPos, (punto - camPos).normalized);
            float dist = Vector3.Distance(camPos, punto);
            foreach (Renderer rd in Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None))
            {
                if (!rd.enabled || rd is ParticleSystemRenderer || rd.transform.IsChildOf(imitador.transform)) continue;
                Material mat = rd.sharedMaterial;
                // Only materials drawn at render queue 2500 or later, after the opaque range,
                // count as see-through.
                if (!mat || mat.renderQueue < 2500) continue;
                // A coarse box test: a renderer whose bounds the ray enters before reaching the
                // point is disabled for the shot.
                if (rd.bounds.IntersectRay(rayo, out float cruce) && cruce < dist)
                {
                    rd.enabled = false;
                    escondidos.Add(rd);
                    Debug.Log("[Remate] translúcido delante, escondido durante el plano: " + rd.name + " (" + (rd.transform.parent ? rd.transform.parent.name : "-") + ")");
                }
            }
        }
        Debug.Log(string.Format("[Remate] final {0}: clip {1} · hundido {2:0.00} m · cara {3} · cámara {4}", f, clip, hundido, cara, camPos));

        // Unfreezes the animators, so the clip starts playing as the black lifts.
        foreach (Animator an in imitador.GetComponentsInChildren<Animator>()) an.speed = 1f;
        Sonar("cinta_ruido", 0.25f);
        // The glitch lasts a single frame, right as the fade is cleared.
        Glitch(EXTRA_SUSTO);
        Fundido.I.negro.alpha = 0f;
        yield return null;
        Glitch(0f);

        // ---- el plano ----
        bool sonado = false;
        bool avisado = false;
        // Saved so the crawl's forward movement can be undone after the cut; the sinking is kept.
        Vector3 posBicho = imitador.transform.position;
        for (float a = 0f; a < dur; a += Time.deltaTime)
        {
            // The head clip gets its crack, thud and shake once, at 0.62 s.
            if (clip == "remate_cabeza" && !sonado && a > 0.62f)
            {
                sonado = true;
                SonarEn("crujido_3", PuntoCaraRemate(ref s), 1f);
                Sonar("golpe_grave", 0.55f);
                StartCoroutine(Tiron(0.3f, 0.1f));
            }
            if (reptar)
            {
                // Crawl cycle of 1.5333 s with two pushes of 0.12 s each; at 3.1666667 m/s each
                // push moves about 0.38 m. sonado resets between pushes, so each push plays one
                // crack on its first frame.
                float ciclo = a % 1.5333333f;
                bool empuja = (ciclo > 0.2f && ciclo < 0.32f) || (ciclo > 0.83f && ciclo < 0.95f);
                if (empuja)
                {
                    imitador.transform.position += mira * 3.1666667f * Time.deltaTime;
                    if (!sonado)
                    {
                        sonado = true;
                        SonarEn("crujido_2", PuntoCaraRemate(ref s), 1f);
                    }
                }
                else sonado = false;
                // During the crawl, the camera eases toward a point 35 cm below the moving face at
                // a rate of 3 × deltaTime.
                Quaternion haciaCara = Quaternion.LookRotation(PuntoCaraRemate(ref s) + Vector3.down * 0.35f - camTrip.transform.position);
                camTrip.transform.rotation = Quaternion.Slerp(camTrip.transform.rotation, haciaCara, Time.deltaTime * 3f);
            }
            // Under test, a flag named after the form is raised partway through the shot.
            if (Prueba.Activa && !avisado && a > (clip == "remate_cabeza" ? 1.05f : 0.9f))
            {
                avisado = true;
                Prueba.Aviso = "remate_final_" + f.ToString();
            }
            yield return null;
        }

        // ---- corte y vuelta a la cámara del jugador ----
        Fundido.I.negro.alpha = 1f;
        Sonar("cinta_corte", 0.8f);
        Glitch(0f);
        imitador.SetActive(false);
        imitador.transform.position = posBicho;
        camTrip.enabled = false;
        camJug.enabled = true;
        camTrip.transform.SetPositionAndRotation(pos0, rot0);
        camTrip.fieldOfView = fov0;
        foreach (Object o in temporal) if (o) Destroy(o);
        foreach (Renderer rd in escondidos) if (rd) rd.enabled = true;
        SubirFarolPorche();
        yield return new WaitForSeconds(1f);
    }

    // ===================================================================
    //  FORMA 4 — ESCONDITE. Arañazos, golpe de la trampilla y el bicho
    //  aparece cara a cara. Corte negro.
    // ===================================================================
    private IEnumerator SustoTrampilla()
    {
        // Uses the player's own camera, keeping its field of view and local position so the shake
        // and zoom can be undone.
        CaraTrampilla s = new CaraTrampilla { guion = this };
        Jugador jug = Jugador.I;
        Transform cam = jug.camara;
        Camera camJ = cam.GetComponent<Camera>();
        float fov0 = camJ.fieldOfView;
        Vector3 loc0 = cam.localPosition;

        // Lights, flames and the torch go off, and the tension track is silenced.
        Luces(false); Llamas(false);
        Light lz = LuzLinterna(); if (lz) lz.enabled = false;
        if (tension) tension.volume = 0f;
        // The flat view direction, or the body's forward when the camera looks straight up or
        // down.
        Vector3 haciaCuarto = cam.forward; haciaCuarto.y = 0f;
        if (haciaCuarto.sqrMagnitude < 0.01f) haciaCuarto = jug.transform.forward;
        haciaCuarto.Normalize();
        GameObject armario = GameObject.Find("Trampilla_atico");
        // The sound point is the hatch renderer's centre; without it, 1.2 m above puntoPasillo;
        // without that, 1.1 m ahead and 0.7 m down.
        Vector3 puerta = (armario && armario.TryGetComponent(out Renderer r)) ? r.bounds.center
                       : (puntoPasillo ? puntoPasillo.position + Vector3.up * 1.2f
                       : cam.position + haciaCuarto * 1.1f - Vector3.up * 0.7f);
        Vector3 aE = puerta - cam.position; aE.y = 0f;
        // If the hatch lies within 70° of the view, haciaCuarto is turned to point away from it,
        // so the creature later appears on the side opposite the hatch.
        if (aE.sqrMagnitude > 0.01f && Vector3.Angle(haciaCuarto, aE) < 70f)
            haciaCuarto = -aE.normalized;
        AudioSource lat = Latido(); if (lat) lat.volume = 0.5f;

        yield return new WaitForSeconds(0.8f);
        SonarEn("aranazos_madera", puerta);
        yield return new WaitForSeconds(1.4f);
        // Golpe: la trampilla se abre
        SonarEn("golpe_trampilla", puerta);
        StartCoroutine(Tiron(0.5f, 0.2f));
        // Hiding the hatch object is the opening; it is shown again under the black at the end.
        if (armario) armario.SetActive(false);
        Quaternion cam0 = cam.rotation;
        for (float a = 0f; a < EXTRA_SUSTO; a += Time.deltaTime)
        {
            // Eased turn toward the hatch over EXTRA_SUSTO seconds, starting from the saved
            // rotation.
            cam.rotation = Quaternion.Slerp(cam0, Quaternion.LookRotation(puerta - cam.position), Mathf.SmoothStep(0f, 1f, a / EXTRA_SUSTO));
            yield return null;
        }
        if (lat) lat.volume = 0.9f;
        // Heartbeat pitch rises from 1 to 1.3 over 2 s.
        for (float a = 0f; a < 2f; a += Time.deltaTime)
        {
            if (lat) lat.pitch = Mathf.Lerp(1f, 1.3f, a / 2f);
            yield return null;
        }
        SonarEn("crujido_2", cam.position + haciaCuarto * 0.8f + Vector3.up * 0.3f);
        yield return new WaitForSeconds(0.45f);

        imitador.SetActive(true);
        // The last form, in an idle pose.
        if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("quieto", 0f); }
        // Justo delante de quien mira hacia la trampilla, a un metro
        imitador.transform.SetPositionAndRotation(cam.position + haciaCuarto * 1f, Quaternion.LookRotation(-haciaCuarto, Vector3.up));
        // One frame passes so the pose applies before PrepararBicho and the head bone are read.
        yield return null;
        (EstirarCabeza ec, BrazoIK bi) = PrepararBicho();
        s.hueso = Cabeza(imitador);
        s.sube = SubeCaraDe(s.hueso);
        // Encaje: la CARA (no la cabeza) a 72 cm, mirando y a tiro; ojos a su altura de grito
        imitador.transform.position += cam.position + haciaCuarto * 0.72f - Vector3.up * 0.04f - PuntoCaraTrampilla(ref s);
        Vector3 aVistaE = cam.position - PuntoCaraTrampilla(ref s); aVistaE.y = 0f;
        // Turning about the face point faces the body toward the camera without moving the face.
        if (aVistaE.sqrMagnitude > 1e-5f)
            imitador.transform.RotateAround(PuntoCaraTrampilla(ref s), Vector3.up, Vector3.SignedAngle(imitador.transform.forward, aVistaE, Vector3.up));
        // Created off; it comes on after 0.45 s of the 0.7 s turn toward the face.
        Light luzS = LuzDeSusto(cam, 1.1f); luzS.enabled = false;
        if (ec) ec.factor = 1.12f;
        Quaternion rotCamE = cam.rotation;
        for (float a = 0f; a < 0.7f; a += Time.deltaTime)
        {
            cam.rotation = Quaternion.Slerp(rotCamE, Quaternion.LookRotation(PuntoCaraTrampilla(ref s) - cam.position), Mathf.SmoothStep(0f, 1f, a / 0.7f));
            if (a > 0.45f) luzS.enabled = true;
            yield return null;
        }
        Sonar("susto_grito");
        Sonar("golpe_grave");
        if (Prueba.Activa) Prueba.Aviso = "susto_atico";
        if (lat) { lat.Stop(); Destroy(lat); }
        // For 0.95 s: fast tracking, the head factor rising to 1.4 within 0.2 s, the view
        // narrowing to 74% within 0.1 s, a 1.4 cm shake, and a glitch spike on about 12% of
        // frames.
        for (float a = 0f; a < 0.95f; a += Time.deltaTime)
        {
            if (ec) ec.factor = 1f + 0.4f * Mathf.SmoothStep(0f, 1f, a / 0.2f);
            cam.rotation = Quaternion.Slerp(cam.rotation, Quaternion.LookRotation(PuntoCaraTrampilla(ref s) - cam.position), Time.deltaTime * 25f);
            camJ.fieldOfView = Mathf.Lerp(fov0, fov0 * 0.74f, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(a / 0.1f)));
            cam.localPosition = loc0 + Random.insideUnitSphere * 0.014f;
            Glitch(Random.value < 0.12f ? 0.55f : 0.04f);
            yield return null;
        }
        for (float a = 0f; a < 0.15f; a += Time.deltaTime)
        {
            // Each frame covers the gap to 10 cm in front of the lens, scaled by deltaTime over
            // the time left. Example: a 0.6 m gap, 0.1 s left and a 0.02 s frame move 0.12 m. The
            // Max and the Clamp01 stop the step from dividing by zero or overshooting.
            Vector3 hacia = cam.position + cam.forward * 0.1f - PuntoCaraTrampilla(ref s);
            imitador.transform.position += hacia * Mathf.Clamp01(Time.deltaTime / Mathf.Max(0.01f, 0.15f - a));
            camJ.fieldOfView = Mathf.Lerp(fov0 * 0.74f, fov0 * 0.56f, a / 0.15f);
            cam.localPosition = loc0 + Random.insideUnitSphere * 0.03f;
            Glitch(0.9f);
            yield return null;
        }
        // Under black, the face state is cleared, the creature is released, and the light, zoom,
        // shake and hatch are restored.
        Fundido.I.negro.alpha = 1f;
        Glitch(0f);
        caraRotaOn = false;
        Sonar("mordisco");
        SoltarBicho(ec, bi);
        Destroy(luzS.gameObject);
        camJ.fieldOfView = fov0;
        cam.localPosition = loc0;
        if (armario) armario.SetActive(true);   // reaparece cerrada bajo el negro
        yield return new WaitForSeconds(1.2f);
    }

    // La cara del bicho: «sube» por encima del hueso de la cabeza; sin hueso, a 2 m de los pies.
    // Se lee en cada llamada, así que sigue a la animación.
    Vector3 CaraSobre(Transform hueso, float sube) => hueso ? hueso.position + imitador.transform.up * sube
                                                           : imitador.transform.position + Vector3.up * 2f;
    // La cara en el remate y en la trampilla.
    private static Vector3 PuntoCaraRemate(ref CaraRemate s) => s.guion.CaraSobre(s.hueso, s.sube);
    /// <summary>
    /// s.guion provides the instance that CaraSobre needs, which is why both structs carry the
    /// Guion; apart from their names, the two structs are the same.
    /// </summary>
    private static Vector3 PuntoCaraTrampilla(ref CaraTrampilla s) => s.guion.CaraSobre(s.hueso, s.sube);
}
