/*
 * Dresses the scene at runtime. Broken or default materials on scene renderers are swapped for one
 * shared dark material, rain-free boxes for the cabin and the shop are rebuilt in
 * Lluvia.Interiores, and a cab light on the car is created once and then toggled. The shop is
 * filled with one drinks fridge, stacks of sacks and oil cans, paper signs and a doormat. Shop
 * props are placed by casting rays from a point near the middle of the shelves to find walls, then
 * testing each candidate spot with physics overlap checks against existing colliders and
 * Interactuable objects. Physics.SyncTransforms runs after each new collider so later overlap
 * checks in the same pass see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Walks every renderer, inactive ones included. A slot counts as broken when it is null, has
    /// no shader, has an error or unsupported shader, or is a default material by name. Each broken
    /// slot gets the same lazily built material, and the total and the first 30 renderer names are
    /// logged.
    /// </summary>
    private void MaterialesPorDefecto()
    {
        Material relleno = null;
        int n = 0;
        System.Text.StringBuilder nombres = new System.Text.StringBuilder();
        foreach (Renderer r in FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Particle, trail and line renderers are skipped, so their materials stay as they are
            // even when broken or default.
            if (r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer) continue;
            Material[] ms = r.sharedMaterials;
            bool cambio = false;
            for (int i = 0; i < ms.Length; i++)
            {
                Material x = ms[i];
                // rotos de verdad (sin material, sin shader, shader de error o no soportado) o
                // materiales por defecto (Default-Material, Lit, Default-Diffuse)
                bool roto = x == null || x.shader == null
                    || x.shader.name == "Hidden/InternalErrorShader" || !x.shader.isSupported
                    || x.name == "Default-Material" || x.name == "Lit" || x.name == "Default-Diffuse";
                if (!roto) continue;
                // Unity's object truthiness: the replacement material is built on the first broken
                // slot only, so a scene with nothing broken creates no material.
                if (!relleno)
                {
                    // casi negro, como la goma seca del vehículo
                    relleno = MatColor("Recambio_gris", new Color(0.07f, 0.075f, 0.07f), 0.25f, 0.1f);
                }
                ms[i] = relleno;
                cambio = true;
                n++;
                // Only the first 30 names are kept for the log; n keeps counting past that.
                if (n <= 30) nombres.Append(r.name + " (" + (r.transform.parent ? r.transform.parent.name : "-") + ") · ");
            }
            // Writes the array back only when a slot changed, so untouched renderers are left
            // alone.
            if (cambio) r.sharedMaterials = ms;
        }
        Debug.Log("[Elena] materiales por defecto o rotos sustituidos: " + n + " · " + nombres);
    }

    /// <summary>
    /// Rebuilds the interior list from scratch with at most two boxes, cabin and shop, so calling
    /// it again does not duplicate entries.
    /// </summary>
    private void RegistrarInteriores()
    {
        Lluvia.Interiores.Clear();
        Bounds c = CasaB();
        // A cabin narrower than 2 on x is treated as absent. Example: cabin centre (10,0,5), size
        // (6,3,4) gives box centre (10,1,5), size (5.5,12,3.5).
        if (c.size.x > 2f)
        {
            // caja alta y algo más estrecha que la cabaña: solo cubre el interior útil
            Bounds dentro = new Bounds(new Vector3(c.center.x, 1f, c.center.z), new Vector3(c.size.x - 0.5f, 12f, c.size.z - 0.5f));
            Lluvia.Interiores.Add(dentro);
            Debug.Log("[Lluvia] interior cabaña " + dentro);
        }
        // interior de la tienda: lo marcan los muros "Tienda_muro"
        Bounds caja = new Bounds();
        // primero marks that caja holds real bounds; encapsulating into the default Bounds would
        // stretch the box toward the origin.
        bool primero = false;
        foreach (MeshRenderer m in FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None))
        {
            // The search excludes inactive objects, so only active walls shape the box.
            if (!m.name.StartsWith("Tienda_muro")) continue;
            if (!primero) { caja = m.bounds; primero = true; }
            else caja.Encapsulate(m.bounds);
        }
        // Fallback uses shelves past x 40 plus the door. Expand adds its amount to the size, so
        // the box grows 1.25 on each side in x and z.
        if (!primero)
        {
            // respaldo: las estanterías + la puerta, por si no hay muros
            foreach (MeshFilter f in FindObjectsByType<MeshFilter>(FindObjectsSortMode.None))
                if (f.sharedMesh && f.sharedMesh.name.Contains("steel_frame_shelves") && f.transform.position.x > 40f)
                {
                    Bounds b = f.GetComponent<Renderer>().bounds;
                    if (!primero) { caja = b; primero = true; }
                    else caja.Encapsulate(b);
                }
            Interactuable puerta = Obj("puerta_tienda");
            if (primero && puerta) caja.Encapsulate(Caja(puerta.gameObject));
            if (primero) caja.Expand(new Vector3(2.5f, 0f, 2.5f));
        }
        if (primero)
        {
            // Keeps the measured centre but forces height 8 and shaves 0.2 per side. Example:
            // walls spanning 10 by 6 give 9.6 by 5.6.
            Bounds tienda = new Bounds(new Vector3(caja.center.x, caja.center.y, caja.center.z),
                                       new Vector3(caja.size.x - 0.4f, 8f, caja.size.z - 0.4f));
            Lluvia.Interiores.Add(tienda);
            Debug.Log("[Lluvia] interior tienda " + tienda);
        }
    }

    // luz de cabina con interruptor: solo existe cuando hay coche
    private void LuzCabina(bool on)
    {
        // Without a car or its seat nothing happens; the light is built once, then later calls
        // only switch enabled.
        if (!coche || !coche.asiento) return;
        if (!luzCabina)
        {
            luzCabina = new GameObject("Luz_cabina").AddComponent<Light>();
            // Parented first, then placed in world space relative to the seat, so it rides with
            // the car afterwards.
            luzCabina.transform.SetParent(coche.transform, false);
            // junto al techo de la cabina: baja, cálida y de poco alcance, para
            // ver el cuadro y las llaves sin deslumbrarse
            luzCabina.transform.position = coche.asiento.position + coche.transform.right * 0.42f
                                         + Vector3.up * 0.2f - coche.transform.forward * 0.15f;
            luzCabina.type = LightType.Point;
            luzCabina.range = 1.8f;
            luzCabina.intensity = 0.22f;
            luzCabina.color = new Color(1f, 0.86f, 0.62f);
            luzCabina.shadows = LightShadows.None;
        }
        luzCabina.enabled = on;
    }

    // ----- La tienda llena: nevera con bebidas, pilas de sacos, aceites -----
    private void TiendaLlena()
    {
        // The shop is recognised by shelf meshes with x above 40; with none, nothing is built.
        List<MeshFilter> estanterias = FindObjectsByType<MeshFilter>(FindObjectsSortMode.None)
            .Where(m => m.sharedMesh && m.sharedMesh.name.Contains("steel_frame_shelves") && m.transform.position.x > 40f).ToList();
        if (estanterias.Count == 0) return;
        Transform g = new GameObject("Tienda_llena").transform;
        g.SetParent(raizRemate, false);
        // centro del local: la media de las estanterías
        Vector3 c = Vector3.zero;
        // Centre is the mean of shelf bounds centres. Example: shelves at (42,1,0) and (46,1,4)
        // give (44,1,2).
        foreach (var m in estanterias) c += m.GetComponent<Renderer>().bounds.center;
        c /= estanterias.Count;
        // el suelo de dentro: rayo hacia abajo; si no da con nada, un metro bajo el centro
        float sueloY = c.y - 1f;
        // Casts down 4 units from the centre offset by 0.9 on x and z, on all layers and ignoring
        // triggers. mismo sits 1.2 above that floor and is the origin for the wall search and the
        // doormat direction.
        if (Physics.Raycast(new Vector3(c.x + 0.9f, c.y, c.z + 0.9f), Vector3.down, out var gs, 4f, ~0, QueryTriggerInteraction.Ignore))
            sueloY = gs.point.y;
        Vector3 mismo = new Vector3(c.x + 0.9f, sueloY + 1.2f, c.z + 0.9f);
        // Takes the font of the first TMP_Text that has one; without a font no signs are made.
        TMPro.TMP_FontAsset fuente = FindObjectsByType<TMPro.TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Select(x => x.font).FirstOrDefault(x => x);
        // True when no non-trigger collider overlaps the oriented box.
        bool Libre(Vector3 fz, Vector3 semi, Quaternion hs) =>
            !Physics.CheckBox(fz, semi, hs, ~0, QueryTriggerInteraction.Ignore);
        // Rescans every Interactuable on each call and compares squared distances against the
        // squared radius.
        bool LejosDeUsables(Vector3 id, float @if) =>
            !FindObjectsByType<Interactuable>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Any(ii => (ii.transform.position - id).sqrMagnitude < @if * @if);
        // For each of four horizontal directions, keeps only the nearest hit whose normal faces
        // back along the ray (dot at most -0.8, about 37°), whose collider is at least 1.8 tall
        // and not under a Puerta, so at most four walls.
        var paredes = new List<(Vector3 at, Vector3 n)>();
        foreach (Vector3 dir in new[] { Vector3.left, Vector3.right, Vector3.forward, Vector3.back })
            foreach (var h in Physics.RaycastAll(mismo, dir, 14f, ~0, QueryTriggerInteraction.Ignore).OrderBy(x => x.distance))
            {
                if (Vector3.Dot(h.normal, dir) > -0.8f) continue;
                Bounds b = h.collider.bounds;
                if (b.size.y < 1.8f) continue;
                if (h.collider.GetComponentInParent<Puerta>()) continue;
                paredes.Add((h.point, h.normal));
                break;
            }
        // chapa clara e interior casi negro: la nevera se ve de un vistazo al entrar
        Material chapa = MatColor("Nevera_chapa", new Color(0.62f, 0.63f, 0.6f), 0.4f, 0.1f);
        Material negro = MatColor("Nevera_dentro", new Color(0.05f, 0.055f, 0.06f), 0.2f, 0f);
        int neveras = 0, carteles = 0, pilas = 0;
        // Fixed seed, so can spins, sack tilts and sign offsets repeat for the same placement
        // order.
        System.Random rnd = new System.Random(94);
        string[] textos = { "COLD\nBEER", "ICE\n99¢", "BAIT &\nTACKLE", "COFFEE\n25¢", "2 FOR $1", "NO\nCREDIT" };
        Color[] tintas = { new Color(0.75f, 0.12f, 0.08f), new Color(0.12f, 0.3f, 0.55f), new Color(0.85f, 0.7f, 0.15f),
                           new Color(0.9f, 0.88f, 0.8f), new Color(0.15f, 0.4f, 0.2f), new Color(0.9f, 0.88f, 0.8f) };
        foreach (var (at, n) in paredes)
        {
            // alrededor runs along the wall; the rotation's forward is the wall normal, so local
            // +z points into the room and -z toward the wall.
            Vector3 alrededor = Vector3.Cross(Vector3.up, n);
            Quaternion miraAPared = Quaternion.LookRotation(n, Vector3.up);
            // Only one fridge across all walls; offsets along the wall are tried centre first,
            // then ±1.3, ±2.4, ±3.4.
            if (neveras == 0)
                // una sola nevera, en el primer hueco libre de la pared y lejos de lo que se usa
                foreach (float s in new[] { 0f, 1.3f, -1.3f, 2.4f, -2.4f, 3.4f, -3.4f })
                {
                    // The footprint sits on the floor 0.36 out from the wall. The free test probes
                    // a 1×1.8×1.5 box centred 1 up and 0.5 further out, and the spot must be 1.6
                    // from any Interactuable.
                    Vector3 sitio = new Vector3(at.x, sueloY, at.z) + n * 0.36f + alrededor * s;
                    Vector3 arriba = sitio + Vector3.up * 1.0f;
                    if (!Libre(arriba + n * 0.5f, new Vector3(0.5f, 0.9f, 0.75f), miraAPared)) continue;
                    if (!LejosDeUsables(arriba, 1.6f)) continue;
                    // caja hueca (fondo, dos lados, techo y base; delante va el cristal),
                    // baldas con latas y luz fría
                    const float W = 0.92f, Hu = 1.96f, P = 0.6f;
                    Transform box = new GameObject("Nevera_bebidas").transform;
                    box.SetParent(g, false);
                    box.SetPositionAndRotation(sitio, miraAPared);
                    PiezaLocal(box, "Nevera_fondo", new Vector3(0f, Hu / 2f, -P / 2f + 0.02f), new Vector3(W, Hu, 0.04f), chapa, 0.01f, 1f);
                    foreach (int lado in new[] { -1, 1 })
                        PiezaLocal(box, "Nevera_lado", new Vector3(lado * (W / 2f - 0.02f), Hu / 2f, 0f), new Vector3(0.04f, Hu, P), chapa, 0.01f, 1f);
                    PiezaLocal(box, "Nevera_techo", new Vector3(0f, Hu - 0.1f, 0f), new Vector3(W, 0.2f, P), chapa, 0.02f, 1f);
                    PiezaLocal(box, "Nevera_base", new Vector3(0f, 0.09f, 0f), new Vector3(W, 0.18f, P), chapa, 0.02f, 1f);
                    // interior negro y baldas
                    PiezaLocal(box, "Nevera_dentro", new Vector3(0f, Hu / 2f, -P / 2f + 0.05f), new Vector3(W - 0.08f, Hu - 0.36f, 0.02f), negro, 0.002f, 1f);
                    // lado is reused as the shelf index. Shelves sit at y 0.22, 0.61, 1.00 and
                    // 1.39, with "spray" on even shelves and "lata_limpia" on odd ones; 7×2 per
                    // shelf gives up to 56 items, and missing models are skipped.
                    for (int lado = 0; lado < 4; lado++)
                    {
                        float y = 0.22f + lado * 0.39f;
                        PiezaLocal(box, "Nevera_balda", new Vector3(0f, y, -0.02f), new Vector3(W - 0.08f, 0.015f, P - 0.1f),
                              chapa, 0.003f, 1f);
                        // cada balda llena de latas: siete por hilera y dos de fondo
                        string bebida = lado % 2 == 0 ? "spray" : "lata_limpia";
                        for (int c2 = 0; c2 < 7; c2++)
                            for (int fondo = 0; fondo < 2; fondo++)
                            {
                                GameObject brick = ModeloExtra(bebida, bebida, box, false);
                                if (!brick) continue;
                                // Columns run from x -0.36 to 0.36 in steps of 0.12; the two rows
                                // sit at z 0.14 and -0.02.
                                brick.transform.localPosition = new Vector3(-(W / 2f - 0.1f) + c2 * 0.12f, y + 0.008f,
                                    0.14f - fondo * 0.16f);
                                brick.transform.localRotation = Quaternion.Euler(0, (float)rnd.Next(360), 0);
                                brick.transform.localScale = Vector3.one * (bebida == "spray" ? 0.9f : 0.75f);
                                foreach (Renderer rr in brick.GetComponentsInChildren<Renderer>())
                                    rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            }
                    }
                    // cristal con marcos negros y tirador; dentro, la luz fría
                    GameObject cristal = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    // The glass loses its collider so it does not block the interior.
                    cristal.name = "Nevera_cristal"; Destroy(cristal.GetComponent<Collider>());
                    cristal.transform.SetParent(box, false);
                    cristal.transform.localPosition = new Vector3(0f, Hu / 2f, P / 2f);
                    cristal.transform.localRotation = Quaternion.Euler(0, 180, 0);   // de cara a la tienda
                    cristal.transform.localScale = new Vector3(W - 0.1f, Hu - 0.4f, 1f);
                    cristal.GetComponent<Renderer>().sharedMaterial = MatTransparente(null, new Color(0.7f, 0.85f, 0.9f, 0.1f));
                    foreach (int lado in new[] { -1, 1 })
                        PiezaLocal(box, "Nevera_marco", new Vector3(lado * (W / 2f - 0.045f), Hu / 2f, P / 2f),
                              new Vector3(0.03f, Hu - 0.36f, 0.03f), negro, 0.004f, 1f);
                    PiezaLocal(box, "Nevera_tirador", new Vector3(W / 2f - 0.12f, Hu / 2f + 0.02f, P / 2f + 0.03f),
                          new Vector3(0.025f, 0.4f, 0.03f), MatColor("Nevera_tirador", new Color(0.5f, 0.5f, 0.48f), 0.6f, 0.9f), 0.006f, 1f);
                    Light luz = new GameObject("Luz_nevera").AddComponent<Light>();
                    luz.transform.SetParent(box, false);
                    luz.transform.localPosition = new Vector3(0f, Hu - 0.36f, P / 2f - 0.2f);
                    luz.type = LightType.Point;
                    luz.color = new Color(0.75f, 0.9f, 1f);
                    luz.intensity = 0.55f;
                    luz.range = 2.2f;
                    luz.shadows = LightShadows.None;
                    // One collider covers the whole body from 0 to 2 in height, slightly
                    // oversized, so later Libre checks treat the fridge as solid.
                    BoxCollider bc = box.gameObject.AddComponent<BoxCollider>();
                    bc.center = new Vector3(0f, 1f, 0f); bc.size = new Vector3(W + 0.02f, 2f, P + 0.04f);
                    if (fuente)
                        Cartel(box, fuente, "COLD DRINKS", new Vector3(0f, Hu - 0.1f, P / 2f + 0.005f),
                               Quaternion.Euler(0, 180, 0), new Vector2(0.8f, 0.16f), new Color(0.12f, 0.3f, 0.55f), Color.white, 0.9f);
                    neveras++;
                    // Syncs so the stack checks below see the fridge collider this same pass;
                    // break ends the offset search.
                    Physics.SyncTransforms();
                    break;
                }
            // pilas alternas de sacos y de aceites a lo largo de la pared, hasta cinco
            foreach (float s in new[] { 2.0f, -2.0f, 3.6f, -3.6f })
            {
                if (pilas >= 5) break;
                Vector3 sitio = new Vector3(at.x, sueloY, at.z) + n * 0.42f + alrededor * s;
                if (!Libre(sitio + Vector3.up * 0.5f + n * 0.25f, new Vector3(0.45f, 0.4f, 0.5f), miraAPared)) continue;
                if (!LejosDeUsables(sitio, 1.5f)) continue;
                bool sacos = pilas % 2 == 0;
                for (int k = 0; k < (sacos ? 3 : 6); k++)
                {
                    GameObject cosa = ModeloExtra(sacos ? "saco" : "aceite", sacos ? "saco" : "aceite", g, false);
                    if (!cosa) continue;
                    if (sacos)
                    {
                        // dos sacos abajo y uno encima
                        cosa.transform.position = sitio + alrededor * (k == 2 ? 0.05f : (k - 0.5f) * 0.5f)
                                                + Vector3.up * (k == 2 ? 0.38f : 0f);
                        // Next's upper bound is exclusive, so tilt ranges over -25 to 24 degrees.
                        cosa.transform.rotation = miraAPared * Quaternion.Euler(0, (float)rnd.Next(-25, 25), 0);
                        cosa.transform.localScale = Vector3.one * 0.85f;
                    }
                    else
                    {   // tres en fila y dos de alto
                        // k%3-1 gives -1, 0, 1, which is -0.15, 0 and 0.15 along the wall; integer
                        // k/3 gives rows at 0 and 0.207 up.
                        cosa.transform.position = sitio + alrededor * ((k % 3 - 1) * 0.15f) + Vector3.up * ((k / 3) * 0.207f);
                        cosa.transform.rotation = miraAPared * Quaternion.Euler(0, 90 + rnd.Next(-8, 8), 0);
                    }
                    foreach (Renderer rr in cosa.GetComponentsInChildren<Renderer>())
                        rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
                // A separate 1×0.6×0.55 box centred 0.3 up stands in for the whole stack in
                // collisions and later overlap checks.
                BoxCollider bc2 = new GameObject("Pila_colision").AddComponent<BoxCollider>();
                bc2.transform.SetParent(g, false);
                bc2.transform.SetPositionAndRotation(sitio + Vector3.up * 0.3f, miraAPared);
                bc2.size = new Vector3(1.0f, 0.6f, 0.55f);
                pilas++;
                Physics.SyncTransforms();
            }
            // carteles de papel a dos alturas, bien dispersados por toda la tienda
            if (fuente)
                foreach (float altura in new[] { 0.9f, -0.9f })
                {
                    // At most six signs overall, one per text in order, with two attempts per wall
                    // at ±0.9 plus 0 to 0.5 of random slide and heights alternating by 0.12.
                    if (carteles >= textos.Length) break;
                    Vector3 arriba = new Vector3(at.x, sueloY + 1.75f + carteles % 2 * 0.12f, at.z)
                                   + n * 0.012f + alrededor * (altura + (float)rnd.NextDouble() * 0.5f);
                    // An occupied spot 0.1 out from the wall skips this attempt without using up a
                    // text.
                    if (Physics.CheckSphere(arriba + n * 0.1f, 0.06f, ~0, QueryTriggerInteraction.Ignore)) continue;
                    // Dark ink when the background's grayscale exceeds 0.55. Example: yellow
                    // (0.85,0.7,0.15) is about 0.68 and gets dark ink; red (0.75,0.12,0.08) is
                    // about 0.30 and gets white. mundo is true because the position is in world
                    // space.
                    Cartel(g, fuente, textos[carteles], arriba, miraAPared * Quaternion.Euler(0, 180, (float)rnd.Next(-3, 4)),
                           new Vector2(0.46f, 0.36f), tintas[carteles],
                           tintas[carteles].grayscale > 0.55f ? new Color(0.12f, 0.1f, 0.1f) : Color.white, 1.6f, true);
                    carteles++;
                }
        }
        Interactuable puerta = Obj("puerta_tienda");
        if (puerta)
        {
            Bounds hueco = Caja(puerta.gameObject);
            // Flattened direction from the door centre toward the inside point; the mat sits 0.75
            // along it.
            Vector3 hac = mismo - hueco.center; hac.y = 0;
            hac = Eje(hac);
            // When the direction mostly runs along z the mat is 1 on x and 0.6 on z, otherwise
            // swapped, so its long side lies across the doorway.
            Pieza(g, "Felpudo", new Vector3(hueco.center.x, sueloY + 0.008f, hueco.center.z) + hac * 0.75f,
                  Mathf.Abs(hac.z) > 0.5f ? new Vector3(1f, 0.016f, 0.6f) : new Vector3(0.6f, 0.016f, 1f),
                  MatColor("Felpudo", new Color(0.16f, 0.1f, 0.07f), 0.02f, 0f), 0.006f);
        }
        Debug.Log("[Remate] tienda: nevera " + neveras + " · pilas " + pilas + " · carteles " + carteles + " · paredes " + paredes.Count);
    }

    /// <summary>
    /// Builds a coloured quad with bold TextMeshPro on top; mundo picks world or local placement
    /// for the sign's root. The text area is 94% of the paper and auto-sizes between 0.2 and letra.
    /// </summary>
    private static void Cartel(Transform padre, TMPro.TMP_FontAsset fuente, string texto,
                               Vector3 pos, Quaternion rot, Vector2 tam, Color fondo, Color tinta, float letra,
                               bool mundo = false)
    {
        Transform r = new GameObject("Cartel_oferta").transform;
        r.SetParent(padre, false);
        if (mundo) r.SetPositionAndRotation(pos, rot);
        else { r.localPosition = pos; r.localRotation = rot; }
        GameObject papel = GameObject.CreatePrimitive(PrimitiveType.Quad);
        Destroy(papel.GetComponent<Collider>());
        papel.transform.SetParent(r, false);
        papel.transform.localScale = new Vector3(tam.x, tam.y, 1f);
        papel.GetComponent<Renderer>().sharedMaterial = MatColor("Cartel_papel", fondo, 0.05f, 0f);
        papel.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        TMPro.TextMeshPro t = new GameObject("Texto").AddComponent<TMPro.TextMeshPro>();
        t.transform.SetParent(r, false);
        // Pushed slightly toward the quad's visible side so the text is not hidden by the paper at
        // the same depth.
        t.transform.localPosition = new Vector3(0f, 0f, -0.004f);   // justo delante del papel
        t.font = fuente;
        t.text = texto;
        t.color = tinta;
        t.alignment = TMPro.TextAlignmentOptions.Center;
        t.fontSize = letra;
        t.rectTransform.sizeDelta = tam * 0.94f;
        t.enableAutoSizing = true;
        t.fontSizeMin = 0.2f;
        t.fontSizeMax = letra;
        t.fontStyle = TMPro.FontStyles.Bold;
    }
}
