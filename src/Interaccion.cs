using UnityEngine;
using TMPro;

/// Apunta con la mirada y pulsa la tecla de acción sobre lo que brille.
public class Interaccion : MonoBehaviour
{
    /// <summary>
    /// Update clamps this to at most 1.9 m every frame, so larger values set here or in the
    /// inspector never take effect.
    /// </summary>
    public float alcance = 2.8f;
    public TMP_Text textoAccion;
    public UnityEngine.UI.Image punto;
    public Light linterna;
    /// <summary>
    /// Static and shared by every instance. While set, aiming still runs even if Jugador.I is
    /// locked; Escondido takes precedence.
    /// </summary>
    public static bool Sentado;             // en la silla: se puede mirar y usar aunque el jugador esté bloqueado
    public static bool Escondido;           // escondido bajo la cama: nada de raycast
    public AudioSource clicLinterna;
    Interactuable actual;

    /// <summary>
    /// Collider names starting with any of these prefixes count as part of the house and block the
    /// line of sight. A suffix is allowed, so "Muro_03" matches.
    /// </summary>
    static readonly string[] obra = { "Suelo", "Techo", "Muro", "Tabique", "Sotano", "Tejado", "Forro", "Cimiento",
        "Tienda_muro", "Tienda_techo", "Tienda_suelo", "Troncos_pared", "Hastial", "Chimenea_cuerpo", "Chimenea_tiro", "Cierre_escalera" };

    /// <summary>
    /// Only filled in while aiming is allowed. It drives the "not now" notice when the action key
    /// is pressed.
    /// </summary>
    Interactuable tocadoInactivo;       // lo que roza la mirada aunque su acción no esté disponible
    string avisoTexto;
    float avisoHasta;

    /// El objeto que está al alcance de la mirada (null si no hay). Lo publica Update.
    public static Interactuable Actual;

    /// Se lanza al pulsar la acción sobre un interactuable (antes de usarlo).
    public static event System.Action<Interactuable> AlUsar;

    void Start()
    {
        // Runs once. Later changes to the size or outline made elsewhere are not reapplied.
        if (textoAccion)
        {
            // Un punto que no se ve es un punto que no funciona.
            textoAccion.fontSize = 30;
            textoAccion.outlineWidth = 0.22f;
            textoAccion.outlineColor = new Color32(0, 0, 0, 255);
        }
        if (textoAccion)
        {
            // Chapa detrás de las letras, un poco más grande que la caja del texto: así se leen sobre cualquier cosa.
            GameObject p = new GameObject("PanelAccion", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            p.transform.SetParent(textoAccion.transform.parent, false);
            // Inserting at the text's own index pushes the text one place later, so the panel is
            // drawn behind the letters.
            p.transform.SetSiblingIndex(textoAccion.transform.GetSiblingIndex());   // justo detrás del texto, delante del punto
            panelAccion = (RectTransform)p.transform;
            var tr = textoAccion.rectTransform;
            panelAccion.anchorMin = tr.anchorMin;
            panelAccion.anchorMax = tr.anchorMax;
            panelAccion.pivot = new Vector2(0.5f, 0.5f);
            var img = p.GetComponent<UnityEngine.UI.Image>();
            img.color = new Color(0, 0, 0, 0.68f);
            // Without this the backing panel would swallow UI clicks.
            img.raycastTarget = false;
            p.SetActive(false);
        }
    }

    /// ¿Este collider es la propia casa? (paredes, suelo, techo, tejado): lo que tapa la mirada.
    static bool EsObra(Collider c)
    {
        // Triggers never count as building, even if their name matches a prefix.
        if (c.isTrigger) return false;
        string n = c.name;
        foreach (var o in obra) if (n.StartsWith(o)) return true;
        return false;
    }

    /// ¿Hay algo que tapa la línea entre la cámara y ese punto? (una mesa delante de un cajón impide usarlo)
    bool HayObra(Vector3 hasta)
    {
        Vector3 d = hasta - transform.position;
        float dist = d.magnitude;
        // The target is practically at the camera, so nothing can lie in between.
        if (dist < 0.05f) return false;
        // Stops 2 cm short so that a building surface the point rests on is not counted as
        // blocking it.
        foreach (var h in Physics.RaycastAll(transform.position, d / dist, dist - 0.02f, ~0, QueryTriggerInteraction.Ignore))
            if (EsObra(h.collider)) return true;
        return false;
    }

    /// ¿Lo que miro está escondido detrás de la propia casa? Es parte de la casa: ni se marca ni se puede usar.
    bool Tapado(Interactuable i, RaycastHit hit)
    {
        // Las puertas se pueden usar siempre, aunque el marco las tape.
        if (i is Puerta) return false;
        // The bounds come from enabled renderers first. Colliders are used only when none are
        // visible, and with neither the object is never hidden.
        bool any = false;
        Bounds bounds = new Bounds();
        foreach (var r in i.GetComponentsInChildren<Renderer>())
            if (r.enabled) { if (!any) { bounds = r.bounds; any = true; } else bounds.Encapsulate(r.bounds); }
        if (!any)
            foreach (var c in i.GetComponentsInChildren<Collider>())
            {
                if (!any) { bounds = c.bounds; any = true; }
                else bounds.Encapsulate(c.bounds);
            }
        if (!any) return false;

        Vector3 centro = bounds.center;
        Vector3 lado = bounds.ClosestPoint(transform.position);
        // The object counts as hidden only when the centre, the nearest point and the top centre
        // are all blocked. One clear line is enough to keep it usable.
        bool ve = HayObra(centro) && HayObra(lado)
            && HayObra(new Vector3(centro.x, bounds.max.y, centro.z));
        return ve;
    }

    void LateUpdate()
    {
        if (!panelAccion || !textoAccion) return;
        // The panel shows only when there is text and it is visible. The 0.65 notice alpha still
        // counts as visible.
        bool via = textoAccion.isActiveAndEnabled && !string.IsNullOrEmpty(textoAccion.text) && textoAccion.alpha > 0.05f;
        if (panelAccion.gameObject.activeSelf != via) panelAccion.gameObject.SetActive(via);
        if (!via) return;

        // El fondo abraza el texto: mide después de cambiarlo.
        RectTransform tr = textoAccion.rectTransform;
        Bounds b = textoAccion.textBounds;              // tinta de las letras, en coordenadas locales del texto
        // Ink width capped at the rect width, plus 34 of padding; height at least 30, plus 12.
        // Example: ink of 200×24 gives a panel of 234×42.
        float w = Mathf.Min(b.size.x, tr.rect.width) + 34f;
        float h = Mathf.Max(30f, b.size.y) + 12f;
        Vector2 corrige = b.center;
        // textBounds is empty until TMP has generated the mesh, so the preferred width is used
        // instead.
        if (b.size.x <= 0f) { w = textoAccion.preferredWidth + 34f; corrige = Vector2.zero; }   // aún no hay texto generado
        panelAccion.anchoredPosition = tr.anchoredPosition + corrige + new Vector2((0.5f - tr.pivot.x) * 0f, 0f);
        panelAccion.sizeDelta = new Vector2(w, h);
    }

    RectTransform panelAccion;

    void Update()
    {                    // el alcance nunca pasa de 1,9 m
        if (alcance > 1.9f) alcance = 1.9f;

        // Returns before actual is cleared, so Actual and the prompt keep their last values while
        // paused.
        if (Menu.Pausado) return;
        if (linterna && (Teclas.Pulsa(Teclas.A.Linterna) || Prueba.P("F")))
            if (!Jugador.I || !Jugador.I.Bloqueado)
            {
                linterna.enabled = !linterna.enabled;
                if (clicLinterna) clicLinterna.Play();
            }
        actual = null;
        if ((!Jugador.I || !Jugador.I.Bloqueado || Sentado) && !Escondido)
        {
            tocadoInactivo = null;
            // The sphere cast with a 0.12 m radius forgives slight misaims. The raycast is a
            // fallback because a sphere cast does not report colliders it starts inside.
            if (Physics.SphereCast(transform.position, 0.12f, transform.forward, out var hit, alcance, ~0, QueryTriggerInteraction.Collide)
                || Physics.Raycast(transform.position, transform.forward, out hit, alcance, ~0, QueryTriggerInteraction.Collide))
            {
                // ¿Es interactuable, pero su turno aún no llega? (un rincón de la tienda que se abre después)
                var bajo = hit.collider.GetComponentInParent<Interactuable>();
                // Examinable, Coleccionable and objects with no action text never produce the
                // notice.
                tocadoInactivo = bajo && !bajo.activo && bajo.enabled && !(bajo is Examinable) && !(bajo is Coleccionable)
                                 && !string.IsNullOrEmpty(bajo.Accion) ? bajo : null;
                actual = bajo;

                // ¿Se me ha escapado el rayo por un palmo? Si hay un interactuable muy cerca del
                // punto de impacto, le apunto. Dentro de 0,6 m: lejos ya no es que se me haya ido un pelo, es que es otra cosa.
                if (!bajo || !bajo.activo || !bajo.enabled)
                {
                    actual = null;
                    // The search is limited to 0.6 m and keeps the collider whose bounds come
                    // closest to the hit point.
                    float mejor = 0.6f;
                    foreach (var c in Physics.OverlapSphere(hit.point, 0.6f, ~0, QueryTriggerInteraction.Collide))
                    {
                        var i = c.GetComponentInParent<Interactuable>();
                        if (!i || !i.activo || !i.enabled) continue;
                        float dd = Vector3.Distance(c.bounds.ClosestPoint(hit.point), hit.point);
                        if (dd < mejor) { mejor = dd; actual = i; }
                    }
                }
            }

            /* === Apuntado =======================================================
             * El raycast da igual que roce el objeto que lo que hay detrás de él: gana lo que se debe apuntar.
             *   1º la prueba pedida por el guion
             *   2º cortinas que ciñen una tarea
             *   3º cualquier otra cosa libre
             * A igual prioridad, la más cercana.
             * -------------------------------------------------------------------- */
            Interactuable apuntado = null;
            {
                float mejorDist = float.MaxValue;
                RaycastHit mejorHit = default;
                int mejorRango = 0;
                foreach (var hSphere in Physics.SphereCastAll(transform.position, 0.16f, transform.forward, alcance, ~0, QueryTriggerInteraction.Collide))
                {
                    var c = hSphere.collider.GetComponentInParent<Interactuable>();
                    if (!c || !c.activo || !c.enabled) continue;
                    if (c is Examinable || c is Coleccionable) continue;
                    // Rank 3 is the test the script asks for, rank 2 a curtain that belongs to the
                    // active task, and rank 1 anything else. A higher rank wins, and on a tie the
                    // nearer one wins.
                    int rango = !string.IsNullOrEmpty(Guion.PruebaId) && c.id == Guion.PruebaId ? 3
                              : c is Cortinas cc && Cortinas.TareaActiva && cc.DeTarea && !cc.cerrada ? 2 : 1;
                    if (rango > mejorRango || (rango == mejorRango && hSphere.distance < mejorDist))
                    {
                        mejorRango = rango; mejorDist = hSphere.distance;
                        apuntado = c; mejorHit = hSphere;
                    }
                }
                // The sphere pick replaces an existing target only when there is no target, when
                // it has rank 3, or when it has rank 2 and the current target is an Examinable or
                // Coleccionable.
                if (apuntado && apuntado != actual)
                    if (actual == null || mejorRango >= 3 || (mejorRango == 2 && (actual is Examinable || actual is Coleccionable)))
                    { actual = apuntado; hit = mejorHit; }
                if (actual && Tapado(actual, hit)) actual = null;
            }
        }

        // Published only after the occlusion check, so other code never sees a target hidden
        // behind the house.
        Actual = actual;

        // Lo que roza la mirada y todavía no se puede usar: la casa responde en vez de quedarse muda.
        if (!actual && tocadoInactivo && Teclas.Pulsa(Teclas.A.Usar))
            if (!Jugador.I || !Jugador.I.Bloqueado)
                if (Time.time > avisoHasta - 1.5f)
                {
                    string pendiente = Tareas.I ? Tareas.I.Pendiente : null;
                    bool ing = Idioma.Ingles;
                    avisoTexto = string.IsNullOrEmpty(pendiente)
                        ? (ing ? "Not now." : "Ahora no.")
                        : (ing ? "Not now. First: " : "Ahora no. Primero: ") + char.ToLowerInvariant(pendiente[0]) + pendiente.Substring(1);
                    avisoHasta = Time.time + 3f;
                }

        if (textoAccion)
        {
            // Si no hay nada hacia donde mirar, un mensaje breve: pulsar la tecla no puede ser silencio del juego.
            bool ahora = !actual && Time.time < avisoHasta;
            // A usable target always takes precedence over a pending notice.
            textoAccion.text = actual ? Teclas.N(Teclas.A.Usar) + "   " + actual.Accion
                             : ahora ? avisoTexto : "";
            textoAccion.alpha = ahora ? 0.65f : 1f;
        }
        if (punto) punto.rectTransform.localScale = Vector3.one * (actual ? 1.6f : 1f);

        if (actual && (Teclas.Pulsa(Teclas.A.Usar) || Prueba.P("E")))
            // No vale la misma pulsación que acaba de cerrar las notas.
            if (Time.frameCount - LectorNotas.FrameCerrado > 1)
            {
                // Listeners run before the object's own Usar.
                AlUsar?.Invoke(actual);
                actual.Usar();
            }
    }
}
