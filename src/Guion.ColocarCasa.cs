/*
 * Furnishes a scene with props loaded from Resources. CasaLlena first collects collider-less
 * renderers inside a fixed box into floor (casaSuelos) and occupied (casaOcupado) bounds, marks
 * interactables, named objects and walkway strips as forbidden (casaProhibido), then runs each
 * room routine inside a logging try wrapper. Each placement goes through PonerCasa: ModeloCasa
 * builds the instance with cached URP Lit materials from MatCasa, ApoyoCasa finds a level support
 * height by raycasting, EstorbaCasa rejects overlaps, and success adds the object's bounds to
 * casaOcupado. JuntoPared finds wall spots for PonerJunto, and EncimaCasa stacks items on a base.
 * A rejected instance is destroyed and its reason is kept in casaUltimo.
 */
using UnityEngine;
using System;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Both inputs are negated and mapped to x/z, then rotated by cabCasa when it is set. For
    /// example, (0,-1) becomes local (0,0,1), which is cabCasa's forward.
    /// </summary>
    private Vector3 DirC(float x, float y) => cabCasa ? cabCasa.TransformDirection(new Vector3(-x, 0, -y)).normalized : new Vector3(-x, 0, -y).normalized;
    /// <summary>
    /// The heading comes from Atan2(x, z), so a direction along +Z gives 0 degrees and one along +X
    /// gives 90.
    /// </summary>
    private float YawC(float x, float y) { Vector3 d = DirC(x, y); return Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg; }

    // Malla y material PBR de URP. Un material por textura, compartido
    // entre todas las instancias que la usan.
    private GameObject ModeloCasa(string nombre)
    {
        GameObject prefab = Resources.Load<GameObject>("Extras/c_" + nombre);
        if (!prefab) { Debug.LogWarning("[Casa] falta Resources/Extras/c_" + nombre); return null; }
        // The wrapper root is parented without keeping world space, and the mesh goes under it.
        // Later moves, scaling and bounds therefore act on the root.
        GameObject raiz = new GameObject("Casa_" + nombre);
        raiz.transform.SetParent(raizCasa, false);
        Instantiate(prefab, raiz.transform, false).name = "c_" + nombre + "_malla";
        // Prefab colliders are removed so the new object does not block its own placement rays.
        // Colliders come back only through ColisionCasa.
        foreach (Collider cj in raiz.GetComponentsInChildren<Collider>(true)) Destroy(cj);
        // t is the texture of the first texCasa entry whose prefix starts nombre. It is null when
        // no entry matches, and then each material slot gets its own texture name.
        string t = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Select(
            System.Linq.Enumerable.Where(texCasa, t => nombre.StartsWith(t.Item1)), t => t.Item2));
        foreach (MeshRenderer mr in raiz.GetComponentsInChildren<MeshRenderer>(true))
        {
            Material[] lst = mr.sharedMaterials;
            for (int i = 0; i < lst.Length; i++)
            {
                // Slot 0 uses "c_"+nombre, and slot i uses the suffix "_m"+i. For nombre "mesa",
                // slot 2 gives "c_mesa_m2".
                string c = t ?? "c_" + nombre + (i == 0 ? "" : "_m" + i);
                // A missing texture only produces a warning, and the material is still built
                // without a base map.
                if (!Resources.Load<Texture2D>("Extras/" + c + "_color"))
                    Debug.LogWarning("[Casa] falta la textura " + c);
                lst[i] = MatCasa(c, c == "c_escoba_m1");
            }
            // The edited array is assigned back because the sharedMaterials getter returns a copy.
            mr.sharedMaterials = lst;
        }
        return raiz;
    }
    private static Material MatCasa(string tex, bool recorte)
    {
        // A cached entry is reused only while the material still exists. A destroyed one fails
        // Unity's bool check and is rebuilt.
        if (matsCasa.TryGetValue(tex, out Material m) && m) return m;
        // The static table is read only once. Lines must be name;metallic;smoothness, and other
        // field counts are skipped. A malformed number throws out of MatCasa.
        if (casaMetal == null)
        {
            casaMetal = new System.Collections.Generic.Dictionary<string, Vector2>();
            TextAsset ta = Resources.Load<TextAsset>("Extras/c_mat");
            if (ta) foreach (string l in ta.text.Split('\n'))
            {
                string[] p = l.Trim().Split(';');
                if (p.Length == 3) casaMetal[p[0]] = new Vector2(
                    float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture),
                    float.Parse(p[2], System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Casa_" + tex };
        Texture2D c0 = Resources.Load<Texture2D>("Extras/" + tex + "_color");
        Texture2D n0 = Resources.Load<Texture2D>("Extras/" + tex + "_normal");
        if (c0) { m.SetTexture("_BaseMap", c0); m.mainTexture = c0; }
        // URP samples the normal map only with this keyword enabled.
        if (n0) { m.SetTexture("_BumpMap", n0); m.EnableKeyword("_NORMALMAP"); }
        // metalicidad y brillo de la tabla c_mat; el brillo se calma
        // y queda un valor genérico si no hay fila.
        Vector2 mat = casaMetal.TryGetValue(tex, out Vector2 v) ? v : new Vector2(0f, 0.25f);
        m.SetFloat("_Metallic", Mathf.Clamp01(mat.x));
        // Table smoothness is scaled by 0.8 and clamped. 0.5 becomes 0.4, 1.0 becomes 0.8 and is
        // capped at 0.7, and the default 0.25 becomes 0.2.
        m.SetFloat("_Smoothness", Mathf.Clamp(mat.y * 0.8f, 0.05f, 0.7f));
        if (recorte)
        {
            // Cutout mode clips alpha below 0.45 and turns culling off so both faces draw. It also
            // sets the queue to 2450, the alpha-test range.
            m.SetFloat("_AlphaClip", 1); m.SetFloat("_Cutoff", 0.45f);
            m.EnableKeyword("_ALPHATEST_ON"); m.SetFloat("_Cull", 0); m.renderQueue = 2450;
            m.SetOverrideTag("RenderType", "TransparentCutout");
        }
        // The cache is keyed by texture name, so every instance using that texture shares this
        // material.
        matsCasa[tex] = m; return m;
    }
    // Caja orientada de todas las mallas del objeto, con su giro y su escala.
    private static (Vector3 centro, Vector3 ext, Quaternion rot) CajaOrientada(GameObject g)
    {
        // Per-renderer CajaEn boxes are merged relative to t. The merged centre goes to world
        // space through TransformPoint, and the extents are scaled by lossyScale. Inactive
        // renderers are not included.
        Transform t = g.transform; bool primero = false; Bounds rel = new Bounds();
        foreach (MeshRenderer mr in g.GetComponentsInChildren<MeshRenderer>())
        {
            Bounds r = CajaEn(t, mr);
            if (!primero) { rel = r; primero = true; } else rel.Encapsulate(r);
        }
        // With no renderers, the result is a 0.1-unit box at the root's pivot.
        if (!primero) rel = new Bounds(Vector3.zero, Vector3.one * 0.1f);
        return (t.TransformPoint(rel.center), Vector3.Scale(rel.extents, t.lossyScale), t.rotation);
    }

    /// <summary>
    /// Returns null when the spot is clear; otherwise it returns a readable reason, which callers
    /// store through QuitarCasa.
    /// </summary>
    private string EstorbaCasa(GameObject g, float margen = 0.012f, bool mirarProhibido = true)
    {
        var c = CajaOrientada(g);
        // Shrinking by the margin lets neighbours touch without counting as a hit. An extent of
        // 0.2 becomes 0.188, and no extent drops below 0.003.
        Vector3 ext = Vector3.Max(c.ext - Vector3.one * margen, Vector3.one * 0.003f);
        // The box is lifted 4 mm so the surface the object rests on is not reported. Colliders
        // under g and those ColNoCuenta accepts are ignored.
        foreach (Collider h in Physics.OverlapBox(c.centro + Vector3.up * 0.004f, ext, c.rot, -1, QueryTriggerInteraction.Ignore))
            if (!h.transform.IsChildOf(g.transform) && !ColNoCuenta(h)) return "choca con " + h.name;
        // The second test covers objects without colliders. It uses the axis-aligned box, shrunk
        // by the margin on every side, against recorded occupied and forbidden boxes.
        Bounds caja = Caja(g);
        Bounds real = new Bounds(caja.center + Vector3.up * 0.004f,
            Vector3.Max(caja.size - Vector3.one * margen * 2, Vector3.one * 0.005f));
        foreach (Bounds o in casaOcupado) if (o.Intersects(real)) return "pisa algo sin colisión (" + o.center.ToString("F2") + ")";
        if (mirarProhibido) foreach (Bounds b in casaProhibido) if (b.Intersects(real)) return "en el paso o junto a algo de una tarea (" + b.center.ToString("F2") + ")";
        return null;
    }

    // Apoyo bajo el centro y cuatro puntos de la caja orientada: sin suelo,
    // inclinado o desigual más allá de la tolerancia no vale.
    private bool ApoyoCasa(GameObject g, float desde, out float y, out string porque)
    {
        var c = CajaOrientada(g); y = 0; porque = null;
        float arriba = float.MaxValue, abajo = float.MinValue;
        // It samples five points: the centre, plus the four corners at 70% of the extents, turned
        // with the object.
        Vector3[] puntos = {
            c.centro, c.centro + c.rot * new Vector3(-c.ext.x * 0.7f, 0, -c.ext.z * 0.7f),
            c.centro + c.rot * new Vector3(c.ext.x * 0.7f, 0, -c.ext.z * 0.7f),
            c.centro + c.rot * new Vector3(-c.ext.x * 0.7f, 0, c.ext.z * 0.7f),
            c.centro + c.rot * new Vector3(c.ext.x * 0.7f, 0, c.ext.z * 0.7f) };
        foreach (Vector3 p in puntos)
        {
            // Rays start at height desde and go 3.5 m down. Hits are sorted by distance, so
            // golpes[0] is the highest surface below the start.
            var golpes = System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.OrderBy(
                    System.Linq.Enumerable.Where(Physics.RaycastAll(new Vector3(p.x, desde, p.z), Vector3.down, 3.5f, -1, QueryTriggerInteraction.Ignore),
                        x => !ColNoCuenta(x.collider)), x => x.distance));
            if (golpes.Length == 0) { porque = "sin suelo debajo"; return false; }
            RaycastHit hit = golpes[0];
            // A loose tolerance (above 0.02) accepts normals down to 0.88 in y, about 28 degrees
            // of slope. A strict one accepts only 0.94, about 20 degrees.
            if (hit.normal.y < (casaTolerancia > 0.02f ? 0.88f : 0.94f)) { porque = "apoyo inclinado (" + hit.collider.name + ")"; return false; }
            float y0 = hit.point.y;
            // A collider-less floor slab raises the height when the point lies inside it and its
            // top is between 5 mm below and 8 cm above the hit.
            foreach (Bounds b in casaSuelos)
                if (p.x > b.min.x && p.x < b.max.x && p.z > b.min.z && p.z < b.max.z && b.max.y > y0 - 0.005f && b.max.y < y0 + 0.08f) y0 = Mathf.Max(y0, b.max.y);
            // arriba ends as the lowest sampled height and abajo as the highest.
            arriba = Mathf.Min(arriba, y0); abajo = Mathf.Max(abajo, y0);
        }
        // Heights of 0.80 and 0.83 give a spread of 0.03. That spread is rejected when
        // casaTolerancia is 0.02.
        if (abajo - arriba > casaTolerancia) { porque = "apoyo desigual " + (abajo - arriba).ToString("F3") + " m (quedaría colgando)"; return false; }
        // A loose tolerance rests the object at the midpoint. A strict one uses the highest point
        // so nothing sinks into it.
        y = casaTolerancia > 0.02f ? (arriba + abajo) * 0.5f : abajo;
        return true;
    }
    private GameObject QuitarCasa(GameObject g, string n, string porque)
    {
        casaUltimo = porque;
        if (CasaDetalleLog) Debug.Log("[Casa] " + n + " NO (" + porque + ") en " + g.transform.position.ToString("F2"));
        // The object is deactivated at once because Destroy only takes effect at the end of the
        // frame. Returning null lets callers return this result directly.
        g.SetActive(false); Destroy(g); casaNo++; return null;
    }

    // Collider de malla si todas las mallas se pueden leer; si no, una caja
    // que encoge al 94% en x/z.
    private void ColisionCasa(GameObject g, bool malla = true)
    {
        MeshFilter[] mfs = g.GetComponentsInChildren<MeshFilter>();
        // A MeshCollider goes on every filter only when all their meshes are readable. Otherwise
        // one box covers the whole object.
        if (malla && mfs.Length > 0 && System.Linq.Enumerable.All(mfs, m => m.sharedMesh && m.sharedMesh.isReadable))
        { foreach (MeshFilter m in mfs) m.gameObject.AddComponent<MeshCollider>().sharedMesh = m.sharedMesh; return; }
        var t = g.transform; bool primero = false; Bounds rel = new Bounds();
        foreach (MeshRenderer mr in g.GetComponentsInChildren<MeshRenderer>())
        {
            Bounds r = CajaEn(t, mr);
            if (!primero) { rel = r; primero = true; } else rel.Encapsulate(r);
        }
        var bc = g.AddComponent<BoxCollider>(); bc.center = rel.center;
        // The fallback box keeps full height but is 94% wide in x/z. For example, 1.0×0.5×0.6
        // becomes 0.94×0.5×0.564.
        bc.size = new Vector3(rel.size.x * 0.94f, rel.size.y, rel.size.z * 0.94f);
    }

    /// <summary>
    /// These colliders are ignored by every placement ray and overlap test: triggers, names with
    /// that prefix, and anything under a Jugador.
    /// </summary>
    private static bool ColNoCuenta(Collider c) => c.isTrigger || c.name.StartsWith("Mancha_haz") || c.GetComponentInParent<Jugador>();
    private GameObject PonerCasa(string nombre, Vector3 p, float yaw, float esc = 1f, Quaternion? tumbar = null,
        float desde = 0.6f, bool choca = false, Vector3? pared = null, float hueco = 0.03f, bool mirarPaso = true)
    {
        GameObject g = ModeloCasa(nombre);
        if (!g) return null;
        // The optional tumbar rotation is applied first, then the yaw around world Y.
        g.transform.SetPositionAndRotation(p, Quaternion.Euler(0, yaw, 0) * (tumbar ?? Quaternion.identity));
        g.transform.localScale = Vector3.one * esc;
        if (pared != null)
        {
            var o0 = CajaOrientada(g);
            Vector3 n = pared.Value;
            // prof is the half-depth of the turned box along the wall normal. An unrotated object
            // with ext.x 0.3 against normal +X is pushed out 0.3 plus hueco.
            float prof = Mathf.Abs(Vector3.Dot(o0.rot * Vector3.right, n)) * o0.ext.x
                + Mathf.Abs(Vector3.Dot(o0.rot * Vector3.up, n)) * o0.ext.y
                + Mathf.Abs(Vector3.Dot(o0.rot * Vector3.forward, n)) * o0.ext.z;
            p += n * (prof + hueco);
        }
        Bounds s = Caja(g);
        // This recentres horizontally so the bounds centre, not the pivot, sits over p.
        g.transform.position += new Vector3(p.x - s.center.x, 0, p.z - s.center.z);
        float apoyo; string porque;
        // Support rays start desde above the target height.
        if (!ApoyoCasa(g, p.y + desde, out apoyo, out porque)) return QuitarCasa(g, nombre, porque);
        s = Caja(g);
        // The object drops until its lowest point sits 1.5 mm above the support.
        g.transform.position += Vector3.up * (apoyo - s.min.y + 0.0015f);
        string choqueCai = EstorbaCasa(g, 0.012f, mirarPaso);
        if (choqueCai != null) return QuitarCasa(g, nombre, choqueCai);
        foreach (Renderer r in g.GetComponentsInChildren<Renderer>())
        {
            r.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            // Light probes are turned off for every renderer. Objects whose bounds diagonal is
            // under 0.35 m also stop casting shadows.
            if (Caja(g).size.magnitude < 0.35f) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        if (choca) ColisionCasa(g);
        // The recorded bounds make later placements avoid this object. The Physics.SyncTransforms
        // call lets the next queries see its new pose and any collider.
        casaOcupado.Add(Caja(g)); casaSi++;
        Physics.SyncTransforms();
        Debug.Log("[Casa] " + nombre + " en " + g.transform.position.ToString("F2"));
        return g;
    }
    // Lo que descansa encima de otro: la base recibe collider si no lo tiene,
    // su caja deja de contar como ocupada mientras se coloca y no se mira el paso.
    private GameObject EncimaCasa(GameObject base_, string nombre, float yaw, float esc = 1f, Quaternion? tumbar = null, Vector3? desplaz = null)
    {
        if (!base_) return null;
        // A base without colliders gets a box collider so the support rays land on its top.
        if (!base_.GetComponentInChildren<Collider>()) { ColisionCasa(base_, false); Physics.SyncTransforms(); }
        Bounds b = Caja(base_);
        Vector3 donde = new Vector3(b.center.x, b.max.y, b.center.z) + (desplaz ?? Vector3.zero);
        // The base's own box is removed so the new item is not rejected for overlapping it. Only
        // one copy is added back afterwards.
        int mias = casaOcupado.RemoveAll(o => o == b);
        // Rays start 0.25 above the base top, and walkway checks are skipped.
        var colocada = PonerCasa(nombre, donde, yaw, esc, tumbar, desde: 0.25f, mirarPaso: false);
        if (!colocada) Debug.Log("[Casa] " + nombre + " encima de " + base_.name + " NO (" + casaUltimo + ")");
        if (mias > 0) casaOcupado.Add(b);
        return colocada;
    }

    // Sitios junto a las paredes: rayos desde dentro del rectángulo en las
    // cuatro direcciones; solo valen paredes altas vistas de frente.
    private System.Collections.Generic.List<SitioPared> JuntoPared(float x0, float y0, float x1, float y1, float z,
        float paso = 0.25f, bool[] lados = null, float altoRayo = 0.3f)
    {
        var res = new System.Collections.Generic.List<SitioPared>();
        int li = -1;
        // The directions are tested in this order, and lados uses the same indices to switch each
        // one off.
        foreach (Vector2 dir in new[] { new Vector2(0,-1), new Vector2(0,1), new Vector2(-1,0), new Vector2(1,0) })
        {
            li++;
            if (lados != null && !lados[li]) continue;
            bool porX = dir.x == 0;
            float a = porX ? x0 : y0, b = porX ? x1 : y1;
            // Samples run along the edge with a 0.25 inset at both ends. Each ray starts 0.8
            // inside the rectangle on the side being probed.
            for (float s = a + 0.25f; s <= b - 0.25f; s += paso)
            {
                float px = porX ? s : (dir.x < 0 ? x0 + 0.8f : x1 - 0.8f);
                float pz = porX ? (dir.y < 0 ? y0 + 0.8f : y1 - 0.8f) : s;
                Vector3 parte = BC(px, pz, z + altoRayo); Vector3 va = DirC(dir.x, dir.y);
                var hs = System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.OrderBy(
                        System.Linq.Enumerable.Where(Physics.RaycastAll(parte, va, 1.6f, -1, QueryTriggerInteraction.Ignore),
                            h => !ColNoCuenta(h.collider)), h => h.distance));
                // A spot is rejected when it has no hit or the hit is closer than 0.3. It is also
                // rejected when the surface is near-horizontal, when it is more than about 32
                // degrees off facing the ray, or when the collider is under 1.5 m tall.
                if (hs.Length == 0) continue;
                RaycastHit h = hs[0];
                if (Mathf.Abs(h.normal.y) > 0.2f || h.distance < 0.3f) continue;  // suelo o techo
                Vector3 nrm = h.normal; nrm.y = 0; nrm.Normalize();
                if (Vector3.Dot(nrm, -va) < 0.85f) continue;  // pared sin mirar de frente
                if (h.collider.bounds.size.y < 1.5f) continue;
                // yaw comes from the flattened normal, so the placed object faces out of the wall.
                res.Add(new SitioPared { p = new Vector3(h.point.x, BC(px, pz, z).y, h.point.z), n = nrm,
                    yaw = Mathf.Atan2(nrm.x, nrm.z) * Mathf.Rad2Deg });
            }
        }
        return res;
    }

    // Reparto entre los sitios junto a pared: al azar o, cerca de un punto,
    // los que queden a menos de un radio, el más cercano primero. Devuelve
    // el objeto o null si no tiene sitio.
    private GameObject PonerJunto(System.Collections.Generic.List<SitioPared> sitios, string nombre,
        float giroExtra = 0f, float esc = 1f, bool choca = false, Vector3? cerca = null,
        Quaternion? tumbar = null, float hueco = 0.03f, float radioMax = 99f)
    {
        // With no cerca, random sort keys shuffle the sites. With cerca, sites are sorted by
        // distance and limited to radioMax.
        System.Collections.Generic.IEnumerable<SitioPared> orden = cerca == null
            ? System.Linq.Enumerable.OrderBy(sitios, s => casaRnd.Next())
            : System.Linq.Enumerable.Where(System.Linq.Enumerable.OrderBy(sitios, s => (s.p - cerca.Value).sqrMagnitude),
                s => (s.p - cerca.Value).magnitude < radioMax);
        int prob = 0;
        foreach (SitioPared s in System.Linq.Enumerable.ToArray(orden))
        {
            // At most 40 spots are tried, and each try adds ±5 degrees of random yaw.
            if (++prob > 40) break;
            var g = PonerCasa(nombre, s.p, s.yaw + giroExtra + (float)(casaRnd.NextDouble() * 10 - 5),
                esc, tumbar, EXTRA_SUSTO, choca, s.n, hueco);
            if (g)
            {
                // quita los sitios que el objeto ya tapa
                Bounds bg = Caja(g);
                // This edits the caller's list, so later calls on the same list skip spots within
                // the object's larger horizontal half-extent plus 0.25.
                sitios.RemoveAll(x => Vector3.Distance(new Vector3(x.p.x, bg.center.y, x.p.z), bg.center)
                    < Mathf.Max(bg.extents.x, bg.extents.z) + 0.25f);
                return g;
            }
        }
        Debug.Log("[Casa] " + nombre + ": SIN SITIO (" + casaUltimo + ")");
        return null;
    }

    // Cajas de anchura 2*medio cada 30 cm a lo largo de un paso: ahí no se pone nada.
    private void PasoCasa(float x0, float y0, float x1, float y1, float z = 0f, float medio = 0.42f)
    {
        Vector3 a = BC(x0, y0, z), b = BC(x1, y1, z);
        // Boxes are spaced at most 0.3 apart, so a length of 1.0 gives n=4 and five boxes. A
        // zero-length path still gets two boxes.
        int n = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / 0.3f));
        for (int i = 0; i <= n; i++)
            casaProhibido.Add(new Bounds(Vector3.Lerp(a, b, (float)i / n) + Vector3.up * 0.9f,
                new Vector3(medio * 2, 1.8f, medio * 2)));
    }

    private void CasaLlena()
    {
        // Un fallo en una sola sala no tumba todo el Remate13.
        void P(string que, Action s) { try { s(); } catch (Exception e) { Debug.LogWarning("[Casa] " + que + ": " + e); } }
        if (!CasaLlenaActiva) return;
        GameObject cab = GameObject.Find("Cabana"); if (!cab) return;
        cabCasa = cab.transform;
        raizCasa = new GameObject("Casa_llena_1811").transform; raizCasa.SetParent(raizRemate, false);
        // The sync makes the bounds and raycasts below see current transforms.
        Physics.SyncTransforms();

        // Lo que ya está dibujado sin collider dentro del recinto: lo plano y
        // extenso cuenta como suelo; lo demás, salvo lo fino, como ocupado.
        string[] fina = { "Telarana", "Halo", "Rayo", "Polvo", "Lluvia", "Luz", "Brillo",
            "Niebla", "Sombra", "Cristal", "cristal", "Huella", "Charco", "Gota" };
        var recinto = new Bounds(BC(6.0f, 3.5f, 0), new Vector3(30, 14, 28));
        var estorbos = UnityEngine.Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < estorbos.Length; i++)
        {
            MeshRenderer mr = estorbos[i];
            if (!mr.enabled) continue;
            // Renderers with colliders are already seen by rays and overlap boxes, and the player
            // is ignored.
            if (mr.GetComponent<Collider>() || mr.GetComponentInParent<Jugador>()) continue;
            Bounds bd = mr.bounds;
            if (!recinto.Contains(bd.center)) continue;
            // un suelo muy extenso es el plano de lo que uno anda, no un mueble
            if (bd.size.y < 0.08f && (bd.size.x > 3.2f || bd.size.z > 3.2f)) { casaSuelos.Add(bd); continue; }
            // Anything over 3.2 in any dimension or thinner than 1.2 cm is skipped.
            if (bd.size.x > 3.2f || bd.size.z > 3.2f || bd.size.y > 3.2f || bd.size.y < 0.012f) continue;
            if (System.Linq.Enumerable.Any(fina, n => mr.name.Contains(n))) continue;
            // lo bajo y ancho sin collider también se pisa: suelo
            if (bd.size.y < 0.08f && Mathf.Max(bd.size.x, bd.size.z) > 0.4f) casaSuelos.Add(bd);
            else casaOcupado.Add(bd);
        }

        // Lo que estorba: las tareas y un anillo alrededor
        foreach (Interactuable it in UnityEngine.Object.FindObjectsByType<Interactuable>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            Bounds c = Caja(it.gameObject);
            if (c.size.x > 3.5f || c.size.z > 3.5f) continue;
            // Expand grows the total size, so a 1.0-wide door gains 1.25 on each side. Other
            // interactables gain 0.4 on each side horizontally and 0.2 vertically.
            if (it is Puerta p) { float d = Mathf.Max(c.size.x, c.size.z) + 0.25f; c.Expand(new Vector3(d * 2, 0.3f, d * 2)); }
            else c.Expand(new Vector3(0.8f, 0.4f, 0.8f));
            casaProhibido.Add(c);
        }
        string[] SOLOMANO = { "Trampilla_atico", "Escalera_atico", "Generador", "Chimenea", "Morillos", "Cubo_basura", "Leñera", "Lenera", "Toconcito", "Tocon" };
        foreach (string n in SOLOMANO)
        {
            Transform t = Buscar(n); if (!t) continue;
            Bounds c = Caja(t.gameObject);
            // Named objects with a bounds diagonal of 6 or more are skipped. The rest gain 0.6 on
            // each side horizontally.
            if (c.size.magnitude >= 6f) continue;
            c.Expand(new Vector3(1.2f, 0.4f, 1.2f));
            casaProhibido.Add(c);
        }

        // El paso, de puerta a puerta
        PasoCasa(4.7f, -3.2f, 4.7f, 1.5f);    // recibidor, pasillo, cocina
        PasoCasa(4.7f, 1.5f, 6.4f, 1.75f);    // pasillo al fondo (salón, despensa y dormitorio)
        PasoCasa(4.7f, 1.5f, 6.4f, 4.75f);
        PasoCasa(4.85f, 4.5f, 4.85f, 6.8f);   // pasillo, camino a los aseos y al baño
        PasoCasa(1.6f, 3, 4.7f, 2);           // recibidor, salón al dormitorio del viejito
        PasoCasa(6.4f, 1.75f, 8.4f, 0.95f);
        PasoCasa(6.4f, 1.75f, 9.05f, 2.6f);   // pasillo, corredor de los aseos
        PasoCasa(9.05f, 2.6f, 9.05f, 4.4f);   // corredor, el paso del lado del baño
        PasoCasa(6.2f, 4.75f, 8.6f, 5.2f);
        PasoCasa(8.6f, 5.2f, 11.7f, 6.5f);
        PasoCasa(7.85f, 0.9f, 7.85f, 2.6f, 0, EXTRA_SUSTO);
        PasoCasa(10.95f, 3, 9.6f, 4.9f, -2.6f, 0.5f);
        PasoCasa(9.6f, 4.9f, 8, 6.3f, -2.6f, 0.5f);
        PasoCasa(9.6f, 4.9f, 9, 7, -2.6f, 0.45f);
        PasoCasa(4.7f, -3.2f, 3, -4.6f, -0.25f, 0.5f);
        PasoCasa(12.5f, 6.5f, 14.5f, 6.5f, 0, EXTRA_SUSTO);
        var ppa = Buscar("Trampilla_atico");
        // The area around this object is blocked by an extra 1.7 on each side horizontally.
        if (ppa) { Bounds c = Caja(ppa.gameObject); c.Expand(new Vector3(3.4f, 2, 3.4f)); casaProhibido.Add(c); }

        // Rooms run in this order, so later ones avoid the bounds recorded by earlier ones.
        P("salón", CasaSalon);
        P("dormitorio", CasaDormitorio);
        P("cocina", CasaCocina);
        P("pasillo", CasaPasillo);
        P("sótano", CasaSotano);
        P("ático", CasaAtico);
        P("escalera", CasaBarrotes);
        P("porche", CasaPorche);
        P("fuera", CasaFuera);
        P("detalles (Remate13)", CasaDetalles);
        Physics.SyncTransforms();
        Debug.Log("[Casa] casa llena: " + casaSi + " puestos, " + casaNo + " descartados");
    }
}
