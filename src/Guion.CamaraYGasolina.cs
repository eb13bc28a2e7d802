using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// El guion del juego: las escenas, por orden.
/// </summary>
public partial class Guion : MonoBehaviour
{
    bool DentroCasa()
    {
        if (!casaHecha)
        {
            // The flag is set before searching, so a scene with no walls is never searched again.
            // Walls that appear later are ignored.
            casaHecha = true;
            bool hay = false;
            foreach (var r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
                if (r.name.StartsWith("Muro"))
                {
                    // The first wall seeds the box. Encapsulating into the default Bounds would
                    // stretch the box to the world origin.
                    if (!hay) { casaB = r.bounds; hay = true; }
                    else casaB.Encapsulate(r.bounds);
                }
            if (!hay)
            {
                // Sin muros en la escena: la caja de la casa que da el ambiente.
                var a = FindFirstObjectByType<Ambiente>();
                if (a) casaB = a.casa;
            }
        }
        Vector3 p = Jugador.I.transform.position;
        // Only x and z are tested, each inset 0.3 from the walls. If neither walls nor an Ambiente
        // were found, casaB stays a zero-size box, the inset makes min+0.3 exceed max-0.3, and
        // this always returns false.
        return p.x > casaB.min.x + 0.3f && p.x < casaB.max.x - 0.3f
            && p.z > casaB.min.z + 0.3f && p.z < casaB.max.z - 0.3f;
    }

    // ¿Tiene techo encima la cámara del jugador?
    bool BajoTecho() => Physics.Raycast(Jugador.I.camara.position + Vector3.up * 0.2f, Vector3.up, 8f, -1, QueryTriggerInteraction.Ignore);

    // Modelo de la cámara para llevar en la mano: copia de sus mallas,
    // centrada, girada y escalada.
    GameObject ModeloMano(Transform src)
    {
        Transform nodo = null;
        foreach (var t in src.GetComponentsInChildren<Transform>(true))
            if (t.name.StartsWith("Nuevo_camara")) { nodo = t; break; }
        var raiz = nodo ? nodo : src;

        var capa = new GameObject("Camara_mano");
        capa.SetActive(false);

        // Cada malla se copia suelta, en su sitio del mundo.
        var b = new Bounds(src.position, Vector3.zero);
        bool any = false;
        foreach (var mf in raiz.GetComponentsInChildren<MeshFilter>(true))
        {
            var mr = mf.GetComponent<MeshRenderer>();
            if (!mr || !mf.sharedMesh) continue;
            // With no "Nuevo_camara" node, disabled renderers are skipped. Under that node, every
            // mesh is copied, disabled ones included.
            if (!nodo && !mr.enabled) continue;
            var capa_ = new GameObject(mf.name);
            capa_.transform.SetParent(capa.transform, false);
            capa_.transform.SetPositionAndRotation(mf.transform.position, mf.transform.rotation);
            capa_.transform.localScale = mf.transform.lossyScale;
            var mfN = capa_.AddComponent<MeshFilter>();
            mfN.sharedMesh = mf.sharedMesh;
            var mrN = capa_.AddComponent<MeshRenderer>();
            mrN.sharedMaterials = mr.sharedMaterials;
            mrN.shadowCastingMode = ShadowCastingMode.Off;
            if (!any) { b = mr.bounds; any = true; }
            else b.Encapsulate(mr.bounds);
        }
        // El modelo se centra por su caja, no por el transform.
        foreach (Transform h in capa.transform)
            h.position -= b.center;

        // Orientarla con los ejes del modelo; si hay un "Frente", el lado
        // sale de él. El giro va aparte de la escala.
        Vector3 upA = raiz.up, rgt = raiz.right;
        Transform ancla = null;
        foreach (var t in raiz.GetComponentsInChildren<Transform>(true))
            if (t.name.StartsWith("Frente")) { ancla = t; break; }
        if (ancla)
        {
            Vector3 f = ancla.position - b.center;
            // Removing the up component keeps the facing horizontal in the model's frame. The 1e-6
            // check avoids normalizing when "Frente" lies on the up line through the centre.
            f -= Vector3.Project(f, upA);
            if (f.sqrMagnitude > 1e-6f) rgt = Vector3.Cross(f.normalized, upA);
        }
        var giro = new GameObject("Camara_mano_giro");
        giro.transform.SetParent(capa.transform, false);
        // Children are gathered first because reparenting while enumerating capa.transform changes
        // the list being walked. Reparenting keeps world positions, so the box stays centred on
        // the pivot.
        var hijos = new List<Transform>();
        foreach (Transform h in capa.transform)
            if (h != giro.transform) hijos.Add(h);
        foreach (var h in hijos)
            h.SetParent(giro.transform, true);
        // LookRotation(rgt, up) turns +Z onto the model's right. Its inverse lays the model's
        // right along giro's local forward and its up along local up.
        giro.transform.localRotation = Quaternion.Inverse(Quaternion.LookRotation(rgt.normalized, upA.normalized));

        // Escala: el lado mayor del modelo queda en 0.26.
        float l = Mathf.Max(b.size.x, b.size.y, b.size.z);
        var pivote = new GameObject("Camara_mano_pivote"); // giro + escala
        // The pivot is returned inactive and the caller must activate it. capa is switched on so
        // that visibility depends on the pivot alone.
        pivote.SetActive(false);
        capa.transform.SetParent(pivote.transform, false);
        capa.SetActive(true);
        // With no meshes, b keeps zero size and the scale is left at 1.
        if (l > 0.001f) capa.transform.localScale = Vector3.one * (0.26f / l);
        return pivote;
    }

    IEnumerator CogerCamara()
    {
        yield return Tarea("Coge la cámara de vídeo de la mesita del salón", "Take the camcorder from the living room table", "camara");
        var cam = CamVHS();
        cam.tiene = true;
        if (objetos.TryGetValue("camara", out var modo) && modo)
        {
            // En la mano va una copia del modelo; el de la mesa se oculta.
            if (!cam.modelo) cam.modelo = ModeloMano(modo.transform);
            foreach (var r in modo.GetComponentsInChildren<Renderer>()) r.enabled = false;
        }
        cam.EnMano(true);
        D("La cámara del abuelo. Todavía tiene cinta.", "Grandpa's camcorder. Still has a tape in it.");
    }

    IEnumerator GrabarCabana()
    {
        var cam = CamVHS();
        string t1 = "Sal fuera y graba la cabaña para mamá";
        const string t2 = "Go outside and film the cabin for mom";
        Tareas.I.Nueva(t1, t2);
        while (BajoTecho()) yield return null;
        Tareas.I.Hecha(t1);
        const string t3 = "Levanta la cámara (clic derecho) y graba la cabaña";
        const string t4 = "Raise the camcorder (right click) and film the cabin";
        Tareas.I.Nueva(t3, t4);
        // Reused so the Hecha below marks the camcorder task, not the outside one.
        t1 = t3;
        while (!((Mouse.current != null && Mouse.current.rightButton.wasPressedThisFrame) ||
                 Teclas.Pulsa(Teclas.A.Camara) || Prueba.P("C")))
            yield return null;
        cam.Borrar();
        // A pleno sol: sin visión nocturna.
        cam.nocturna = 0f;
        cam.registrando = true;
        cam.Poner(true);
        yield return new WaitForSeconds(0.8f);
        D("Mamá, esta es la cabaña del abuelo.", "Mom, this is Grandpa's cabin.");
        while (cam.SegundosGrabados < 14f) yield return null;
        yield return Callar();   // la frase entera, no cortarle la voz
        cam.registrando = false;
        cam.Poner(false);
        Tareas.I.Hecha(t1);
        yield return new WaitForSeconds(1f);
        cam.EnMano(false);
    }

    // Silueta: el objeto se vuelve gris y mate; con on=false se le quita.
    static void Silueta(GameObject g, bool on)
    {
        var mpb = new MaterialPropertyBlock();
        foreach (var r in g.GetComponentsInChildren<Renderer>(true))
        {
            // A null block clears every override on the renderer, including ones set elsewhere.
            if (!on) { r.SetPropertyBlock(null); continue; }
            // Reading the renderer's own block refills mpb, so values never carry over between
            // renderers. Both the URP and built-in colour names are set.
            r.GetPropertyBlock(mpb);
            mpb.SetColor("_BaseColor", new Color(0.4f, 0.38f, 0.36f));
            mpb.SetColor("_Color", new Color(0.4f, 0.38f, 0.36f));
            mpb.SetFloat("_Smoothness", 0f);
            r.SetPropertyBlock(mpb);
        }
    }

    // ¿Hay techo encima de ese punto?
    bool BajoTechoEn(Vector3 p) => Physics.Raycast(p + Vector3.up * 1f, Vector3.up, 10f, -1, QueryTriggerInteraction.Ignore);

    IEnumerator Gasolinera()
    {
        if (!objetos.ContainsKey("pagar"))
            yield break;   // sin tienda en la escena
        D("Tengo que comprar algo para cenar.", "I need to get something for dinner.");
        yield return Callar();
        yield return Compra();
        // Lo último de la compra: la caja en el mostrador.
        if (objetos.TryGetValue("pagar", out var caja) && caja) caja.activo = true;
        yield return Tarea("Paga en la caja", "Pay at the register", "pagar");
        CompraALaCamioneta();
        var depGO = GameObject.Find("Dependiente_pj");
        var depAn = depGO ? depGO.GetComponentInChildren<Animator>() : null;
        if (depAn) depAn.speed = 0f;
        if (coche) coche.puedeSubir = true;   // la puerta abre al pagar
        Tareas.I.Nueva("Vuelve a la camioneta", "Go back to the truck");
        if (depGO)
        {
            // Demasiado cerca del dependiente: se le pone delante, de cara.
            var j = Jugador.I;
            var d = j.transform.position - depGO.transform.position;
            d.y = 0f;
            // Horizontal distance only. Closer than 1.5 m puts the player 1.6 m in front, facing
            // the clerk.
            if (d.magnitude < 1.5f)
            {
                var f = depGO.transform.forward;
                f.y = 0f;
                // A nearly vertical clerk forward falls back to the player's offset direction.
                if (f.sqrMagnitude < 0.01f) f = d;
                f.Normalize();
                var cc = j.GetComponent<CharacterController>();
                // The CharacterController is disabled so it does not override the direct move.
                // SyncTransforms lets physics see the new position before it is re-enabled.
                if (cc) cc.enabled = false;
                var p = depGO.transform.position + f * 1.6f;
                p.y = j.transform.position.y;
                j.transform.position = p;
                j.transform.rotation = Quaternion.LookRotation(-f);
                Physics.SyncTransforms();
                if (cc) cc.enabled = true;
            }
        }
        Enfocar(depGO);
        D("DEPENDIENTE: ¿Eso es todo? Doce cincuenta.", "CLERK: That all? Twelve fifty.");
        yield return Callar();
        // Un silencio antes de que te reconozca.
        yield return new WaitForSeconds(2.6f);
        D("DEPENDIENTE: ¿Vas para la cabaña de Elías Moreno?", "CLERK: You headed up to Elias Moreno's place?");
        yield return Responder(("Sí. Era mi abuelo.", "Yeah. He was my grandpa."),
                               ("Sí. Me la ha dejado a mí.", "Yeah. He left it to me."));
        D("DEPENDIENTE: Lo siento, chaval. Bajaba a por provisiones una vez al mes.", "CLERK: Sorry, kid. He'd come down for supplies once a month.");
        D("DEPENDIENTE: Las últimas veces decía que alguien le rondaba la casa por las noches.", "CLERK: Last few times, he said somebody was prowling around his place at night.");
        D("DEPENDIENTE: Algún vagabundo, seguramente. Tú echa el cerrojo, ¿eh?", "CLERK: Some drifter, probably. You lock that door, alright?");
        D("DEPENDIENTE: Y otra cosa. No pases de Cold Creek, el arroyo de detrás de la cabaña. Tu abuelo nunca lo cruzaba.", "CLERK: And one more thing. Don't go past Cold Creek, the stream behind the cabin. Your grandpa never crossed it.");
        D("¿Por qué no?", "Why not?");
        D("DEPENDIENTE: Ahí es donde desaparece la gente. Hazme caso.", "CLERK: That's where folks go missing. Just trust me.");
        yield return Callar();
        Desenfocar();
        while (coche && !coche.Conduciendo) yield return null;
        // The animator is frozen again here, in case something restarted it during the drive wait.
        if (depAn) depAn.speed = 0f;
        Tareas.I.Hecha("Vuelve a la camioneta");
    }

    // Luz de la linterna, buscada por nombre una sola vez.
    Light LuzLinterna()
    {
        // Unity's null check also catches a destroyed light and searches again, including inactive
        // lights.
        if (!luzLinternaCache)
            luzLinternaCache = FindObjectsByType<Light>(FindObjectsInactive.Include)
                .FirstOrDefault(x => x.name == "Linterna");
        return luzLinternaCache;
    }

    // Sujetar la trampilla del sótano: desde abajo empujan y la fuerza
    // baja; cada pulsación la sube. Si llega a cero, se ha perdido.
    IEnumerator SujetarTrampilla()
    {
        var j = Jugador.I;
        trampillaAguanta = true;
        if (Silencio.I) Silencio.I.EnPausa = true;   // el fondo se calla
        var golpeP = puntoPasillo ? puntoPasillo.position + Vector3.up * 1.5f : j.transform.position;
        if (objetos.TryGetValue("bajar", out var apagar) && apagar)
            j.MirarHacia(apagar.transform.position);
        SonarEn("golpe_trampilla", golpeP);
        StartCoroutine(Tiron(0.8f, 0.35f));
        D("¡No, no, no!", "No, no, no...");
        j.Bloqueado = true;   // quieto mientras sujeta
        string t1 = "¡Sujeta la trampilla! Pulsa " + Teclas.N(Teclas.A.Usar) + " (o clic) muchas veces";
        string t2 = "Hold the hatch shut! Tap " + Teclas.N(Teclas.A.Usar) + " (or click) repeatedly";
        Tareas.I.Nueva(t1, t2);
        float fuerza = 0.9f, hasta = 6.5f;
        float sigGolpe = 2.1f;
        for (float t = 0; t < hasta; t += Time.deltaTime)
        {
            // Subtracting here cancels the loop's own += deltaTime on continue, so a paused frame
            // never moves t toward the end.
            if (Menu.Pausado) { yield return null; t -= Time.deltaTime; continue; }
            if ((Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame) ||
                Teclas.Pulsa(Teclas.A.Usar)
                || Prueba.P("clic"))
                fuerza += 0.16f;
            // a partir de 1.8 s cede, cada vez más deprisa
            fuerza = Mathf.Clamp01(fuerza -
                (t < 1.8f ? 0f : Mathf.Min(Time.deltaTime, 0.05f) * (0.2f + (t - 1.8f) * 0.03f)));
            if (t > sigGolpe)   // cada poco, un golpe desde abajo
            {
                sigGolpe = t + UnityEngine.Random.Range(0.9f, 1.4f);
                SonarEn("golpe_trampilla", golpeP, UnityEngine.Random.Range(0.8f, 1f));
                StartCoroutine(Tiron(0.5f, 0.2f));
                fuerza = Mathf.Max(0f, fuerza - 0.06f);
            }
            Narrador.I.Barra("Sujetando la trampilla", "Holding the hatch", fuerza);
            if (fuerza <= 0f) { trampillaAguanta = false; break; }
            yield return null;
        }
        Narrador.I.Barra("", "", -1);
        Tareas.I.Hecha(t1);
        j.Bloqueado = false;
        // On loss, the background stays paused and trampillaAguanta stays false for the caller to
        // read.
        if (trampillaAguanta)
        {
            yield return new WaitForSeconds(1.2f);
            if (Silencio.I) Silencio.I.EnPausa = false;
        }
    }

    // Un silbido en 3D en un punto del mundo.
    void Silbar(Vector3 donde, float vol = 1f)
    {
        var c = S("silbido");
        if (!c) return;
        var go = new GameObject("Silbido");
        go.transform.position = donde;
        var fuente = go.AddComponent<AudioSource>();
        fuente.clip = c;
        fuente.spatialBlend = 1f;
        fuente.volume = vol;
        fuente.minDistance = 8f;
        fuente.maxDistance = 120f;
        fuente.rolloffMode = AudioRolloffMode.Logarithmic;
        fuente.Play();
        // Kept 0.2 s past the clip's length.
        Destroy(go, c.length + 0.2f);
    }

    Vector3 LejosDeCasa(float metros)
    {
        Vector3 p = Jugador.I.transform.position;
        Vector3 casa = puntoPorche ? puntoPorche.position : p;
        Vector3 d = casa - p;
        d.y = 0;
        // Within about 0.7 m of the porch (or with no porch), the player's forward is used
        // instead. Otherwise the point lies past the porch on the far side from the player, 1.5 m
        // up.
        if (d.sqrMagnitude < 0.5f) d = Jugador.I.transform.forward;
        d.Normalize();
        return casa + d * metros + Vector3.up * 1.5f;
    }

    // La gasolina: el generador está vacío y el bidón está junto a la
    // camioneta.
    IEnumerator Gasolina()
    {
        if (!generador || !objetos.TryGetValue("bidon", out var bidon) || !bidon)
            yield break;   // sin generador ni bidón, la cinta va sola
        var j = Jugador.I;
        // El bidón se deja en el suelo junto a la camioneta.
        if (coche)
        {
            var sitio = coche.transform.TransformPoint(new Vector3(1.6f, 0f, -2.6f));
            // Hits are taken nearest first, skipping the truck and the can themselves. With no
            // other hit, the spot keeps the truck's base height.
            foreach (var h in Physics.RaycastAll(sitio + Vector3.up * 4f, Vector3.down, 10f, -1, QueryTriggerInteraction.Ignore)
                .OrderBy(x => x.distance))
                if (!h.collider.transform.IsChildOf(coche.transform) &&
                    !h.collider.transform.IsChildOf(bidon.transform))
                { sitio.y = h.point.y; break; }   // sobre el suelo real
            var c = Caja(bidon.gameObject);
            // Moves the can so its box bottom sits on the found ground height and its centre lies
            // over the spot.
            bidon.transform.position += new Vector3(sitio.x - c.center.x, sitio.y - c.min.y, sitio.z - c.center.z);
        }
        // La puerta por donde sale: entrada o trasera, la que abras.
        Puerta ultima = null;
        // Remembers the last door used while the can is fetched. It is unsubscribed once the can
        // is taken, so later door use does not change the scare target.
        Action<Interactuable> alUsar = x => { if (x is Puerta m) ultima = m; };
        foreach (var p in new[] { puertaEntrada, Trasera() })
            if (p) p.Usado += alUsar;
        // El generador no se usa por sí solo: se arranca desde su zona.
        generador.activo = false;
        var gp = Caja(generador.gameObject);
        var mirarG = ZonaViva("Generador_mirar", gp.center,
            gp.size + new Vector3(EXTRA_SUSTO, EXTRA_SUSTO, EXTRA_SUSTO),
            null, "generador_mirar", "Arrancar", "Start");
        yield return Tarea("Baja al sótano y arranca el generador (F: linterna)", "Go down to the basement and start the generator (F: flashlight)", "generador_mirar");
        Destroy(mirarG.gameObject);
        j.Bloqueado = true;
        // Dos tirones y no arranca.
        Sonar("generador_tiron", 0.9f);
        yield return new WaitForSeconds(0.9f);
        Sonar("generador_tiron", 0.9f);
        yield return new WaitForSeconds(1.1f);
        j.Bloqueado = false;
        D("Vacío. ¿Cómo va a estar vacío?", "Empty. How can it be empty?");
        D("Hay un bidón junto a la camioneta.", "There's a gas can by the truck.");
        yield return Callar();
        StartCoroutine(SustoBosque());
        yield return Tarea("Coge el bidón de gasolina (junto a la camioneta)", "Grab the gas can (by the truck)", "bidon");
        Sostener(0.38f, bidon.transform);
        // El bidón del suelo se oculta: va en la mano.
        foreach (var r in bidon.GetComponentsInChildren<Renderer>()) r.enabled = false;
        foreach (var p in new[] { puertaEntrada, Trasera() })
            if (p) p.Usado -= alUsar;
        Sonar("golpe_seco", 0.25f);
        // Falls back to the entrance when no door was used.
        var destino = ultima ? ultima : puertaEntrada;
        var mirarR = ZonaViva("Generador_rellenar", gp.center,
            gp.size + new Vector3(EXTRA_SUSTO, EXTRA_SUSTO, EXTRA_SUSTO),
            null, "rellenar", "Rellenar el depósito", "Fill the tank");
        StartCoroutine(PuertaCambia(destino));
        yield return Tarea("Vuelve al sótano y rellena el depósito del generador", "Go back to the basement and fill the generator's tank", "rellenar");
        Destroy(mirarR.gameObject);
        Soltar();
        j.Bloqueado = true;
        Sonar("gasolina", 0.9f);
        yield return Barra("Rellenando", "Refueling", 4);
        j.Bloqueado = false;
        generador.activo = true;
    }

    // Susto de la puerta: si estaba abierta se cierra de golpe; si no,
    // se abre sola.
    IEnumerator PuertaCambia(Puerta p)
    {
        if (!p) yield break;
        yield return new WaitForSeconds(2.5f);
        if (p.abierta)
        {
            p.CerrarDeGolpe();
            SonarEn("puerta_cerrar", p.transform.position, 0.5f);
        }
        else
        {
            // Unlocked first so it can swing open.
            p.cerradaConLlave = false;
            p.AbrirDeGolpe(30f);
        }
        // Solo cuando te acerques; a los dos minutos o con la pantalla en
        // negro, nada.
        float t0 = Time.time;
        // The line only plays once the player comes within 3.5 m. It is dropped after 120 s or
        // once the fade is nearly black.
        while (Distancia(p.transform) > 3.5f)
        {
            if (Time.time - t0 > 120f || Fundido.I.negro.alpha > 0.95f) yield break;
            yield return null;
        }
        D("¿Dejé la puerta así?", "Did I leave the door like that?");
    }

    // Susto del bosque: camino del bidón, la figura del abuelo asoma tras un pino, más allá de la
    // camioneta y mirando hacia ti. Si la miras un momento, un golpe y se va; si no, se va sola al
    // coger el bidón, al volver a casa o a los dos minutos.
    IEnumerator SustoBosque()
    {
        if (!imitador || !coche || !objetos.TryGetValue("bidon", out var bidon) || !bidon) yield break;
        var j = Jugador.I; var cam = j.camara;
        // Un segundo para que la tarea del bidón lo active: desde entonces, inactivo es que ya se cogió.
        yield return new WaitForSeconds(1f);
        // Fuera de casa y a menos de 14 m de la camioneta.
        while (DentroCasa() || Vector3.Distance(j.transform.position, coche.transform.position) > 14f)
        {
            if (!bidon.activo) yield break;
            yield return null;
        }
        Vector3 lejos = coche.transform.position - CasaB().center; lejos.y = 0f;
        if (lejos.sqrMagnitude < 0.01f) lejos = fueraCasa;
        lejos.Normalize();
        // 16 m más allá de la camioneta, algo a un lado, sobre el terreno y tras el pino más cercano.
        Vector3 pie = coche.transform.position + lejos * 16f + Vector3.Cross(Vector3.up, lejos) * 4f;
        if (Physics.Raycast(pie + Vector3.up * 30f, Vector3.down, out RaycastHit suelo, 60f, ~0, QueryTriggerInteraction.Ignore)) pie = suelo.point;
        pie = JuntoAPino(pie, cam.position, 6f);
        if (!FiguraAbuelo(pie, cam.position, false, "quieto")) yield break;
        SonarEn("rama", pie + Vector3.up, 0.7f);
        // Cuenta 0,6 s mirándola (a menos de 15° de la cabeza), sumados aunque no sean seguidos.
        float mirando = 0f, t0 = Time.time;
        while (figuraPropia && mirando < 0.6f && bidon.activo && !DentroCasa() && Time.time - t0 < 120f)
        {
            if (Vector3.Angle(cam.forward, pie + Vector3.up * 1.5f - cam.position) < 15f) mirando += Time.deltaTime;
            yield return null;
        }
        if (figuraPropia && mirando >= 0.6f)
        {
            Sonar("aparecer", 0.9f);
            yield return Tiron(0.8f, 0.35f);
            SonarEn("huida", pie + Vector3.up * 1.5f, 0.8f);
        }
        QuitarFigura();
    }

    // Mano en el cristal: la huella (Huella_mano) por fuera del cristal
    // del dormitorio, con un rastro debajo. Acaba cuando la miras de cerca.
    IEnumerator ManoEnElCristal()
    {
        var vent = GameObject.Find("Ventana_dormitorio_cristal");
        var cab = GameObject.Find("Cabana");
        var tex = Resources.Load<Texture2D>("Huella_mano");
        if (!vent || !cab || !tex) yield break;
        var v = Caja(vent);
        // Needs at least one "Muro" renderer under Cabana, since Aggregate without a seed throws
        // on an empty sequence.
        var casa = cab.GetComponentsInChildren<Renderer>()
            .Where(r => r.name.StartsWith("Muro")).Select(r => r.bounds)
            .Aggregate((x, y) => { x.Encapsulate(y); return x; });
        // Hacia fuera: la normal del cristal que se aleja de la casa.
        var fuera = v.size.x < v.size.z ? new Vector3(1, 0, 0) : new Vector3(0, 0, 1);
        if (Vector3.Dot(v.center - casa.center, fuera) < 0) fuera = -fuera;
        // The quad and its trail are built once and reused on later calls.
        if (!manoCristal)
        {
            manoCristal = GameObject.CreatePrimitive(PrimitiveType.Quad);
            manoCristal.name = "Mano_cristal";
            Destroy(manoCristal.GetComponent<Collider>());
            var shU = Shader.Find("Universal Render Pipeline/Unlit");
            var mat = new Material(shU ? shU : Shader.Find("Sprites/Default"));
            mat.SetTexture("_BaseMap", tex);
            mat.mainTexture = tex;
            mat.SetColor("_BaseColor", new Color(0.42f, 0.33f, 0.24f, 1f));
            // transparente con mezcla alfa, que respeta el alfa de la textura
            mat.SetFloat("_Surface", 1f);
            mat.SetFloat("_Blend", 0f);
            mat.SetFloat("_Cull", 0f);
            mat.SetFloat("_ZWrite", 0f);
            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            // One past the default transparent queue (3000), so it draws after the glass.
            mat.renderQueue = 3001;
            manoCristal.GetComponent<Renderer>().sharedMaterial = mat;
        }
        Vector3 lado = Vector3.Cross(Vector3.up, fuera);
        // 3 cm outside the glass and raised by half the half-height. One extent is the thin depth,
        // so x+z is about the half-width, and 0.48 of it places the print near the side edge.
        manoCristal.transform.SetPositionAndRotation(
            v.center + fuera * 0.03f + Vector3.up * (v.extents.y * 0.5f)
                + lado * (v.extents.x + v.extents.z) * 0.48f,
            Quaternion.LookRotation(fuera, Vector3.up) * Quaternion.Euler(0, 0, -8f));
        manoCristal.transform.localScale = new Vector3(0.25f, 0.4f, 1f);
        // El rastro: una copia más tenue debajo de la huella.
        if (manoCristal.transform.childCount == 0)
        {
            var est = GameObject.CreatePrimitive(PrimitiveType.Quad);
            est.name = "Mano_arrastre";
            Destroy(est.GetComponent<Collider>());
            est.transform.SetParent(manoCristal.transform, false);
            est.transform.localPosition = new Vector3(0.02f, -0.62f, 0.001f);
            est.transform.localScale = new Vector3(0.8f, 1.1f, 1f);
            // A material copy, so the fainter alpha does not change the print itself.
            var ma = new Material(manoCristal.GetComponent<Renderer>().sharedMaterial);
            ma.SetColor("_BaseColor", new Color(0.42f, 0.33f, 0.24f, 0.4f));
            est.GetComponent<Renderer>().sharedMaterial = ma;
        }
        manoCristal.SetActive(true);
        var cam = Jugador.I.camara;
        while (true)   // hasta que la mires de cerca, desde dentro
        {
            Vector3 d = manoCristal.transform.position - cam.position;
            // Ends within 3.2 m, looking within about 22° of the print (cos 0.93), with the print
            // on the outward side of the camera, so the player is inside, and the player not
            // locked. Checked every 0.2 s.
            if (d.magnitude < 3.2f && Vector3.Dot(cam.forward, d.normalized) > 0.93f
                && Vector3.Dot(d, fuera) > 0f && !Jugador.I.Bloqueado) break;
            yield return new WaitForSeconds(0.2f);
        }
    }

    // Prueba de la escena de la mano: de día, sin lluvia ni tablas, y el
    // jugador dentro de la casa, delante del cristal.
    IEnumerator PruebaMano()
    {
        yield return new WaitForSeconds(0.5f);
        var j = Jugador.I;
        var vent = GameObject.Find("Ventana_dormitorio_cristal");
        var cab = GameObject.Find("Cabana");
        Dia();
        Lluvia.I.Poner(0f, false);
        foreach (var t in tablasVentanas) if (t) t.SetActive(false);
        if (vent && cab)
        {
            var v = Caja(vent);
            var casa = cab.GetComponentsInChildren<Renderer>()
                .Where(r => r.name.StartsWith("Muro")).Select(r => r.bounds)
                .Aggregate((x, y) => { x.Encapsulate(y); return x; });
            var dentro = v.size.x < v.size.z ? new Vector3(1, 0, 0) : new Vector3(0, 0, 1);
            if (Vector3.Dot(casa.center - v.center, dentro) < 0) dentro = -dentro;
            var cc = j.GetComponent<CharacterController>();
            if (cc) cc.enabled = false;
            // Dentro de la casa, de cara al cristal.
            var p = v.center + dentro * 1.6f;
            p.y = j.transform.position.y;
            j.transform.SetPositionAndRotation(p, Quaternion.LookRotation(-dentro, Vector3.up));
            // A negative x angle tilts the view 12° upward.
            j.camara.localRotation = Quaternion.Euler(-12f, 0, 0);
        }
        StartCoroutine(ManoEnElCristal());
        // Two frames let ManoEnElCristal place the print before this coroutine ends.
        yield return null;
        yield return null;
    }
}
