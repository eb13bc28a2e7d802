using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

// El guion de las sesiones de la tarde. Por aquí se van repartiendo los añadidos (mismo patrón que la mañana: creación
// por código a partir de lo que ya hay en casa, sin tocar la escena).
public partial class Guion : MonoBehaviour
{
    // Las bayas: un prado de matas al borde del bosque, un sendero desde la puerta trasera que cruza el arroyo por
    // unas tablas, y la cesta y el cubo junto a las matas.
    private void ArandanosYSendero()
    {
        if (puntoBayas == null) return;                                          // falta la marca: sin bayas
        Vector3 baya = puntoBayas.position;
        Transform e = new GameObject("Arandanos_1711").transform;                // padre: desactivarlo recoge todo
        // --- las matas ---
        Transform mata = Buscar("Mata_arandanos");
        // Only the renderers of the placed bush are hidden; its object and colliders stay in the
        // scene.
        if (mata != null) foreach (Renderer r in mata.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
        Material frondeClaro = MatExtra("arandano", true, 0.35f);
        frondeClaro.SetColor("_BaseColor", new Color(0.80f, 0.74f, 0.66f));
        Material baciaOscuro = MatColor("Arandano_baya", new Color(0.115f, 0.15f, 0.30f), 0.30f);  // el azul casi negro
        // Fixed seed, so every bush gets the same yaw and scale on every run; scale ranges from
        // 0.85 to 1.2.
        System.Random rng = new System.Random(5);
        Vector2[] posiciones = new[] {new Vector2(0f, 0f), new Vector2(0.75f, 0.3f), new Vector2(-0.7f, 0.45f),
                                      new Vector2(0.2f, 0.95f), new Vector2(-0.35f, -0.75f), new Vector2(1.35f, -0.35f),
                                      new Vector2(-1.4f, -0.2f), new Vector2(0.85f, 1.25f), new Vector2(-1f, 1.3f)};
        for (int i = 0; i < posiciones.Length; i++)
        {
            GameObject m = ModeloExtra("arandano", "arandano", e);
            // Bushes already placed in earlier iterations are kept.
            if (m == null) break;                                        // sin el modelo del arándano no hay matas
            foreach (MeshRenderer mr in m.GetComponentsInChildren<MeshRenderer>(true))
            {
                                                                         // el submesh más pequeño es el de las bayas:
                MeshFilter mf = mr.GetComponent<MeshFilter>();           // ese lleva el material oscuro y el resto
                Material[] mats = mr.sharedMaterials;                    // el de las hojas
                int frutaMat = 0;
                if (mf != null && mf.sharedMesh != null && mf.sharedMesh.subMeshCount > 1)
                    for (int s = 1; s < mf.sharedMesh.subMeshCount; s++)
                        if (mf.sharedMesh.GetSubMesh(s).indexCount < mf.sharedMesh.GetSubMesh(frutaMat).indexCount)
                            frutaMat = s;
                for (int s = 0; s < mats.Length; s++)
                    mats[s] = (mats.Length > 1 && s == frutaMat) ? baciaOscuro : frondeClaro;
                mr.sharedMaterials = mats;
            }
            Vector3 pos = AlSuelo(new Vector3(baya.x + posiciones[i].x, baya.y + 2f, baya.z + posiciones[i].y));
            m.transform.position = pos + Vector3.down * 0.02f;           // hundida un poco en el suelo
            m.transform.rotation = Quaternion.Euler(0f, (float)rng.NextDouble() * 360f, 0f);
            m.transform.localScale = Vector3.one * (0.85f + (float)rng.NextDouble() * 0.35f);
        }
        // --- el sendero y el hueco en el bosque ---
        Transform puerta = Buscar("Puerta_trasera"), arroyo = Buscar("P_arroyo");
        // Without the back door the bushes stay but no path, bridge, basket or bucket is built.
        if (puerta == null) return;
        Bounds puertaB = Caja(puerta.gameObject);
        Vector3 fuera = Eje(puertaB.center - CasaB().center);                    // hacia fuera de la casa
        Vector3 pasoP = baya - puertaB.center; pasoP.y = 0f;                     // el lado por el que sale
        Vector3 costado = Vector3.Cross(Vector3.up, fuera);
        // Flips the side axis toward the berries, so the path bends to the side they lie on.
        if (Vector3.Dot(costado, pasoP) < 0f) costado = -costado;
        // la ruta será una spline que pasa por estos puntos
        List<Vector3> brutos = new List<Vector3>();
        brutos.Add(puertaB.center + fuera * 0.7f);                                       // por la puerta
        brutos.Add(puertaB.center + fuera * 2.7f + costado * 0.3f);                      // y un poco hacia el lado
        brutos.Add(puertaB.center + fuera * 2.9f + costado * 3.9f);
        Vector3 entraArroyo, sale, u;
        if (arroyo != null)                                            // cruzando el arroyo por su eje
        {
            u = arroyo.forward; u.y = 0f; u.Normalize();
            entraArroyo = arroyo.position - u * 0.2f; sale = arroyo.position + u * 3.4f;
        }
        else                                                           // sin arroyo (no debería): una recta entre casa y bayas
        {
            u = pasoP.normalized; entraArroyo = puertaB.center + pasoP * EXTRA_SUSTO; sale = entraArroyo + u * 3f;
        }
        brutos.Add(Vector3.Lerp(brutos[2], entraArroyo, 0.5f) + costado * 0f - fuera * 1.2f);   // cruzando el bosque
        brutos.Add(entraArroyo - u * 2.5f);            // ya cerca del agua
        brutos.Add(entraArroyo);                       // la entrada al arroyo
        brutos.Add(sale);                              // y por la salida del arroyo, a campo abierto
        brutos.Add(sale + u * 2.2f);
        brutos.Add(baya - u * 1.5f);                   // y llega hasta las bayas
        // La ruta: la spline (Catmull-Rom), muestreada cada medio metro como mucho en cada tramo.
        List<Vector3> ctrl = new List<Vector3>();
        for (int i = 0; i < brutos.Count - 1; i++)
        {
            // Clamping the indices repeats the first and last points, so the curve still starts
            // and ends exactly on them.
            Vector3 p0 = brutos[Mathf.Max(0, i - 1)], p1 = brutos[i], p2 = brutos[i + 1], p3 = brutos[Mathf.Min(brutos.Count - 1, i + 2)];
            // At least two samples per segment; a 1.3 m segment gives ceil(2.6) = 3 samples, about
            // 0.43 m apart.
            int pasos = Mathf.Max(2, Mathf.CeilToInt((p2 - p1).magnitude / 0.5f));
            for (int s = 0; s < pasos; s++)
            {
                // t never reaches 1, so a segment's end is not added twice as the next one's
                // start; the last point is added after the loop.
                float t = s / (float)pasos;
                ctrl.Add(0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t
                              + (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t));
            }
        }
        ctrl.Add(brutos[brutos.Count - 1]);
        // la textura: una tira de tierra batida, fundida hacia los lados
        Texture2D tierra = new Texture2D(64, 256, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Repeat, name = "Sendero" };
        Color32[] px = new Color32[64 * 256];
        System.Random ruido = new System.Random(9);
        for (int y = 0; y < 256; y++)
            for (int x = 0; x < 64; x++)
            {
                // min(t, 1-t) * 3.4 reaches 1 about 0.29 of the width from each edge, so the
                // centre 40% is fully opaque and alpha drops to zero at both edge columns.
                float t = x / 63f, banda = Mathf.SmoothStep(0f, 1f, Mathf.Min(t, 1f - t) * 3.4f);    // fundido hacia los lados
                float tierraL = Mathf.PerlinNoise(x * 0.21f, y * 0.11f), grano = (float)ruido.NextDouble();
                // In the centre the alpha lies between 0.62 and 1.12 before the grain takes up to
                // 0.12 off; the clamp keeps it within 0..1.
                float alfa = Mathf.Clamp01(banda * (0.62f + tierraL * 0.5f) - grano * 0.12f);
                float brillo = 0.55f + tierraL * 0.35f + grano * 0.12f;
                px[y * 64 + x] = new Color(0.20f * brillo, 0.155f * brillo, 0.115f * brillo, alfa);
            }
        // The texture was created with mipmaps, so Apply(true) rebuilds them from the new pixels.
        tierra.SetPixels32(px); tierra.Apply(true);
        Material matSendero = MatLitTransparente(tierra, Color.white);
        matSendero.name = "Sendero";
        // la cinta: cada muestra da dos vértices, a uno y otro lado del eje
        List<Vector3> v = new List<Vector3>(); List<Vector2> uv = new List<Vector2>(); List<int> tris = new List<int>();
        float dist = 0f; int tramo = 0;
        for (int i = 0; i < ctrl.Count; i++)
        {
            Vector3 p = ctrl[i];
            // Samples lying more than 0.25 m past the stream entrance and more than 0.45 m before
            // the exit count as over the water.
            bool adentro = Vector3.Dot(p - entraArroyo, u) > 0.25f && Vector3.Dot(p - sale, u) < -0.45f;   // sobre el arroyo
            // Central difference, clamped at both ends, so end samples use a one-sided direction.
            Vector3 al = ctrl[Mathf.Min(ctrl.Count - 1, i + 1)] - ctrl[Mathf.Max(0, i - 1)];
            al.y = 0f; al.Normalize(); Vector3 cos = Vector3.Cross(Vector3.up, al);
            // Distance is added before the skip, so the texture continues across the gap instead
            // of restarting.
            if (i > 0) dist += (ctrl[i] - ctrl[i - 1]).magnitude;
            // Resetting the counter stops a quad from joining the last sample before the water to
            // the first one after it.
            if (adentro) { tramo = 0; continue; }                                             // sobre el agua no se pone nada
            // The half-width varies between 0.4 and 0.6 m along the path.
            float media = 0.5f + 0.1f * Mathf.Sin(dist * 0.9f);                                // media anchura, algo variable
            foreach (int lado in new[] {-1, 1})
            {
                Vector3 vert = AlSuelo(p + cos * lado * media + Vector3.up);
                v.Add(vert + Vector3.up * 0.025f);                  // un poco por encima del suelo
                // U is 0 or 1 across the strip; V grows by 0.33 per metre, so the texture repeats
                // about every 3 m.
                uv.Add(new Vector2(lado >= 0 ? 1 : 0, dist * 0.33f));
            }
            if (tramo > 0)
            {
                // The previous pair sits at Count-4 and -3 and the new pair at -2 and -1; these
                // two triangles join them into a quad.
                int a0 = v.Count - 4;
                tris.AddRange(new[] {a0, a0 + 2, a0 + 1, a0 + 1, a0 + 2, a0 + 3});
            }
            tramo++;
        }
        Mesh malla = new Mesh { name = "Sendero" };
        malla.SetVertices(v); malla.SetUVs(0, uv); malla.SetTriangles(tris, 0); malla.RecalculateNormals(); malla.RecalculateBounds();
        // Only the first vertex's normal is checked; an empty mesh has no normals and is left as
        // it is.
        if (malla.normals.Length > 0 && malla.normals[0].y < 0f)            // mira hacia abajo: se da la vuelta a los triángulos
        {
            for (int t = 0; t + 2 < tris.Count; t += 3) { int tmp = tris[t + 1]; tris[t + 1] = tris[t + 2]; tris[t + 2] = tmp; }
            malla.SetTriangles(tris, 0); malla.RecalculateNormals();
        }
        GameObject cinta = new GameObject("Sendero");
        cinta.transform.SetParent(e, true);
        cinta.AddComponent<MeshFilter>().sharedMesh = malla;
        MeshRenderer mrSendero = cinta.AddComponent<MeshRenderer>();
        mrSendero.sharedMaterial = matSendero;
        mrSendero.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // el bosque: se aparta lo que estorba en el paso del sendero y sobre las matas
        GameObject bosque = GameObject.Find("Bosque");
        int apartados = 0;
        if (bosque != null) foreach (Transform arbol in bosque.transform)
        {
            // Trees already hidden are skipped and are not counted again.
            if (!arbol.gameObject.activeSelf) continue;
            Vector3 sobre = arbol.position; bool tapado = false;
            float radio = arbol.name.StartsWith("Pino") ? 1.5f : 1f;             // el pino es más ancho
            // Every second sample is tested; pines need 1.5 m of clearance and other trees 1 m.
            for (int i = 0; i < ctrl.Count && !tapado; i += 2)
            {
                Vector3 d = ctrl[i] - sobre; d.y = 0f;
                if (d.sqrMagnitude < radio * radio) tapado = true;
            }
            // Trees within 0.8 m of a bush in plan are also hidden.
            foreach (Vector2 a in posiciones) { Vector3 d = new Vector3(baya.x + a.x, 0f, baya.z + a.y) - sobre;          // ni encima de la mata
                d.y = 0f; if (d.sqrMagnitude < 0.8f * 0.8f) tapado = true; }
            if (tapado) { arbol.gameObject.SetActive(false); apartados++; }
        }
        // las tablas del arroyo: dos tablones de orilla a orilla
        Material matTablas = MatDe("Tablas_viejas", new Color(0.30f, 0.25f, 0.20f), 0.15f);
        Vector3 fuerte = Vector3.Cross(Vector3.up, u);
        // The bank points sit 0.35 m past the entrance and 0.55 m before the exit along the stream
        // axis.
        Vector3 bancoA = AlSuelo(entraArroyo + u * 0.35f + Vector3.up), bancoB = AlSuelo(sale - u * 0.55f + Vector3.up);
        // Adding 0.5 m lets each plank rest 0.25 m onto each bank.
        Vector3 medio = (bancoA + bancoB) * 0.5f; float largo = (bancoB - bancoA).magnitude + 0.5f;
        // Two planks 0.34 m apart, each with a small opposite yaw, so they do not look perfectly
        // parallel.
        foreach (var tabla in new[] {new {dl = -0.17f, giro = 2.5f}, new {dl = 0.17f, giro = -3f}})
        {
            Vector3 dir = (bancoB - bancoA).normalized;
            Pieza(e, "Tablon_arroyo", medio + fuerte * tabla.dl + Vector3.up * 0.075f, new Vector3(0.30f, 0.05f, largo),
                  matTablas, 0.008f, Quaternion.LookRotation(dir, Vector3.up) * Quaternion.Euler(0f, tabla.giro, 0f), 1.2f);
        }
        // y un travesaño de apoyo en cada orilla
        foreach (Vector3 apoyo in new[] {bancoA - u * 0.1f, bancoB + u * 0.1f})
            Pieza(e, "Tablon_apoyo", apoyo + Vector3.up * 0.02f, new Vector3(0.9f, 0.09f, 0.16f),
                  matTablas, 0.012f, Quaternion.LookRotation(u, Vector3.up), 1.2f, false);
        // la cesta y el cubo: copias sin colisión ni interacción, puestas junto a las matas
        foreach (var lugar in new[] {new {nombre = "Cesta_mantas", ladoTab = 1.25f, lado = -1.25f, giro = 30f},
                                     new {nombre = "Cubo", ladoTab = -1.30f, lado = -1.05f, giro = 70f}})
        {
            Transform t = Buscar(lugar.nombre);
            if (t != null)
            {
                // The copy keeps the original's world pose, so the offset below is measured from
                // where the original stands.
                GameObject objeto = Instantiate(t.gameObject, e, true);
                objeto.name = lugar.nombre + "_arandanos";
                // Destroy takes effect at the end of the frame, so the components are still
                // present for the rest of this method.
                foreach (Collider c in objeto.GetComponentsInChildren<Collider>(true)) Destroy(c);
                foreach (Interactuable inter in objeto.GetComponentsInChildren<Interactuable>(true)) Destroy(inter);
                // The rotation is applied before measuring, so the bounds used for placement are
                // those of the turned copy.
                objeto.transform.rotation = Quaternion.Euler(0f, lugar.giro, 0f) * objeto.transform.rotation;
                Bounds b0 = Caja(objeto);
                Vector3 para = AlSuelo(baya + u * lugar.lado + fuerte * lugar.ladoTab + Vector3.up * 2f);
                // Centres the copy on the target point in plan and puts its lowest point on the
                // ground.
                objeto.transform.position += new Vector3(para.x - b0.center.x, para.y - b0.min.y, para.z - b0.center.z);
            }
        }
        Debug.Log("[Tarde] arándanos: " + posiciones.Length + " matas, sendero de " + dist.ToString("0") + " m, "
                  + apartados + " árboles apartados");
    }

    // --- paso 6: la cocina nueva: se apagan la vieja y su fregadero, se pone el mueble de cocina en su sitio, el seno
    // y el grifo dentro de él, y la cocina eléctrica a un lado con el fogón encima.
    private void CocinaNueva()
    {
        Transform encimera = Buscar("Encimera_mueble"), tablero = Buscar("Encimera_tablero"), grifoT = Buscar("Fregadero");
        if (encimera == null) return;                                    // no hay cocina vieja: nada de nada
        Bounds mueble = Caja(encimera.gameObject);
        Vector3 en = mueble.center;

        // Eje de profundidad (de la casa hacia la vieja), su inverso y uno lateral.
        Bounds b = CasaB();
        // ge points from the house centre toward the old unit, gf is the opposite (into the room),
        // gl is the sideways axis.
        Vector3 ge = Eje(en - b.center), gf = -ge, gl = Vector3.Cross(Vector3.up, gf);
        // Position of the old unit's back face along ge; the new unit and the stove are aligned to
        // it.
        float carad = Vector3.Dot(mueble.center, ge) + Mathf.Abs(Vector3.Dot(mueble.extents, ge));   // cara de atrás de la vieja

        // Fuera la vieja y el fregadero: se apagan sus renderers.
        foreach (Transform viejo in new[] {encimera, tablero, grifoT})
            if (viejo != null) foreach (Renderer r in viejo.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
        GameObject pila = GameObject.Find("Pila_esmalte");               // la cubeta de esmalte del fregadero viejo
        if (pila != null) pila.SetActive(false);

        // --- los materiales ---
        Material mueblePintado = new Material(MatDe("Tablones_dentro", new Color(0.50f, 0.48f, 0.42f), 0.15f)) { name = "Mueble_pintado" };
        mueblePintado = MatColor("Mueble_pintado", new Color(0.56f, 0.55f, 0.46f), 0.32f);
        Material encimeraMat = MatDe("Encimera", new Color(0.30f, 0.22f, 0.16f), 0.15f);
        Material zocalo = MatColor("Mueble_zocalo", new Color(0.060f, 0.055f, 0.050f), 0.20f);
        Material metal = MatColor("Grifo_cromo", new Color(0.60f, 0.61f, 0.63f), 0.82f, 0.9f);
        Material pilaMat = MatColor("Pila_esmalte", new Color(0.82f, 0.82f, 0.77f), 0.72f);
        Material hueco = MatColor("Hueco", new Color(0.01f, 0.01f, 0.01f), 0f);   // negro de los huecos

        // --- el mueble: el prefab de Extras, con los materiales cambiados según el nombre de los que trae ---
        GameObject mp = ModeloExtra("mueble_cocina", null, null, false);
        if (mp == null) return;                                            // sin él no hay cocina nueva
        mp.name = "Mueble_cocina";
        foreach (MeshRenderer r in mp.GetComponentsInChildren<MeshRenderer>(true))
        {
            r.GetComponent<MeshFilter>();
            Material[] mats = r.sharedMaterials;
            Material[] was = Resources.Load<GameObject>("Extras/mueble_cocina").GetComponentsInChildren<MeshRenderer>(true)[0].sharedMaterials;  // cómo venía (mismo orden), para distinguirlos
            for (int i = 0; i < mats.Length; i++)
            {
                // A slot missing from the source asset, or one without a material, gets an empty
                // name and so the painted material.
                string quien = i < was.Length && was[i] != null ? was[i].name : "";
                // The first matching word wins, in the order tablero, zocalo, metal, pila, hueco.
                mats[i] = quien.Contains("tablero") ? encimeraMat : quien.Contains("zocalo") ? zocalo : quien.Contains("metal") ? metal : quien.Contains("pila") ? pilaMat : quien.Contains("hueco") ? hueco : mueblePintado;
            }
            r.sharedMaterials = mats;
        }
        // With the pose reset, the bounds centre gives the mesh's offset from its pivot.
        mp.transform.position = Vector3.zero; mp.transform.rotation = Quaternion.identity;   // de cero
        Bounds qb = Caja(mp);                                            // hacia donde cae su centro, se gira hacia la sala
        Vector3 centro = qb.center; centro.y = 0f;
        // Turns the model so its pivot-to-centre direction faces the room; a centre within 1 mm of
        // the pivot leaves it unrotated.
        if (centro.sqrMagnitude > 1e-6f) mp.transform.rotation = Quaternion.FromToRotation(centro.normalized, gf);
        // Bounds are measured again after each move, because every step changes them.
        qb = Caja(mp);                                                    // centrado sobre la vieja en planta
        mp.transform.position += new Vector3(en.x - qb.center.x, 0f, en.z - qb.center.z);
        qb = Caja(mp);
        float carap = Vector3.Dot(qb.center, ge) + Mathf.Abs(Vector3.Dot(qb.extents, ge));
        // Puts the back face flush with the old unit's back face and the bottom on the floor.
        mp.transform.position += ge * (carad - carap) + Vector3.up * (CasaSuelo(mueble) - qb.min.y);  // cara de atrás a ras de la vieja, pisa el suelo
        // Reparenting after placement keeps the world pose.
        if (encimera.parent) mp.transform.SetParent(encimera.parent, true);
        qb = Caja(mp);

        // --- el seno y el grifo ---
        float huecoAlto = CasaSuelo(mueble) + 0.91f;                     // el canto del mueble
        senoFondo = new Vector3(mueble.center.x, huecoAlto - 0.168f, mueble.center.z) + gf * Vector3.Dot(qb.center - mueble.center, gf);
        // Sets the depth coordinate to exactly 0.33 m in from the back face, whatever it was
        // before; the height is 0.742 m above the floor.
        senoFondo += ge * (Vector3.Dot(senoFondo, ge) - (carad - 0.33f)) * -1;
        // The spout tip is 8.7 cm toward the back and 37 cm above the basin bottom.
        grifoBoca = senoFondo + ge * 0.087f + Vector3.up * 0.37f;      // la punta del caño
        if (grifoT)
        {
            // el fregadero se baja hasta que su borde de arriba queda en el fondo del seno, sin colisiones sólidas
            Bounds gb = Caja(grifoT.gameObject);
            grifoT.position += new Vector3(senoFondo.x - gb.center.x, senoFondo.y - gb.max.y, senoFondo.z - gb.center.z);
            // Trigger colliders stay enabled.
            foreach (Collider c in grifoT.GetComponentsInChildren<Collider>()) if (!c.isTrigger) c.enabled = false;
        }

        // --- la cocina eléctrica ---
        Transform estufa = Buscar("Estufa_cocina");
        if (estufa)                                                       // fuera la estufa vieja
        {
            foreach (Renderer r in estufa.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            foreach (Collider c in estufa.GetComponentsInChildren<Collider>(true)) c.enabled = false;
        }
        float ancho = Mathf.Abs(Vector3.Dot(qb.extents, gl));           // la media anchura del mueble
        // se monta al lado del mueble, en el lado donde estaba la estufa vieja
        float comoMoll (Bounds horno) => Mathf.Sign(Vector3.Dot(horno.center - qb.center, gl));
        float lado = estufa ? comoMoll(Caja(estufa.gameObject)) : 1f;
        // The stove centre is 0.27 m beyond the unit's side edge.
        Vector3 venga = qb.center + gl * lado * (ancho + 0.27f);
        venga.y = CasaSuelo(mueble);
        GameObject moll = ModeloExtra("cocina", "cocina", null, false);
        if (moll == null) return;                                       // sin el prefab de la estufa: cocina sin ella
        moll.name = "Cocina_electrica";
        cocinaT = moll.transform;
        moll.transform.position = venga;
        moll.transform.rotation = Quaternion.LookRotation(gf, Vector3.up) * Quaternion.Euler(0f, PruebaGiroCocina, 0f);
        Bounds mb = Caja(moll);                                      // cara de atrás casi a ras de la vieja, pisa el suelo
        float carada = Vector3.Dot(mb.center, ge) + Mathf.Abs(Vector3.Dot(mb.extents, ge));
        // The stove's back face stops 1 cm short of the old back face.
        moll.transform.position += ge * (carad - 0.01f - carada) + Vector3.up * (venga.y - mb.min.y);
        if (encimera.parent) moll.transform.SetParent(encimera.parent, true);
        mb = Caja(moll);
        // un solo bloque físico del tamaño de la caja de la cocina
        BoxCollider dura = moll.AddComponent<BoxCollider>();
        // Collider values are local; the absolute values undo sign flips that come from the
        // rotation.
        dura.center = moll.transform.InverseTransformPoint(mb.center);
        Vector3 medida = moll.transform.InverseTransformVector(mb.size);
        dura.size = new Vector3(Mathf.Abs(medida.x), Mathf.Abs(medida.y), Mathf.Abs(medida.z));
        // El sitio del fuego: sobre la placa, 13 cm hacia la sala y 11.5 cm hacia el lado del mueble
        sitioFogon = new Vector3(mb.center.x, mb.max.y - 0.006f, mb.center.z) + gf * 0.130f - gl * lado * 0.115f;
        foreach (MeshRenderer mr in moll.GetComponentsInChildren<MeshRenderer>(true))
        {
            Material[] mats = mr.sharedMaterials;
            // Only renderers with several slots change, and only their last slot becomes the
            // glass.
            if (mats.Length > 1)
            {
                Material cristal = MatColor("Horno_cristal", new Color(0.020f, 0.020f, 0.020f), 0.90f);    // negro con brillo
                mats[mats.Length - 1] = cristal;
                mr.sharedMaterials = mats;
            }
        }

        // La jarra junto a la estufa, al alcance de la mano.
        Transform jarra = Buscar("Jarra_estufa");
        if (jarra)
        {
            Bounds jb = Caja(jarra.gameObject);
            // The jug sits 0.52 m further out to the side and 0.2 m toward the room from the
            // stove's base point.
            Vector3 para = venga + lado * gl * 0.52f + gf * 0.200f;
            jarra.position += new Vector3(para.x - jb.center.x, venga.y - jb.min.y, para.z - jb.center.z);
        }

        // El fuego con la olla, sobre la placa, con su trigger ajustado.
        if (objetos.TryGetValue("fuego_olla", out Interactuable vasija) && vasija != null)
        {
            // Unparenting first means the position and rotation set next are world values.
            vasija.transform.SetParent(null, true);
            vasija.transform.position = sitioFogon;
            BoxCollider cajaOlla = vasija.GetComponent<BoxCollider>();
            // The trigger box is 0.5 × 0.45 × 0.5 m, raised 0.15 m so it covers the pot above the
            // plate.
            if (cajaOlla) { cajaOlla.center = new Vector3(0f, 0.15f, 0f); cajaOlla.size = new Vector3(0.50f, 0.45f, 0.50f); }
            vasija.transform.rotation = Quaternion.identity;
            vasija.accionES = "Poner la olla en el fogón"; vasija.accionEN = "Put the pot on the burner";
        }

        // --- el fogón: un disco negro que se enciende de rojo cuando hay fuego ---
        matFogon = MatColor("Fogon_rojo", new Color(0.05f, 0.05f, 0.05f), 0.3f);
        // Emission is switched on here with black, so lighting the plate later only has to change
        // the colour.
        matFogon.EnableKeyword("_EMISSION"); matFogon.SetColor("_EmissionColor", Color.black);
        GameObject fogon = PiezaTorno(null, "Fogon_placa", Vector3.zero,
            new[] {new Vector2(0f, 0.0015f), new Vector2(0.072f, 0.0015f), new Vector2(0.074f, 0f)}, matFogon, true);
        fogon.transform.position = sitioFogon + Vector3.up * 0.004f;     // un poco por encima de la placa
        // As a child of the stove it moves with it, keeping its current world pose.
        fogon.transform.SetParent(moll.transform, true);                 // de la estufa, así va con ella
        Debug.Log("[Tarde] cocina nueva: mueble en " + qb.center + ", fogón en " + sitioFogon);
    }

    // el suelo bajo el mueble: la altura de la marca del salón si el borde de abajo cuadra con ella, si no ese borde
    private float CasaSuelo(Bounds b)
    {
        float porPunto = puntoSalon ? puntoSalon.position.y : 0f;        // la marca del salón
        // Snaps to the mark's height when the bottom is within 10 cm of it.
        return Mathf.Abs(b.min.y - porPunto) < 0.1f ? porPunto : b.min.y;
    }

    // La placa encendida según el nivel del fuego.
    public void FogonEncendido(float nivel)
    {
        // nivel 1 gives an emission of (2.6, 0.416, 0.078) and 0 gives black; the value is not
        // clamped, so above 1 it glows brighter.
        if (matFogon) matFogon.SetColor("_EmissionColor", new Color(1f, 0.16f, 0.03f) * (nivel * 2.6f));
    }
}
