/*
 * Runs scripted kitchen chores as coroutines: washing a plate and boiling water in a pot to make
 * coffee. It also holds helpers that build box-shaped pieces and load extra models and materials,
 * plus a detail pass that rounds cube edges and lowers lamps. Each chore repeats one cycle: spawn
 * a zone with ZonaViva, wait on Tarea for its key, destroy the zone, then animate frame by frame.
 * Jugador.Bloqueado is set while those animations run. The chores share the kitchen anchors
 * cocinaT, senoFondo and grifoBoca, the lazily built escurridor and contenidoOlla. MontarDetalle
 * must set cabT and raizDetalle before CajaB and B are used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.UI;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using UnityEngine.Rendering.Universal;
using TMPro;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Walks the player through picking up the plate, carrying it to the sink and an 8.5-second
    /// scrub animation, then stands it on the drying rack.
    /// </summary>
    IEnumerator Fregar2()
    {
        // Sin cocina o sin plato en la mesa, se friega como siempre.
        if (cocinaT == null || platoGO == null || !platoGO.activeSelf) { yield return Fregar(); yield break; }
        Jugador j = Jugador.I;
        // The pick-up zone is the plate's bounds grown by 0.3 in total on each axis.
        Bounds bp = Caja(platoGO);
        var z0 = ZonaViva("Plato_coger", bp.center, bp.size + new Vector3(0.3f, 0.3f, 0.3f), null, "olla_fregar",
            "Coger el plato", "Pick up the plate");
        yield return Tarea("Coge el plato de la mesa", "Pick up the plate from the table", "olla_fregar");
        Destroy(z0.gameObject);
        if (cucharaGO) cucharaGO.SetActive(false);
        Sostener(0.22f, platoGO.transform);
        // The table plate stays hidden while held and reappears only once it is placed in the
        // sink.
        Visible(platoGO, false);
        var z = ZonaViva("Fregadero_usar", senoFondo + Vector3.up * 0.3f, new Vector3(0.9f, 0.8f, 0.8f), null,
            "fregar", "Fregar el plato", "Wash the plate");
        yield return Tarea("Friega el plato en el fregadero (cocina, bajo la ventana)", "Wash the plate in the sink (kitchen, under the window)", "fregar");
        Destroy(z.gameObject);
        Soltar();
        yield return Arrimarse(senoFondo + Vector3.up * 0.2f, 0.72f, true);
        Visible(platoGO, true);
        // Faces the plate along the stove's forward axis and tips it 24 degrees about its local X,
        // so its normal is never vertical. This keeps the cross products in the scrub loop
        // non-zero.
        platoGO.transform.rotation = Quaternion.LookRotation(cocinaT.forward, Vector3.up) * Quaternion.Euler(-24f, 0f, 0f);
        SobreSitio(platoGO, senoFondo + Vector3.up * 0.012f + cocinaT.forward * 0.03f);
        // The stain's colour starts at alpha 0.75, and the loop fades that alpha by writing
        // _BaseColor on this same material.
        Material sucio = MatLitTransparente(Mancha(64, 0.7f), new Color(0.3f, 0.12f, 0.06f, 0.75f));
        GameObject velo = GameObject.CreatePrimitive(PrimitiveType.Quad);
        // The overlay quad only draws the dirt, so its primitive collider is removed.
        Destroy(velo.GetComponent<Collider>());
        velo.transform.SetParent(platoGO.transform, false);
        velo.transform.localPosition = new Vector3(0f, 0.0125f, 0f);
        // Rotating 90 degrees about X lays the quad flat on the plate, 0.0125 above the plate's
        // local origin.
        velo.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        velo.transform.localScale = Vector3.one * 0.15f;
        velo.GetComponent<Renderer>().sharedMaterial = sucio;
        // The player stays locked from here until the plate is on the rack at the end.
        j.Bloqueado = true; j.MirarHacia(senoFondo + Vector3.up * 0.06f);
        GameObject chorro = Chorro(grifoBoca, new Vector3(grifoBoca.x, senoFondo.y + 0.03f, grifoBoca.z));
        Transform esp = new GameObject("Estropajo").transform;
        PiezaLocal(esp, "Esponja", Vector3.zero, new Vector3(0.095f, 0.028f, 0.062f),
            MatColor("Esponja", new Color(0.8f, 0.66f, 0.2f), 0.05f), 0.006f);
        PiezaLocal(esp, "Fibra", new Vector3(0f, -0.017f, 0f), new Vector3(0.095f, 0.008f, 0.062f),
            MatColor("Fibra", new Color(0.12f, 0.3f, 0.14f), 0.02f), 0.002f);
        List<Transform> espuma = new List<Transform>();
        Material espMat = MatColor("Espuma", new Color(0.93f, 0.94f, 0.95f), 0.4f);
        // A fixed seed gives the same foam layout on every run.
        System.Random srnd = new System.Random(4);
        for (int i = 0; i < 22; i++)
        {
            GameObject e = new GameObject("Espuma");
            e.AddComponent<MeshFilter>().sharedMesh = Esfera();
            e.AddComponent<MeshRenderer>().sharedMaterial = espMat;
            // Each bubble is offset by up to ±0.15 on X and Z around the sink bottom, 0.012 above
            // it.
            e.transform.position = senoFondo + new Vector3((float)srnd.NextDouble() - 0.5f, 0f, (float)srnd.NextDouble() - 0.5f) * 0.3f
                                   + Vector3.up * 0.012f;
            // Bubbles start at zero scale and are grown by the loop.
            e.transform.localScale = Vector3.zero;
            espuma.Add(e.transform);
        }
        StartCoroutine(Repetir("fregar_olla", 7f, 0.7f, 1.1f, EXTRA_SUSTO));
        Tareas.I.Nueva("Fregando", "Washing up");
        const float durF = 8.5f;
        // The plate's centre and normal are read once, because the plate does not move during the
        // scrub.
        Vector3 centroP = Caja(platoGO).center; Vector3 nrmP = platoGO.transform.up;
        for (float t = 0; t < durF; t += Time.deltaTime)
        {
            float k = t / durF;
            Narrador.I.Barra("Fregando", "Washing up", k);
            Vector3 eP = Vector3.Cross(nrmP, Vector3.up).normalized; Vector3 eP2 = Vector3.Cross(nrmP, eP);
            // The sponge traces a Lissajous-like path 0.036 above the plate: ±0.045 along eP at 7
            // rad/s and ±0.04 along eP2 at 5.3 rad/s.
            esp.position = centroP + nrmP * 0.036f + eP * (Mathf.Cos(t * 7f) * 0.045f) + eP2 * (Mathf.Sin(t * 5.3f) * 0.04f);
            esp.rotation = Quaternion.LookRotation(eP, nrmP) * Quaternion.Euler(0f, Mathf.Sin(t * 3f) * 25f, 0f);
            // Stain alpha is 0.75·(1−1.5k), clamped. It reaches zero at k = 2/3, which is about
            // 5.7 s into the 8.5 s scrub.
            sucio.SetColor("_BaseColor", new Color(0.3f, 0.12f, 0.06f, 0.75f * Mathf.Clamp01(1f - k * 1.5f)));
            for (int i = 0; i < espuma.Count; i++)
            {
                // The first factor staggers each bubble's appearance. Bubble 0 starts at k = 0 and
                // is full at k ≈ 0.33, while bubble 21 starts at k = 0.56 and is full at k ≈ 0.89.
                // The second factor shrinks every bubble from k ≈ 0.883, reaching 0.3 as k nears
                // 1.
                float ki = Mathf.Clamp01(k * 3f - i * 0.08f) * Mathf.Clamp01((1.05f - k) * 6f);
                // i % 5 * 0.2f groups as (i % 5)·0.2, so the bubbles cycle through five size
                // steps.
                espuma[i].localScale = new Vector3(0.03f, 0.014f, 0.03f) * ki * (EXTRA_SUSTO + i % 5 * 0.2f);
            }
            // Sets the test notice only in the narrow window where progress is between 45% and
            // 47%.
            if (Prueba.Activa && k > 0.45f && k < 0.47f) Prueba.Aviso = "fregando";
            yield return null;
        }
        // After the loop the bar gets −1, which is outside the 0..1 progress range used above.
        Narrador.I.Barra("Fregando", "Washing up", -1f);
        Tareas.I.Hecha("Fregando");
        Destroy(chorro); Destroy(esp.gameObject);
        foreach (var e in espuma) Destroy(e.gameObject);
        Destroy(velo);
        // The rack is built on first use and then reused.
        if (escurridor == null)
            escurridor = Escurridor(SitioEncimera(-0.52f, -0.02f));
        // LookRotation(up, right) stands the plate on its edge with its face toward the stove's
        // side, then rolls it 12 degrees.
        platoGO.transform.rotation = Quaternion.LookRotation(Vector3.up, cocinaT.right) * Quaternion.Euler(0, 0, 12);
        Bounds eb = Caja(escurridor);
        // Centres the plate on the rack, 0.012 above the rack's lowest point.
        SobreSitio(platoGO, new Vector3(eb.center.x, eb.min.y + 0.012f, eb.center.z));
        Sonar("golpe_seco", 0.12f);
        j.Bloqueado = false;
    }

    /// <summary>
    /// Builds a wire rack 0.30 wide and 0.24 deep from small rounded boxes parented to one root,
    /// facing the same way as the stove.
    /// </summary>
    GameObject Escurridor(Vector3 sitio)
    {
        GameObject g = new GameObject("Escurridor");
        g.transform.position = sitio;
        g.transform.rotation = Quaternion.LookRotation(cocinaT.forward, Vector3.up);
        Material mat = MatColor("Escurridor_alambre", new Color(0.55f, 0.56f, 0.58f), 0.7f, 0.8f);
        float ancho = 0.30f, fondo = 0.24f;
        Transform t = g.transform;
        // For s = −1 and +1: a low and a high rail run along X at z = ±0.12, and a low crosspiece
        // sits at x = ±0.15.
        foreach (int s in new[] { -1, 1 })
        {
            PiezaLocal(t, "Larguero", new Vector3(0f, 0.012f, s * fondo * 0.5f), new Vector3(ancho, 0.008f, 0.008f), mat, 0.003f);
            PiezaLocal(t, "Larguero", new Vector3(0f, 0.075f, s * fondo * 0.5f), new Vector3(ancho, 0.006f, 0.006f), mat, 0.002f);
            PiezaLocal(t, "Travesano", new Vector3(s * ancho * 0.5f, 0.012f, 0f), new Vector3(0.008f, 0.008f, fondo), mat, 0.003f);
        }
        // Varillas verticales a cada lado y una varilla de base por cada par
        for (int i = 0; i < 9; i++)
        {
            // Nine rods span x = −0.13 to +0.13 in steps of 0.26/8 = 0.0325.
            float x = -ancho * 0.5f + 0.02f + i * (ancho - 0.04f) / 8f;
            foreach (int s in new[] { -1, 1 })
                PiezaLocal(t, "Varilla", new Vector3(x, 0.045f, s * fondo * 0.5f), new Vector3(0.005f, 0.07f, 0.005f), mat, 0.002f);
            PiezaLocal(t, "Varilla_base", new Vector3(x, 0.012f, 0f), new Vector3(0.004f, 0.004f, fondo), mat, 0.0015f);
        }
        return g;
    }

    /// <summary>
    /// Needs the "cena" pot, the "fuego_olla" burner zone and cocinaT, and exits at once if any is
    /// missing. Then: fill the pot at the sink, place it on the burner, switch the burner on, boil,
    /// pour in the coffee, and reset the pot behind a fade.
    /// </summary>
    IEnumerator Cafe2(Interactuable cafe)
    {
        Interactuable o, z2;
        objetos.TryGetValue("cena", out o);
        objetos.TryGetValue("fuego_olla", out z2);
        if (!o || !z2 || cocinaT == null) yield break;
        Jugador j = Jugador.I;
        // The pot's starting pose is saved so it can be restored at the end.
        Vector3 sitioMesa = o.transform.position; Quaternion giroMesa = o.transform.rotation;
        QuitarTapa(o);
        Bounds bc = Caja(o.gameObject);
        // 1) La olla de la mesa, al fregadero, a llenarla
        var z = ZonaViva("Olla_cafe", bc.center, bc.size + new Vector3(0.3f, 0.3f, 0.3f), null, "olla_cafe",
            "Coger la olla", "Pick up the pot");
        yield return Tarea("Coge la olla (mesa de la cocina)", "Pick up the pot (kitchen table)", "olla_cafe");
        Destroy(z.gameObject);
        Sostener(0.30f, o.transform);
        Visible(o.gameObject, false);
        var z1 = ZonaViva("Fregadero_llenar", senoFondo + Vector3.up * 0.3f, new Vector3(0.9f, 0.8f, 0.8f), null,
            "llenar_olla", "Llenar la olla de agua", "Fill the pot with water");
        yield return Tarea("Llena la olla de agua en el fregadero", "Fill the pot with water at the sink", "llenar_olla");
        Destroy(z1.gameObject);
        Soltar();
        j.Bloqueado = true;
        Visible(o.gameObject, true);
        SobreSitio(o.gameObject, new Vector3(grifoBoca.x, senoFondo.y + 0.005f, grifoBoca.z));
        // Bounds are read again after the pot moves under the tap.
        bc = Caja(o.gameObject);
        Material aguaM = MatLitTransparente(null, new Color(0.2f, 0.3f, 0.34f, 0.72f));
        aguaM.SetFloat("_Smoothness", 0.95f);
        // The two-point profile runs from the axis out to 80% of the pot's smaller horizontal
        // half-extent, giving a flat water surface.
        GameObject agua = PiezaTorno(null, "Agua_olla", Vector3.zero,
            new Vector2[] { new Vector2(0f, 0f), new Vector2(Mathf.Min(bc.extents.x, bc.extents.z) * 0.8f, 0f) }, aguaM, false);
        agua.transform.position = new Vector3(bc.center.x, bc.min.y + 0.02f, bc.center.z);
        GameObject chorro = Chorro(grifoBoca, new Vector3(grifoBoca.x, bc.min.y + 0.03f, grifoBoca.z));
        j.MirarHacia(bc.center);
        if (Prueba.Activa) Prueba.Aviso = "llenando";
        const float durL = 2.8f;
        // t is normalised to 0..1 over 2.8 seconds.
        for (float t = 0; t < 1f; t += Time.deltaTime / durL)
        {
            // The water rises from 0.02 above the pot's bottom to 72% of the pot's height.
            agua.transform.position = new Vector3(bc.center.x, Mathf.Lerp(bc.min.y + 0.02f, bc.min.y + bc.size.y * 0.72f, t), bc.center.z);
            yield return null;
        }
        Destroy(chorro);
        // Reparenting with world pose kept makes the water travel and tilt with the pot.
        agua.transform.SetParent(o.transform, true);
        contenidoOlla = agua.transform; // el agua es parte de la olla: el mismo sitio en cualquier postura
        j.Bloqueado = false;
        // 2) A la cocina eléctrica, con el agua dentro
        Sostener(0.30f, o.transform);
        Visible(o.gameObject, false);
        z2.accionES = "Poner la olla en el fogón"; z2.accionEN = "Put the pot on the burner"; z2.activo = true;
        yield return Tarea("Pon la olla en el fogón (cocina eléctrica)", "Put the pot on the burner (electric stove)", "fuego_olla");
        z2.activo = false; Soltar(); Visible(o.gameObject, true);
        SobreSitio(o.gameObject, sitioFogon + Vector3.up * 0.006f);
        Sonar("golpe_seco", 0.2f);
        var z3 = ZonaViva("Fogon_mando", sitioFogon + cocinaT.forward * 0.22f + Vector3.down * 0.06f, new Vector3(0.55f, 0.22f, 0.3f),
            null, "fogon_mando", "Girar el mando del fogón", "Turn the burner knob");
        yield return Tarea("Enciende el fogón", "Turn on the burner", "fogon_mando");
        Destroy(z3.gameObject); Sonar("linterna_clic", 0.7f);
        // 3) Hervir y echar el café
        yield return Hervir(o, 4f, "Espera a que hierva", "Wait for it to boil", false);
        cafe.activo = true; cafe.accionES = "Coger el café"; cafe.accionEN = "Take the coffee";
        yield return Tarea("Coge el café de la mesa de la cocina", "Take the coffee from the kitchen table", "cafe_cabana");
        Sostener(0.16f, cafe.transform);
        foreach (var r in cafe.GetComponentsInChildren<Renderer>()) r.enabled = false;
        cafe.activo = false;
        // Bounds are read again because the pot is now on the burner.
        bc = Caja(o.gameObject);
        var z4 = ZonaViva("Olla_echar_cafe", bc.center, bc.size + new Vector3(0.35f, 0.4f, 0.35f), null, "echar_cafe",
            "Echar el café", "Add the coffee");
        yield return Tarea("Echa el café en el agua", "Add the coffee to the water", "echar_cafe");
        Destroy(z4.gameObject); Soltar();
        j.Bloqueado = true;
        // Pours from above the pot's top centre. Its callback blends the water from (0.2, 0.3,
        // 0.34, α 0.72) to dark coffee (0.07, 0.04, 0.02, α 0.94) as the pour advances.
        yield return Volcar(cafe.gameObject, new Vector3(bc.center.x, bc.max.y, bc.center.z),
            SitioEncimera(0.5f, 0.05f), new Color(0.12f, 0.07f, 0.04f), 0.006f, 0.9f,
            e => aguaM.SetColor("_BaseColor", Color.Lerp(new Color(0.2f, 0.3f, 0.34f, 0.72f), new Color(0.07f, 0.04f, 0.02f, 0.94f), e)));
        j.Bloqueado = false;
        yield return Fundido.I.A(1f, 0.5f);
        // The burner is switched off and the pot reset while the screen is faded.
        ApagarFogon();
        yield return new WaitForSeconds(0.8f);
        // Fin: la olla vuelve a la mesa de la cocina, como estaba al principio
        if (contenidoOlla) { Destroy(contenidoOlla.gameObject); contenidoOlla = null; }
        o.transform.SetPositionAndRotation(sitioMesa, giroMesa);
        yield return Fundido.I.A(0f, EXTRA_SUSTO);
    }

    // ----------------------------------------------- Detalle: material extra y geometría de las obras -----------------------------------------------

    Vector3 B(float x, float y, float z)
    {
        // Converts cabin coordinates to world: x is negated, the third value becomes height and y
        // becomes −z. For example, B(1, 2, 3) is cabin-local (−1, 3, −2). With no cabin, the same
        // swap is returned as world coordinates.
        return cabT ? cabT.TransformPoint(new Vector3(-x, z, -y)) : new Vector3(-x, z, -y);
    }
    /// <summary>
    /// Builds a rounded box between two opposite corners given in B's coordinate system and aligns
    /// it with the cabin. Without padre it is parented to raizDetalle, so MontarDetalle must have
    /// run first.
    /// </summary>
    GameObject CajaB(string n, float x0, float y0, float z0, float x1, float y1, float z1, Material m,
        float r = 0.006f, float esc = 1f, bool choca = false, Transform padre = null)
    {
        // The size uses the same axis swap as B: x, then z as height, then y as depth. Abs allows
        // the corners in either order.
        Vector3 tam = new Vector3(Mathf.Abs(x1 - x0), Mathf.Abs(z1 - z0), Mathf.Abs(y1 - y0));
        GameObject g = new GameObject(n);
        g.transform.SetParent(padre ? padre : raizDetalle, false);
        g.transform.position = B((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, (z0 + z1) * 0.5f);
        g.transform.rotation = cabT ? cabT.rotation : Quaternion.identity;
        g.AddComponent<MeshFilter>().sharedMesh = Malla.Caja(tam, r, esc);
        g.AddComponent<MeshRenderer>().sharedMaterial = m;
        if (choca) g.AddComponent<BoxCollider>().size = tam;
        return g;
    }

    /// <summary>
    /// Places a rounded box in world space. Its world pose is set after parenting, so the parent
    /// does not offset it.
    /// </summary>
    static GameObject Pieza(Transform padre, string n, Vector3 centro, Vector3 tam, Material m,
        float r = 0.006f, Quaternion? giro = null, float esc = 1f, bool choca = false)
    {
        GameObject g = new GameObject(n);
        if (padre) g.transform.SetParent(padre, true);
        g.transform.SetPositionAndRotation(centro, giro ?? Quaternion.identity);
        g.AddComponent<MeshFilter>().sharedMesh = Malla.Caja(tam, r, esc);
        g.AddComponent<MeshRenderer>().sharedMaterial = m;
        if (choca) g.AddComponent<BoxCollider>().size = tam;
        return g;
    }

    /// <summary>
    /// Places a rounded box by local position under padre. It keeps the parent's rotation and gets
    /// no collider.
    /// </summary>
    static GameObject PiezaLocal(Transform padre, string n, Vector3 lp, Vector3 tam, Material m,
        float r = 0.006f, float esc = 1f)
    {
        GameObject g = new GameObject(n);
        g.transform.SetParent(padre, false); g.transform.localPosition = lp;
        g.AddComponent<MeshFilter>().sharedMesh = Malla.Caja(tam, r, esc);
        g.AddComponent<MeshRenderer>().sharedMaterial = m;
        return g;
    }

    public static Material MatExtra(string tex, bool recorte = false, float suave = 1f)
    {
        // Cutout and opaque versions of one texture are cached under separate keys. suave is not
        // in the key, so the first call's value stays for that key.
        string k = tex + (recorte ? "_r" : "");
        // The `&& m` test rebuilds entries whose material has been destroyed.
        if (matsExtra.TryGetValue(k, out Material m) && m) return m;
        m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Extra_" + k };
        Texture2D col = Resources.Load<Texture2D>("Extras/" + tex + "_color");
        Texture2D nrm = Resources.Load<Texture2D>("Extras/" + tex + "_normal");
        Texture2D ms = Resources.Load<Texture2D>("Extras/" + tex + "_ms");
        if (col) { m.SetTexture("_BaseMap", col); m.mainTexture = col; }
        if (nrm) { m.SetTexture("_BumpMap", nrm); m.EnableKeyword("_NORMALMAP"); }
        // With a metallic-smoothness map, _Metallic and _Smoothness act as multipliers. Without
        // one, the material is a plain non-metal with smoothness 0.2.
        if (ms)
        {
            m.SetTexture("_MetallicGlossMap", ms); m.EnableKeyword("_METALLICSPECGLOSSMAP");
            m.SetFloat("_Smoothness", suave); m.SetFloat("_Metallic", 1f);
        }
        else { m.SetFloat("_Smoothness", 0.2f); m.SetFloat("_Metallic", 0f); }
        if (recorte)
        {
            // Alpha is clipped at 0.45 and culling is turned off, so leaf-like cutouts render from
            // both sides.
            m.SetFloat("_AlphaClip", 1f); m.SetFloat("_Cutoff", 0.45f); m.EnableKeyword("_ALPHATEST_ON");
            m.SetFloat("_Cull", 0f); m.renderQueue = (int)UnityEngine.Rendering.RenderQueue.AlphaTest;
            m.SetOverrideTag("RenderType", "TransparentCutout");
        }
        matsExtra[k] = m;
        return m;
    }

    /// <summary>Instancia el modelo Resources/Extras/&lt;nombre&gt; como hijo de "padre", con su material
    /// maqueado (albedo + normal + metallicSmoothness) y sin colisionadores.</summary>
    public static GameObject ModeloExtra(string nombre, string tex = null, Transform padre = null, bool recorte = false)
    {
        GameObject src = Resources.Load<GameObject>("Extras/" + nombre);
        // A missing model logs a warning and returns null, so callers must handle null.
        if (!src) { Debug.LogWarning("[Detalle] falta Resources/Extras/" + nombre); return null; }
        GameObject g = new GameObject(nombre);
        if (padre) g.transform.SetParent(padre, false);
        GameObject hijo = Object.Instantiate(src, g.transform, false);
        hijo.name = nombre + "_malla";
        // Colliders are removed from the whole new hierarchy, including inactive children.
        foreach (Collider c in g.GetComponentsInChildren<Collider>(true)) Destroy(c);
        if (tex != null)
        {
            Material m = MatExtra(tex, recorte);
            foreach (MeshRenderer mr in g.GetComponentsInChildren<MeshRenderer>(true))
            {
                // sharedMaterials returns an array copy, so every slot is overwritten and the
                // array assigned back.
                var mats = mr.sharedMaterials;
                for (int i = 0; i < mats.Length; i++) mats[i] = m;
                mr.sharedMaterials = mats;
            }
        }
        return g;
    }

    /// <summary>Material URP existente en escena por nombre.</summary>
    static Material MatEscena(string nombre)
    {
        // Returns the first renderer material with this name and a shader whose name contains
        // "Universal". Search order is not defined.
        foreach (Renderer r in Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            foreach (Material m in r.sharedMaterials)
                if (m && m.name == nombre && m.shader && m.shader.name.Contains("Universal")) return m;
        return null;
    }

    /// <summary>
    /// Skipped when SinDetalle is set. Otherwise it finds the cabin by name and runs each detail
    /// step under P, which logs a failure and moves on to the next step. Steps that need the cabin
    /// run only when it was found.
    /// </summary>
    void MontarDetalle()
    {
        if (SinDetalle) return;
        GameObject cab = GameObject.Find("Cabana");
        cabT = cab ? cab.transform : null;
        raizDetalle = new GameObject("Detalle_1711").transform;
        if (cabT) raizDetalle.SetParent(cabT, false);
        void P(string que, System.Action i) { try { i(); } catch (System.Exception e) { Debug.LogWarning("[Detalle] " + que + ": " + e); } }
        P("lámparas", ArreglarLamparas);
        if (cabT)
        {
            P("escalera", EscaleraNueva);
            P("carpintería", Carpinteria);
            P("canalones", Canalones);
        }
        P("tienda", TiendaDetalle);
        // Bevelling runs after the other steps, so it also covers cubes they created; names ending
        // in "_bisel" and "Caja_bisel" are filtered out.
        P("bisel", BiselarCubos);
        // Pushes the transform changes, such as the moved lamps, to physics straight away.
        Physics.SyncTransforms();
    }

    /// <summary>Mata el canto: cada cubo "built-in" se malla redondeado. Se deduplica por malla y escala.</summary>
    void BiselarCubos()
    {
        int n = 0;
        var twin = new Dictionary<string, Mesh>();
        foreach (MeshFilter mf in Object.FindObjectsByType<MeshFilter>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            Mesh m = mf.sharedMesh;
            // 24 vertices matches Unity's built-in cube. Meshes that are already bevelled are
            // skipped.
            if (!m || m.vertexCount != 24 || m.name.EndsWith("_bisel") || m.name == "Caja_bisel") continue;
            MeshRenderer rend = mf.GetComponent<MeshRenderer>();
            if (!rend || rend.sharedMaterials.Length != 1) continue;
            string nom = mf.name; bool excluido = false;
            foreach (string soloMask in noBisel) if (nom.Contains(soloMask)) { excluido = true; break; }
            // Skips names in noBisel and anything under the player.
            if (excluido || mf.GetComponentInParent<Jugador>()) continue;
            Vector3 eb = mf.transform.lossyScale;
            // World size is the mesh bounds times the absolute world scale.
            Vector3 medidas = Vector3.Scale(m.bounds.size, new Vector3(Mathf.Abs(eb.x), Mathf.Abs(eb.y), Mathf.Abs(eb.z)));
            float caraMinima = Mathf.Min(medidas.x, Mathf.Min(medidas.y, medidas.z));
            float caraMayor = Mathf.Max(medidas.x, Mathf.Max(medidas.y, medidas.z));
            // Boxes thinner than 1.2 cm or longer than 16 m are left sharp.
            if (caraMinima < 0.012f || caraMayor > 16f) continue;
            // The radius is 16% of the smallest side, clamped to 2.5–14 mm. A 5 cm side gives 8
            // mm, and a 50 cm side is clamped to 14 mm.
            float r = Mathf.Clamp(caraMinima * 0.16f, 0.0025f, 0.014f);
            // Dividing by the world scale makes the rounding come out as r in world units once the
            // object is scaled.
            Vector3 esc = new Vector3(r / Mathf.Max(0.0001f, Mathf.Abs(eb.x)), r / Mathf.Max(0.0001f, Mathf.Abs(eb.y)), r / Mathf.Max(0.0001f, Mathf.Abs(eb.z)));
            // The key pairs the mesh hash with the formatted scale compensation, so same-shaped
            // cubes share one bevelled mesh.
            string clave = m.GetHashCode() + "|" + esc.x.ToString("0.0000") + "|" + esc.y.ToString("0.0000") + "|" + esc.z.ToString("0.0000");
            if (!twin.TryGetValue(clave, out Mesh bis)) { bis = Malla.CajaComo(m, m.bounds, esc); twin[clave] = bis; }
            // If no bevelled mesh is produced, the original mesh stays.
            if (bis) { mf.sharedMesh = bis; n++; }
        }
        Debug.Log("[Detalle] cubos con el canto matado: " + n + " (" + twin.Count + " mallas)");
    }

    /// <summary>Cada bombilla: 32 cm más abajo y el cable acortado hasta donde llegaba antes.</summary>
    void ArreglarLamparas()
    {
        // For each lamp, the last child named "Lampara_cable" is used; lamps without one are
        // skipped.
        foreach (LamparaVis lv in Object.FindObjectsByType<LamparaVis>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            Transform cable = null;
            foreach (Transform t in lv.transform) if (t.name == "Lampara_cable") cable = t;
            if (!cable) continue;
            Renderer r = cable.GetComponent<Renderer>();
            if (!r || r.bounds.size.y < 1.2f) continue; // ya estaba cortado, o no es un cable de metro
            // Example: a lamp at y = 2.00 has its old top at 2.07. The lamp moves to 1.68 and the
            // lamp holder sits at 1.86. The cable is then 0.21 long, centred at 1.965.
            float cabezaAnterior = lv.transform.position.y + 0.07f;
            lv.transform.position += Vector3.down * 0.32f;
            Vector3 portalV = lv.transform.position;
            const float grosor = 0.012f;
            float hasta = portalV.y + 0.18f;                          // hasta el portalámparas
            float altura = Mathf.Max(0.05f, cabezaAnterior - hasta);
            cable.position = new Vector3(portalV.x, hasta + altura * 0.5f, portalV.z);
            Vector3 ep = cable.parent.lossyScale;
            // Dividing by the parent's world scale gives a world thickness of 12 mm. The Y scale
            // is half the cable length.
            cable.localScale = new Vector3(grosor / Mathf.Max(0.0001f, ep.x), altura * 0.5f / Mathf.Max(0.0001f, ep.y), grosor / Mathf.Max(0.0001f, ep.z));
            Debug.Log("[Detalle] lámpara acortada: " + lv.name + " cable " + altura.ToString("0.00") + " m");
        }
    }
}
