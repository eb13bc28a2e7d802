using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Guion : MonoBehaviour
{
    // =====================================================================
    //  EL CAMINO POR DENTRO DE LA CASA
    //
    //  La casa se mete por dentro y cruza varias salas: A* sobre una rejilla, y después el camino se suaviza cruzando
    //  derecho donde no hay nada en medio.
    // =====================================================================

    private List<Vector3> CaminoDentro(Vector3 desde, Vector3 hasta, float y)
    {
        // Any early exit or caught exception returns this straight two-point line.
        List<Vector3> ruta = new List<Vector3> { desde, hasta };
        try
        {
            const float R = 0.23f;
            const float U = 0.2f; // píxel fino: en una jamba o un quicio de pared sobran menos de 20cm
            List<Bounds> extras = new List<Bounds>();
            Transform cama = Buscar("Cama");
            if (cama)
            {
                foreach (Renderer r in cama.GetComponentsInChildren<Renderer>())
                {
                    if (r.enabled && r.bounds.size.y > 0.1f) extras.Add(r.bounds);
                }
            }

            // Cristales y tiendas, que no se detectan como colisión pero sí estorban y a veces no descansan en el suelo.
            GameObject casaGO = GameObject.Find("Casa_llena_1811");
            if (casaGO)
            {
                foreach (Renderer r in casaGO.GetComponentsInChildren<Renderer>())
                {
                    Bounds b = r.bounds;
                    if (b.size.x < 4f && b.size.z < 4f && b.size.y > 0.12f) extras.Add(b);
                }
            }

            List<Transform> ignorar = new List<Transform>();
            if (imitador) ignorar.Add(imitador.transform);
            if (Jugador.I) ignorar.Add(Jugador.I.transform);

            // The grid spans both points plus 3 m on every side. For points 10 m apart in x and 4
            // m in z, that gives 16/0.2 = 80 by 10/0.2 = 50, or 4000 cells.
            float x0 = Mathf.Min(desde.x, hasta.x) - 3f;
            float z0 = Mathf.Min(desde.z, hasta.z) - 3f;
            int nx = Mathf.CeilToInt((Mathf.Max(desde.x, hasta.x) + 3f - x0) / U);
            int nz = Mathf.CeilToInt((Mathf.Max(desde.z, hasta.z) + 3f - z0) / U);
            // Above 60000 cells the straight line is returned instead of searching.
            if (nx * nz > 60000) return ruta;
            // Cell state cache: 0 not yet checked, 1 free, 2 blocked. A cell is indexed as ix + iz
            // * nx.
            sbyte[] est = new sbyte[nx * nz];

            bool Libre(Vector3 p)
            {
                foreach (Bounds c in extras)
                {
                    // Renderer boxes only block inside the band from y + 0.2 to y + 1.5. They are
                    // widened by the same 0.23 m as the capsule radius R.
                    if (c.min.y < y + 1.5f && c.max.y > y + 0.2f &&
                        Mathf.Abs(p.x - c.center.x) < c.extents.x + .23f && Mathf.Abs(p.z - c.center.z) < c.extents.z + .23f)
                        return false;
                }
                // The capsule's lower sphere starts 0.3 m above y, so the floor itself never
                // blocks. All layers are tested and triggers are ignored.
                foreach (Collider c in Physics.OverlapCapsule(new Vector3(p.x, y + .3f + R, p.z), new Vector3(p.x, y + 1.6f, p.z),
                         R, ~0, QueryTriggerInteraction.Ignore))
                {
                    bool si = false;
                    for (int i = 0; i < ignorar.Count; i++)
                        if (c.transform.IsChildOf(ignorar[i])) { si = true; break; }
                    // Colliders under the player or the imitador do not block, and neither do
                    // colliders whose top is below y + 0.3, such as floor and thresholds.
                    if (!si && !(c.bounds.max.y < y + .3f)) return false;
                }
                return true;
            }

            Vector3 Pt(int ix, int iz) => new Vector3(x0 + (ix + .5f) * U, y, z0 + (iz + .5f) * U);

            // La rejilla se mira *a medida que se usa*: muchas celdas no se llegan a mirar porque el camino las rodea o
            // porque se gira antes.
            bool Lb(int ix, int iz)
            {
                // Cells outside the grid count as blocked, so the path never leaves it.
                if (ix < 0 || iz < 0 || ix >= nx || iz >= nz) return false;
                int k = ix + iz * nx;
                // Each cell is tested with physics at most once, and only when the search or a
                // sightline first touches it.
                if (est[k] == 0) est[k] = (sbyte)(Libre(Pt(ix, iz)) ? 1 : 2);
                return est[k] == 1;
            }

            (int ix, int iz) Celda(Vector3 p) => (Mathf.Clamp(Mathf.FloorToInt((p.x - x0) / U), 0, nx - 1),
                                                  Mathf.Clamp(Mathf.FloorToInt((p.z - z0) / U), 0, nz - 1));
            (int ix, int iz) Cerca((int, int) c)
            {
                if (Lb(c.Item1, c.Item2)) return c;
                // Searches square rings up to 8 cells (1.6 m) out for a free cell. (-1, -1) means
                // none was found.
                for (int r = 1; r <= 8; r++)
                for (int a = -r; a <= r; a++)
                for (int b = -r; b <= r; b++)
                    if (Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)) == r && Lb(c.Item1 + a, c.Item2 + b)) return (c.Item1 + a, c.Item2 + b);
                return (-1, -1);
            }

            // Se mira la recta entre dos celdas a pasos de 10cm: si alguna celda de en medio no está libre, no se ven.
            bool Visto(int a, int b)
            {
                Vector3 pa = Pt(a % nx, a / nx);
                Vector3 pb = Pt(b % nx, b / nx);
                // Samples every 10 cm, half a cell, so no cell crossed by the line is skipped. The
                // two end cells are not rechecked because they already lie on the path.
                int pasos = Mathf.CeilToInt(Vector3.Distance(pa, pb) / .1f);
                for (int s = 1; s < pasos; s++)
                {
                    (int ix, int iz) e = Celda(Vector3.Lerp(pa, pb, (float)s / pasos));
                    if (!Lb(e.ix, e.iz)) return false;
                }
                return true;
            }

            (int ix, int iz) A = Cerca(Celda(desde));
            (int ix, int iz) B = Cerca(Celda(hasta));
            if (A.ix < 0 || B.ix < 0)
            {
                Debug.Log("[Escondite] sin celda libre al principio o al final: en línea recta desde la puerta");
                return ruta; // sin destino a pie no se inventa un camino
            }

            // Straight-line distance in cells never exceeds the true cost with steps of 1 and
            // 1.4142, so the heuristic does not overestimate.
            float Heur(int ix, int iz) => Mathf.Sqrt((ix - B.ix) * (ix - B.ix) + (iz - B.iz) * (iz - B.iz));
            Dictionary<int, float> g = new Dictionary<int, float>();
            Dictionary<int, int> padre = new Dictionary<int, int>();
            List<int> abiertos = new List<int>();
            HashSet<int> cerrados = new HashSet<int>();

            int kA = A.ix + A.iz * nx;
            int kB = B.ix + B.iz * nx;
            g[kA] = 0f;
            abiertos.Add(kA);
            bool llego = false;
            int vueltas = 0;
            while (abiertos.Count > 0 && vueltas++ < 30000)
            {
                // The open list is scanned linearly for the lowest f, so each pick costs as much
                // as the list is long.
                int ip = 0;
                float fm = float.MaxValue;
                for (int i = 0; i < abiertos.Count; i++)
                {
                    float f = g[abiertos[i]] + Heur(abiertos[i] % nx, abiertos[i] / nx);
                    if (f < fm) { fm = f; ip = i; }
                }
                int c = abiertos[ip];
                abiertos.RemoveAt(ip);
                // The goal is accepted only when taken from the open list, not when first reached.
                if (c == kB) { llego = true; break; }
                cerrados.Add(c);
                int ix = c % nx, iz = c / nx;
                for (int a = -1; a <= 1; a++)
                for (int b = -1; b <= 1; b++)
                {
                    if (a == 0 && b == 0) continue;
                    int ox = ix + a, oz = iz + b;
                    if (!Lb(ox, oz)) continue;
                    // En diagonal sólo se pasa si caben las dos celdas de a lado, que si no se cuela por una esquina.
                    if (a != 0 && b != 0 && (!Lb(ix + a, iz) || !Lb(ix, iz + b))) continue;
                    int o = ox + oz * nx;
                    // Closed cells are never reopened.
                    if (cerrados.Contains(o)) continue;
                    float t = g[c] + (a != 0 && b != 0 ? 1.4142f : 1f);
                    if (!g.TryGetValue(o, out float ga) || t < ga)
                    {
                        g[o] = t;
                        padre[o] = c;
                        if (!abiertos.Contains(o)) abiertos.Add(o);
                    }
                }
            }

            // Si el raptor no alcanza el destino pedido, el camino se va igual hasta el punto de todos los visitados que
            // deja más cerca.
            if (!llego)
            {
                int mejor2 = -1;
                float mDist = float.MaxValue;
                // Picks the visited cell nearest the goal. mDist is in cells, so 12 cells are
                // reported as 2.4 m.
                foreach (int c in cerrados)
                {
                    float h = Heur(c % nx, c / nx);
                    if (h < mDist) { mDist = h; mejor2 = c; }
                }
                // If nothing got closer than the start, the straight line is kept.
                if (mejor2 < 0 || mejor2 == kA)
                {
                    Debug.Log("[Escondite] sin camino por la rejilla: en línea recta desde la puerta");
                    return ruta;
                }
                Debug.Log("[Escondite] el sitio pedido no se alcanza: se queda a " + (mDist * U).ToString("0.0") + " m");
                kB = mejor2;
                hasta = Pt(kB % nx, kB / nx);
            }

            List<int> camino = new List<int>();
            // Walks the parent links back from the goal. Every cell reached through the search has
            // a parent, and only kA lacks one, so the loop ends there. If start and goal share a
            // cell, the path is that single cell.
            for (int c = kB; ; c = padre[c]) { camino.Add(c); if (c == kA) break; }
            camino.Reverse();
            List<Vector3> suave = new List<Vector3> { Pt(camino[0] % nx, camino[0] / nx) };

            // Paso suave: donde no hay nada en medio se cruza derecho.
            for (int i = 0, j; i < camino.Count - 1; i = j)
            {
                j = camino.Count - 1;
                while (j > i + 1 && !Visto(camino[i], camino[j]))
                    j--;
                suave.Add(Pt(camino[j] % nx, camino[j] / nx));
            }

            // Si en vez de una casilla el pedido era un punto suelto, al final se sale a él.
            if (Lb(Celda(hasta).ix, Celda(hasta).iz)) suave[suave.Count - 1] = hasta;
            return suave;
        }
        catch (Exception e) { Debug.LogWarning("[Escondite] camino: " + e.Message); }
        return ruta;
    }

    // =====================================================================
    //  ESCONDITE TRAS UN PINO
    //
    //  Lo que se pidió: detrás del árbol visto desde el jugador, no en medio y no en el suelo descubierto.
    //
    //  1. De los pinos, sólo los que están delante del ojo, entre CintaPinoMin y 20 metros; sin contar el del choque.
    //  2. Se descartan los tapados por otro pino.
    //  3. Del más cercano al más lejano, con al menos 4 metros entre uno y otro, el sitio detrás de su tronco y a un
    //     costado, primero a un lado y luego al otro.
    // =====================================================================

    private List<Vector3> SitiosTrasPinos(Vector3 ojo, Vector3 frente, int cuantos)
    {
        List<Vector3> sitios = new List<Vector3>();
        frente.y = 0f;
        // With a forward direction shorter than 0.1 m on the ground, fueraCasa is used instead.
        if (frente.sqrMagnitude < .01f) frente = fueraCasa;
        frente.Normalize();

        // Sólo *el tronco*: "Pino_choque" es el árbol donde se despeña el coche y no cuenta. Y tiene que verse.
        List<Vector3> pinos = new List<Vector3>();
        foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
        {
            if (!t.name.StartsWith("Pino") || t.name == "Pino_choque") continue;
            if (!t.GetComponentInChildren<Renderer>()) continue;
            pinos.Add(t.position);
        }

        List<(float dist, Vector3 p)> visibles = new List<(float, Vector3)>();
        foreach (Vector3 p in pinos)
        {
            Vector3 d = p - ojo;
            d.y = 0f;
            float m = d.magnitude;
            if (m < CintaPinoMin || m > 20f || Vector3.Angle(frente, d) > CintaCono) continue;

            bool tapado = false;
            Vector3 dn = d / m;
            foreach (Vector3 q in pinos)
            {
                if (q == p) continue;
                Vector3 dq = q - ojo;
                dq.y = 0f;
                // par is how far along the sightline the other tree lies. Only trees more than 1 m
                // from the eye and at least 1.2 m short of the target can hide it, and only if
                // they are within 1.1 m of the line.
                float par = Vector3.Dot(dq, dn);
                if (par <= 1f || par >= m - 1.2f) continue; // sólo si va *antes* que él, con margen del choque
                if ((dq - dn * par).magnitude < 1.1f) { tapado = true; break; }
            }
            if (!tapado) visibles.Add((m, p));
        }
        visibles.Sort((a, b) => a.dist.CompareTo(b.dist));

        // Starts low so the nearest visible tree always passes the 4 m spacing.
        float ultimaDist = -99f;
        int lado = 1; // primero a un lado, luego al otro, para que no vaya siempre la cinta torciendo hacia una misma parte
        foreach ((float dist, Vector3 pino) in visibles)
        {
            // Spacing is measured in distance from the eye against the last accepted tree, not
            // sideways.
            if (dist < ultimaDist + 4f) continue; // que no salgan dos sitios corridos uno del otro
            ultimaDist = dist;

            Vector3 fuera = pino - ojo;
            fuera.y = 0f;
            fuera.Normalize();
            // The side flips only when a spot is accepted.
            Vector3 costado = Vector3.Cross(Vector3.up, fuera) * lado;
            lado = -lado;
            // 0.28 m past the trunk centre, away from the eye, then CintaAsoma to the side.
            sitios.Add(AlSuelo(pino + fuera * 0.28f + costado * CintaAsoma));
            if (sitios.Count >= cuantos) break;
        }
        Debug.Log("[Cinta] pinos a la vista: " + visibles.Count + " de " + pinos.Count + " · sitios: " + sitios.Count);
        return sitios;
    }

    /// <summary>El pedido está en campo abierto, y campo abierto no tapa nada: se le busca el árbol más cercano y se pone detrás
    /// de él, que es lo que el jugador ya vio varias veces.</summary>
    private Vector3 JuntoAPino(Vector3 sitio, Vector3 ojo, float radio = 6f)
    {
        try
        {
            Vector3 mejor = Vector3.zero;
            // Only trees within radio of the spot count. The limit shrinks as nearer ones are
            // found, leaving the nearest.
            float mejorD = radio;
            bool halloPino = false;
            Bounds casa = CasaB();
            casa.Expand(4f);
            foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            {
                if (!t.name.StartsWith("Pino") || t.name == "Pino_choque") continue;
                if (!t.GetComponentInChildren<Renderer>()) continue;
                Vector3 p = t.position;
                Vector3 dj = p - sitio;
                dj.y = 0f;
                // Ni los pinos a menos de 9 metros del jugador ni los que quedan junto a la casa.
                Vector3 dojo = p - ojo;
                dojo.y = 0f;
                // The house box is widened 4 m and tested at its own centre height, so only ground
                // position decides.
                if (dj.magnitude >= mejorD || dojo.magnitude < 9f || casa.Contains(new Vector3(p.x, casa.center.y, p.z))) continue;
                mejorD = dj.magnitude;
                mejor = p;
                halloPino = true;
            }
            if (!halloPino) return sitio;

            // Al otro lado del tronco, a un paso, y no en el centro mismo del pino.
            Vector3 fuera = mejor - ojo;
            fuera.y = 0f;
            fuera.Normalize();
            Vector3 costado = Vector3.Cross(Vector3.up, fuera);
            // Sidesteps toward the side where the requested spot already was.
            if (Vector3.Dot(costado, sitio - mejor) < 0f) costado = -costado;
            Vector3 nuevo = mejor + fuera * 0.28f + costado * CintaAsoma;
            // Casts from 30 m above over 60 m. With no hit, the spot's height is kept.
            if (Physics.Raycast(nuevo + Vector3.up * 30f, Vector3.down, out RaycastHit h, 60f,
                    ~0, QueryTriggerInteraction.Ignore))
                nuevo = h.point;
            else
                nuevo.y = sitio.y;
            Debug.Log("[Figura] arrimada a un pino: " + sitio.ToString("F1") + " -> " + nuevo.ToString("F1"));
            return nuevo;
        }
        catch (Exception e) { Debug.LogWarning("[Figura] JuntoAPino: " + e.Message); }
        return sitio;
    }

    /// <summary>Cambia el saco por el modelo de verdad y el pienso del cuenco por un montón de bolitas.</summary>
    private void SacoDeVerdad()
    {
        if (!sacoGO) return;
        // Sin modelo se queda como está y el juego sigue entero.
        GameObject m = ModeloExtra("saco", "saco", sacoGO.transform, false);
        if (!m) return;
        foreach (Renderer r in sacoGO.GetComponentsInChildren<Renderer>(true))
        {
            if (!r.transform.IsChildOf(m.transform)) Destroy(r.gameObject);
        }
        m.transform.localPosition = new Vector3(0f, 0f, 0.05f);
        m.transform.localRotation = Quaternion.Euler(0f, 200f, 0f);
        m.transform.localScale = Vector3.one * 0.92f;
        // sharedMaterial is changed for every object that uses that material.
        foreach (Renderer r in m.GetComponentsInChildren<Renderer>()) r.sharedMaterial.SetFloat("_Smoothness", 0.25f);

        // El pienso es un montón de bolitas en el sitio del cuenco lleno, que se queda oculto hasta que se echa.
        if (cuencoLleno)
        {
            Transform padre = cuencoLleno.transform.parent;
            Vector3 donde = cuencoLleno.transform.position;
            // The reference is moved to the new pile before the old one is destroyed. The pile
            // stays hidden until EcharPienso.
            GameObject viejo = cuencoLleno;
            Transform nuevo = Monton(padre, donde + Vector3.up * 0.026f, 0.105f, 0.03f,
                new Color(0.3f, 0.17f, 0.08f), 70, 0.013f, new Color(0.42f, 0.25f, 0.11f));
            nuevo.name = "Pienso_bolitas";
            cuencoLleno = nuevo.gameObject;
            cuencoLleno.SetActive(false);
            Destroy(viejo);
        }
    }

    private IEnumerator EcharPienso()
    {
        if (!cuencoLleno) yield break;
        Vector3 sobre = cuencoLleno.transform.parent ? cuencoLleno.transform.parent.position : cuencoLleno.transform.position;
        ParticleSystem ps = Trocitos(sobre + Vector3.up * 0.42f, new Color(0.36f, 0.2f, 0.09f), 0.013f, 60f, 0.03f);
        ps.Play();
        Sonar("pienso", 0.9f);
        cuencoLleno.SetActive(true);
        // Sube él solo, como el bebedero del agua.
        Vector3 t0 = cuencoLleno.transform.localScale;
        cuencoLleno.transform.localScale = new Vector3(t0.x, 0.02f, t0.z);
        for (float t = 0f; t < 1f; t += Time.deltaTime / 1.3f)
        {
            cuencoLleno.transform.localScale = new Vector3(t0.x, Mathf.Lerp(0.02f, t0.y, t), t0.z);
            yield return null;
        }
        // The loop stops short of t = 1, so the full scale is set here.
        cuencoLleno.transform.localScale = t0;
        ps.Stop();
        // Destroyed 2 s later so the particles already emitted can finish.
        Destroy(ps.gameObject, 2f);
    }

    // =====================================================================
    //  PRODUCTOS EN LAS ESTANTERÍAS DE LA TIENDA
    // =====================================================================

    private void ProductosTienda()
    {
        Transform raiz = new GameObject("Productos_tienda").transform;
        raiz.SetParent(raizRemate, false);

        // Baldas = mallas que traen el nombre del modelo de estantería.
        List<MeshFilter> marcos = new List<MeshFilter>();
        foreach (MeshFilter mf in UnityEngine.Object.FindObjectsByType<MeshFilter>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (mf.sharedMesh && mf.sharedMesh.name.Contains("steel_frame_shelves")) marcos.Add(mf);
        }
        if (marcos.Count == 0) return;

        // Los objetos pequeños de la escena, que no sean las propias estanterías: los productos no pueden caer encima de ellos.
        List<Bounds> todas = new List<Bounds>();
        foreach (MeshRenderer mr in UnityEngine.Object.FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None))
        {
            Bounds c = mr.bounds;
            if (c.size.magnitude >= 1.2f) continue;
            if (!(c.size.y > 0.03f)) continue;
            if (marcos.Exists(m => m.gameObject == mr.gameObject)) continue;
            todas.Add(c);
        }

        // Nombre, ancho, fondo, alto en metros, y si va derecho sin giro.
        ValueTuple<string, float, float, float, bool>[] comida = new[]
        {
            ("comida", .53f, .12f, .24f, true), ("latas", .15f, .05f, .09f, true), ("comida", .53f, .12f, .24f, true)
        };
        ValueTuple<string, float, float, float, bool>[] limpieza = new[]
        {
            ("limpiador", .16f, .12f, .32f, false), ("desatascador", .17f, .06f, .18f, false), ("lata_limpia", .09f, .09f, .13f, false)
        };
        ValueTuple<string, float, float, float, bool>[] taller = new[]
        {
            ("aceite", .12f, .16f, .21f, false), ("spray", .07f, .07f, .17f, false), ("lata_limpia", .09f, .09f, .13f, false)
        };
        ValueTuple<string, float, float, float, bool>[][] rotan = new[] { comida, limpieza, taller, comida };

        // A fixed seed. The random draws also happen for spots that end up empty, so the layout
        // depends only on the shelf order.
        System.Random rand = new System.Random(1994); // las mismas en cada sesión
        int puestos = 0, fila = 0;
        foreach (MeshFilter mf in marcos)
        {
            Mesh malla = mf.sharedMesh;
            // Non-readable meshes are skipped.
            if (!malla.isReadable) continue; // con la que va mal se deja la estantería vacía y la escena sigue bien

            // Las baldas se miden en los vértices REALES de la estantería, con un colisionador de usar y tirar.
            MeshCollider mc = mf.gameObject.AddComponent<MeshCollider>();
            mc.sharedMesh = malla;
            // Makes the new temporary collider visible to the raycasts below in this same frame.
            Physics.SyncTransforms();
            Bounds b = mf.GetComponent<Renderer>().bounds;

            bool anchura = b.size.x > b.size.z;
            float ancho = (anchura ? b.size.x : b.size.z) - .2f;
            float datosY = anchura ? b.size.z : b.size.x;
            Vector3 hacia = anchura ? Vector3.right : Vector3.forward;      // a lo largo del tablón
            Vector3 atras = anchura ? Vector3.forward : Vector3.right;      // hacia la pared

            List<float> niveles = new List<float>();
            float deArriba = b.max.y + .1f;
            for (int i = 0; i < 8; i++)
            {
                if (!mc.Raycast(new Ray(new Vector3(b.center.x, deArriba, b.center.z), Vector3.down), out RaycastHit h, 3f)) break;
                if (h.point.y < b.min.y + .03f) break; // ya es el suelo, no una balda
                niveles.Add(h.point.y);
                // Each next ray starts 9 cm below the last board so it does not hit it again.
                // Levels are stored from the top down, at most 8.
                deArriba = h.point.y - .09f;
            }
            UnityEngine.Object.Destroy(mc);

            // Shelves with x below 40 always get the workshop set. Only the others advance fila
            // through the rotation.
            ValueTuple<string, float, float, float, bool>[] esta = mf.transform.position.x < 40f ? taller : rotan[fila++ % rotan.Length];

            for (int capa = 0; capa < niveles.Count; capa++)
            {
                // The top board gets 0.45 m of headroom, and lower boards reach 3 cm under the
                // board above. With boards at 1.5 and 1.1, the lower gap is 0.37 m.
                float ym = capa == 0 ? niveles[0] + .45f : niveles[capa - 1] - .03f;
                float hueco = ym - niveles[capa];
                foreach (int carril in new[] { -1, 0, 1 })
                {
                    // Si no cabe, se prueba con el más bajo de la lista; si tampoco, el carril se queda vacío.
                    ValueTuple<string, float, float, float, bool> t = esta[(capa + carril + 1) % esta.Length];
                    // An item needs 2 cm spare above it.
                    if (t.Item4 > hueco - .02f)
                        t = System.Linq.Enumerable.First(System.Linq.Enumerable.OrderBy(esta, e => e.Item4));
                    if (t.Item4 > hueco - .02f) continue;

                    float rm = ancho * .5f;
                    float o = -ancho * .5f + (float)rand.NextDouble() * .06f;
                    while (o + t.Item2 < rm)
                    {
                        if (rand.NextDouble() < .05) { o += t.Item2 * .8f; continue; } // a veces un puesto en blanco
                        Vector3 caja = new Vector3(b.center.x, niveles[capa] + .002f, b.center.z) + hacia * (o + t.Item2 * .5f)
                                     + atras * carril * Mathf.Min(.15f, datosY * .3f);
                        // The test box is 90% of the item, so touching neighbours do not count as
                        // overlapping.
                        Bounds bc = new Bounds(caja + Vector3.up * t.Item4 * .5f,
                                          new Vector3(anchura ? t.Item2 : t.Item3, t.Item4, anchura ? t.Item3 : t.Item2) * .9f);
                        // Se comprueba por caja, no por hilera.
                        if (!System.Linq.Enumerable.Any(todas, cj => cj.Intersects(bc)))
                        {
                            GameObject tienda = ModeloExtra(t.Item1, t.Item1, raiz, false);
                            if (tienda)
                            {
                                // Los de comida van derechos; el resto con la cara girada un poco.
                                float giro = (anchura ? 0f : 90f) + (carril > 0 ? 0f : 180f) + (t.Item5 ? 0f : (float)(rand.NextDouble() * 24.0 - 12.0));
                                tienda.transform.SetPositionAndRotation(caja, Quaternion.Euler(0, giro, 0));
                                puestos++;
                                foreach (Renderer rr in tienda.GetComponentsInChildren<Renderer>()) rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            }
                        }
                        // Steps by the item width plus a gap of 1.5 to 4.5 cm.
                        o += t.Item2 + .015f + (float)rand.NextDouble() * .03f; // deja ganas de llenarla
                    }
                }
            }
        }

        Debug.Log("[Remate] productos en la tienda: " + puestos + " en " + marcos.Count + " estanterías");
    }

    // =====================================================================
    //  EL CUBO DEL AGUA
    // =====================================================================

    // El "Barril_cocina" no se ve.
    private void CuboCocina()
    {
        Transform barril = Buscar("Barril_cocina");
        if (barril) barril.gameObject.SetActive(false);
    }
}
