/*
 * These partial-class members of Guion run scripted scene sequences and retro render settings.
 * LlegadaSheriff rolls the police car in from 26 units out to where it was placed in the scene.
 * The officer then walks a route from CaminoSheriff, which runs A* on a 0.4-unit grid and marks
 * cells blocked by car bodies, small renderer bounds and physics overlaps. EsperarSentado and
 * LlegarConduciendo each hold their coroutine until the player uses a seat zone, or gets out of
 * the car or 180 seconds pass. The retro methods tie the URP render scale to screen height, switch
 * textures to point filtering and restore their stored filter modes, and AjustarTripode copies the
 * player camera's settings onto the tripod camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public partial class Guion : MonoBehaviour
{
/// <summary>
/// The car's editor pose is the end point, and the start is 26 units back along a horizontal
/// direction. By default that direction runs from the porch to the car, but it switches to the road
/// exit when the exit lies more than 5 units away.
/// </summary>
IEnumerator LlegadaSheriff(Vector3 destino)
{
    if (!cochePolicia || !policia) yield break;
    Jugador j = Jugador.I;
    Vector3 fin = cochePolicia.transform.position;          // donde lo ha dejado el editor: ya en el suelo
    Quaternion rotC = cochePolicia.transform.rotation;
    Vector3 haciaCasa = fin - puntoPorche.position; haciaCasa.y = 0f;
    if (coche && coche.aparcamiento)
    {
        Transform salidaC = Buscar("Salida_coche");
        if (salidaC)
        {
            Vector3 c = salidaC.position - fin; c.y = 0f;
            // A sqrMagnitude of 25 is a distance of 5, so an exit 3 units from the car keeps the
            // porch-based direction.
            if (c.sqrMagnitude > 25f) haciaCasa = c;
        }
    }
    // If both candidate vectors are zero, Normalize leaves a zero vector and the car starts where
    // it ends.
    haciaCasa.Normalize();
    Vector3 ini = fin + haciaCasa * 26f;
    cochePolicia.transform.position = ini;
    policia.SetActive(false);
    Poner(puntoPorche);
    j.MirarHacia(fin + Vector3.up);
    yield return Fundido.I.A(0f, 1.2f);
    Sonar("coche_llega", 0.8f);
    // The car covers the distance in 4.2 seconds.
    float t = 0f, dur = 4.2f;
    while (t < 1f)
    {
        // This is an ease-out curve: at t = 0.5, uu = 0.75, so the car has covered 19.5 of the 26
        // units by half time and then slows down.
        float uu = 1f - (1f - t) * (1f - t);
        Vector3 trayectoria = Vector3.Lerp(ini, fin, uu);
        Vector3 suelo = AlSuelo(trayectoria);
        // The height target is the ground under the current point plus the car's resting offset
        // above the ground at fin. Lerping 0.2 toward it each frame damps bumps instead of
        // snapping to them.
        cochePolicia.transform.position = new Vector3(trayectoria.x, Mathf.Lerp(cochePolicia.transform.position.y, suelo.y + (fin.y - AlSuelo(fin).y), 0.2f), trayectoria.z);
        j.MirarHacia(cochePolicia.transform.position + Vector3.up);
        yield return null;
        // The last frame can stop short of t = 1, so the next line snaps the car to its exact
        // final position and rotation.
        t += Time.deltaTime / dur;
    }
    cochePolicia.transform.SetPositionAndRotation(fin, rotC);
    yield return new WaitForSeconds(0.7f);
    SonarEn("puertas_coche", fin, 1f);
    yield return new WaitForSeconds(0.5f);
    // dd86169b: sale del coche y recorre la obra; no aparece de un salto a la puerta.
    Vector3 arriba = Vector3.up;
    // Vector3.Cross(up, forward) gives the horizontal right-hand side of the car-to-destination
    // line. The officer steps out 1.5 units to that side and 0.6 units forward. If destino equals
    // fin, both offsets are zero.
    Vector3 offP = Vector3.Cross(arriba, (destino - fin).normalized);
    Vector3 salida = fin + offP * 1.5f;
    Vector3 dd = AlSuelo(salida + (destino - fin).normalized * 0.6f);
    PonerPersona(policia, dd, destino);
    Personaje per = policia.GetComponent<Personaje>();
    if (per) per.Animar("andar", 0.1f);
    Vector3 d = AlSuelo(destino);
    // Walking speed is 1.25 units per second, so a 2-unit segment takes 1.6 seconds.
    float vel = 1.25f;
    if (Prueba.Activa) Prueba.Aviso = "sheriff_llega";
    List<Vector3> camino = CaminoSheriff(dd, d);
    Quaternion giro = policia.transform.rotation;
    int fotoTramo = 0;
    // If CaminoSheriff returns a single point, this loop does not run and the line after it places
    // the officer at d directly.
    for (int k = 1; k < camino.Count; k++)
    {
        Vector3 a = camino[k - 1], b = camino[k];
        Vector3 tramo = b - a; tramo.y = 0f;
        float aLarga = tramo.magnitude;
        // Zero-length segments are skipped so LookRotation never gets a zero vector.
        if (aLarga < 0.01f) continue;
        Quaternion rumboT = Quaternion.LookRotation(tramo / aLarga, Vector3.up);
        // The last step can fall short of b. The next segment starts from b, so the remaining gap
        // is closed by a jump of less than one frame's step.
        for (float r = 0f; r < aLarga; r += vel * Time.deltaTime)
        {
            policia.transform.position = AlSuelo(Vector3.Lerp(a, b, r / aLarga));
            // Turning is capped at 220 degrees per second, so the officer turns over several
            // frames instead of snapping at corners.
            giro = Quaternion.RotateTowards(giro, rumboT, 220f * Time.deltaTime);
            policia.transform.rotation = giro;
            j.MirarHacia(policia.transform.position + Vector3.up * 1.5f);
            yield return null;
        }
        // Each corner between segments gets a numbered marker, and the last segment gets none.
        if (Prueba.Activa && k < camino.Count - 1) Prueba.Aviso = "sheriff_rodea_" + (++fotoTramo);
    }
    PonerPersona(policia, d, puntoPorche.position);
}

/// <summary>
/// Returns a list that starts at desde and ends at hasta, with simplified grid waypoints between
/// them. It falls back to the straight pair when the grid would exceed 40000 cells, when no free
/// cell lies near either end, when the search fails within 30000 iterations, or when any exception
/// is thrown.
/// </summary>
List<Vector3> CaminoSheriff(Vector3 desde, Vector3 hasta)
{
    try
    {
        List<(Transform t, Bounds b)> cajas = new List<(Transform, Bounds)>();
        // Each vehicle gets one box in its root's local space, so the box turns with the car. The
        // box grows from all 8 corners of every mesh's local bounds.
        foreach (GameObject cuerpo in new[] { coche ? coche.gameObject : null, cochePolicia })
        {
            if (!cuerpo) continue;
            Transform base_ = cuerpo.transform;
            bool tomada = false;
            Bounds caja = new Bounds();
            foreach (MeshRenderer mr in cuerpo.GetComponentsInChildren<MeshRenderer>())
            {
                // Solo la carrocería: las luces y sus haces no cuentan.
                if (!mr.enabled || mr.GetComponent<MeshFilter>() == null) continue;
                string nom = mr.name.ToLowerInvariant();
                // Skipping these names keeps light and beam meshes from widening the box.
                if (nom.Contains("luz") || nom.Contains("haz") || nom.Contains("cono") || nom.Contains("beam")
                    || nom.Contains("light") || nom.Contains("halo") || nom.Contains("resplandor")) continue;
                Bounds loc = mr.localBounds;
                for (int sq = 0; sq < 8; sq++)
                {
                    Vector3 esq = loc.center + Vector3.Scale(loc.extents, new Vector3((sq & 1) == 0 ? -1 : 1, (sq & 2) == 0 ? -1 : 1, (sq & 4) == 0 ? -1 : 1));
                    // Each corner goes mesh-local, then world, then root-local, which folds any
                    // child offset or rotation into the root frame.
                    Vector3 p = base_.InverseTransformPoint(mr.transform.TransformPoint(esq));
                    if (!tomada) { caja = new Bounds(p, Vector3.zero); tomada = true; }
                    else caja.Encapsulate(p);
                }
            }
            if (tomada)
            {
                cajas.Add((base_, caja));
                // The logged size is multiplied by lossyScale so it reads in world units.
                Debug.Log("[Sheriff] caja de " + cuerpo.name + ": " + Vector3.Scale(caja.size, base_.lossyScale).ToString("0.0"));
            }
        }
        List<Bounds> extras = new List<Bounds>();
        GameObject final_ = GameObject.Find("Casa_llena_1811");
        if (final_)
        {
            foreach (Renderer rr in final_.GetComponentsInChildren<Renderer>())
            {
                Bounds b = rr.bounds;
                // These are world-axis boxes kept only for pieces under 4 units on x and z and
                // over 0.12 tall. This keeps furniture-sized objects and drops floors, walls and
                // flat decals.
                if (b.size.x < 4f && b.size.z < 4f && b.size.y > 0.12f) extras.Add(b);
            }
        }
        // Colliders on these transforms or their children never block a cell, so the officer, both
        // cars and the player can't block their own path.
        List<Transform> ignorar = new List<Transform>();
        foreach (GameObject g in new[] { policia, coche ? coche.gameObject : null, cochePolicia })
            if (g) ignorar.Add(g.transform);
        if (Jugador.I) ignorar.Add(Jugador.I.transform);

    float arista = 0.4f;
    // The grid covers the rectangle around both endpoints padded by 9 units. With endpoints 10
    // apart on x and level on z, that is 28 by 18 units, so nx = 70 and nz = 45.
    float x0 = Mathf.Min(desde.x, hasta.x) - 9f, z0 = Mathf.Min(desde.z, hasta.z) - 9f;
    int nx = Mathf.CeilToInt((Mathf.Max(desde.x, hasta.x) + 9f - x0) / arista);
    int nz = Mathf.CeilToInt((Mathf.Max(desde.z, hasta.z) + 9f - z0) / arista);
    // The product is taken as a long so a huge area can't overflow before the check. 40000 cells
    // of 0.4 units cover 6400 square units, for example 80 by 80.
    if ((long)nx * nz > 40000) return new List<Vector3> { desde, hasta };
    // Cell states are filled lazily: 0 is not yet tested, 1 is free and 2 is blocked. Each cell is
    // tested at most once.
    sbyte[] est = new sbyte[nx * nz];
    System.Func<Vector3, bool> Libre = (fi) =>
    {
        foreach (var cj in cajas)
        {
            Transform bb = cj.t;
            Vector3 loc = bb.InverseTransformPoint(fi);
            Vector3 esc = bb.lossyScale;
            // The 0.42 walking radius is divided by the root's scale to work in local units. The
            // 0.01 floor stops a zero scale from dividing by zero.
            float mx = 0.42f / Mathf.Max(0.01f, Mathf.Abs(esc.x)), mzz = 0.42f / Mathf.Max(0.01f, Mathf.Abs(esc.z));
            if (Mathf.Abs(loc.x - cj.b.center.x) < cj.b.extents.x + mx && Mathf.Abs(loc.z - cj.b.center.z) < cj.b.extents.z + mzz) return false;
        }
        foreach (Bounds eb in extras)
            if (Mathf.Abs(fi.x - eb.center.x) < eb.extents.x + 0.42f && Mathf.Abs(fi.z - eb.center.z) < eb.extents.z + 0.42f) return false;
        // Obstáculos de verdad, sin fiarse de las cajas dibujadas: cualquier colisionador
        // que esté dentro de la vertical donde anda el sheriff.
        Vector3 suelo = AlSuelo(fi);
        // The capsule spans roughly 0.35 to 2.17 units above the ground, uses every layer and
        // ignores triggers.
        Collider[] Lx = Physics.OverlapCapsule(suelo + Vector3.up * 0.77f, suelo + Vector3.up * 1.75f, 0.42f, ~0, QueryTriggerInteraction.Ignore);
        foreach (Collider cc in Lx)
        {
            if (cc is TerrainCollider) continue;
            bool propio = false;
            foreach (Transform ig in ignorar) if (cc.transform.IsChildOf(ig)) { propio = true; break; }
            if (propio) continue;
            // Lo que queda a ras de suelo no estorba a un hombre de pie.
            if (cc.bounds.max.y < suelo.y + 0.35f) continue;
            return false;
        }
        return true;
    };
    // Pt returns a cell's centre at hasta's height. Height does not matter for the checks, which
    // use x and z or re-ground the point.
    Vector3 Pt(int x, int z) => new Vector3(x0 + (x + 0.5f) * arista, hasta.y, z0 + (z + 0.5f) * arista);
    System.Func<int, int, bool> Lb = (xx, zz) =>
    {
        // Cells outside the grid count as blocked, so the search never leaves the rectangle.
        if (xx < 0 || zz < 0 || xx >= nx || zz >= nz) return false;
        int i = xx + zz * nx;
        if (est[i] == 0) est[i] = (sbyte)(Libre(Pt(xx, zz)) ? 1 : 2);
        return est[i] == 1;
    };
    // Celda clamps points to the grid, so endpoints near the edge still map to a valid cell.
    System.Func<Vector3, (int, int)> Celda = (nv) => (Mathf.Clamp(Mathf.FloorToInt((nv.x - x0) / arista), 0, nx - 1), Mathf.Clamp(Mathf.FloorToInt((nv.z - z0) / arista), 0, nz - 1));
    // Cerca searches square rings of Chebyshev radius 1 to 6, up to 2.4 units away, for the
    // nearest free cell. It returns (-1, -1) when none is found.
    System.Func<(int, int), (int, int)> Cerca = (c) =>
    {
        if (Lb(c.Item1, c.Item2)) return c;
        for (int rr = 1; rr <= 6; rr++)
            for (int xx = -rr; xx <= rr; xx++)
                for (int zz = -rr; zz <= rr; zz++)
                    if (Mathf.Max(Mathf.Abs(xx), Mathf.Abs(zz)) == rr && Lb(c.Item1 + xx, c.Item2 + zz)) return (c.Item1 + xx, c.Item2 + zz);
        return (-1, -1);
    };
    (int, int) fin = (-1, -1);
    // H is the straight-line distance in cells to fin. It never exceeds the true cost with steps
    // of 1 and 1.4142. H reads fin when it is called, so fin must be set before the search starts.
    System.Func<int, float> H = (id) => { int px = id % nx, pz = id / nx; return Mathf.Sqrt((px - fin.Item1) * (px - fin.Item1) + (pz - fin.Item2) * (pz - fin.Item2)); };
    // Visto samples the segment every half cell and fails on the first blocked sample.
    System.Func<(int, int), (int, int), bool> Visto = (a, p) =>
    {
        Vector3 pa = Pt(a.Item1, a.Item2), pb = Pt(p.Item1, p.Item2);
        int n = Mathf.CeilToInt(Vector3.Distance(pa, pb) / (arista * 0.5f));
        for (int k = 1; k < n; k++) { var c2 = Celda(Vector3.Lerp(pa, pb, k / (float)n)); if (!Lb(c2.Item1, c2.Item2)) return false; }
        return true;
    };
    (int, int) d1 = Cerca(Celda(desde));
    fin = Cerca(Celda(hasta));
    if (d1.Item1 < 0 || fin.Item1 < 0) { Debug.Log("[Sheriff] sin celda libre al principio o al final: en línea recta"); return new List<Vector3> { desde, hasta }; }
    Dictionary<int, float> dist = new Dictionary<int, float>();
    Dictionary<int, int> de = new Dictionary<int, int>();
    List<int> frontera = new List<int>();
    HashSet<int> hecho = new HashSet<int>();
    int iD = d1.Item1 + d1.Item2 * nx, iF = fin.Item1 + fin.Item2 * nx;
    dist[iD] = 0; frontera.Add(iD);
    bool hallado = false;
    int vueltas = 0;
    // Each pass scans the whole frontier for the lowest dist plus H. The 30000-pass cap bounds the
    // work on a grid of up to 40000 cells.
    while (frontera.Count > 0 && vueltas++ < 30000)
    {
        int mejor = 0; float mm = float.MaxValue;
        for (int k = 0; k < frontera.Count; k++) { float c = dist[frontera[k]] + H(frontera[k]); if (c < mm) { mm = c; mejor = k; } }
        int u = frontera[mejor];
        frontera.RemoveAt(mejor);
        if (u == iF) { hallado = true; break; }
        hecho.Add(u);
        int ux = u % nx, uz = u / nx;
        for (int a = -1; a <= 1; a++)
            for (int c = -1; c <= 1; c++)
            {
                if (a == 0 && c == 0) continue;
                int xx = ux + a, zz = uz + c;
                if (!Lb(xx, zz)) continue;
                // A diagonal step is allowed only when both orthogonal neighbours are free, so the
                // path never cuts a blocked corner.
                if (a != 0 && c != 0 && (!Lb(ux + a, uz) || !Lb(ux, uz + c))) continue;
                int v = xx + zz * nx;
                if (hecho.Contains(v)) continue;
                float d = dist[u] + (a != 0 && c != 0 ? 1.4142f : 1f);
                // A neighbour is updated only when this route is shorter, and it joins the
                // frontier once.
                if (!dist.TryGetValue(v, out float dv) || d < dv) { dist[v] = d; de[v] = u; if (!frontera.Contains(v)) frontera.Add(v); }
            }
    }
    if (!hallado) { Debug.Log("[Sheriff] sin camino: en línea recta"); return new List<Vector3> { desde, hasta }; }
    List<(int, int)> celdas = new List<(int, int)>();
    int actual = iF;
    // The walk follows de back from the goal to the start. The reverse then orders the cells from
    // start to goal.
    while (true) { celdas.Add((actual % nx, actual / nx)); if (actual == iD) break; actual = de[actual]; }
    celdas.Reverse();
    List<Vector3> simple = new List<Vector3> { desde };
    // From each kept cell, this jumps to the farthest later cell with a clear line. Setting i =
    // sig - 1 makes the loop resume at sig.
    for (int i = 0; i < celdas.Count - 1; i++)
    {
        int sig = celdas.Count - 1;
        while (sig > i + 1 && !Visto(celdas[i], celdas[sig])) sig--;
        simple.Add(Pt(celdas[sig].Item1, celdas[sig].Item2));
        i = sig - 1;
    }
    // The first point is already desde, and the last cell centre is replaced by hasta so the walk
    // ends on the exact target. With a single cell the list holds only hasta.
    simple[simple.Count - 1] = hasta;
    Debug.Log("[Sheriff] camino de " + simple.Count + " puntos: " + string.Join(" ", System.Linq.Enumerable.Select(simple, v => "(" + v.x.ToString("0.0") + "," + v.z.ToString("0.0") + ")")));
        return simple;
    }
    catch (System.Exception e)
    {
        // Any failure while building boxes or searching falls back to a straight walk instead of
        // stopping the coroutine.
        Debug.LogWarning("[Sheriff] camino: " + e.Message);
        return new List<Vector3> { desde, hasta };
    }
}

/// <summary>Bran pone la tele y espera a que todo se oscurezca.</summary>
IEnumerator EsperarSentado()
{
    // Without a Tele or any seat, the sequence only calls Fundido.I.A and returns.
    Transform tele = Buscar("Tele");

    System.Collections.Generic.List<(GameObject g, Transform anclaje)> zonas = new System.Collections.Generic.List<(GameObject, Transform)>();
    foreach (string nom in new[] { "Sillon", "Mecedora" })
    {
        Transform asiento = Buscar(nom);
        if (!asiento) continue;
        Bounds lb = Caja(asiento.gameObject);
        // The zone covers the seat's box padded by 0.4 on x and z and by 0.3 on height.
        Interactuable zn = ZonaViva("Sentarse_" + nom, lb.center, lb.size + new Vector3(0.4f, 0.3f, 0.4f), null,
            "sentarse_" + nom.ToLowerInvariant(), "Sentarse a esperar", "Sit down and wait");
        zonas.Add((zn.gameObject, asiento));
    }
    if (zonas.Count == 0 || !tele) { yield return Fundido.I.A(1f, 1.2f); yield break; }
    D("Pondré la tele hasta que anochezca.", "I'll watch TV till it gets dark.");
    Tareas.I.Nueva("Siéntate a esperar (sillón o mecedora del salón)", "Sit down and wait (armchair or rocking chair in the living room)");
    // Clearing ultimoUsado first means only a use made after this point is counted.
    ultimoUsado = null;
    // PruebaId gets the first zone's id.
    PruebaId = zonas[0].g.GetComponent<Interactuable>().id;
    Transform anclaje = null;
    // The loop polls once per frame until ultimoUsado matches one of the zones' ids. The matching
    // seat becomes the anchor.
    while (!anclaje)
    {
        foreach (var z in zonas)
            if (ultimoUsado == z.g.GetComponent<Interactuable>().id) anclaje = z.anclaje;
        yield return null;
    }
    PruebaId = null;
    Tareas.I.Hecha("Siéntate a esperar (sillón o mecedora del salón)");
    // Every zone is destroyed once a seat is chosen, so none is left behind.
    foreach (var z in zonas) Destroy(z.g);

    yield return Sentarse(anclaje.gameObject, Caja(tele.gameObject).center, Tele);
}

IEnumerator LlegarConduciendo()
{
    Jugador j = Jugador.I;
    if (!coche || !coche.aparcamiento) yield break;

    // 6a15ee47: sin animación. Aparece ya parado y al volante.
    Vector3 apar = coche.aparcamiento.position;
    Transform salida = Buscar("Salida_coche");
    // Without a Salida_coche object, the road start is taken 60 units along fueraCasa from the
    // parking spot.
    Vector3 pegado = salida ? salida.position : apar + fueraCasa * 60f;
    Vector3 dirC = apar - pegado; dirC.y = 0f;
    // The car is placed up to 70 units before the parking spot, on the line from the road start,
    // and faces the spot. An exit closer than 70 units means it starts exactly at the exit.
    float carril = Mathf.Min(dirC.magnitude, 70f);
    dirC.Normalize();
    Vector3 sitio = AlSuelo(apar - dirC * carril);
    coche.transform.SetPositionAndRotation(sitio, Quaternion.LookRotation(dirC, Vector3.up));
    // SyncTransforms pushes the moved transform to physics before Subir and the engine start act
    // on it.
    Physics.SyncTransforms();
    coche.puedeSubir = false;      // ya va arrancado: el volante lo lleva Bran
    coche.sinMotor = false;        // 0759098b: este coche trae motor — lo arranca al subirse
    coche.Subir(j);
    coche.EncenderMotor();
    bool bajado = false;
    // The previous AlBajar handler is kept and restored after the wait, so the flag handler only
    // applies to this sequence.
    System.Action antesBajar = coche.AlBajar;
    coche.AlBajar = () => bajado = true;

    yield return Fundido.I.A(0f, 2.5f);
    Tareas.I.Nueva("Conduce hasta la cabaña", "Drive to the cabin");
    D("Veinticinco años. Y el camino sigue igual.", "Twenty-five years. And the road looks just the same.");
    D("Me juré que no volvería.", "I swore I'd never come back.");

    // The wait ends when the player gets out or after 180 seconds.
    float queda = 180f, t0 = Time.time;   // 3 min por si se desvía
    while (!bajado && Time.time - t0 < queda)
    {
        if (Prueba.Activa)
        {
            // La prueba conduce hasta el aparcamiento y se baja con E.
            Prueba.Mantener("W", Vector3.Distance(coche.transform.position, apar) > 9f);
            if (coche.PuedeBajar && Vector3.Distance(coche.transform.position, apar) <= 9f)
                Prueba.Pulsar("E");
        }
        yield return null;
    }
    // W is released unconditionally so a held key can't carry over past the sequence.
    Prueba.Mantener("W", false);
    // Salir is called only when the player did not get out in time.
    if (!bajado) coche.Salir();
    coche.AlBajar = antesBajar;
    // 1ba56c1a: ya no puede volver a subirse a coger algo. Ha llegado.
    coche.puedeSubir = false;
    Tareas.I.Hecha("Conduce hasta la cabaña");
}

/// <summary>
/// Resolución del filtro RETRO.
/// </summary>
static float EscalaRetro(int n)
{
    // La línea del filtro depende de la pantalla.
    float alto = Mathf.Max(360f, Screen.height);
    // n indexes the table, so a value outside 0 to 3 throws. The entry is the target number of
    // lines.
    float lineas = new float[] { 0, 720, 540, 380 }[n];
    // With a 1080-pixel screen and n = 2, 1080 / 540 = 2, so k = 2 and the scale is 0.5. With n =
    // 3, 1080 / 380 ≈ 2.84 rounds to 3, giving about 0.333.
    int k = Mathf.Max(1, Mathf.RoundToInt(alto / lineas));
    // The 0.25 floor applies once k exceeds 4. On a 2160-pixel screen with n = 3, k = 6 gives
    // 0.167, which is raised to 0.25.
    return Mathf.Clamp(k >= 2 ? 1f / k : 1f, 0.25f, 1f);
}

/// <summary>
/// El Monitor lee en nítido, pero la escala es global: sin esto la pantalla sigue pixelada
/// y el texto se lee mal.
/// </summary>
public static void RetroLeer(bool leyendo)
{
    // With retro off there is nothing to undo, so reading mode changes nothing.
    if (Retro == 0) return;
    var pu = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
    if (!pu) return;
    // Leaving reading mode restores the same strength table that AplicarRetro uses.
    Shader.SetGlobalFloat("_TI_Retro", leyendo ? 0f : new float[] {0, .4f, .7f, 1f}[Retro]);
    pu.renderScale = leyendo ? 1f : EscalaRetro(Retro);
}

public static void AplicarRetro(int n)
{
    // Retro stores the level, which RetroLeer uses later.
    Retro = n;
    Shader.SetGlobalFloat("_TI_Retro", new float[] {0, .4f, .7f, 1f}[n]);
    var pu = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
    if (pu)
    {
        // The saved quality level defaults to 2 and is clamped to 0 to 3 so it can index the scale
        // table.
        int fijada = Mathf.Clamp(PlayerPrefs.GetInt("calidad", 2), 0, 3);
        float alto = Mathf.Max(360f, Screen.height);
        if (n == 0)
        {
            // This table is indexed by quality level, so level 3 renders at half scale. The editor
            // keeps full scale and 4x MSAA.
            float[] escalaCalidad = { 0.70f, 0.85f, 1.00f, 0.50f };
            pu.renderScale = Application.isEditor ? 1f : escalaCalidad[fijada];
            pu.upscalingFilter = UpscalingFilterSelection.Auto;
            if (Application.isEditor)
            {
                pu.msaaSampleCount = 4;
            }
        }
        else {
            float alto2 = (new float[] { 0, 720, 540, 380 })[n];
            if (fijada == 3) alto2 = Mathf.Min(alto2, 380f);    // calidad Muy baja: la línea también baja
            // This uses the same line-count rule as EscalaRetro, with the quality cap applied
            // first.
            int k = Mathf.Max(1, Mathf.RoundToInt(alto / alto2));
            pu.renderScale = Mathf.Clamp(k >= 2 ? 1f / k : 1f, 0.25f, 1f);
            // Point upscaling and no MSAA keep the enlarged pixels hard-edged.
            pu.upscalingFilter = UpscalingFilterSelection.Point;
            pu.msaaSampleCount = 1;
        }
    }
    // Texturas con filtro suave sobre 540 px se fabrican detalle que no existe.
    Renderer[] todos = Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
    // Particle renderers are skipped, and inactive objects are included.
    foreach (var r in todos)
    {
        if (r is ParticleSystemRenderer) continue;
        foreach (var m in r.sharedMaterials)
            {
                if (!m) continue;
                foreach (var nom in new[] { "_BaseMap", "_MainTex" })
                {
                    if (!m.HasProperty(nom)) continue;
                    Texture tex = m.GetTexture(nom);
                    if (!tex) continue;
                    // Each texture's filter is stored the first time it is seen, so levels 0 and 1
                    // restore it. Levels 2 and 3 force Point.
                    if (!filtros.ContainsKey(tex)) filtros[tex] = tex.filterMode;
                    tex.filterMode = n >= 2 ? FilterMode.Point : filtros[tex];
                }
            }
    }
}
    // La cámara del trípode copia los ajustes de render de la cámara del jugador.
    public void AjustarTripode()
    {
        // Any exception is logged as a warning and the copy stops, leaving the remaining settings
        // unchanged.
        try
        {
            if (!camaraTripode || !Jugador.I) return;
            Camera src = Jugador.I.camara.GetComponent<Camera>();
            if (!src) return;
            var psrc = src.GetUniversalAdditionalCameraData();
            var pt = camaraTripode.GetUniversalAdditionalCameraData();
            // stopNaN is switched on for the player camera as well as the tripod camera.
            psrc.stopNaN = true;
            pt.renderPostProcessing = psrc.renderPostProcessing;
            pt.antialiasing = psrc.antialiasing;
            pt.antialiasingQuality = psrc.antialiasingQuality;
            pt.volumeLayerMask = psrc.volumeLayerMask;
            pt.renderShadows = psrc.renderShadows;
            pt.stopNaN = true;
            pt.dithering = psrc.dithering;
            pt.requiresDepthOption = psrc.requiresDepthOption;
            pt.requiresColorOption = psrc.requiresColorOption;
            camaraTripode.allowHDR = src.allowHDR;
            camaraTripode.allowMSAA = src.allowMSAA;
            camaraTripode.allowDynamicResolution = src.allowDynamicResolution;
            camaraTripode.clearFlags = src.clearFlags;
            camaraTripode.backgroundColor = src.backgroundColor;
            camaraTripode.cullingMask = src.cullingMask;
            camaraTripode.nearClipPlane = src.nearClipPlane;
            camaraTripode.depth = src.depth;
            // The check adds TripodeSinJugador only once, even across repeated calls.
            if (!camaraTripode.GetComponent<TripodeSinJugador>())
                camaraTripode.gameObject.AddComponent<TripodeSinJugador>();
            if (Prueba.Activa)
                Debug.Log($"[Tripode] AA {pt.antialiasing} pp {pt.renderPostProcessing} hdr {camaraTripode.allowHDR} msaa {camaraTripode.allowMSAA} escala {(GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset)?.renderScale}");
        }
        catch (System.Exception e) { Debug.LogWarning("[Tripode] " + e.Message); }
    }
}
