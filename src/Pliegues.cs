using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Cortinas que se corren: cada grupo de piezas Cortina_* de la escena se sustituye
/// por una malla de tela ondulada que se rehace según lo corrida que esté.
/// Se monta al cargar cada escena (`sceneLoaded`).
/// </summary>
public static class Pliegues
{
    /// <summary>N ondas a lo largo de la tela, S tramos de la malla.</summary>
    const int N = 6, S = 72;
    /// <summary>
    /// fuera, dentroAbierto and centroVentana lie on the X axis (enX) or the Z axis. plano is the
    /// other horizontal coordinate, and tela is the cloth length.
    /// </summary>
    class Pano { public MeshFilter mf; public Mesh m; public bool enX; public float fuera, dentroAbierto, centroVentana, plano, abajo, alto, tela, origen; }
    /// <summary>
    /// Keyed by window prefix (the group name minus its last part), so each entry holds every leaf
    /// of one window.
    /// </summary>
    static readonly Dictionary<string, List<Pano>> panos = new Dictionary<string, List<Pano>>();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Iniciar()
    {
        // Errors are caught so a bad curtain setup does not break scene loading; only the message
        // is logged.
        SceneManager.sceneLoaded += (s, m) => { try { Montar(); } catch (System.Exception e) { Debug.LogWarning("[Pliegues] " + e.Message); } };
    }

    /// <summary>Si un grupo Cortina_* tiene la tela montada (para no pintarla dos veces).</summary>
    public static bool Tiene(string pref) => pref != null && panos.TryGetValue(pref, out var l) && l.Count > 0 && l[0].mf;

    /// <summary>Reúne los Cortina_*_NNN_NN de esta escena y monta su tela; las tapa.</summary>
    static void Montar()
    {
        // Cleared on every scene load, including cloth made by Crear in an earlier scene.
        panos.Clear();
        var grupos = new Dictionary<string, List<MeshRenderer>>();
        foreach (var mr in Object.FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None))
        {
            if (!mr.name.StartsWith("Cortina_") || !mr.enabled) continue;
            string[] partes = mr.name.Split('_');
            if (partes.Length < 4) continue;
            // The name must end in two numeric parts. Cortina_X_003_01 goes to group Cortina_X_003
            // of window Cortina_X.
            if (!int.TryParse(partes[partes.Length - 1], out _) ||
                !int.TryParse(partes[partes.Length - 2], out _)) continue;
            string pref = string.Join("_", partes, 0, partes.Length - 1);
            if (!grupos.TryGetValue(pref, out var l)) grupos[pref] = l = new List<MeshRenderer>();
            l.Add(mr);
        }
        // por grupo, la ventana: donde están las hojas antes de cerrar
        var ventana = new Dictionary<string, Bounds>();
        foreach (var kv in grupos)
        {
            string vt = kv.Key.Substring(0, kv.Key.LastIndexOf('_'));
            foreach (var mr in kv.Value)
                if (ventana.TryGetValue(vt, out var b)) { b.Encapsulate(mr.bounds); ventana[vt] = b; }
                else ventana[vt] = mr.bounds;
        }

        foreach (var kv in grupos)
        {
            string vt = kv.Key.Substring(0, kv.Key.LastIndexOf('_'));
            var V = ventana[vt];
            // On a tie, the X axis is used.
            bool enX = V.size.x >= V.size.z;                 // la hoja empuja en el eje más largo del hueco
            Bounds t = kv.Value[0].bounds; foreach (var mr in kv.Value) t.Encapsulate(mr.bounds);
            float c = enX ? V.center.x : V.center.z;
            float d0 = enX ? t.min.x : t.min.z, d1 = enX ? t.max.x : t.max.z;
            // The outer edge of the leaf is its end farther from the window centre.
            bool comoAsoma = (d0 + d1) * 0.5f < c;            // la hoja está en ese lado del centro
            var p = new Pano { enX = enX, centroVentana = c,
                fuera = comoAsoma ? d0 : d1,
                dentroAbierto = comoAsoma ? d1 : d0,
                plano = enX ? t.center.z : t.center.x, abajo = t.min.y, alto = t.size.y };
            // An outer edge 1 m from the centre with a 0.4 m wide leaf gives 1.45 m of cloth.
            p.tela = Mathf.Max(Mathf.Abs(p.fuera - c), Mathf.Abs(d1 - d0)) * 1.45f;   // largo de tela, con holgura
            var go = new GameObject(kv.Key + "_tela"); go.transform.position = Vector3.zero;
            p.mf = go.AddComponent<MeshFilter>(); go.AddComponent<MeshRenderer>().sharedMaterial = kv.Value[0].sharedMaterial;
            p.m = new Mesh { name = go.name }; p.m.MarkDynamic(); p.mf.sharedMesh = p.m;
            // The original pieces are disabled, not destroyed, and the enabled check above skips
            // disabled pieces.
            foreach (var mr in kv.Value) mr.enabled = false;
            // Registered under the window key, not the group, so Poner moves both leaves together.
            if (!panos.TryGetValue(vt, out var lp)) panos[vt] = lp = new List<Pano>();
            lp.Add(p); Construir(p, 0f);
        }
        if (panos.Count > 0) Debug.Log("[Pliegues] cortinas con tela: " + string.Join(", ", panos.Keys));
    }

    /// <summary>Crea la tela de una cortina que la escena no trae, y la monta abierta.
    /// La pone como hija de <paramref name="padre"/>.</summary>
    public static void Crear(string pref, bool enX, float plano, float a0, float a1,
        float abajo, float alto, Material mat, Transform padre)
    {
        // A prefix already present, including one from the scene, is left untouched.
        if (panos.ContainsKey(pref)) return;
        var lista = panos[pref] = new List<Pano>();
        float c = (a0 + a1) * 0.5f;
        foreach (bool haciaItem in new[] { true, false })
        {
            // un paño a cada costado
            float d0 = haciaItem ? a0 - 0.3f : a1 + 0.3f;
            float dA = haciaItem ? a0 + 0.2f : a1 - 0.2f;
            var p = new Pano { enX = enX, centroVentana = c, fuera = d0, dentroAbierto = dA, plano = plano, abajo = abajo, alto = alto };
            p.tela = Mathf.Max(Mathf.Abs(d0 - c), Mathf.Abs(dA - d0)) * 1.45f;
            var go = new GameObject(pref + (haciaItem ? "_0" : "_1") + "_tela"); go.transform.position = Vector3.zero;
            if (padre) go.transform.SetParent(padre, true);
            p.mf = go.AddComponent<MeshFilter>(); go.AddComponent<MeshRenderer>().sharedMaterial = mat;
            p.m = new Mesh { name = go.name }; p.m.MarkDynamic(); p.mf.sharedMesh = p.m;
            lista.Add(p); Construir(p, 0f);
        }
    }

    /// <summary>Material de la tela (para crear más con Crear).</summary>
    public static Material MaterialTela()
    {
        foreach (var kv in panos)
            foreach (var p in kv.Value)
                if (p.mf)
                {
                    var r = p.mf.GetComponent<MeshRenderer>();
                    if (r && r.sharedMaterial) return r.sharedMaterial;
                }
        return null;
    }

    /// <summary>Pone el corrido del grupo entero (pref) por fracción de su recorrido, 0..1.</summary>
    public static void Poner(string pref, float e)
    {
        if (pref == null || !panos.TryGetValue(pref, out var lista)) return;
        foreach (var p in lista) if (p.mf) Construir(p, e);
    }

    /// <summary>Rehace la malla de un paño corrido la fracción <paramref name="e"/>,
    /// por delante y por detrás.</summary>
    static void Construir(Pano p, float e)
    {
        // At e=1 the inner edge goes 2 cm past the centre, so two facing leaves overlap by 4 cm
        // when closed.
        float dA = Mathf.Lerp(p.dentroAbierto, p.centroVentana + Mathf.Sign(p.centroVentana - p.fuera) * 0.02f, e);
        float F = Mathf.Abs(dA - p.fuera);                       // ancho que ocupa el paño
        // The 1 cm floor keeps the division below from reaching zero.
        float u0 = Mathf.Max(0.01f, F / N);                      // ancho de cada onda
        float aire = p.tela / N;                                 // tela por onda
        // The excess cloth per wave sets the wave depth, clamped to 1.2 to 7 cm. With u0 0.1 and
        // aire 0.2 the depth is 0.1/π × 1 ≈ 0.032.
        float A = Mathf.Clamp(u0 / Mathf.PI * Mathf.Sqrt(Mathf.Max(0f, aire / u0 - 1f)), 0.012f, 0.07f);
        var v = new Vector3[vertNum]; var uv = new Vector2[vertNum]; var tri = new int[triNum];
        for (int i = 0; i <= S; i++)
        {
            float fr = i / (float)S;
            float t = Mathf.Lerp(p.fuera, dA, fr);
            // N full sine periods along the width, so both ends sit at zero depth.
            float env = Mathf.Sin(fr * N * Mathf.PI * 2f);
            for (int c = 0; c < 2; c++)
            {
                float y = p.abajo + c * p.alto;
                float z = p.plano + env * A * (c == 0 ? 1.25f : 0.8f);   // abajo la onda abre algo más que arriba
                var pt = p.enX ? new Vector3(t, y, z) : new Vector3(z, y, t);   // eje X o Z, según la ventana
                // Each point is stored twice. The back copy gets reversed winding, so each side
                // shades with its own normals.
                v[i * 2 + c] = pt; v[ladoAtras + i * 2 + c] = pt;
                // U is measured in metres of cloth, so the texture gathers with the folds instead
                // of stretching.
                uv[i * 2 + c] = uv[ladoAtras + i * 2 + c] = new Vector2(fr * p.tela, c * p.alto);
            }
        }
        int puente = ladoAtras;
        int k = 0;
        for (int i = 0; i < S; i++)
        {
            int a = i * 2, b = a + 1, d = a + 2, e2 = a + 3;   // delante
            tri[k++] = a; tri[k++] = b; tri[k++] = d;  tri[k++] = d; tri[k++] = b; tri[k++] = e2;
            tri[k++] = puente + a; tri[k++] = puente + d; tri[k++] = puente + b;   // detrás
            tri[k++] = puente + d; tri[k++] = puente + e2; tri[k++] = puente + b;
        }
        p.m.Clear(); p.m.vertices = v; p.m.uv = uv; p.m.triangles = tri;
        p.m.RecalculateNormals(); p.m.RecalculateBounds();
    }

    /// <summary>
    /// With S = 72: 146 vertices per side, 292 in all, and 864 indices (12 per strip).
    /// </summary>
    const int ladoAtras = (S + 1) * 2;
    const int vertNum = ladoAtras * 2;
    const int triNum = S * 2 * 6;

}
