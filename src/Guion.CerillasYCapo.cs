/*
 * Partial logic for the Guion demo. ArreglarRosas swaps unrenderable material slots for one wood
 * material. CogerCerillas builds the procedural matchbox next to the oil lamp and waits for the
 * pick-up, and EncenderConCerilla then spends the shared `cerillas` count, optionally failing on
 * the first try. The hood methods share `capoAbierto`, `capoMoviendo`, `capoEscucha` and the
 * cached `bisagraLocal`: AbrirCapo calls EscucharCapo first, which caches the hinge while the hood
 * is still closed and hooks a use handler that starts CerrarCapo. The rest are one-off scene
 * tweaks (gas station colours and camera aim, fill lights, lighting scenario) and a polling
 * road-cut warning.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>Logica de la demo: las tareas (castellano e ingles) y los metodos que disparan los objetos al usarlos.</summary>
public partial class Guion : MonoBehaviour
{
    /// <summary>Material que no se puede pintar (nulo, sin shader, shader de error o no soportado).</summary>
    public static bool EsRosa(Material m)
    {
        // The short-circuit order matters: `m.shader` is only read once `m` passed the Unity
        // null/destroyed check, and `isSupported` only once a shader exists.
        return !m || !m.shader || m.shader.name == "Hidden/InternalErrorShader" || !m.shader.isSupported;
    }

    /// <summary>
    /// Walks every renderer, inactive ones included, and replaces each broken slot with a single
    /// shared material. That material is built lazily at the first broken slot, so a scene with
    /// none creates nothing.
    /// </summary>
    private void ArreglarRosas()
    {
        Material marrones = null;   // un solo material para todos los huecos rotos
        int n = 0;
        foreach (var r in FindObjectsByType<Renderer>(FindObjectsInactive.Include))
        {
            // Particle, line and trail renderers are left alone, so their materials are never
            // replaced here.
            if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                var mats = r.sharedMaterials;
                bool cambio = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (!EsRosa(mats[i])) continue;
                    if (!marrones)
                    {
                        var shader = Shader.Find("Universal Render Pipeline/Lit");
                        // The material is created at the first broken slot, so without the URP Lit
                        // shader this returns before any renderer has been modified.
                        if (!shader) return;    // sin el shader URP no puedo hacer el material
                        marrones = new Material(shader) { name = "Madera_reparada" };
                        marrones.SetColor("_BaseColor", new Color(0.3f, 0.21f, 0.14f)); marrones.SetFloat("_Smoothness", 0.12f);
                        // mejor una textura ya sacada de los materiales que estan bien (asi encaja con su escala de mapeado)
                        var buenos = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(FindObjectsByType<Renderer>(FindObjectsSortMode.None), x => x.sharedMaterial && !EsRosa(x.sharedMaterial) && x.sharedMaterial.HasProperty("_BaseMap") && x.sharedMaterial.GetTexture("_BaseMap")));
                        // The template search is limited to active renderers whose first material
                        // is fine and has a `_BaseMap` texture. Names are tried in order:
                        // Techo_tablas, then Suelo_madera, then Tablones_dentro.
                        var plantilla = System.Linq.Enumerable.FirstOrDefault(buenos, x => x.sharedMaterial.name.StartsWith("Techo_tablas")) ?? System.Linq.Enumerable.FirstOrDefault(buenos, x => x.sharedMaterial.name.StartsWith("Suelo_madera")) ?? System.Linq.Enumerable.FirstOrDefault(buenos, x => x.sharedMaterial.name.StartsWith("Tablones_dentro"));
                        if (plantilla) marrones = new Material(plantilla.sharedMaterial) { name = "Madera_reparada" };
                    }
                    mats[i] = marrones;
                    cambio = true;
                    // Logged once per replaced slot, so a renderer with three broken slots logs
                    // three times.
                    Debug.LogWarning($"[Rosa] material roto en «{r.name}» (hueco {i}): cambiado por madera");
                }
                if (cambio) { r.sharedMaterials = mats; n++; }
        }
    }

    /// <summary>
    /// All sizes below are in real metres around the box centre; the 1.95 scale at the end enlarges
    /// positions and sizes together.
    /// </summary>
    private GameObject CajaDeCerillas()
    {
        var c = new GameObject("Caja_cerillas");   // se modela a escala real y al final se multiplica
        var etiqueta = Resources.Load<Texture2D>("Extras/cerillas_etiqueta");
        // With the label texture loaded the tint is white so the texture shows unchanged; without
        // it the cover falls back to a flat red.
        var rojo = MatColor("Cerillas_funda", etiqueta ? Color.white : new Color(0.66f, 0.16f, 0.07f), 0.25f); // la textura lleva marco y fondo, como el original
        if (etiqueta) { rojo.SetTexture("_BaseMap", etiqueta); rojo.mainTexture = etiqueta; }
        var negro = MatColor("Cerillas_rascador", new Color(0.13f, 0.08f, 0.06f), 0.05f);
        var carton = MatColor("Cerillas_carton", new Color(0.62f, 0.55f, 0.42f), 0.1f);
        var cabeza = MatColor("Cerillas_cabeza", new Color(0.45f, 0.07f, 0.05f), 0.2f);
        var palo = MatColor("Cerillas_palo", new Color(0.75f, 0.66f, 0.48f), 0.1f);
        // la funda exterior
        PiezaLocal(c.transform, "Funda", Vector3.zero, new Vector3(0.056f, 0.019f, 0.037f), carton, 0.0012f);
        // las dos caras grandes con la etiqueta (un quad cada una)
        foreach (int y in new[] { -1, 1 })
        {
            var cara = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // The primitive's default collider is destroyed right away, so only the visible quad
            // stays.
            cara.name = "Etiqueta"; Destroy(cara.GetComponent<Collider>());
            cara.transform.SetParent(c.transform, false);
            // separo un pelin la cara de la funda, y me aseguro de que el quad mira el sentido correcto (si no, lo borraria el culling y no veria nada)
            cara.transform.localPosition = new Vector3(0f, y * 0.00965f, 0f);
            // The same sign `y` picks both the offset and the rotation, so each quad's front faces
            // outward. For y = 1 the default -Z facing turns to +Y; for y = -1 it turns to -Y. The
            // offset 0.00965 sits just past the sleeve's half-height of 0.0095.
            cara.transform.localRotation = Quaternion.Euler(y * 90f, 0f, 0f);
            // Slightly smaller than the 0.056 x 0.037 sleeve face, leaving a thin carton edge
            // around the label.
            cara.transform.localScale = new Vector3(0.0535f, 0.0345f, 1f);
            cara.GetComponent<Renderer>().sharedMaterial = rojo;
        }
        // las dos bandas negras de rascar, una en cada borde largo
        foreach (int z in new[] { -1, 1 })
            PiezaLocal(c.transform, "Rascador", new Vector3(0f, 0f, z * 0.0186f), new Vector3(0.052f, 0.014f, 0.0006f), negro);
        // el cajon de dentro, un poco sacado
        PiezaLocal(c.transform, "Cajon", new Vector3(0.009f, 0f, 0f), new Vector3(0.054f, 0.0155f, 0.0335f), carton, 0.001f);
        // siete cerillas que asoman del cajon
        for (int i = 0; i < 7; i++)
        {
            // Spaced 4 mm apart: i = 0 gives z = -0.012 and i = 6 gives z = +0.012, centred on the
            // drawer.
            float z = -0.012f + i * 0.004f;
            PiezaLocal(c.transform, "Cerilla", new Vector3(0.031f, 0.0045f, z), new Vector3(0.008f, 0.0022f, 0.0022f), palo, 0.0004f);
            // The head centre at 0.0345 with half-length 0.00175 covers the stick's end at 0.031 +
            // 0.004 = 0.035.
            PiezaLocal(c.transform, "Cerilla_cabeza", new Vector3(0.0345f, 0.0045f, z), new Vector3(0.0035f, 0.003f, 0.003f), cabeza, 0.001f);
        }
        c.transform.localScale = Vector3.one * 1.95f;
        return c;
    }

    /// <summary>Pone la caja de cerillas en la mesa, junto al quinque, y espera a que la coja.</summary>
    private IEnumerator CogerCerillas()
    {
        // Without a live lamp entry the task is skipped entirely, and `cerillas` is left as it
        // was.
        if (!objetos.TryGetValue("quinque", out var quinque) || !quinque) yield break;
        var b = Caja(quinque.gameObject);
        var sitio = Vector3.zero;
        bool hallado = false;
        // Probe radius is the lamp's larger horizontal half-extent plus 10 cm, so samples start
        // outside its footprint.
        float radio = Mathf.Max(b.extents.x, b.extents.z) + 0.1f;
        // busco alrededor del quinque un hueco libre y plano a la altura de su base
        for (int i = 0; i < 16 && !hallado; i++)
        {
            // 16 directions, 22.5 degrees apart, cover the full circle. The loop stops at the
            // first spot that passes.
            var dir = Quaternion.Euler(0f, i * 22.5f, 0f) * Vector3.forward;
            // The ray starts 0.35 m above the lamp base and reaches 0.7 m down, so it finds
            // surfaces up to 0.35 m on either side of the base height.
            var origen = new Vector3(b.center.x, b.min.y + 0.35f, b.center.z) + dir * radio;
            // A spot passes when the surface is nearly flat (normal.y above 0.9, roughly under 26
            // degrees of tilt) and within 4 cm of the lamp base. It also needs an empty 8 x 4 x 8
            // cm box 3 cm above the hit, so the matchbox does not overlap anything.
            if (Physics.Raycast(origen, Vector3.down, out RaycastHit hit, 0.7f, -1, QueryTriggerInteraction.Ignore)
                && hit.normal.y > 0.9f
                && Mathf.Abs(hit.point.y - b.min.y) < 0.04f
                && !Physics.CheckBox(hit.point + Vector3.up * 0.03f, new Vector3(0.04f, 0.02f, 0.04f), Quaternion.identity, -1, QueryTriggerInteraction.Ignore))
            {
                sitio = hit.point;
                hallado = true;
            }
        }
        // If no spot is found, the pick-up is skipped but the player still gets 5 matches.
        if (!hallado) { cerillas = 5; yield break; }

        var caja = CajaDeCerillas();
        // Raised by half the sleeve height times the 1.95 scale (about 1.85 cm) so the box rests
        // on the surface, with a random yaw.
        caja.transform.SetPositionAndRotation(sitio + Vector3.up * 0.0095f * 1.95f, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
        var zona = ZonaViva("Cerillas_coger", caja.transform.position, new Vector3(0.32f, 0.22f, 0.32f), null, "cerillas", "Coger las cerillas", "Take the matches");
        yield return Tarea("Coge las cerillas (mesa de la cocina, junto al quinqué)", "Grab the matches (kitchen table, by the oil lamp)", "cerillas");
        Destroy(zona.gameObject);
        Sonar("papel", 0.4f);
        // The random yaw is replaced by a fixed 25 degrees before the box is handed to Sostener.
        // The scene object is destroyed right after.
        caja.transform.rotation = Quaternion.Euler(0f, 25f, 0f);
        Sostener(0.17f, new[] { caja.transform });
        cajaCerillasEnMano = true;
        Destroy(caja);
        cerillas = 5;
    }

    /// <summary>Tarea de encender algo gastando cerillas; la primera puede apagarse.</summary>
    private IEnumerator EncenderConCerilla(string id, string es, string en, bool primeraSeApaga)
    {
        // A negative match count or an unknown object id falls back to a plain task with no match
        // counting.
        if (cerillas < 0 || !objetos.ContainsKey(id))
        {
            yield return Tarea(es, en, id);
            yield break;
        }
        // Only the first strike can fail; after one failure `falla` is cleared, so the next strike
        // always succeeds.
        bool falla = primeraSeApaga;
        while (true)
        {
            // Running out refills to 5 with a paper sound. Example: starting at 5 with a failing
            // first strike, the first use leaves 4 and fails, and the second leaves 3 and lights.
            if (cerillas <= 0) { cerillas = 5; Sonar("papel", 0.5f); }
            string textoES = es + "  (cerillas: " + cerillas + ")";
            string textoEN = en + "  (matches: " + cerillas + ")";
            Tareas.I.Nueva(textoES, textoEN);
            yield return Esperar(id);
            cerillas--;
            Sonar("cerilla", 0.8f);
            yield return CerillaEncendida(falla);
            if (!falla)
            {
                Tareas.I.Hecha(textoES);
                break;
            }
            falla = false;
            // After a failed strike the stale task is cleared before the short pause and the line
            // of dialogue, then the loop shows a new task.
            Tareas.I.Limpiar();
            yield return new WaitForSeconds(0.8f);
            D("Venga... venga...", "Come on... come on...", 0f);
            yield return Callar();
        }
    }

    /// <summary>Apaga los blancos de la gasolinera, quita color a la tienda y gira la vista hacia el escaparate sin que lo tapen las columnas.</summary>
    private void MirarGasolinera()
    {
        var gasolinera = GameObject.Find("Gasolinera");
        if (!gasolinera) return;
        Renderer escaparate = null;
        foreach (var r in gasolinera.GetComponentsInChildren<Renderer>(true))
        {
            // Renderers without a material get an empty name, so they can still match by object
            // name.
            string nombreMat = r.sharedMaterial ? r.sharedMaterial.name : "";
            // Keeps the first renderer whose name starts with Escaparate; it becomes the camera
            // target.
            if (r.name.StartsWith("Escaparate") && !escaparate) escaparate = r;
            bool blanco = nombreMat.StartsWith("Gas_blanco") || r.name.StartsWith("Marquesina") || r.name.StartsWith("Columna") || r.name.StartsWith("Pilar");
            bool tienda = r.name.StartsWith("Estante_tienda") || r.name.StartsWith("Caja_producto") || r.name.StartsWith("Producto");
            if (!blanco && !tienda) continue;
            // `materials` (not `sharedMaterials`) gives this renderer its own material copies, so
            // the tint does not leak to other objects. Both the URP and built-in colour properties
            // are handled.
            foreach (var m in r.materials)
                foreach (string prop in new[] { "_BaseColor", "_Color" })
                {
                    if (!m.HasProperty(prop)) continue;
                    var col = m.GetColor(prop);
                    if (blanco)
                        col = new Color(col.r * 0.55f, col.g * 0.55f, col.b * 0.55f, col.a);
                    else
                    {
                        // Shop items keep hue and value but lose half their saturation.
                        Color.RGBToHSV(col, out float h, out float s, out float v);
                        var apagado = Color.HSVToRGB(h, s * 0.5f, v);
                        col = new Color(apagado.r, apagado.g, apagado.b, col.a);
                    }
                    m.SetColor(prop, col);
                }
        }
        if (!escaparate || !Jugador.I) return;

        var ojo = Jugador.I.camara.position;
        var objetivo = escaparate.bounds.center;
        // The aim point is lowered to 10 cm below eye height, so the view turns almost level.
        objetivo.y = ojo.y - 0.1f;
        // las columnas altas y finas: las oscurezco y las esquivo al mirar
        var columnas = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(gasolinera.GetComponentsInChildren<Renderer>(true), r => r.bounds.size.y > 2.5f && Mathf.Max(r.bounds.size.x, r.bounds.size.z) < 0.7f));
        foreach (var columna in columnas)
            foreach (var m in columna.materials)
                foreach (string prop in new[] { "_BaseColor", "_Color" })
                {
                    if (!m.HasProperty(prop)) continue;
                    var col = m.GetColor(prop);
                    m.SetColor(prop, new Color(col.r * 0.45f, col.g * 0.45f, col.b * 0.45f, col.a));
                }

        var hacia = objetivo - ojo;
        hacia.y = 0f;
        // Tries the straight direction first, then alternates left and right at 15, 25 and 35
        // degrees, stopping at the first clear one.
        foreach (float giro in new[] { 0f, -15f, 15f, -25f, 25f, -35f, 35f })
        {
            var dir = (Quaternion.Euler(0f, giro, 0f) * hacia).normalized;
            bool tapada = false;
            foreach (var columna in columnas)
            {
                var rel = columna.bounds.center - ojo;
                rel.y = 0f;
                float avance = Vector3.Dot(rel, dir);
                // A column blocks the view when it lies ahead of the eye (more than 0.5 m but
                // closer than the target) and within 1.2 m sideways of the ray.
                if (avance > 0.5f && avance < hacia.magnitude && (rel - dir * avance).magnitude < 1.2f)
                {
                    tapada = true;
                    break;
                }
            }
            if (!tapada)
            {
                // Keeps the original horizontal distance and height offset, only swinging the
                // direction. If every angle is blocked, the shop centre is used unchanged.
                objetivo = ojo + dir * hacia.magnitude + Vector3.up * (objetivo.y - ojo.y);
                break;
            }
        }
        Jugador.I.MirarHacia(objetivo);
    }

    /// <summary>Enciende o apaga las luces de relleno del pasillo, la cocina y el porche (las crea la primera vez).</summary>
    private void LuzPasillo(bool on)
    {
        // Without the hallway point nothing happens, not even for the kitchen and porch lights.
        if (!puntoPasillo) return;
        // Each light is created only when switching on and is reused afterwards; switching off
        // just disables whatever exists.
        if (!luzPasilloDia && on)
        {
            luzPasilloDia = new GameObject("Luz_pasillo_dia").AddComponent<Light>();
            luzPasilloDia.type = LightType.Point;
            luzPasilloDia.transform.position = puntoPasillo.position + Vector3.up * 2f;
            luzPasilloDia.color = new Color(0.78f, 0.86f, 1f);
            luzPasilloDia.intensity = 1.2f;
            luzPasilloDia.range = 6f;
            luzPasilloDia.shadows = LightShadows.None;
        }
        if (luzPasilloDia) luzPasilloDia.enabled = on;

        if (!luzCocinaDia && on)
        {
            var mesa = Buscar("Mesa_cocina");
            if (mesa)
            {
                var b = Caja(mesa.gameObject);
                luzCocinaDia = new GameObject("Luz_cocina_dia").AddComponent<Light>();
                luzCocinaDia.type = LightType.Point;
                // Placed 1.25 m above the kitchen table top, centred over it.
                luzCocinaDia.transform.position = new Vector3(b.center.x, b.max.y + 1.25f, b.center.z);
                luzCocinaDia.color = new Color(0.8f, 0.87f, 1f);
                luzCocinaDia.intensity = 1.5f;
                luzCocinaDia.range = 6.5f;
                luzCocinaDia.shadows = LightShadows.None;
            }
        }
        if (luzCocinaDia) luzCocinaDia.enabled = on;

        if (!luzPorcheDia && on && puntoPorche)
        {
            luzPorcheDia = new GameObject("Luz_porche_dia").AddComponent<Light>();
            luzPorcheDia.type = LightType.Point;
            // Offset from the porch point along `fueraCasa` scaled by `EXTRA_SUSTO`.
            luzPorcheDia.transform.position = puntoPorche.position + Vector3.up * 1.9f + fueraCasa * EXTRA_SUSTO;
            luzPorcheDia.color = new Color(0.8f, 0.87f, 1f);
            luzPorcheDia.intensity = 2.6f;
            luzPorcheDia.range = 9f;
            luzPorcheDia.shadows = LightShadows.None;
        }
        if (luzPorcheDia) luzPorcheDia.enabled = on;
    }

    /// <summary>Muestra u oculta el motor (los "Cube" se ven siempre).</summary>
    private void MotorVisible(bool on)
    {
        if (!coche) return;
        // Every transform named exactly "Motor" at any depth is handled. Renderers whose names
        // start with "Cube" stay enabled even when hiding.
        foreach (var t in coche.GetComponentsInChildren<Transform>(true))
            if (t.name == "Motor")
                foreach (var r in t.GetComponentsInChildren<Renderer>(true))
                    r.enabled = on || r.name.StartsWith("Cube");
    }

    /// <summary>Tapa el hueco bajo el capo con una rejilla y un mamparo oscuros.</summary>
    private void ArreglarCapo()
    {
        // The existing Rejilla_capo under the bodywork guards against building the cover twice.
        if (!coche || !coche.carroceria || coche.carroceria.Find("Rejilla_capo")) return;
        var capo = CapoT();
        if (!capo) return;
        var rends = capo.GetComponentsInChildren<Renderer>();
        if (rends.Length == 0) return;

        var raiz = coche.transform;
        // caja del capo en local del coche
        var caja = new Bounds(raiz.InverseTransformPoint(rends[0].bounds.center), Vector3.zero);
        foreach (var r in rends)
        {
            var b = r.bounds;
            foreach (int x in new[] { -1, 1 })
                foreach (int y in new[] { -1, 1 })
                    foreach (int z in new[] { -1, 1 })
                        caja.Encapsulate(raiz.InverseTransformPoint(b.center + Vector3.Scale(b.extents, new Vector3(x, y, z))));
        }
        var mat = MatColor("Rejilla_capo", new Color(0.07f, 0.085f, 0.07f), 0.3f, 0.2f);
        // The front edge is 10 cm past the hood's front-most local z, capped at 1.62; the back
        // edge is fixed at 1.2. Example: min.z = 1.4 gives front 1.5, depth 0.3, centre 1.35. With
        // min.z = 1.0 the depth clamps to 0.2.
        float delante = Mathf.Min(caja.min.z + 0.1f, 1.62f);
        float detras = 1.2f;
        // The plate sits 7 cm below the top of the hood bounds.
        float alto = caja.max.y - 0.07f;

        var rejilla = GameObject.CreatePrimitive(PrimitiveType.Cube);
        rejilla.name = "Rejilla_capo";
        Destroy(rejilla.GetComponent<Collider>());
        rejilla.transform.SetParent(raiz, false);
        rejilla.transform.localPosition = new Vector3(caja.center.x, alto, (delante + detras) * 0.5f);
        rejilla.transform.localRotation = Quaternion.identity;
        rejilla.transform.localScale = new Vector3(Mathf.Min(caja.size.x * 0.98f, AnchoVano), 0.05f, Mathf.Max(0.2f, delante - detras));
        rejilla.GetComponent<Renderer>().sharedMaterial = mat;
        rejilla.transform.SetParent(coche.carroceria, true);

        var mamparo = GameObject.CreatePrimitive(PrimitiveType.Cube);
        mamparo.name = "Mamparo_capo";
        Destroy(mamparo.GetComponent<Collider>());
        mamparo.transform.SetParent(raiz, false);
        // A 0.66 m tall wall centred 0.33 m below the plate, so its top meets the plate at the
        // front edge.
        mamparo.transform.localPosition = new Vector3(caja.center.x, alto - 0.33f, delante);
        mamparo.transform.localRotation = Quaternion.identity;
        mamparo.transform.localScale = new Vector3(Mathf.Min(caja.size.x * 0.98f, AnchoVano), 0.66f, 0.04f);
        mamparo.GetComponent<Renderer>().sharedMaterial = mat;
        mamparo.transform.SetParent(coche.carroceria, true);
    }

    private IEnumerator AbrirCapo()
    {
        // The flag is set before anything else, so repeated calls while open do nothing.
        if (capoAbierto) yield break;
        capoAbierto = true;
        // Runs before the hood moves, so the hinge cached in BisagraCapo is measured from the
        // closed pose.
        EscucharCapo();
        MotorVisible(true);
        // The hood light is looked up by name so only one is created; CerrarCapo destroys it.
        if (coche && !coche.transform.Find("Luz_capo"))
        {
            var luz = new GameObject("Luz_capo").AddComponent<Light>();
            luz.transform.SetParent(coche.transform, false);
            luz.transform.localPosition = new Vector3(0f, 1.3f, 1.9f);
            luz.type = LightType.Point;
            luz.color = new Color(0.95f, 0.92f, 0.85f);
            luz.intensity = 0.75f;
            luz.range = 2.5f;
        }
        var capo = CapoT();
        if (!capo) yield break;
        var bisagra = BisagraCapo(capo);
        var eje = coche.transform.right;
        float hecho = 0f;
        // While the hood is moving, the use handler registered in EscucharCapo ignores clicks.
        capoMoviendo = true;
        // sube rapido al principio y frena al final
        while (hecho < 52f)
        {
            // Speed falls linearly from 90 to 25 degrees per second across the 52 degree swing.
            // The step is clamped so the total lands exactly on 52.
            float paso = Mathf.Min(52f - hecho, Time.deltaTime * Mathf.Lerp(90f, 25f, hecho / 52f));
            // Negative rotation about the car's right axis opens; CerrarCapo uses the same axis
            // and hinge with positive steps.
            capo.RotateAround(bisagra, eje, -paso);
            hecho += paso;
            yield return null;
        }
        capoMoviendo = false;
    }

    private Transform CapoT()
    {
        if (!coche) return null;
        // Returns the first transform, inactive ones included, whose name starts with Capo_meshy,
        // or null.
        return System.Linq.Enumerable.FirstOrDefault(coche.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("Capo_meshy"));
    }

    /// <summary>Punto de giro del capo en mundo: borde trasero y alto de su malla, calculado una vez en local del coche.</summary>
    private Vector3 BisagraCapo(Transform capo)
    {
        // Cached in car-local space, so after the hood has rotated later calls still return the
        // hinge measured the first time.
        if (!bisagraLocal.HasValue)
        {
            var mf = capo.GetComponentInChildren<MeshFilter>();
            if (mf && mf.sharedMesh)
            {
                var b = mf.sharedMesh.bounds;
                float minZ = float.MaxValue, maxY = float.MinValue, sumaX = 0f;
                int n = 0;
                for (int i = 0; i < 8; i++)
                {
                    // The three low bits of i pick min or max on x, y and z, giving all eight
                    // mesh-bounds corners.
                    var esquina = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                    var p = coche.transform.InverseTransformPoint(mf.transform.TransformPoint(esquina));
                    minZ = Mathf.Min(minZ, p.z);
                    maxY = Mathf.Max(maxY, p.y);
                    sumaX += p.x;
                    n++;
                }
                // The x is the mean of the eight corners (the hood's centre line), with the
                // highest y and the lowest z in car space.
                bisagraLocal = new Vector3(sumaX / n, maxY, minZ);
            }
            else
                bisagraLocal = coche.transform.InverseTransformPoint(capo.position);
            Debug.Log("[Capó] bisagra (local del coche) " + bisagraLocal.Value);
        }
        return coche.transform.TransformPoint(bisagraLocal.Value);
    }

    private void EscucharCapo()
    {
        // Runs at most once, and only when both the hood transform and the live "capo"
        // interactable exist.
        if (capoEscucha) return;
        var capo = CapoT();
        if (!capo) return;
        if (!objetos.TryGetValue("capo", out var it) || !it) return;
        capoEscucha = true;
        BisagraCapo(capo);
        it.Usado += _ =>
        {
            // Closes only when open, not mid-swing, and while `PruebaId` is not "capo".
            if (capoAbierto && !capoMoviendo && PruebaId != "capo") StartCoroutine(CerrarCapo());
        };
        StartCoroutine(TextoCapo(it));
    }

    /// <summary>Cambia el texto de la accion del capo segun este abierto o cerrado.</summary>
    private IEnumerator TextoCapo(Interactuable it)
    {
        // Starting with the opposite of the current state forces the first pass to write the
        // matching text.
        bool antes = !capoAbierto;
        // Polls every 0.25 s until the interactable is destroyed. Opening also sets `activo`;
        // closing leaves it as is.
        while (it)
        {
            if (capoAbierto != antes)
            {
                antes = capoAbierto;
                if (capoAbierto)
                {
                    it.accionES = "Cerrar el capó";
                    it.accionEN = "Close the hood";
                    it.activo = true;
                }
                else
                {
                    it.accionES = "Abrir el capó";
                    it.accionEN = "Open the hood";
                }
            }
            yield return new WaitForSeconds(0.25f);
        }
    }

    private IEnumerator CerrarCapo()
    {
        var capo = CapoT();
        if (!capo) yield break;
        capoMoviendo = true;
        Sonar("capo_abrir", 0.8f);
        var bisagra = BisagraCapo(capo);
        var eje = coche.transform.right;
        float hecho = 0f;
        // baja despacio al principio y cae al final
        while (hecho < 52f)
        {
            // The reverse of opening: speed rises from 40 to 140 degrees per second, so the hood
            // drops faster as it closes.
            float paso = Mathf.Min(52f - hecho, Time.deltaTime * Mathf.Lerp(40f, 140f, hecho / 52f));
            capo.RotateAround(bisagra, eje, paso);
            hecho += paso;
            yield return null;
        }
        // State is cleared only after the full 52 degrees, so clicks during the swing are ignored.
        capoAbierto = false;
        capoMoviendo = false;
        MotorVisible(false);
        var luz = coche.transform.Find("Luz_capo");
        if (luz) Destroy(luz.gameObject);
    }

    /// <summary>Cambia el escenario de iluminacion de los Adaptive Probe Volumes, si el set lo tiene.</summary>
    private static void Escenario(string n)
    {
        var apv = UnityEngine.Rendering.ProbeReferenceVolume.instance;
        // The scenario changes only if the current baking set lists that name; the log line is
        // written either way.
        if (apv.currentBakingSet && System.Linq.Enumerable.Contains(apv.currentBakingSet.lightingScenarios, n))
            apv.lightingScenario = n;
        Debug.Log(string.Format("[Luz] escenario pedido {0}: APV iniciado={1} set={2} actual={3}", n, apv.isInitialized, apv.currentBakingSet ? apv.currentBakingSet.name : "ninguno", apv.lightingScenario));
    }

    /// <summary>Avisa (como mucho cada 25 s) si el coche se acerca a un corte de la carretera.</summary>
    private IEnumerator AvisoCorte()
    {
        float siguiente = 0f;
        while (!avisoCorteFin)
        {
            if (coche && cortesCarretera != null && Time.time > siguiente)
            {
                foreach (var corte in cortesCarretera)
                {
                    if (!corte) continue;
                    // 484 is 22 squared, so comparing squared distances avoids a square root.
                    if ((coche.transform.position - corte.position).sqrMagnitude < 484f)   // a menos de 22 m
                    {
                        D("Tengo que volver al camino de tierra.", "I need to get back to the dirt road.", 0f);
                        // After one warning, further checks wait 25 s. The road cuts are checked
                        // every 0.5 s until `avisoCorteFin` is set.
                        siguiente = Time.time + 25f;
                        break;
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    public bool EstaDentro() { return DentroCasa(); }

    public bool LlevaAlgo => enMano != null;

    /// <summary>
    /// True only when each of "pienso" and "cuenco" is either missing or not `activo`.
    /// </summary>
    public bool PuedeAcariciar =>
        (!Obj("pienso") || !Obj("pienso").activo) && (!Obj("cuenco") || !Obj("cuenco").activo);
}
