/*
 * Builds and drives several runtime set pieces of the cabin: a textured dial on the wall phone,
 * boarded window openings with nails and nailing zones, visible bolts on the doors, a rag shown in
 * the hand, the mud-wiping sequence, and a flickering swap between a real figure and an imitation
 * model. The setup methods create geometry from helper calls and record it in shared fields:
 * ventanales, tablasVentanas, martilloPorche and trapoMano. The coroutines then consume that
 * state. ClavarTabla advances each Ventanal's puestas counter over the boards that PrepararTablas
 * sorted. LimpiarBarro relies on trapoMano having been prepared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Puts a square, alpha-clipped quad with the dial texture just in front of the largest face of
    /// the wall phone. It does nothing if either the phone object or the texture is missing.
    /// </summary>
    void DiscoTelefono()
    {
        Transform pared = Buscar("Telefono_pared");
        Texture2D fondo = Resources.Load<Texture2D>("Extras/telefono_disco");
        if (!pared || !fondo) return;

        Bounds tel = Caja(pared.gameObject);
        Bounds casa = CasaB();
        // Delante de la cara grande: la más estrecha (x/z) da la normal, sin tocar el
        // orden que trajera el diseño. Si ya estuviera hacia el interior, no se invierte.
        Vector3 eje = tel.size.x < tel.size.z ? Vector3.right : Vector3.forward;
        // The axis is flipped only when a ray along it hits something within EXTRA_SUSTO and the
        // opposite ray hits nothing. If both rays or neither ray hits, the axis is kept.
        if (Physics.Raycast(tel.center, eje, EXTRA_SUSTO, ~0, QueryTriggerInteraction.Ignore)
            && !Physics.Raycast(tel.center, -eje, EXTRA_SUSTO, ~0, QueryTriggerInteraction.Ignore)) eje = -eje;
        // Eje guardado del diseño: se mira su cara. El cálculo solo ayuda si no lo hay.
        eje = DiscoHacia.sqrMagnitude > 0.1f ? DiscoHacia : eje;
        GameObject luz = GameObject.CreatePrimitive(PrimitiveType.Quad);
        luz.name = "Disco_telefono";
        // Removing the primitive's collider keeps the decal out of physics queries.
        Destroy(luz.GetComponent<Collider>());
        luz.transform.SetParent(pared, true);
        // der is the horizontal sideways direction for the DiscoDer offset. For example, eje =
        // right gives der = (0,0,1).
        Vector3 der = Vector3.Cross(Vector3.up, -eje);
        // Masking extents by |eje| and taking the magnitude gives the phone's half-depth along the
        // axis. With eje = forward and extents (0.3,0.5,0.1) that is 0.1, and DiscoSale is then
        // added on top.
        Vector3 centro = tel.center + eje * (Vector3.Scale(tel.extents, new Vector3(Mathf.Abs(eje.x), 0f, Mathf.Abs(eje.z))).magnitude + DiscoSale)
            + der * DiscoDer + Vector3.up * DiscoSube;
        // Forward points back into the phone, so the quad's visible side faces outward along eje.
        luz.transform.SetPositionAndRotation(centro, Quaternion.LookRotation(-eje, Vector3.up));
        // Scale is reset to one so lossyScale reads only the parent's scale. Dividing by it makes
        // the world size DiscoTam whatever the wall's scale is.
        luz.transform.localScale = Vector3.one;
        Vector3 esc = luz.transform.lossyScale;
        luz.transform.localScale = new Vector3(DiscoTam / esc.x, DiscoTam / esc.y, 1f);
        // No es rectangular: los lados del recuadro blanco están redondeados.
        Material mat = MatColor("Disco_telefono", Color.white, 0.25f, 0f);
        mat.SetTexture("_BaseMap", fondo); mat.mainTexture = fondo;
        // The cutoff, the keyword and the AlphaTest queue together make texels under 0.5 alpha
        // disappear instead of drawing as opaque.
        mat.SetFloat("_AlphaClip", 1f); mat.SetFloat("_Cutoff", 0.5f);
        mat.EnableKeyword("_ALPHATEST_ON");
        mat.renderQueue = (int)RenderQueue.AlphaTest;
        Renderer r = luz.GetComponent<Renderer>(); r.sharedMaterial = mat;
        r.shadowCastingMode = ShadowCastingMode.Off;
    }

    /// <summary>
    /// Collects window board groups into ventanales, builds four-board groups for the openings
    /// listed in code, adds nails, creates a disabled nailing zone per window, and readies the
    /// porch boards with a hammer and a nail box.
    /// </summary>
    void PrepararTablas()
    {
        GameObject cab = GameObject.Find("Cabana");
        // Without the Cabana object or the designer array, nothing is prepared at all.
        if (cab == null || tablasVentanas == null) return;
        Material madera = MatDe("Madera_porche", new Color(0.36f, 0.27f, 0.19f), 0.15f);
        // The fixed seed gives the same random board tilts on every run.
        System.Random r = new System.Random(64);
        var usadas = new List<GameObject>();
        var nuevas = new List<GameObject>();
        foreach (GameObject g in tablasVentanas)
        {
            if (!g) continue;
            Ventanal vv = new Ventanal { grupo = g };
            foreach (Transform t in g.transform) vv.tablas.Add(t);
            // Boards are ordered from lowest to highest world height, so ClavarTabla places the
            // bottom one first.
            vv.tablas = vv.tablas.OrderBy(x => x.position.y).ToList();
            Bounds gb = Caja(g);
            vv.centro = gb.center;
            // dentro is the snapped direction from the window toward the house center.
            vv.dentro = -Eje(gb.center - CasaB().center);
            foreach (Transform t in vv.tablas) t.localRotation *= Quaternion.Euler(0, 0, 0);
            ventanales.Add(vv); usadas.Add(g);
        }
        // Huecos sin tablas en el diseño: se tapian desde código con cuatro tablas,
        // del antepecho al dintel.
        var huecos = new (Vector3 c, Vector3 dentro, float ancho, float bajo, string nombre)[]
        {
            (new Vector3(-8.5f, 0, -0.25f), new Vector3(0, 0, -1), 1.12f, 0.98f, "pasillo"),
            (new Vector3(-0.25f, 0, -7.5f), new Vector3(-1, 0, 0), 1.32f, 0.98f, "dormitorio_este"),
            (new Vector3(-11.75f, 0, -1.8f), new Vector3(1, 0, 0), 1.32f, 0.98f, "pasillo_oeste"),
            (new Vector3(-8.8f, 0, -8.75f), new Vector3(0, 0, 1), 1.72f, 0.98f, "cocina"),
        };
        foreach (var (c, dentro, ancho, bajo, nombre) in huecos)
        {
            // An opening is skipped when any existing window lies within 1 m of it horizontally,
            // so designer boards are not duplicated.
            if (ventanales.Any(x => Vector3.ProjectOnPlane(x.centro - c, Vector3.up).magnitude < 1f)) continue;
            GameObject grupo = new GameObject("Tablas_" + nombre);
            grupo.transform.SetParent(cab.transform, true);
            Ventanal nv = new Ventanal { grupo = grupo, dentro = dentro };
            // The boards span from the sill height bajo up to 2.06. For bajo 0.98, alto is 1.08
            // and each of the four steps is 0.27.
            float alto = 2.06f - bajo;
            float paso = alto / 4f;
            Quaternion giro = Quaternion.LookRotation(dentro, Vector3.up);
            for (int i = 0; i < 4; i++)
            {
                // Thickness alternates between boards: even boards get 0.86 of a step and odd
                // boards 0.96. For a 0.27 step that is 0.232 and 0.259.
                float grosor = paso * (0.86f + 0.1f * (i % 2));
                // Board centers sit at bajo + paso*(i+0.5), which is 1.115, 1.385, 1.655 and 1.925
                // in the example. Odd boards sit 4 mm further inward and 5 cm wider. Every board
                // gets a random roll of ±2.5°.
                GameObject tabla = Pieza(grupo.transform, "Tabla",
                    new Vector3(c.x, bajo + paso * (i + 0.5f), c.z) + dentro * (0.012f + 0.004f * (i % 2)),
                    new Vector3(ancho + 0.22f + 0.05f * (i % 2), grosor, 0.035f), madera, 0.006f,
                    giro * Quaternion.Euler(0, 0, (float)(r.NextDouble() * 5d - 2.5)), 0.9f, false);
                nv.tablas.Add(tabla.transform);
            }
            // The center is placed at mid-span, 0.98 + 0.54 = 1.52 in the example.
            nv.centro = new Vector3(c.x, bajo + alto * 0.5f, c.z);
            nuevas.Add(grupo);
            ventanales.Add(nv);
            usadas.Add(grupo);
        }
        // The array is rebuilt from the groups actually used: null entries are dropped and the
        // code-built groups are appended.
        tablasVentanas = usadas.ToArray();

        // clavos visibles en cada tabla
        Material clavo = MatColor("Clavo", new Color(0.12f, 0.11f, 0.1f), 0.4f, 0.8f);
        foreach (var v in ventanales) foreach (Transform t in v.tablas)
        {
            // Each board needs a Renderer, since its world bounds place the nails.
            Bounds tb = t.GetComponent<Renderer>().bounds;
            Vector3 tang = Vector3.Cross(Vector3.up, v.dentro);
            // m is the board's half-length along the wall minus 7 cm. Each nail therefore sits 7
            // cm in from an end: a 1.54 m board has a half-length of 0.77, giving 0.70.
            float m = Mathf.Abs(Vector3.Dot(tb.extents, new Vector3(Mathf.Abs(tang.x), 0, Mathf.Abs(tang.z)))) - 0.07f;
            // Each board gets four nails: one at each end, each 4 cm above and 4 cm below the
            // center.
            foreach (int par in new[] { -1, 1 }) foreach (float h in new[] { -0.04f, 0.04f })
            {
                GameObject c = GameObject.CreatePrimitive(PrimitiveType.Cylinder); c.name = "Clavo";
                Destroy(c.GetComponent<Collider>()); c.GetComponent<Renderer>().sharedMaterial = clavo;
                c.transform.position = tb.center + tang * par * m + Vector3.up * h + v.dentro * 0.02f;
                c.transform.rotation = Quaternion.FromToRotation(Vector3.up, v.dentro);
                c.transform.localScale = new Vector3(0.011f, 0.002f, 0.011f);
                // The nail is parented after being placed in world space, keeping its pose. It
                // then moves with the board during the nailing animation.
                c.transform.SetParent(t, true);
            }
        }

        // Only the code-built groups start hidden. Designer groups keep whatever active state they
        // had.
        foreach (GameObject g in nuevas) g.SetActive(false);

        for (int i = 0; i < ventanales.Count; i++)
        {
            Ventanal v = ventanales[i];
            // When dentro runs mostly along z, the zone is wide in x (2 m) and thin in z.
            // Otherwise the two sizes swap.
            bool este = Mathf.Abs(v.dentro.z) > 0.5f;
            // The zone sits 0.45 m inside the window. Its id carries the window's index in
            // ventanales.
            v.zona = ZonaViva("Tapiar_zona_" + i, v.centro + v.dentro * 0.45f,
                este ? new Vector3(2f, 1.7f, 0.9f) : new Vector3(0.9f, 1.7f, 2f),
                cab.transform, "tapiar_" + i, "Clavar una tabla", "Nail a board");
            // Every zone starts switched off.
            v.zona.activo = false;
        }
        Activar("tapiar_salon", false);
        Activar("tapiar_dormitorio", false);

        // Tablas del porche: grupo existente del diseño, sin crear paneles nuevos.
        if (tablasPorche)
        {
            tablasPorche.SetActive(true);
            // Passing true also finds an Interactuable on inactive children.
            Interactuable zp = tablasPorche.GetComponentInChildren<Interactuable>(true);
            if (zp) zp.activo = false;
            Bounds b = Caja(tablasPorche);
            martilloPorche = ModeloExtra("martillo", "martillo", raizRemate, false);
            if (martilloPorche)
            {
                // The hammer lies flat, 10 cm along x from the center of the porch boards' top and
                // 12 mm above it.
                martilloPorche.transform.position = new Vector3(b.center.x + 0.10f, b.max.y + 0.012f, b.center.z);
                martilloPorche.transform.rotation = Quaternion.Euler(90f, 35f, 0f);
            }
            // The nail box sits on top as well, 25 cm to the other side and 10 cm along z.
            Pieza(raizRemate, "Caja_clavos", new Vector3(b.center.x - 0.25f, b.max.y + 0.03f, b.center.z + 0.1f),
                new Vector3(0.11f, 0.06f, 0.08f), MatColor("Caja_clavos", new Color(0.42f, 0.33f, 0.2f), 0.1f), 0.004f, Quaternion.Euler(0, 20, 0));
        }
    }

    // Clavar una tabla de verdad: visible, con su sonido, la cámara se muestra un
    // momento y se oyen un par de martillazos, y no hay crisis.
    IEnumerator ClavarTabla(Ventanal v)
    {
        Transform cam = Jugador.I.camara;
        // Bloqueado is cleared only at the end of this coroutine, so stopping the coroutine early
        // leaves the player locked.
        Jugador.I.Bloqueado = true;
        // Each call places at most two boards. puestas persists, so later calls continue from
        // where the last stopped. A four-board window needs two calls.
        for (int i = 0; i < 2 && v.puestas < v.tablas.Count; i++)
        {
            Transform t = v.tablas[v.puestas++];
            Vector3 fin = t.position; Quaternion rfin = t.rotation;
            // Each board flies in from 0.45 m below and 0.35 m in front of the camera.
            Vector3 ini = cam.position - cam.up * 0.45f + cam.forward * 0.35f;
            t.gameObject.SetActive(true);
            const float dur = 0.32f;
            // The step uses deltaTime/0.32, so the loop can end just short of 1. The snap after
            // the loop lands the board exactly on its final pose.
            for (float k = 0f; k < 1f; k += Time.deltaTime / dur)
            {
                float s = Mathf.SmoothStep(0f, 1f, k);
                t.position = Vector3.Lerp(ini, fin, s);
                // The board starts rolled 25° about its own z axis and straightens as it arrives.
                t.rotation = Quaternion.Slerp(rfin * Quaternion.Euler(0, 0, 25), rfin, s);
                yield return null;
            }
            t.SetPositionAndRotation(fin, rfin);
            // dos martillazos, con un golpe de cámara cada uno
            for (int g = 0; g < 2; g++)
            {
                SonarEn("martillo", fin, 0.9f);
                // The camera pitches 1.6° for 0.07 s and is then set back to the saved rotation.
                // Each board costs about 0.32 + 2 × 0.37 = 1.06 s.
                Quaternion r0 = cam.localRotation;
                cam.localRotation = r0 * Quaternion.Euler(1.6f, 0, 0);
                yield return new WaitForSeconds(0.07f);
                cam.localRotation = r0;
                yield return new WaitForSeconds(0.3f);
            }
        }
        Jugador.I.Bloqueado = false;
    }

    void CerrojosVisibles()
    {
        Material hierro = MatColor("Cerrojo_hierro", new Color(0.09f, 0.085f, 0.08f), 0.45f, 0.85f);
        Bounds cas = CasaB();
        // The doors checked are the front door and the one Trasera returns. Either may be null and
        // is then skipped.
        foreach (Puerta pu in new Puerta[] { puertaEntrada, Trasera() })
        {
            if (pu == null) continue;
            Bounds pb = Caja(pu.gameObject);
            // dirE points outward from the house center through the door. dirL runs horizontally
            // across the door.
            Vector3 dirE = Eje(pb.center - cas.center);
            Vector3 dirL = Vector3.Cross(Vector3.up, dirE);
            // This sign tells which side of the door transform's origin the door's bounds extend
            // along dirL. The bolt goes on that side. A zero result counts as positive.
            float signo = Mathf.Sign(Vector3.Dot((Vector3)pb.center - pu.transform.position, dirL));
            if (signo == 0) signo = 1f;
            // anch is the door's half-width along dirL, taken from its bounds.
            float anch = Mathf.Abs(Vector3.Dot(pb.extents, new Vector3(Mathf.Abs(dirL.x), 0f, Mathf.Abs(dirL.z))));
            Transform w = new GameObject("Cerrojo_visible").transform;
            // The bolt is placed 11 cm in from that edge, 3 cm to the inside of the door center,
            // facing into the house.
            w.SetPositionAndRotation(
                new Vector3(pb.center.x, cas.min.y, pb.center.z) + Vector3.up * 0f + dirL * signo * (anch - 0.11f) - dirE * 0.03f,
                Quaternion.LookRotation(-dirE, Vector3.up));
            // altura del diseño de la puerta: siempre sobre la mano, también en la trasera
            w.position = new Vector3(w.position.x, pb.min.y + 1.32f, w.position.z);
            // The world pose is kept, so the bolt swings with the door.
            w.SetParent(pu.transform, true);
            // sentido is 1 when the bolt's local right points toward the chosen edge. It mirrors
            // the knob and the keeper so both end up on the correct side.
            float sentido = Vector3.Dot(w.right, dirL * signo) > 0 ? 1f : -1f;
            PiezaLocal(w, "Cerrojo_placa", new Vector3(0f, 0f, 0.006f), new Vector3(0.15f, 0.05f, 0.008f), hierro, 0.002f);
            foreach (float y in new[] { -0.045f, 0.045f })
                PiezaLocal(w, "Cerrojo_guia", new Vector3(y, 0, 0.016f), new Vector3(0.02f, 0.034f, 0.02f), hierro, 0.004f);
            Transform p = new GameObject("Cerrojo_pasador").transform;
            p.SetParent(w, false);
            TuboEntre(p, "Pasador", new Vector3(-0.07f, 0, 0.018f), new Vector3(0.07f, 0, 0.018f), 0.007f, hierro);
            TuboEntre(p, "Pomo", new Vector3(-0.020f * sentido, 0, 0.020f), new Vector3(-0.020f * sentido, 0, 0.045f), 0.006f, hierro);
            // The keeper is parented to raizRemate rather than the door, so it stays put when the
            // door moves. It sits 12.5 cm toward the edge in the bolt's frame.
            Pieza(raizRemate, "Cerrojo_cierre", w.TransformPoint(new Vector3(sentido * 0.125f, 0, 0.012f)),
                new Vector3(0.03f, 0.045f, 0.022f), hierro, 0.004f, w.rotation);
            CerrojoVis vis = pu.gameObject.AddComponent<CerrojoVis>();
            vis.puerta = pu; vis.pasador = p; vis.sentido = sentido;
        }
    }

    // Trapo para la mano: se monta escondido bajo el suelo hasta que se coge.
    void PrepararTrapo()
    {
        Material lino = MatColor("Trapo", new Color(0.52f, 0.5f, 0.42f), 0.05f);
        trapoMano = new GameObject("Trapo");
        trapoMano.transform.SetParent(raizRemate, false);
        // Parked 50 m below the origin until Sostener shows it.
        trapoMano.transform.position = new Vector3(0, -50f, 0);
        PiezaLocal(trapoMano.transform, "Trapo_a", Vector3.zero, new Vector3(0.20f, 0.03f, 0.15f), lino, 0.012f);
        Girada(PiezaLocal(trapoMano.transform, "Trapo_b", new Vector3(0.03f, 0.022f, 0.01f),
            new Vector3(0.16f, 0.022f, 0.12f), MatColor("Trapo_2", new Color(0.44f, 0.42f, 0.36f), 0.05f), 0.010f), 0f, 22f, 4f);
    }

    // El barro se limpia por pasadas, de izquierda a derecha, con el trapo en la mano.
    IEnumerator LimpiarBarro()
    {
        // barroVentana must be assigned before this coroutine runs.
        Bounds bb = Caja(barroVentana);
        bool avisado = false;
        tieneTrapo = false;
        D("Tengo que grabarlo.", "I need to film this.");
        Pista(0, bb.center, 3.4f);
        yield return Callar();
        Interactuable zb = ZonaViva("Barro_limpiar", bb.center, bb.size + new Vector3(0.6f, 0.6f, 0.6f), null,
            "limpiar_barro", "Limpiar el barro", "Wipe off the mud");
        Tareas.I.Nueva("Limpia el barro de la ventana", "Wipe the mud off the window");
        // The mud patches are sorted by world x. Indexing with manos.Count - quedan then walks
        // them from lowest to highest x: with five patches, the first wipe takes index 0.
        List<Renderer> manos = barroVentana.GetComponentsInChildren<Renderer>().OrderBy(r => r.bounds.center.x).ToList();
        int quedan = manos.Count;
        while (quedan > 0)
        {
            yield return Esperar("limpiar_barro");
            // When bit 0 of the pistas preference is clear, the first use only reminds the player
            // to film it, and only once. The test mode skips the reminder.
            if ((Pref("pistas") & 1) == 0 && !avisado && !Prueba.Activa)
            {
                avisado = true;
                D("Primero grábalo. Luego lo limpias.", "Film it first. Then wipe it off.");
                yield return Callar();
            }
            else if (!tieneTrapo)
            {
                D("El trapo... En el cubo de la cocina.", "The rag... In the kitchen bucket.");
                Accion("cubo", "Coger el trapo", "Take the rag");
                yield return Tarea("Coge el trapo del cubo (cocina, junto a la puerta de atrás)",
                    "Take the rag from the bucket (kitchen, by the back door)", "cubo");
                // The rag is only marked as held after the bucket task finishes. The next use of
                // the zone then wipes.
                tieneTrapo = true;
                Sonar("papel", 0.30f);
                if (trapoMano) Sostener(0.2f, new[] { trapoMano.transform });
            }
            else
            {
                // Con el trapo en la mano, cada uso limpia hasta dos pasadas seguidas
                QuitarPista(0);
                Sonar("fregar", 0.7f);
                // Each use wipes up to two patches in a row, stopping early when none remain.
                for (int i = 0; i < 2 && quedan > 0; i++)
                {
                    // The postfix decrement computes the index before counting the patch as done.
                    Renderer r = manos[manos.Count - quedan--];
                    // Reading .material gives this renderer its own material instance, so fading
                    // it does not touch the other patches.
                    Material m = r.material;
                    Color c0 = m.HasProperty("_BaseColor") ? m.GetColor("_BaseColor") : Color.white;
                    Vector3 e0 = r.transform.localScale;
                    float dur = 0.55f;
                    for (float t = 0f; t < 1f; t += Time.deltaTime / dur)
                    {
                        // Over 0.55 s the color alpha falls to zero while the patch grows by up to
                        // 12%.
                        Color c = c0; c.a = c0.a * (1f - t);
                        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
                        r.transform.localScale = e0 * (1f + 0.12f * t);
                        yield return null;
                    }
                    r.enabled = false;
                    // Scale and color are restored after hiding, and every renderer is re-enabled
                    // once the whole object is deactivated. The mud therefore looks intact if it
                    // is shown again.
                    r.transform.localScale = e0;
                    if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c0);
                }
            }
        }
        if (zb) Destroy(zb.gameObject);
        barroVentana.SetActive(false);
        foreach (Renderer r in manos) r.enabled = true;
        Tareas.I.Hecha("Limpia el barro de la ventana");
        Soltar();
        tieneTrapo = false;
        yield return Callar();
    }

    // El último modelo de la imitación aparece congelado donde estaba la figura real
    // y luego parpadea alternando con ella, estirándose poco a poco. Si no hay ese
    // modelo, la figura real se queda tal cual.
    IEnumerator Transformar(Vector3 pie, Quaternion rot,
        List<Renderer> reales, float quieto, float dur)
    {
        // The last entry of formas is used only when there are at least two forms and that last
        // one exists. Otherwise the real renderers are re-enabled and the coroutine ends.
        if (imit == null || imit.formas == null || imit.formas.Length < 2 || imit.formas[imit.formas.Length - 1] == null)
        {
            foreach (Renderer r in reales) if (r) r.enabled = true;
            yield break;
        }
        Animator a = imit.formas[imit.formas.Length - 1];
        Transform o = a.transform;
        Vector3 lp = o.localPosition;
        Quaternion lr = o.localRotation;
        Vector3 e0 = o.localScale;
        foreach (Renderer r in reales) if (r) r.enabled = false;
        a.gameObject.SetActive(true);
        // The model's local offset and rotation are replayed relative to the figure's pose: world
        // position = pie + rot * lp.
        o.SetPositionAndRotation(pie + rot * lp, rot * lr);
        int loop = Animator.StringToHash("quieto");
        // If a "quieto" state exists, it is started at time zero and evaluated once. Speed 0 then
        // freezes that pose.
        if (a.HasState(0, loop)) { a.Play(loop, 0, 0f); a.Update(0f); }
        a.speed = 0f;
        // Las esferas de referencia (Icosphere) que traen algunos modelos no deben verse.
        var rsAb = a.GetComponentsInChildren<Renderer>(true)
                    .Where(r => !r.name.StartsWith("Icosphere")).ToArray();
        foreach (Renderer r in rsAb) r.enabled = true;
        // In test mode the wait is split in two so Aviso is set halfway through.
        if (Prueba.Activa)
        {
            yield return new WaitForSeconds(quieto * 0.5f);
            Prueba.Aviso = "transformacion_abuelo";
            yield return new WaitForSeconds(quieto * 0.5f);
        }
        else yield return new WaitForSeconds(quieto);
        // La brecha se abre con un golpe
        SonarEn("crujido_3", pie + Vector3.up * 1.4f, 1f);
        Sonar("arteria_rota", 0.45f);
        bool real = false;
        bool foto = false;
        // t advances by the seconds actually waited, not by frames.
        for (float t = 0f; t < dur; )
        {
            real = !real;
            foreach (Renderer r in rsAb) r.enabled = !real;
            foreach (Renderer r in reales) if (r) r.enabled = real;
            Glitch(real ? 0.7f : 0.22f);
            // Over the flicker the model narrows by up to 5% and stretches by up to 12% in height.
            // Halfway through, the scale is (0.975, 1.06, 1).
            o.localScale = Vector3.Scale(e0, new Vector3(1 - 0.05f * t / dur, 1 + 0.12f * t / dur, 1));
            // Los cambios se aceleran hacia el final
            float s = Mathf.Lerp(0.20f, 0.035f, t / dur) * (real ? 0.5f + t / dur : 1.0f);
            yield return new WaitForSeconds(s);
            t += s;
            // De vez en cuando cruje la costilla, sin compás fijo
            if (Random.value < 0.3f) SonarEn("crujido_2", pie + Vector3.up * 1.0f, 0.7f);
            if (Prueba.Activa && !foto && t > dur * 0.5f)
            {
                foto = true;
                Prueba.Aviso = "transformacion_medio";
            }
        }
        // Glitch, scale, active state and local pose are all restored, and the real renderers are
        // shown again.
        Glitch(0f);
        o.localScale = e0;
        a.gameObject.SetActive(false);
        o.localPosition = lp; o.localRotation = lr;
        foreach (Renderer r in reales) if (r) r.enabled = true;
    }
}
