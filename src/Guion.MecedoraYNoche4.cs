/*
 * Places one rocking-chair runner under an attic dust sheet, and holds the night-four helpers:
 * resetting player and scene state, running the script with exception recovery, attic and porch
 * lights, and a path through a hiding gap. DetMecedora picks and orders the candidate sheets and
 * wraps DetMecedoraEn. DetMecedoraEn tries headings and sideways offsets per sheet, builds the
 * runner mesh from a circular arc, checks its clearance, and hands the same arc to LevantarSabana
 * so the sheet's vertices are raised over it. Protegida drives the script through a stack of
 * nested enumerators. When one throws, it clears the stack and pushes RecuperarN4, which cleans up
 * and restarts Noche4 inside the same runner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public partial class Guion : MonoBehaviour
{
    // Coja YO la mecedora: cojo entera la lista visible y pruebo una por una;
    // la primera donde entre el patín sin tocar se queda.
    void DetMecedora()
    {
        // The trapdoor is preferred. The pattern with its truth test falls back to the staircase
        // when the lookup gives null or a destroyed object, and @ref falls back to a fixed point
        // when both are missing.
        Transform sit = Buscar("Trampilla_atico") is Transform t && t
            ? t : Buscar("Escalera_atico");
        Vector3 @ref = sit ? sit.position : BC(7.85f, 2.3f, 3f);
        // Only direct children of raizCasa are scanned. Sheets whose name holds "sillon" come
        // first, then the rest by horizontal distance from @ref, so the first sheet that passes
        // every check wins.
        var sabanas = raizCasa.Cast<Transform>()
            .Where(x => x.name.StartsWith("Casa_sabana_") && x.gameObject.activeInHierarchy)
            .OrderBy(x => x.name.Contains("sillon") ? 0 : 1)
            .ThenBy(x => {
                Vector3 d = Caja(x.gameObject).center - @ref; d.y = 0;
                return d.magnitude;
            })
            .ToList();
        if (sabanas.Count == 0) { Debug.Log("[Detalle13] mecedora: no hay sábanas en el ático"); return; }
        // ult receives the reason the latest attempt was rejected and is logged when no spot is
        // found.
        string ult = "";
        // Back-face hits are switched on for the search so the downward rays also report sheet
        // triangles seen from behind. The finally block puts the previous setting back even if the
        // search throws.
        bool top = Physics.queriesHitBackfaces;
        Physics.queriesHitBackfaces = true;
        try { DetMecedoraEn(sabanas, @ref, ref ult); }
        finally { Physics.queriesHitBackfaces = top; }
    }

    void DetMecedoraEn(List<Transform> sabanas, Vector3 @ref, ref string ult)
    {
        // Sheets are tried in the caller's order, and the method returns as soon as one runner is
        // placed, so at most one is built per call.
        foreach (Transform sab in sabanas)
        {
            Bounds bs = Caja(sab.gameObject);
            // The bottom of the sheet's bounds is taken as the floor height for every later check.
            float suelo = bs.min.y;
            // La sábana se deja caer sobre el sillón y, cayendo, busca su sitio:
            // el patín TAPA la raja, no la atraviesa (como una tela tapando algo).
            Vector3 ini = @ref - bs.center; ini.y = 0f;
            // ini points horizontally from the sheet's centre toward @ref. When they are within
            // 0.1 m horizontally (squared length 0.01), it falls back to world forward.
            ini = ini.sqrMagnitude > .01f ? ini.normalized : Vector3.forward;
            var dirs = new List<Vector3>();
            // Six headings are tried in order: toward @ref, both perpendiculars, both diagonals,
            // then away from it.
            foreach (float ang in new float[] { 0, 90, -90, 45, -45, 180 })
                dirs.Add(Quaternion.Euler(0, ang, 0) * ini);
            foreach (Vector3 dir in dirs)
            {
                // lat is the horizontal direction perpendicular to dir. It sets the probe's
                // sideways offset and later the runner's width axis.
                Vector3 lat = Vector3.Cross(Vector3.up, dir);
                foreach (float off in new float[] { 0.22f, -0.22f, 0.3f, -0.3f, 0.14f, -0.14f })
                {
                    Vector3 p = bs.center + lat * off; p.y = suelo;
                    float encontrado = -1f, alturaPunta = 0f;
                    // Marches inward from beyond the sheet's bounding radius in 1 cm steps, so the
                    // first hit marks the sheet's outer edge along dir. Each ray starts 0.7 m
                    // above the floor and reaches 0.2 m below it, and only hits on the sheet's own
                    // colliders count. Example: an extents magnitude of 0.8 starts at h = 1.05.
                    for (float h = bs.extents.magnitude + 0.25f; h > 0f; h -= 0.01f)
                    {
                        var hits = Physics.RaycastAll(p + dir * h + Vector3.up * 0.7f,
                                Vector3.down, 0.9f, ~0, QueryTriggerInteraction.Ignore)
                            .Where(x => x.collider.transform.IsChildOf(sab))
                            .OrderBy(x => x.distance).ToArray();
                        if (hits.Length == 0) continue;
                        encontrado = h;
                        // hits is sorted by distance, so hits[0] is the topmost sheet surface at
                        // the edge. A height over 4 cm means the cloth does not reach the floor
                        // there, and the next check rejects the spot.
                        alturaPunta = hits[0].point.y - suelo;
                        break;
                    }
                    if (encontrado < 0f) { ult = "no llega la sábana"; continue; }
                    if (alturaPunta > 0.04f) { ult = $"la tela no llega al suelo ahí ({alturaPunta:F2})"; continue; }
                    // la sábana CAE hasta apoyarse en el patín
                    Vector3 borde = p + dir * encontrado;
                    // Todo POR COLUMNAS (cada punto cae recto): tres puntos por
                    // columna levantaban la punta pero dejaban una pared en la raja.
                    var cols = new List<Vector3[]>();
                    // The runner is lofted from NC + 1 = 23 rings along s, from -0.6 (under the
                    // sheet) to 0.23 (past its edge).
                    const int NC = 22;
                    for (int c = 0; c <= NC; c++)
                    {
                        float s = Mathf.Lerp(-0.6f, 0.23f, c / (float)NC);
                        // techo is a circular arc of radius 1.3 whose lowest point is at s =
                        // -0.25. At s = -0.6 it gives 1.3 - sqrt(1.69 - 0.1225) ≈ 0.048, and at
                        // the tip s = 0.23 it gives 1.3 - sqrt(1.69 - 0.2304) ≈ 0.092, so both
                        // ends rise off the floor like a rocker.
                        float techo = 1.3f - Mathf.Sqrt(Mathf.Max(0f,
                            1.3f * 1.3f - (s - -0.25f) * (s - -0.25f)));
                        float s2 = s + 0.002f;
                        float techo2 = 1.3f - Mathf.Sqrt(Mathf.Max(0f,
                            1.3f * 1.3f - (s2 - -0.25f) * (s2 - -0.25f)));
                        // A 2 mm step along the arc gives its tangent. Crossing that with lat
                        // gives the normal in the vertical plane through dir, which is flipped to
                        // point upward.
                        Vector3 dp = dir * 0.002f + Vector3.up * (techo2 - techo);
                        Vector3 tg = Vector3.Cross(dp.normalized, lat);
                        Vector3 nrm = tg.normalized;
                        if (nrm.y < 0f) nrm = -nrm;
                        // la punta del final se vuelve abajo (punta de piel)
                        float escC = c == NC ? 0.75f : 1f;
                        // The ring centre sits half a thickness (0.021) off the arc along the
                        // normal, so the ring's lower edge lies on the arc. The last ring is 25%
                        // thinner.
                        Vector3 pc = borde + dir * s + Vector3.up * techo + nrm * 0.021f * escC;
                        var anillo = new Vector3[14];
                        for (int k = 0; k < 14; k++)
                        {
                            float a = k * 2f * Mathf.PI / 14f;
                            // Each ring is a rounded rectangle: the 0.45 power pushes cosine and
                            // sine toward ±1, giving a half-width of 0.012 along lat and a
                            // half-height of 0.021 along the normal. Points are stored relative to
                            // borde because the piece is placed at borde with no rotation.
                            anillo[k] = pc + lat * (Mathf.Sign(Mathf.Cos(a))
                                    * Mathf.Pow(Mathf.Abs(Mathf.Cos(a)), 0.45f) * 0.012f)
                                + nrm * (Mathf.Sign(Mathf.Sin(a))
                                    * Mathf.Pow(Mathf.Abs(Mathf.Sin(a)), 0.45f) * 0.021f * escC)
                                - borde;
                        }
                        cols.Add(anillo);
                    }
                    // bFuera covers the part that sticks out past the sheet. For dir along x it
                    // spans about -0.015 to 0.255 from the edge, 0.01 to 0.15 above the floor, and
                    // ±0.025 sideways. The box is axis aligned, so a diagonal dir adds about 0.156
                    // to both x and z.
                    var bFuera = new Bounds(borde + dir * 0.12f + Vector3.up * 0.08f,
                        new Vector3(0.05f, 0.14f, 0.05f)
                        + new Vector3(Mathf.Abs(dir.x), 0f, Mathf.Abs(dir.z)) * 0.22f);
                    if (casaProhibido.Any(b => b.Intersects(bFuera)))
                    { ult = "en el paso"; continue; }
                    // The sheet's own bounds are excluded by value, so the sheet being searched
                    // does not count as an obstacle.
                    if (casaOcupado.Any(b => b != bs && b.Intersects(bFuera)))
                    { ult = "pisa algo"; continue; }
                    // The physics box is raised 1 cm and shrunk, so its bottom sits about 3 cm
                    // above the floor and the floor collider is not reported. The sheet's own
                    // colliders and anything ColNoCuenta accepts are ignored.
                    Collider dentro = Physics.OverlapBox(bFuera.center + Vector3.up * 0.01f,
                            bFuera.extents - new Vector3(0.005f, 0.01f, 0.005f),
                            Quaternion.identity, ~0, QueryTriggerInteraction.Ignore)
                        .FirstOrDefault(x => !x.transform.IsChildOf(sab) && !ColNoCuenta(x));
                    if (dentro) { ult = $"choca con {dentro.name}"; continue; }
                    // debajo de las tres ALTURAS de la punta hay que ver el suelo
                    bool suelos = true;
                    // The floor must be found within 2.5 cm of suelo under three points of the
                    // protruding tip. A missed ray or a step fails the spot.
                    foreach (float tr in new float[] { 0.04f, 0.12f, 0.22f })
                        if (!Physics.Raycast(borde + dir * tr + Vector3.up * 0.4f,
                                Vector3.down, out RaycastHit g2, 1f, ~0, QueryTriggerInteraction.Ignore)
                            || Mathf.Abs(g2.point.y - suelo) > 0.025f) suelos = false;
                    if (!suelos) { ult = "sin suelo debajo de la punta"; continue; }
                    GameObject pat = PiezaMalla(raizCasa, "Det_patin_mecedora",
                        MallaLoft(cols),
                        MatColor("Mecedora_barniz", new Color(0.42f, 0.27f, 0.15f), 0.55f, 0f),
                        borde);
                    // Identity rotation is required because the ring vertices were built as world
                    // offsets from borde.
                    pat.transform.SetPositionAndRotation(borde, Quaternion.identity);
                    pat.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.On;
                    // la sábana se levanta y descansa sobre el patín
                    LevantarSabana(sab, borde, suelo, dir, lat, s =>
                        1.3f - Mathf.Sqrt(Mathf.Max(0f, 1.3f * 1.3f - (s - -0.25f) * (s - -0.25f))) + 0.042f);
                    // The arc plus 0.042, the runner's full thickness, was given to LevantarSabana
                    // so the cloth rests on the runner's top. The runner's bounds join casaOcupado
                    // so later placements avoid it, and SyncTransforms makes the new collider
                    // visible to the physics queries that follow.
                    casaOcupado.Add(Caja(pat));
                    casaSi++;
                    Physics.SyncTransforms();
                    Debug.Log($"[Detalle13] patín de mecedora bajo {sab.name} en {borde:F3} caja {Caja(pat):F3} hacia {dir:F2}");
                    FotoDetalle("det_mecedora", borde + dir * 1.5f + lat * 0.5f + Vector3.up * 1.55f, borde + dir * 0.05f + Vector3.up * 0.15f);
                    FotoDetalle("det_mecedora_cerca", borde + dir * 0.75f + lat * 0.25f + Vector3.up * 0.55f, borde + dir * 0.1f + Vector3.up * 0.05f);
                    FotoDetalle("det_mecedora_lado", borde + dir * 0.15f + lat * 0.7f + Vector3.up * 0.3f, borde + dir * 0.08f + Vector3.up * 0.05f);
                    return;
                }
            }
        }
        // Reached only when every sheet, heading and offset failed. ult holds the reason for the
        // last attempt only.
        Debug.Log($"[Detalle13] mecedora: SIN SITIO ({ult})");
    }

    // Aprieta los vértices de los trozos de sábana que quedan sobre el patín.
    // Trabaja sobre una copia de cada mesh legible y se la pasa también al
    // MeshCollider si lo hay.
    void LevantarSabana(Transform sab, Vector3 borde, float suelo,
        Vector3 dir, Vector3 lat, Func<float, float> techo)
    {
        foreach (MeshFilter mf in sab.GetComponentsInChildren<MeshFilter>())
        {
            // Unreadable meshes are skipped because their vertices cannot be read back.
            if (!mf.sharedMesh || !mf.sharedMesh.isReadable) continue;
            var m = UnityEngine.Object.Instantiate(mf.sharedMesh);
            Vector3[] v = m.vertices;
            int mov = 0;
            for (int k = 0; k < v.Length; k++)
            {
                Vector3 w = mf.transform.TransformPoint(v[k]);
                float alto = w.y - suelo;
                // Only vertices within 0.22 m of the floor are considered, from 0.66 m behind the
                // edge to 3 cm past it along dir, and up to 0.12 m to either side.
                if (alto > 0.22f) continue;
                Vector3 d = w - borde;
                float a = Vector3.Dot(d, dir), b2 = Mathf.Abs(Vector3.Dot(d, lat));
                if (a < -0.66f || a > 0.03f || b2 > 0.12f) continue;
                // aDenso weighs the lift. It is full within 2.2 cm of the runner's axis and eases
                // to zero at 12 cm sideways. It also ramps from zero at a = -0.66 to full at a =
                // -0.56, so the raised cloth blends into the untouched part.
                float aDenso = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(1f - (b2 - 0.022f) / 0.098f))
                    * Mathf.Clamp01((a + 0.66f) / 0.1f);
                // Example: a vertex on the axis at a = -0.25 gets techo = 0 + 0.042 plus 7 mm, so
                // 0.049 above the floor; at a = 0 it gets 0.024 + 0.042 + 0.007 ≈ 0.073. Past the
                // edge, a is clamped to 0. Higher vertices are left alone, so the cloth is only
                // ever raised.
                float zoq = (techo(Mathf.Min(a, 0f)) + 0.007f) * aDenso;
                if (alto < zoq)
                {
                    w.y = suelo + zoq;
                    v[k] = mf.transform.InverseTransformPoint(w);
                    mov++;
                }
            }
            // The clone replaces the mesh even when no vertex moved. Bounds and normals are
            // recomputed so culling and lighting follow the new shape.
            m.vertices = v;
            m.RecalculateBounds();
            m.RecalculateNormals();
            mf.sharedMesh = m;
            var mc = mf.GetComponent<MeshCollider>();
            if (mc) mc.sharedMesh = m;
            Debug.Log($"[Detalle13] sábana levantada sobre el patín: {mov} vértices");
        }
    }

    /// <summary>
    /// Puts player, audio, stealth, attic lights and screen effects back to a neutral state before
    /// the night runs. The optional references are checked before use.
    /// </summary>
    void ReiniciarN4()
    {
        Jugador j = Jugador.I;
        if (Silencio.I) { if (Silencio.I.Activo) Silencio.I.Parar(); Silencio.I.EnPausa = false; }
        SonidoAmbiente.Mudo = false;
        if (Narrador.I) Narrador.I.Barra("", "", -1f);
        QuitarSigilo();
        figuraFuera = false; pilladoFuera = false;
        if (j)
        {
            if (j.Sentado) j.Sentar(false);          // el muerto pudo ir sentado de espectador
            j.Foco = null;                        // el plano del muerto no vale para el vivo
            j.SoloMirar = false;
            var cc = j.GetComponent<CharacterController>();
            if (cc && !cc.enabled) cc.enabled = true;
            j.camara.localPosition = new Vector3(0f, j.alturaOjos, 0f);
            Camera ca = j.camara.GetComponent<Camera>();
            // The player camera is turned back on only if the tripod camera is not the one
            // enabled.
            if (ca && !ca.enabled && !(camaraTripode && camaraTripode.enabled)) ca.enabled = true;
        }
        Interaccion.Sentado = false; Interaccion.Escondido = false;
        if (luzAtico) luzAtico.SetActive(false);
        LucesAticoNoche(false);
        Activar("bajar", false);
        if (luzFigura) luzFigura.enabled = false;
        Glitch(0f);
        // The rewind effect stays partly on (0.55) while PuntoGuardado reports a rewind in
        // progress.
        if (vhs) vhs.SetFloat("_Rebobinar", PuntoGuardado.Rebobinando ? 0.55f : 0f);
        // Time, audio pause and cursor are changed only when neither the pause menu nor a test run
        // holds them. A timeScale left below 0.99 is reset to 1 with a warning.
        if (!(Menu.Pausado || Prueba.Activa))
        {
            if (Time.timeScale < 0.99f)
            {
                Debug.LogWarning($"[Noche4] el tiempo estaba a {Time.timeScale}: se pone a 1");
                Time.timeScale = 1f;
            }
            AudioListener.pause = false;
            Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false;
        }
        Debug.Log($"[Noche4] empieza · reintento {reintentosN4} · camioneta {CocheListo} · escopeta {TieneEscopeta}");
    }

    void QuitarSigilo()
    {
        // The test run's held crouch input is released only if the stealth warning had been
        // raised.
        if (Prueba.Activa && avisoSigilo) Prueba.Mantener("agachar", false);
        avisoSigilo = false; sospecha = 0f;
        if (hudSigilo) hudSigilo.gameObject.SetActive(false);
        if (Tareas.I) Tareas.I.QuitarYa("Llega a la camioneta sin que te oiga (C: agacharse)");
    }

    // Recorre el guion con una pila propia de coroutines anidadas para poder
    // capturar cualquier excepción y rebobinar la noche en vez de colgarla.
    IEnumerator Protegida(IEnumerator raiz)
    {
        // Nested IEnumerators are pushed here instead of being handed to Unity, so their MoveNext
        // runs inside this method's try. C# forbids yield return in a try block with a catch
        // clause, so each step is split into MoveNext inside the try and the yield after it.
        var pila = new Stack<IEnumerator>();
        pila.Push(raiz);
        while (pila.Count > 0)
        {
            IEnumerator cur = pila.Peek();
            bool siguiente; object yielded; Exception fallo;
            try { siguiente = cur.MoveNext(); yielded = siguiente ? cur.Current : null; fallo = null; }
            catch (Exception e) { siguiente = false; yielded = null; fallo = e; }
            if (fallo != null)
            {
                Debug.LogError($"[Noche4] EXCEPCIÓN en el guion (se rebobina la noche): {fallo}");
                pila.Clear();           // una excepción vuelve a toda la cadena: fuera las pendientes
                // Cuatro recuperaciones en dos minutos es que la noche ya no avanza:
                // al menú antes que volver a repetirla sin fin.
                if (Time.time - ultimaRecuperacionN4 > 120f) recuperacionesN4 = 0;
                ultimaRecuperacionN4 = Time.time;
                // Example: failures at 10 s, 60 s, 100 s and 115 s count 1 to 4, and the fourth
                // loads the menu. A failure more than 120 s after the previous one starts the
                // count again at 1.
                if (++recuperacionesN4 > 3)
                {
                    Debug.LogError("[Noche4] tres excepciones seguidas: vuelta al menú");
                    Time.timeScale = 1f; AudioListener.pause = false;
                    PantallaCarga.CargarEscena();
                    yield break;
                }
                // The recovery becomes the only entry on the cleared stack, so whatever it yields
                // is run under the same protection. One frame passes first.
                pila.Push(RecuperarN4());
                yield return null;
                continue;
            }
            // A finished enumerator is popped and its parent resumes in the same frame, without an
            // extra yield.
            if (!siguiente) { pila.Pop(); continue; }
            // Any other yielded value, such as a wait object or null, is passed up for Unity to
            // handle.
            if (yielded is IEnumerator deep) pila.Push(deep);
            else yield return yielded;
        }
    }
    IEnumerator RecuperarN4()
    {
        Jugador j = Jugador.I;
        // Cleanup runs in its own try so a second failure is only logged and the rewind still goes
        // ahead. The waits come after it because they cannot be yielded inside this try.
        try
        {
            LimpiarMuerte();
            LimpiarSustos();
            LimpiarSalidasN4();
            if (Narrador.I) { Narrador.I.Saltar(); Narrador.I.Barra("", "", -1f); }
            if (imitador) { imitador.transform.SetParent(null, true); imitador.SetActive(false); }
            if (policia) policia.SetActive(false);
            if (cochePolicia) cochePolicia.SetActive(false);
            if (camaraTripode && camaraTripode.enabled)
            {
                camaraTripode.enabled = false;
                Camera ca = j.camara.GetComponent<Camera>();
                if (ca) ca.enabled = true;
            }
            if (tension) { tension.Stop(); tension.volume = 0; }
            Musica.Tension(0f);
            if (Tareas.I) Tareas.I.Limpiar();
            if (j) { j.Bloqueado = true; j.SoloMirar = false; j.Foco = null; }
        }
        catch (Exception e) { Debug.LogWarning($"[Noche4] limpiando tras la excepción: {e.Message}"); }
        // The screen goes fully black at once and the titles are hidden before the EXTRA_SUSTO
        // wait.
        if (Fundido.I) { Fundido.I.negro.alpha = 1f; if (Fundido.I.titulo) Fundido.I.titulo.alpha = 0f; if (Fundido.I.subtitulo) Fundido.I.subtitulo.alpha = 0f; }
        yield return new WaitForSeconds(EXTRA_SUSTO);
        yield return Fundido.I.Titulo("Rebobinando...", "Rewinding...", "", "", 1.5f);
        if (j) { j.camara.localPosition = new Vector3(0f, j.alturaOjos, 0f); j.camara.localRotation = Quaternion.identity; }
        // reintentosN4 counts rewinds and appears in ReiniciarN4's start log.
        reintentosN4++;
        yield return Noche4();
    }

    // LucesAticoNoche: la rendija se pone junto a la trampilla, mirando hacia
    // arriba; la viga queda hacia el lado de la casa, más alta y a un costado.
    void LucesAticoNoche(bool on)
    {
        // Turning the lights off destroys both, so a later call with true builds them again.
        if (!on)
        {
            if (luzAticoRendija) Destroy(luzAticoRendija.gameObject);
            if (luzAticoViga) Destroy(luzAticoViga.gameObject);
            luzAticoRendija = luzAticoViga = null;
            return;
        }
        if (luzAticoRendija || SinDetalle) return;       // ya puestas / modo de informes
        Vector3 sit;
        // The lights are anchored on the "bajar" interactable, or else 0.9 m below puntoAtico.
        // With neither, no lights are made.
        if (objetos.TryGetValue("bajar", out Interactuable itb) && itb)
            sit = itb.transform.position;
        else if (puntoAtico) sit = puntoAtico.position - Vector3.up * 0.9f;
        else return;
        Vector3 cent = puntoAtico ? puntoAtico.position - sit : Vector3.forward;  // hacia casa
        cent.y = 0f;
        // With no puntoAtico, or when sit was derived from it, cent flattens to zero and falls
        // back to world forward.
        if (cent.sqrMagnitude < .01f) cent = Vector3.forward; else cent.Normalize();
        Vector3 lat = Vector3.Cross(Vector3.up, cent);
        luzAticoRendija = new GameObject("Luz_atico_rendija").AddComponent<Light>();
        luzAticoRendija.type = LightType.Spot;
        luzAticoRendija.transform.position = sit + Vector3.up * 0.06f;
        // The spot aims mostly upward, leaning back from cent by about 14 degrees (atan 0.25),
        // with cent as its up vector. The point light sits 2.4 m along cent, 1.5 m to the side and
        // 1.15 m up.
        luzAticoRendija.transform.rotation =
            Quaternion.LookRotation(Vector3.up - cent * 0.25f, cent);
        luzAticoRendija.spotAngle = 118f; luzAticoRendija.innerSpotAngle = 60f;
        luzAticoRendija.color = new Color(1f, 0.6f, 0.34f);
        luzAticoRendija.intensity = AticoRendija;
        luzAticoRendija.range = 3.6f;
        luzAticoRendija.shadows = LightShadows.None;
        luzAticoViga = new GameObject("Luz_atico_viga").AddComponent<Light>();
        luzAticoViga.type = LightType.Point;
        luzAticoViga.transform.position = sit + cent * 2.4f + lat * 1.5f + Vector3.up * 1.15f;
        luzAticoViga.color = new Color(0.5f, 0.6f, 0.85f);
        luzAticoViga.intensity = AticoViga;
        luzAticoViga.range = 4.2f;
        luzAticoViga.shadows = LightShadows.None;
        Debug.Log($"[Noche4] luces del ático: rendija {luzAticoRendija.transform.position:F1} · viga {luzAticoViga.transform.position:F1}");
    }

    void SeguirLucesAtico()
    {
        // Only the spot follows lucesEncendidas. The point light is removed only through the check
        // below.
        if (luzAticoRendija) luzAticoRendija.enabled = lucesEncendidas;
        // Si el foco del ático se ha apagado, se quitan también las luces dibujadas.
        if (luzAticoViga && luzAtico && !luzAtico.activeSelf) LucesAticoNoche(false);
    }

    // Baja el farol del porche por un factor, guardando lo que tenía para subirlo luego.
    void BajarFarolPorche(float factor)
    {
        // Restoring first means factors never compound. An intensity of 2 lowered by 0.3 gives
        // 0.6, and a later call with 0.5 gives 1, not 0.3.
        SubirFarolPorche();
        if (bombillas == null) return;
        foreach (Light luz in bombillas)
        {
            if (!luz || luz.name != "Luz_farol_porche") continue;
            Parpadeo par = luz.GetComponent<Parpadeo>();
            // Only lights named Luz_farol_porche are changed. Parpadeo's Base is scaled along with
            // the intensity, and -1 records a light without Parpadeo so no Base is restored for
            // it.
            farolesBajados.Add((luz, luz.intensity, par ? par.Base : -1f));
            if (par) par.Base *= factor;
            luz.intensity *= factor;
        }
    }

    void SubirFarolPorche()
    {
        // Destroyed lights are skipped. The list is cleared afterwards, so a second call does
        // nothing.
        foreach (var (luz, intensidad, baseP) in farolesBajados)
        {
            if (!luz) continue;
            Parpadeo par = luz.GetComponent<Parpadeo>();
            if (par && baseP >= 0f) par.Base = baseP;
            luz.intensity = intensidad;
        }
        farolesBajados.Clear();
    }

    // Camino del abuelo por el hueco: entra por el lado contrario al niño,
    // pasa por el centro del hueco y sale por el lado del niño hasta el final.
    List<Vector3> CaminoEscondite(Bounds hueco, Vector3 fin, float y, Vector3 jugador)
    {
        // t runs along the gap's shorter horizontal side, so the path crosses the gap, and it is
        // turned to point toward the player.
        Vector3 t = hueco.size.x < hueco.size.z ? Vector3.right : Vector3.forward;
        Vector3 punto = new Vector3(hueco.center.x, y, hueco.center.z);
        if (Vector3.Dot(t, jugador - punto) < 0f) t = -t;
        // The path starts 0.85 m on the far side from the player and passes the centre at height
        // y. CaminoDentro then continues from 0.55 m on the player's side to fin.
        Vector3 t2 = punto - t * 0.85f;
        Vector3 t3 = punto + t * 0.55f;
        var p = new List<Vector3> { t2, punto };
        var tramo = CaminoDentro(t3, fin, y);
        p.AddRange(tramo);
        Debug.Log($"[Escondite] camino del abuelo ({p.Count} puntos): {string.Join(" ", p.ConvertAll(v => $"({v.x:0.0},{v.z:0.0})"))}");
        return p;
    }
}
