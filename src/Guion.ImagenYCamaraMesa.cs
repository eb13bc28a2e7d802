using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Collections;
using System.Collections.Generic;

public partial class Guion : MonoBehaviour
{
    // ------------------------------------------------------------
    //  Brillo lo-fi de la peli según el filtro guardado ("filtro_vhs": 0, 1 o 2):
    //  el bloom es fijo; la viñeta, el grano y la aberración cromática escalan con el filtro,
    //  en los Volume de la escena y en el material vhs.
    // ------------------------------------------------------------
    public static void AplicarImagen()
    {
        // The saved filter is clamped to 0..2, with 2 when nothing is saved, and mapped to a
        // strength f of 0, 0.5 or 1. For example, filter 1 gives f = 0.5, so vignette 0.1 +
        // 0.14·0.5 = 0.17, grain 0.15 and aberration 0.06.
        float f = new float[] { 0f, 0.5f, 1f }[Mathf.Clamp(PlayerPrefs.GetInt("filtro_vhs", 2), 0, 2)];
        foreach (Volume volume in FindObjectsByType<Volume>(FindObjectsSortMode.None))
        {
            VolumeProfile perfil = volume.profile;
            if (!perfil) continue;
            // Bloom takes the same values at every filter level. Only the three effects below
            // scale with f.
            if (perfil.TryGet<Bloom>(out Bloom bloom))    { bloom.intensity.value = 0.38f; bloom.threshold.value = 1.05f; bloom.scatter.value = 0.65f; }
            if (perfil.TryGet<Vignette>(out Vignette vin))        vin.intensity.value = 0.1f + 0.14f * f;
            if (perfil.TryGet<FilmGrain>(out FilmGrain grano))    grano.intensity.value = 0.30f * f;
            if (perfil.TryGet<ChromaticAberration>(out ChromaticAberration cromo)) cromo.intensity.value = 0.12f * f;
        }
        var g = FindAnyObjectByType<Guion>();
        // The material uses the same f. Its _Vineta formula copies the Volume vignette above, so
        // change both together.
        if (g && g.vhs) { g.vhs.SetFloat("_Grano", 0.018f * f); g.vhs.SetFloat("_Aberracion", 0.0025f * f); g.vhs.SetFloat("_Vineta", 0.1f + 0.14f * f); }
    }

    // --- Orientar la cámara de la mesa ------------------------------------
    // Gira la cámara entera alrededor del centro de su caja, sobre el eje vertical,
    // hasta que su frente (la lente) mire hacia la puerta de la entrada.
    void OrientarCamaraMesa(Transform camObj)
    {
        if (!camObj || !puertaEntrada) return;
        Transform pieza = null;                                                     // el modelo de la cámara dentro del objeto
        foreach (var t in camObj.GetComponentsInChildren<Transform>(true))
            if (t.name.StartsWith("Nuevo_camara")) { pieza = t; break; }
        Transform orientado = pieza ? pieza : camObj;
        var cam = Caja(camObj.gameObject);
        // With no "Frente" piece, the facing direction is the model's local right axis.
        Vector3 arriba = orientado.up, adelante = orientado.right;
        Transform parLente = null;                      // la pieza del frente (lente)
        foreach (var t in orientado.GetComponentsInChildren<Transform>(true))
            if (t.name.StartsWith("Frente")) { parLente = t; break; }
        if (parLente)                                                               // si hay frente, la dirección sale de su posición respecto al centro
        {
            Vector3 fr = parLente.position - cam.center;
            // Removing the part along arriba leaves the lens offset in the plane the camera turns
            // in.
            fr -= Vector3.Project(fr, arriba);
            // The facing direction is the cross product, a quarter turn from the lens offset
            // around arriba. The 1e-6 guard avoids normalizing a near-zero offset.
            if (fr.sqrMagnitude > 1e-6f) adelante = Vector3.Cross(fr.normalized, arriba);
        }
        adelante.y = 0f;
        Vector3 haciaPuerta = Caja(puertaEntrada.gameObject).center - cam.center;
        haciaPuerta.y = 0f;
        // SignedAngle needs two non-zero flat vectors. If either is degenerate, the camera keeps
        // its rotation.
        if (adelante.sqrMagnitude < 1e-5f || haciaPuerta.sqrMagnitude < 1e-5f) return;
        // Turning about the box center keeps the camera on its spot on the table and only changes
        // its yaw.
        camObj.RotateAround(cam.center, Vector3.up, Vector3.SignedAngle(adelante, haciaPuerta, Vector3.up));
    }

    // El protagonista se lleva la cámara de la mesa: se marca como suya y la de la mesa deja de verse.
    void RecogerCamaraMesa()
    {
        var c = CamVHS();
        // Later calls do nothing once the camera is owned, so the sound plays only once.
        if (c.tiene) return;
        c.tiene = true;
        if (objetos.TryGetValue("camara", out Interactuable d) && d)
            foreach (var r in d.GetComponentsInChildren<Renderer>()) r.enabled = false;    // la cámara de encima de la mesa se ha ido al bolsillo
        Sonar("camara_on", 0.4f);
    }

    // --- Pasos por el tejado (guion del remate) -------
    // Suenan a ratos, con silencios de espera, recorriendo los puntos del tejado uno tras otro.
    System.Collections.IEnumerator PasosTejadoMientras()
    {
        var clip = S("pasos_tejado");
        if (!clip || puntosTejado == null || puntosTejado.Length == 0) yield break;   // sin clip o sin puntos no suena nada
        int nodo = 0;
        yield return new WaitForSeconds(4f);
        while (true)
        {
            Transform punto = puntosTejado[nodo++ % puntosTejado.Length];
            if (punto)
            {
                var cabina = new GameObject("Pasos_tejado_N2");
                cabina.transform.position = punto.position;                  // sonido en el sitio, fijo mientras suena la pisada
                var src = cabina.AddComponent<AudioSource>();
                src.clip = clip;
                src.spatialBlend = 1f;                   // sonido en 3D
                src.minDistance = 2.5f; src.maxDistance = 30f;
                src.volume = 0.85f;
                src.Play();
                pasosTejado.Add(src);
                // Each speaker lives for the clip length plus 0.5 s.
                Destroy(cabina, clip.length + 0.5f);     // cuando acaba la pisada suelta su altavoz, para que no se acumulen
            }
            yield return new WaitForSeconds(Random.Range(4.5f, 7f));   // silencio entre pisadas
        }
    }

    void CallarPasosTejado()
    {
        foreach (var s in pasosTejado)
            if (s) Destroy(s.gameObject);       // cada altavoz se va con su objeto
        // Clearing the list keeps it from growing with dead entries across calls.
        pasosTejado.Clear();
    }

    // --- Crujido al subir: si el protagonista sube 1,6 m en menos de 90 s,
    //     suena un crujido desde arriba; si no, no salta -----------------------------------
    System.Collections.IEnumerator CrujidoAlSubir()
    {
        var j = Jugador.I;
        float t0 = Time.time, yAbajo = j.transform.position.y;
        while (Time.time - t0 < 90f && j.transform.position.y < yAbajo + 1.6f) yield return null;   // espera a que suba
        // When the 90 s run out without a 1.6 m climb, the coroutine ends silently.
        if (Time.time - t0 >= 90f) yield break;
        yield return new WaitForSeconds(0.9f);          // justo arriba del todo
        // Without puntoAtico, the creak plays 2.5 m above the player.
        if (Raros.Permiso("crujido", 2)) SonarEn("crujido_3", puntoAtico ? puntoAtico.position : j.transform.position + Vector3.up * 2.5f, 1.0f);
    }

    // --- Epílogo: la mecedora vacía, las luces, la cámara del trípode, el fundido -------
    System.Collections.IEnumerator EpilogoCarretera()
    {
        var j = Jugador.I;                       // se cambia la cámara del jugador por la del trípode
        var camP = j.camara.GetComponent<Camera>();
        var mec = Buscar("Mecedora");
        Luces(false);
        Fuego(true);
        Llamas(true);
        Lluvia.I.Poner(0.20f);                   // fuera ya llueve
        // Lights, fire and rain are already set before this check, so a missing piece still leaves
        // the house changed.
        if (!camaraTripode || !mec || !puntoSalon) { yield return new WaitForSeconds(2f); yield break; }
        // The tripod pose and field of view are saved here and restored once the shot ends.
        Vector3 tp = camaraTripode.transform.position; Quaternion trot = camaraTripode.transform.rotation; float tf = camaraTripode.fieldOfView;
        // Encuadre: la mecedora vista desde el lado del salón, un poco desplazada y a 0,55 m por encima de su centro.
        var cajaMec = Caja(mec.gameObject);
        Vector3 haciaFrente = puntoSalon.position - cajaMec.center; haciaFrente.y = 0f;
        // If the living-room point is within about 0.22 m horizontally of the chair center, world
        // forward is used instead.
        if (haciaFrente.sqrMagnitude < 0.05f) haciaFrente = Vector3.forward; haciaFrente.Normalize();
        // The tripod sits 2.3 m out toward the living room, 0.55 m up and 0.5 m to the side, since
        // Cross(up, dir) is dir turned a quarter turn.
        Vector3 tripodePos = cajaMec.center + haciaFrente * 2.3f + Vector3.up * 0.55f + Vector3.Cross(Vector3.up, haciaFrente) * 0.5f;
        camaraTripode.transform.SetPositionAndRotation(tripodePos, Quaternion.LookRotation(cajaMec.center + Vector3.up * 0.10f - tripodePos));
        camaraTripode.fieldOfView = 52f;
        var luzTripode = new GameObject("Luz_epilogo").AddComponent<Light>();
        luzTripode.type = LightType.Point;       // luz cálida por encima de la mecedora
        luzTripode.color = new Color(1f, 0.62f, 0.36f);
        luzTripode.intensity = 1.6f; luzTripode.range = 4.5f; luzTripode.shadows = LightShadows.None;
        luzTripode.transform.position = cajaMec.center + haciaFrente * 1.1f + Vector3.up * 1.2f;
        Destroy(luzTripode.gameObject, 30f);
        AjustarTripode();
        camP.enabled = false; camaraTripode.enabled = true;
        // The chair pose is saved because RotateAround accumulates, and the chair is put back
        // exactly after the shot.
        var posCam = mec.position; var rotCam = mec.rotation;
        var eje = mec.right;                     // balanceo sobre la base de la mecedora
        var pivote = new Vector3(cajaMec.center.x, cajaMec.min.y, cajaMec.center.z);
        yield return Fundido.I.A(0f, 2.5f);
        if (Prueba.Activa) Prueba.Aviso = "epilogo_0";
        float ang = 0f; bool llamo = false;
        for (float t = 0f; t < 9f; t += Time.deltaTime)
        {
            float a = Mathf.Sin(t * 1.9f) * 5.5f * Mathf.Clamp01(t / 1.5f);        // balanceo de hasta ±5,5°, entrando en 1,5 s
            // Only the change since the last frame is applied, so the total tilt always equals a.
            // One swing takes about 3.3 s (2π / 1.9).
            mec.RotateAround(pivote, eje, a - ang); ang = a;
            // The creak is tried every frame near the middle of the swing with a 25% chance, so
            // how often it sounds depends on frame rate.
            if (Mathf.Abs(a) < 0.15f && Random.value < 0.25f) SonarEn("crujido_1", cajaMec.center, 0.25f);
            if (t > 6.2f && !llamo) { llamo = true; SonarEn("llamar_puerta", Caja(puertaEntrada.gameObject).center, 0.9f); }   // llaman a la puerta de la entrada
            yield return null;
        }
        // The screen goes black at once so the camera swap and chair reset below stay hidden.
        Fundido.I.negro.alpha = 1f;
        Sonar("cinta_corte", EXTRA_SUSTO);
        mec.SetPositionAndRotation(posCam, rotCam);
        camaraTripode.enabled = false; camP.enabled = true; camaraTripode.transform.SetPositionAndRotation(tp, trot); camaraTripode.fieldOfView = tf;
        yield return new WaitForSeconds(1.2f);
        yield return Fundido.I.Titulo("La cabaña Moreno sigue sin venderse.", "The Moreno cabin never sold.",
            "Los vecinos dicen que, algunas noches, alguien llama desde dentro.", "Neighbors say that, some nights, someone knocks from the inside.", 5.0f);
    }

    // --- Z-fight: caras coplanares de cubos alineados con los ejes que se solapan ----
    //     De cada pareja se mueve 1,6 mm hacia fuera de su cara la pieza de menos volumen;
    //     si esa es de una puerta y la otra no, se mueve la otra. --------
    void ArreglarZFight()
    {
        var cubos = new Dictionary<long, List<(Renderer, int, int, float ejeMin, float ejeMax, float u0, float u1, float n)>>();
        var excluir = new[] { "Cristal", "cristal", "Cortina", "Agua", "Barro", "Mano", "Huella", "Nota", "Papel", "Cartel", "Alfombra",
                              "Aranazo", "Disco_", "Etiqueta", "Rasgon", "Vaho", "Espejo", "Charco", "Foto", "Periodico", "Coleccionable",
                              "Zona", "Luz", "Cielo", "Terreno" };
        foreach (var mf in FindObjectsByType<MeshFilter>(FindObjectsSortMode.None))
        {
            var m = mf.sharedMesh; var r = mf.GetComponent<MeshRenderer>();
            // Only meshes with 24 vertices, the count of a box with separate faces, are treated as
            // cubes.
            if (!m || !r || !r.enabled || m.vertexCount != 24) continue;
            if (System.Linq.Enumerable.Any(excluir, x => mf.name.Contains(x))) continue;
            if (mf.GetComponentInParent<Jugador>() || mf.GetComponentInParent<Coche>()) continue;   // cuerpo y vehículo se mueven: no se tocan
            Quaternion rot = mf.transform.rotation;                          // solo cubos alineados con los ejes del mundo
            bool aa = true;
            foreach (var ax in new[] { rot * Vector3.right, rot * Vector3.up, rot * Vector3.forward })
                if (Mathf.Max(Mathf.Abs(ax.x), Mathf.Abs(ax.y), Mathf.Abs(ax.z)) < 0.9995f) { aa = false; break; }
            if (!aa) continue;
            var b = r.bounds;
            if ((b.size.x < 0.004f || b.size.y < 0.004f || b.size.z < 0.004f) && Mathf.Min(b.size.x, b.size.y, b.size.z) < 0.0015f) continue;   // tablilla casi plana: se deja
            // Despite the name, this is the volume of the bounds. It decides which piece moves.
            float caraBarra = b.size.x * b.size.y * b.size.z;
            for (int eje = 0; eje < 3; eje++)
                foreach (int signo in new[] { -1, 1 })
                {
                    float coord = signo > 0 ? b.max[eje] : b.min[eje];
                    int e2 = (eje + 1) % 3, e3 = (eje + 2) % 3;          // ejes de la cara (los otros dos del cubo)
                    // The key joins the plane coordinate rounded to 0.5 mm (×2000), the axis and
                    // the side. The offset keeps keys non-negative down to -4000 m. Faces facing
                    // opposite ways never share a key, so only faces pointing the same way are
                    // paired.
                    long clave = (long)Mathf.RoundToInt(coord * 2000f) * 16 + eje * 2 + (signo > 0 ? 1 : 0) + 128000000;
                    if (!cubos.TryGetValue(clave, out var lst)) cubos[clave] = lst = new List<(Renderer, int, int, float, float, float, float, float)>();
                    lst.Add((r, eje, signo, b.min[e2], b.max[e2], b.min[e3], b.max[e3], caraBarra));
                }
        }
        var retranqueados = new HashSet<Renderer>();
        var detalles = new System.Text.StringBuilder();
        int total = 0;
        foreach (var lst in cubos.Values)                          // por plano: caras de distintos cubos en la misma coordenada
        {
            // A plane with more than 60 faces is skipped, because the pair loop grows with the
            // square of that count.
            if (lst.Count < 2 || lst.Count > 60) continue;         // con demasiadas caras en un plano se ahorra el doble bucle
            for (int i = 0; i < lst.Count; i++)
                for (int j = i + 1; j < lst.Count; j++)
                {
                    var a = lst[i]; var b = lst[j];
                    if (a.Item1 == b.Item1) continue;              // caras del mismo cubo
                    float solape = Mathf.Min(a.ejeMax, b.ejeMax) - Mathf.Max(a.ejeMin, b.ejeMin);   // solape en los dos ejes del plano
                    float solape2 = Mathf.Min(a.u1, b.u1) - Mathf.Max(a.u0, b.u0);
                    // Both in-plane overlaps must be at least 2 cm.
                    if (solape < 0.02f || solape2 < 0.02f) continue;         // apenas se tocan: no se pisan
                    if (a.Item1.sharedMaterial == b.Item1.sharedMaterial && a.Item1.transform.parent == b.Item1.transform.parent
                        && Mathf.Abs(a.n - b.n) < 1e-6f)
                        continue;   // mismo material, mismo padre y mismo volumen: se dejan
                    var atras = a.n <= b.n ? a : b;                // se mueve la pieza de menos volumen
                    if (retranqueados.Contains(atras.Item1)) continue;   // esa pieza ya se movió por otra pareja
                    // Si la pieza es de una puerta y la otra no, se mueve la otra.
                    if (atras.Item1.GetComponentInParent<Puerta>())
                    {
                        var delante = a.n <= b.n ? b : a;
                        if (!delante.Item1.GetComponentInParent<Puerta>()) atras = delante;
                    }
                    // Checked again because atras may have switched to the other piece.
                    if (retranqueados.Contains(atras.Item1)) continue;   // esa pieza ya se movió por otra pareja
                    // Bounds are in world axes, so this moves the piece 1.6 mm along its face's
                    // outward world normal.
                    var d = Vector3.zero; d[atras.Item2] = atras.Item3 * 0.0016f;        // 1,6 mm hacia fuera de su cara
                    atras.Item1.transform.position += d; retranqueados.Add(atras.Item1);
                    total++;
                    // Only the first 80 pairs are listed, while total counts all of them.
                    if (total <= 80) detalles.AppendLine(string.Format("{0} ({1}) ~ {2} ({3}) · eje {4} · solape {5:0} cm² · movido: {6}",
                        a.Item1.name, a.Item1.transform.parent?.name, b.Item1.name, b.Item1.transform.parent?.name,
                        "XYZ"[atras.Item2], solape * solape2 * 10000f, atras.Item1.name));
                }
        }
        UltimoZFight = "caras que se pisaban: " + total + "\n" + detalles;   // [Prueba]
        Debug.Log("[ZFight] " + UltimoZFight);
    }

    // --- Camisa de cuadros del remate (la que el ser le echa por encima al cubo de la basura) ---
    void PrepararCamisa()
    {
        var basura = Buscar("Cubo_basura");
        if (!basura) return;
        var cb = Caja(basura.gameObject);                                   // caja del cubo: la camisa va encima de su boca
        // Tela de cuadros procedural (semilla 57), con manchas de ruido y grano al azar.
        var tex = new Texture2D(64, 64, TextureFormat.RGB24, true) { name = "Camisa_cuadros", wrapMode = TextureWrapMode.Repeat };
        // 64×64 pixels, in row-major order (y·64 + x).
        var px = new Color32[4096];
        // The fixed seed gives the same grain every run.
        var rnd = new System.Random(57);
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
            {
                // 8-pixel bands. Where both bands cross the color is darkest, where only one lies
                // it is mid red, and elsewhere it is the lighter red.
                bool t = (x / 8) % 2 == 0, h = (y / 8) % 2 == 0;
                Color c = (t && h) ? new Color(0.07f, 0.06f, 0.06f) : (t || h) ? new Color(0.30f, 0.07f, 0.06f) : new Color(0.52f, 0.11f, 0.08f);
                float n = Mathf.PerlinNoise(x * 0.09f, y * 0.09f);                 // manchas pardas sobre el tinte
                if (n > 0.52f) c = Color.Lerp(c, new Color(0.22f, 0.15f, 0.09f), Mathf.Clamp01((n - 0.52f) * 5f));
                // Each pixel is scaled by a brightness between 0.85 and 1.15.
                c *= 0.85f + 0.30f * (float)rnd.NextDouble();                      // la trama: grano fino al azar
                px[y * 64 + x] = c;
            }
        tex.SetPixels32(px); tex.Apply();
        var camisa = MatColor("Camisa_cuadros", Color.white, 0.05f, 0f);            // paño rugoso, poco reflejo
        camisa.SetTexture("_BaseMap", tex); camisa.mainTexture = tex; camisa.SetTextureScale("_BaseMap", new Vector2(2.2f, 2.2f));
        camisaBasura = new GameObject("Camisa_basura");                    // se queda encima del cubo, oculta hasta que se enseña
        camisaBasura.transform.SetParent(raizRemate, false);
        // Set after parenting, so this is a world position.
        camisaBasura.transform.position = new Vector3(cb.center.x, cb.max.y, cb.center.z);   // encima de la boca, en el eje del cubo
        var tr = camisaBasura.transform;
        var cs = CasaB(); Vector3 tz = Eje(cb.center - cs.center);
        // The shirt faces the direction returned for the house-to-bin offset, turned 25° about its
        // vertical axis.
        tr.rotation = Quaternion.LookRotation(tz, Vector3.up) * Quaternion.Euler(0f, 25f, 0f);     // la camisa mira hacia fuera de la casa
        // las piezas van un poco giradas para que no queden coplanares
        Girada(PiezaLocal(tr, "Camisa_cuerpo",  new Vector3(0f, 0.012f, 0f), new Vector3(Mathf.Min(0.36f, cb.size.x * 0.8f), 0.050f, Mathf.Min(0.30f, cb.size.z * 0.75f)), camisa, 0.020f, 1f), 6f, 0f, -5f);
        Girada(PiezaLocal(tr, "Camisa_manga",   new Vector3(0.02f, -0.11f, Mathf.Min(0.20f, cb.extents.z + 0.012f)), new Vector3(0.10f, 0.28f, 0.03f), camisa, 0.012f, 1f), -6f, 0f, 7f);
        Girada(PiezaLocal(tr, "Camisa_cuello",  new Vector3(-0.08f, 0.04f, -0.03f), new Vector3(0.13f, 0.030f, 0.10f), camisa, 0.012f, 1f), 0f, 20f, 12f);
        // It stays hidden until EnsenarCamisa shows it.
        camisaBasura.SetActive(false);
    }
    // Muestra la camisa y hace que el jugador la mire
    void EnsenarCamisa()
    {
        if (!camisaBasura) return;
        camisaBasura.SetActive(true);
        Jugador.I.MirarHacia(camisaBasura.transform.position + Vector3.up * 0.02f);
    }

    // --- [Prueba] volcado de la estructura de un personaje ---
    // Lee la rotación de la raíz y de sus hijos, la inclinación del tronco, la altura de pies y puntas
    // sobre el suelo y la caja de las mallas con piel.
    public static string DiagPersonaje(GameObject g)
    {
        // Only active children are searched, and the first exact name match wins.
        Transform Hues(string n) { foreach (var t in g.GetComponentsInChildren<Transform>(false)) if (t.name == n) return t; return null; }
        if (!g) return "-";
        var sb = new System.Text.StringBuilder();
        var sNn = Hues("Hips"); var tNn = Hues("Head"); var pieIz = Hues("LeftFoot"); var pieDe = Hues("RightFoot");
        var puntaIz = Hues("LeftToeBase"); var puntaDe = Hues("RightToeBase");
        sb.Append("raíz euler " + g.transform.eulerAngles.ToString("0.0"));
        foreach (Transform hijo in g.transform)                                 // los hijos de la raíz: su rotación y escala local
            if (hijo.gameObject.activeInHierarchy)
                sb.Append(" · hijo «" + hijo.name + "» euler local " + hijo.localEulerAngles.ToString("0.0") + " escala " + hijo.localScale.ToString("0.00"));
        if (sNn && tNn) { var de = tNn.position - sNn.position; sb.Append(" · tronco inclinado " + Vector3.Angle(de, Vector3.up).ToString("0.0") + "° (dx " + de.x.ToString("0.00") + " dz " + de.z.ToString("0.00") + " dy " + de.y.ToString("0.00") + ")");
            sb.Append(" · caderas euler " + sNn.eulerAngles.ToString("0.0") + " padre «" + sNn.parent.name + "» euler " + sNn.parent.eulerAngles.ToString("0.0")); }
        float suelo = g.transform.position.y;                                   // altura del suelo bajo el personaje (rayo corto)
        // The ray starts 1 m up and reaches 4 m, so ground up to 3 m below the pivot is found.
        // Otherwise the pivot height is used. All layers are hit and triggers are ignored.
        if (Physics.Raycast(g.transform.position + Vector3.up * 1f, Vector3.down, out var suR, 4f, ~0, QueryTriggerInteraction.Ignore)) suelo = suR.point.y;
        foreach (var (tag, t) in new[] { ("pie izq", pieIz), ("pie der", pieDe), ("punta izq", puntaIz), ("punta der", puntaDe) })
            if (t) sb.Append(" · " + tag + " " + (t.position.y - suelo).ToString("0.000"));
        var dp = g.GetComponentInChildren<DePie>();
        if (dp) sb.Append(" · " + dp.Huesos());
        foreach (var mallaR in g.GetComponentsInChildren<SkinnedMeshRenderer>()) sb.Append(" · malla min y " + (mallaR.bounds.min.y - suelo).ToString("0.000") + " alto " + mallaR.bounds.size.y.ToString("0.00"));
        return sb.ToString();
    }

    // Personajes enderezados: el policía, el dependiente y la última forma del imitador.
    void PersonajesDePie()
    {
        // The component is added only if missing, so repeat calls add nothing.
        if (policia && !policia.GetComponent<DePie>()) policia.AddComponent<DePie>().personaje = policia.GetComponent<Personaje>();
        var dependiente = GameObject.Find("Dependiente_pj");
        if (dependiente && !dependiente.GetComponent<DePie>())
        {
            var d = dependiente.AddComponent<DePie>(); d.personaje = dependiente.GetComponent<Personaje>(); d.giroPalmas = 0f;
            // The 43.5° world turn happens only when DePie is first added, so it does not pile up
            // across calls.
            dependiente.transform.Rotate(0f, 43.5f, 0f, Space.World);
        }
        // At least two forms are needed, and the last one must exist.
        if (imit && imit.formas != null && imit.formas.Length > 1 && imit.formas[imit.formas.Length - 1])
        {
            var ultima = imit.formas[imit.formas.Length - 1].gameObject;        // la última forma del imitador
            if (!ultima.GetComponent<DePie>())
            {
                var d = ultima.AddComponent<DePie>(); d.personaje = imit;
                d.brazosAbajoAndando = true;                                    // camina con los brazos bajos
            }
        }
    }

    // aviso de modo [Prueba] con retardo
    IEnumerator AvisoTras(string n, float seg) { yield return new WaitForSeconds(seg); Prueba.Aviso = n; }
}
