using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public partial class Guion : MonoBehaviour
{
    // -------------------------------------------------------------------------------------
    // La caseta de la ducha, detrás de la casa.
    // -------------------------------------------------------------------------------------
    private void HacerDucha()
    {
        Puerta trasera = Trasera();
        if (!trasera) return;

        Bounds casa = CasaB();
        // La caseta se pone detrás de la trasera, hacia el bosque, al lado contrario del cubo
        // de la basura, y se despeja lo que haya allí.
        Bounds tb = Caja(trasera.gameObject);
        Vector3 trasD = tb.center;
        Vector3 alBosque = Eje(trasD - casa.center);
        Vector3 alCostado = Vector3.Cross(Vector3.up, alBosque);
        Transform bote = Buscar("Cubo_basura");
        // The shed goes to the side away from the bin. With no bin, ladoCostado is -1 and the shed
        // shifts toward +alCostado.
        float ladoCostado = bote ? Mathf.Sign(Vector3.Dot(bote.position - trasD, alCostado)) : -1;
        if (ladoCostado == 0) ladoCostado = -1;
        // 4.6 m toward the forest and 3.2 m sideways from the back door's centre, then dropped to
        // the ground.
        Vector3 pos = AlSuelo(trasD + alBosque * 4.6f - alCostado * ladoCostado * 3.2f);
        // The area is cleared before the shed exists, so the shed itself is never removed.
        Despejar(pos, 3.2f);
        Transform raiz = new GameObject("Caseta_ducha").transform;
        // Local +Z points back toward the house, so the open front with the lintel faces the house
        // and the back wall faces the forest.
        raiz.SetPositionAndRotation(pos, Quaternion.LookRotation(-alBosque, Vector3.up));
        casetaDucha = raiz;

        Material tablas = MatDe("Tablas_viejas", new Color(0.32f, 0.24f, 0.17f), 0.15f);
        Material tejado = MatDe("Tablillas_tejado", new Color(0.20f, 0.17f, 0.14f), 0.15f);
        Material hierro = MatColor("Ducha_hierro", new Color(0.20f, 0.19f, 0.18f), 0.45f, 0.8f);

        System.Action<Transform, string, Vector3, Vector3, Material, Vector3, bool> tabla =
            (padre, n, lp, tam, mat, rot, estirar) => Tabla(padre, n, lp, tam, mat, rot, estirar);

        // La plataforma de tarimas, sobre una base.
        for (int i = 0; i < 9; i++)
        {
            // Nine 0.14 m slats, 0.165 m apart from -0.66 to 0.66, leave gaps of about 2.5 cm.
            float x = -0.66f + (1.32f / 8) * i;
            tabla(raiz.transform, "Tarima", new Vector3(x, 0.050f, 0f),
                new Vector3(0.14f, 0.04f, 1.50f), tablas, Vector3.zero, false);
        }
        tabla(raiz.transform, "Base", new Vector3(0, 0.015f, 0), new Vector3(1.50f, 0.03f, 1.50f), tablas, Vector3.zero, true);

        // Tres paredes de tablas, de alturas un poco desiguales.
        int tablasPared = 9;
        for (int i = 0; i < tablasPared; i++)
        {
            // t centres each board in its ninth of the 1.50 m width. Each board is 1.50/9 - 0.012
            // ≈ 0.155 m wide, which leaves a 12 mm gap.
            float t = (i + 0.5f) / tablasPared, ancho = 1.50f / tablasPared - 0.012f;
            // Boards 0, 3 and 6 are 3 cm taller.
            float alto = 2.15f + (i % 3 == 0 ? 0.03f : 0f);
            // The bottom of each board sits at y = 0.03, the top of the 3 cm base.
            tabla(raiz.transform, "Pared_fondo", new Vector3((t - 0.5f) * 1.50f, alto * 0.5f + 0.03f, -0.735f),
                new Vector3(ancho, alto, 0.03f), tablas, Vector3.zero, false);
            foreach (float lado in new[] { -1f, 1f })
                tabla(raiz.transform, "Pared_lado", new Vector3(lado * 0.735f, alto * 0.5f + 0.03f, (t - 0.5f) * 1.50f),
                    new Vector3(0.03f, alto, ancho), tablas, Vector3.zero, false);
        }
        // Los choques de esas paredes.
        foreach ((Vector3 sitio, Vector3 tam) in new[]
        {
            (new Vector3(0,    1.10f, -0.75f), new Vector3(1.50f, 2.20f, 0.08f)),
            (new Vector3(-0.75f, 1.10f, 0),    new Vector3(0.08f, 2.20f, 1.50f)),
            (new Vector3( 0.75f, 1.10f, 0),    new Vector3(0.08f, 2.20f, 1.50f)),
        })
        {
            GameObject c = new GameObject("Pared_colision");
            c.transform.SetParent(raiz.transform, false);
            c.transform.localPosition = sitio;
            c.AddComponent<BoxCollider>().size = tam;
        }
        tabla(raiz.transform, "Dintel", new Vector3(0, 2.13f, 0.72f), new Vector3(1.50f, 0.14f, 0.05f), tablas, Vector3.zero, false);
        // El tejado: un poco más largo y más ancho, y algo inclinado.
        tabla(raiz.transform, "Tejado", new Vector3(0, 2.27f, 0.02f),
            new Vector3(1.80f, 0.035f, 1.84f), tejado, new Vector3(7, 0, 0), false);

        // --- el caño: un tubo que sube y un brazo horizontal del que cuelga la alcachofa ---
        const float xT = 0.68f;
        Tubo("Tubo_subida", new Vector3(xT, 1.05f, -0.2f), 1.90f, Vector3.zero, 0.011f, raiz.transform, hierro);
        // Centred at xT - 0.16 and 0.34 long, the arm ends at xT - 0.33, where the shower head
        // hangs.
        Tubo("Tubo_brazo", new Vector3(xT - 0.16f, 1.99f, -0.2f), 0.34f, new Vector3(0, 0, 90), 0.011f, raiz.transform, hierro);
        // La alcachofa, colgando del extremo del brazo.
        PiezaTorno(raiz.transform, "Alcachofa", new Vector3(xT - 0.33f, 1.90f, -0.20f),
            new Vector2[] { new Vector2(0, 0), new Vector2(0.07f, 0), new Vector2(0.075f, 0.012f),
                            new Vector2(0.020f, 0.070f), new Vector2(0.012f, 0.100f) }, hierro);
        // Y la llave de paso, girada de canto.
        PiezaTorno(raiz.transform, "Llave_paso", new Vector3(xT - 0.02f, 1.10f, -0.20f),
            new Vector2[] { new Vector2(0, -0.012f), new Vector2(0.04f, -0.012f),
                            new Vector2(0.045f, 0), new Vector2(0.04f, 0.012f), new Vector2(0f, 0.012f) }, hierro).transform.localRotation
            = Quaternion.Euler(0, 0, 90);

        // --- el espejo ------------------------------------------------------------------
        // Un marco de madera y, delante, el vidrio.
        Material marco = MatColor("Espejo_marco", new Color(0.16f, 0.11f, 0.07f), 0.3f, 0f);
        // The back wall's inner face is at z = -0.72. The frame is 2 cm thick and reaches -0.698,
        // the glass sits at -0.696 and the mist at -0.692, each 2 mm in front of the last.
        Vector3 esp = new Vector3(-0.28f, 1.50f, -0.708f);
        Tabla(raiz.transform, "Espejo_marco", esp, new Vector3(0.46f, 0.58f, 0.02f), marco, Vector3.zero, false);
        // El vidrio se planta un poco por delante del marco para que el vaho, que va aún más
        // delante, no se clave con él.
        GameObject vidrio = GameObject.CreatePrimitive(PrimitiveType.Quad);
        vidrio.name = "Espejo";
        Destroy(vidrio.GetComponent<Collider>());
        vidrio.transform.SetParent(raiz.transform, false);
        vidrio.transform.localPosition = esp + new Vector3(0, 0, 0.012f);
        // A Quad's visible face looks down its local -Z, so the 180° turn makes it face the inside
        // of the shed.
        vidrio.transform.localRotation = Quaternion.Euler(0, 180, 0);
        // The glass is 3 cm smaller than the frame on each side, so the frame shows around it.
        vidrio.transform.localScale = new Vector3(0.40f, 0.52f, 1f);
        espejoMat = MatColor("Espejo_azogue", new Color(0.62f, 0.66f, 0.68f), 0.93f, 1f);
        vidrio.GetComponent<Renderer>().sharedMaterial = espejoMat;

        // El vaho: una lámina delante del vidrio, transparente y apagada al principio.
        GameObject antivaho = GameObject.CreatePrimitive(PrimitiveType.Quad);
        antivaho.name = "Espejo_vaho";
        Destroy(antivaho.GetComponent<Collider>());
        antivaho.transform.SetParent(raiz.transform, false);
        antivaho.transform.localPosition = esp + new Vector3(0, 0, 0.016f);
        antivaho.transform.localRotation = Quaternion.Euler(0, 180, 0);
        antivaho.transform.localScale = new Vector3(0.40f, 0.52f, 1f);
        vahoR = antivaho.GetComponent<Renderer>();
        // The mist starts fully transparent and disabled. It is kept in vahoR so it can be shown
        // later.
        vahoR.sharedMaterial = MatTransparente(VahoLiso(), new Color(1f, 1f, 1f, 0f));
        vahoR.enabled = false;

        // Una repisilla de tabla.
        Tabla(raiz.transform, "Repisa", new Vector3(-0.28f, 1.12f, -0.65f),
            new Vector3(0.50f, 0.025f, 0.16f), tablas, Vector3.zero, false);
        // Una bombilla mortecina, apagada al principio
        luzDucha = new GameObject("Luz_ducha").AddComponent<Light>();
        luzDucha.transform.SetParent(raiz.transform, false);
        luzDucha.transform.localPosition = new Vector3(0, 1.95f, 0.1f);
        luzDucha.type = LightType.Point; luzDucha.color = new Color(1f, 0.74f, 0.48f);
        luzDucha.intensity = 1.6f; luzDucha.range = 3.2f; luzDucha.shadows = LightShadows.None;
        luzDucha.enabled = false;

        // Una copia de la bombona, sin nada con lo que interactuar
        Transform bombona = Buscar("Bombona");
        if (bombona)
        {
            // Instantiate copies the whole hierarchy with its Interactuable components. They are
            // destroyed so the copy does not respond.
            GameObject copia = Instantiate(bombona.gameObject);
            copia.name = "Bombona_ducha";
            foreach (Interactuable tceso in copia.GetComponentsInChildren<Interactuable>())
                Destroy(tceso);
            // Junto a la caseta, con la base apoyada en el suelo.
            Bounds bb = Caja(copia);
            Vector3 enTarima = AlSuelo(raiz.transform.TransformPoint(new Vector3(1.05f, 0, -0.3f)));
            // Moves the copy so it is centred on the ground point and its lowest point touches it.
            // Local x = 1.05 is outside the 0.75 side wall, on the pipe side.
            copia.transform.position += new Vector3(enTarima.x - bb.center.x, enTarima.y - bb.min.y, enTarima.z - bb.center.z);
        }
        // El sitio de dentro de la caseta, el del espejo y la zona para ducharse.
        duchaDentro = raiz.transform.TransformPoint(new Vector3(-0.20f, 0.07f, 0.15f));
        espejoPos = vidrio.transform.position;
        // The zone is placed in world space first and then parented with its world pose kept.
        ZonaViva("Ducha_zona", raiz.transform.TransformPoint(new Vector3(0, 1.1f, 0)),
            new Vector3(1.3f, 2f, 1.3f), null, "ducha", "Ducharse", "Take a shower").transform.SetParent(raiz.transform, true);

        Debug.Log("[Extras] caseta de la ducha en " + pos);
    }

    // Un tubo recto de largo l con su centro en lp (local de padre), tumbado según los ángulos giro; de pie si son cero.
    static void Tubo(string n, Vector3 lp, float l, Vector3 giro, float r, Transform padre, Material m)
    {
        Vector3 medio = Quaternion.Euler(giro) * Vector3.up * (l * 0.5f);
        TuboEntre(padre, n, lp - medio, lp + medio, r, m);
    }

    // -------------------------------------------------------------------------------------
    // Las mejoras de lo que ya estaba: la cinta, lo que gira hecho en el torno y un
    // fregadero que es un fregadero.
    // -------------------------------------------------------------------------------------
    /// <summary>La cinta aislante: un carrete encima de la caja de herramientas, escondido
    /// hasta que haga falta, y la zona para cogerla.</summary>
    private void HacerRollo()
    {
        Transform caja = Buscar("Caja_herramientas");
        if (!caja) return;
        Bounds b = Caja(caja.gameObject);
        // El carrete, hecho en el torno.
        rolloGO = PiezaTorno(null, "Cinta_aislante", Vector3.zero,
            new Vector2[] { new Vector2(0.022f, 0), new Vector2(0.04f, 0), new Vector2(0.041f, 0.009f),
                            new Vector2(0.04f, 0.018f), new Vector2(0.022f, 0.018f), new Vector2(0.022f, 0f) },
            MatColor("Cinta_negra", new Color(0.03f, 0.03f, 0.035f), 0.55f, 0f));
        // Placed 30% toward the box's +X side and 2 mm above its top, so it does not clip into the
        // lid.
        rolloGO.transform.position = new Vector3(b.center.x + b.extents.x * 0.3f, b.max.y + 0.002f, b.center.z);
        // Hidden until needed. The pick-up zone exists from the start.
        rolloGO.SetActive(false);
        // La zona para cogerla.
        ZonaViva("Cinta_zona", b.center + Vector3.up * (b.extents.y + 0.1f), b.size + new Vector3(0.4f, 0.5f, 0.4f),
            null, "cinta_aislante", "Coger la cinta aislante", "Take the electrical tape");
    }

    /// <summary>Las cosas redondas se rehacen en el torno: la pantalla de la lámpara, con un
    /// esmalte que se ve por las dos caras, y el disco del hacha. Después, los faros, el
    /// tocón y el fregadero.</summary>
    private void MejorarPrimitivas()
    {
        Mesh candil = null, discoHacha = null;
        Material candilBueno = null;
        foreach (MeshFilter mf in FindObjectsByType<MeshFilter>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (mf.name == "Lampara_pantalla")
            {
                // One mesh is built on the first shade and shared by every shade found.
                if (!candil) candil = Torno(new Vector2[] {
                    new Vector2(0.19f, -0.06f), new Vector2(0.185f, -0.045f), new Vector2(0.10f, 0.03f),
                    new Vector2(0.05f, 0.07f), new Vector2(0.04f, 0.10f), new Vector2(0.028f, 0.12f) }, 28);
                Renderer rd = mf.GetComponent<Renderer>();
                if (!candilBueno && rd && rd.sharedMaterial)
                {
                    // One double-sided copy is made from the first shade that has a material and
                    // given to every shade. _Cull 0 turns face culling off.
                    candilBueno = new Material(rd.sharedMaterial) { name = "Lampara_esmalte_2caras" };
                    candilBueno.SetFloat("_Cull", 0);
                }
                mf.sharedMesh = candil;
                if (rd && candilBueno) rd.sharedMaterial = candilBueno;
                // Se deshace la escala del padre y se pone derecha.
                Vector3 bosq = mf.transform.parent ? mf.transform.parent.lossyScale : Vector3.one;
                // Cancels the parent's scale so the shade shows at its modelled size. A parent
                // scale of 0.5 gives 2 here. The 0.001 floor avoids dividing by zero.
                mf.transform.localScale = new Vector3(1f / Mathf.Max(0.001f, bosq.x), 1f / Mathf.Max(0.001f, bosq.y), 1f / Mathf.Max(0.001f, bosq.z));
                // A world rotation of identity keeps the shade upright whatever the parent's
                // rotation.
                mf.transform.rotation = Quaternion.identity;
            }
        }
        if (llaveObjeto)
            foreach (MeshFilter mf in llaveObjeto.GetComponentsInChildren<MeshFilter>(true))
                if (mf.sharedMesh && mf.sharedMesh.name.StartsWith("Cylinder"))
                {
                    // El cilindro se cambia por un aro torneado, visible por las dos caras.
                    if (!discoHacha) discoHacha = Torno(new Vector2[] {
                        new Vector2(0.30f, -0.50f), new Vector2(0.50f, -0.50f), new Vector2(0.50f, 0.50f),
                        new Vector2(0.30f, 0.50f), new Vector2(0.30f, -0.50f) }, 20);
                    mf.sharedMesh = discoHacha;
                    Renderer rh = mf.GetComponent<Renderer>();
                    // Unlike the shade, each disc renderer gets its own double-sided copy.
                    if (rh && rh.sharedMaterial) { Material az = new Material(rh.sharedMaterial); az.SetFloat("_Cull", 0); rh.sharedMaterial = az; }
                }
        // Each step is caught on its own, so one failure does not stop the others.
        try { MejorarFaros(); } catch (System.Exception e) { Debug.LogWarning("[Extras] faros: " + e); }
        try { MejorarTocon(); } catch (System.Exception e) { Debug.LogWarning("[Extras] tocón: " + e); }
        try { MejorarFregadero(); } catch (System.Exception e) { Debug.LogWarning("[Extras] fregadero: " + e); }
    }

    /// <summary>El tocón del hacha se cambia por el modelo de un tronco cortado, con la
    /// corteza y el corte de la leña de la escena.</summary>
    private void MejorarTocon()
    {
        Transform tocon = Buscar("Tocon_hacha");
        GameObject corte = Resources.Load<GameObject>("Extras/tocon_tajo");
        if (!tocon || !corte) return;
        MeshRenderer viejoMR = tocon.GetComponent<MeshRenderer>();
        if (!viejoMR) return;
        // los materiales de la leña, buscados en la escena
        Material corteza = null, tajo = null;
        foreach (MeshRenderer mr in FindObjectsByType<MeshRenderer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            foreach (Material mat in mr.sharedMaterials)
                if (mat)
                {
                    // If several materials match, the last one found wins.
                    if (mat.name.StartsWith("tronco_lena_dead_tree_trunk")) corteza = mat;
                    else if (mat.name.StartsWith("tronco_lena_Corte")) tajo = mat;
                }
        if (!corteza || !tajo) return;
        Bounds viejo = viejoMR.bounds;
        GameObject copia = new GameObject("Tocon_tajo");
        // The model goes under an empty holder so only the holder is rotated, scaled and moved.
        Instantiate(corte, copia.transform, false);
        foreach (Collider c in copia.GetComponentsInChildren<Collider>(true)) Destroy(c);
        MeshRenderer[] mrs = copia.GetComponentsInChildren<MeshRenderer>(true);
        if (mrs.Length == 0) { Destroy(copia); return; }
        foreach (MeshRenderer mr in mrs)
        {
            Material[] mats = mr.sharedMaterials;
            for (int i = 0; i < mats.Length; i++)
                mats[i] = mats[i] && mats[i].name.ToLowerInvariant().Contains("corte") ? tajo : corteza;
            mr.sharedMaterials = mats;
        }
        // Girado, escalado a la altura y al grosor del tocón viejo y asentado en su sitio.
        copia.transform.SetPositionAndRotation(Vector3.zero, Quaternion.Euler(0, 37, 0));
        Physics.SyncTransforms();
        Bounds huesos = mrs[0].bounds;
        foreach (MeshRenderer mr in mrs) huesos.Encapsulate(mr.bounds);
        // With an old stump 0.5 m high and a model 1.0 m high, the height factor is 0.5.
        float altura = viejo.size.y / Mathf.Max(0.01f, huesos.size.y);
        // The narrower side of the old stump over the wider side of the model, times 1.04 for a
        // slight overhang. 0.4 / 0.8 × 1.04 = 0.52.
        float gordura = Mathf.Min(viejo.size.x, viejo.size.z) / Mathf.Max(0.01f, Mathf.Max(huesos.size.x, huesos.size.z)) * 1.04f;
        copia.transform.localScale = Vector3.Scale(copia.transform.localScale, new Vector3(gordura, altura, gordura));
        // Bounds are measured again because the placement needs the scaled size.
        huesos = mrs[0].bounds;
        foreach (MeshRenderer mr in mrs) huesos.Encapsulate(mr.bounds);
        // Centred over the old stump, with its base 1 cm lower so it sinks into the ground.
        copia.transform.position += new Vector3(viejo.center.x - huesos.center.x,
            viejo.min.y - huesos.min.y - 0.01f, viejo.center.z - huesos.center.z);
        copia.transform.SetParent(tocon.parent, true);
        // Only the old renderer is hidden. Its object stays in the scene.
        viejoMR.enabled = false;
    }

    /// <summary>El fregadero: una pila esmaltada con borde, desagüe y un grifo de cromo con
    /// dos llaves, encima del mueble.</summary>
    private void MejorarFregadero()
    {
        Transform cof = Buscar("Fregadero");
        if (!cof) return;
        Renderer rd = cof.GetComponent<Renderer>();
        if (!rd) return;
        Bounds caja = rd.bounds;
        Bounds casa = CasaB();
        Vector3 hacia = Eje(caja.center - casa.center), delante = Vector3.Cross(Vector3.up, hacia);
        float frente = Mathf.Abs(Vector3.Dot(caja.size, delante)), fondo = Mathf.Abs(Vector3.Dot(caja.size, hacia));
        // Sobre el mueble, con el frente hacia dentro de la casa: las medidas salen de la
        // caja del mueble.
        Transform raiz = new GameObject("Pila_esmalte").transform;
        // The root sits at the top centre of the cabinet. Local +Z points from the sink toward the
        // house centre.
        raiz.SetPositionAndRotation(new Vector3(caja.center.x, caja.max.y, caja.center.z), Quaternion.LookRotation(-hacia, Vector3.up));
        if (cof.parent) raiz.SetParent(cof.parent, true);
        Material esmalte = MatColor("Pila_esmalte", new Color(0.80f, 0.80f, 0.76f), 0.55f, 0f);
        Material gris = MatColor("Pila_borde", new Color(0.07f, 0.09f, 0.16f), 0.5f, 0f);
        Material cromo = MatColor("Grifo_cromo", new Color(0.58f, 0.59f, 0.61f), 0.72f, 0.35f);
        // Una palangana: el fondo, cuatro paredes y un borde oscuro encima. Las paredes van
        // encajadas entre las esquinas.
        float longitud = Mathf.Min(0.56f, frente - 0.18f), latitud = Mathf.Max(0.24f, fondo - 0.07f), alto = 0.13f, grueso = 0.016f;
        GameObject Caj(string n, Vector3 lp, Vector3 tam, Material mat)
        {
            GameObject g = Tabla(raiz, n, lp, tam, mat, Vector3.zero, false);
            // Clears any property block on the renderer so the material's own colour shows.
            g.GetComponent<Renderer>().SetPropertyBlock(null);
            return g;
        }
        Caj("Pila_fondo", new Vector3(0, 0.003f, 0), new Vector3(longitud, 0.006f, latitud), esmalte);
        foreach (float lado in new[] { -1f, 1f })
        {
            Caj("Pila_pared", new Vector3(0, alto * 0.5f, lado * (latitud * 0.5f - grueso * 0.5f)), new Vector3(longitud, alto, grueso), esmalte);
            // The end walls fit between the long walls, so they are latitud - 2 × grueso long.
            Caj("Pila_pared", new Vector3(lado * (longitud * 0.5f - grueso * 0.5f), alto * 0.5f, 0), new Vector3(grueso, alto, latitud - 2 * grueso), esmalte);
            Caj("Pila_borde", new Vector3(0, alto + 0.003f, lado * (latitud * 0.5f - grueso * 0.5f)), new Vector3(longitud + 0.012f, 0.007f, grueso + 0.012f), gris);
            Caj("Pila_borde", new Vector3(lado * (longitud * 0.5f - grueso * 0.5f), alto + 0.003f, 0), new Vector3(grueso + 0.012f, 0.007f, latitud - 2 * grueso), gris);
        }
        // El desagüe, a un lado del fondo, sin agujero: una chapa oscura.
        PiezaTorno(raiz, "Pila_desague", new Vector3(longitud * 0.18f, 0.0065f, 0),
            new Vector2[] { new Vector2(0, 0.001f), new Vector2(0.017f, 0.001f), new Vector2(0.022f, 0f) },
            MatColor("Pila_desague", new Color(0.12f, 0.12f, 0.12f), 0.5f, 0.3f), true);
        // Y el grifo, de cromo: un tubo desde la encimera, un caño que cae sobre la pila,
        // y las dos llaves a los lados.
        float tiBack = -latitud * 0.5f - 0.03f, altoGrifo = 0.31f;
        TuboEntre(raiz, "Grifo_tubo", new Vector3(0, 0, tiBack), new Vector3(0, altoGrifo, tiBack), 0.011f, cromo);
        TuboEntre(raiz, "Grifo_tubo", new Vector3(0, altoGrifo, tiBack), new Vector3(0, altoGrifo + 0.03f, tiBack + 0.05f), 0.011f, cromo);
        TuboEntre(raiz, "Grifo_tubo", new Vector3(0, altoGrifo + 0.03f, tiBack + 0.05f), new Vector3(0, altoGrifo + 0.025f, tiBack + 0.15f), 0.011f, cromo);
        // The spout ends at tiBack + 0.175, which is z = 0.025 in that case, over the basin, 2 cm
        // below the top of the bend.
        TuboEntre(raiz, "Grifo_tubo", new Vector3(0, altoGrifo + 0.025f, tiBack + 0.15f), new Vector3(0, altoGrifo - 0.02f, tiBack + 0.175f), 0.011f, cromo);
        PiezaTorno(raiz, "Grifo_base", new Vector3(0, 0, tiBack), new Vector2[] { new Vector2(0.03f, 0), new Vector2(0.026f, 0.012f), new Vector2(0.014f, 0.02f) }, cromo, true);
        foreach (float lado in new[] { -1f, 1f })
        {
            Vector3 sitio = new Vector3(lado * 0.085f, 0, tiBack);
            TuboEntre(raiz, "Grifo_llave", sitio, sitio + Vector3.up * 0.07f, 0.009f, cromo);
            // The two crossbars 7.5 cm up form each tap's cross handle.
            TuboEntre(raiz, "Grifo_llave", sitio + new Vector3(-0.028f, 0.075f, 0), sitio + new Vector3(0.028f, 0.075f, 0), 0.006f, cromo);
            TuboEntre(raiz, "Grifo_llave", sitio + new Vector3(0, 0.075f, -0.028f), sitio + new Vector3(0, 0.075f, 0.028f), 0.006f, cromo);
            PiezaTorno(raiz, "Grifo_base", sitio, new Vector2[] { new Vector2(0.02f, 0), new Vector2(0.017f, 0.01f), new Vector2(0.01f, 0.016f) }, cromo, true);
        }
    }

    /// <summary>Los faros: cada brillo se cambia por un aro de chapa y una lente estriada, y
    /// el coche se encarga de encender la lente.</summary>
    private void MejorarFaros()
    {
        Mesh aro = null, lente = null;
        Material esmalte = null, vidrio = null;
        Texture2D estrias = null;
        foreach (MeshFilter mf in FindObjectsByType<MeshFilter>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Only enabled glow renderers are taken, and each one is disabled below, so a second
            // run finds none and builds no duplicate lenses.
            if (mf.name != "Faro_brillo") continue;
            Renderer rd = mf.GetComponent<Renderer>();
            if (!rd || !rd.enabled) continue;
            // The ring, lens, texture and materials are built once on the first glow and shared by
            // every headlight, so a change to one changes them all.
            if (!aro)
            {
                // el aro de chapa y, dentro, la lente abombada.
                aro = TornoDuro(new Vector2[] { new Vector2(0.112f, -0.012f), new Vector2(0.112f, 0.007f),
                    new Vector2(0.094f, 0.010f), new Vector2(0.089f, 0.004f) }, 32);
                lente = Torno(new Vector2[] { new Vector2(0.090f, 0.004f), new Vector2(0.074f, 0.013f),
                    new Vector2(0.045f, 0.019f), new Vector2(0.018f, 0.0215f), new Vector2(0f, 0.022f) }, 32);
                esmalte = MatColor("Faro_aro", new Color(0.52f, 0.53f, 0.55f), 0.7f, 0.35f);
                estrias = new Texture2D(64, 64, TextureFormat.RGB24, true) { name = "Faro_estrias" };
                estrias.wrapMode = TextureWrapMode.Repeat;
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // One full sine wave runs across x and six across y, so brightness stays
                        // between 0.48 and 1.0. Blue is 3% higher, and that is clamped at 1 in
                        // RGB24.
                        float ola = 0.74f + 0.16f * Mathf.Sin(x / 64f * Mathf.PI * 2) + 0.10f * Mathf.Sin(y / 64f * Mathf.PI * 12);
                        estrias.SetPixel(x, y, new Color(ola, ola, ola * 1.03f));
                    }
                estrias.Apply();
                // la lente, con las estrías y la emisión apagada
                vidrio = MatColor("Faro_lente", new Color(0.62f, 0.65f, 0.68f), 0.88f, 0.10f);
                vidrio.SetTexture("_BaseMap", estrias); vidrio.mainTexture = estrias;
                vidrio.SetTextureScale("_BaseMap", new Vector2(24, 1));
                // Emission is switched on but black, so the lens stays dark until FaroLente raises
                // the emission colour on this shared material.
                vidrio.EnableKeyword("_EMISSION"); vidrio.SetColor("_EmissionColor", Color.black);
                // With no global illumination flags, emission changes only light the lens itself
                // and do not feed scene lighting.
                vidrio.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            }
            rd.enabled = false;
            GameObject grupo = new GameObject("Faro_lente");
            // The group copies the glow's local position and rotation but not its scale, so the
            // ring and lens keep their modelled size.
            grupo.transform.SetParent(mf.transform.parent, false);
            grupo.transform.localPosition = mf.transform.localPosition;
            grupo.transform.localRotation = mf.transform.localRotation;
            GameObject piA = new GameObject("Aro"); piA.transform.SetParent(grupo.transform, false);
            piA.AddComponent<MeshFilter>().sharedMesh = aro;
            piA.AddComponent<MeshRenderer>().sharedMaterial = esmalte;
            GameObject piL = new GameObject("Lente"); piL.transform.SetParent(grupo.transform, false);
            piL.AddComponent<MeshFilter>().sharedMesh = lente;
            piL.AddComponent<MeshRenderer>().sharedMaterial = vidrio;
        }
        // Added only if at least one lens was made and there is a car. Every call that gets this
        // far adds another FaroLente.
        if (vidrio && coche)
        {
            FaroLente latido = coche.gameObject.AddComponent<FaroLente>();
            latido.coche = coche; latido.lente = vidrio;
        }
    }

    // -------------------------------------------------------------------------------------
    // Un sonido suelto en un punto del mundo, que se borra al acabar.
    // -------------------------------------------------------------------------------------

    private AudioSource SonarLejos(string n, Vector3 p, float v = 1f, float max = 140f)
    {
        AudioClip c = S(n);
        // Returns null when the clip is not found, so callers must check.
        if (!c) return null;
        GameObject o = new GameObject("Sonido_" + n);
        o.transform.position = p;
        AudioSource fuente = o.AddComponent<AudioSource>();
        fuente.clip = c; fuente.spatialBlend = 1f; fuente.volume = v;
        // Full volume within 6 m, then logarithmic fall-off up to max.
        fuente.minDistance = 6f; fuente.maxDistance = max; fuente.rolloffMode = AudioRolloffMode.Logarithmic;
        fuente.Play();
        // The object and its source are destroyed 0.2 s after the clip's length. Pitch is not
        // changed, so that length holds.
        Destroy(o, c.length + 0.2f);
        return fuente;
    }
}
