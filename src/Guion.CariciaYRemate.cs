/*
 * Dresses the scene at runtime: it gives subtitles and action labels a font built in code, swaps
 * can models for a generated cylinder with two lathed lids, adds a trigger for petting the dog,
 * builds a flashlight cookie with additive beam quads and dust, and runs a batch of finishing
 * steps. The font asset is cached in letraSub and reused by later calls. The finishing batch wraps
 * each step so that a thrown exception is logged and the next step still runs. The static helpers
 * at the end measure renderers in another transform's space, create frames and lay cables for
 * those steps.
 */
using System.Linq;
using UnityEngine;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Builds the font asset only while letraSub is empty. If the resource or the asset cannot be
    /// made, it returns before touching any text, so every label keeps its current font.
    /// </summary>
    void LetraSubtitulos()
    {
        if (!letraSub)
        {
            Font f = Resources.Load<Font>("Fuentes/IBMPlexMono-Regular");
            if (!f) return;
            letraSub = TMPro.TMP_FontAsset.CreateFontAsset(f);
            if (!letraSub) return;
            letraSub.name = "IBMPlexMono (dinámica)";
        }
        if (Narrador.I && Narrador.I.subtitulo)
        {
            Narrador.I.subtitulo.font = letraSub; // comparte el atlas con textoAccion
            // Each call multiplies again, so two calls leave 0.92 × 0.92 ≈ 0.846 of the starting
            // size.
            Narrador.I.subtitulo.fontSize *= 0.92f; // esta letra engorda; una pizca menos de tamaño lo arregla
        }
        // Inactive interactions are included, so labels switched on later also get the font.
        foreach (var ic in Object.FindObjectsByType<Interaccion>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (ic.textoAccion) ic.textoAccion.font = letraSub;
    }

    void MejorarBote()
    {
        MejorarBote("bote_cafe", "Arte/etiqueta_cafe", "Lata_cafe");
    }

    /// <summary>
    /// Replaces the visible meshes of each top-level object whose name contains modelo. It does
    /// nothing if the label texture fails to load.
    /// </summary>
    void MejorarBote(string modelo, string tex, string nomLata)
    {
        var etiq = Resources.Load<Texture2D>(tex);
        if (!etiq) return;
        Material matLata = null, matTapa = null;
        Mesh mCuerpo = null, mTapa = null;
        bool retornado = false;
        // Keeping only transforms whose parent does not also match stops a model and its nested
        // parts from being rebuilt twice.
        foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Where(t => t.name.Contains(modelo) && (!t.parent || !t.parent.name.Contains(modelo))).ToArray())
        {
            // Pieces named nomLata or Lata_tapa are excluded, so on a second pass the generated
            // pieces are skipped, and an object that has only those left is passed over.
            var piezas = t.GetComponentsInChildren<MeshFilter>(true)
                .Where(f => f.GetComponent<MeshRenderer>() && f.name != nomLata && f.name != "Lata_tapa").ToArray();
            if (piezas.Length == 0) continue;
            bool estabaActivo = t.gameObject.activeSelf;
            // The flag makes the first renderer seed the bounds; encapsulating into a default
            // Bounds would drag the box out to the world origin.
            Bounds b = new Bounds(); bool primero = false;
            foreach (var filtro in piezas)
            {
                var rend = filtro.GetComponent<MeshRenderer>();
                if (!primero) { b = rend.bounds; primero = true; }
                else b.Encapsulate(rend.bounds);
            }
            // The radius is half the narrower horizontal extent, so bounds of 0.08 × 0.12 × 0.09
            // give r = 0.04 and h = 0.12.
            float r = Mathf.Min(b.size.x, b.size.z) * 0.5f, h = b.size.y;
            // Objects smaller than 1 cm in radius or 2 cm in height are left untouched.
            if (r < 0.01f || h < 0.020f) continue;
            // Meshes and materials are created on the first object that qualifies and are shared
            // by every later one.
            if (!mCuerpo)
            {
                var v = new System.Collections.Generic.List<Vector3>();
                var u = new System.Collections.Generic.List<Vector2>();
                var tr = new System.Collections.Generic.List<int>();
                const int n = 32;
                // The 33 columns repeat the seam at i = n, so u runs 0 to 1 around the tube
                // without wrapping, on a unit radius and unit height that the transform scales
                // later.
                for (int i = 0; i <= n; i++)
                {
                    float a = i * Mathf.PI * 2 / n;
                    Vector3 dir = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                    v.Add(dir); u.Add(new Vector2((float)i / n, 0));
                    v.Add(dir + Vector3.up); u.Add(new Vector2((float)i / n, 1));
                }
                // Two triangles per column quad give 32 × 6 = 192 indices.
                for (int i = 0; i < n; i++)
                {
                    int a = i * 2;
                    tr.AddRange(new int[] { a, a + 1, a + 2, a + 2, a + 1, a + 3 });
                }
                retornado = true;
                mCuerpo = new Mesh { name = nomLata };
                mCuerpo.SetVertices(v); mCuerpo.SetUVs(0, u); mCuerpo.SetTriangles(tr, 0);
                mCuerpo.RecalculateNormals(); mCuerpo.RecalculateBounds();
                // Tapón con arandela cóncava.
                mTapa = TornoDuro(new Vector2[] { new Vector2(0f, -0.004f), new Vector2(1f, -0.004f), new Vector2(1.03f, 0f), new Vector2(1.03f, 0.05f), new Vector2(0.96f, 0.05f), new Vector2(0.94f, 0.02f), new Vector2(0f, 0.02f) }, 32);
                matLata = MatColor(nomLata, Color.white, 0.42f, 0.1f);
                matLata.SetTexture("_BaseMap", etiq); matLata.mainTexture = etiq;
                // A cull value of 0 makes the open tube draw both faces.
                if (retornado) matLata.SetFloat("_Cull", 0);
                matTapa = MatColor("Lata_tapa", new Color(0.62f, 0.62f, 0.6f), 0.62f, 0.85f);
            }
            foreach (var f in piezas)
            {
                // The old pieces are removed at once rather than at the end of the frame, so the
                // replacements never share the hierarchy with them.
                DestroyImmediate(f.GetComponent<MeshRenderer>()); DestroyImmediate(f);
            }
            var s = t.lossyScale;
            // The inverse of the world scale cancels the parent's scale, so the new pieces match r
            // and h in world units. For example, a lossyScale of 0.01 gives 100, and r = 0.04
            // becomes a local 4. The 1e-4 floor avoids dividing by zero.
            var inv = new Vector3(1f / Mathf.Max(1e-4f, Mathf.Abs(s.x)), 1f / Mathf.Max(1e-4f, Mathf.Abs(s.y)), 1f / Mathf.Max(1e-4f, Mathf.Abs(s.z)));
            var go = new GameObject(nomLata);
            go.transform.SetParent(t, false);
            // The body mesh spans y from 0 to 1, so placing the pivot at the bottom centre makes
            // the can rise from the old base.
            go.transform.position = new Vector3(b.center.x, b.min.y, b.center.z);
            go.transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
            // The body stops at 95% of the height, where the top lid is placed.
            go.transform.localScale = Vector3.Scale(inv, new Vector3(r, h * 0.95f, r));
            go.AddComponent<MeshFilter>().sharedMesh = mCuerpo;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = matLata; mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            // Two lids are made: an upright one at 0.95h and one flipped 180° about X at the base.
            foreach (var (y, cabezaAbajo) in new (float, bool)[] { (h * 0.95f, false), (0f, true) })
            {
                var topN = new GameObject("Lata_tapa");
                topN.transform.SetParent(t, false);
                topN.transform.position = new Vector3(b.center.x, b.min.y + y, b.center.z);
                topN.transform.rotation = cabezaAbajo ? Quaternion.Euler(180, 0, 0) : Quaternion.identity;
                topN.transform.localScale = Vector3.Scale(inv, new Vector3(r, h, r));
                topN.AddComponent<MeshFilter>().sharedMesh = mTapa;
                var tapaR = topN.AddComponent<MeshRenderer>();
                tapaR.sharedMaterial = matTapa; tapaR.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            }
            t.gameObject.SetActive(estabaActivo);
        }
    }

    /// <summary>
    /// The trigger takes its position from the dog's bounds at setup time and is not parented to
    /// the dog. Each side has a floor, so a dog 1.0 wide gets 0.8, and a very small one still gets
    /// 0.5 × 0.45 × 0.5.
    /// </summary>
    void MontarCaricia()
    {
        if (!dukeVivo) return;
        Bounds b = Caja(dukeVivo.gameObject);
        var go = new GameObject("Duke_caricia");
        go.transform.position = b.center;
        var col = go.AddComponent<BoxCollider>();
        col.isTrigger = true;
        col.size = new Vector3(Mathf.Max(0.5f, b.size.x * 0.8f), Mathf.Max(0.45f, b.size.y), Mathf.Max(0.5f, b.size.z * 0.8f));
        var c = go.AddComponent<DukeCaricia>();
        c.id = ""; c.accionES = "Acariciar a Duke"; c.accionEN = "Pet Duke"; c.activo = true; c.guion = this;
    }

    public void AcariciarDuke()
    {
        Duke("perro_gemido", 0.45f);
        Logros.Marca("duke", 1, 7, "duke");
    }

    /// <summary>
    /// Makes a round alpha falloff with mipmaps. d is 0 at the centre and 1 at the middle of each
    /// edge, and the alpha is (1 − d)^dureza, so d = 0.5 with dureza 2 gives 0.25, and the corners
    /// (d &gt; 1) are fully clear.
    /// </summary>
    static Texture2D Mancha(int n, float dureza)
    {
        var t = new Texture2D(n, n, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, name = "Mancha" };
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                float d = new Vector2((x + 0.5f) / n - 0.5f, (y + 0.5f) / n - 0.5f).magnitude * 2;
                float a = Mathf.Pow(Mathf.Clamp01(1 - d), dureza);
                t.SetPixel(x, y, new Color(1, 1, 1, a));
            }
        t.Apply();
        return t;
    }

    /// <summary>
    /// Blends SrcAlpha with One, so the colour is added to what is behind it, scaled by alpha,
    /// without writing depth, with both faces drawn.
    /// </summary>
    public static Material MatAditivo(Texture tex, Color c)
    {
        var sh = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        // Falls back to Sprites/Default when the URP particle shader is not found.
        var m = new Material(sh ? sh : Shader.Find("Sprites/Default")) { name = "Luz_aditiva" };
        m.SetFloat("_Surface", 1f);
        m.SetFloat("_Blend", 0f);
        m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
        m.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.One);
        m.SetFloat("_ZWrite", 0);
        m.SetFloat("_Cull", 0);
        m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        // 3100 draws after the standard transparent queue (3000).
        m.renderQueue = 3100;
        m.SetColor("_BaseColor", c);
        if (tex) { m.SetTexture("_BaseMap", tex); m.mainTexture = tex; }
        return m;
    }

    void MontarLuzCine()
    {
        var luz = LuzLinterna();
        if (!luz) return;
        var galleta = new Texture2D(256, 256, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, name = "Galleta_linterna" };
        for (int y = 0; y < 256; y++)
            for (int x = 0; x < 256; x++)
            {
                // q spans −1 to 1 across the texture, so r = 1 touches the edge midpoints.
                var q = new Vector2((x + 0.5f) / 256 - 0.5f, (y + 0.5f) / 256 - 0.5f) * 2;
                float r = q.magnitude, p = Mathf.Atan2(q.y, q.x);
                float nucleo = Mathf.Exp(-r * r * 9f);
                // A flat disk at 0.62 fades between r = 0.55 and about 0.98. The sin(7p) term
                // makes the outer rim wobble in seven lobes.
                float viva = Mathf.SmoothStep(1, 0, Mathf.InverseLerp(0.55f, 0.98f + 0.03f * Mathf.Sin(p * 7), r)) * 0.62f;
                float halo = Mathf.Exp(-Mathf.Pow((r - 0.62f) / 0.05f, 2)) * 0.16f // borde
                    + Mathf.Exp(-Mathf.Pow((r - 0.36f) / 0.035f, 2)) * 0.08f; // hilo de luz que muere dentro
                float grano = (Mathf.PerlinNoise(x * 0.09f, y * 0.09f) - 0.5f) * 0.1f * viva;
                // At the centre the core adds 0.45 to the disk's 0.62, and the clamp caps the sum
                // of 1.07 at 1.
                float v = Mathf.Clamp01(viva + nucleo * 0.45f + halo + grano);
                galleta.SetPixel(x, y, new Color(v, v, v, v));
            }
        galleta.Apply();
        luz.cookie = galleta;

        // Haz marcado por paquetes de luz en aditivo desde cerca del morro: una
        // mancha sola deja de parecer un foco en cuanto las paredes se acercan.
        var todo = new GameObject("Haz_linterna");
        todo.transform.SetParent(luz.transform, false);
        todo.transform.localPosition = Vector3.zero;
        todo.transform.localRotation = Quaternion.identity;
        // This is the beam radius one metre out, scaled by 0.7. A 60° spot gives tan 30° × 0.7 ≈
        // 0.40.
        float radio1m = Mathf.Tan(luz.spotAngle * 0.5f * Mathf.Deg2Rad) * 0.7f;
        // The colour's alpha starts at 0, so under SrcAlpha blending the quads add nothing until
        // that alpha is raised. The material is handed to HazLinterna below.
        var adD = MatAditivo(Mancha(64, 2.4f), new Color(1, 0.93f, 0.8f, 0));
        var paquetes = new System.Collections.Generic.List<Transform>();
        for (int i = 0; i < 12; i++)
        {
            // The exponent bunches the quads near the light: i = 0 sits at 0.7 m and i = 11 at 8.5
            // m.
            float dist = Mathf.Lerp(0.7f, 8.5f, Mathf.Pow(i / 11f, 1.35f));
            var p = GameObject.CreatePrimitive(PrimitiveType.Quad);
            p.name = "Mancha_haz";
            Destroy(p.GetComponent<Collider>());
            p.transform.SetParent(todo.transform, false);
            p.transform.localPosition = new Vector3(0, 0, dist);
            // The far quad grows by an extra 1.9×. With the 0.40 radius, 8.5 × 0.40 × 2.2 × 1.9 ≈
            // 14.2 units, and no quad is smaller than 0.35.
            p.transform.localScale = Vector3.one * Mathf.Max(0.35f, dist * radio1m * 2.2f) * (1f + 0.9f * i / 11f);
            var mr = p.GetComponent<MeshRenderer>();
            mr.sharedMaterial = adD;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            paquetes.Add(p.transform);
        }

        // Polvo suelto dentro del haz.
        var po = new GameObject("Polvo_haz");
        po.transform.SetParent(luz.transform, false);
        var ps = po.AddComponent<ParticleSystem>();
        // The system is stopped, cleared and set not to play on awake, so it emits nothing until
        // something plays it.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = ps.main;
        main.loop = true;
        main.startLifetime = new ParticleSystem.MinMaxCurve(3f, 6f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.01f, 0.05f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.006f, 0.016f);
        // World space leaves the motes floating in place when the light moves.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 220;
        main.startColor = new Color(1, 0.92f, 0.78f, 0.55f);
        main.playOnAwake = false;
        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = luz.spotAngle * 0.36f; // un poco dentro del cono del foco
        shape.radius = 0.05f;
        shape.length = 5f;
        shape.radiusThickness = 1f; // relleno entero, no solo el borde
        shape.position = new Vector3(0, 0, 0.5f);
        // If switching to the volume cone throws, the error is swallowed and the plain cone set
        // above is kept.
        try { shape.shapeType = ParticleSystemShapeType.ConeVolume; } catch (System.Exception) { }
        var emis = ps.emission;
        emis.rateOverTime = 34f;
        var noise = ps.noise;
        noise.enabled = true;
        noise.strength = 0.05f;
        noise.frequency = 0.3f;
        var col = ps.colorOverLifetime;
        col.enabled = true;
        var grad = new Gradient();
        // Alpha fades in over the first 30% of each life and out over the last 30%.
        grad.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
            new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, 0.3f), new GradientAlphaKey(1, 0.7f), new GradientAlphaKey(0, 1) });
        col.color = grad;
        var rend = po.GetComponent<ParticleSystemRenderer>();
        rend.sharedMaterial = MatAditivo(Mancha(32, 1.6f), Color.white);
        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        var hz = luz.gameObject.AddComponent<HazLinterna>();
        hz.luz = luz; hz.raiz = todo; hz.manchas = paquetes.ToArray();
        hz.mat = adD; hz.polvo = ps;

        var lc = gameObject.AddComponent<LuzCine>();
        lc.guion = this;
        lc.mancha = Mancha(128, 2.2f);
        // Only lights named exactly Luz_ventana are collected.
        lc.ventanas = Object.FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None).Where(l => l.name == "Luz_ventana").ToArray();
    }

    void MontarRemate()
    {
        // El remate por componentes: la fontanería de las salas, los objetos
        // que la casa se deja en el suelo, y lo de fuera, con lo caro apagado.
        // Cada grupo a lo suyo: que uno falle no se llevara consigo a los demás.
        void P(string que, System.Action a) { try { a(); } catch (System.Exception e) { Debug.LogWarning($"[Remate] {que}: {e}"); } }
        // With SinDetalle set, none of the steps run and no root is created.
        if (SinDetalle) return;
        // The root is created before any step runs.
        raizRemate = new GameObject("Remate_1711").transform;
        Interaccion.Sentado = false;
        P("motor V8", MotorV8);
        P("arañazos", AranazosCapo);
        P("guantera", GuanteraDeVerdad);
        P("saco", SacoDeVerdad);
        P("tienda", ProductosTienda);
        P("tienda llena", TiendaLlena);
        P("gasolinera fuera", GasolineraFuera);
        P("cocina", CuboCocina);
        P("teléfono", DiscoTelefono);
        P("tablas", PrepararTablas);
        P("cerrojos", CerrojosVisibles);
        P("trapo", PrepararTrapo);
        P("camisa", PrepararCamisa);
        P("z-fighting", ArreglarZFight);
        P("personajes de pie", PersonajesDePie);
        P("interiores", RegistrarInteriores);
        P("tamaños reales", EscalasReales);
        P("compras en la mesa", ColocarCompras);
        P("troncos", TroncosConCorteza);
        P("casa llena", CasaLlena);
        // Acercar is added only once, even if this method runs again.
        if (!GetComponent<Acercar>()) gameObject.AddComponent<Acercar>();
        // Pushes the transform changes made by the steps to the physics engine, so queries see
        // them before the next simulation step.
        Physics.SyncTransforms();
    }

    // --- utilidades del remate ------------------------------------------

    static Bounds CajaEn(Transform marco, Renderer r)
    {
        // Caja local del marco, contando las ocho esquinas de la mesh.
        var mf = r.GetComponent<MeshFilter>();
        // A renderer without a mesh is measured as a unit cube.
        Bounds b = mf && mf.sharedMesh ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
        // Starting from the transformed centre with zero size keeps the frame's origin out of the
        // box.
        var outb = new Bounds(marco.InverseTransformPoint(r.transform.TransformPoint(b.center)), Vector3.zero);
        // Each bit of i picks the sign on one axis; i = 5 (binary 101) gives the corner (+x, −y,
        // +z).
        for (int i = 0; i < 8; i++)
            outb.Encapsulate(marco.InverseTransformPoint(r.transform.TransformPoint(
                b.center + Vector3.Scale(b.extents, new Vector3(((i & 1) * 2 - 1), ((i >> 1 & 1) * 2 - 1), ((i >> 2 & 1) * 2 - 1))))));
        return outb;
    }

    /// <summary>
    /// Places the new frame at a point given in ejes' space, with ejes' rotation. It then reparents
    /// while keeping that world pose.
    /// </summary>
    static Transform Marco(string n, Transform padreFinal, Transform ejes, Vector3 local)
    {
        var m = new GameObject(n).transform;
        m.SetPositionAndRotation(ejes.TransformPoint(local), ejes.rotation);
        m.SetParent(padreFinal, true);
        return m;
    }

    /// <summary>
    /// Points are local to p. Each consecutive pair gets a tube, and each interior point gets a
    /// sphere of diameter 2r, so four points give three tubes and two balls.
    /// </summary>
    static void CableEn(Transform p, string n, float r, Material m, params Vector3[] pts)
    {
        for (int i = 0; i + 1 < pts.Length; i++) TuboEntre(p, n, pts[i], pts[i + 1], r, m);
        for (int i = 1; i + 1 < pts.Length; i++)
        { // una bola en cada codo que queda a la vista
            var b = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            b.name = n; Destroy(b.GetComponent<Collider>());
            b.transform.SetParent(p, false);
            b.transform.localPosition = pts[i];
            b.transform.localScale = Vector3.one * r * 2;
            b.GetComponent<Renderer>().sharedMaterial = m;
        }
    }

    /// <summary>
    /// Returns the same object so the call can wrap a creation expression.
    /// </summary>
    static GameObject Girada(GameObject g, float x, float y, float z) { g.transform.localRotation = Quaternion.Euler(x, y, z); return g; }
}
