/*
 * Builds held-item copies for the first-person hand and scripts two chores, chopping firewood and
 * taking out the trash, as coroutines on the partial Guion class. SostenerComo clones the mesh
 * renderers of scene objects into a pivot under the player camera. The shared enMano field holds
 * at most one such pivot, which Soltar destroys and DejarEn flies away and removes. CortarLena and
 * SacarBasura advance through yielded Tarea steps keyed by interaction ids, hiding and showing
 * scene renderers while the hand shows copies. Chopping locks the player, polls clicks each frame
 * and plays Hachazo for every hit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

public partial class Guion : MonoBehaviour {
    // =======================================================================
    //  LA MANO: copias de las mallas del útil, colgadas de la cámara.
    //  La escena queda intacta: la mano son copias suyas.
    // =======================================================================
    private void SostenerComo(int modo, float tam, Transform[] fuentes) {
        // Any previous hand item is destroyed first, so only one is held at a time; with no
        // sources, a dead first source or no player, the hand stays empty. Mode 1 lays up to four
        // sources out as separate pieces, each scaled so its longest mesh axis measures tam; any
        // other mode copies all sources as one group posed around the first source and shrinks it
        // to fit 0.34 units.
        Soltar();
        if (fuentes == null || fuentes.Length == 0 || !fuentes[0] || !Jugador.I) {
            return;
        }
        // Parented without keeping world pose, so the localPosition set at the end is measured in
        // camera space.
        GameObject pivote = new GameObject("En_mano_pivote");
        pivote.transform.SetParent(Jugador.I.camara, false);
        if (modo == 1) {
            // Four fixed slots in pivot space; sources past the fourth are ignored, and a source
            // with no usable mesh takes no slot because N only advances when a piece is kept.
            Vector3[] PIEZAS = new Vector3[] {
                new Vector3(-0.03f, 0f, 0f),
                new Vector3(0.04f, 0.012f, 0.13f),
                new Vector3(0.01f, 0.115f, 0.06f),
                new Vector3(-0.05f, 0.12f, -0.07f),
            };
            int N = 0;
            // Medidas PIEZA A PIEZA: cada pieza rota y se reescala en su sitio.
            foreach (Transform fuente in fuentes)
                if (fuente && N < PIEZAS.Length)
                {
                    // Includes inactive children, so hidden scene objects still give copies.
                    var todos = fuente.GetComponentsInChildren<MeshFilter>(true);
                    if (todos.Length == 0) continue;
                    var pieza = new GameObject("Pieza_" + N);
                    pieza.transform.SetParent(pivote.transform, false);
                    // total is seeded from the first copied mesh centre rather than from the
                    // default bounds, which would pull the world origin into the box.
                    Bounds total = default;
                    bool usada = false;
                    // corte starts as world right and is replaced by the first axis with a length
                    // above zero.
                    Vector3 corte = Vector3.right;
                    float largo = 0f; // el trozo más largo de la pieza, ya escalado
                    foreach (MeshFilter f in todos)
                    {
                        var r = f.GetComponent<MeshRenderer>();
                        if (r && f.sharedMesh)
                        {
                            // Each copy takes the world position, rotation and lossy scale of its
                            // original, so the piece is first assembled exactly as it looks in the
                            // scene and only then re-posed below.
                            var copia = new GameObject(f.name);
                            copia.transform.SetParent(pieza.transform, false);
                            copia.transform.SetPositionAndRotation(
                                f.transform.position, f.transform.rotation);
                            copia.transform.localScale = f.transform.lossyScale;
                            copia.AddComponent<MeshFilter>().sharedMesh = f.sharedMesh;
                            var rr = copia.AddComponent<MeshRenderer>();
                            rr.sharedMaterials = r.sharedMaterials;
                            rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            // El eje más largo del mesh dice el tramo a medir y su dirección.
                            Bounds ml = f.sharedMesh.bounds;
                            Vector3 e = f.transform.lossyScale;
                            // Scaled mesh size per local axis: a mesh 0.4 long on x with lossy
                            // scale 2 gives 0.8. The longest over all meshes of the piece wins,
                            // and that axis turned into world space becomes corte.
                            for (int i = 0; i < 3; i++)
                            {
                                float dimension = ml.size[i] * Mathf.Abs(e[i]);
                                if (dimension > largo)
                                {
                                    largo = dimension;
                                    Vector3 ej = Vector3.zero; ej[i] = 1f;
                                    corte = f.transform.TransformDirection(ej);
                                }
                            }
                            // Only mesh centres are encapsulated, not whole boxes, so total.center
                            // is the midpoint of the centres.
                            var b = new Bounds(f.transform.TransformPoint(ml.center), Vector3.zero);
                            if (!usada) { total = b; usada = true; }
                            else total.Encapsulate(b);
                        }
                    }
                    // A source whose filters all lack a renderer or a mesh leaves an empty piece,
                    // which is removed without using a slot.
                    if (!usada) { Destroy(pieza); continue; }
                    // The 0.05 floor caps growth of tiny meshes: with tam 0.5, a longest axis of 2
                    // gives 0.25, while one of 0.01 counts as 0.05 and gives 10.
                    float escala = tam / Mathf.Max(0.05f, largo);
                    Vector3 nariz = corte.normalized; // el tramo, con el signo que tenga
                    // Toda la rotación se desplaza junto con la posición, alrededor
                    // del centro de la pieza.
                    Quaternion alin = Quaternion.FromToRotation(
                        nariz.normalized, Vector3.right);
                    // Children are copied to an array before being changed; each world offset from
                    // the centre is rotated so the longest axis points along +x, scaled, and
                    // written back as the child's local pose, so the piece ends up centred on its
                    // own origin.
                    var bolsa = pieza.transform.Cast<Transform>().ToArray();
                    foreach (Transform b in bolsa)
                    {
                        Vector3 p = alin * (b.position - total.center) * escala;
                        Quaternion q = alin * b.rotation;
                        b.localScale = b.localScale * escala;
                        b.localPosition = p;
                        b.localRotation = q;
                    }
                    // Slot plus a per-index tilt: N 1 gets Euler(37, -6, 0) and N 2 gets Euler(74,
                    // 4, 3).
                    pieza.transform.localPosition = PIEZAS[N];
                    pieza.transform.localRotation = Quaternion.Euler(N * 37f,
                        N % 2 == 0 ? 4f : -6f, (N - 1) * 3f);
                    N++;
                }
            // With no piece kept the pivot is dropped, and enMano stays null from Soltar.
            if (N == 0) { Destroy(pivote); return; } // ninguna malla
            pivote.transform.localPosition = new Vector3(0.02f, -0.335f, 0.5f);
            pivote.transform.localRotation = Quaternion.Euler(4f, 6f, -3f);
            }
        else
        {
            // m carries the copies and takes the uniform fit scale, while the pivot keeps the hand
            // pose.
            GameObject m = new GameObject("En_mano");
            m.transform.SetParent(pivote.transform, false);
            Transform PIVOTE = fuentes[0]; // la referencia de la reposición
            // Mode 2 cancels the first source's full rotation, so the group appears in that
            // source's own frame; other modes cancel only its yaw and keep its tilt.
            Quaternion zapa = modo == 2 ? Quaternion.Inverse(PIVOTE.rotation)
                : Quaternion.Euler(0f, -PIVOTE.eulerAngles.y, 0f);
            foreach (Transform fuente in fuentes)
                if (fuente)
                    foreach (MeshFilter filtro in fuente.GetComponentsInChildren<MeshFilter>(true))
                    {
                        var render = filtro.GetComponent<MeshRenderer>();
                        if (!render || !filtro.sharedMesh)
                        {
                            continue;
                        }
                        var copia = new GameObject(filtro.name);
                        copia.transform.SetParent(m.transform, false);
                        // Offsets are taken from the first source's position, so its pivot is the
                        // group origin until the recentring below.
                        copia.transform.localPosition
                            = zapa * (filtro.transform.position - PIVOTE.position);
                        copia.transform.localRotation
                            = zapa * filtro.transform.rotation;
                        copia.transform.localScale = filtro.transform.lossyScale;
                        copia.AddComponent<MeshFilter>().sharedMesh = filtro.sharedMesh;
                        var renderizador = copia.AddComponent<MeshRenderer>();
                        renderizador.sharedMaterials = render.sharedMaterials;
                        renderizador.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
            // Only active renderers are counted; if no source had a usable mesh, nothing is held.
            var piezas = m.GetComponentsInChildren<Renderer>();
            if (piezas.Length == 0)
            {
                Destroy(pivote); return;
            }
            // Medida de las ESQUINAS de cada mesh: el agarre va al punto medio de la caja.
            Vector3 min = Vector3.one * 1e9f, max = Vector3.one * -1e9f;
            // For each copy, the eight corners of its mesh bounds are scaled, rotated and offset
            // into m's space, and the min and max over all corners give the group box; the 1e9
            // seeds are replaced by the first corner.
            foreach (Renderer r in piezas)
            {
                Bounds b = r.GetComponent<MeshFilter>().sharedMesh.bounds;
                // Bits 0, 1 and 2 of k choose the sign on x, y and z, so k 0 is the all-minus
                // corner and k 7 the all-plus corner.
                for (int k = 0; k < 8; k++)
                {
                    Vector3 esquina = b.center + Vector3.Scale(b.extents,
                        new Vector3((k & 1) == 0 ? -1 : 1,
                            (k & 2) == 0 ? -1 : 1, (k & 4) == 0 ? -1 : 1));
                    Vector3 p = r.transform.localPosition
                        + r.transform.localRotation * Vector3.Scale(esquina, r.transform.localScale);
                    min = Vector3.Min(min, p); max = Vector3.Max(max, p);
                }
            }
            Vector3 centro = (min + max) * 0.5f, medida = max - min;
            float m3 = Mathf.Max(0.01f, Mathf.Max(
                medida.x, Mathf.Max(medida.y, medida.z)));
            // Fit to 0.34 on the largest side without enlarging: a 0.68 box gives 0.5, a 0.2 box
            // keeps 1. The 0.01 floor avoids dividing by zero for a flat box.
            float esc = Mathf.Min(1f, 0.34f / m3); // nunca más grande que el original
            var bolsa = m.transform.Cast<Transform>().ToArray();
            foreach (Transform b in bolsa)
            {
                // Shifting the children instead of m puts the box centre on m's origin, so the
                // scale applied next shrinks the group about its middle.
                b.localPosition -= centro;
            }
            m.transform.localScale = Vector3.one * esc;
            float alto = medida.y * esc;
            // Taller items sit slightly higher, capped at 0.05: a held height of 0.1 raises the
            // pivot by 0.02 to -0.28.
            pivote.transform.localPosition = new Vector3(0.27f, -0.3f + Mathf.Min(0.05f, alto * 0.2f), 0.55f);
            pivote.transform.localRotation = Quaternion.Euler(6f, -14f, 0f);
        }
        pivote.AddComponent<Mecer>(); // el útil remando con el brazo que lo lleva
        // Every object under the pivot, the pivot itself included, goes to layer 2, the only layer
        // the light below is set to affect.
        foreach (Transform t in pivote.GetComponentsInChildren<Transform>(true))
            t.gameObject.layer = 2; // Ignore Raycast
        GameObject otra = new GameObject("Luz_en_mano");
        // The light is placed in camera space first and then reparented keeping its world pose, so
        // its offset ignores the pivot pose set above yet it follows the pivot afterwards.
        otra.transform.SetParent(pivote.transform.parent, false);
        otra.transform.localPosition = new Vector3(0.05f, 0.05f, 0.25f);
        otra.transform.SetParent(pivote.transform, true); // con el meneo que sea suyo
        Light LN = otra.AddComponent<Light>();
        LN.type = LightType.Point;
        LN.range = 1.2f;
        LN.intensity = 0.05f;
        LN.color = new Color(1f, 0.94f, 0.84f);
        LN.shadows = LightShadows.None;
        LN.cullingMask = 1 << 2; // solo la capa de la mano
        otra.AddComponent<LuzEnMano>();
        // Stored last, so the field only ever refers to a fully built pivot.
        enMano = pivote;
    }

    // Lleva lo que hay en mano hasta el destino, con un pequeño arco, y lo retira.
    private IEnumerator DejarEn(Vector3 destino, float seg = 0.45f)
    {
        // With nothing in hand the coroutine ends at once.
        if (!enMano)
        {
            yield break;
        }
        // The field is cleared before the flight, so a later Soltar or SostenerComo does not
        // destroy this object; from here the coroutine owns it.
        var m = enMano; enMano = null;
        var meceo = m.GetComponent<Mecer>();
        if (meceo)
        {
            // Removing Mecer leaves this loop as the only thing moving the object.
            Destroy(meceo);
        }
        // Detached keeping its world pose, so camera movement no longer carries it.
        m.transform.SetParent(null, true);
        Vector3 p0 = m.transform.position, s0 = m.transform.localScale;
        for (float t = 0; t < 1f; t += Time.deltaTime / seg)
        {
            // Smoothed progress drives the position from start to destino, an arc peaking 0.06
            // above the straight line at k 0.5, and a scale growing to 1.35 times the start.
            float k = Mathf.SmoothStep(0f, 1f, t);
            if (!m) yield break; // destruido en la espera
            m.transform.position = Vector3.Lerp(p0, destino, k)
                + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.06f;
            m.transform.localScale = s0 * Mathf.Lerp(1f, 1.35f, k);
            yield return null;
        }
        // The loop can end before k reaches 1, so the object is removed instead of being snapped
        // to destino.
        if (m) Destroy(m);
    }

    private void Soltar()
    {
        // Works when nothing is held; the field is nulled in every case.
        if (enMano)
        {
            Destroy(enMano);
        }
        enMano = null;
    }

    // El hacha en la mano: una COPIA de sus mallas, colgada de la cámara.
    private GameObject HachaMano(Transform hacha)
    {
        // Each copy's pose is taken relative to the axe root and turned by its inverse rotation,
        // so the copies rebuild the axe in its own frame whatever way it lies on the stump.
        var m = new GameObject("Hacha_mano");
        Quaternion inverso = Quaternion.Inverse(hacha.rotation);
        foreach (MeshFilter f in hacha.GetComponentsInChildren<MeshFilter>(true))
        {
            var r = f.GetComponent<MeshRenderer>();
            if (r && f.sharedMesh)
            {
                var c = new GameObject(f.name);
                c.transform.SetParent(m.transform, false);
                c.transform.localPosition
                    = inverso * (f.transform.position - hacha.position);
                c.transform.localRotation = inverso * f.transform.rotation;
                c.transform.localScale = f.transform.lossyScale; // escala FINAL del mesh
                c.AddComponent<MeshFilter>().sharedMesh = f.sharedMesh;
                var rr = c.AddComponent<MeshRenderer>();
                rr.sharedMaterials = r.sharedMaterials;
                rr.shadowCastingMode
                    = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
        // Parented without keeping world pose, so the axe frame becomes camera space and the
        // caller sets HACHA_POS and HACHA_ROT; Jugador.I is used here without a check.
        m.transform.SetParent(Jugador.I.camara, false);
        return m;
    }

    private IEnumerator Hachazo(GameObject mano)
    {
        // A null hand ends at once, so without an axe copy clicks still count as hits, with no
        // swing shown.
        if (!mano)
            yield break;
        // Three phases on the x angle relative to HACHA_ROT: wind-up from 0 to -25 in 0.12 s,
        // strike from -25 to 85 in 0.09 s, then after a 0.08 s pause a return from 85 to 0 in 0.25
        // s.
        for (float t = 0; t < 1f; t += Time.deltaTime / 0.12f)
        {
            mano.transform.localRotation = Quaternion.Euler(HACHA_ROT
                + new Vector3(-25f * t, 0f, 0f));
            yield return null;
        }
        for (float t = 0; t < 1f; t += Time.deltaTime / 0.09f)
        {
            mano.transform.localRotation = Quaternion.Euler(HACHA_ROT
                + new Vector3(-25f + 110f * t, 0f, 0f));
            yield return null;
        }
        yield return new WaitForSeconds(0.08f); // compás
        for (float t = 0; t < 1f; t += Time.deltaTime / 0.25f)
        {
            mano.transform.localRotation = Quaternion.Euler(HACHA_ROT
                + new Vector3(85f * (1f - t), 0f, 0f));
            yield return null;
        }
        // The loops can stop before t reaches 1, so the rest pose is set exactly at the end.
        mano.transform.localRotation = Quaternion.Euler(HACHA_ROT);
    }

    // =======================================================================
    //  CORTAR Y RECOGER LA LEÑA: coger el hacha del tocón, tres troncos
    //  (tres golpes por tronco), recoger la leña y dejarla en la cesta.
    // =======================================================================
    private IEnumerator CortarLena()
    {
        // Logs Tronco_cortar_0 to Tronco_cortar_2 are looked up by name and any not found are
        // skipped; the chore needs the stump and at least one log.
        Transform tc = Buscar("Tocon_hacha"), hacha = Buscar("Hacha_tocon");
        var troncos = new List<Transform>();
        for (int i = 0; i < 3; i++)
        {
            Transform t = Buscar("Tronco_cortar_" + i);
            if (t)
            {
                troncos.Add(t);
            }
        }
        if (!tc || troncos.Count == 0) { yield break; }
        Jugador jl = Jugador.I;
        D("Necesito más leña antes de encerrarme.",
          "I need more firewood before I lock up.", 0f);
        Bounds stump = new Bounds(tc.position, Vector3.zero);
        bool first = false;
        // The stump box comes from its renderers, leaving out the axe's when the axe is a child of
        // the stump, so logs rest on the stump top and not on the axe.
        foreach (Renderer r in tc.GetComponentsInChildren<Renderer>())
        {
            if (hacha && r.transform.IsChildOf(hacha))
            {
                continue;
            }
            if (!first) { stump = r.bounds; first = true; }
            else { stump.Encapsulate(r.bounds); }
        }
        if (!first)
        {
            // With no stump renderers, Caja supplies the box instead of the zero-size one at its
            // position.
            stump = Caja(tc.gameObject);
        }
        // El hacha se COGE del tocón antes de empezar.
        var zonaH = ZonaViva("Tocon_cortar", stump.center,
            stump.size + new Vector3(1.4f, 0.8f, 1.4f),
            null, "coger_hacha", "Coger el hacha", "Take the axe");
        yield return Tarea(
            "Coge el hacha del tocón (junto al porche)",
            "Take the axe from the stump (by the porch)",
            "coger_hacha");
        Destroy(zonaH.gameObject);
        GameObject mano = null;
        if (hacha)
        {
            mano = HachaMano(hacha); // útil cogido: en mano; la escena se queda
            mano.transform.localPosition = HACHA_POS;
            mano.transform.localRotation = Quaternion.Euler(HACHA_ROT);
            // The scene axe is hidden, not moved; its renderers are enabled again after the last
            // log.
            foreach (Renderer r in hacha.GetComponentsInChildren<Renderer>())
            {
                r.enabled = false;
            }
        }
        Sonar("coger_lena", 0.4f);
        var partidos = new List<GameObject>();
        string tarea = "Corta 3 troncos en el tocón (clic: hachazo)";
        string tareaEn = "Chop 3 logs on the stump (click: swing)";
        Tareas.I.Nueva(tarea,
            tareaEn);
        // The player stays locked for the whole chop, except during the scare after the second
        // log.
        jl.Bloqueado = true;
        int listos = 0, golpes;
        while (listos < troncos.Count)
        {
            Transform tr = troncos[listos];
            Quaternion original = tr.rotation;
            // After a random yaw, three lay orientations are tried and the one with the tallest
            // box is kept, so a log lying on its side is stood on end.
            Quaternion yaw = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            Quaternion mejor = original;
            float mejorH = -1f;
            // De pie: la orientación más alta de las tres.
            foreach (Quaternion echado in new[] { Quaternion.identity,
                Quaternion.Euler(90f, 0f, 0f), Quaternion.Euler(0f, 0f, 90f) })
            {
                tr.rotation = yaw * echado * original;
                Bounds b = Caja(tr.gameObject);
                if (b.size.y > mejorH) { mejorH = b.size.y; mejor = tr.rotation; }
            }
            tr.rotation = mejor;
            // The log is shifted so its box centre is over the stump centre and its bottom is
            // 0.002 above the stump top.
            Bounds bs = Caja(tr.gameObject);
            // Centrado sobre el tocón y apoyado en su cara de arriba.
            tr.position += new Vector3(
                stump.center.x - bs.center.x,
                stump.max.y - bs.min.y + 0.002f,
                stump.center.z - bs.center.z);
            jl.MirarHacia(new Vector3(stump.center.x, stump.max.y + 0.15f, stump.center.z));
            Narrador.I.Barra("Tronco " + (listos + 1) + " de " + troncos.Count, "Log " + (listos + 1) + " of " + troncos.Count, 0f);
            // The two frames waited below mean a press already registered in the frame the log was
            // placed is not read as the first swing.
            int golpesLena = 0;
            // Dos fotogramas antes de medir el hachazo.
            yield return null;
            yield return null;
            // Three hits per log; the whole Hachazo animation plays before a hit is counted, and
            // no input is read while it runs.
            while (golpesLena < 3)
            {
                var mouse = Mouse.current;
                if (!Menu.Pausado && ((mouse != null
                    && mouse.leftButton.wasPressedThisFrame)
                    || Teclas.Pulsa(Teclas.A.Usar)
                    || Prueba.P("clic")))
                {
                    yield return Hachazo(mano);
                    // El bombo del golpe: gana peso en el último.
                    golpes = golpesLena; golpesLena = golpes + 1;
                    if (efectos)
                        efectos.pitch = Random.Range(0.9f, 1.1f);
                    Sonar("hachazo", golpes == 2 ? 1f : 0.75f);
                    if (efectos)
                        efectos.pitch = 1f;
                    // The bar fills to 1/3, 2/3 and 1.
                    Narrador.I.Barra("Tronco " + (listos + 1) + " de " + troncos.Count, "Log " + (listos + 1) + " of " + troncos.Count, golpesLena / 3f);
                }
                yield return null;
            }
            Bounds log = Caja(tr.gameObject);
            Vector3 eje = Vector3.up;
            // izq is the horizontal direction at right angles to the line from the stump to the
            // player, so the halves fall to the player's left and right.
            Vector3 izq = jl.transform.position - stump.center;
            izq = Vector3.Cross(eje, izq.normalized);
            // Las dos mitades, una a cada lado del tocón.
            for (int s = -1; s <= 1; s += 2)
            {
                var p = Object.Instantiate(tr.gameObject, tr.parent);
                p.name = "Lena_partida";
                // Each half is a 0.72-scale clone of the log, tipped 90 degrees outward about a
                // horizontal axis and yawed up to 20 degrees either way.
                p.transform.localScale = tr.localScale * 0.72f;
                Vector3 de = Vector3.Cross(Vector3.up, izq * s);
                p.transform.rotation = Quaternion.AngleAxis(90f, de)
                    * Quaternion.AngleAxis(Random.Range(-20f, 20f), Vector3.up)
                    * tr.rotation;
                // Al pie del tocón, apoyado sobre el suelo.
                Vector3 a = stump.center + izq * s * (stump.extents.x + 0.35f) + Vector3.up * 0.5f;
                // The landing spot is stump.extents.x plus 0.35 to the side and 0.5 up; a 3 m
                // downward ray over all layers, ignoring triggers, moves it to the ground when it
                // hits.
                if (Physics.Raycast(a, Vector3.down, out RaycastHit pie, 3f, ~0, QueryTriggerInteraction.Ignore)) a = pie.point;
                p.transform.position = a;
                Bounds pb = Caja(p);
                // The half is then raised or lowered so its box bottom sits exactly at that
                // height.
                p.transform.position += Vector3.up * (a.y - pb.min.y);
                partidos.Add(p);
            }
            // The log is only deactivated; its halves stay until the firewood is picked up.
            tr.gameObject.SetActive(false);
            Narrador.I.Barra("", "", -1f);
            // Only after the second log (listos 1): a crack plays 22 m behind the player, the lock
            // turns look-only for 3.2 s plus the spoken line and 0.8 s, then the saved body and
            // camera rotations are put back so the view returns to the stump.
            if (listos == 1)
            {
                // El susto: un crujido a la espalda y la vista libre un momento.
                yield return new WaitForSeconds(EXTRA_SUSTO);
                SonarEn("crujido_2",
                    jl.transform.position - jl.transform.forward * 22f + Vector3.up, 1f);
                Quaternion qrot = jl.transform.rotation;
                Quaternion qcam = jl.camara.localRotation;
                jl.Bloqueado = false;
                jl.SoloMirar = true; // vista libre hacia donde sonó
                yield return new WaitForSeconds(0.7f);
                yield return new WaitForSeconds(2.5f);
                D("Un ciervo. Será un ciervo.",
                  "A deer. Must be a deer.", 0f);
                yield return Callar();
                yield return new WaitForSeconds(0.8f);
                jl.SoloMirar = false;
                jl.Bloqueado = true;
                jl.transform.rotation = qrot;
                jl.camara.localRotation = qcam;
            }
            listos++;
        }
        Tareas.I.Hecha(tarea);
        jl.Bloqueado = false;
        if (mano)
            Destroy(mano);
        // El hacha vuelve a verse en su sitio.
        if (hacha)
        {
            foreach (Renderer r in hacha.GetComponentsInChildren<Renderer>())
            {
                r.enabled = true;
            }
        }
        // The pick-up zone adds 2.2 on x and z, wider than the axe zone, to take in the halves on
        // both sides.
        var zonaR = ZonaViva("Lena_recoger", stump.center,
            stump.size + new Vector3(2.2f, 1f, 2.2f),
            null, "recoger_lena", "Recoger la leña", "Pick up the firewood");
        yield return Tarea(
            "Recoge la leña cortada",
            "Pick up the chopped firewood",
            "recoger_lena");
        Destroy(zonaR.gameObject);
        Sonar("coger_lena", 0.9f);
        // La brazada la carga la mano hasta la cesta.
        Transform[] piezas = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Where(x => x.name == "Tronco_lena").Take(3).ToArray();
        // Up to three Tronco_lena objects serve as sources for the armful; inactive ones are
        // included because the basket pile is only switched on after the drop below.
        if (piezas.Length > 0)
            SostenerBrazada(0.5f, piezas);
        // The halves beside the stump go once the armful is taken.
        foreach (GameObject p in partidos)
        {
            Destroy(p);
        }
        // The same lena interaction is relabelled for dropping, and after the drop back to taking.
        Accion("lena", "Dejar la leña", "Put the firewood down");
        yield return Tarea(
            "Deja la leña en la cesta, junto a la chimenea",
            "Put the firewood in the basket by the fireplace",
            "lena");
        Soltar();
        Sonar("coger_lena", 0.7f);
        // La pila de la cesta aparece al dejar la leña.
        foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Every Tronco_lena in the scene is activated, not only the three used for the armful.
            if (t.name != "Tronco_lena")
                continue;
            t.gameObject.SetActive(true);
        }
        Accion("lena", "Coger leña", "Take firewood");
    }

    // Coger la bolsa en la cocina, tirarla al cubo de fuera y enseñar la camisa.
    private IEnumerator SacarBasura()
    {
        // Ends at once unless both the bag and the outdoor can are registered in objetos and the
        // bag object still exists.
        if (!objetos.TryGetValue("bolsa_basura", out Interactuable bolsa)
            || !bolsa
            || !objetos.ContainsKey("basura_cubo"))
        {
            yield break;
        }
        D("La basura... Antes de que anochezca.",
          "The trash... Before it gets dark.", 0f);
        yield return Tarea(
            "Coge la bolsa de basura (cocina)",
            "Grab the trash bag (kitchen)",
            "bolsa_basura");
        // En la mano; la de la escena se oculta.
        Sostener(0.4f, new[] { bolsa.transform });
        // The scene bag's renderers are hidden and not shown again in this coroutine, so the bag
        // seems to be carried and then thrown away.
        foreach (Renderer r in bolsa.GetComponentsInChildren<Renderer>())
            r.enabled = false;
        Sonar("papel", 0.5f);
        yield return Tarea(
            "Tírala al cubo de fuera (junto a la puerta de atrás)",
            "Throw it in the trash can outside (by the back door)",
            "basura_cubo");
        // The hand copy is destroyed at the can, before the shirt is shown.
        Soltar();
        Sonar("cubo_basura", 0.9f);
        EnsenarCamisa();
        yield return new WaitForSeconds(0.8f);
        D("La camisa del abuelo... La de las fotos.",
          "Grandpa's shirt... The one from the photos.", 0f);
        yield return Callar();
    }
}
