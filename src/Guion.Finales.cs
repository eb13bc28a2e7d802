/*
 * Runs the shotgun and tape endings and the shared closing sequence as coroutines on the Guion
 * MonoBehaviour. FinalEscopeta stages a knock and a forced door, then branches on a Narrador
 * choice: one option leads to Muerte, and the other to the shot, the hat on the porch and a dawn
 * epilogue. FinalCinta swaps the sheriff for the imitador, makes the player keep it in the
 * camcorder's view across several jumps, then plays CintaDeElias through the tripod camera. Both
 * success paths end in Cierre, which records the ending in preferences, rolls the epilogue and
 * credits, and reloads a scene. Along the way they share the singletons Jugador.I, Tareas.I and
 * Fundido.I, plus fields such as imitador, puertaEntrada and gorroPorche, setting and restoring
 * the player's SoloMirar and Bloqueado flags on each exit path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class Guion : MonoBehaviour
{
    // ---------- FINAL ESCOPETA: PORCHE ----------
    System.Collections.IEnumerator FinalEscopeta()
    {
        Jugador j = Jugador.I;
        // Exits and tasks are cleared and three named objects are switched off before the fade, so
        // nothing from the earlier level is left active during the scene.
        LimpiarSalidasN4();
        Tareas.I.Limpiar();
        Activar("trampilla", false);
        Activar("armario", false);
        Activar("cama", false);

        // The door's bounds centre, taken once, is reused as the look target, the bolt sound
        // position and the far end of the porch-to-door line that places the imitador and the
        // lights.
        Bounds pb0 = Caja(puertaEntrada.gameObject); Vector3 pd = pb0.center;
        yield return Fundido.I.A(1f, .3f);
        Poner(puntoSalon);
        j.MirarHacia(pd);                       // de frente a la puerta
        j.SoloMirar = true;
        EscopetaEnMano();
        if (puertaEntrada) { puertaEntrada.activo = false; puertaEntrada.cerradaConLlave = true; }  // se queda cerrada hasta el golpe
        yield return Fundido.I.A(0f, .4f);
        Tareas.I.Nueva("Apunta a la puerta. Espera.", "Aim at the door. Wait.");
        D("Entra si quieres. Te estoy esperando.", "Come in if you want. I'm waiting.");
        yield return Callar();
        SonarEn("llamar_puerta_fuerte", puntoPorche.position);
        yield return new WaitForSeconds(3.5f);
        yield return SilencioAntes(3.5f);
        SonarEn("cerrojo", pd);                               // el cerrojo de la puerta
        yield return new WaitForSeconds(2f);
        Vector3 fuera;
        if (imitador)
        {
            imitador.SetActive(true);
            if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("quieto", 0f); } // quieto, sin caminar
            // Horizontal vector from the porch point to the door: the figure stands 45% of the way
            // along it, facing the door. With the porch point 2 m from the door, it stands 0.9 m
            // in front of the porch point.
            fuera = pd - puntoPorche.position; fuera.y = 0f;
            imitador.transform.SetPositionAndRotation(puntoPorche.position + fuera * .45f, Quaternion.LookRotation(fuera.normalized, Vector3.up));
        }
        // El forastero abre la puerta de golpe.
        float vel = puertaEntrada.velocidad; puertaEntrada.velocidad = 32f;
        puertaEntrada.cerradaConLlave = false;
        SonarEn("puerta_crujido", pd, .9f);
        puertaEntrada.AbrirDeGolpe(puertaEntrada.anguloAbierta);
        yield return new WaitForSeconds(1.2f);
        Luces(false); Llamas(false);
        Sonar("apagon", EXTRA_SUSTO);
        FuegoFuerza(5f);
        // El haz AFUERA por el hueco, en la dirección desde la que viene.
        Vector3 afuera = pd - puntoPorche.position; afuera.y = 0f; afuera.Normalize();
        LuzFigura(puntoPorche.position - afuera * 1.2f + Vector3.up * 2.2f, new Color(.78f, .82f, .88f), 14f, 10f);
        Light res = new GameObject("Resplandor_escopeta").AddComponent<Light>();
        res.type = LightType.Point; res.shadows = LightShadows.None;
        res.color = new Color(1f, .55f, .3f); res.intensity = 2.2f; res.range = 9f;
        // The orange glow sits 45% of the way from the living-room point to the door, 1.3 m up,
        // and is destroyed after 60 s whichever branch is taken.
        res.transform.position = Vector3.Lerp(puntoSalon.position, pd, .45f) + Vector3.up * 1.3f;
        Destroy(res.gameObject, 60f);
        yield return new WaitForSeconds(3.2f);
        if (Prueba.Activa) Prueba.Aviso = "final_escopeta_puerta";
        D("ABUELO: Baja eso, Danny. Soy tu abuelo.", "GRANDPA: Put that down, Danny. I'm your grandfather.");
        yield return Callar();
        yield return Narrador.I.Elegir(new[] { "Disparar", "Bajar la escopeta" },
            new[] { "Shoot", "Lower the shotgun" });
        // Option 0 is "Disparar"/"Shoot"; any other index takes the lower-the-gun path, which
        // restores the door speed and free looking, resets the figure light and ends in Muerte
        // without reaching Cierre.
        if (Narrador.I.Elegido != 0)
        {
            Soltar();
            yield return new WaitForSeconds(.8f);
            D("ABUELO: Ahí estás.", "GRANDPA: There you are.");
            yield return Callar();
            puertaEntrada.velocidad = vel; j.SoloMirar = false;
            // The same reset call appears on every path that leaves the figure behind, so the
            // backlight does not stay on after the scene.
            LuzFigura(Vector3.zero, Color.white, 0f, 1f);
            yield return Muerte(false, true);
            yield break;
        }
        // ---------- FOGONAZO ----------
        // Mira hacia él y un fogonazo los saca de cuadro.
        Transform cam = j.camara;
        // The view is turned onto the figure, 1.4 m above its root, before the flash; without an
        // imitador the player keeps facing the door.
        if (imitador) j.MirarHacia(imitador.transform.position + Vector3.up * 1.4f);
        Light fog = new GameObject("Fogonazo").AddComponent<Light>();
        fog.type = LightType.Point; fog.transform.position = cam.position + cam.forward * .9f;
        fog.color = new Color(1f, .82f, .55f); fog.intensity = 70f; fog.range = 14f; fog.shadows = LightShadows.None;
        Musica.Tension(0f);               // el tema baja: mandan los disparos
        Sonar("disparo", 1f); Sonar("disparo", 1f);           // dos disparos
        Sonar("golpe_grave", .9f);
        StartCoroutine(Tiron(1f, .45f));
        StartCoroutine(PitidoOidos());
        // Retroceso: cabeceo hacia arriba y recupera.
        Quaternion r0 = cam.localRotation;
        cam.localRotation = r0 * Quaternion.Euler(-11f, 0f, 0f);
        yield return new WaitForSeconds(.09f);
        Destroy(fog.gameObject);
        for (float t = 0f; t < .5f; t += Time.deltaTime)
        {
            // Linear blend back over 0.5 s; at t = 0.25 the camera is about halfway, roughly 5.5°
            // up.
            cam.localRotation = Quaternion.Slerp(r0 * Quaternion.Euler(-11f, 0f, 0f), r0, t / .5f);
            yield return null;
        }
        // The loop stops on the last frame before t reaches 0.5, so the exact rotation is set here
        // to leave no residual tilt.
        cam.localRotation = r0;
        yield return TrasElDisparo();
        if (imitador) imitador.SetActive(false);
        LuzFigura(Vector3.zero, Color.white, 0f, 1f);
        StartCoroutine(Tension(0f, 4f));
        yield return new WaitForSeconds(1.4f);
        Sonar("escopeta_cargar", .8f);
        yield return new WaitForSeconds(1.6f);
        D("Le he dado... y sigue corriendo.", "I hit it... It's still running.");
        yield return Callar();

        // ---------- GORRO ----------
        j.SoloMirar = false; puertaEntrada.velocidad = vel; puertaEntrada.activo = true;
        Transform ga = Buscar("Gorro_abuelo");
        if (ga)
        {
            // Any earlier copy is destroyed first so replaying this branch never leaves two hats.
            if (gorroPorche) Destroy(gorroPorche);
            gorroPorche = Instantiate(ga.gameObject);
            gorroPorche.name = "Gorro_porche";
            // Interactuable and Collider components are removed, so the copy is only scenery and
            // cannot be picked up or block the player.
            foreach (Interactuable i in gorroPorche.GetComponentsInChildren<Interactuable>()) Destroy(i);
            foreach (Collider c in gorroPorche.GetComponentsInChildren<Collider>()) Destroy(c);
            Bounds gb = Caja(gorroPorche);                    // apoyado en el suelo
            Vector3 at = puntoPorche.position;
            // Ground is found by casting 4 m down from 1.2 m above the porch point on all layers,
            // ignoring triggers; on a miss the hat rests at the porch point's own height.
            if (Physics.Raycast(at + Vector3.up * 1.2f, Vector3.down, out RaycastHit suelo, 4f, ~0, QueryTriggerInteraction.Ignore)) at = suelo.point;
            // The bounds centre is moved onto the target's X/Z and the bounds bottom to 5 mm above
            // the ground. For example, a bottom at 0.3 with ground at 0 moves the hat down by
            // 0.295.
            gorroPorche.transform.position += new Vector3(at.x - gb.center.x, at.y - gb.min.y + .005f, at.z - gb.center.z);
        }
        Tareas.I.Limpiar();
        // Suspends until the porch task completes, with puntoPorche as the target and 1.9 as the
        // distance passed to Llegar.
        yield return Llegar("Sal al porche", "Step out onto the porch", puntoPorche, 1.9f);
        if (gorroPorche) j.MirarHacia(Caja(gorroPorche).center);
        if (Prueba.Activa) Prueba.Aviso = "final_escopeta_gorro";
        D("Su gorro. Solo su gorro.", "His hat. Just his hat.");
        yield return Callar();
        Duke("perro_gemido", EXTRA_SUSTO);
        // Movement is locked before the fade so the player cannot walk during the epilogue.
        j.Bloqueado = true;

        // ---------- EPÍLOGO: AMANECER ----------
        yield return Fundido.I.A(1f, 2.5f);
        yield return Fundido.I.Titulo("Amanecer", "Dawn", "15 de noviembre de 1994", "November 15, 1994", 3f);
        Atardecer();
        Lluvia.I.Poner(0f, false);
        cinta.Poner(new System.DateTime(1994, 11, 15, 6, 10, 0));  // la hora de la patrulla, estampada
        Luces(false);
        CocheSheriff(true, true);
        // The sheriff stands 3.2 m out from the porch along fueraCasa, turned toward the porch.
        PonerPersona(policia, puntoPorche.position + fueraCasa * 3.2f, puntoPorche.position);
        if (linternaPolicia) linternaPolicia.enabled = false; // con la claridad ya no hace falta
        Poner(puntoPorche);
        j.MirarHacia(policia.transform.position + Vector3.up * 1.6f);
        yield return Fundido.I.A(0f, 2f);
        Enfocar(policia);
        D("SHERIFF: ¿Daniel? Baja el arma, hijo. Ya ha pasado.", "SHERIFF: Daniel? Lower the gun, son. It's over.");
        yield return Callar();
        Desenfocar();
        yield return new WaitForSeconds(1f);
        yield return Fundido.I.A(1f, 2.5f);
        // Cleanup happens under black: the gun is dropped and the sheriff and car are hidden
        // before the closing titles.
        Soltar();
        policia.SetActive(false);
        CocheSheriff(false, true);
        yield return Fundido.I.Titulo("No se encontró ningún cuerpo en la finca Moreno.", "No body was ever found on the Moreno property.",
            "Solo un gorro de pescar.", "Only a fishing hat.", 5f);
        // Ending index 1 is recorded and credited by Cierre.
        yield return Cierre(1);
    }

    // ---------- FINAL CINTA: PORCHE + SALÓN ----------
    System.Collections.IEnumerator FinalCinta()
    {
        Jugador j = Jugador.I;
        Desenfocar();
        j.Bloqueado = true;

        // ---------- DESDE DENTRO ----------
        CamaraVHS c = CamVHS(); c.tiene = true; Interaccion.Escondido = true;
        // Without a hand model, one is built from the "camara" interactable if it exists, so the
        // raised camcorder is visible.
        if (!c.modelo && objetos.TryGetValue("camara", out Interactuable objCam) && objCam) c.modelo = ModeloMano(objCam.transform);
        c.Poner(true);
        yield return new WaitForSeconds(1.4f);
        // The sheriff's pose is captured before he is hidden, because the imitador takes exactly
        // that spot.
        Vector3 pp = policia.transform.position; Quaternion pr = policia.transform.rotation;
        yield return Tiron(.9f, .3f);
        policia.SetActive(false);
        if (linternaPolicia) linternaPolicia.enabled = false;
        if (cochePolicia) cochePolicia.SetActive(false);
        // Detaching while keeping the world pose makes the later placements work in world space,
        // regardless of the former parent.
        imitador.transform.SetParent(null, true);
        imitador.SetActive(true);
        SiluetaNegra(imitador, false);
        if (imit) { imit.Forma(0); imit.Velocidad(1f); imit.Animar("acecho_puerta", 0f); }
        // Congelado en el primer fotograma hasta que hable.
        Animator[] animsC = imitador.GetComponentsInChildren<Animator>();
        foreach (Animator a in animsC) { a.Update(0f); a.speed = 0f; }
        // De cara al jugador, donde estaba el sheriff.
        Vector3 ye = j.transform.position - pp; ye.y = 0f;
        // The figure turns toward the player unless the player is within 0.1 m horizontally
        // (squared length 0.01); in that case it keeps the sheriff's rotation.
        if (ye.sqrMagnitude > .01f) pr = Quaternion.LookRotation(ye.normalized, Vector3.up);
        imitador.transform.SetPositionAndRotation(pp, pr);
        yield return null;
        // After a frame at the new position the animators are evaluated again, so the head bone
        // read next matches the moved body.
        foreach (Animator a in animsC) a.Update(0f);
        Transform huesoC = Cabeza(imitador);
        float subeC = SubeCaraDe(huesoC);
        // A lambda rather than a stored point, so the face position follows the head after every
        // jump; without a head bone it falls back to 2 m above the root.
        System.Func<Vector3> caraC = () => huesoC ? huesoC.position + imitador.transform.up * subeC : imitador.transform.position + Vector3.up * 2f;
        // Sitios: el primero al pie del porche (CintaBorde), luego tras los pinos.
        System.Collections.Generic.List<Vector3> sitiosC = SitiosTrasPinos(j.camara.position, pp - j.camara.position, 4);
        sitiosC.Insert(0, AlSuelo(puntoPorche.position + fueraCasa * CintaBorde.x + Vector3.Cross(Vector3.up, fueraCasa) * CintaBorde.y));
        int sitioAhora = 0;
        System.Action<int> aSitio = k =>
        {
            Vector3 pu;
            if (k < sitiosC.Count) pu = sitiosC[k];                     // tras un pino
            else                                                        // a falta de pinos, fuera de frente
            {
                float[] atrasR = { 6f, 9f, 12f, 15f, 18f };
                // Past the end of the list, the figure stands in the clearing at a distance chosen
                // by clamped k, alternating sides by parity. For example, k = 3 with only two
                // entries gives 15 m out and 1.5 m to the other side.
                pu = AlSuelo(puntoPorche.position + fueraCasa * atrasR[Mathf.Clamp(k, 0, atrasR.Length - 1)]
                                   + Vector3.Cross(Vector3.up, fueraCasa) * (k % 2 == 0 ? 1.2f : -1.5f));
            }
            sitioAhora = k;
            Vector3 dt = j.transform.position - pu; dt.y = 0f;
            // If the spot coincides with the player, LookRotation would get a zero vector, so the
            // figure faces the house instead.
            if (dt.sqrMagnitude < .01f) dt = -fueraCasa;                // mira a casa
            imitador.transform.SetPositionAndRotation(pu, Quaternion.LookRotation(dt.normalized, Vector3.up));
            Debug.Log("[Cinta] sitio " + k + (k < sitiosC.Count ? " (tras un pino)" : " (claro)") + ": " + pu.ToString("F1") + " a " + dt.magnitude.ToString("0.0") + " m");
        };
        aSitio(0);
        // El flash del visor alumbra la cara del personaje.
        System.Action alumbra = () =>
        {
            Vector3 hacia = j.camara.position - imitador.transform.position; hacia.y = 0f;
            // The light sits 2.2 m from the face toward the camera, 0.7 m up and 1.1 m to the
            // side. Its strength scales with horizontal distance / 5, clamped to 1–3: at 10 m it
            // is twice CintaLuzCara, and within 5 m it is once.
            LuzFigura(caraC() + hacia.normalized * 2.2f + Vector3.up * .7f + Vector3.Cross(Vector3.up, hacia.normalized) * 1.1f,
                      new Color(.5f, .6f, .9f), CintaLuzCara * Mathf.Clamp(hacia.magnitude / 5f, 1f, 3f), 4.5f);
        };
        alumbra();
        j.MirarHacia(caraC() + Vector3.down * .12f);  // 0,12 abajo: la cara ocupa el visor
        Debug.Log($"[Cinta] cara en {caraC():F1} · cámara en {j.camara.position:F1} · ángulo con la vista {Vector3.Angle(j.camara.forward, caraC() - j.camara.position):0}° · visibles {imitador.GetComponentsInChildren<Renderer>().Count(r => r.enabled && r.gameObject.activeInHierarchy)}");
        j.SoloMirar = true;
        // The full lock gives way to SoloMirar, so the following checks depend on where the player
        // points the camera.
        j.Bloqueado = false;
        base.StartCoroutine(Tension(.4f, 2f));
        Sonar("cinta_ruido", .3f);
        yield return new WaitForSeconds(1.6f);
        if (Prueba.Activa) Prueba.Aviso = "final_cinta_visor";
        D("En la cinta no eres él.", "On the tape, you're not him.");
        yield return Callar();
        D("ABUELO: Apaga eso, Danny.", "GRANDPA: Turn that off, Danny.");
        foreach (Animator a in animsC) a.speed = 1f;
        // El clip dura ~2,1 s; el crujido y el tirón caen al final.
        bool tironC = false; float sigF = 0f; int nF = 0;
        for (float t = 0f; t < 2.1f; t += Time.deltaTime)
        {
            // The tironC flag makes the crack, thud and jolt fire once, near the clip's end at
            // 1.98 s.
            if (!tironC && t > 1.98f)
            {
                tironC = true;
                SonarEn("crujido_3", caraC(), 1f);
                Sonar("golpe_grave", .5f);
                base.StartCoroutine(Tiron(.45f, .14f));
            }
            // In test mode a numbered marker is raised every 0.3 s of the clip (00, 01, …).
            if (Prueba.Activa && t > sigF) { sigF = t + .3f; Prueba.Aviso = "cinta_real_" + (nF++).ToString("00"); }
            yield return null;
        }
        // The figure is frozen again on the clip's last pose, and the light is re-aimed at the
        // face in that pose.
        foreach (Animator a in animsC) a.speed = 0f;
        alumbra();
        if (Prueba.Activa) { yield return null; Prueba.Aviso = "cinta_real_final"; }
        yield return Callar();

        // ---------- RESPIRO FINAL «no apartes la vista» ----------
        Tareas.I.Limpiar(); Tareas.I.Nueva("No dejes de mirarlo por la cámara", "Keep it in the viewfinder");
        D("No apartes la vista.", "Don't look away.");
        float mirado = 0f, sinMirar = 0f; int salto = 0;
        while (salto < 4)
        {
            Transform ha = Cabeza(imitador);
            Vector3 hacia = (ha ? ha.position : imitador.transform.position + Vector3.up * 1.5f) - j.camara.position;
            // Within 17° of the head counts as watching, and test mode always counts. Looking
            // resets the look-away timer, but looking away never resets mirado, so watching time
            // adds up across glances.
            if (Vector3.Angle(j.camara.forward, hacia) < 17f || Prueba.Activa) { mirado += Time.deltaTime; sinMirar = 0f; } else sinMirar += Time.deltaTime;
            // More than 5 s of continuous looking away lowers the camera, clears the task and ends
            // in Muerte without reaching Cierre.
            if (sinMirar > 5f)                                // dejó de mirarlo
            {
                c.Poner(false); j.SoloMirar = false; Tareas.I.Limpiar();
                LuzFigura(Vector3.zero, Color.white, 0f, 1f);
                yield return Muerte(false, true);
                yield break;
            }
            // Each 3 s of accumulated watching moves the figure to the next spot; after the fourth
            // jump (salto = 4) the loop ends, so spots 1–4 are visited.
            if (mirado > 3f)                                 // salta al sitio siguiente
            {
                mirado = 0f;
                Sonar("cinta_ruido", .35f);
                yield return Tiron(.9f, .25f);
                aSitio(++salto);
                alumbra();                                   // el visor le alumbra desde su nuevo sitio
                if (Prueba.Activa)
                { j.MirarHacia(caraC()); yield return null; yield return null; Prueba.Aviso = "cinta_arbol_" + salto; }
            }
            yield return null;
        }
        // Una última vuelta de cinta. El hueco queda vacío.
        yield return new WaitForSeconds(2.2f);
        yield return Tiron(1f, .4f);
        // The figure is hidden only after the fourth jump and a final jolt, which marks the task
        // done.
        imitador.SetActive(false);
        LuzFigura(Vector3.zero, Color.white, 0f, 1f);
        Tareas.I.Hecha("No dejes de mirarlo por la cámara");

        // ---------- SALIDA ----------
        Interaccion.Escondido = false;
        base.StartCoroutine(Tension(0f, 5f));
        yield return new WaitForSeconds(2f);
        D("Si lo grabo... no puede acercarse.", "It can't come closer while I'm filming.");
        yield return Callar();
        Duke("perro_ladrido", .5f);
        j.SoloMirar = false;
        // The player is locked again before the fade, and the camcorder is lowered once the screen
        // is black.
        j.Bloqueado = true;
        yield return Fundido.I.A(1f, 2.5f);
        c.Poner(false); Tareas.I.Limpiar();

        // ---------- CARTA Y TITULAR ----------
        yield return new WaitForSeconds(.8f);
        yield return Fundido.I.Titulo("Daniel grabó la puerta hasta que salió el sol.", "Daniel kept filming the door until the sun came up.",
            "El sheriff Barlow llegó a las 6:10.", "Sheriff Barlow arrived at 6:10 a.m.", 5f);
        D("SHERIFF: Hay algo más en esta cinta, hijo. Debajo de lo tuyo. Es de tu abuelo.",
          "SHERIFF: There's something else on this tape, son. Under your footage. It's your grandfather's.");
        yield return Callar();
        // Plays the grandfather's recording before the last titles and ending 2's Cierre.
        yield return CintaDeElias();                          // la cinta n.º 14 debajo de la tuya
        yield return Fundido.I.Titulo("La cinta n.º 14 sigue en el archivo del sheriff de Cedar Valley.", "Tape no. 14 is still in the Cedar Valley sheriff's archive.",
            "Nadie ha vuelto a vivir en la cabaña Moreno.", "No one has lived in the Moreno cabin since.", 5f);
        yield return Cierre(2);
    }

    // La cinta del abuelo, vista por la cámara del trípode.
    System.Collections.IEnumerator CintaDeElias()
    {
        Jugador j = Jugador.I; Camera camP = j.camara.GetComponent<Camera>(); Camera tc = camaraTripode;
        CamaraVHS cv = CamVHS();
        // A dedicated rewind clip is used if assigned; otherwise the clip is looked up by name.
        Sonar(sonidoRebobinar ? sonidoRebobinar : S("cinta_rebobinar"));
        yield return new WaitForSeconds(1.5f);
        Vector3 tp = Vector3.zero; Quaternion trot = Quaternion.identity; float tf = 60f;
        if (tc)
        {
            tp = tc.transform.position; trot = tc.transform.rotation; tf = tc.fieldOfView;
            objetos.TryGetValue("camara", out Interactuable objCam);
            Transform mec = Buscar("Mecedora");
            // El trípode en el salón, mirando al fuego.
            Vector3 f = luzFuego ? luzFuego.transform.position + Vector3.up * .35f : puntoSalon.position + Vector3.up;
            Vector3 fuera = puntoSalon.position - f; fuera.y = 0f; fuera.Normalize();
            // The tripod is set 1.4 m back from the living-room point (away from the fire), 1.15 m
            // up and 0.5 m to the side, looking at the focus.
            Vector3 pos = puntoSalon.position + Vector3.up * 1.15f + fuera * 1.4f + Vector3.Cross(Vector3.up, fuera) * .5f;
            tc.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(f - pos));
            tc.fieldOfView = 56f;
            AjustarTripode();
            camP.enabled = false; tc.enabled = true;     // intercambio de cámaras
            Noche(); Lluvia.I.Poner(.5f, false); Luces(true); Fuego(true); Llamas(true);
            // En la cinta las ventanas aún no tienen tablas.
            foreach (GameObject v in tablasVentanas) if (v) v.SetActive(false);
            if (puertaEntrada) puertaEntrada.CerrarDeGolpe();
            Cinta.Modo = 2; cinta.Poner(new System.DateTime(1994, 10, 28, 21, 47, 0));
            cv.EfectoCinta(1f, 0f);
            yield return Fundido.I.A(0f, EXTRA_SUSTO);
            if (Prueba.Activa) Prueba.Aviso = "cinta_elias";
        }
        yield return new WaitForSeconds(2f);
        D("ELÍAS: Veintiocho de octubre. Si estás viendo esto, Daniel, es que la cabaña ya es tuya. Y lo siento.",
          "ELIAS: October twenty-eighth. If you're watching this, Daniel, the cabin is yours now. And I'm sorry.");
        D("ELÍAS: Se llevó a mi padre en el cincuenta y uno. Desde entonces viene con su cara. Mientras haya un Moreno en esta casa, no baja al pueblo.",
          "ELIAS: It took my father in fifty-one. It's worn his face ever since. As long as there's a Moreno in this house, it doesn't go down to town.");
        D("ELÍAS: Por eso nunca fui a veros. No quería que aprendiera vuestras voces.",
          "ELIAS: That's why I never came to see you. I didn't want it learning your voices.");
        D("ELÍAS: Estoy cansado. Esta noche le voy a abrir. No le abras tú a nadie que llame con mi voz.",
          "ELIAS: I'm tired. Tonight I'm going to open the door. Don't you open it for anyone who knocks with my voice.");
        yield return Callar();
        yield return new WaitForSeconds(1.4f);
        if (puertaEntrada) SonarEn("llamar_puerta", Caja(puertaEntrada.gameObject).center);
        yield return new WaitForSeconds(2.6f);
        Glitch(.9f);
        yield return new WaitForSeconds(.3f);
        // The screen goes black instantly before the glitch is cleared, so the restored cameras
        // are never seen without cover.
        Fundido.I.negro.alpha = 1f;
        Glitch(0f);
        Sonar("cinta_corte", .8f);
        // Acaba y vuelve la cámara del jugador.
        if (tc) { cv.EfectoCinta(0f, 0f); Cinta.Modo = 0; tc.enabled = false; tc.transform.SetPositionAndRotation(tp, trot); tc.fieldOfView = tf; camP.enabled = true; }
        yield return new WaitForSeconds(1.6f);
    }

    // ---------- CIERRE: créditos ----------
    System.Collections.IEnumerator Cierre(int f)
    {
        // El final visto va a las preferencias: finales (máscara) y ultimo_final.
        PonPref("finales", Pref("finales") | (1 << f));
        // Stores f + 1, so ending 0 is saved as 1.
        PonPref("ultimo_final", f + 1);
        // The second argument is true only if no level-4 retries were used.
        Logros.Final(f, reintentosN4 == 0);
        Musica.Tension(0f);
        Debug.Log("[Guion] FINAL " + f + " (" + FINAL_ES[f] + ") · vistos " + FinalesVistos + "/4");
        yield return Epilogo(f);
        yield return RemateFormaReal(f);
        Fundido.I.negro.alpha = 1f;
        Tareas.I.Limpiar();
        Ambiente(null, .5f);
        Lluvia.I.Poner(0f, false);
        yield return new WaitForSeconds(1.5f);
        yield return Fundido.I.Titulo("THE INHERITANCE", "THE INHERITANCE",
            "Final: " + FINAL_ES[f] + "  ·  " + FinalesVistos + " de 4 encontrados",
            "Ending: " + FINAL_EN[f] + "  ·  " + FinalesVistos + " of 4 found", 6f);
        PuntoGuardado.Borrar();              // se acabó: la partida vuelve a «Nueva partida»
        yield return Creditos.Rodar(true);
        yield return GraciasBeta();
        yield return new WaitForSeconds(1f);
        // After credits and the thank-you screen a scene load follows, since the save point was
        // cleared above.
        PantallaCarga.CargarEscena();
    }

}
