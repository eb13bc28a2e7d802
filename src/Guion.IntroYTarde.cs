/*
 * Dresses the loaded scene after setup. It builds props outside the shop door, re-materials the
 * fireplace logs and moves each grocery package onto whatever lies beneath it. It also runs the
 * afternoon pass, which calls its setup steps one by one, each inside its own try/catch. Several
 * methods test the world with physics queries, then create colliders and call
 * Physics.SyncTransforms so that later queries in the same frame see those colliders. Also
 * included are coroutines for the intro screenshot and for showing the menu after the intro, test
 * hooks for holding objects, and a startup reset of the static introHecha flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Works out which way the shop front faces, then places one ice machine, up to five groups of
    /// bins, oil drums and sacks, and two signs along it. Every placement is checked against the
    /// ground and existing colliders first, and hechos counts how many groups were actually placed.
    /// </summary>
    void GasolineraFuera()
    {
        // Without the shop door there is no doorway to measure from, so nothing is built.
        Interactuable tienda = Obj("puerta_tienda");
        if (!tienda) return;
        Bounds tb = Caja(tienda.gameObject);
        // las baldas del alzado de la tienda quedan al este de x=40
        List<MeshFilter> baldas = UnityEngine.Object.FindObjectsByType<MeshFilter>(
            FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Where(m => m.sharedMesh && m.sharedMesh.name.Contains("steel_frame_shelves")
                && m.transform.position.x > 40f).ToList();   // solo las del alzado
        if (baldas.Count == 0) return;   // escena sin tienda
        // The shelves inside the shop are averaged into one point. For example, shelves at x 42
        // and x 44 give a centroid at x 43.
        Vector3 sud = Vector3.zero;
        foreach (MeshFilter b in baldas) sud += b.transform.position;
        sud /= baldas.Count;
        // The vector from the shelves' centroid to the door centre points out through the doorway,
        // so every later offset is expressed in this frame.
        Vector3 hacia = Eje(tb.center - sud);     // del vano hacia fuera, perpendicular a la fachada
        // Crossing up with the outward direction gives a horizontal axis along the facade. With
        // hacia = +z, derecha comes out as +x.
        Vector3 derecha = Vector3.Cross(Vector3.up, hacia);
        // Every box check, collider and prop uses this rotation, so all of them line up with the
        // facade.
        Quaternion lado = Quaternion.LookRotation(hacia, Vector3.up);
        Transform fuera = new GameObject("Gasolinera_fuera").transform;
        fuera.SetParent(raizRemate, false);
        // fuente de los carteles: si no hay ningún TMPro en la escena se va sin carteles
        TMP_FontAsset fuente = UnityEngine.Object.FindObjectsByType<TMP_Text>(
            FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Select(x => x.font).FirstOrDefault(x => x);
        // Box test on all layers that ignores triggers and is oriented like the facade; semi holds
        // half-extents, not full sizes.
        bool Libre(Vector3 bc, Vector3 semi) => !Physics.CheckBox(bc, semi, lado, ~0,
            QueryTriggerInteraction.Ignore);
        // El suelo bajo p: rayo de 1.5 m por encima hasta 2.5 m por debajo, sin disparadores ni el jugador;
        // solo vale si lo que toca está casi plano (no una pared ni un talud).
        bool sy(Vector3 p, out Vector3 suelo)
        {
            suelo = p;
            // The ray starts 1.5 m above p and is 4 m long, so it reaches 2.5 m below p.
            // RaycastAll returns hits unordered, hence the sort by distance to take the nearest
            // surface first.
            foreach (RaycastHit h in Physics.RaycastAll(p + Vector3.up * 1.5f, Vector3.down, 4f, ~0,
                QueryTriggerInteraction.Ignore).OrderBy(q => q.distance))
            {
                // The player's own collider is skipped so that standing near the door doesn't
                // count as ground.
                if (h.collider.GetComponentInParent<Jugador>()) continue;
                // A normal with y below 0.8 is steeper than about 37 degrees, and the first such
                // hit rejects the spot outright instead of looking further down.
                if (h.normal.y < 0.8f) return false;
                suelo = h.point;
                return true;
            }
            return false;
        }
        // Bottom centre of the door's bounds; all placements are measured from here.
        Vector3 pie = new Vector3(tb.center.x, tb.min.y, tb.center.z);
        // A fixed seed makes the random yaw of the props the same on every run.
        var azar = new System.Random(77);
        int hechos = 0;
        // máquina de hielo junto al vano
        foreach (float lat in new[] { -2.4f, 2.4f, -3.6f, 3.6f })
        {
            if (!sy(pie + hacia * 0.62f + derecha * lat, out Vector3 pm))
                continue;
            // The free-space box is centred 0.75 m up and is 0.4 m deep either way; its width and
            // height half-extents come from EXTRA_SUSTO.
            if (!Libre(pm + Vector3.up * 0.75f, new Vector3(EXTRA_SUSTO, EXTRA_SUSTO, 0.4f))) continue;
            Transform hielo = new GameObject("Maquina_hielo").transform;
            hielo.SetParent(fuera, false);
            hielo.SetPositionAndRotation(pm, lado);   // la misma orientación que los carteles
            Material mH = MatColor("Hielo_chapa", new Color(0.62f, 0.64f, 0.66f), 0.35f, 0.2f);
            // Pieces are built in the machine's local space, so +z local is the outward side where
            // the lid, handle and label sit.
            PiezaLocal(hielo, "Hielo_cuerpo", new Vector3(0, 0.62f, 0), new Vector3(1.1f, 1.24f, 0.7f), mH, 0.02f);
            PiezaLocal(hielo, "Hielo_tapa", new Vector3(0, 0.8f, 0.36f), new Vector3(0.9f, 0.55f, 0.03f),
                MatColor("Hielo_puerta", new Color(0.45f, 0.47f, 0.5f), 0.45f, 0.3f), 0.01f);
            PiezaLocal(hielo, "Hielo_tirador", new Vector3(0, 0.56f, 0.385f), new Vector3(0.3f, 0.03f, 0.03f),
                MatColor("Hielo_tirador", new Color(0.2f, 0.2f, 0.2f), 0.5f, 0.8f), 0.008f);
            if (fuente)
                Cartel(hielo, fuente, "ICE", new Vector3(0, 1.1f, 0.356f),
                    Quaternion.Euler(0, 180, 0), new Vector2(0.9f, 0.22f),
                    new Color(0.1f, 0.25f, 0.5f), Color.white, 2f, false);
            // The collider copies the body piece's centre and size so that the machine blocks the
            // player like the mesh does.
            BoxCollider hc = hielo.gameObject.AddComponent<BoxCollider>();
            hc.center = new Vector3(0, 0.62f, 0); hc.size = new Vector3(1.1f, 1.24f, 0.7f);
            hechos++;
            // Syncing here makes the new collider visible to the Libre checks of the following
            // slots.
            Physics.SyncTransforms();
            break;
        }
        // Template for the rubbish bin; if it is missing, only the "cubo" slot is skipped.
        Transform cubo = Buscar("Cubo_basura");
        // un cubo de basura, dos grupos de bidones de aceite y dos pares de sacos a lo largo de la fachada
        foreach ((float lat, string que) in new[] { (1.5f, "cubo"), (-1.5f, "aceite"),
            (4.6f, "saco"), (-4.8f, "saco"), (5.8f, "aceite") })
        {
            // Unlike the ice machine, every slot here is tried independently, so anywhere from
            // zero to five groups can be placed.
            if (!sy(pie + hacia * 0.5f + derecha * lat, out Vector3 pb)) continue;
            if (!Libre(pb + Vector3.up * 0.5f, new Vector3(0.4f, 0.35f, 0.35f))) continue;
            if (que == "cubo")
            {
                if (!cubo) continue;
                // The copy loses its Interactuable components so the player cannot use it like the
                // original. It is then moved so its bounds' bottom centre sits on pb; bounds that
                // start 0.1 m above pb move it down 0.1 m.
                GameObject c = Instantiate(cubo.gameObject, fuera);
                c.name = "Cubo_tienda";
                foreach (Interactuable i in c.GetComponentsInChildren<Interactuable>()) Destroy(i);
                Bounds cb = Caja(c);
                c.transform.position += new Vector3(pb.x - cb.center.x, pb.y - cb.min.y, pb.z - cb.center.z);
            }
            else
            {
                // Sacks come in pairs; oil drums come in stacks of four.
                for (int k = 0; k < (que == "saco" ? 2 : 4); k++)
                {
                    GameObject m = ModeloExtra(que, que, fuera);
                    if (m)
                    {
                        // Sacks spread along the facade at k − 0.5 times 0.5 m, so k = 0 sits at
                        // −0.25 m and k = 1 at +0.25 m. Their yaw varies between −30 and 29
                        // degrees because Next excludes its upper bound.
                        if (que == "saco") { m.transform.position = pb + derecha * (k - 0.5f) * 0.5f;
                            m.transform.rotation = lado * Quaternion.Euler(0, azar.Next(-30, 30), 0);
                            m.transform.localScale = Vector3.one * 0.85f; }
                        else { m.transform.position = pb + derecha * ((k % 2) - 0.5f) * 0.16f
                            + Vector3.up * (k / 2) * 0.207f;
                            m.transform.rotation = lado * Quaternion.Euler(0, 90 + azar.Next(-10, 10), 0); }
                    }
                }
            }
            // colisión de retranqueo
            BoxCollider bc2 = new GameObject("Fuera_colision").AddComponent<BoxCollider>();
            bc2.transform.SetParent(fuera, false);
            bc2.transform.SetPositionAndRotation(pb + Vector3.up * 0.3f, lado);
            bc2.size = new Vector3(0.8f, 0.6f, 0.5f);
            hechos++;
            Physics.SyncTransforms();
        }
        // Signs need a TMP font, so they are skipped when the scene has no TMP_Text to borrow one
        // from.
        if (fuente)
        {
            // horario junto al vano
            Cartel(fuera, fuente, "OPEN\n6 AM - 9 PM", pie + hacia * 0.14f + derecha * 1.15f + Vector3.up * 1.6f,
                lado * Quaternion.Euler(0, 180, 2f), new Vector2(0.5f, 0.36f),
                new Color(0.9f, 0.88f, 0.8f), new Color(0.6f, 0.1f, 0.08f), 1.6f, true);
            // al otro lado del vano
            Cartel(fuera, fuente, "LIVE BAIT\nCOLD BEER", pie + hacia * 0.14f - derecha * 1.2f + Vector3.up * 1.7f,
                lado * Quaternion.Euler(0, 180, -2f), new Vector2(0.6f, 0.4f),
                new Color(0.12f, 0.3f, 0.2f), Color.white, 1.6f, true);
        }
        // The count covers the ice machine plus every facade slot that passed.
        Debug.Log("[Remate] exterior de la gasolinera: " + hechos + " grupos");
    }

    /// <summary>
    /// Real-time waiting ignores Time.timeScale, so the delay holds even if the game is paused.
    /// Waiting for end of frame lets the frame finish rendering before it is captured.
    /// </summary>
    IEnumerator FotoIntro(string ruta)
    {
        // ~2 segundos de espera con el mensaje ya montado
        yield return new WaitForSecondsRealtime(2.2f);
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(ruta);
    }

    /// <summary>
    /// Runs at startup before the first scene loads, so introHecha is false at the start of every
    /// play session even when static fields survive between sessions.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void IntroDeNuevo() { introHecha = false; }

    void TroncosConCorteza()
    {
        // Los troncos de la chimenea toman el material de la leña de la escena
        GameObject morillos = GameObject.Find("Morillos");
        // Without the fireplace andirons there are no logs to re-material.
        if (!morillos) return;
        Material referencia = null;
        foreach (MeshRenderer r in UnityEngine.Object.FindObjectsByType<MeshRenderer>(
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Renderers under the andirons are skipped so the logs never pick up their own
            // material.
            if (r.transform.IsChildOf(morillos.transform)) continue;
            string n = r.name.ToLowerInvariant();
            if (!(n.Contains("lena") || n.Contains("leña") || n.Contains("tronco") || n.Contains("log")))
                continue;
            Material m = r.sharedMaterial;
            // Only URP materials that have a main texture qualify. A later match overwrites an
            // earlier one, except that the first name containing "lena" or "leña" stops the search
            // and wins.
            if (!m || !m.shader || !m.shader.name.Contains("Universal") || !m.mainTexture) continue;
            referencia = m;
            if (n.Contains("lena") || n.Contains("leña")) break;   // del paquete de la escena
        }
        // Flat brown fallback when no textured wood was found.
        if (!referencia) referencia = MatColor("Corteza_lisa", new Color(.2f, .13f, .08f), 0.05f, 0f);
        // todos los troncos usan el MISMO material
        int n2 = 0;
        foreach (Renderer r in morillos.GetComponentsInChildren<Renderer>(true))
        {
            if (!r.name.StartsWith("Tronco")) continue;
            Material[] lista = r.sharedMaterials;
            // Every slot is replaced and the slot count is kept, so multi-material logs also end
            // up with one uniform look.
            for (int i = 0; i < lista.Length; i++) lista[i] = referencia;
            r.sharedMaterials = lista;
            n2++;
        }
        Debug.Log("[Remate] troncos de la chimenea con el material «" + referencia.name + "»: " + n2);
    }

    IEnumerator IntroYMenu(Menu menu)
    {
        // The main menu appears only after the intro coroutine has finished.
        yield return IntroBrateVo();
        menu.MostrarPrincipal();
    }

    // Pruebas en caliente: la persona carga lo nombrado (escopeta| cerillas| cualquier objeto por
    // su nombre) igual que si lo hubiera cogido.
    public bool PruebaSostener(string nombre)
    {
        // Returns whether the shotgun actually ended up in hand, not just that the request was
        // made.
        if (nombre == "escopeta") { EscopetaEnMano(); return enMano != null; }
        if (nombre == "cerillas")
        {
            // A temporary match box is built, angled 25 degrees, handed to Sostener and destroyed
            // straight after.
            GameObject f = CajaDeCerillas();
            f.transform.rotation = Quaternion.Euler(0, 25, 0);
            Sostener(0.17f, f.transform);
            Destroy(f);
            return true;
        }
        Transform objetivo = Buscar(nombre);
        // Falls back to a plain scene lookup by exact name when Buscar fails.
        if (!objetivo) { GameObject raiz = GameObject.Find(nombre); objetivo = raiz ? raiz.transform : null; }   // Buscar no encuentra «Pair Of Candles»
        if (!objetivo) return false;
        Sostener(0.3f, objetivo);
        return true;
    }
    public void PruebaSoltar() { Soltar(); }

    // Cada paquete de compras de la cabaña se baja o se sube hasta apoyarse en lo que tiene debajo.
    void AsentarCompras()
    {
        // Without the cabin there are no packages to settle.
        GameObject cab = GameObject.Find("Cabana");
        if (!cab) return;
        StringBuilder detalle = new StringBuilder();
        MeshRenderer[] todos = cab.GetComponentsInChildren<MeshRenderer>(true);
        // Only direct children of the cabin whose names start with "Compra_" count as packages.
        foreach (Transform hueco in cab.transform)
        {
            if (!hueco.name.StartsWith("Compra_")) continue;
            MeshRenderer[] partes = hueco.GetComponentsInChildren<MeshRenderer>(true);
            if (partes.Length == 0) continue;
            // The union of every part's bounds gives the whole package's footprint and its lowest
            // point.
            Bounds donde = partes[0].bounds;
            foreach (MeshRenderer r in partes) donde.Encapsulate(r.bounds);
            // colisionadores provisionales en las mallas de debajo para buscar el apoyo; se
            // destruyen al acabar
            List<MeshCollider> cajetin = new List<MeshCollider>();
            // Negative infinity means no support found yet; Mathf.Max then keeps the highest
            // surface hit.
            float y = float.NegativeInfinity;
            foreach (MeshRenderer r in todos)
            {
                if (r.transform.IsChildOf(hueco) || !r.enabled) continue;
                Bounds rb = r.bounds;
                // Anything under 0.35 m in both x and z is skipped as small hardware.
                if (rb.size.x < 0.35f && rb.size.z < 0.35f) continue;          // herrajes sueltos
                // A support must lie under the package's centre in x and z.
                if (donde.center.x < rb.min.x || donde.center.x > rb.max.x
                    || donde.center.z < rb.min.z || donde.center.z > rb.max.z) continue;
                // The surface's bottom may be at most 5 cm above the package's bottom, and its top
                // at most 60 cm below.
                if (rb.min.y > donde.min.y + 0.05f || rb.max.y < donde.min.y - 0.6f) continue;
                MeshFilter mf = r.GetComponent<MeshFilter>();
                // Only readable meshes can feed a MeshCollider. Renderers that already have one
                // are left alone, so no scene-owned collider gets destroyed afterwards.
                if (!mf || !mf.sharedMesh || !mf.sharedMesh.isReadable || r.GetComponent<MeshCollider>())
                    continue;
                MeshCollider mc = r.gameObject.AddComponent<MeshCollider>();
                mc.sharedMesh = mf.sharedMesh;
                cajetin.Add(mc);
            }
            // The new colliders must be synced before Raycast can hit them.
            Physics.SyncTransforms();
            // Five rays are cast: the centre plus ±4 cm in x and z, each starting 25 cm above the
            // package's bottom and 1 m long. Collider.Raycast tests only that collider, and the
            // highest hit is kept.
            foreach (MeshCollider mc in cajetin)
                foreach (Vector3 d in new[] { Vector3.zero, new Vector3(.04f, 0, 0), new Vector3(-.04f, 0, 0),
                    new Vector3(0, 0, .04f), new Vector3(0, 0, -.04f) })
                    if (mc.Raycast(new Ray(new Vector3(donde.center.x, donde.min.y + .25f,
                        donde.center.z) + d, Vector3.down), out RaycastHit h, 1f))
                        y = Mathf.Max(y, h.point.y);
            // The temporary colliders are removed once their heights have been read.
            foreach (MeshCollider mc in cajetin) Destroy(mc);
            // sin malla legible debajo: se mide por la caja de lo que queda justo debajo
            if (float.IsNegativeInfinity(y))
                foreach (MeshRenderer r in todos)
                {
                    if (r.transform.IsChildOf(hueco) || !r.enabled) continue;
                    Bounds rb = r.bounds;
                    // The bounds fallback is stricter: at least 0.5 m across, with a top between
                    // 35 cm below and 6 cm above the package's bottom.
                    if (rb.size.x < 0.5f && rb.size.z < 0.5f) continue;
                    if (donde.center.x < rb.min.x || donde.center.x > rb.max.x
                        || donde.center.z < rb.min.z || donde.center.z > rb.max.z) continue;
                    if (rb.max.y > donde.min.y + 0.06f || rb.max.y < donde.min.y - 0.35f) continue;
                    y = Mathf.Max(y, rb.max.y);
                }
            // A package with no support is logged and left where it is.
            if (float.IsNegativeInfinity(y)) { detalle.Append(hueco.name + " sin apoyo debajo · "); continue; }
            // The 2 mm lift keeps the cartons touching rather than sinking in. With support at
            // 0.80 and a bottom at 0.83, hasta is −0.028 and the log reads "baja 2.8 cm".
            float hasta = y + 0.002f - donde.min.y;              // que los cartones toquen
            // Corrections of 4 mm or less are skipped.
            if (Mathf.Abs(hasta) <= 0.004f) continue;            // de menos, nada
            hueco.position += Vector3.up * hasta;
            detalle.Append(hueco.name + (hasta < 0 ? " baja " : " sube ")
                + (Mathf.Abs(hasta) * 100).ToString("0.0") + " cm · ");
        }
        Debug.Log("[Remate] compras asentadas en la mesa: " + detalle);
    }

    // ---- Pasada de tarde -------------
    void MontarTarde()
    {
        // Each step is wrapped so that an exception is logged with its label and the following
        // steps still run.
        void P(string que, Action a) { try { a(); } catch (Exception e) { Debug.LogWarning("[Tarde] " + que + ": " + e); } }
        // Sin detalle: esta pasada se queda fuera
        if (SinDetalle) return;
        P("cortinas", CortinasTodas);
        P("cristal", CristalVisible);
        P("llave", LlaveEscondida);
        P("arándanos", ArandanosYSendero);
        P("cocina", CocinaNueva);
        P("teléfono", TelefonoDerecho);
        P("salón", SalonDespejado);
        P("nota de Tom", NotaDeTom);
        P("bisel", BiselarCubos);
        // One sync at the end lets colliders created by any step take part in later physics
        // queries.
        Physics.SyncTransforms();
    }

    void CortinasTodas()
    {
        Material tela = Pliegues.MaterialTela();
        Material barra = MatEscena("Barra") ?? MatColor("Barra", new Color(.08f, .07f, .06f), 0.4f, 0.6f);
        // The hallway curtains need both the cabin root and the fabric material.
        if (cabT && tela)
        {
            // pasillo
            Vector3 o = B(8.0f, 0.305f, 0.85f), i = B(9.0f, 0.305f, 0.85f);
            Pliegues.Crear("Cortina_pasillo", true, o.z, Mathf.Min(o.x, i.x), Mathf.Max(o.x, i.x), o.y, 1.4f, tela, cabT);
            CajaB("Cortina_pasillo_barra", 7.65f, 0.290f, 2.25f, 9.35f, 0.320f, 2.28f, barra, 0.008f, 1f, false, null);
            // el ala este del pasillo
            Vector3 e = B(11.695f, 1.20f, 0.85f), f = B(11.695f, 2.40f, 0.85f);
            // The false flag and the z range lay this curtain out along z, across the east wing,
            // instead of along x.
            Pliegues.Crear("Cortina_pasillo_este", false, e.x, Mathf.Min(e.z, f.z), Mathf.Max(e.z, f.z),
                e.y, 1.4f, tela, cabT);
            CajaB("Cortina_pasillo_este_barra", 11.68f, 0.85f, 2.25f, 11.710f, 2.750f, 2.28f, barra, 0.008f, 1f);
        }
        // cada ventana con cortina y sin componente propio recibe una zona que la cierra
        HashSet<string> conCortina = new HashSet<string>();
        // Windows whose curtains already have a Cortinas component are collected by prefix so they
        // are not given a second one.
        foreach (Cortinas c in UnityEngine.Object.FindObjectsByType<Cortinas>(
            FindObjectsInactive.Include, FindObjectsSortMode.None)) conCortina.Add(c.prefijo);
        foreach (string ventana in new[] { "Cortina_salon", "Cortina_cocina", "Cortina_pasillo", "Cortina_pasillo_este" })
        {
            // A window is skipped if it already has its own component or if Pliegues has built
            // nothing under that name.
            if (conCortina.Contains(ventana) || !Pliegues.Tiene(ventana)) continue;
            Bounds caja = default; bool hay = false;
            // The length test allows exactly one character between the prefix and "_tela", e.g.
            // "Cortina_salon_3_tela". Only active renderers are searched here.
            foreach (MeshRenderer r in UnityEngine.Object.FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None))
                if (r.name.StartsWith(ventana + "_") && r.name.EndsWith("_tela")
                    && r.name.Length == ventana.Length + 7)
                { if (!hay) { caja = r.bounds; hay = true; } else caja.Encapsulate(r.bounds); }
            if (!hay) continue;
            GameObject zona = new GameObject("Zona_" + ventana);
            zona.transform.position = caja.center;
            // The zone is parented with world position kept, so it stays centred on the fabric.
            if (cabT) zona.transform.SetParent(cabT, true);
            BoxCollider bc = zona.AddComponent<BoxCollider>();
            // The zone is a trigger and is padded 0.3 m in x and z beyond the fabric's bounds so
            // the player can reach it slightly off the window.
            bc.isTrigger = true; bc.size = caja.size + new Vector3(0.3f, 0f, 0.3f);
            Cortinas nueva = zona.AddComponent<Cortinas>();
            nueva.id = "cortinas_" + ventana;
            nueva.prefijo = ventana;
            nueva.accionES = "Cerrar las cortinas";
            nueva.accionEN = "Close the curtains";
            nueva.activo = true;
        }
        // Runs once, after every zone, old or new, exists.
        Cortinas.ActivarAbiertas();
    }

    void CristalVisible()
    {
        // los cristales con lluvia pasan a un panel translúcido
        Material cristal = null;
        foreach (MeshRenderer r in UnityEngine.Object.FindObjectsByType<MeshRenderer>(
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            Material m = r.sharedMaterial;
            if (!m || !r.name.Contains("_cristal") || !m.name.StartsWith("Cristal_lluvia")) continue;
            // Only the first matching renderer creates the material; every later match reuses the
            // same instance, so one edit affects all panes. PruebaCristal supplies its alpha.
            if (!cristal)
            {
                cristal = new Material(m) { name = "Cristal_claro" };
                cristal.SetColor("_BaseColor", new Color(0.72f, 0.78f, 0.76f, PruebaCristal));
                cristal.SetFloat("_Smoothness", 0.9f);
                if (cristal.HasProperty("_BumpScale")) cristal.SetFloat("_BumpScale", 0.35f);
            }
            r.sharedMaterial = cristal;
        }
        // The shared glass material is handed to Reflejos when that instance exists.
        if (cristal && Reflejos.I) Reflejos.I.cristal = cristal;
        // El cristal de la gasolinera (Gas_cristal) se sustituye por un vidrio transparente
        // sin pase de sombras.
        Material gcristal = null;
        foreach (MeshRenderer r in UnityEngine.Object.FindObjectsByType<MeshRenderer>(
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            Material m = r.sharedMaterial;
            if (!m || m.name != "Gas_cristal") continue;
            if (!gcristal)
            {
                // URP Lit switched to transparent by hand: the surface and blend floats, the
                // keywords, the RenderType tag and queue 3000 all describe the same mode and have
                // to change together.
                gcristal = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Gas_cristal_claro" };
                gcristal.SetFloat("_Surface", 1f);
                gcristal.SetFloat("_Blend", 0f);
                gcristal.SetFloat("_BlendModePreserveSpecular", 1f);
                gcristal.SetFloat("_ZWrite", 0f);
                // One plus OneMinusSrcAlpha is premultiplied blending, which matches the
                // _ALPHAPREMULTIPLY_ON keyword and keeps highlights bright on an almost clear
                // pane.
                gcristal.SetFloat("_SrcBlend", (float)BlendMode.One);
                gcristal.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
                gcristal.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                gcristal.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                gcristal.SetOverrideTag("RenderType", "Transparent");
                gcristal.renderQueue = 3000;
                // Shadows are switched off twice: the shadow pass is disabled in the material and
                // the renderer stops casting, so the pane does not darken the shop.
                gcristal.SetShaderPassEnabled("ShadowCaster", false);
                gcristal.SetColor("_BaseColor", new Color(0.6f, 0.68f, 0.7f, 0.12f));
                gcristal.SetFloat("_Smoothness", 0.92f);
                gcristal.SetFloat("_Metallic", 0f);
                // The rain texture is reused at 2.5× tiling only if the first loop created the
                // rain material, which makes this block depend on running after it.
                if (cristal && cristal.HasProperty("_BaseMap") && cristal.GetTexture("_BaseMap"))
                {
                    gcristal.SetTexture("_BaseMap", cristal.GetTexture("_BaseMap"));
                    gcristal.SetTextureScale("_BaseMap", new Vector2(2.5f, 2.5f));
                }
            }
            r.sharedMaterial = gcristal;
            r.shadowCastingMode = ShadowCastingMode.Off;
        }
    }

    void LlaveEscondida()
    {
        // Without the key object nothing is changed.
        if (!llaveObjeto) return;
        // la llave pierde sus luces, toma un latón viejo y se apoya en el suelo junto al tocón,
        // por el lado donde estaba, con una mancha de tierra debajo
        foreach (Light l in llaveObjeto.GetComponentsInChildren<Light>(true))
            UnityEngine.Object.Destroy(l.gameObject);
        Material laton0 = MatColor("Laton_viejo", new Color(.42f, .33f, .16f), 0.62f, 0.85f);
        foreach (Renderer r in llaveObjeto.GetComponentsInChildren<Renderer>(true)) r.sharedMaterial = laton0;
        Transform tocon = Buscar("Tocon_hacha");
        Renderer tr = tocon ? tocon.GetComponent<Renderer>() : null;
        if (!tr) return;
        Bounds tb = tr.bounds;
        // Only the horizontal direction matters; a key exactly above the stump's centre falls back
        // to +x so Normalize has a usable vector.
        Vector3 hacia = llaveObjeto.transform.position - tb.center;  // lado por donde estaba
        hacia.y = 0f; if (hacia.sqrMagnitude < 0.001f) hacia = Vector3.right; hacia.Normalize();
        // The smaller horizontal half-extent puts the key 1.5 cm outside the stump's narrower
        // radius.
        float radio = Mathf.Min(tb.extents.x, tb.extents.z);
        Vector3 pos = tb.center + hacia * (radio + 0.015f);
        // The ground is sampled from 1 m above, and the key sits 6 mm above it.
        Vector3 suelo = AlSuelo(pos + Vector3.up);
        pos.y = suelo.y + 0.006f;
        llaveObjeto.transform.position = pos;
        llaveObjeto.transform.rotation = Quaternion.LookRotation(
            Vector3.Cross(Vector3.up, hacia), Vector3.up) * Quaternion.Euler(0, 90, 0);
        // una ficha plana de tierra debajo
        Material tierra = MatTransparente(Mancha(64, 1.6f), new Color(0.03f, 0.025f, 0.02f, 0.55f));
        GameObject mancha = GameObject.CreatePrimitive(PrimitiveType.Quad);
        mancha.name = "Tierra_llave";
        // The collider is removed so the decal quad never blocks the player or ray queries.
        Destroy(mancha.GetComponent<Collider>());
        mancha.transform.SetParent(llaveObjeto.transform.parent, true);
        // The patch sits 2 mm below the key and 5 cm further out, so it shows around the key
        // instead of covering it.
        mancha.transform.position = new Vector3(pos.x, suelo.y + 0.004f, pos.z) + hacia * 0.05f;
        // A 90 degree turn about x makes the quad lie flat, facing upward.
        mancha.transform.rotation = Quaternion.Euler(90, 0, 0);
        mancha.transform.localScale = new Vector3(0.42f, 0.30f, 1f);
        MeshRenderer mrT = mancha.GetComponent<MeshRenderer>();
        mrT.sharedMaterial = tierra;
        mrT.shadowCastingMode = ShadowCastingMode.Off;
        // Kept in llaveMancha so other code can reach the patch later.
        llaveMancha = mancha;
    }

    // --- Lit con transparencia alfa y sin sombras --------------------------------------------------------
    static Material MatLitTransparente(Texture tex, Color c)
    {
        // Straight alpha blending (SrcAlpha, OneMinusSrcAlpha), unlike the premultiplied
        // gas-station glass. Queue 2990 draws just before the default transparent queue of 3000.
        Material m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Lit_transparente" };
        if (tex) { m.SetTexture("_BaseMap", tex); m.mainTexture = tex; }
        m.SetColor("_BaseColor", c);
        m.SetFloat("_Smoothness", 0.05f);
        m.SetFloat("_Metallic", 0f);
        // transparencia alfa
        m.SetFloat("_Surface", 1f);
        m.SetFloat("_Blend", 0f);
        m.SetFloat("_ZWrite", 0f);
        m.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
        m.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
        m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        m.SetOverrideTag("RenderType", "Transparent");
        m.renderQueue = 2990;
        // Turning off the shadow pass keeps the translucent surface from casting solid shadows.
        m.SetShaderPassEnabled("ShadowCaster", false);
        return m;
    }
}
