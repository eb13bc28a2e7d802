/*
 * Scripts the outdoor scenes on Guion as coroutines and one per-frame check. After the shot,
 * TrasElDisparo turns the figure into a person, holds its hand to its chest through IK and runs it
 * along a CaminoSheriff path until it is hidden. SigiloFuera builds suspicion from sight and
 * noise, and sets pilladoFuera once suspicion is full. PilladoFuera and FinalHuida2 are the two
 * endings, and each calls FinSigilo first to reset the stealth fields. All of these share
 * imitador, imit, luzFigura and coche. When Prueba.Activa is set, Aviso markers are posted, keys
 * are held down and the truck drives itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class Guion : MonoBehaviour
{
    /// Se va. Sin perseguir ni ningún susto: deja un charco donde cae y huye
    /// fuera de la casa.
    IEnumerator TrasElDisparo()
    {
        
        // Exits before touching anything if the figure or its imit component is missing. pie and
        // rot are captured here, so the transformation, the ceiling check and the escape path all
        // start from the pose at the moment of the shot.
        if (!imitador || !imitador.activeSelf || !imit) yield break;
        var j = Jugador.I;
        Vector3 pie = imitador.transform.position;
        Quaternion rot = imitador.transform.rotation;

        // Una sola cosa en el aire por vez: el grito, y lo que cae al charco.
        SonarEn("grunido_cerca", pie + Vector3.up * 1.5f);

        StartCoroutine(Tiron(EXTRA_SUSTO, 0.30f));
        Glitch(0.5f);
        yield return new WaitForSeconds(0.12f);
        Glitch(0f);
        // Only lowers the light: an intensity already below 6.5 stays as it is.
        if (luzFigura && luzFigura.enabled) luzFigura.intensity = Mathf.Min(luzFigura.intensity, 6.5f);
        imit.Forma(0);
        imit.Velocidad(1f);
        imit.Animar("quieto", 0f);
        SiluetaNegra(imitador.gameObject, false);

        // De mancha a persona.
        yield return null;
        // Collected one frame after Forma(0). Renderers named Icosphere are left out. The same
        // list drives Transformar and the height check below.
        var reales = imitador.GetComponentsInChildren<Renderer>()
                             .Where(r => r.enabled && !r.name.StartsWith("Icosphere")).ToList();
        yield return Transformar(pie, rot, reales, 0.35f, 1.25f);

        // Si hay techo encima, se baja para que la forma quepa debajo.
        float alta = float.MinValue;
        // alta ends as the highest renderer top. With an empty list it stays float.MinValue, so
        // Max(0, …) below gives 0 and nothing moves.
        foreach (var r in reales) if (r && r.enabled) alta = Mathf.Max(alta, r.bounds.max.y);
        // Casts from 0.6 m above the feet, up to 6 m, ignoring triggers. Hits on the figure's own
        // children are excluded so it cannot count as its own ceiling.
        if (Physics.Raycast(pie + Vector3.up * 0.6f, Vector3.up, out var tTecho, 6f, ~0,
                            QueryTriggerInteraction.Ignore)
            && !tTecho.transform.IsChildOf(imitador.transform))
        {
            // Lowers by how far the top pokes through a point 6 cm under the ceiling. Example: top
            // at 2.40 and ceiling hit at 2.20 gives 2.40 - 2.14 = 0.26 m down.
            pie -= Vector3.up * Mathf.Max(0f, alta - (tTecho.point.y - 0.06f));
            imitador.transform.position = pie;
        }
        if (Prueba.Activa) Prueba.Aviso = "disparo_forma_real";

        // La mano va a la herida, en el pecho.
        var (estira, ik) = PrepararBicho();
        // Tries the bone names in turn; the first one found is the chest.
        Transform pecho = HuesoI("Spine02") ?? HuesoI("Spine2") ?? HuesoI("Spine01")
                                            ?? HuesoI("Spine1") ?? HuesoI("Spine");
        // A lambda so it is re-evaluated every frame and follows the moving chest. Aims 0.16 m in
        // front of the bone and 0.05 m to the figure's left; without a bone it uses 1.5 m above
        // the root.
        System.Func<Vector3> herida = () => (pecho ? pecho.position
                                                   : imitador.transform.position + Vector3.up * 1.5f)
                                            + imitador.transform.forward * 0.16f
                                            - imitador.transform.right * 0.05f;
        // Un charco donde cae.
        var charco = Charco(pie + Vector3.up * 0.3f);
        if (charco) Trasto(charco);

        // Se lleva la mano a la herida y luego se gira hacia el jugador.
        float t = 0f;
        // Holds the hand for 1.3 s. SmoothStep clamps, so the IK weight eases from 0 to 1 over the
        // first 0.45 s and then stays at 1.
        while (t < 1.3f) { ik.objetivo = herida(); ik.peso = Mathf.SmoothStep(0f, 1f, t / 0.45f); yield return null; t += Time.deltaTime; }
        // Flattened so the turn toward the camera happens only around the vertical axis.
        Vector3 haciaCam = j.camara.position - imitador.transform.position; haciaCam.y = 0f;
        var rJugador = Quaternion.LookRotation(haciaCam.normalized, Vector3.up);
        var rBicho = imitador.transform.rotation;
        Duke("perro_furia", 0.5f);
        t = 0f;
        int nFoto = 0;
        bool dispara = false;
        for (float c = 0f; c < 1.7f; c += Time.deltaTime)
        {
            // The turn completes in the first 0.35 s of the 1.7 s loop; after that the Slerp stays
            // at rJugador.
            imitador.transform.rotation = Quaternion.Slerp(rBicho, rJugador, Mathf.SmoothStep(0f, 1f, c / 0.35f));
            ik.objetivo = herida();
            // The dispara flag makes the crack sound and the jolt fire once, on the first frame
            // after 0.9 s.
            if (!dispara && c > 0.9f)
            {
                dispara = true;
                SonarEn("crujido_3", pie + Vector3.up * 1.8f);
                StartCoroutine(Tiron(0.35f, 0.12f));
            }
            // t is reused as the next snapshot time, so markers come roughly every 0.30 s and are
            // numbered 00, 01, and so on.
            if (Prueba.Activa && c > t) { t = c + 0.30f; Prueba.Aviso = $"disparo_mira_{nFoto++:00}"; }
            yield return null;
        }
        if (Prueba.Activa) Prueba.Aviso = "disparo_herido";

        // Huye corriendo hacia fuera de la casa, con un grito.
        SonarEn("susto_grito", pie + Vector3.up * 1.6f, 0.55f);
        yield return new WaitForSeconds(0.25f);
        // lateral is horizontal and perpendicular to fueraCasa. The goal is 17 times fueraCasa
        // outward plus 7 times lateral sideways, snapped to the ground.
        Vector3 lateral = Vector3.Cross(Vector3.up, fueraCasa);
        Vector3 pieSuelo = AlSuelo(pie);
        Vector3 meta = AlSuelo(pieSuelo + fueraCasa * 17f + lateral * 7f);

        var camino = CaminoSheriff(pieSuelo, meta);
        float largo = 0f;
        // Total 3D path length. It stays 0 for a path with fewer than two points; then the loop
        // below never runs and the figure is hidden at once.
        for (int i = 1; i < camino.Count; i++) largo += Vector3.Distance(camino[i - 1], camino[i]);
        foreach (var a in imitador.GetComponentsInChildren<Animator>()) a.speed = 1f;
        imit.Animar("remate_paso", 0.1f);
        imit.Velocidad(2.6f);
        SonarEn("pasos_porche", pie);
        // Con despacio no hay tensión que aguante: se le ve de lejos y no se le deja.
        float total = Mathf.Clamp(largo / 7.5f, 2.2f, 3.6f);
        float vel = largo / total;
        float hecho = 0f;
        float i0 = luzFigura ? luzFigura.intensity : 0f;
        bool hojas = false;
        float sigH = 0f;
        int nHuye = 0;
        for (int i = 1; i < camino.Count; i++)
        {
            // Each segment is walked at constant speed on the horizontal plane. Segments shorter
            // than 1 cm are skipped without adding to hecho.
            Vector3 a = camino[i - 1], b = camino[i], dir = b - a; dir.y = 0f;
            float d = dir.magnitude; if (d < 0.01f) continue;
            Quaternion r = Quaternion.LookRotation(dir / d, Vector3.up);
            for (float x = 0f; x < d; x += vel * Time.deltaTime)
            {
                // v is overall progress from 0 to 1. The 0.1 floor avoids dividing by a near-zero
                // length.
                float v = Mathf.Clamp01((hecho + x) / Mathf.Max(0.1f, largo));
                Vector3 p = AlSueloCerca(Vector3.Lerp(a, b, x / d), pieSuelo.y);
                // Over the first sixth of progress the height blends from pie.y, which may have
                // been lowered under a ceiling, to the ground. Example: v = 0.1 takes 60% of the
                // ground height, so the figure does not pop.
                p.y = Mathf.Lerp(pie.y, p.y, Mathf.Clamp01(v * 6f));
                // Turns toward the segment heading at a rate of 12 per second, which rounds off
                // corners instead of snapping.
                imitador.transform.SetPositionAndRotation(p, Quaternion.Slerp(imitador.transform.rotation, r, Time.deltaTime * 12f));
                ik.objetivo = herida();
                // The leaves sound plays once, when progress passes 35%.
                if (!hojas && v > 0.35f) { hojas = true; SonarEn("pasos_hojas", p); }
                // The light fades linearly with progress and is gone at the goal.
                if (luzFigura) luzFigura.intensity = Mathf.Lerp(i0, 0f, v);
                // A marker for every 0.17 of progress, about six over the whole run.
                if (Prueba.Activa && v > sigH) { sigH = v + 0.17f; Prueba.Aviso = $"disparo_huye_{nHuye++:00}"; }
                yield return null;
            }
            hecho += d;
        }
        // Clean-up order: IK weight zeroed and released, animation back to idle, object
        // deactivated, light reset, then a branch sound at the goal.
        ik.peso = 0f;
        SoltarBicho(estira, ik);
        imit.Velocidad(1f);
        imit.Animar("quieto", 0f);
        imitador.SetActive(false);
        LuzFigura(Vector3.zero, Color.white, 0f, 1f);
        SonarEn("rama", meta, 0.8f);
    }

    /// <summary>El suelo lo mira el personaje entero: que no salte si su centro pisa un poco fuera.</summary>
    Vector3 AlSueloCerca(Vector3 p, float y)
    {
        // Casts from 1.2 m above the reference height y, not from p.y, and down 4 m, so only
        // ground between y + 1.2 and y - 2.8 is taken. With no hit the point keeps height y.
        if (Physics.Raycast(new Vector3(p.x, y + 1.2f, p.z), Vector3.down, out var h, 4f, ~0,
                            QueryTriggerInteraction.Ignore))
            return h.point;
        return new Vector3(p.x, y, p.z);
    }

    // Sigilo fuera: la figura se gira de vez en cuando; si te ve o te oye, sube
    // la sospecha, y llena te pilla.
    void SigiloFuera()
    {
        // Hides the HUD and returns when the figure is not outside, the player is already caught,
        // or the figure is missing or inactive.
        if (!figuraFuera || pilladoFuera || !imitador || !imitador.activeSelf)
        { if (hudSigilo) hudSigilo.gameObject.SetActive(false); return; }

        var j = Jugador.I;
        float dt = Time.deltaTime;
        // Sight line runs from 1.7 m above the figure's root to 0.25 m below the camera.
        Vector3 paraOjo = imitador.transform.position + Vector3.up * 1.7f;
        Vector3 deOjo = j.camara.position - Vector3.up * 0.25f;
        float d = Vector3.Distance(paraOjo, deOjo);
        // First run after FinSigilo: stores the porch rotation as the base, schedules the first
        // turn 7 s later, zeroes suspicion and posts the subtitle and task.
        if (!avisoSigilo)
        {
            avisoSigilo = true; rotPorche = imitador.transform.rotation;
            sigGiro = Time.time + 7f;
            sospecha = 0f; D("Está de espaldas... Ahora.", "Its back is turned... Now.", 0f);
            Tareas.I.Nueva("Llega a la camioneta sin que te oiga (C: agacharse)",
                           "Reach the truck without being heard (C: crouch)");
        }
        if (Prueba.Activa) { Prueba.Mantener("agachar", true);
            // logAgachado makes the crouch log print only once.
            if (j.Agachado && !logAgachado)
            { logAgachado = true; Debug.Log("[Prueba] AGACHADO: ojos a " + (j.camara.position.y - j.transform.position.y).ToString("0.00") + " m · ruido " + j.Ruido.ToString("0.00")); } }

        // Se da la vuelta un rato y al poco otra vez, a intervalos variables.
        bool deEspaldas = Time.time < finGiro;
        // A turn lasts 2.6 s. The next one is drawn 7.5–11 s from now, counted from the start of
        // this turn.
        if (!deEspaldas && Time.time > sigGiro)
        { finGiro = Time.time + 2.6f; sigGiro = Time.time + UnityEngine.Random.Range(7.5f, 11f); SonarEn("crujido_2", imitador.transform.position);
            deEspaldas = true;
        }
        Quaternion objetivo = deEspaldas ? rotPorche * Quaternion.Euler(0f, 180f, 0f) : rotPorche;
        // At 200° per second, a 180° turn takes 0.9 s.
        imitador.transform.rotation = Quaternion.RotateTowards(imitador.transform.rotation, objetivo, 200f * dt);

        // Si algo se interpone entre los dos, no te ve.
        bool ocluido = Physics.Linecast(paraOjo, deOjo, out var ray, ~0, QueryTriggerInteraction.Ignore)
                       && !ray.collider.GetComponentInParent<Jugador>()
                       && !ray.collider.transform.IsChildOf(imitador.transform);
        // Te ve si estás delante de él.
        bool estaDeEspaldas = Vector3.Angle(imitador.transform.forward,
                                            Vector3.ProjectOnPlane(deOjo - paraOjo, Vector3.up)) < 62f;
        float subir = 0f;
        // Sight adds 1.3 per second standing or 0.55 crouched, times clamp01(1.5 - d/24). That
        // factor is full up to 12 m and 0.25 at the 30 m cutoff. Example: standing at 18 m gives
        // 1.3 × 0.75 = 0.975 per second.
        if (estaDeEspaldas && !ocluido && d < 30f) subir += (j.Agachado ? 0.55f : 1.3f) * Mathf.Clamp01(1.5f - d / 24f);
        // Hearing radius grows with noise: 22 above 0.8, 13 above 0.45, otherwise 4.5. Example:
        // Ruido 0.5 at 6.5 m gives 0.5 × 0.75 × 0.5 + 0.08 ≈ 0.27 per second.
        float oye = j.Ruido > 0.8f ? 22f : j.Ruido > 0.45f ? 13f : 4.5f;
        if (j.Ruido > 0.1f && d < oye) subir += j.Ruido * 0.75f * (1f - d / oye) + 0.08f;

        // With nothing raising it, suspicion falls 0.22 per second, so a full meter empties in
        // about 4.5 s. It is clamped to the range 0–1.
        sospecha = Mathf.Clamp01(sospecha + (subir > 0f ? subir : -0.22f) * dt);

        if (!hudSigilo && Narrador.I)
        {
            // Built on first use by cloning the narrator subtitle under the same parent, then
            // anchored bottom-centre 46 px up with 80% of its font size.
            hudSigilo = Instantiate(Narrador.I.subtitulo.gameObject, Narrador.I.subtitulo.transform.parent).GetComponent<TMP_Text>();
            hudSigilo.name = "Sigilo_hud";
            var r = hudSigilo.rectTransform; r.anchorMax = r.anchorMin = new Vector2(0.5f, 0f);
            r.pivot = new Vector2(0.5f, 0f); r.anchoredPosition = new Vector2(0f, 46f);
            r.sizeDelta = new Vector2(900f, 80f);
            hudSigilo.alignment = TextAlignmentOptions.Bottom;
            hudSigilo.fontSize = Narrador.I.subtitulo.fontSize * 0.8f;
        }
        if (hudSigilo)
        {
            hudSigilo.gameObject.SetActive(!Menu.Pausado);
            // Twenty bars. Example: 0.43 rounds to 9 bright and 11 dimmed. Colour is white up to
            // 0.4, orange up to 0.7 and red above. The label reads as looking during a turn and as
            // noise otherwise.
            int tot = 20, lleno = Mathf.Clamp(Mathf.RoundToInt(sospecha * tot), 0, tot);
            string col = sospecha > 0.7f ? "#ff4a3a" : sospecha > 0.4f ? "#ffb04a" : "#ffffff";
            hudSigilo.text = $"<color={col}>{(Idioma.Ingles ? (deEspaldas ? "IT'S LOOKING" : "NOISE") : (deEspaldas ? "ESTÁ MIRANDO" : "RUIDO"))}  <mspace=0.55em>[" + new string('|', lleno) + "<alpha=#30>" + new string('|', tot - lleno) + "<alpha=#FF>]</mspace></color>";
        }

        // En prueba nunca le pilla.
        if (sospecha >= 1f && !Prueba.Activa) { pilladoFuera = true; if (hudSigilo) hudSigilo.gameObject.SetActive(false); }
    }

    IEnumerator PomoDeAtras()
    {
        
        // Does nothing without a back door. Otherwise it plays a knob sound and then two
        // closed-door sounds at the centre of the door's bounds.
        var trasera = Trasera();
        if (!trasera) yield break;
        Vector3 pos = Caja(trasera.gameObject).center;
        SonarEn("pomo", pos);
        yield return new WaitForSeconds(0.9f);
        SonarEn("puerta_cerrada", pos);
        yield return new WaitForSeconds(0.7f);
        SonarEn("puerta_cerrada", pos, 0.8f);
    }

    void FinSigilo()
    {
        if (Prueba.Activa) Prueba.Mantener("agachar", false);
        // Clearing avisoSigilo makes the next SigiloFuera run repeat its intro. The Spanish task
        // text passed to Hecha has to match the one given to Nueva.
        avisoSigilo = false; pilladoFuera = false; sospecha = 0f;
        if (hudSigilo) hudSigilo.gameObject.SetActive(false);
        if (Tareas.I) Tareas.I.Hecha("Llega a la camioneta sin que te oiga (C: agacharse)");
    }

    // ----------------------------------------------------------- pillada y final

    IEnumerator PilladoFuera()
    {
        var j = Jugador.I;
        FinSigilo();
        LimpiarSalidasN4();
        // The player is locked before the figure turns and the view is forced onto it.
        j.Bloqueado = true; Tareas.I.Limpiar();

        Vector3 haciaJ = j.transform.position - imitador.transform.position; haciaJ.y = 0f;
        imitador.transform.rotation = Quaternion.LookRotation(haciaJ.normalized, Vector3.up);
        j.MirarHacia(imitador.transform.position + Vector3.up * 1.6f);
        StartCoroutine(Tiron(0.8f, 0.4f));
        Sonar("golpe_grave", 0.9f);

        D("ABUELO: Ahí estás.", "GRANDPA: There you are.");
        yield return new WaitForSeconds(1.3f);
        // A por él. Y se para a pocos pasos.
        if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("andar", 0.1f); imit.Velocidad(2.4f); }
        Vector3 ini = imitador.transform.position;
        SonarEn("pasos_porche", ini);
        // Takes 1.1 s. t*t starts slow and speeds up. The stop point is recomputed every frame 1.3
        // m short of the player along the original direction, and the player's view follows the
        // head.
        for (float t = 0f; t < 1f; t += Time.deltaTime / 1.1f)
        {
            Vector3 quieto = j.transform.position - haciaJ.normalized * 1.3f;
            imitador.transform.position = AlSueloCerca(Vector3.Lerp(ini, quieto, t * t),
                j.transform.position.y);
            j.MirarHacia(imitador.transform.position + Vector3.up * 1.6f);
            yield return null;
        }
        yield return Muerte(false, true);
    }

    IEnumerator FinalHuida2()
    {
        var j = Jugador.I;
        FinSigilo();
        LimpiarSalidasN4();
        Soltar();
        Tareas.I.Limpiar();
        if (Silencio.I && Silencio.I.Activo) Silencio.I.Parar();
        VigilarSalidaN4();

        // Sube a la camioneta, con el motor apagado.
        yield return Fundido.I.A(1f, 0.3f);
        // sinMotor stays true through the three key prompts. Clearing it after the third one is
        // also what ends the SeAcerca loop.
        coche.sinMotor = true;
        coche.Subir(j);
        LuzCabina(true);
        yield return Fundido.I.A(0f, 0.4f);
        Sonar("puertas_coche", 0.7f);
        yield return new WaitForSeconds(1f);

        yield return PulsarSentado("Gira la llave (" + Teclas.N(Teclas.A.Usar) + ")", "Turn the key (" + Teclas.N(Teclas.A.Usar) + ")");
        Sonar("motor_no_arranca");
        yield return new WaitForSeconds(2.2f);
        D("Arranca. Arranca, por favor.", "Start. Please, start.");
        // Él se gira hacia la camioneta y echa a andar.
        if (imitador && imitador.activeSelf)
        {
            StartCoroutine(Tiron(0.50f, 0.25f)); // el coche da la sacudida
            Vector3 haciaCoche = coche.transform.position - imitador.transform.position;
            haciaCoche.y = 0f;
            imitador.transform.rotation = Quaternion.LookRotation(haciaCoche.normalized, Vector3.up);
            if (imit) imit.Animar("andar", 0.3f);
        }
        // Runs alongside the prompts, so the figure closes in while the engine fails.
        StartCoroutine(SeAcerca());
        yield return PulsarSentado("¡Otra vez! (" + Teclas.N(Teclas.A.Usar) + ")", "Again! (" + Teclas.N(Teclas.A.Usar) + ")");
        Sonar("motor_no_arranca");
        yield return new WaitForSeconds(1.9f);
        yield return PulsarSentado("¡Vamos, arranca! (" + Teclas.N(Teclas.A.Usar) + ")", "Come on, start! (" + Teclas.N(Teclas.A.Usar) + ")");
        LuzCabina(false);
        Sonar("motor_arranca", 0.9f);
        yield return new WaitForSeconds(2.6f);
        coche.sinMotor = false;
        coche.EncenderMotor();
        // Only thins the fog: a density already below 0.02 is kept.
        RenderSettings.fogDensity = Mathf.Min(RenderSettings.fogDensity, 0.02f);
        Tareas.I.Nueva("Sal de aquí: marcha atrás (S), gira y al camino", "Get out: reverse (S), turn and take the track");
        StartCoroutine(Tension(0.25f, 4f));

        Vector3 casa = puntoPorche.position;
        float t0 = Time.time;
        bool aviso = false;
        Vector3 pAnt = coche.transform.position;
        float quieto = 0f;
        // Ends once the truck is 75 units from the porch or after 150 s. quieto counts seconds in
        // which the truck moved less than 1 cm per frame.
        while (Vector3.Distance(coche.transform.position, casa) < 75f
               && Time.time - t0 < 150f)
        {
            if (Prueba.Activa) ConducirSolo(casa);
            quieto = (coche.transform.position - pAnt).magnitude < 0.01f
                     ? quieto + Time.deltaTime : 0f;
            pAnt = coche.transform.position;
            if (!aviso && quieto > 7f)
            {
                aviso = true;
            }
            // The figure drops out once it is more than 26 units from the truck.
            if (imitador && imitador.activeSelf
                && Vector3.Distance(imitador.transform.position, coche.transform.position) > 26f)
                imitador.SetActive(false);
            yield return null;
        }
        Prueba.Mantener("W", false);
        if (imitador) imitador.SetActive(false);
        Tareas.I.Hecha("Sal de aquí: marcha atrás (S), gira y al camino");
        StartCoroutine(Tension(0f, 5f));
        yield return Callar();

        yield return new WaitForSeconds(2.5f);

        // Se le trae SENTADO al asiento de copiloto.
        if (imitador)
        {
            imitador.SetActive(true);
            if (imit)
            {
                imit.Forma(imit.formas.Length - 1);
                imit.Animar("quieto", 0f);
            }
            Transform sitio = coche.carroceria ? coche.carroceria : coche.transform;
            // Parented to the body, or to the truck root if there is none, keeping its world pose.
            // It is then placed at a local offset 0.20 to the side and 0.12 back.
            imitador.transform.SetParent(sitio, true);
            imitador.transform.SetPositionAndRotation(
                coche.transform.TransformPoint(new Vector3(0.20f, 0f, -0.12f)),
                coche.transform.rotation);
            // Lo que hay que igualar es la CABEZA, no los pies: los pies están donde
            // se sienta, y medido así el modelo entra hasta el pecho en el asiento.
            Transform cabeza = Cabeza(imitador);
            // Moves the whole model by the difference between the head height and 1.5 above the
            // truck origin. Example: head at 1.1 under a 1.5 target raises it by 0.4.
            float objetivo = coche.transform.TransformPoint(new Vector3(0f, 1.50f, 0f)).y;
            if (cabeza) imitador.transform.position += Vector3.up * (objetivo - cabeza.position.y);
        }

        D("ABUELO: Despacio, Danny. Este camino es muy malo de noche.",
          "GRANDPA: Slow down, Danny. This road is bad at night.");

        // Una luz roja tras él, y la cámara se gira hacia su cabeza.
        if (imitador && imitador.activeSelf)
        {
            LuzFigura(coche.transform.TransformPoint(new Vector3(0.20f, 1.75f, -1.5f)),
                      new Color(1.0f, 0.16f, 0.10f), 4.5f, 4.5f);
            // Parented to the truck so the red light rides along behind the figure.
            luzFigura.transform.SetParent(coche.transform, true);
            yield return new WaitForSeconds(1.1f);
            Transform cab = Cabeza(imitador);
            Transform asiento = coche.asiento ? coche.asiento : coche.transform;
            // Seat-to-head vector in the truck's local space. Atan2(x, z) gives 0 straight ahead;
            // example: x = 0.2, z = 0.2 gives 45°.
            Vector3 hacia = coche.transform.InverseTransformPoint(
                cab ? cab.position : imitador.transform.position + Vector3.up * 1.5f)
                - coche.transform.InverseTransformPoint(asiento.position);
            coche.yawForzado = Mathf.Atan2(hacia.x, hacia.z) * Mathf.Rad2Deg;
            yield return new WaitForSeconds(1.5f);
        }

        if (Prueba.Activa) Prueba.Aviso = "final_carretera";
        float tv = Time.time;
        while (Narrador.I.Hablando && Time.time - tv < 7f) yield return null;

        yield return new WaitForSeconds(0.6f);
        // Faces forward again before the tree appears.
        coche.yawForzado = 0f;
        yield return new WaitForSeconds(0.45f);

        // Un árbol de golpe delante de la camioneta.
        var cam = j.camara;
        GameObject arbol = ArbolDelante(cam);
        if (Prueba.Activa) Prueba.Aviso = "final_choque";
        D("¡NO!", "NO!");
        yield return new WaitForSeconds(0.35f);
        Sonar("golpe_seco");
        Sonar("golpe_grave");
        Sonar("puerta_golpe");
        StartCoroutine(Tiron(1f, 0.5f));
        Vector3 lp = cam.localPosition;
        // Over 0.22 s the camera moves up to 0.35 m along its view with 3 cm jitter. The direction
        // is converted to parent space because localPosition is relative to the parent.
        for (float t = 0f; t < 0.22f; t += Time.deltaTime)
        {
            cam.localPosition = lp + cam.parent.InverseTransformDirection(cam.forward) * Mathf.Lerp(0f, 0.35f, t / 0.22f)
                                + UnityEngine.Random.insideUnitSphere * 0.03f;
            yield return null;
        }
        // Cierra a negro de golpe, sin música: aquí no se vuelve.
        Fundido.I.negro.alpha = 1f;
        // Restored only after the screen is fully black, so the jump is not seen.
        cam.localPosition = lp;
        // Y quita el árbol.
        if (arbol) Destroy(arbol);
        Narrador.I.Saltar();
        Sonar("cinta_corte", 0.8f);
        coche.sinMotor = true;
        coche.ApagarMotor();
        coche.yawForzado = float.NaN;    // vuelve al control del jugador
        // Suelta la luz y la figura del coche.
        if (luzFigura) { luzFigura.transform.SetParent(null, true); LuzFigura(Vector3.zero, Color.white, 0f, 1f); }
        if (imitador) { imitador.transform.SetParent(null, true); imitador.SetActive(false); }
        Tareas.I.Limpiar();
        if (tension) { tension.Stop(); tension.volume = 0f; }

        yield return new WaitForSeconds(1.2f);
        Sonar("pitido", 0.25f);
        yield return new WaitForSeconds(2.2f);
        // The four strings alternate Spanish and English lines, shown for 6 s before Cierre.
        yield return Fundido.I.Titulo(
            "Encontraron la camioneta de Elías contra un pino, a dos millas de la cabaña.",
            "They found Elias's truck against a pine, two miles from the cabin.",
            "Daniel Moreno murió en el acto. En la caja no había nadie.",
            "Daniel Moreno died on impact. There was no one in the bed.", 6f);
        yield return Cierre(0);
    }

    IEnumerator SeAcerca()
    {
        // Se acerca despacio a la camioneta mientras no arranca.
        if (!imitador || !imitador.activeSelf) yield break;
        // Walks at 0.55 units per second. It stops when the engine starts, when the figure is
        // deactivated, or within 4.5 units of the truck.
        while (coche.sinMotor && imitador.activeSelf)
        {
            Vector3 hacia = coche.transform.position - imitador.transform.position;
            hacia.y = 0f;

            // Al llegar cerca del coche se para y se queda quieto.
            if (hacia.magnitude < 4.5f)
            {
                if (imit) imit.Animar("quieto", 0.2f);
                yield break;
            }
            // The current height is the reference for the ground ray, so the figure follows gentle
            // slopes.
            imitador.transform.position = AlSueloCerca(
                imitador.transform.position + hacia.normalized * 0.55f * Time.deltaTime,
                imitador.transform.position.y);
            imitador.transform.rotation = Quaternion.LookRotation(hacia.normalized, Vector3.up);
            yield return null;
        }
        if (imit) imit.Animar("quieto", 0.2f);
    }

    GameObject ArbolDelante(Transform cam)
    {
        // Un pino delante de la camioneta.
        var a = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        a.name = "Pino_choque";
        // Without its collider the tree cannot physically hit the truck.
        Destroy(a.GetComponent<Collider>());
        Vector3 pie = coche.transform.TransformPoint(new Vector3(0.25f, 0f, 6.5f));
        pie = AlSuelo(pie);
        // A cylinder primitive is 2 tall, so a 4.2 scale makes it 8.4 high. Centred 4 above the
        // ground, its base sits 0.2 under the surface.
        a.transform.position = pie + Vector3.up * 4f;
        a.transform.localScale = new Vector3(0.75f, 4.2f, 0.75f);
        a.GetComponent<Renderer>().sharedMaterial = MatDe("Corteza", new Color(0.16f, 0.11f, 0.08f), 0.15f);
        // Va con la camioneta.
        a.transform.SetParent(coche.transform, true);
        StartCoroutine(AcercarArbol(a.transform));
        return a;
    }

    IEnumerator AcercarArbol(Transform a)
    {
        Vector3 l0 = a.localPosition;
        // Lerp clamps, so the tree reaches local z 2.6 in 0.55 s and holds there. The loop ends
        // after EXTRA_SUSTO seconds or as soon as the tree is destroyed.
        for (float t = 0f; t < EXTRA_SUSTO && a; t += Time.deltaTime)
        {
            // Se echa encima de la cámara.
            a.localPosition = new Vector3(l0.x, l0.y, Mathf.Lerp(l0.z, 2.6f, t / 0.55f));
            yield return null;
        }
    }

    // En prueba conduce solo: marcha atrás al principio y luego hacia fuera de la casa.
    void ConducirSolo(Vector3 casa)
    {
        // A negative tConducir means not started; the first call stores the start time.
        if (tConducir < 0f) tConducir = Time.time;
        float t = Time.time - tConducir;
        Vector3 dcasa = coche.transform.position - casa; dcasa.y = 0f;
        // lado is the angle from the truck's forward to the direction away from the house,
        // positive when that direction lies to the right.
        float lado = Vector3.SignedAngle(coche.transform.forward, dcasa, Vector3.up);
        // Reverses for the first 4 s. It keeps reversing up to 9 s while the truck points more
        // than 100° away from the outward direction.
        if (t < 4f || (Mathf.Abs(lado) > 100f && t < 9f))
        { Prueba.Mantener("W", false); Prueba.Mantener("S", true); Prueba.Mantener("D", false); Prueba.Mantener("A", false); }
        else
        {
            Prueba.Mantener("S", false); Prueba.Mantener("W", true);
            // Steers with D or A only outside a ±12° dead zone, so the truck does not wobble once
            // it is lined up.
            Prueba.Mantener("D", lado > 12f);
            Prueba.Mantener("A", lado < -12f);
        }
    }
}
