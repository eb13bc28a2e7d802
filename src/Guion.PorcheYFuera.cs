/*
 * Furnishes a house scene's porch, outside yard, cellar shelf and staircase railing with props and
 * lathe-turned wooden pieces. Wall spots are found by raycasting, and each candidate is tested
 * against physics overlaps and the shared bounds lists casaOcupado and casaProhibido. Each
 * accepted object adds its bounds to casaOcupado and bumps casaSi, or casaNo on a rejected
 * woodpile, so later placements avoid it. Physics.SyncTransforms follows each placement so that
 * the next raycasts see the moved objects. The silhouette and fill-light helpers at the end stand
 * apart and only touch the objects they are given.
 */
using System.Linq;
using UnityEngine;

public partial class Guion : MonoBehaviour
{
    // Perchero de pared con sus prendas colgadas, en el primer sitio libre más cerca de "cerca".
    Transform Perchero(System.Collections.Generic.List<SitioPared> sitios, Vector3 cerca, string[] prendas)
    {
        // Only the 20 spots nearest to cerca are tried, nearest first, and the first one that
        // passes every test is used.
        foreach (var st in sitios.OrderBy(s => (s.p - cerca).sqrMagnitude).Take(20).ToArray())
        {
            // The ray starts half a metre out from the wall and 1.72 m up, then travels 0.8 m back
            // toward the wall. It rejects misses, surfaces whose normal has a vertical part above
            // 0.15, colliders that ColNoCuenta discards, and walls facing more than about 26° away
            // from the spot's normal (dot below 0.9).
            if (!Physics.Raycast(st.p + st.n * .5f + Vector3.up * 1.72f, -st.n, out var h, .8f, -1, QueryTriggerInteraction.Ignore)
                || Mathf.Abs(h.normal.y) > .15f || ColNoCuenta(h.collider) || Vector3.Dot(h.normal, st.n) < .9f) continue;
            // The hit normal, flattened to horizontal, is the direction the rack faces out of the
            // wall.
            var mir = h.normal; mir.y = 0; mir.Normalize();
            var rot = Quaternion.LookRotation(mir, Vector3.up);
            // The clearance box is centred 0.15 m out from the wall and 0.52 m below the board,
            // where the clothes hang. Its half-extents make it 0.76 m wide, 1.16 m tall and 0.22 m
            // deep.
            var pos = h.point + mir * .15f + Vector3.down * .52f;
            var he = new Vector3(.38f, .58f, .11f);
            // Only active colliders block the spot.
            if (Physics.OverlapBox(pos, he, rot, -1, QueryTriggerInteraction.Ignore).Any(c => c.gameObject.activeInHierarchy)) continue;
            // This axis-aligned box is not rotated with the wall, so it is checked against the
            // occupied and forbidden bounds lists as it stands.
            var bz = new Bounds(pos, new Vector3(.7f, 1.1f, .3f));
            if (casaOcupado.Any(bz.Intersects) || casaProhibido.Any(bz.Intersects)) continue;
            var mad = MatDe("Marco_madera", new Color(.2f, .14f, .1f), .15f);
            // The root sits on the wall hit point, facing out, so local +Z points away from the
            // wall.
            var tr = new GameObject("Perchero").transform; tr.SetParent(raizCasa, true); tr.SetPositionAndRotation(h.point, rot);
            // tabla de madera con sus colgadores torneados
            PiezaLocal(tr, "Perchero_tabla", new Vector3(0, 0, .013f), new Vector3(.66f, .10f, .026f), mad, .009f);
            // Lathe profile for the pegs, 8.5 cm tall. It starts and ends at x = 0, so the outline
            // closes on the axis.
            var perfColg = new[] { new Vector2(0, 0), new Vector2(.012f, 0), new Vector2(.009f, .040f), new Vector2(.011f, .060f), new Vector2(.016f, .070f), new Vector2(.012f, .082f), new Vector2(0, .085f) };
            foreach (var x in new float[] { -.24f, 0, .24f })
            {
                var col = PiezaTorno(tr, "Perchero_colgador", new Vector3(x, 0, .024f), perfColg, mad, false);
                // A 72° turn about local X tips the peg's up axis toward local +Z. The peg then
                // points out of the wall and slightly upward.
                col.transform.localRotation = Quaternion.Euler(72, 0, 0);
            }
            for (int i = 0; i < prendas.Length; i++)
            {
                var o = ModeloCasa(prendas[i]);
                if (!o) continue;
                // A single garment hangs in the centre. Otherwise index 0 goes to x = -0.24 and
                // every later index goes to x = +0.24.
                var dx = prendas.Length == 1 ? 0 : (i == 0 ? -.24f : .24f);
                // Each garment hangs 7.2 cm out from the board, with a random yaw between -5° and
                // +5°.
                o.transform.SetPositionAndRotation(tr.TransformPoint(new Vector3(dx, -.004f, .072f)), rot * Quaternion.Euler(0, (float)(casaRnd.NextDouble() * 10 - 5), 0));
                o.transform.SetParent(tr, true);
            }
            foreach (var r in tr.GetComponentsInChildren<Renderer>()) r.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            // The rack's bounds join the occupied list and the transforms are synced, so the next
            // placements and raycasts see it.
            casaOcupado.Add(Caja(tr.gameObject)); casaSi++; Physics.SyncTransforms();
            // Removes the used spot from the caller's list by exact position, so the same spot is
            // not offered again.
            sitios.RemoveAll(s => s.p == st.p);
            Debug.Log($"[Casa] perchero con {prendas.Length} prendas en {h.point:F2}");
            return tr;
        }
        // Reached when none of the 20 nearest spots passes, and the caller gets null.
        Debug.Log("[Casa] perchero: SIN SITIO");
        return null;
    }

    // El porche llega pelado: se pone silla, banco, leña, regadera, macetas y cubo.
    void CasaPorche()
    {
        // One list of porch wall spots is shared by all the PonerJunto calls below.
        var sitios = JuntoPared(1.5f, -2.4f, 10.5f, 0f, -.02f, .25f, new[] { false, true, false, false });
        PonerJunto(sitios, "silla", 15, 1, false, BC(2.4f, 0, 0));
        var banco = PonerJunto(sitios, "banco", 0, 1, true, BC(8, 0, 0));
        // The gloves are placed only if the bench was placed, and they go on top of it.
        if (banco) EncimaCasa(banco, "guantes", 40, 1, null, Vector3.zero);
        // Leña contra la esquina del porche, al final de la derecha.
        var liso = sitios.OrderBy(x => (x.p - BC(10.2f, 0, -.02f)).sqrMagnitude).FirstOrDefault();
        // On an empty list FirstOrDefault gives a default spot with a zero normal, and this test
        // then skips the woodpile. Otherwise the pile starts 0.28 m out from the wall with 6 logs
        // in its bottom row.
        if (liso.n != Vector3.zero) PilaLena(liso.p + liso.n * .28f, liso.n, 6);
        PonerJunto(sitios, "regadera", 70, 1, false, BC(9, 0, 0));

        // The two dry pots use fixed positions rather than wall spots.
        foreach (var p in new[] { BC(3.72f, -1.75f, -.02f), BC(5.68f, -1.75f, -.02f) })
        {//macetas pequeñas secas
            MacetaSeca(p);
        }
        PonerJunto(sitios, "cubo_madera", 0, 1, false, BC(1.8f, 0, 0));
        PonerJunto(sitios, "maceta", 0, 1, false, BC(3.4f, 0, 0));
    }

    // El patio de fuera: bombonas, carretilla, tina, ramas y macetas contra las tapias.
    void CasaFuera()
    {
        // casaTolerancia stays at 0.04 after this method returns, so it also affects any placement
        // made later.
        casaTolerancia = .04f;
        // Three separate wall-spot lists, one per yard wall, each with its own direction toward
        // the wall.
        var sitios = JuntoParedFuera(12, .4f, 12, 8.6f, -1, 0);
        var s2 = JuntoParedFuera(.4f, 9f, 11.6f, 9f, 0, -1);
        var s3 = JuntoParedFuera(0, .4f, 0, 8.6f, 1, 0);

        PonerJunto(sitios, "bombona", 0, 1, true, BC(12, 2.4f, 0));
        PonerJunto(sitios, "bombona_chica", 30, 1, true, BC(12, 1.4f, 0));
        PonerJunto(sitios, "cubo_madera", 0, 1, false, BC(12, 5, 0));
        PonerJunto(sitios, "saco_cemento", 90, 1, false, BC(12, .6f, 0));

        PonerJunto(s2,"carretilla", 0, 1, true, BC(3,9,0));
        PonerJunto(s2,"tina", 0, 1, true, BC(9.5f, 9, 0));
        PonerJunto(s2,"neumatico", 0, 1, false, BC(7.6f, 9, 0), Quaternion.Euler(90, 0, 0));
        PonerJunto(s2,"barril", 0, 1, true, BC(11.3f, 9, 0));
        PonerJunto(s2,"regadera", 0, 1, false, BC(5.5f, 9, 0));

        PonerJunto(s3, "ramas", 90, 0.8f, false, BC(0, 1.2f, 0));
        PonerJunto(s3, "maceta_grande", 0, 1, false, BC(0, 7.6f, 0));
        PonerJunto(s3, "cubo_madera", 0, 1, false, BC(0, 6.4f, 0));
        {
            foreach (var rm in new float[]{ 11, 11.3f, 10.7f})
            {
                // Tries the three x positions in order and stops at the first one where PonerCasa
                // succeeds.
                if (PonerCasa("maceta_grande", BC(rm, -.45f, 0), 0, 1, null, .6f, false, null, .03f))break;
            }
        }

    }

    /// <summary>
    /// Walks the segment (x0,y0)–(x1,y1) in BC coordinates and casts toward the wall from each
    /// sample, where (dx, dy) points at the wall. Each sample that meets a tall, near-vertical
    /// surface facing back along the ray becomes a spot on the floor in front of that surface.
    /// </summary>
    System.Collections.Generic.List<SitioPared> JuntoParedFuera(float x0, float y0, float x1, float y1, float dx, float dy)
    {
        var r = new System.Collections.Generic.List<SitioPared>();
        var a0 = new Vector2(x0, y0);
        var a = new Vector2(x1, y1);
        float largo = Vector2.Distance(a0, a), M = .3f;
        // M serves as both the sample spacing and the end margin. For the 8.2 m segment from y 0.4
        // to 8.6, t runs 0.3, 0.6 … 7.8, which gives 26 samples.
        for (float t = M; t <= largo - M; t += M)
        {
            // Each sample is moved 0.9 m back against (dx, dy), so the ray starts clear of the
            // wall.
            var w = Vector2.Lerp(a0, a, t / largo) + new Vector2(-dx, -dy) * .9f;
            // Finds the ground with a 4 m downward ray from height 1.5. Samples with no ground are
            // skipped.
            if (!Physics.Raycast(BC(w.x, w.y, 1.5f), Vector3.down, out var h, 4, -1, QueryTriggerInteraction.Ignore))
            {
                continue;
            }
            var I = new Vector3(BC(w.x, w.y, 0).x, h.point.y + .1f, BC(w.x, w.y, 0).z);
            var dir = DirC(dx, dy);
            // RaycastAll returns hits in no set order, so they are filtered through ColNoCuenta
            // and then sorted by distance.
            var hit = Physics.RaycastAll(I, dir, 1.6f, -1, QueryTriggerInteraction.Ignore)
                .Where(h => !ColNoCuenta(h.collider)).OrderBy(h => h.distance).ToArray();
            if (hit.Length == 0 || Mathf.Abs(hit[0].normal.y) > .25f) continue;
            var nn = hit[0].normal; nn.y = 0; nn.Normalize();
            // The nearest surface must be near-vertical and face back along the ray within about
            // 37° (dot of at least 0.8).
            if (Vector3.Dot(nn, -dir) < .8f) continue;
            // Colliders under 0.25 m tall are not walls. Floor must also exist 0.6 m in front, and
            // the spot takes that floor's height.
            if (hit[0].collider.bounds.size.y >= .25f
                && Physics.Raycast(hit[0].point + nn * .6f + Vector3.up * 1f, Vector3.down, out var suelo, 3, -1, QueryTriggerInteraction.Ignore))
            {
                // Yaw comes from atan2(x, z) of the normal in degrees, so a normal of (-1,0,0)
                // gives -90°.
                r.Add(new SitioPared { p = new Vector3(hit[0].point.x, suelo.point.y, hit[0].point.z), n = nn, yaw = Mathf.Atan2(nn.x, nn.z) * Mathf.Rad2Deg });
            }

        }
        return r;
    }

    void LlenarEstante(GameObject es)
    {
        var b0 = Caja(es);
        // Takes the shelf's own box out of the occupied list while it is stocked, so the box does
        // not count against items resting on it. The box is put back at the end.
        casaOcupado.RemoveAll(o => o == b0);
        var (c, he, r) = CajaOrientada(es);
        var cosas = new[] { "lata_limpia", "spray", "aceite", "limpiador", "desatascador" };
        int n = 0;
        // Scans from 5 cm below the top to 5 cm above the bottom in 4 cm steps, at x = -0.15, 0
        // and 0.15 along the shelf's rotation. The 1e-4 slack keeps the last column despite float
        // drift.
        for (float h = c.y + he.y - .05f; h > c.y - he.y + .05f; h -= .04f)
            for (float x = -.15f; x <= .15f + 1e-4f; x += .15f)
            {
                var o = c + r * new Vector3(x, 0, 0);
                o.y = h;
                // A 5 cm downward ray must land on an upward-facing surface (normal.y of at least
                // 0.9) that belongs to the shelf.
                if (!Physics.Raycast(o, Vector3.down, out var hh, .05f, -1, QueryTriggerInteraction.Ignore) || hh.normal.y < .9f || !hh.collider.transform.IsChildOf(es.transform)) continue;
                // Needs 20 cm of free space above the board.
                if (Physics.Raycast(hh.point + Vector3.up * .01f, Vector3.up, .2f, -1, QueryTriggerInteraction.Ignore)) continue;
                // The item is picked from the count placed so far plus the height in decimetres.
                // For example, n = 2 and h = 1.23 give 2 + 12 = 14, and 14 % 5 = 4, which picks
                // desatascador.
                var cosa = cosas[Mathf.Abs(n + Mathf.RoundToInt(h * 10)) % cosas.Length];
                var g = ModeloExtra(cosa,null, raizCasa);
                if (!g) continue;
                foreach (var MR in g.GetComponentsInChildren<MeshRenderer>())
                {
                    var ms = MR.sharedMaterials;
                    // Every material slot is replaced by the single MatCasa material for that
                    // item.
                    for (int k = 0; k < ms.Length; k++) ms[k] = MatCasa(cosa, false);
                    MR.sharedMaterials = ms;
                    MR.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                }
                g.transform.position = hh.point;
                g.transform.rotation = Quaternion.Euler(0, casaRnd.Next(360), 0);
                var ba = Caja(g);
                // After the random yaw, the item is moved so its bounds sit centred over the hit
                // point, with the bottom 1 mm above the board.
                g.transform.position += new Vector3(hh.point.x - ba.center.x, hh.point.y - ba.min.y + .001f, hh.point.z - ba.center.z);
                // Destroy waits until the end of the frame, so the item is deactivated first to
                // keep it out of the following raycasts.
                if (EstorbaCasa(g, .008f, false) != null) { g.SetActive(false); Object.Destroy(g); continue; }
                casaOcupado.Add(Caja(g));
                n++; Physics.SyncTransforms();
            }
        casaOcupado.Add(b0);
        Debug.Log($"[Casa] estante del sótano con {n} botes");
    }

    // La baranda de escalera es un montón de barrotes de madera suelta: se rehacen como
    // objetos torneados en la posición/rotación de cada original.
    void CasaBarrotes() {
        // Does nothing when no object has that name.
        var esc = GameObject.Find("Escalera_nueva");
        if (!esc) return;
        var madImp = MatDe("Marco_madera", new Color(.2f, .14f, .1f), .15f);
        // The profile is 0.78 m tall, and each baluster is later scaled to the height of the one
        // it replaces.
        var perfB = new[] { new Vector2(0, 0f), new Vector2(.0105f, 0f), new Vector2(.0105f, .06f), new Vector2(.007f, .075f), new Vector2(.0075f, .200f), new Vector2(.0115f, .300f), new Vector2(.0125f, .360f), new Vector2(.009f, .440f), new Vector2(.0065f, .520f), new Vector2(.007f, .660f), new Vector2(.0105f, .700f), new Vector2(.0105f, .78f), new Vector2(0, .78f) };
        int nb = 0;
        foreach (var b in esc.GetComponentsInChildren<Transform>(true).Where(x => x.name == "Balaustre").ToArray())
        {
            var bb = Caja(b.gameObject);
            // Pieces under 0.5 m tall are left as they are.
            if (bb.size.y < .5f) continue;
            var g = PiezaTorno(esc.transform, "Balaustre_torneado", Vector3.zero, perfB, madImp, false);
            g.transform.position = new Vector3(bb.center.x, bb.min.y, bb.center.z);
            // Stretches the piece to the original height and makes it 1.9 times thicker. An
            // original 0.95 m tall gives a y scale of 0.95 / 0.78 ≈ 1.22.
            g.transform.localScale = new Vector3(1.9f, bb.size.y / .78f, 1.9f);
            // The original is hidden, not destroyed.
            b.gameObject.SetActive(false);
            nb++;
        }
        var perfP = new[] { new Vector2(0, 0f), new Vector2(.050f, 0f), new Vector2(.05f, .025f), new Vector2(.034f, .040f), new Vector2(.030f, .070f), new Vector2(.042f, .085f), new Vector2(.042f, .1f), new Vector2(.018f, .115f), new Vector2(.032f, .14f), new Vector2(.036f, .165f), new Vector2(.028f, .19f), new Vector2(0, .20f) };
        int np = 0;
        foreach (var p in esc.GetComponentsInChildren<Transform>(true).Where(x => x.name == "Poste_baranda").ToArray())
        {
            var bb = Caja(p.gameObject);
            // The post body is 1 m tall, centred 0.5 m above the original's base, with a ring at
            // 0.78 m. The turned cap sits at 1.0 m, on top of the post.
            Pieza(esc.transform, "Poste_nuevo", new Vector3(bb.center.x, bb.min.y + .5f, bb.center.z), new Vector3(.095f, 1, .095f), madImp, .012f, p.rotation);
            Pieza(esc.transform, "Poste_anillo", new Vector3(bb.center.x, bb.min.y + .78f, bb.center.z), new Vector3(.108f, .030f, .108f), madImp, .008f, p.rotation);
            var r = PiezaTorno(esc.transform, "Poste_remate", Vector3.zero, perfP, madImp, false);
            r.transform.position = new Vector3(bb.center.x, bb.min.y + 1.0f, bb.center.z);
            p.gameObject.SetActive(false);
            np++;
        }
        Debug.Log($"[Casa] escalera: {nb} barrotes torneados, {np} postes");
    }

    // Maceta con tierra y tallos secos
    void MacetaSeca(Vector3 p)
    {
        // Places the pot at a random yaw, and stops if it could not be placed.
        var m = PonerCasa("maceta", p, (float)casaRnd.NextDouble() * 360, 1, null, .5f, false, null, .03f);
        if (!m) return;
        var b = Caja(m);
        var mt = MatColor("Tierra_maceta", new Color(.13f, .1f, .08f), .05f);
        var mtalloseco = MatColor("Tallo_seco", new Color(.33f, .27f, .17f), .1f);
        // The soil profile widths scale with the pot's half-width, so the soil fits pots of any
        // size.
        var perfTierra = new[] { new Vector2(0, .012f), new Vector2(b.extents.x * .62f, .006f), new Vector2(b.extents.x * .8f, 0), new Vector2(0, 0) };
        var t = PiezaTorno(m.transform, "Maceta_tierra", Vector3.zero, perfTierra, mt, false);
        // The soil sits 3.5 cm below the pot's top edge.
        t.transform.position = new Vector3(b.center.x, b.max.y - .035f, b.center.z);
        for (int i = 0; i < 4; i++)
        {
            // The four stalks step 1.7 rad apart around the pot, each with up to 1 rad of random
            // jitter.
            float a = i * 1.7f + (float)casaRnd.NextDouble();
            var r0 = t.transform.position + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * .03f + Vector3.up * .008f;
            // Each stalk starts 3 cm from the centre, rises 16 to 28 cm and leans 7 cm outward.
            // The middle point is pushed 3 cm sideways to bend it, and all points are given in the
            // pot's local space.
            var r2 = r0 + new Vector3(Mathf.Cos(a) * .07f, .16f + (float)casaRnd.NextDouble() * .12f, Mathf.Sin(a) * .07f);
            var r1 = Vector3.Lerp(r0, r2, .6f) + new Vector3(Mathf.Cos(a + 1) * .03f, 0, Mathf.Sin(a + 1) * .03f);
            CableEn(m.transform, "Tallo_seco", .0025f, mtalloseco, new[] { m.transform.InverseTransformPoint(r0), m.transform.InverseTransformPoint(r1), m.transform.InverseTransformPoint(r2) });
        }
        foreach (var rd in m.GetComponentsInChildren<Renderer>()) rd.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    // La pila de leña se hace con el tronco de muestra que ya hay en la escena.
    void PilaLena(Vector3 p, Vector3 fuera, int base_)
    {
        // Uses the first object named Tronco_lena, including inactive ones.
        var tr = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(t => t.name == "Tronco_lena");
        if (!tr) { Debug.Log("[Casa] leña NO: no hay tronco de muestra"); return; }
        // The direction along the wall, at right angles to fuera.
        var c = Vector3.Cross(Vector3.up, fuera);
        var raiz = new GameObject("Pila_lena").transform; raiz.SetParent(raizCasa, true);
        var bc = Caja(tr.gameObject);
        float ext = Mathf.Min(bc.size.y, Mathf.Min(bc.size.x, bc.size.z));
        // The scale makes the log's smallest size 13 cm, so a smallest size of 0.26 gives e = 0.5.
        // The 0.02 floor stops tiny samples from being blown up.
        float e = .13f / Mathf.Max(.02f, ext);
        if (!Physics.Raycast(p + Vector3.up * .5f, Vector3.down, out var gh, 1.5f, -1, QueryTriggerInteraction.Ignore)) return;
        float h0 = gh.point.y;
        float grosor = .13f;
        // Row k holds base_ - k logs, with base_ - 2 rows in all. With base_ = 6 that makes rows
        // of 6, 5, 4 and 3, or 18 logs.
        for (int k = 0; k < base_ - 2; k++)
            for (int i = 0; i < base_ - k; i++)
            {
                var g = Object.Instantiate(tr.gameObject, raiz, true);
                g.name = "Lena_pila";
                g.SetActive(true);
                // The copies lose their colliders and scripts, and collision is added later for
                // the whole pile.
                foreach (var x in g.GetComponentsInChildren<Collider>(true)) Object.Destroy(x);
                foreach (var mb in g.GetComponentsInChildren<MonoBehaviour>(true)) Object.Destroy(mb);
                g.transform.localScale = tr.lossyScale * e;
                g.transform.rotation = Quaternion.LookRotation(c, Vector3.up) * Quaternion.Euler((float)casaRnd.NextDouble() * 360, (float)(casaRnd.NextDouble() * 8 - 4), 0);
                // After a random roll, the copy is turned so its local right axis points along
                // fuera.
                g.transform.rotation = Quaternion.FromToRotation(g.transform.right, fuera) * g.transform.rotation;
                var b2 = Caja(g);
                // Offsets are centred along the wall with a 2% gap. In a row of 6 they run from
                // -2.5 to 2.5 times 0.1326 m.
                float y = (i - (base_ - k - 1) / 2f) * grosor * 1.02f;
                var o = p + c * y;
                // Rows rise by 0.86 of a log's thickness, so each row settles into the gaps of the
                // one below.
                g.transform.position += new Vector3(o.x - b2.center.x, h0 + k * grosor * .86f - b2.min.y, o.z - b2.center.z);
            }
        Physics.SyncTransforms();
        // The whole pile is checked once. A pile that gets in the way is discarded and counted in
        // casaNo.
        var pb = EstorbaCasa(raiz.gameObject, .02f, true);
        if (pb != null) { Debug.Log("[Casa] leña NO: " + pb); raiz.gameObject.SetActive(false); Object.Destroy(raiz.gameObject); casaNo++; return; }
        ColisionCasa(raiz.gameObject);
        casaOcupado.Add(Caja(raiz.gameObject));
        casaSi++; Physics.SyncTransforms();
        Debug.Log($"[Casa] pila de leña en {p:F2}");
    }

    // Pinta el objeto de negro mate para verlo en silueta, o le quita la pintura.
    static void SiluetaNegra(GameObject g, bool on) {
        if (!g) return;
        var pb = new MaterialPropertyBlock();
        foreach (var rd in g.GetComponentsInChildren<Renderer>(true))
        {
            // Turning the silhouette off clears every property block override on the renderer, not
            // just the ones set here.
            if (!on) rd.SetPropertyBlock(null);
            else
            {
                // Reads the existing block first, so other overrides survive.
                rd.GetPropertyBlock(pb);
                // Both _BaseColor and _Color are set, which covers shaders that use either
                // property name.
                pb.SetColor("_BaseColor", new Color(.035f, .035f, .04f));
                pb.SetColor("_Color", new Color(.035f, .035f, .04f));
                pb.SetFloat("_Smoothness", 0);
                rd.SetPropertyBlock(pb);
            }
        }
    }

    // Luz puntual de remate, sin sombras; se apunta en basura para quitarla luego.
    Light LuzRemate(System.Collections.Generic.List<Object> basura, Vector3 p, Color c, float i, float alcance)
    {
        var g = new GameObject("Luz_remate");
        var L = g.AddComponent<Light>();
        L.type = LightType.Point;
        L.shadows = LightShadows.None;
        L.renderMode = LightRenderMode.ForcePixel;
        L.color = c;
        L.intensity = i;
        L.range = alcance;
        L.transform.position = p;
        // The light's GameObject goes into basura, which lets the caller destroy it later.
        basura.Add(g);
        return L;
    }
}
