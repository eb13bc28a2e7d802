/*
 * Runs a stretch of the scripted sequence as Unity coroutines: the outdoor shower with a fogging
 * mirror, two optional chains (repairing the truck, taking the shotgun), and the truck escape
 * ending. Each chain waits on interactables through EsperarAparte, which flips an interactable on,
 * waits for its Usado event and flips it off again. Preparativos starts the two chains side by
 * side and keeps their handles in prepCoche and prepEscopeta, so FinPreparativos can stop them and
 * remove their trigger zones by name. PrepararSalidasN4 and LimpiarSalidasN4 set up and tear down
 * the ending exits, and FinalHuida plays the escape from the truck cabin to the closing title.
 */
using UnityEngine;using System;
using System.Collections;using System.Collections.Generic;
using TMPro;

/// <summary>
/// Guion: patio y ducha, coche y final de carretera.
/// </summary>
public partial class Guion : MonoBehaviour
{
    /// <summary>Textura del vaho: bordes suaves, ráfagas y algún hueco.</summary>
    static Texture2D VahoLiso()
    {
        // Builds a 128x128 alpha mask with mipmaps, white in colour, that fades out near the
        // border, varies in patches and has streaks.
        const int N = 128;
        var v = new Texture2D(N, N, TextureFormat.RGBA32, true)
        {
            wrapMode = TextureWrapMode.Clamp,
            name = "Vaho"
        };
        var c = new Color32[N * N];
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++)
            {
                float u = x / (float)(N - 1), w = y / (float)(N - 1);
                // The smallest distance to any edge (0 at the border, 0.5 at the centre) times 7
                // saturates at about 1/7 of the width, roughly 18 pixels, so only a thin rim fades
                // out.
                float edge = Mathf.SmoothStep(0, 1, Mathf.Min(Mathf.Min(u, 1 - u),
                             Mathf.Min(w, 1 - w)) * 7f);
                // Keeps the density between 0.62 and 1.0 so the patches never leave fully clear
                // spots on their own.
                float gust = 0.62f + 0.38f * Mathf.PerlinNoise(u * 4.3f + 7, w * 3.1f + 3);
                // The x frequency (38) is far higher than the y frequency (2.2), so the thinned
                // spots are narrow in x and long in y; inside them alpha drops to 55 percent.
                float hole = Mathf.PerlinNoise(u * 38, w * 2.2f) > 0.74f ? 0.55f : 1f;
                // The last factor runs from 0.7 on the bottom row to 1.0 on the top row; at the
                // exact centre with no hole the value is 1 x gust x 1 x 0.85.
                float a = edge * gust * hole * (0.7f + 0.3f * w);   // empañado arriba
                c[y * N + x] = new Color(1, 1, 1, Mathf.Clamp01(a));
            }
        v.SetPixels32(c);
        // Apply(true) rebuilds the mipmap chain from the new pixels; without it the smaller mips
        // would not match the mask.
        v.Apply(true);
        return v;
    }

    /// <summary>k: 0 = limpio, 1 = empañado. El espejo pierde brillo al empañarse.</summary>
    void PonVaho(float k)
    {
        // Without the fog renderer nothing is changed, not even the mirror material.
        if (!vahoR) return;
        if (espejoMat)
        {
            // Because k is scaled by 1.6, the mirror is already fully dulled at k = 0.625; at k =
            // 0.55 the factor is 0.88, giving smoothness 0.27 and metallic 0.34.
            espejoMat.SetFloat("_Smoothness", Mathf.Lerp(0.93f, 0.18f, Mathf.Clamp01(k * 1.6f)));
            espejoMat.SetFloat("_Metallic", Mathf.Lerp(1.0f, 0.25f, Mathf.Clamp01(k * 1.6f)));
        }
        // Values up to 0.01 hide the fog renderer entirely instead of drawing an almost invisible
        // quad.
        vahoR.enabled = k > 0.01f;
        // Alpha peaks at 0.9 for k = 1, so full fog still shows a little of the mirror.
        vahoR.material.SetColor("_BaseColor",
            new Color(0.5f, 0.54f, 0.58f, Mathf.Clamp01(k) * 0.9f));
    }

    // ====================================================================
    //  DUCHA Y ESPEJO
    // ====================================================================
    IEnumerator Ducha()
    {
        // Ends at once without a shower shed or a registered ducha interactable, so callers carry
        // on as if it had been used.
        if (!casetaDucha || !objetos.ContainsKey("ducha")) yield break;
        var J = Jugador.I;
        D("La ducha está fuera. Cómo no.", "The shower's outside. Of course it is.", 0);
        yield return Tarea("Dúchate (caseta de la ducha: sal por la puerta de atrás, a un lado)",
            "Take a shower (shower shed: out the back door, to one side)", "ducha");
        // Input stays blocked from the first fade until the player reappears inside the shower.
        J.Bloqueado = true;
        yield return Fundido.I.A(1, 0.8f);
        // The sound handle is kept so its volume can be faded and stopped below.
        var agua = SonarLejos("ducha", duchaDentro + Vector3.up * 1.5f, 0.9f, 20f);
        if (luzDucha) luzDucha.enabled = true;
        yield return new WaitForSeconds(6.5f);
        var cc = J.GetComponent<CharacterController>();
        // A CharacterController overrides direct transform moves while enabled, so it is switched
        // off for the teleport, and SyncTransforms pushes the new position to physics before it is
        // switched back on.
        cc.enabled = false;
        J.transform.position = duchaDentro;
        Physics.SyncTransforms();
        cc.enabled = true;
        J.MirarHacia(espejoPos);
        PonVaho(0.55f);
        // Fades the water from 0.9 to silence over about one second of frames.
        if (agua) for (float t = 0; t < 1; t += Time.deltaTime) { agua.volume = 0.9f * (1 - t); yield return null; }
        if (agua) agua.Stop();
        yield return Fundido.I.A(0, 1.4f);
        // SoloMirar lets the player look around but not walk while the mirror fogs up from 0.55 to
        // full.
        J.SoloMirar = true;                         // puede mirar, no andar
        J.Bloqueado = false;
        for (float t = 0; t < 2.5f; t += Time.deltaTime)
        {
            PonVaho(Mathf.Lerp(0.55f, 1f, t / 2.5f));
            yield return null;
        }
        if (Prueba.Activa) Prueba.Aviso = "espejo_vaho";
        yield return new WaitForSeconds(1.2f);
        J.SoloMirar = false;
        // Started rather than awaited, so Ducha ends and the script moves on while the mirror
        // clears in the background.
        StartCoroutine(VahoFuera());
    }

    IEnumerator VahoFuera()
    {
        // Fog stays full for 6 s, clears linearly over 8 s, and the shower light goes off only
        // after that.
        yield return new WaitForSeconds(6f);
        for (float t = 0; t < 8f; t += Time.deltaTime)
        {
            PonVaho(1f - t / 8f);
            yield return null;
        }
        PonVaho(0);
        if (luzDucha) luzDucha.enabled = false;
    }

    // ====================================================================
    //  PREPARATIVOS OPCIONALES (coche y escopeta)
    // ====================================================================
    IEnumerator Preparativos()
    {
        D("Piensa. Si esta noche se tuerce, ¿qué tengo?",
          "Think. If tonight goes wrong, what have I got?", 0);
        // The truck chain is offered only when the truck, the tape roll and the capo and bidon
        // interactables all exist and the truck is not already ready.
        bool hayCoche = coche && rolloGO && objetos.ContainsKey("capo")
            && objetos.ContainsKey("bidon") && !CocheListo;
        bool hayEscopeta = Buscar("Rifle_chimenea") && !TieneEscopeta;
        if (hayCoche)
            D("La camioneta. Si empalmo los cables y le echo gasolina, igual arranca.",
              "The truck. If I splice the wires and put gas in it, it might start.", 0);
        if (hayEscopeta)
            D("Y la escopeta del abuelo. Encima de la chimenea.",
              "And grandpa's shotgun. Above the fireplace.", 0);
        // Both chains start after Callar returns, and they run side by side, so the player can do
        // them in any order.
        yield return Callar();
        if (hayCoche) prepCoche = StartCoroutine(ArreglarCoche());
        if (hayEscopeta) prepEscopeta = StartCoroutine(CogerEscopeta());
    }

    void FinPreparativos()
    {
        // Stops whichever chain is still running; both handles are then cleared so a second call
        // does nothing to them.
        if (prepCoche != null) StopCoroutine(prepCoche);
        if (prepEscopeta != null) StopCoroutine(prepEscopeta);
        prepCoche = prepEscopeta = null;
        // Every interactable either chain may have switched on is switched off again, whether or
        // not that step was reached.
        foreach (var id in new[] { "cinta_aislante", "empalmar", "bidon",
                                    "echar_gasolina", "probar_motor", "escopeta" })
            Activar(id, false);
        foreach (var z in new[] { "Empalmar_zona", "Gasolina_zona",
                                   "Probar_zona", "Escopeta_zona" })
        {
            // GameObject.Find only returns active objects, so the zones are located by their exact
            // names as created in the chains.
            var g = GameObject.Find(z);
            if (g) Destroy(g);
        }
    }

    /// <summary>Espera a que el jugador haga el paso (sin pedirlo de entrada).</summary>
    IEnumerator EsperarAparte(string id)
    {
        // A missing id or a destroyed object ends the wait at once, so the calling chain goes on
        // as if the step were done.
        if (!objetos.TryGetValue(id, out var O) || !O) yield break;
        bool usado = false;
        // The handler only sets a flag; the loop below polls it once per frame and then
        // unsubscribes the same delegate instance.
        System.Action<Interactuable> f = _ => usado = true;
        O.Usado += f;
        O.activo = true;
        while (!usado) yield return null;
        O.Usado -= f;
        // Doors stay active after use; every other interactable is switched off so it cannot fire
        // again.
        if (!(O is Puerta)) O.activo = false;
    }

    /// <summary>
    /// Runs the truck repair as strictly ordered steps: tape, splice, gas can, refuel, ignition
    /// test. Each step creates its task, waits on its interactable and marks the task done before
    /// the next one is created.
    /// </summary>
    IEnumerator ArreglarCoche()
    {
        Tareas.I.Nueva(T_COCHE,
            "Optional: fix the truck (electrical tape: toolbox by the basement stairs)");
        // The tape roll is shown only now, so it cannot be picked up before this chain starts.
        rolloGO.SetActive(true);
        yield return EsperarAparte("cinta_aislante");
        Sostener(0.12f, rolloGO.transform);           // el rollito entra en la mano
        rolloGO.SetActive(false);
        Sonar("coger_lena", 0.3f);

        string t2 = "Opcional: empalma los cables del motor de la camioneta";
        string t3 = "Opcional: coge el bidón (sótano, junto al generador)";
        string t4 = "Opcional: echa gasolina a la camioneta";
        string t5 = "Opcional: prueba a arrancar la camioneta";
        Tareas.I.Hecha(T_COCHE);
        Tareas.I.Nueva(t2, "Optional: splice the wires in the truck's engine");

        // el jugador mira al capó
        var empSp = coche.transform.TransformPoint(new Vector3(0, 1.0f, 1.9f));
        // The splice zone sits in truck-local space, 1.9 m forward and 1 m up, so it follows the
        // truck wherever it is parked.
        ZonaViva("Empalmar_zona", empSp, new Vector3(2.2f, 1.6f, 1.8f),
                 null, "empalmar", "Empalmar los cables", "Splice the wires");
        // The plain hood interactable is switched off so that only the splice zone reacts during
        // this step.
        Activar("capo", false);
        yield return EsperarAparte("empalmar");
        var empG = GameObject.Find("Empalmar_zona");
        if (empG) Destroy(empG);
        var J0 = Jugador.I;
        J0.Bloqueado = true;
        // The hood is opened only if it is still shut, with its sound before the opening.
        if (!capoAbierto) { Sonar("capo_abrir", 1f); yield return AbrirCapo(); }
        J0.MirarHacia(empSp);
        StartCoroutine(Repetir("cinta_aislante", 6f, 2.6f, 3.2f, 0.8f));
        yield return Barra("Empalmando los cables", "Splicing the wires", 6.5f);
        Soltar();
        J0.Bloqueado = false;
        Tareas.I.Hecha(t2);
        D("Ya está. Feo, pero aguanta.", "There. Ugly, but it'll hold.", 0);
        D("Queda medio bidón junto al generador.", "There's half a can left by the generator.", 0);

        var bidon = objetos["bidon"];
        // Without a generator the can is left where it already is.
        if (generador)
        {
            Visible(bidon.gameObject, true);
            var gc = Caja(generador.gameObject);
            var bc = Caja(bidon.gameObject);
            // out0 is the flattened unit direction from the generator centre toward puntoPasillo;
            // with no puntoPasillo it falls back to world forward.
            Vector3 out0 = (puntoPasillo ? puntoPasillo.position : gc.center
                            + Vector3.forward) - gc.center;
            out0.y = 0; out0.Normalize();
            Vector3 lado = Vector3.Cross(Vector3.up, out0);
            // The can goes sideways by half of extents.x plus extents.z and 0.5 m toward the
            // corridor; with extents 0.4 and 0.3 that is 0.35 m sideways.
            var pos = gc.center + lado * (gc.extents.x + gc.extents.z) * 0.5f
                      + out0 * 0.5f;
            pos.y = gc.min.y;                 // pegado al suelo
            // Shifts the can so its bounds centre meets pos in x and z and its bounds bottom meets
            // the generator floor level in y.
            bidon.transform.position += new Vector3(pos.x - bc.center.x,
                                                    pos.y - bc.min.y,
                                                    pos.z - bc.center.z);
        }
        Tareas.I.Nueva(t3, "Optional: grab the gas can (basement, by the generator)");
        yield return EsperarAparte("bidon");
        Sostener(0.38f, bidon.transform);
        Visible(bidon.gameObject, false);
        Sonar("golpe_seco", 0.25f);
        Tareas.I.Hecha(t3);

        Tareas.I.Nueva(t4, "Optional: put gas in the truck");
        var gasSp = coche.transform.TransformPoint(new Vector3(-1f, 0.9f, -1.3f));
        ZonaViva("Gasolina_zona", gasSp, new Vector3(1.6f, 1.6f, 2.4f),
                 null, "echar_gasolina", "Echar gasolina", "Fill the tank");
        yield return EsperarAparte("echar_gasolina");
        var gasG = GameObject.Find("Gasolina_zona");
        if (gasG) Destroy(gasG);
        J0.Bloqueado = true;
        Sonar("gasolina", 0.9f);
        yield return Barra("Echando gasolina", "Filling the tank", 4f);
        Soltar();
        J0.Bloqueado = false;
        Tareas.I.Hecha(t4);

        Tareas.I.Nueva(t5, "Optional: try to start the truck");
        var motSp = coche.transform.TransformPoint(new Vector3(-1.0f, 1.1f, 0.7f));
        ZonaViva("Probar_zona", motSp, new Vector3(1.4f, 1.6f, 1.6f),
                 null, "probar_motor", "Probar a arrancar", "Try the ignition");
        // Switches off the truck interactable so it cannot be used while the ignition test is
        // waiting.
        Activar("camioneta", false);
        yield return EsperarAparte("probar_motor");
        var proG = GameObject.Find("Probar_zona");
        if (proG) Destroy(proG);
        J0.Bloqueado = true;
        Sonar("motor_arranca", 0.9f);
        yield return new WaitForSeconds(5.2f);
        J0.Bloqueado = false;
        Tareas.I.Hecha(t5);
        // The repair is recorded under the key coche only after the ignition test.
        PonPref("coche", 1);
        D("¡Arranca! ...Vale. Mamá dijo que no me moviera. Pero si esta noche hace falta, ya sé por dónde salir.",
          "It starts! ...Okay. Mom said to stay put. But if I need it tonight, I know my way out.", 0);
        // Clearing the handle after the last step keeps FinPreparativos from stopping a chain that
        // has already ended.
        prepCoche = null;
    }

    GameObject RifleGO()
    {
        var r = Buscar("Rifle_chimenea");
        return r ? r.gameObject : null;
    }

    IEnumerator CogerEscopeta()
    {
        var rifle = RifleGO();
        // Without the rifle the task is never created.
        if (!rifle) yield break;
        Tareas.I.Nueva(T_ESCOPETA,
            "Optional: take grandpa's shotgun (above the fireplace)");
        var ex = rifle.GetComponentInChildren<Examinable>();
        // The Examinable is switched off so the zone's take action is the only interaction on the
        // rifle.
        if (ex) ex.activo = false;                  // que el jugador la coja, no la examine
        var b = Caja(rifle);
        // The zone is the rifle's bounds grown by 0.5 m on each axis, 0.25 m per side.
        ZonaViva("Escopeta_zona", b.center, b.size + new Vector3(0.5f, 0.5f, 0.5f),
                 null, "escopeta", "Coger la escopeta", "Take the shotgun");
        yield return EsperarAparte("escopeta");
        var zg = GameObject.Find("Escopeta_zona");
        if (zg) Destroy(zg);
        Sonar("escopeta_cargar", 0.8f);
        Visible(rifle, false);
        // The pickup is recorded under the key escopeta before the task is marked done.
        PonPref("escopeta", 1);
        Tareas.I.Hecha(T_ESCOPETA);
        D("Dos cartuchos. Que no hagan falta.",
          "Two shells. Let's hope I don't need them.", 0);
        prepEscopeta = null;
    }

    /// <summary>Pone la escopeta en la mano del jugador.</summary>
    void EscopetaEnMano()
    {
        var rifle = RifleGO();
        if (!rifle) return;
        // The rifle is briefly activated for SostenerLocal and its earlier active state is put
        // back afterwards.
        bool act = rifle.activeSelf;
        rifle.SetActive(true);
        SostenerLocal(0.95f, rifle.transform);
        Visible(rifle, false);                     // se oculta la de la chimenea
        rifle.SetActive(act);
        if (enMano)
        {
            // escala y giro del modelo según su tamaño visto desde la cámara
            var m = enMano.transform.GetChild(0);
            // Scale is reset to one before measuring, so repeated calls measure the model itself
            // and not an earlier scaling.
            m.localScale = Vector3.one;
            var rens = enMano.GetComponentsInChildren<Renderer>();
            // Bounds start from the first renderer and grow to hold all the rest, so enMano must
            // contain at least one Renderer.
            var bb = rens[0].bounds;
            foreach (var R in rens) bb.Encapsulate(R.bounds);
            var cam = Jugador.I.camara;
            // Projects the bounds size onto the camera right, up and forward axes; the largest
            // value is taken as the gun's length.
            Vector3 proy = new Vector3(Mathf.Abs(Vector3.Dot(bb.size, cam.right)),
                                       Mathf.Abs(Vector3.Dot(bb.size, cam.up)),
                                       Mathf.Abs(Vector3.Dot(bb.size, cam.forward)));
            float largoR = Mathf.Max(proy.x, Mathf.Max(proy.y, proy.z));
            // Scales the model so its length equals EscLargo; with a 1.2 m model and EscLargo 0.6
            // the scale is 0.5. Lengths of 0.05 m or less are left unscaled.
            if (largoR > 0.05f) m.localScale = Vector3.one * (EscLargo / largoR);
            // A length along camera right is yawed by -90 degrees, one along up is pitched by 90
            // degrees, and one already along forward is left alone, so the barrel ends up pointing
            // away from the camera.
            if (proy.x >= proy.y && proy.x >= proy.z) m.localRotation = Quaternion.Euler(0, -90, 0) * m.localRotation;
            else if (proy.y >= proy.x && proy.y >= proy.z) m.localRotation = Quaternion.Euler(90, 0, 0) * m.localRotation;
            enMano.transform.localPosition = EscPos;
            enMano.transform.localRotation = Quaternion.Euler(EscRot);
            // luz cálida propia para que la escopeta se vea iluminada
            var le = new GameObject("Luz_escopeta").AddComponent<Light>();
            le.type = LightType.Point;
            le.color = new Color(1f, 0.82f, 0.62f);
            le.intensity = EscLuz;
            le.range = 0.9f;
            le.shadows = LightShadows.None;
            le.transform.SetParent(Jugador.I.camara, false);
            le.transform.localPosition = new Vector3(0.05f, 0.05f, 0.34f);
            Debug.Log($"[Escopeta] largo {EscLargo} (modelo {largoR:0.00} m) pos {EscPos} giro {EscRot}");
        }
    }

    // ===========================================================
    //  FINALES
    // ===========================================================

    /// <summary>Bit de preferencias que marca un final ya visto.</summary>
    public static bool FinalVisto(int i) => (PlayerPrefs.GetInt("ti_finales", 0) & (1 << i)) != 0;

    /// <summary>Nombre de un final para el menú de selección.</summary>
    public static string NombreFinal(int i, bool en)
    {
        // The index is clamped to 0..3, so out-of-range values give the first or the last name.
        return (en ? FINAL_EN : FINAL_ES)[Mathf.Clamp(i, 0, 3)];
    }

    /// <summary>
    /// Prepara las salidas del final: huir en la camioneta o esperar con la escopeta.
    /// </summary>
    void PrepararSalidasN4()
    {
        // Old zones and tasks are removed first, so repeated calls do not stack zones.
        LimpiarSalidasN4();
        figuraFuera = avisoSigilo = pilladoFuera = false;
        sospecha = 0f;
        tConducir = -1f;
        if (CocheListo && coche)
        {
            // The escape zone sits in truck-local space, using EXTRA_SUSTO as its z offset.
            var pos = coche.transform.TransformPoint(
                new Vector3(-1f, 1.1f, EXTRA_SUSTO));
            ZonaViva("Huir_zona", pos, new Vector3(1.6f, 1.8f, 2.2f), null,
                     "huir", "Subir y arrancar", "Get in and start it");
            // The truck interactable is switched off and direct boarding disabled, so the
            // Huir_zona zone is the only way to start the escape.
            Activar("camioneta", false);
            coche.puedeSubir = false;
        }
        if (TieneEscopeta)
        {
            var sillon = Buscar("Sillon");
            // Without a Sillon a 1 m cube above puntoSalon stands in for its bounds.
            var cs = sillon ? Caja(sillon.gameObject)
                : new Bounds(puntoSalon.position + Vector3.up * EXTRA_SUSTO, Vector3.one);
            ZonaViva("Plantar_zona", cs.center, cs.size + new Vector3(0.5f, 0.4f, 0.5f),
                     null, "plantar_cara", "Esperarle con la escopeta", "Wait for it with the shotgun");
        }
    }

    IEnumerator PitidoOidos()
    {
        // The whistle follows 0.25 s after the previous sound.
        yield return new WaitForSeconds(0.25f);        // tras el disparo en seco
        var c = S("pitido");
        // Plays the value returned for pitido only when it is non-null.
        if (c) Sonar(c, 0.3f);
    }

    void LimpiarSalidasN4()
    {
        foreach (var z in new[] { "Huir_zona", "Plantar_zona" })
        {
            var g = GameObject.Find(z);
            if (g) Destroy(g);
        }
        if (Tareas.I)
        {
            // Tasks are closed by their exact Spanish text, so these strings must match the ones
            // used when the tasks were created.
            Tareas.I.Hecha("O huye en la camioneta (sal por la puerta de atrás)");
            Tareas.I.Hecha("O espérale con la escopeta (sillón del salón)");
        }
    }

    void LuzFigura(Vector3 pos, Color c, float i, float alcance)
    {
        // The light is created lazily on first use and then reused; calling with intensity 0 only
        // disables it.
        if (!luzFigura)
        {
            luzFigura = new GameObject("Luz_figura").AddComponent<Light>();
            luzFigura.type = LightType.Point;
            luzFigura.shadows = LightShadows.None;
        }
        luzFigura.transform.position = pos;
        luzFigura.color = c;
        luzFigura.intensity = i;
        luzFigura.range = alcance;
        luzFigura.enabled = i > 0;
    }

    /// <summary>Con el jugador fuera de casa, la figura espera en el porche.</summary>
    void VigilarSalidaN4()
    {
        // The figuraFuera flag makes the placement run once per ending setup, and only once the
        // player is outside with the truck ready.
        if (figuraFuera || !CocheListo || !imitador || !puertaEntrada || DentroCasa()) return;
        figuraFuera = true;
        imitador.SetActive(true);
        if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("quieto", 0); }
        var cp = Caja(puertaEntrada.gameObject);       // mira hacia la puerta de la casa
        // Places the figure 55 percent of the way from the porch point to the door centre, facing
        // the door on a flat heading.
        Vector3 hacia = cp.center - puntoPorche.position;
        hacia.y = 0;
        imitador.transform.SetPositionAndRotation(puntoPorche.position + hacia * 0.55f,
                                                  Quaternion.LookRotation(hacia.normalized, Vector3.up));
    }

    // ===========================================================
    //  FINAL: HUIDA EN LA CAMIONETA
    // ===========================================================
    IEnumerator FinalHuida()
    {
        var J = Jugador.I;
        LimpiarSalidasN4();
        // The held item is released before the escape, and any active Silencio is stopped so it
        // cannot run during the ending.
        Soltar();                                      // la escopeta queda atrás: se huye
        Tareas.I.Limpiar();
        if (Silencio.I && Silencio.I.Activo) Silencio.I.Parar();
        VigilarSalidaN4();                             // la figura se queda en el porche
        yield return Fundido.I.A(1, 0.3f);
        // sinMotor is set before boarding and cleared only after the truck is moved, so the engine
        // stays off through the failed starts.
        coche.sinMotor = true;
        coche.Subir(J);
        yield return Fundido.I.A(0, 0.4f);
        // motor que no arranca
        Sonar("puertas_coche", 0.7f);
        yield return new WaitForSeconds(1.2f);
        Sonar("motor_no_arranca", 1f);
        yield return new WaitForSeconds(2.4f);
        D("Arranca. Arranca, por favor.", "Start. Please, start.", 0);
        yield return Callar();
        // If the figure is on the porch it turns toward the truck between the two failed starts.
        if (imitador && imitador.activeSelf)            // un tirón: la figura mira al coche
        {
            StartCoroutine(Tiron(0.5f, 0.25f));
            Vector3 dir = coche.transform.position - imitador.transform.position; dir.y = 0;
            imitador.transform.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
        }
        Sonar("motor_no_arranca", 1f);
        yield return new WaitForSeconds(2.2f);
        Sonar("motor_arranca", 0.9f);
        yield return new WaitForSeconds(3.4f);
        yield return Fundido.I.A(1, 0.35f);

        // en la carretera, fuera del pueblo
        if (imitador) imitador.SetActive(false);
        if (coche.aparcamiento)
        {
            // Uses the parking spot's flattened forward, or its up if forward is almost vertical
            // (squared length under 0.1).
            Vector3 fwd = Vector3.ProjectOnPlane(coche.aparcamiento.forward, Vector3.up);
            if (fwd.sqrMagnitude < 0.1f)
                fwd = Vector3.ProjectOnPlane(coche.aparcamiento.up, Vector3.up);
            fwd.Normalize();
            // hacia la salida del coche si la hay y está lejos; si no, hacia atrás
            var salida = Buscar("Salida_coche");
            Vector3 izq = -fwd;
            if (salida)
            {
                var d2 = salida.position - coche.aparcamiento.position; d2.y = 0;
                // Heads toward Salida_coche only when it is more than 5 m away (25 is 5 squared);
                // otherwise it heads backward from the spot.
                if (d2.sqrMagnitude > 25f) izq = d2.normalized;
            }
            // The truck is put 8 m along that direction, grounded by AlSuelo, facing the way it
            // will drive.
            var off = AlSuelo(coche.aparcamiento.position + izq * 8f);
            coche.transform.SetPositionAndRotation(off, Quaternion.LookRotation(izq, Vector3.up));
            Physics.SyncTransforms();
            RenderSettings.fogDensity = 0.02f;
        }
        coche.sinMotor = false;
        coche.EncenderMotor();
        yield return Fundido.I.A(0, 0.5f);

        Tareas.I.Nueva("Conduce. No pares.", "Drive. Don't stop.");
        StartCoroutine(Tension(0.25f, 4f));
        var p0 = coche.transform.position;
        float t0 = Time.time;
        bool aviso = false;
        // Driving ends after 80 m from the start point or after 45 s, whichever comes first; under
        // Prueba the W key is held down.
        while ((coche.transform.position - p0).magnitude < 80f && Time.time - t0 < 45f)
        {
            if (!aviso && Time.time - t0 > 9f
                && (coche.transform.position - p0).magnitude < 8f)
                aviso = true;                          // seguía parado
            if (Prueba.Activa) Prueba.Mantener("W", true);
            yield return null;
        }
        // Mantener is called with false even outside Prueba.
        Prueba.Mantener("W", false);
        Tareas.I.Hecha("Conduce. No pares.");
        StartCoroutine(Tension(0, 5));

        yield return Callar();
        yield return new WaitForSeconds(3f);
        if (imitador)                                    // aparece DENTRO, detrás del jugador
        {
            imitador.SetActive(true);
            if (imit)
            { imit.Forma(imit.formas.Length - 1); imit.Animar("quieto", 0); }
            // dentro del coche, hacia la parte de atrás: la figura hereda el movimiento del coche
            var cajaCoche = coche.carroceria ? coche.carroceria : coche.transform;
            // Parented to the body with world position kept, so the figure rides with the truck.
            imitador.transform.SetParent(cajaCoche, true);
            imitador.transform.SetPositionAndRotation(
                coche.transform.TransformPoint(new Vector3(0.2f, 0f, -0.12f)), coche.transform.rotation);
            // que la cabeza asome justo por encima del respaldo
            var cabI = Cabeza(imitador);
            float respaldo = coche.transform.TransformPoint(new Vector3(0f, 1.5f, 0f)).y;
            // Raises the figure so its head sits at the backrest height, 1.5 m up in truck space.
            if (cabI) imitador.transform.position += Vector3.up * (respaldo - cabI.position.y);
        }
        D("ABUELO: Despacio, Danny. Este camino es muy malo de noche.",
          "GRANDPA: Slow down, Danny. This road is bad at night.", 0);
        if (imitador && imitador.activeSelf)
        {
            // luz roja cruda en su cara (luego el giro de cámara y el corte)
            LuzFigura(coche.transform.TransformPoint(new Vector3(0.2f, 1.75f, -1.5f)),
                      new Color(1f, 0.16f, 0.1f), 4.5f, 4.5f);
            // The red light is parented to the truck so it stays on the face while driving.
            luzFigura.transform.SetParent(coche.transform, true);
            yield return new WaitForSeconds(1.1f);

            // la cámara gira hacia su cara
            var capA = Cabeza(imitador);
            Transform giro = coche.asiento ? coche.asiento : coche.transform;
            Vector3 haciaF = coche.transform.InverseTransformPoint(capA ? capA.position : imitador.transform.position + Vector3.up * 1.5f) - coche.transform.InverseTransformPoint(giro.position);
            // Yaw is atan2 of the head offset from the seat in truck space; an offset of x 0.6, z
            // -1.2 gives about 153 degrees, turning toward the back.
            coche.yawForzado = Mathf.Atan2(haciaF.x, haciaF.z) * Mathf.Rad2Deg;
            yield return new WaitForSeconds(1.5f);
        }
        if (Prueba.Activa) Prueba.Aviso = "final_carretera";
        float tv = Time.time;
        while (Narrador.I.Hablando && Time.time - tv < 7f) yield return null;
        yield return new WaitForSeconds(0.9f);
        yield return Tiron(1, 0.3f);
        Fundido.I.negro.alpha = 1;
        Sonar("cinta_corte", 0.8f);
        coche.sinMotor = true;
        coche.ApagarMotor();
        // After the cut the forced yaw is set to NaN.
        coche.yawForzado = float.NaN;
        // cortar la luz roja: restaurar el estado del coche antes del título
        if (luzFigura)
        {
            // The light and the figure are detached from the truck before it is reset, so they do
            // not stay attached to it past the ending.
            luzFigura.transform.SetParent(null, true);
            LuzFigura(Vector3.zero, Color.white, 0f, 1f);
        }
        if (imitador)
        {
            imitador.transform.SetParent(null, true);       // volver a la escena
            imitador.SetActive(false);
        }
        Tareas.I.Limpiar();
        if (tension) { tension.Stop(); tension.volume = 0; }
        yield return new WaitForSeconds(1.8f);
        yield return Fundido.I.Titulo("Daniel Moreno llegó a casa de su madre al amanecer.",
            "Daniel Moreno reached his mother's house at dawn.",
            "No llegó solo.", "He didn't arrive alone.", 5f);
        // The title card is awaited with 5 s before Cierre(0) runs.
        yield return Cierre(0);
    }
}
