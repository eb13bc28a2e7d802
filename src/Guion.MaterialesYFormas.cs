using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public partial class Guion : MonoBehaviour
{
    // Detalle de la tienda de la gasolinera: mostrador de tablas con zócalo y encimera, marcos y barras de las
    // puertas, zócalos y collarines de los pilares y repisas bajo los escaparates.
    void TiendaDetalle()
    {
        GameObject go = GameObject.Find("Gasolinera");
        if (go == null) return;
        Transform gT = go.transform;
        Renderer R(string q)
        {
            foreach (Renderer r in gT.GetComponentsInChildren<Renderer>(true))
                if (r.name == q || r.name.StartsWith(q + ".")) return r;
            return null;
        }
        Transform raiz = new GameObject("Detalle_tienda").transform; raiz.SetParent(gT, true);
        Material Mad = MatDe("Gas_mostrador", new Color(0.36f, 0.27f, 0.19f), 0.15f);
        Material Met = MatDe("Gas_metal", new Color(0.35f, 0.36f, 0.38f), 0.5f);
        Material Dis = MatDe("Gas_marco", new Color(0.12f, 0.12f, 0.12f), 0.4f);
        Material Pin = MatDe("Gas_blanco", new Color(0.85f, 0.85f, 0.82f), 0.3f);
        Material Ence = MatColor("Mostrador_encimera", new Color(0.19f, 0.2f, 0.21f), 0.55f, 0.1f);
        Material Neg = MatColor("Mostrador_zocalo", new Color(0.05f, 0.05f, 0.05f), 0.3f, 0f);
        foreach (string cap in new[] { "Mostrador", "Mostrador_lado" })
        {
            Renderer m = R(cap);
            if (m == null) continue;
            Bounds b = m.bounds;
            m.enabled = false;
            // Zócalo oscuro sobre el suelo y cuerpo de madera encima.
            Pieza(raiz, "Mostrador_zocalo", new Vector3(b.center.x, b.min.y + 0.05f, b.center.z), new Vector3(b.size.x - 0.06f, 0.10f, b.size.z - 0.06f), Neg, 0.003f, null, 1f, false);
            Pieza(raiz, "Mostrador_cuerpo", new Vector3(b.center.x, b.center.y + 0.05f, b.center.z), new Vector3(b.size.x - 0.024f, b.size.y - 0.10f, b.size.z - 0.024f), Mad, 0.004f, null, 1f, false);
            // The boards run from 0.115 above the base up to 0.015 below the top, just above the
            // 0.10 plinth. For example, ty + th/2 = max.y - 0.015.
            float th = b.size.y - 0.13f;
            float ty = b.min.y + 0.115f + th * 0.5f;
            for (int eje = 0; eje < 2; eje++)
            {
                float lep = eje == 0 ? b.size.x : b.size.z;
                // This gives boards about 0.12 wide, with at least one. A side 1.0 long gives 8
                // boards of 0.125.
                int n = Mathf.Max(1, Mathf.RoundToInt(lep / 0.12f));
                float an = lep / n;
                for (int i = 0; i < n; i++)
                    for (int lado = -1; lado <= 1; lado += 2)
                    {
                        // This is the centre of board i, measured from the middle of the side.
                        float c = -lep * 0.5f + an * (i + 0.5f);
                        Vector3 lp = eje == 0
                            ? new Vector3(b.center.x + c, ty, b.center.z + lado * (b.extents.z - 0.006f))
                            : new Vector3(b.center.x + lado * (b.extents.x - 0.006f), ty, b.center.z + c);
                        Pieza(raiz, "Mostrador_tabla", lp, eje == 0 ? new Vector3(an - 0.006f, th, 0.014f) : new Vector3(0.014f, th, an - 0.006f), Mad, 0.004f, null, 1f, false);
                    }
            }
        }
        Renderer cap_ = R("Mostrador_tapa");
        if (cap_ != null)
        {
            Bounds t = cap_.bounds;
            cap_.enabled = false;
            Pieza(raiz, "Mostrador_encimera", t.center + Vector3.up * 0.005f, new Vector3(t.size.x + 0.04f, t.size.y + 0.01f, t.size.z + 0.04f), Ence, 0.012f, null, 1f, false);
            // La encimera cubre también el lado en L, a la misma altura.
            Renderer L = R("Mostrador_lado");
            if (L != null)
            {
                Bounds lb = L.bounds;
                // This uses the height of the main top, not that of the L side, so both slabs sit
                // level.
                Pieza(raiz, "Mostrador_encimera", new Vector3(lb.center.x, t.center.y + 0.005f, lb.center.z), new Vector3(lb.size.x + 0.10f, t.size.y + 0.01f, lb.size.z + 0.06f), Ence, 0.012f, null, 1f, false);
            }
        }
        foreach (Puerta puerta in gT.GetComponentsInChildren<Puerta>(true))
        {
            MeshFilter miF = puerta.GetComponent<MeshFilter>();
            MeshRenderer miR = puerta.GetComponent<MeshRenderer>();
            // Sólo las puertas que son una caja simple (24 vértices).
            if (miF == null || miR == null || miF.sharedMesh == null || miF.sharedMesh.vertexCount != 24) continue;
            // Se deshace la escala de la puerta y se buscan los ejes: el más fino es el grueso de la hoja y,
            // de los otros dos, el más vertical es el alto.
            miR.enabled = false;
            // The clear glass is preferred. If neither material is in the scene, the door gets its
            // frame but no pane.
            Material matCr = MatEscena("Gas_cristal_claro") ?? MatEscena("Gas_cristal");
            Transform Tpd = new GameObject("Puerta_detalle").transform; Tpd.SetParent(miR.transform, false);
            Vector3 gs = miR.transform.lossyScale;
            // Cancelling the door's scale lets the pieces below be sized in metres. The 1e-4 floor
            // keeps a zero scale from dividing by zero. The sign of the scale is dropped, so
            // mirrored doors are not flipped back.
            Tpd.localScale = new Vector3(1f / Mathf.Max(1e-4f, Mathf.Abs(gs.x)), 1f / Mathf.Max(1e-4f, Mathf.Abs(gs.y)), 1f / Mathf.Max(1e-4f, Mathf.Abs(gs.z)));
            Bounds mb = miF.sharedMesh.bounds;
            // The mesh bounds are scaled into the same unscaled space that Tpd now has, so lb
            // matches what the pieces see.
            Bounds lb = new Bounds(Vector3.Scale(mb.center, new Vector3(Mathf.Abs(gs.x), Mathf.Abs(gs.y), Mathf.Abs(gs.z))), Vector3.Scale(mb.size, new Vector3(Mathf.Abs(gs.x), Mathf.Abs(gs.y), Mathf.Abs(gs.z))));
            Transform p = Tpd;
            // The index of the thinnest axis of the unscaled bounds. For a mesh of size 1 under a
            // scale of (0.05, 2.1, 0.9), the size is (0.05, 2.1, 0.9) and this is 0. The third
            // argument of Caja and EnEje goes along this axis.
            int ejeAncho = lb.size.x < lb.size.y ? (lb.size.x < lb.size.z ? 0 : 2) : (lb.size.y < lb.size.z ? 1 : 2);
            int ejeAlt = 0; float mejor = -1f;
            for (int i = 0; i < 3; i++)
            {
                if (i == ejeAncho) continue;
                Vector3 d = Vector3.zero; d[i] = 1f;
                // TransformDirection ignores scale, so only the tilt of each local axis decides
                // which one is most vertical.
                float v = Mathf.Abs(p.TransformDirection(d).y);
                if (v > mejor) { mejor = v; ejeAlt = i; }
            }
            // The indices 0, 1 and 2 add up to 3, so this gives the one axis not yet taken.
            int ejeFondo = 3 - ejeAncho - ejeAlt;
            Vector3 EnEje(float f, float a, float c) { Vector3 q = lb.center; q[ejeFondo] += f; q[ejeAlt] += a; q[ejeAncho] += c; return q; }
            Vector3 Caja(float f, float a, float c) { Vector3 q = Vector3.zero; q[ejeFondo] = f; q[ejeAlt] = a; q[ejeAncho] = c; return q; }
            float alto = lb.size[ejeAncho], ancho = lb.size[ejeAlt], fondo = lb.size[ejeFondo];
            float m = 0.085f;
            PiezaLocal(p, "Puerta_montante", EnEje(-fondo * 0.5f + m * 0.5f, 0f, 0f), Caja(m, ancho, alto), Dis, 0.006f, 1f);
            PiezaLocal(p, "Puerta_montante", EnEje(fondo * 0.5f - m * 0.5f, 0f, 0f), Caja(m, ancho, alto), Dis, 0.006f, 1f);
            PiezaLocal(p, "Puerta_travesano", EnEje(0f, ancho * 0.5f - m * 0.5f, 0f), Caja(fondo - 2 * m, m, alto), Dis, 0.006f, 1f);
            // The bottom rail is 0.26 tall and rests on the bottom edge, so its centre is 0.13
            // above it.
            PiezaLocal(p, "Puerta_travesano", EnEje(0f, -ancho * 0.5f + 0.13f, 0f), Caja(fondo - 2 * m, 0.26f, alto), Dis, 0.006f, 1f);
            // Banda de chapa en la parte baja, algo más estrecha que el marco y un poco más gruesa.
            PiezaLocal(p, "Puerta_zocalo_chapa", EnEje(0f, -ancho * 0.5f + 0.13f, 0f), Caja(fondo - 2 * m - 0.04f, 0.2f, alto + 0.006f), Met, 0.002f, 1f);
            if (matCr != null)
                PiezaLocal(p, "Puerta_cristal", EnEje(0f, 0.13f - m * 0.5f + 0f, 0f), Caja(fondo - 2 * m, ancho - 0.26f - m, 0.008f), matCr, 0f, 1f);
            // Una barra a cada cara de la puerta, con sus dos patas.
            foreach (int lado in new[] { -1, 1 })
            {
                PiezaLocal(p, "Puerta_barra", EnEje(0f, -0.02f, lado * (alto * 0.5f + 0.045f)), Caja(fondo - 2 * m - 0.06f, 0.035f, 0.035f), Met, 0.012f, 1f);
                foreach (int lf in new[] { -1, 1 })
                    PiezaLocal(p, "Puerta_barra_pata", EnEje(lf * (fondo * 0.5f - m - 0.05f), -0.02f, lado * (alto * 0.5f + 0.022f)), Caja(0.03f, 0.03f, 0.05f), Met, 0.006f, 1f);
            }
        }
        Material Hor = MatDe("Gas_acera", new Color(0.5f, 0.5f, 0.48f), 0.15f);
        foreach (Renderer r in gT.GetComponentsInChildren<Renderer>(true))
            if (r.name.StartsWith("Pilar"))
            {
                Bounds b = r.bounds;
                Pieza(raiz, "Pilar_zocalo", new Vector3(b.center.x, b.min.y + 0.22f, b.center.z), new Vector3(b.size.x + 0.16f, 0.44f, b.size.z + 0.16f), Hor, 0.03f, null, 1.5f, true);
                Pieza(raiz, "Pilar_collarin", new Vector3(b.center.x, b.max.y - 0.07f, b.center.z), new Vector3(b.size.x + 0.10f, 0.14f, b.size.z + 0.10f), Pin, 0.02f, null, 1f, false);
            }
        // Repisa bajo los escaparates y la ventana de la trastienda, alargada en el sentido del hueco.
        foreach (Renderer r in gT.GetComponentsInChildren<Renderer>(true))
            if (r.name.EndsWith("_marcoA") && (r.name.StartsWith("Escaparate") || r.name.StartsWith("Ventana_trastienda")))
            {
                Bounds b = r.bounds;
                // The side with the larger extent gets the 0.12 overhang and the other side gets
                // 0.10.
                bool cofre = b.size.x > b.size.z;
                // The sill is 0.04 thick and centred 0.02 below the frame, so its top is flush
                // with the frame's bottom.
                Pieza(raiz, "Repisa_escaparate", new Vector3(b.center.x, b.min.y - 0.02f, b.center.z),
                    cofre ? new Vector3(b.size.x + 0.12f, 0.04f, b.size.z + 0.10f)
                          : new Vector3(b.size.x + 0.10f, 0.04f, b.size.z + 0.12f), Dis, 0.008f, null, 1f, false);
            }
    }

    /// <summary>
    /// The keys carry the "ti_" prefix, and a missing key reads as 0.
    /// </summary>
    static int Pref(string k) { return PlayerPrefs.GetInt("ti_" + k, 0); }
    static void PonPref(string k, int v) { PlayerPrefs.SetInt("ti_" + k, v); PlayerPrefs.Save(); }
    /// <summary>
    /// This counts the set bits among the low five of the mask. For example, 22 (binary 10110)
    /// gives 3.
    /// </summary>
    public static int PistasGrabadas { get { int m = Pref("pistas"); int c = 0; for (int i = 0; i < 5; i++) if ((m >> i & 1) != 0) c++; return c; } }
    public static int FinalesVistos { get { int m = Pref("finales"); int c = 0; for (int i = 0; i < 4; i++) if ((m >> i & 1) != 0) c++; return c; } }
    bool CocheListo { get { return Pref("coche") == 1; } }
    bool TieneEscopeta { get { return Pref("escopeta") == 1; } }

    void ReiniciarExtras()
    {
        // The endings mask is not reset here, so FinalesVistos survives this.
        PonPref("pistas", 0); PonPref("coche", 0); PonPref("escopeta", 0);
        Raros.Olvidar();
    }

    // Material de la escena con ese nombre, con textura y shader de URP; si no lo hay, uno Lit del color dado.
    static Material MatDe(string nombre, Color c, float suave = 0.15f)
    {
        // This scans every renderer, including inactive ones, on each call. A scene material is
        // reused only if it has a texture and a URP shader.
        foreach (Renderer r in Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            foreach (Material m in r.sharedMaterials)
                if (m != null && m.name == nombre && m.mainTexture != null && m.shader != null && m.shader.name.Contains("Universal")) return m;
        // Each fallback call makes a new material, so repeated names give separate instances.
        Material mat = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = nombre + "_extra" };
        mat.SetColor("_BaseColor", c); mat.SetFloat("_Smoothness", suave);
        return mat;
    }

    // Material de color liso sin textura.
    static Material MatColor(string nombre, Color c, float suave = 0.15f, float metal = 0f)
    {
        Material m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = nombre };
        m.SetColor("_BaseColor", c); m.SetFloat("_Smoothness", suave); m.SetFloat("_Metallic", metal);
        return m;
    }

    // Material transparente (vidrio): Surface = Transparent y a la cola de lo transparente. Sin esto el quad del
    // cristal se pinta opaco encima de lo que hay detrás.
    static Material MatTransparente(Texture tex, Color c)
    {
        Shader sh = Shader.Find("Universal Render Pipeline/Unlit");
        Material m = new Material(sh != null ? sh : Shader.Find("Sprites/Default"));
        if (tex != null) { m.SetTexture("_BaseMap", tex); m.mainTexture = tex; }
        m.SetColor("_BaseColor", c);
        // _Blend 0 is alpha blending, and _Cull 0 draws both faces. With ZWrite off, the glass
        // does not hide what is drawn after it.
        m.SetFloat("_Surface", 1f); m.SetFloat("_Blend", 0f); m.SetFloat("_Cull", 0f); m.SetFloat("_ZWrite", 0f);
        m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        // This is queue 3001, so it draws after transparent objects left at the default 3000.
        m.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent + 1;
        return m;
    }

    // Una tabla: un cubo escalado. Lleva colisión sólo si se le pide, y la textura se repite según su tamaño
    // con un desplazamiento al azar.
    static GameObject Tabla(Transform padre, string n, Vector3 lp, Vector3 tam, Material m, Vector3 giro = default, bool choca = false)
    {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube); g.name = n;
        // Destroy takes effect at the end of the frame, so the collider still exists until then.
        if (!choca) Object.Destroy(g.GetComponent<Collider>());
        g.transform.SetParent(padre, false); g.transform.localPosition = lp;
        g.transform.localRotation = Quaternion.Euler(giro); g.transform.localScale = tam;
        Renderer rd = g.GetComponent<Renderer>(); rd.sharedMaterial = m;
        // etrav is the middle dimension. For a size of (0.9, 0.02, 0.15), elargo is 0.9 and etrav
        // is 0.15, giving a tiling of (0.167, 1). Tiling is by size, whatever cube axis is
        // longest.
        float elargo = Mathf.Max(tam.x, tam.y, tam.z), etrav = tam.x + tam.y + tam.z - elargo - Mathf.Min(tam.x, tam.y, tam.z);
        // A property block gives each board its own tiling and offset without copying the shared
        // material.
        MaterialPropertyBlock pb = new MaterialPropertyBlock();
        pb.SetVector("_BaseMap_ST", new Vector4(Mathf.Max(0.15f, etrav / 0.9f), Mathf.Max(0.3f, elargo / 0.9f), Random.value, Random.value));
        rd.SetPropertyBlock(pb);
        return g;
    }

    // Una pieza torneada: el eje es Y y el perfil son radios (x) a alturas (y), relativos a la pieza.
    static Mesh Torno(Vector2[] perfil, int seg = 24)
    {
        System.Collections.Generic.List<Vector3> v = new System.Collections.Generic.List<Vector3>();
        System.Collections.Generic.List<Vector2> u = new System.Collections.Generic.List<Vector2>();
        System.Collections.Generic.List<int> t = new System.Collections.Generic.List<int>();
        for (int i = 0; i < perfil.Length; i++)
            for (int s = 0; s <= seg; s++)
            {
                float a = s * Mathf.PI * 2f / seg;
                // Each ring has seg + 1 vertices. The last one repeats the first at a full turn so
                // that u can reach 1 at the seam.
                v.Add(new Vector3(Mathf.Cos(a) * perfil[i].x, perfil[i].y, Mathf.Sin(a) * perfil[i].x));
                // The profile needs at least two points. With one point, no triangles are made and
                // v divides by zero.
                u.Add(new Vector2(s / (float)seg, i / (float)(perfil.Length - 1)));
            }
        for (int i = 0; i < perfil.Length - 1; i++)
            for (int s = 0; s < seg; s++)
            {
                // k is a vertex on ring i, and p is the same column on ring i + 1.
                int k = i * (seg + 1) + s, p = k + seg + 1;
                t.AddRange(new int[] { k, p, k + 1, k + 1, p, p + 1 });
            }
        Mesh msh = new Mesh(); msh.SetVertices(v); msh.SetUVs(0, u); msh.SetTriangles(t, 0); msh.RecalculateNormals(); msh.RecalculateBounds();
        return msh;
    }

    // La de arriba con aristas vivas: cada banda del perfil lleva sus propios aros de vértices, así el sombreado
    // suave no redondea la junta.
    static Mesh TornoDuro(Vector2[] perfil, int seg = 28)
    {
        System.Collections.Generic.List<Vector3> v = new System.Collections.Generic.List<Vector3>();
        System.Collections.Generic.List<Vector2> u = new System.Collections.Generic.List<Vector2>();
        System.Collections.Generic.List<int> t = new System.Collections.Generic.List<int>();
        for (int i = 0; i < perfil.Length - 1; i++)
        {
            // Each band adds two rings of its own, 2 * (seg + 1) vertices, so neighbouring bands
            // share no normals.
            int b = v.Count;
            for (int lado = 0; lado < 2; lado++)
                for (int s = 0; s <= seg; s++)
                {
                    float a = s * Mathf.PI * 2f / seg; Vector2 q = perfil[i + lado];
                    v.Add(new Vector3(Mathf.Cos(a) * q.x, q.y, Mathf.Sin(a) * q.x));
                    u.Add(new Vector2(s / (float)seg, (i + lado) / (float)(perfil.Length - 1)));
                }
            for (int s = 0; s < seg; s++)
            {
                int k = b + s, p = k + seg + 1;
                t.AddRange(new int[] { k, p, k + 1, k + 1, p, p + 1 });
            }
        }
        Mesh msh = new Mesh(); msh.SetVertices(v); msh.SetUVs(0, u); msh.SetTriangles(t, 0); msh.RecalculateNormals(); msh.RecalculateBounds();
        return msh;
    }

    static GameObject PiezaTorno(Transform padre, string n, Vector3 lp, Vector2[] perfil, Material m, bool duro = false)
    {
        GameObject g = new GameObject(n); g.transform.SetParent(padre, false); g.transform.localPosition = lp;
        g.AddComponent<MeshFilter>().sharedMesh = duro ? TornoDuro(perfil, 28) : Torno(perfil, 24);
        g.AddComponent<MeshRenderer>().sharedMaterial = m;
        return g;
    }

    // Tubo entre dos puntos (un cilindro escalado), sin colisión.
    static GameObject TuboEntre(Transform padre, string n, Vector3 a, Vector3 b, float r, Material m)
    {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cylinder); g.name = n;
        Object.Destroy(g.GetComponent<Collider>());
        g.transform.SetParent(padre, false); g.transform.localPosition = (a + b) * 0.5f;
        g.transform.localRotation = Quaternion.FromToRotation(Vector3.up, (b - a).normalized);
        // The primitive cylinder is 2 units tall and 1 wide. So the y scale is half the length (3
        // m gives 1.5), and x and z are the diameter.
        g.transform.localScale = new Vector3(r * 2f, (b - a).magnitude * 0.5f, r * 2f);
        g.GetComponent<Renderer>().sharedMaterial = m;
        return g;
    }

    // La caja de la casa B en coordenadas del mundo. Se recalcula siempre que se pregunta.
    Bounds CasaB()
    {
        DentroCasa(); return casaB;
    }

    // El eje dominante de un vector en el suelo.
    static Vector3 Eje(Vector3 d) { d.y = 0f; return Mathf.Abs(d.x) > Mathf.Abs(d.z) ? new Vector3(Mathf.Sign(d.x), 0f, 0f) : new Vector3(0f, 0f, Mathf.Sign(d.z)); }

    // Baja un punto al primer suelo que haya debajo, sin contar los coches, el policía ni el jugador. Si no hay
    // nada, se queda un poco por debajo del porche.
    Vector3 AlSuelo(Vector3 p)
    {
        // The ray starts 1.4 above the porch, or above the point itself, and reaches 8 down.
        // Ground outside that span is missed.
        float desde = (puntoPorche != null ? puntoPorche.position.y : p.y) + 1.4f;
        // RaycastAll returns hits in no set order, so they are sorted to take the nearest valid
        // one. Triggers are ignored.
        foreach (RaycastHit h in System.Linq.Enumerable.OrderBy(Physics.RaycastAll(new Vector3(p.x, desde, p.z), Vector3.down, 8f, ~0, QueryTriggerInteraction.Ignore), (RaycastHit q) => q.distance))
        {
            Transform o = h.collider.transform;
            if (coche != null && o.IsChildOf(coche.transform)) continue;
            if (policia != null && o.IsChildOf(policia.transform)) continue;
            if (cochePolicia != null && o.IsChildOf(cochePolicia.transform)) continue;
            if (o.GetComponentInParent<Jugador>() != null) continue;
            return h.point;
        }
        return new Vector3(p.x, puntoPorche != null ? puntoPorche.position.y - 0.3f : p.y, p.z);
    }

    // Un radio de tierra libre: sin árboles, matas, tocones ni rocas.
    static void Despejar(Vector3 c, float radio)
    {
        // Only active objects are found. Distance is measured on the ground plane, and anything
        // exactly at the radius stays.
        foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            if (t.name.StartsWith("Pino") || t.name.StartsWith("Arbusto") || t.name.StartsWith("Mata") || t.name.StartsWith("Tocon_bosque") || t.name.StartsWith("Roca"))
            {
                Vector3 d = t.position - c; d.y = 0f;
                if (d.magnitude < radio) t.gameObject.SetActive(false);
            }
    }

    // La fuente de mano.
    static TMPro.TMP_FontAsset FuenteMano()
    {
        TMPro.TMP_FontAsset alt = null;
        // This also finds font assets that are loaded but not used in the scene.
        foreach (TMPro.TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>())
        {
            if (f == null) continue;
            string n = f.name.ToLowerInvariant();
            // A name containing "homemade" wins at once. Otherwise the last one containing
            // "special" is used, or null if there is neither.
            if (n.Contains("homemade")) return f;
            if (n.Contains("special")) alt = f;
        }
        return alt;
    }
}
