/*
 * Places two decorative details in the house: a paper calendar on a living-room wall, and a
 * dismantled valve radio with loose parts on the workbench. DetCalendario walks a fixed grid of
 * candidate points and builds the sheet with HacerCalendario at the first spot that passes every
 * test. DetRadio finds the bench and passes each builder method to ColocarEnBanco, which builds
 * one copy per candidate spot and keeps the first that fits. Both paths append the new object's
 * bounds to the shared casaOcupado list, raise casaSi, and call Physics.SyncTransforms so later
 * physics queries see the new object. The radio must be placed first, because the other bench
 * pieces are only tried when it succeeds.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Collections.Generic;
using System.Linq;

public partial class Guion : MonoBehaviour
{
    // -------- CALENDARIO DE PARED Y RADIO DE VÁLVULAS DE LA CASA --------

    // Pone un calendario de 1994 en la pared del salón: una hoja de papel
    // con chincheta. Si no cabe (pared no plana, ocupada, cortinas cerca),
    // no pone nada.
    void DetCalendario()
    {
        // Without this texture nothing is built, and only a warning is logged.
        Texture2D et = Resources.Load<Texture2D>("Extras/calendario_1994_color");
        if (!et)
        {
            Debug.LogWarning("[Detalle13] falta Resources/Extras/calendario_1994_color");
            return;
        }
        // Holds only the reason the most recent candidate failed; the final "SIN SITIO" log
        // reports that one reason.
        string motivo = "sin probar";
        // Curtain bounds are collected once, inactive curtains included, and are later tested
        // against a padded box around the sheet.
        List<Bounds> cortinas = System.Linq.Enumerable.ToList(
            System.Linq.Enumerable.Select(
                FindObjectsByType<Cortinas>(FindObjectsInactive.Include, FindObjectsSortMode.None),
                x => Caja(x.gameObject)));
        // Seven x values and three z values give 21 candidates, with x in the outer loop. So (10,
        // 1.52) is tried first and (7.68, 1.58) last, and the first pass ends the search.
        float[] xs = { 10f, 10.12f, 9.92f, 10.25f, 7.6f, 7.52f, 7.68f };
        float[] zs = { 1.52f, 1.46f, 1.58f };
        foreach (float px in xs) foreach (float pz in zs)
        {
            Vector3 centro = BC(px, 8.1f, pz);
            // A candidate with no wall hit within 1.4 along DirC(0, 1) is skipped.
            if (!HayPared(centro, DirC(0, 1), 1.4f, out RaycastHit h0))
            {
                motivo = "sin pared";
                continue;
            }
            // The normal is made horizontal and renormalised so the sheet hangs upright. The test
            // below then needs it within about 18° of -DirC(0, 1) (dot ≥ 0.95), and the hit
            // collider at least 1.2 tall, which rules out low furniture.
            Vector3 normal = h0.normal;
            normal.y = 0;
            normal.Normalize();
            // Sólo la pared que mira hacia -DirC(0, 1) y que sea alta.
            if (Vector3.Dot(normal, -DirC(0, 1)) < 0.95f || h0.collider.bounds.size.y < 1.2f)
            {
                motivo = "no es la pared (" + h0.collider.name + ")";
                continue;
            }
            // La pared tiene que ser plana bajo las esquinas y el centro de la hoja.
            Quaternion rot = Quaternion.LookRotation(normal, Vector3.up);
            // The sheet's horizontal axis along the wall, used to spread the flatness probes
            // sideways.
            Vector3 right0 = rot * Vector3.right;
            bool plana = true;
            (float, float)[] esq = {
                (-1f, -1f), (1f, -1f), (-1f, 1f), (1f, 1f),
                (0f, 0f), (-1f, 0f), (1f, 0f) };
            // There are seven probes: four corners, the centre and the two side midpoints. They
            // sit at ±0.165 across and ±0.24 up, a little beyond the 0.15 × 0.225 half-size of the
            // 0.3 × 0.45 sheet.
            foreach ((float sx, float sy) in esq)
            {
                // Each probe starts 0.3 in front of the hit point and casts back toward the wall,
                // so a flat wall returns a distance of exactly 0.3.
                Vector3 pe = h0.point + normal * 0.3f
                    + right0 * sx * 0.165f + Vector3.up * sy * 0.24f;
                // Any step, recess or gap larger than 1 cm rejects the spot. If the cast misses,
                // the hit has no collider and the reason reads "nada".
                if (!HayPared(pe, -normal, EXTRA_SUSTO, out RaycastHit he)
                    || Mathf.Abs(he.distance - 0.3f) > 0.01f)
                {
                    plana = false;
                    motivo = "pared no plana ("
                        + (he.collider ? he.collider.name : "nada") + ")";
                    break;
                }
            }
            if (!plana) continue;
            // The overlap box is centred 12 mm off the wall with a half-depth of 9 mm, so it
            // covers 3–21 mm in front of the surface. It checks every layer, ignores triggers, and
            // skips colliders for which ColNoCuenta is true.
            Vector3 cen = h0.point + normal * 0.012f;
            Collider choca = System.Linq.Enumerable.FirstOrDefault(
                Physics.OverlapBox(cen, new Vector3(0.17f, 0.245f, 0.009f), rot,
                    ~0, QueryTriggerInteraction.Ignore),
                x => !ColNoCuenta(x));
            if (choca)
            {
                motivo = "choca con " + choca.name;
                continue;
            }
            // Que NO pise lo ya colocado sin colisión ni las cortinas.
            Bounds caja = new Bounds(cen, new Vector3(
                Mathf.Abs(right0.x) * 0.3f + 0.08f, 0.51f,
                Mathf.Abs(right0.z) * 0.3f + 0.08f));
            // The axis-aligned box is 0.08 + 0.3·|right0| on each horizontal axis. For a wall
            // facing ±z that is 0.38 in x and 0.08 in z, with a height of 0.51. It catches placed
            // details that have no collider.
            if (casaOcupado.Any(o => o.Intersects(caja)))
            {
                motivo = "pisa algo sin colisión";
                continue;
            }
            // The curtain test pads that box by 0.24 horizontally and 0.1 vertically (for example
            // 0.62 × 0.61 × 0.32), keeping the sheet about 12 cm clear of the curtain bounds.
            Bounds amplio = new Bounds(cen, caja.size + new Vector3(0.24f, 0.1f, 0.24f));
            if (System.Linq.Enumerable.Any(cortinas, o => o.Intersects(amplio)))
            {
                motivo = "junto a las cortinas";
                continue;
            }
            // The container's forward axis is the wall normal, so the mesh's positive local z
            // offsets push the paper out into the room from 1.5 mm off the wall.
            GameObject cal = HacerCalendario(et, 0.3f, 0.45f);
            cal.transform.SetPositionAndRotation(h0.point + normal * 0.0015f, rot);
            // The stored bounds come from the built object, not from the test box, so later
            // details avoid the real sheet and pin.
            casaOcupado.Add(Caja(cal));
            casaSi++;
            Physics.SyncTransforms();
            Debug.Log("[Detalle13] calendario en " + cal.transform.position.ToString("F3")
                + " (pared " + h0.collider.name + ")");
            // The far shot stands 1.1 out from the wall, at a height halfway between the calendar
            // and 1.6. A calendar at 2.0 gives a camera at 1.8.
            FotoDetalle("det_calendario",
                cal.transform.position + normal * 1.1f + Vector3.down * (cal.transform.position.y - 1.6f) * 0.5f,
                cal.transform.position, 1);
            FotoDetalle("det_calendario_cerca", cal.transform.position + normal * 0.5f,
                cal.transform.position, 1);
            // Returning here means at most one calendar is placed.
            return;
        }
        // Reached only after all 21 candidates fail.
        Debug.Log("[Detalle13] calendario: SIN SITIO (" + motivo + ")");
    }

    // La hoja: rejilla con una ondulación leve, papel Lit a dos caras,
    // chincheta arriba y la caja de la interacción.
    GameObject HacerCalendario(Texture2D tex, float W, float H)
    {
        // Parented without keeping world position; the caller sets the final pose.
        GameObject cont = new GameObject("Calendario_pared");
        cont.transform.SetParent(raizCasa, false);
        Material mat = new Material(Shader.Find("Universal Render Pipeline/Lit"))
        { name = "Calendario_papel" };
        // The texture is set both as _BaseMap and as mainTexture; low smoothness and zero metallic
        // give a matte paper look.
        mat.SetTexture("_BaseMap", tex);
        mat.mainTexture = tex;
        mat.SetFloat("_Smoothness", 0.1f);
        mat.SetFloat("_Metallic", 0f);
        DobleCara(mat);
        // Grid of 8 × 18 cells. u maps x from +W/2 at u = 0 to −W/2 at u = 1, and w maps y from
        // −H/2 to +H/2. The lift near the bottom edge is 16 mm at w = 0, falling quadratically to
        // zero at w = 0.16; at w = 0.08 it is 4 mm.
        Mesh malla = MallaRejilla(8, 18, (u, w) =>
        {
            // El borde de abajo se separa un poco de la pared; el resto ondula.
            float seno = w < 0.16f ? 0.016f * Mathf.Pow((0.16f - w) / 0.16f, 2f) : 0f;
            // The ripple is a 1.6 mm sine bump plus a tilt of up to 1.2 mm at the bottom. Max(0,
            // …) stops it from pulling the paper behind its 1.2 mm base offset.
            float onda = 0.0016f * Mathf.Sin(u * Mathf.PI) * Mathf.Sin(w * Mathf.PI * 2.3f + 0.6f)
                + 0.0012f * (1f - w);
            return new Vector3((0.5f - u) * W, (w - 0.5f) * H,
                0.0012f + seno + Mathf.Max(0f, onda));
        }, p => Vector3.forward, Vector2.one);
        PiezaMalla(cont.transform, "Calendario_hoja", malla, mat, Vector3.zero);
        // Chincheta roja torneada, clavada arriba.
        PiezaTorno(cont.transform, "Calendario_chincheta",
            new Vector3(W * 0.005f, 0.48567706f * H, 0.0012f),
            new[] { new Vector2(0, 0), new Vector2(0.0072f, 0), new Vector2(0.0074f, 0.0016f),
                new Vector2(0.0062f, 0.003f), new Vector2(0.0042f, 0.0042f),
                new Vector2(0.0045f, 0.0075f), new Vector2(0.0036f, 0.0092f), new Vector2(0, 0.0097f) },
            MatColor("Chincheta_roja", new Color(0.5f, 0.07f, 0.06f), 0.75f, 0f), false)
            .transform.localRotation = Quaternion.Euler(90, 0, 0);
        // Light probes and shadows are turned off for every renderer under the container, so both
        // sheet and pin are affected.
        foreach (Renderer r in cont.GetComponentsInChildren<Renderer>())
        {
            r.lightProbeUsage = LightProbeUsage.Off;
            r.shadowCastingMode = ShadowCastingMode.Off;
        }
        // The trigger box matches the sheet's W × H and extends 24 mm from the container's origin
        // out into the room; it is the interaction volume.
        BoxCollider col = cont.AddComponent<BoxCollider>();
        col.isTrigger = true;
        col.center = new Vector3(0, 0, 0.012f);
        col.size = new Vector3(W, H, 0.024f);
        // The CalendarioPared component holds the id and the Spanish and English action labels.
        CalendarioPared cp = cont.AddComponent<CalendarioPared>();
        cp.id = "calendario_1994";
        cp.accionES = "Examinar";
        cp.accionEN = "Examine";
        return cont;
    }

    // RADIO DE VÁLVULAS DESMONTADA sobre el BANCO DE TRABAJO, con su tapa
    // trasera, una tapa de tarro con tornillos y un destornillador al lado.
    // Cada pieza prueba varios sitios del banco hasta que cabe.
    void DetRadio()
    {
        // Searches every descendant of raizCasa for an exact name match; with no raizCasa or no
        // match, no radio is placed.
        Transform banco = raizCasa
            ? System.Linq.Enumerable.FirstOrDefault(raizCasa.GetComponentsInChildren<Transform>(), x => x.name == "Banco_trabajo")
            : null;
        if (!banco)
        {
            Debug.Log("[Detalle13] radio: no hay banco de trabajo");
            return;
        }
        Transform t = banco;
        // The bench bounds limit placement in x and z. Only occupied boxes within 3.2 of the bench
        // go into otros, which is a new list; ColocarEnBanco adds each piece to it and to
        // casaOcupado.
        Bounds bb = Caja(banco.gameObject);
        List<Bounds> otros = casaOcupado.Where(o =>
            Vector3.Distance(o.center, banco.position) < 3.2f).ToList();

        // Each tuple is (x, z in bench local space, extra yaw in degrees), tried in order.
        GameObject radio = ColocarEnBanco(t, bb, otros, "radio desmontada", HacerRadioTrapo,
            new[] { (0.06f, -0.04f, 4f), (0f, -0.04f, -3f), (0.12f, -0.04f, 6f), (-0.04f, -0.04f, 2f) });
        if (!radio) return;
        // The results of the remaining pieces are ignored; a piece with no room is just logged and
        // left out.
        ColocarEnBanco(t, bb, otros, "tapa trasera de la radio", HacerTapaRadio,
            new[] { (-0.31f, -0.286f, 0f), (-0.24f, -0.286f, 0f), (0.36f, -0.286f, 0f) });
        ColocarEnBanco(t, bb, otros, "tapa de tarro con tornillos", HacerTapaTarro,
            new[] { (0.3f, 0.15f, 0f), (-0.14f, 0.2f, 0f), (0.22f, 0.21f, 0f), (0.32f, 0.04f, 0f) });
        ColocarEnBanco(t, bb, otros, "destornillador", HacerDestornillador,
            new[] { (-0.04f, 0.215f, 14f), (0.1f, 0.22f, -10f), (-0.12f, 0.16f, 30f) });

        // Both photos look from the bench's forward side at a point 8 cm above the radio's root.
        Vector3 cAparato = radio.transform.position;
        Vector3 frente = t.forward;
        FotoDetalle("det_radio", cAparato + frente * 0.85f + Vector3.up * 0.75f + t.right * 0.2f,
            cAparato + Vector3.up * 0.08f, 1);
        FotoDetalle("det_radio_cerca", cAparato + frente * 0.45f + Vector3.up * 0.32f,
            cAparato + Vector3.up * 0.08f, 1);
    }

    // La radio sobre su trapo: caja de madera abierta, chasis de chapa con
    // válvulas, condensador, transformador, altavoz y dos cables.
    GameObject HacerRadioTrapo()
    {
        GameObject raiz = new GameObject("Det_radio_desmontada");
        raiz.transform.SetParent(raizCasa, false);

        // El trapo: arrugado con ruido, plano bajo la radio y con una esquina levantada.
        Mesh trapo = MallaRejilla(16, 12, (u, w) =>
        {
            // The cloth is 0.42 × 0.32. Its height is 1.4 mm plus up to about 2.8 mm of Perlin
            // noise.
            float x = (u - 0.5f) * 0.42f;
            float z = (w - 0.5f) * 0.32f;
            float y = 0.0014f + 0.0028f * Mathf.PerlinNoise(u * 4.1f + 3.3f, w * 3.7f + 1.1f);
            // The patch under the radio (|x| < 0.17, z from −0.11 to 0.07) is flattened to 3.2 mm
            // so the legs rest level.
            if (Mathf.Abs(x) < 0.17f && Mathf.Abs(z + 0.02f) < 0.09f)
                y = 0.0032f;
            // Only the corner where u + w exceeds 1.72 lifts. At u = w = 1 it rises a further 0.28
            // × 0.035 = 9.8 mm.
            if (u + w > 1.72f)
                y += (u + w - 1.72f) * 0.035f;
            return new Vector3(x, y, z);
        }, p => Vector3.up, new Vector2(0.9f, 0.7f));
        // The house material is copied, so tinting it here does not change other objects that use
        // c_trapo.
        Material tela = DobleCara(new Material(MatCasa("c_trapo", false)) { name = "Trapo_banco" });
        tela.SetColor("_BaseColor", new Color(0.6f, 0.55f, 0.47f));
        PiezaMalla(raiz.transform, "Radio_trapo", trapo, tela, Vector3.zero);

        // La caja de madera.
        Transform radio = new GameObject("Radio_valvulas").transform;
        radio.SetParent(raiz.transform, false);
        // Centred at z −0.02 over the flat patch. Together with the +3.5 mm shift below, the root
        // ends up 6.9 mm high.
        radio.localPosition = new Vector3(0f, 0.0034f, -0.02f);
        Material madera = MatColor("Radio_madera", new Color(0.29f, 0.15f, 0.08f), 0.45f, 0f);
        PiezaLocal(radio, "Radio_suelo", new Vector3(0f, 0.005f, 0f), new Vector3(0.3f, 0.01f, 0.15f), madera, 0.003f, 1f);
        PiezaLocal(radio, "Radio_techo", new Vector3(0f, 0.187f, -0.002f), new Vector3(0.312f, 0.014f, 0.156f), madera, 0.006f, 1f);
        // The sides sit at ±0.145, inside the 0.3 floor width minus their own thickness.
        foreach (int lado in new[] { -1, 1 })
            PiezaLocal(radio, "Radio_lado", new Vector3(lado * (0.3f - 0.01f) / 2f, 0.095f, 0f),
                new Vector3(0.01f, 0.19f, 0.15f), madera, 0.004f, 1f);
        // There is a front panel at −z but no back panel, so the box is open at +z.
        PiezaLocal(radio, "Radio_frente", new Vector3(0f, 0.095f, -0.07f), new Vector3(0.3f, 0.19f, 0.01f), madera, 0.005f, 1f);
        foreach (int sx in new[] { -1, 1 })
            foreach (int sz in new[] { -1, 1 })
                PiezaLocal(radio, "Radio_pata", new Vector3(sx * 0.125f, -0.0015f, sz * 0.055f),
                    new Vector3(0.02f, 0.004f, 0.02f), madera, 0.0015f, 1f);
        // This shift accounts for the legs hanging 3.5 mm below the box origin. Their bottoms end
        // at 3.4 mm, just above the 3.2 mm flat cloth.
        radio.localPosition += Vector3.up * 0.0035f;

        // El chasis de chapa.
        Material chapa = MatColor("Radio_chasis", new Color(0.4f, 0.4f, 0.38f), 0.45f, 0.75f);
        // The chassis plate is 4.5 cm up. Its two side skirts are centred at 2.75 cm and 3.5 cm
        // tall, so they span 1 to 4.5 cm.
        float alto = 0.045f;
        PiezaLocal(radio, "Radio_chasis", new Vector3(-0.035f, alto, 0.004f), new Vector3(0.2f, 0.004f, 0.12f), chapa, 0.0015f, 1f);
        foreach (int lado in new[] { -1, 1 })
            PiezaLocal(radio, "Radio_chasis_pata", new Vector3(-0.035f, (alto + 0.01f) / 2f, 0.004f + lado * 0.116f / 2f),
                new Vector3(0.2f, alto - 0.01f, 0.003f), chapa, 0.001f, 1f);

        // Las válvulas: zócalo, ampolla y cúpula plateada.
        Material vidrio = MatColor("Radio_valvula", new Color(0.22f, 0.2f, 0.17f), 0.92f, 0.35f);
        Material plata = MatColor("Radio_valvula_plata", new Color(0.62f, 0.62f, 0.6f), 0.85f, 0.9f);
        Material baquelita = MatColor("Radio_baquelita", new Color(0.06f, 0.05f, 0.045f), 0.5f, 0f);
        // Each tuple is (x, z, height scale h). Socket, bulb and dome stack to 1 cm + 1.02·h above
        // the chassis, so h = 0.07 gives 8.14 cm.
        foreach ((float vx, float vz, float h) in new[] {
            (-0.115f, 0.03f, 0.062f), (-0.08f, -0.02f, 0.055f),
            (-0.045f, 0.035f, 0.07f), (-0.005f, -0.025f, 0.05f) })
        {
            Vector3 pie = new Vector3(vx, alto + 0.002f, vz);
            PiezaTorno(radio, "Valvula_zocalo", pie,
                new[] { new Vector2(0f, 0f), new Vector2(0.0115f, 0f), new Vector2(0.0115f, 0.008f),
                    new Vector2(0.0095f, 0.01f), new Vector2(0f, 0.01f) }, baquelita, true);
            PiezaTorno(radio, "Valvula", pie + Vector3.up * 0.01f,
                new[] { new Vector2(0f, 0f), new Vector2(0.009f, 0f), new Vector2(0.0092f, h * 0.6f),
                    new Vector2(0.0088f, h * 0.72f), new Vector2(0f, h * 0.72f) }, vidrio, false);
            PiezaTorno(radio, "Valvula_espejo", pie + Vector3.up * (0.01f + h * 0.72f),
                new[] { new Vector2(0f, 0f), new Vector2(0.0088f, 0f), new Vector2(0.0082f, h * 0.18f),
                    new Vector2(0.005f, h * 0.26f), new Vector2(0.0012f, h * 0.3f), new Vector2(0f, h * 0.3f) }, plata, false);
        }
        PiezaTorno(radio, "Condensador", new Vector3(-0.115f, alto + 0.002f, -0.035f),
            new[] { new Vector2(0f, 0f), new Vector2(0.0095f, 0f), new Vector2(0.0095f, 0.042f),
                new Vector2(0.0085f, 0.045f), new Vector2(0f, 0.045f) }, plata, false);

        // El transformador con su bobina de cobre.
        Material hierro = MatColor("Radio_transformador", new Color(0.12f, 0.12f, 0.13f), 0.35f, 0.4f);
        // The coil box is narrower in x but 4 mm deeper in z than the core, so copper shows 2 mm
        // on each side.
        PiezaLocal(radio, "Transformador", new Vector3(0.035f, alto + 0.018f, 0.03f), new Vector3(0.036f, 0.032f, 0.03f), hierro, 0.003f, 1f);
        PiezaLocal(radio, "Transformador_bobina", new Vector3(0.035f, alto + 0.018f, 0.03f), new Vector3(0.022f, 0.026f, 0.034f),
            MatColor("Radio_cobre", new Color(0.45f, 0.22f, 0.1f), 0.6f, 0.8f), 0.004f, 1f);

        // El altavoz: imán y cono de cartón, mirando al frente.
        Transform altavoz = new GameObject("Radio_altavoz").transform;
        altavoz.SetParent(radio, false);
        // Rotating −90° about x turns the lathe axis toward −z. The cone rim, 4.8 cm along that
        // axis from z −0.017, reaches −0.065, the inner face of the front panel.
        altavoz.localPosition = new Vector3(0.088f, 0.1f, -0.017f);
        altavoz.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        PiezaTorno(altavoz, "Altavoz_iman", Vector3.zero,
            new[] { new Vector2(0f, 0f), new Vector2(0.019f, 0f), new Vector2(0.02f, 0.002f),
                new Vector2(0.02f, 0.016f), new Vector2(0.012f, 0.018f), new Vector2(0f, 0.018f) }, hierro, true);
        PiezaTorno(altavoz, "Altavoz_cono", Vector3.zero,
            new[] { new Vector2(0.012f, 0.016f), new Vector2(0.02f, 0.024f), new Vector2(0.038f, 0.038f),
                new Vector2(0.049f, 0.046f), new Vector2(0.05f, 0.048f) },
            DobleCara(MatColor("Altavoz_carton", new Color(0.36f, 0.28f, 0.19f), 0.1f, 0f)), false);

        // Dos cables del chasis al altavoz.
        CableEn(radio, "Radio_cable_rojo", 0.0018f, MatColor("Cable_rojo", new Color(0.45f, 0.08f, 0.06f), 0.4f, 0f),
            new[] { new Vector3(0.02f, alto + 0.004f, 0.02f), new Vector3(0.05f, alto + 0.03f, 0.03f), new Vector3(0.078f, 0.1f, -0.01f) });
        // Both cables run from the chassis top up to points near the speaker's magnet.
        CableEn(radio, "Radio_cable_amarillo", 0.0018f, MatColor("Cable_amarillo", new Color(0.55f, 0.45f, 0.12f), 0.4f, 0f),
            new[] { new Vector3(0.025f, alto + 0.004f, 0.005f), new Vector3(0.058f, alto + 0.02f, 0f), new Vector3(0.082f, 0.089f, -0.012f) });

        // Sólo el techo y los lados de la caja dan sombra.
        foreach (Renderer r in raiz.GetComponentsInChildren<Renderer>())
        {
            r.lightProbeUsage = LightProbeUsage.Off;
            // Matches the object names given to PiezaLocal; every other renderer, including all
            // lathe parts, casts no shadow.
            if (r.name != "Radio_techo" && r.name != "Radio_lado")
                r.shadowCastingMode = ShadowCastingMode.Off;
        }
        return raiz;
    }

    // La tapa trasera de la radio, apoyada inclinada: aglomerado con
    // rejilla de ranuras y una etiqueta.
    GameObject HacerTapaRadio()
    {
        GameObject raiz = new GameObject("Det_radio_tapa");
        raiz.transform.SetParent(raizCasa, false);
        // The pivot is 3.8 cm toward +z and tilted −11.5° about x, so the board's top leans about
        // 3.3 cm toward −z. The board centre at 8.4 cm high puts its bottom edge 1 mm above the
        // pivot.
        Transform pivote = new GameObject("Tapa_pivote").transform;
        pivote.SetParent(raiz.transform, false);
        pivote.localPosition = new Vector3(0f, 0f, 0.038f);
        pivote.localRotation = Quaternion.Euler(-11.5f, 0f, 0f);
        PiezaLocal(pivote, "Tapa_tablero", new Vector3(0f, 0.084f, 0f), new Vector3(0.276f, 0.166f, 0.004f),
            MatColor("Tapa_aglomerado", new Color(0.5f, 0.38f, 0.25f), 0.12f, 0f), 0.0012f, 1f);
        Material ranura = MatColor("Tapa_ranura", new Color(0.03f, 0.025f, 0.02f), 0.1f, 0f);
        // There are five slots, 1.4 cm apart, from y 0.12 down to 0.064. They sit at z 0.0023, so
        // they stand out slightly from the 4 mm board's face.
        for (int i = 0; i < 5; i++)
            PiezaLocal(pivote, "Tapa_ranura", new Vector3(-0.045f, 0.12f - i * 0.014f, 0.0023f),
                new Vector3(0.12f, 0.005f, 0.001f), ranura, 0.0004f, 1f);
        PiezaLocal(pivote, "Tapa_etiqueta", new Vector3(0.075f, 0.06f, 0.0023f), new Vector3(0.07f, 0.045f, 0.0006f),
            MatColor("Tapa_etiqueta", new Color(0.66f, 0.6f, 0.48f), 0.1f, 0f), 0.0002f, 1f);
        foreach (Renderer r in raiz.GetComponentsInChildren<Renderer>())
        {
            r.lightProbeUsage = LightProbeUsage.Off;
            r.shadowCastingMode = ShadowCastingMode.Off;
        }
        return raiz;
    }

    // Una tapa de tarro boca arriba con cinco tornillos tumbados dentro.
    GameObject HacerTapaTarro()
    {
        GameObject raiz = new GameObject("Det_tapa_tarro");
        raiz.transform.SetParent(raizCasa, false);
        Material latón = DobleCara(MatColor("Tapa_tarro", new Color(0.55f, 0.45f, 0.24f), 0.5f, 0.75f));
        // The lid profile rises from a thin base to an 11–12 mm rim, giving an upturned jar lid.
        PiezaTorno(raiz.transform, "Tapa_tarro", Vector3.zero,
            new[] { new Vector2(0f, 0.0004f), new Vector2(0.034f, 0.0004f), new Vector2(0.036f, 0.002f),
                new Vector2(0.036f, 0.011f), new Vector2(0.0345f, 0.012f), new Vector2(0.033f, 0.011f),
                new Vector2(0.033f, 0.0022f), new Vector2(0f, 0.0018f) }, latón, true);
        Material acero = MatColor("Tornillo", new Color(0.5f, 0.5f, 0.48f), 0.6f, 0.85f);
        // The head profile is mirrored in y and its point order reversed before use, and it is
        // placed 2.4 mm below each screw's origin. The shank starts at that origin.
        Vector2[] cabeza = { new Vector2(0f, 0f), new Vector2(0.0034f, 0f), new Vector2(0.0034f, 0.0012f),
            new Vector2(0.0026f, 0.0022f), new Vector2(0f, 0.0024f) };
        Vector2[] vastago = { new Vector2(0.0014f, 0f), new Vector2(0.0014f, 0.0095f),
            new Vector2(0.0006f, 0.0125f), new Vector2(0f, 0.013f) };
        foreach ((float tx, float tz, float giro) in new[] {
            (-0.012f, -0.008f, 20f), (0.01f, -0.012f, 110f), (0.004f, 0.012f, 250f),
            (-0.016f, 0.012f, 330f), (0.015f, 0.006f, 170f) })
        {
            Transform tornillo = new GameObject("Tornillo").transform;
            tornillo.SetParent(raiz.transform, false);
            // Tilting 98° about z lays each screw on its side, 8° past horizontal. The five yaw
            // values scatter their directions inside the lid.
            tornillo.localPosition = new Vector3(tx, 0.0056f, tz);
            tornillo.localRotation = Quaternion.Euler(0f, giro, 98f);
            PiezaTorno(tornillo, "Tornillo_cabeza", new Vector3(0f, -0.0024f, 0f),
                cabeza.Select(p => new Vector2(p.x, -p.y)).Reverse().ToArray(), acero, true);
            PiezaTorno(tornillo, "Tornillo_vastago", Vector3.zero, vastago, acero, false);
        }
        foreach (Renderer r in raiz.GetComponentsInChildren<Renderer>())
        {
            r.lightProbeUsage = LightProbeUsage.Off;
            r.shadowCastingMode = ShadowCastingMode.Off;
        }
        return raiz;
    }

    // Un destornillador tumbado: mango rojo y vástago de acero, con el eje
    // un poco inclinado.
    GameObject HacerDestornillador()
    {
        GameObject raiz = new GameObject("Det_destornillador");
        raiz.transform.SetParent(raizCasa, false);
        // This evaluates to about 3.35°, which is added to the −90° that lays the axis horizontal.
        float inclinacion = Mathf.Asin(0.0584127f) * Mathf.Rad2Deg;
        Transform eje = new GameObject("Destornillador_eje").transform;
        eje.SetParent(raiz.transform, false);
        // The 12 mm lift equals the handle's largest profile radius, so the handle rests on the
        // bench.
        eje.localPosition = new Vector3(0f, 0.012f, 0f);
        eje.localRotation = Quaternion.Euler(0f, 0f, -90f + inclinacion);
        Vector2[] mango = { new Vector2(0f, -0.0475f), new Vector2(0.0102f, -0.0455f), new Vector2(0.012f, -0.0395f),
            new Vector2(0.01152f, 0.0275f), new Vector2(0.0084f, 0.0435f), new Vector2(0.0054f, 0.0475f),
            new Vector2(0f, 0.0475f) };
        PiezaTorno(eje, "Destornillador_mango", Vector3.zero, mango,
            MatColor("Destornillador_mango", new Color(0.48f, 0.12f, 0.08f), 0.7f, 0f), false);
        // The shank starts at 0.0455 on the axis, 2 mm inside the handle tip at 0.0475, so the two
        // pieces overlap with no gap.
        PiezaTorno(eje, "Destornillador_vastago", new Vector3(0f, 0.0455f, 0f),
            new[] { new Vector2(0.0028f, 0f), new Vector2(0.0028f, 0.102f), new Vector2(0.00168f, 0.109f),
                new Vector2(0f, 0.11f) },
            MatColor("Destornillador_acero", new Color(0.55f, 0.55f, 0.53f), 0.7f, 0.9f), false);
        foreach (Renderer r in raiz.GetComponentsInChildren<Renderer>())
        {
            r.lightProbeUsage = LightProbeUsage.Off;
            r.shadowCastingMode = ShadowCastingMode.Off;
        }
        return raiz;
    }

    // Pone en el tablero del banco lo que hace «hacer»: prueba los sitios (x y z del banco, giro sobre el
    // suyo) en orden y lo deja en el primero donde su caja no se sale del banco ni pisa ninguna de «otros»;
    // la caja del propio banco no cuenta. Lo puesto entra en «otros» y en lo ocupado; sin sitio, null.
    GameObject ColocarEnBanco(Transform banco, Bounds bb, List<Bounds> otros, string nombre,
                              System.Func<GameObject> hacer, (float x, float z, float giro)[] sitios)
    {
        // n numbers the attempts in the logs. porque keeps the last rejection reason for the final
        // message.
        int n = 0; string porque = "";
        foreach (var (x, z, giro) in sitios)
        {
            n++;
            // A fresh object is built for each attempt and removed with QuitarDetalle if the
            // attempt fails.
            var g = hacer();
            // El tablero queda a 0.88 en coordenadas del banco, y cada pieza se hace con su apoyo en el origen.
            g.transform.SetPositionAndRotation(banco.TransformPoint(new Vector3(x, 0.88f, z)),
                banco.rotation * Quaternion.Euler(0, giro, 0));
            // The test box is raised 4 mm and shrunk 12 mm on every axis, with a 5 mm floor. For
            // example, size (0.3, 0.2, 0.15) becomes (0.288, 0.188, 0.138).
            Bounds b = Caja(g);
            // Como en EstorbaCasa: 4 mm más arriba y 6 mm menos por cada lado, así lo que solo toca no cuenta.
            Bounds real = new Bounds(b.center + Vector3.up * 0.004f, Vector3.Max(b.size - Vector3.one * 0.012f, Vector3.one * 0.005f));
            // Containment uses the unshrunk box and checks only x and z, so any overhang past the
            // bench's edge fails. Height is not checked.
            if (b.min.x < bb.min.x || b.max.x > bb.max.x || b.min.z < bb.min.z || b.max.z > bb.max.z)
                porque = "se sale del banco";
            else if (otros.Any(o => o != bb && o.Intersects(real)))
                porque = "pisa algo ya puesto";
            else
            {
                // The full bounds, not the shrunk ones, are recorded. Bounds compare by value, so
                // an entry equal to the bench's own box is skipped in the overlap test above.
                otros.Add(b); casaOcupado.Add(b); casaSi++;
                Physics.SyncTransforms();
                Debug.Log("[Detalle13] " + nombre + " en " + g.transform.position.ToString("F3") + " (intento " + n + ")");
                return g;
            }
            Debug.Log("[Detalle13] " + nombre + " intento " + n + " NO: " + porque);
            QuitarDetalle(g);
        }
        // Reached only when every site fails; the message carries the last attempt's reason.
        Debug.Log("[Detalle13] " + nombre + ": SIN SITIO (" + porque + ")");
        return null;
    }
}
