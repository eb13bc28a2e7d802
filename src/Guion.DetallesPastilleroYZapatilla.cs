/*
 * Builds and places small props around the house, each one guarded so a failure in one does not
 * stop the others. Each detail function finds its host furniture with Buscar, builds a candidate
 * object with a Hacer method and hands it to PonerDetalle. PonerDetalle tries each candidate spot
 * in order, drops the object onto whatever is below and rejects spots that overlap. The shared
 * list casaOcupado holds the bounds already taken: a detail function temporarily removes its
 * host's own bounds before placing and restores them afterwards. MallaLoft and MallaRejilla
 * generate the procedural geometry, and FotoDetalle logs camera shots for each accepted prop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Each detail runs inside Q, so an exception in one is logged as a warning and the remaining
    /// details still run.
    /// </summary>
    void CasaDetalles()
    {
        void Q(string que, System.Action a)
        { try { a(); } catch (Exception e) { Debug.LogWarning("[Detalle13] " + que + ": " + e); } }
        Q("pastillero", DetPastillero);
        Q("zapatilla", DetZapatilla);
        Q("calendario", DetCalendario);
        Q("radio", DetRadio);
        Q("mecedora", DetMecedora);
        // Pushes the transforms just moved into the physics scene, so later raycasts and overlap
        // tests see the final positions.
        Physics.SyncTransforms();
    }

    /// <summary>
    /// Uses the invariant culture so the decimal separator is always a dot, with two decimals, e.g.
    /// (1.234, 0, -2.5) gives "1.23,0.00,-2.50".
    /// </summary>
    static string TextoVector(Vector3 v)
    {
        return v.x.ToString("F2", CultureInfo.InvariantCulture) + "," +
               v.y.ToString("F2", CultureInfo.InvariantCulture) + "," +
               v.z.ToString("F2", CultureInfo.InvariantCulture);
    }

    static void FotoDetalle(string n, Vector3 ojo, Vector3 mira, int linterna = 1)
    {
        // Logs one line: name, eye, target and linterna, separated by semicolons; the vectors use
        // commas internally, so the two separators never clash.
        Debug.Log("[FOTO] " + n + ";" + TextoVector(ojo) + ";" + TextoVector(mira) + ";" + linterna);
    }

    // Fuera del todo: se apaga y se destruye.
    static void QuitarDetalle(GameObject g)
    {
        // Destroy only takes effect at the end of the frame, so deactivating first stops the
        // discarded try from rendering or colliding with the tries that follow in the same frame.
        g.SetActive(false);
        UnityEngine.Object.Destroy(g);
    }

    // Loft de secciones, cerrado y, si se pide, con tapas.
    static Mesh MallaLoft(List<Vector3[]> an, bool tapas = true)
    {
        // Every section must have as many points as the first, in matching order, and there must
        // be at least two sections, both for the v coordinate and for the caps.
        int n = an[0].Length, m = an.Count;
        List<Vector3> v = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> t = new List<int>();
        // Picks the winding from the outward hint: if the face normal points against fuera, q and
        // r are swapped, so the rings may run clockwise or anticlockwise.
        void Tri(int p, int q, int r, Vector3 fuera)
        {
            Vector3 e1 = v[q] - v[p], e2 = v[r] - v[p];
            if (Vector3.Dot(Vector3.Cross(e1, e2), fuera) < 0) { t.AddRange(new[] { p, r, q }); }
            else t.AddRange(new[] { p, q, r });
        }
        // The centroid of each section, which is the average of its n points.
        Vector3[] c = an.Select(a => a.Aggregate(Vector3.zero, (q, x) => q + x) / n).ToArray();
        // Each ring gets n+1 vertices, the last repeating point 0 (i % n), so the seam has u = 1
        // instead of wrapping back to 0; e.g. n = 30 gives 31 vertices with u steps of 1/30.
        for (int j = 0; j < m; j++)
            for (int i = 0; i <= n; i++)
            {
                v.Add(an[j][i % n]);
                uv.Add(new Vector2((float)i / n, (float)j / (m - 1)));
            }
        for (int j = 0; j + 1 < m; j++)
            for (int i = 0; i < n; i++)
            {
                // a is column i on ring j and b is the same column on the next ring. Each quad is
                // split into two triangles whose outward hint is their centroid minus the midpoint
                // of the two ring centroids.
                int a = j * (n + 1) + i, b = a + n + 1;
                Vector3 mid = (c[j] + c[j + 1]) * .5f;
                Tri(a, b, a + 1, (v[a] + v[b] + v[a + 1]) / 3f - mid);
                Tri(a + 1, b, b + 1, (v[a + 1] + v[b] + v[b + 1]) / 3f - mid);
            }
        // The cap of the first ring faces away from ring 1, and the cap of the last ring faces
        // away from ring m-2. The caps get their own vertices, so RecalculateNormals leaves a hard
        // edge instead of blending them with the sides.
        if (tapas)
            foreach (var par in new[] { (0, 1), (m - 1, m - 2) })
            {
                int o = par.Item1, h = par.Item2;
                Vector3 dir = c[o] - c[h];
                int ci = v.Count; v.Add(c[o]); uv.Add(new Vector2(.5f, .5f));
                int ri = v.Count;
                for (int i = 0; i < n; i++)
                {
                    v.Add(an[o][i]);
                    // Places the cap UVs on a circle inscribed in the unit square; 6.2832
                    // approximates 2π.
                    uv.Add(new Vector2(.5f + .5f * Mathf.Cos(i * 6.2832f / n),
                                       .5f + .5f * Mathf.Sin(i * 6.2832f / n)));
                }
                // Fans the cap from its centre vertex ci across consecutive rim vertices, wrapping
                // the last one back to the first.
                for (int i = 0; i < n; i++) Tri(ci, ri + i, ri + (i + 1) % n, dir);
            }
        var mesh = new Mesh();
        mesh.SetVertices(v); mesh.SetUVs(0, uv); mesh.SetTriangles(t, 0);
        // Tangents are computed last because they need the normals and the UVs already set.
        mesh.RecalculateNormals(); mesh.RecalculateBounds(); mesh.RecalculateTangents();
        return mesh;
    }

    // Rejilla paramétrica superficie(u,v)->punto, triángulos girados hacia fuera.
    static Mesh MallaRejilla(int nu, int nv, Func<float, float, Vector3> f,
                           Func<Vector3, Vector3> fuera, Vector2 escUV)
    {
        // Builds a (nu+1) by (nv+1) vertex grid; f receives u and v in [0,1], and the UVs are
        // those values scaled by escUV. E.g. 16 by 14 gives 255 vertices and 448 triangles.
        var v = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
        // Unlike MallaLoft, the outward direction comes from calling fuera on each triangle's
        // centroid.
        void Tri(int a, int m, int n)
        {
            Vector3 e1 = v[m] - v[a], e2 = v[n] - v[a], c = (v[a] + v[m] + v[n]) / 3f;
            if (Vector3.Dot(Vector3.Cross(e1, e2), fuera(c)) < 0) { t.AddRange(new[] { a, n, m }); }
            else t.AddRange(new[] { a, m, n });
        }
        for (int j = 0; j <= nv; j++)
            for (int i = 0; i <= nu; i++)
            {
                float u = (float)i / nu, vv = (float)j / nv;
                v.Add(f(u, vv));
                uv.Add(new Vector2(u * escUV.x, vv * escUV.y));
            }
        for (int j = 0; j < nv; j++)
            for (int i = 0; i < nu; i++)
            {
                int a = j * (nu + 1) + i, b = a + nu + 1;
                Tri(a, b, a + 1); Tri(a + 1, b, b + 1);
            }
        var mesh = new Mesh();
        mesh.SetVertices(v); mesh.SetUVs(0, uv); mesh.SetTriangles(t, 0);
        mesh.RecalculateNormals(); mesh.RecalculateBounds(); mesh.RecalculateTangents();
        return mesh;
    }

    /// <summary>
    /// Creates a child that shares the given mesh and material; SetParent with false makes lp and
    /// lr local values.
    /// </summary>
    static GameObject PiezaMalla(Transform padre, string n, Mesh m, Material mat,
                             Vector3 lp, Quaternion? lr = null)
    {
        var g = new GameObject(n);
        g.transform.SetParent(padre, false);
        g.transform.localPosition = lp;
        g.transform.localRotation = lr ?? Quaternion.identity;
        g.AddComponent<MeshFilter>().sharedMesh = m;
        var r = g.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
        r.lightProbeUsage = LightProbeUsage.Off;
        return g;
    }

    // Ver por dentro también: el material, sin descartar caras traseras.
    static Material DobleCara(Material m) { m.SetFloat("_Cull", 0f); return m; }

    // Prueba los sitios en orden, apoya el objeto en lo que haya debajo y lo
    // deja en el primero donde no estorbe; si ninguno vale, no lo pone.
    GameObject PonerDetalle(string nombre, Func<GameObject> hacer,
                        IEnumerable<(Vector3 p, float yaw)> sitios, float desde,
                        bool mirarPaso, float minY = -3.4028235E+38f,
                        float margen = 0.006f, int max = 80)
    {
        // n counts tries up to max, and porque keeps the last rejection reason for the final log.
        int n = 0; string porque = "";
        foreach (var (p, yaw) in sitios)
        {
            if (++n > max) break;
            // Builds a fresh object for each try; every rejected one is removed with
            // QuitarDetalle.
            var g = hacer();
            g.transform.SetPositionAndRotation(p, Quaternion.Euler(0, yaw, 0));
            var b = Caja(g);
            // The bounds centre need not sit at the pivot, so the object is shifted in x and z to
            // centre its bounds on p. E.g. bounds 2 cm off in x are moved back by 2 cm.
            g.transform.position += new Vector3(p.x - b.center.x, 0, p.z - b.center.z);
            // Searches for support starting desde above p; on success y is the height the object
            // is set onto, otherwise por gives the reason.
            if (!ApoyoCasa(g, p.y + desde, out float y, out string por))
            {
                porque = por; QuitarDetalle(g); continue;
            }
            // minY defaults to the lowest float, so there is no lower limit unless a caller gives
            // one.
            if (y < minY) { porque = "apoyo demasiado bajo (" + y.ToString("F2") + ")"; QuitarDetalle(g); continue; }
            b = Caja(g);
            // Lifts the object so the bottom of its bounds sits 1 mm above the support.
            g.transform.position += Vector3.up * (y - b.min.y + 0.001f);
            // EstorbaCasa returns null when the spot is free, otherwise a reason text.
            var ocup = EstorbaCasa(g, margen, mirarPaso);
            if (ocup != null)
            {
                porque = ocup;
                // Only the first four rejections are logged, to keep the log short.
                if (n <= 4) Debug.Log("[Detalle13] " + nombre + " intento " + n + " NO: " + ocup);
                QuitarDetalle(g); continue;
            }
            // Records the accepted bounds so later details avoid them; casaSi counts the
            // placements.
            casaOcupado.Add(Caja(g));
            casaSi++;
            Physics.SyncTransforms();
            Debug.Log("[Detalle13] " + nombre + " en " + g.transform.position.ToString("F3") +
                      " (intento " + n + ")");
            return g;
        }
        Debug.Log("[Detalle13] " + nombre + ": SIN SITIO (" + porque + ")");
        return null;
    }

    // ---- 1. el pastillero, con una pastilla dentro ----
    void DetPastillero()
    {
        var mesa = Buscar("Mesita");
        if (!mesa) { Debug.Log("[Detalle13] pastillero: no hay mesita"); return; }
        var cm = Caja(mesa.gameObject);
        Vector3 mc = cm.center;
        // The smaller horizontal half-extent, so the radii below fit along both axes of the table.
        float rm = Mathf.Min(cm.extents.x, cm.extents.z);
        // Hacia dentro del cuarto: hacia el sillón si lo hay.
        var silla = Buscar("Sillon");
        // When there is no Sillon, the direction falls back to DirC(1, 0); y is zeroed so the
        // offsets stay on the tabletop plane.
        Vector3 dentro = silla ? (Caja(silla.gameObject).center - mc) : DirC(1, 0);
        dentro.y = 0; dentro.Normalize();

        // Lo alto que ocupa la propia mesita se aparta antes de medir y se
        // devuelve al acabar, se haya puesto o no el pastillero.
        var cerca = casaOcupado.Where(o => o.Intersects(new Bounds(
            new Vector3(mc.x, cm.max.y - 0.02f, mc.z), new Vector3(0.05f, 0.02f, 0.05f))) &&
            o.size.y > 0.3f).ToList();
        // cerca holds the occupied boxes that touch a 5 by 2 by 5 cm probe just under the centre
        // of the top and are over 30 cm tall.
        foreach (var o in cerca) casaOcupado.Remove(o);

        var sitios = new List<(Vector3, float)>();
        // Spots are tried from rb, 7 cm in from the rim, then 3, 6 and 10 cm further in, then 45%
        // of rm, each at 0, ±18, ±32 and ±48 degrees around dentro. That makes 35 spots; e.g. rm =
        // 0.25 gives radii 0.18, 0.15, 0.12, 0.08 and 0.1125.
        float rb = rm - 0.07f;
        foreach (float f in new[] { rb, rb - 0.03f, rb - 0.06f, rb - 0.1f, rm * 0.45f })
            foreach (float ang in new[] { 0f, 18f, -18f, 32f, -32f, 48f, -48f })
            {
                Vector3 d = Quaternion.Euler(0, ang, 0) * dentro;
                Vector3 p = mc + d * f;
                p.y = cm.max.y;
                // The yaw faces along d, plus 8 degrees.
                sitios.Add((p, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg + 8f));
            }
        // The support search starts 35 cm above the top, and any support lower than 35 cm above
        // the table's base, such as the floor, is rejected.
        var p1 = PonerDetalle("pastillero", HacerPastillero, sitios, 0.35f, false, cm.min.y + 0.35f);
        foreach (var o in cerca) casaOcupado.Add(o);
        if (!p1) return;
        Vector3 c = p1.transform.position;
        // The first shot looks from 62 cm into the room, 75 cm up and 15 cm to the side; the
        // close-up looks from 32 cm out and 30 cm up.
        FotoDetalle("det_pastillero", c + dentro * 0.62f + Vector3.up * 0.75f +
                Vector3.Cross(Vector3.up, dentro) * 0.15f, c);
        FotoDetalle("det_pastillero_cerca", c + dentro * 0.32f + Vector3.up * 0.3f, c);
    }

    // Pastillero de siete casillas; la del medio, abierta y con una pastilla.
    GameObject HacerPastillero()
    {
        var raiz = new GameObject("Det_pastillero").transform;
        raiz.SetParent(raizCasa, false);
        Material plast = MatColor("Pastillero_base", new Color(.8f, .79f, .74f), .55f, 0);
        Color[] cols =
        {
            new Color(.55f, .17f, .15f), new Color(.66f, .4f, .15f), new Color(.7f, .62f, .24f),
            new Color(.29f, .46f, .26f), new Color(.22f, .36f, .54f), new Color(.34f, .27f, .49f),
            new Color(.48f, .29f, .4f)
        };
        for (int d = 0; d < 7; d++)
        {
            // The cells are 2.6 cm apart: d = 0 sits at x = +7.8 cm, d = 3 at 0 and d = 6 at -7.8
            // cm.
            float x = (3 - d) * .026f;
            Material mat = MatColor("Pastillero_tapa" + d, cols[d], .6f, 0);
            // Closed cells are solid blocks, while the middle one is a floor plus four 1.4 mm
            // walls, so it is hollow and can hold the pill.
            if (d != 3)
                PiezaLocal(raiz, "Pastillero_casilla", new Vector3(x, .0095f, 0), new Vector3(.0248f, .019f, .03f), plast, .0025f);
            else
            {
                PiezaLocal(raiz, "Pastillero_fondo", new Vector3(x, .0007f, 0), new Vector3(.0248f, .0014f, .03f), plast, .0006f);
                foreach (int s in new[] { -1, 1 })
                    PiezaLocal(raiz, "Pastillero_pared", new Vector3(x + s * .0234f / 2, .0095f, 0), new Vector3(.0014f, .019f, .03f), plast, .0006f);
                foreach (int s in new[] { -1, 1 })
                    PiezaLocal(raiz, "Pastillero_pared", new Vector3(x, .0095f, s * .0286f / 2), new Vector3(.0248f, .019f, .0014f), plast, .0006f);
                PonerPastilla(raiz, new Vector3(x + .004f, .0014f, -.005f));
            }
            // The hinge pivot sits at the back edge (z = -1.5 cm) and at the top of the cells,
            // with the lid offset forward from it, so rotating the pivot swings the lid. The
            // middle lid is turned -106 degrees about x, past vertical.
            var br = new GameObject("Pastillero_bisagra").transform;
            br.SetParent(raiz, false);
            br.localPosition = new Vector3(x, .0202f, -.015f);
            PiezaLocal(br, "Pastillero_tapa", new Vector3(0, 0, .0158f), new Vector3(.0242f, .0024f, .0316f), mat, .001f);
            PiezaLocal(br, "Pastillero_pestana", new Vector3(0, -.0006f, .0334f), new Vector3(.0117f, .0018f, .0044f), mat, .0008f);
            if (d == 3) br.localRotation = Quaternion.Euler(-106, 0, 0);
        }
        PonerCapsula(raiz, new Vector3(-.014f, 0, .043f), 38f);
        PonerPastilla(raiz, new Vector3(.026f, 0, .031f));
        // Switches off shadows and light probes for every renderer in the box, including the pills
        // added by PonerPastilla and PonerCapsula.
        foreach (var rnd in raiz.GetComponentsInChildren<Renderer>())
        { rnd.shadowCastingMode = ShadowCastingMode.Off; rnd.lightProbeUsage = LightProbeUsage.Off; }
        return raiz.gameObject;
    }

    // Cápsula de dos mitades torneadas: crema y roja.
    static void PonerCapsula(Transform p, Vector3 lp, float yaw)
    {
        var g = new GameObject("Capsula").transform;
        g.SetParent(p, false);
        // The lift equals the widest cap radius, 0.0031 × 1.04 = 0.003224, so the capsule, laid
        // along x by the 90 degree z turn, rests on the surface.
        g.localPosition = lp + Vector3.up * .003224f;
        g.localRotation = Quaternion.Euler(0, yaw, 90);
        var perfil = new[]
        {
            new Vector2(0, -.0085f), new Vector2(.001705f, -.007973f), new Vector2(.002666f, -.00695f),
            new Vector2(.0031f, -.0054f), new Vector2(.0031f, .0012f)
        };
        // The second half is the profile reversed, mirrored in y and 4% wider. It spans -0.0012 to
        // 0.0085, so it overlaps the cream half, which reaches 0.0012, by 2.4 mm.
        var tapa = perfil.Reverse().Select(q => new Vector2(q.x * 1.04f, -q.y)).ToArray();
        PiezaTorno(g, "Capsula_a", Vector3.zero, perfil, MatColor("Capsula_crema", new Color(.86f, .83f, .74f), EXTRA_SUSTO, 0), false);
        PiezaTorno(g, "Capsula_b", Vector3.zero, tapa, MatColor("Capsula_roja", new Color(.5f, .13f, .1f), EXTRA_SUSTO, 0), false);
    }

    // Pastilla blanca torneada.
    static void PonerPastilla(Transform p, Vector3 lp)
    {
        // A disc 4.6 mm in radius and 3 mm tall, with rounded edges and a domed top.
        var perfil = new[]
        {
            new Vector2(0, 0), new Vector2(.0041f, 0), new Vector2(.0046f, .0007f),
            new Vector2(.0046f, .0018f), new Vector2(.0041f, .0026f), new Vector2(.002f, .0029f),
            new Vector2(0, .0030f)
        };
        PiezaTorno(p, "Pastilla", lp, perfil, MatColor("Pastilla_blanca", new Color(.9f, .89f, .85f), .35f, 0), true);
    }

    // ---- 2. la zapatilla bajo la cama ----
    void DetZapatilla()
    {
        var cama = Buscar("Cama");
        if (!cama) { Debug.Log("[Detalle13] zapatilla: no hay cama"); return; }
        var bb = Caja(cama.gameObject);
        var mesilla = Buscar("Mesilla");
        // side is +1 toward the Mesilla in x, or -1 when there is none; Mathf.Sign returns 1 for
        // zero.
        float side = mesilla ? Mathf.Sign(Caja(mesilla.gameObject).center.x - bb.center.x) : -1f;
        Vector3 dir = new Vector3(side, 0, 0);
        float x = bb.center.x + side * bb.extents.x;
        // Depths are measured from the min z end when there is no Mesilla or the Mesilla lies
        // below the bed centre in z, otherwise from the max z end.
        bool cabezaN = !mesilla || Caja(mesilla.gameObject).center.z < bb.center.z;
        // ybajo is the y of BC(3.4f, 7.7f, 0); it serves as the start height, lower limit and
        // clearance reference below.
        float ybajo = BC(3.4f, 7.7f, 0).y;
        // Se prueba metida de lado bajo la cama, junto al borde del lado de la mesilla.
        var sitios = new List<(Vector3, float)>();
        // Five inward offsets from the edge (positive t moves under the bed) times four depths
        // give 20 spots, with a yaw of 40 or 220 degrees.
        foreach (float t in new[] { .07f, .05f, .03f, 0f, -.03f })
            foreach (float depth in new[] { .85f, 1f, .72f, 1.15f })
                sitios.Add((new Vector3(x - side * t, ybajo, cabezaN ? bb.min.z + depth : bb.max.z - depth),
                            (side < 0 ? 0f : 180f) + 40f));
        // La propia cama se aparta de lo ocupado mientras se mide y se devuelve al acabar.
        var aCama = casaOcupado.Where(o => o.Intersects(new Bounds(bb.center, bb.size * EXTRA_SUSTO)) &&
            o.size.y > 0.3f && o.size.x > 0.8f && o.size.z > 0.8f).ToList();
        // aCama holds the occupied boxes that overlap the bed bounds scaled by EXTRA_SUSTO and
        // that are over 30 cm tall and over 80 cm in both x and z.
        foreach (var o in aCama) casaOcupado.Remove(o);
        var p1 = PonerDetalle("zapatilla", () => HacerZapatilla(), sitios, .15f, false, ybajo - .05f, .004f);
        foreach (var o in aCama) casaOcupado.Add(o);
        // After placement, a slipper whose top is more than 13 cm above ybajo is removed.
        if (p1 && Caja(p1).max.y > ybajo + .13f)
        {
            Debug.Log("[Detalle13] zapatilla demasiado alta para caber bajo la cama: fuera");
            QuitarDetalle(p1); p1 = null;
        }
        if (!p1) return;
        Vector3 c = p1.transform.position;
        FotoDetalle("det_zapatilla", c + dir * 1f + Vector3.up * 1.15f + new Vector3(0, 0, cabezaN ? .35f : -.35f), c, 1);
        FotoDetalle("det_zapatilla_cerca", c + dir * .55f + Vector3.up * .45f, c, 1);
    }

    // Pantufla tumbada de lado: suela, plantilla y empeine de paño de cuadros con ribete.
    GameObject HacerZapatilla()
    {
        // Perfiles a lo largo del pie, con s de -0.1375 (talón) a 0.1375 (punta). ry: el semiancho mayor de la
        // suela, 2.6 cm en el talón, 3.8 en medio y 4.2 en la punta; rz: el semiancho que de verdad tiene el
        // contorno en s, donde se apoya el empeine; sd: lo alto del empeine, 4.8 cm en la boca (s = -0.015) y
        // casi nada en la punta.
        static float ry(float s) { float t = s / .1375f; return .038f + .008f * t - .004f * t * t; }
        // ry narrowed by (1-t²)^0.35 down to zero at both ends. E.g. at t = 0.5, ry = 0.041 and
        // the factor is about 0.904, giving about 0.037.
        static float rz(float s) { float t = s / .1375f; return ry(s) * Mathf.Pow(Mathf.Max(0f, 1f - t * t), .35f); }
        // A quarter ellipse in s: 4.8 cm at s = -0.015 (u = 0) falling to 0 at s = 0.1375 (u = 1).
        static float sd(float s) { float u = (s + .015f) / .1525f; return .048f * Mathf.Sqrt(Mathf.Max(0f, 1f - u * u)); }
        // Thirty points in a plane at height y; s = cos(a)·0.1375 runs along the length, and the
        // 0.7 power on sin(a) widens the sides. escala scales x and z but not y.
        Vector3[] contorno(float y, float escala)
        {
            var q = new Vector3[30];
            for (int i = 0; i < 30; i++)
            {
                float a = i * Mathf.PI * 2 / 30, sn = Mathf.Sin(a), ca = Mathf.Cos(a);
                float s = ca * .275f / 2f;
                q[i] = new Vector3(Mathf.Sign(sn) * Mathf.Pow(Mathf.Abs(sn), .7f) * ry(s) * escala,
                                   y, s * escala);
            }
            return q;
        }
        var raiz = new GameObject("Det_zapatilla").transform;
        raiz.SetParent(raizCasa, false);
        var t = new GameObject("Zapatilla_de_lado").transform;
        t.SetParent(raiz, false);
        // Turns the slipper 84 degrees about z so it lies almost on its side.
        t.localRotation = Quaternion.Euler(0, 0, 84f);
        Material suela = MatColor("Zapatilla_suela", new Color(.13f, .1f, .08f), .2f, 0);
        Material reja = MatColor("Zapatilla_plantilla", new Color(.45f, .38f, .3f), .05f, 0);
        // new Material copies the house material, so the tiling and tint set below do not change
        // the shared original.
        Material tela = new Material(MatCasa("c_cuadros_rojo", false)) { name = "Zapatilla_cuadros" };
        tela.SetTextureScale("_BaseMap", new Vector2(.45f, .45f));
        tela.SetColor("_BaseColor", new Color(.92f, .86f, .82f));     // rosa claro
        DobleCara(tela);
        // The sole runs through rings at 0, 0.5 and 2.2 cm, the first shrunk to 95% to bevel the
        // bottom; the insole sits from 2.2 to 2.55 cm.
        PiezaMalla(t, "Zapatilla_suela", MallaLoft(new() { contorno(0, .95f), contorno(.005f, 1f), contorno(.022f, 1f) }), suela, Vector3.zero);
        PiezaMalla(t, "Zapatilla_plantilla", MallaLoft(new() { contorno(.022f, .965f), contorno(.0255f, .95f) }), reja, Vector3.zero);
        // u sweeps a half circle over the top from one side to the other, and w runs from the
        // mouth at s = -0.015 to just short of the toe. The outward hint points away from the
        // length axis at height 0.022.
        var paño = MallaRejilla(16, 14, (u, w) =>
        {
            float s = Mathf.Lerp(-.015f, .1354375f, w), a = u * Mathf.PI;
            return new Vector3(Mathf.Cos(a) * rz(s) * 1.015f, .024f + Mathf.Sin(a) * sd(s), s);
        }, p => new Vector3(p.x, p.y - .022f, 0), Vector2.one);
        PiezaMalla(t, "Zapatilla_empeine", paño, tela, Vector3.zero);
        // Eleven points along the arch of the mouth at s = -0.015, 2% wider than the upper, trace
        // the path for the trim.
        var proa = new List<Vector3>();
        for (int i = 0; i <= 10; i++)
        {
            float a = i * Mathf.PI / 10;
            proa.Add(new Vector3(Mathf.Cos(a) * rz(-.015f) * 1.02f, .024f + Mathf.Sin(a) * sd(-.015f), -.015f));
        }
        CableEn(t, "Zapatilla_ribete", .0055f, tela, proa.ToArray());
        foreach (var r in raiz.GetComponentsInChildren<Renderer>())
        { r.lightProbeUsage = LightProbeUsage.Off; r.shadowCastingMode = ShadowCastingMode.Off; }
        return raiz.gameObject;
    }

    // Primera superficie que cuenta en esa dirección; vale solo si es una pared
    // (normal casi horizontal).
    static bool HayPared(Vector3 o, Vector3 d, float L, out RaycastHit hit)
    {
        hit = default;
        // Casts on all layers and ignores triggers, then drops colliders rejected by ColNoCuenta
        // and sorts by distance, since RaycastAll returns hits in no set order.
        var hs = Physics.RaycastAll(o, d, L, ~0, QueryTriggerInteraction.Ignore)
                 .Where(h => !ColNoCuenta(h.collider)).OrderBy(h => h.distance).ToArray();
        // Only the nearest hit counts, and its normal must have |y| ≤ 0.2; e.g. a floor, with
        // normal y = 1, makes the method return false.
        if (hs.Length == 0 || Mathf.Abs(hs[0].normal.y) > .2f) return false;
        hit = hs[0];
        return true;
    }
}
