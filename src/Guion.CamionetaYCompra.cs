/*
 * Coroutines and helpers that script the scenes around the truck and the groceries. Getting in and
 * out of the truck happens under a fade, and the seated steps wait for the use key, or for a timer
 * when `Prueba.Activa` is set. The groceries bag depends on shared fields and a fixed call order.
 * `CompraALaCamioneta` creates `bolsaCompra` and sets `compraPendiente`, `SacarCompra` needs both,
 * and `GuardarCompra` clears the flag and lays the kitchen products out through `ColocarCompras`.
 * `CajaVista` supplies the renderer bounds that the placing, scaling and camera helpers measure
 * with.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Returns at once if there is no truck or it is already `Conduciendo`, so calling it twice
    /// seats the player only once. Otherwise it fades out, sets `sinMotor` before `Subir`, marks
    /// the player seated with the cab light on, then fades back in.
    /// </summary>
    private IEnumerator SentarseEnCamioneta()
    {
        Jugador j = Jugador.I;
        if (!coche || coche.Conduciendo) yield break;
        yield return Fundido.I.A(1, 0.25f);
        Sonar("puertas_coche", EXTRA_SUSTO);
        coche.sinMotor = true;
        coche.Subir(j);
        Interaccion.Sentado = true;
        LuzCabina(true);
        yield return new WaitForSeconds(0.5f);
        yield return Fundido.I.A(0, 0.35f);
    }

    /// <summary>
    /// Undoes `SentarseEnCamioneta` under the same fade and returns at once if the truck is not
    /// being driven.
    /// </summary>
    private IEnumerator BajarDeCamioneta()
    {
        if (!coche || !coche.Conduciendo) yield break;
        yield return Fundido.I.A(1, 0.25f);
        Interaccion.Sentado = false;
        LuzCabina(false);
        // The `AlBajar` handler is detached during `Salir` and put back afterwards, so this
        // scripted exit does not run it but later exits still do.
        var alBajar = coche.AlBajar;
        coche.AlBajar = null;
        coche.Salir();
        coche.AlBajar = alBajar;
        coche.sinMotor = false;
        // `puedeSubir` is left false after this exit; nothing here sets it back.
        coche.puedeSubir = false;
        Sonar("puertas_coche", EXTRA_SUSTO);
        yield return new WaitForSeconds(0.5f);
        yield return Fundido.I.A(0, 0.35f);
    }

    // Un paso sentado que se da pulsando E (o se hace solo en las comprobaciones).
    private IEnumerator PulsarSentado(string es, string en)
    {
        // The task is registered first and marked done only when the loop below breaks, so it
        // stays open while the player is seated.
        Tareas.I.Nueva(es, en);
        float t0 = Time.time;
        while (true)
        {
            _ = Keyboard.current;
            // The loop ends on the use key, on a forced "E" from the test, or in test mode after
            // 1.5 s. For example, with `t0` = 10, the first frame past time 11.5 breaks.
            if (Teclas.Pulsa(Teclas.A.Usar) || Prueba.P("E") || (Prueba.Activa && Time.time - t0 > 1.5f)) break;
            yield return null;
        }
        Tareas.I.Hecha(es);
    }

    // Mirar el objeto y usarlo sentado: en juego lo mira el jugador a mano; en la prueba se mira y se usa
    // solo.
    private IEnumerator TareaSentado(string es, string en, string id)
    {
        // `UsarTras` is started without being yielded, so it runs alongside `Tarea` and, 1.5 s
        // later, uses the object that `Tarea` is waiting on.
        if (Prueba.Activa) StartCoroutine(UsarTras(id, 1.5f));
        yield return Tarea(es, en, id);
    }

    // El auto-clic de la prueba: mira el objeto y lo usa.
    private IEnumerator UsarTras(string id, float seg)
    {
        yield return new WaitForSeconds(seg);
        // Nothing happens if the object is missing or not `activo` by then, and the task then
        // waits for the player.
        Interactuable o = Obj(id);
        if (o && o.activo)
        {
            // The camera is only aimed when the truck has a seat and a player exists.
            if (coche && coche.asiento && Jugador.I)
                Jugador.I.camara.LookAt(o.transform.position);
            Prueba.Aviso = "sentado_" + id;     // la foto capta el ojo mirando el objeto
            o.Usar();
        }
    }

    /// <summary>
    /// Both key turns are scripted to fail: each waits for the use key, plays the failed-start
    /// sound and pauses, and then the player is taken out of the truck.
    /// </summary>
    private IEnumerator ArrancarSentado()
    {
        Accion("camioneta", "Subir a la camioneta", "Get in the truck");
        yield return Tarea("Súbete a la camioneta y arráncala", "Get in the truck and start it", "camioneta");
        yield return SentarseEnCamioneta();
        // El depósito está vacío: no arranca.
        yield return PulsarSentado("Gira la llave (" + Teclas.N(Teclas.A.Usar) + ")",
                                   "Turn the key (" + Teclas.N(Teclas.A.Usar) + ")");
        Sonar("motor_no_arranca", 1f);
        yield return new WaitForSeconds(2.2f);
        D("Venga... venga...", "Come on... come on...");
        yield return PulsarSentado("Gira la llave otra vez (" + Teclas.N(Teclas.A.Usar) + ")",
                                   "Turn the key again (" + Teclas.N(Teclas.A.Usar) + ")");
        Sonar("motor_no_arranca", 1f);
        yield return new WaitForSeconds(2f);
        yield return Callar();
        yield return BajarDeCamioneta();
    }

    private IEnumerator GuanteraSentado()
    {
        Accion("camioneta", "Subir a la camioneta", "Get in the truck");
        yield return Tarea("Súbete a la camioneta", "Get in the truck", "camioneta");
        yield return SentarseEnCamioneta();
        if (tapaGuantera)
        {
            // The glovebox zone sits at `guanteraLocal` in truck space under the lid's parent and
            // is turned to the truck's heading so its box lines up with the dashboard.
            Interactuable z = ZonaViva("Guantera_tapa_zona", coche.transform.TransformPoint(guanteraLocal),
                new Vector3(0.5f, 0.3f, 0.2f), tapaGuantera.parent, "guantera_tapa",
                "Abrir la guantera", "Open the glovebox");
            z.transform.rotation = coche.transform.rotation;
            yield return TareaSentado("Abre la guantera (a tu derecha, en el salpicadero)",
                                      "Open the glovebox (to your right, on the dashboard)", "guantera_tapa");
            // The zone is destroyed once used, before the lid opens.
            Destroy(z.gameObject);
            yield return AbrirTapaGuantera();
            if (Prueba.Activa)
                for (int i = 0; i < 30; i++) { Jugador.I.camara.LookAt(coche.transform.TransformPoint(guanteraLocal)); if (i == 12) Prueba.Aviso = "guantera_abierta"; yield return null; }
        }
        Accion("guantera", "Coger la nota", "Take the note");
        yield return TareaSentado("Coge lo que hay dentro", "Take what's inside", "guantera");
        if (notaGuanteraVis) notaGuanteraVis.SetActive(false);
        while (LectorNotas.Abierto) yield return null;
        yield return Callar();
        yield return BajarDeCamioneta();
    }

    // Caja que abarca todos los renderers del objeto, también los inactivos.
    private static Bounds CajaVista(GameObject g)
    {
        // Includes inactive renderers. `rs[0]` requires at least one renderer, which
        // `EscalasReales` checks before calling. Renderers on inactive objects give an empty box,
        // which is why `ColocarCompras` activates objects first.
        var rs = g.GetComponentsInChildren<Renderer>(true);
        Bounds b = rs[0].bounds;
        foreach (var r in rs) b.Encapsulate(r.bounds);
        return b;
    }

    // ── Remate: la compra de la estación en el asiento del copiloto ────────────────────────
    // Una bolsa de papel de tienda con el pan y una lata asomando por la boca.
    private GameObject BolsaDePapel()
    {
        var root = new GameObject("Bolsa_compra");
        Material mP = MatColor("Bolsa_papel", new Color(0.60f, 0.45f, 0.28f), 0.05f);
        Material mB = MatColor("Bolsa_papel_borde", new Color(0.50f, 0.37f, 0.22f), 0.05f);
        Material mPan = MatColor("Bolsa_pan", new Color(0.72f, 0.50f, 0.24f), 0.1f);
        Material mLata = MatColor("Bolsa_lata", new Color(0.55f, 0.10f, 0.08f), 0.4f);
        // `Cuerpo` is centred at 0.15 with height 0.30, so its bottom sits on the root's origin.
        // `Boca` at 0.305 caps the top edge, and the bread and can rise above it.
        PiezaLocal(root.transform, "Cuerpo", new Vector3(0, 0.15f, 0), new Vector3(0.25f, 0.30f, 0.16f), mP, 0.012f);
        PiezaLocal(root.transform, "Boca", new Vector3(0, 0.305f, 0), new Vector3(0.255f, 0.025f, 0.165f), mB, 0.004f);
        PiezaLocal(root.transform, "Pan_asoma", new Vector3(-0.05f, 0.33f, 0.01f), new Vector3(0.10f, 0.09f, 0.09f), mPan, 0.030f);
        PiezaLocal(root.transform, "Lata_asoma", new Vector3(0.06f, 0.315f, -0.01f), new Vector3(0.075f, 0.050f, 0.075f), mLata, 0.02f);
        // Any colliders on the pieces are removed, so the bag blocks nothing in the cab.
        foreach (Collider col in root.GetComponentsInChildren<Collider>()) Destroy(col);
        return root;
    }

    private void CompraALaCamioneta()
    {
        // An existing `bolsaCompra` stops a second bag from being built.
        if (!coche || bolsaCompra) return;
        Renderer asiento = null, columna = null;   // el asiento y la columna del volante
        // Searches inactive renderers too; if several share a name, the last one found wins.
        foreach (Renderer r in coche.GetComponentsInChildren<Renderer>(true))
        {
            if (r.name == "Asiento") asiento = r; else if (r.name == "Columna") columna = r;
        }
        // Without a seat no bag is made and `compraPendiente` stays false, so `SacarCompra` and
        // `GuardarCompra` both return at once.
        if (!asiento) { Debug.LogWarning("[Compra] la camioneta no tiene «Asiento»: la compra aparece en la cocina como antes"); return; }
        bolsaCompra = BolsaDePapel();
        Transform T = coche.transform;
        Bounds cb = asiento.bounds;
        Vector3 lc = T.InverseTransformPoint(cb.center);
        // The side is the opposite of the steering column, in truck space. For example, a column
        // at local x -0.4 from the seat gives sign -1, so `ladoX` = +1. Without a column it
        // defaults to +1.
        float ladoX = columna ? -Mathf.Sign(T.InverseTransformPoint(columna.bounds.center).x - lc.x) : 1f; // hacia el lado contrario al volante
        bolsaCompra.transform.SetParent(T, false);
        // The bag goes 0.42 m sideways from the seat centre, 5 mm above the seat's top converted
        // to truck space, and 2 cm forward.
        bolsaCompra.transform.localPosition = new Vector3(
            lc.x + ladoX * 0.42f,
            T.InverseTransformPoint(new Vector3(cb.center.x, cb.max.y, cb.center.z)).y + 0.005f,
            lc.z + 0.02f);
        bolsaCompra.transform.localRotation = Quaternion.Euler(0, 12, 0);
        var cab = GameObject.Find("Cabana");
        // The kitchen's `Compra_` items are hidden so the groceries exist only in the truck until
        // `GuardarCompra` shows them again.
        if (cab) foreach (Transform t in cab.transform) if (t.name.StartsWith("Compra_")) t.gameObject.SetActive(false);
        compraPendiente = true;
        Debug.Log("[Compra] bolsa de papel en el asiento del copiloto");
    }

    private IEnumerator SacarCompra()
    {
        // Requires the state left by `CompraALaCamioneta`.
        if (!compraPendiente || !bolsaCompra) yield break;
        // The pickup zone is centred 0.35 m above the bag, 2.9 × 1.3 × 1.1 m in size, and rotated
        // to the truck, so it reaches past the cab on either side.
        ZonaViva("Bolsa_compra_zona", bolsaCompra.transform.position + Vector3.up * 0.35f,
                 new Vector3(2.9f, 1.3f, 1.1f), coche.transform, "bolsa_compra",
                 "Coger la compra", "Grab the groceries")
            .transform.rotation = coche.transform.rotation;
        if (Prueba.Activa && Jugador.I)
        {
            var j = Jugador.I;
            var cc = j.GetComponent<CharacterController>();
            if (cc) cc.enabled = false;
            // `-Sign(x) * -1.75` equals `Sign(x) * 1.75`, which puts the test player 1.75 m out on
            // the bag's side at the bag's depth. A bag at local x +0.42 gives x = +1.75.
            j.transform.position = coche.transform.TransformPoint(new Vector3(
                -Mathf.Sign(coche.transform.InverseTransformPoint(bolsaCompra.transform.position).x) * -1.75f,
                0, coche.transform.InverseTransformPoint(bolsaCompra.transform.position).z));
            // The controller is disabled for the teleport and transforms are synced before it is
            // enabled again, so it starts from the new position.
            Physics.SyncTransforms();
            if (cc) cc.enabled = true;
            yield return FotoPrueba("bolsa_en_el_asiento", bolsaCompra.transform.position + Vector3.up * 0.2f);
        }
        D("La compra sigue en la camioneta.", "The groceries are still in the truck.");
        yield return Tarea("Saca la compra de la camioneta", "Get the groceries out of the truck", "bolsa_compra");
        Sonar("coger_lena", 0.35f);
        // `Sostener` receives the bag's transform before the bag is hidden.
        Sostener(0.3f, bolsaCompra.transform);
        bolsaCompra.SetActive(false);
        yield return FotoPrueba("bolsa_en_mano");
    }

    private IEnumerator GuardarCompra()
    {
        if (!compraPendiente) yield break;
        var mesa = Buscar("Mesa_cocina");
        // Without a `Mesa_cocina`, a fixed box stands in for the table.
        Bounds mb = mesa ? CajaVista(mesa.gameObject) : new Bounds(new Vector3(-9, 0.40f, -6.30f), new Vector3(1.13f, 0.80f, 0.71f));
        // The drop zone sits 0.2 m above the tabletop and is 0.3 m wider and deeper than the
        // table.
        ZonaViva("Guardar_compra_zona", new Vector3(mb.center.x, mb.max.y + 0.2f, mb.center.z),
                 new Vector3(mb.size.x + 0.3f, 0.7f, mb.size.z + 0.3f), null, "guardar_compra",
                 "Dejar la compra", "Put the groceries down");
        yield return Tarea("Deja la compra en la mesa de la cocina", "Put the groceries on the kitchen table", "guardar_compra");
        Soltar();
        Sonar("coger_lena", 0.4f);
        // Clearing the flag makes later calls to `SacarCompra` and `GuardarCompra` return at once.
        compraPendiente = false;
        var raiz = GameObject.Find("Cabana");
        if (raiz) foreach (Transform t in raiz.transform) if (t.name.StartsWith("Compra_")) t.gameObject.SetActive(true);
        // The bean can is cloned and stripped of colliders and `Interactuable`, with its renderers
        // forced on. It is named `Compra_lata_alubias` and parented under `Cabana`, so
        // `ColocarCompras` can find it as a direct child.
        if (objetos.TryGetValue("compra_alubias", out Interactuable co) && co)
        {
            lataMesa = Instantiate(co.gameObject);
            lataMesa.name = "Compra_lata_alubias";
            if (raiz) lataMesa.transform.SetParent(raiz.transform, true);
            foreach (var col in lataMesa.GetComponentsInChildren<Collider>()) Destroy(col);
            foreach (var it in lataMesa.GetComponentsInChildren<Interactuable>()) Destroy(it);
            foreach (var r in lataMesa.GetComponentsInChildren<Renderer>(true)) r.enabled = true;
            lataMesa.transform.rotation = Quaternion.Euler(0, 35, 0);
        }
        ColocarCompras();
        var mesa2 = Buscar("Mesa_cocina");
        if (mesa2) yield return FotoPrueba("compra_en_la_mesa", CajaVista(mesa2.gameObject).center + Vector3.up * 0.45f, 1.5f);
    }

    // Acerca al jugador a un sitio libre junto al objeto y, si se pide, le hace mirarlo.
    private IEnumerator Arrimarse(Vector3 punto, float dist = 0.85f, bool mirar = true)
    {
        Jugador j = Jugador.I;
        // Skips the move when there is no player, when the player is seated or driving, or when
        // the controller is missing or off.
        if (!j || Interaccion.Sentado || (coche && coche.Conduciendo)) yield break;
        var cc = j.GetComponent<CharacterController>();
        if (!cc || !cc.enabled) yield break;
        Vector3 p0 = j.transform.position;
        Vector3 alOjo = p0 - punto; alOjo.y = 0;
        // Moves only when the horizontal distance exceeds `dist` + 0.15; with the default 0.85,
        // that means farther than 1.0 m.
        if (alOjo.magnitude > dist + 0.15f)
        {
            cc.enabled = false;
            Physics.SyncTransforms();
            Vector3 mejor = p0;
            float mejorD = float.MaxValue;
            bool halla = false;
            // Tries 16 directions, 22.5° apart, each `dist` from the target at the player's
            // height. A spot is rejected if the capsule overlaps something, if there is no floor
            // within 0.9 m below, or if a wall lies in between. The spot closest to the player
            // wins.
            for (int i = 0; i < 16; i++)
            {
                Vector3 d = Quaternion.Euler(0, i * 22.5f, 0) * Vector3.forward;
                Vector3 q = punto + d * dist;
                q.y = p0.y;
                if (Physics.CheckCapsule(q + Vector3.up * 0.4f, q + Vector3.up * 1.45f, 0.27f, Physics.AllLayers, QueryTriggerInteraction.Ignore)) continue;
                if (!Physics.Raycast(q + Vector3.up * 0.5f, Vector3.down, 0.9f, Physics.AllLayers, QueryTriggerInteraction.Ignore)) continue;      // el sitio tiene suelo debajo
                if (Physics.Linecast(p0 + Vector3.up * 1.0f, q + Vector3.up * 1.0f, Physics.AllLayers, QueryTriggerInteraction.Ignore)) continue;  // y no se pasa a un lado con un muro por medio
                float l = (q - p0).sqrMagnitude;
                if (l < mejorD) { mejorD = l; mejor = q; halla = true; }
            }
            if (halla)
            {
                // Glides over about 0.35 s with smoothstep, then snaps to the exact spot, because
                // the last step of `t` can stop short of 1.
                for (float t = 0; t < 1f; t += Time.deltaTime / 0.35f)
                {
                    j.transform.position = Vector3.Lerp(p0, mejor, Mathf.SmoothStep(0, 1, t));
                    yield return null;
                }
                j.transform.position = mejor;
                Debug.Log("[Arrimarse] de " + p0 + " a " + mejor + " (objeto en " + punto + ")");
            }
            // If no spot passed, the player stays put but is still turned to look when `mirar` is
            // set.
            Physics.SyncTransforms();
            cc.enabled = true;
        }
        if (mirar) j.MirarHacia(punto);
    }

    // Una cerilla encendida en la mano, delante de la cámara.
    private IEnumerator CerillaEncendida(bool seApaga)
    {
        Jugador j = Jugador.I;
        if (!j || !j.camara) yield break;
        var raiz = new GameObject("Cerilla_encendida").transform;
        raiz.SetParent(j.camara, false);
        raiz.localPosition = new Vector3(0.13f, -0.11f, 0.36f);
        raiz.localRotation = Quaternion.Euler(0, 0, 38);
        // Palillo de madera y cabeza quemada.
        PiezaLocal(raiz, "Palo", new Vector3(0f, -0.028f, 0f), new Vector3(0.0035f, 0.056f, 0.0035f), MatColor("Cerilla_palo", new Color(0.78f, 0.66f, 0.45f), 0.05f), 0.0008f);
        PiezaLocal(raiz, "Cabeza", Vector3.zero, new Vector3(0.006f, 0.008f, 0.006f), MatColor("Cerilla_quemada", new Color(0.10f, 0.06f, 0.05f), 0.05f), 0.002f);
        foreach (var c in raiz.GetComponentsInChildren<Collider>()) Destroy(c);
        // Llama: una esfera naranja con un núcleo más claro; usa el material unlit TI_unlit_opaco si existe.
        Material unlit = Resources.Load<Material>("TI_unlit_opaco");
        // The loaded material is copied, so the colour changes do not touch the shared resource.
        Material mLlama = unlit ? new Material(unlit) : MatColor("Llama_cerilla", new Color(1f, 0.70f, 0.25f), 0.15f);
        mLlama.SetColor("_BaseColor", new Color(1f, 0.74f, 0.28f));
        Material mNucleo = new Material(mLlama); mNucleo.SetColor("_BaseColor", new Color(1f, 0.95f, 0.75f));
        var llama = new GameObject("Llama");
        llama.AddComponent<MeshFilter>().sharedMesh = Esfera();
        llama.AddComponent<MeshRenderer>().sharedMaterial = mLlama;
        llama.transform.SetParent(raiz, false);
        var nucleo = new GameObject("Nucleo");
        nucleo.AddComponent<MeshFilter>().sharedMesh = Esfera();
        nucleo.AddComponent<MeshRenderer>().sharedMaterial = mNucleo;
        nucleo.transform.SetParent(raiz, false);
        var luz = new GameObject("Luz_cerilla").AddComponent<Light>();
        luz.transform.SetParent(raiz, false);
        luz.transform.localPosition = new Vector3(0, 0.02f, -0.03f);
        luz.type = LightType.Point;
        luz.color = new Color(1f, 0.62f, 0.28f);
        luz.range = 3.2f;
        luz.shadows = LightShadows.None;
        // Lighting a match lasts 1.10 s; one that goes out lasts 0.45 s.
        float dur = seApaga ? 0.45f : 1.10f;                         // encender se mira más rato
        for (float t = 0, duracion = dur; t < duracion; t += Time.deltaTime)
        {
            // `s` grows from 0 to 1 over the first 0.12 s, and when `seApaga` is set it also
            // shrinks over the last 0.10 s. With a duration of 0.45, t = 0.06 gives 0.5 and t =
            // 0.40 gives 0.5.
            float s = Mathf.Clamp01(t / 0.12f) * (seApaga ? Mathf.Clamp01((duracion - t) / 0.10f) : 1f);
            // Perlin noise makes the flame flicker by about ±15% around 1.
            float parp = 0.85f + Mathf.PerlinNoise(Time.time * 14f, 0.3f) * 0.30f;
            // World rotation is reset every frame, and offsets use world up, so the flame stands
            // upright however the camera tilts.
            llama.transform.rotation = Quaternion.identity;
            nucleo.transform.rotation = Quaternion.identity;
            llama.transform.position = raiz.position + Vector3.up * 0.014f * s;
            llama.transform.localScale = new Vector3(0.011f, 0.026f * parp, 0.011f) * s;
            nucleo.transform.position = raiz.position + Vector3.up * 0.009f * s;
            nucleo.transform.localScale = new Vector3(0.006f, 0.013f * parp, 0.006f) * s;
            luz.intensity = 1.6f * s * parp;
            // The notice fires only if a frame lands between 0.5 and 0.53 s.
            if (Prueba.Activa && !seApaga && t > 0.5f && t < 0.53f) Prueba.Aviso = "cerilla_encendida";
            yield return null;
        }
        // Destroying the root also removes the flame, the core and the light.
        Destroy(raiz.gameObject);
    }

    // Lleva a tamaño real los productos de la gasolinera y la compra de la cabaña: la lata de alubias
    // por eje, las pilas y el pan por igual.
    private void EscalasReales()
    {
        var log = new StringBuilder();
        // Only the direct children of the two roots are checked.
        foreach (string raizNom in new[] { "Gasolinera", "Cabana" })
        {
            var raiz = GameObject.Find(raizNom);
            if (!raiz) continue;
            foreach (Transform t in raiz.transform)
            {
                string nom = t.name;
                Vector3 esc;
                // The first matching rule wins. The can shrinks in width only, while batteries and
                // bread shrink evenly.
                if (nom.Contains("lata_alubias")) esc = new Vector3(0.5f, 1f, 0.5f);
                else if ((nom.StartsWith("Producto_") || nom.StartsWith("Compra_")) && nom.Contains("pilas")) esc = Vector3.one * 0.65f;
                else if ((nom.StartsWith("Producto_") || nom.StartsWith("Compra_")) && nom.EndsWith("pan")) esc = Vector3.one * 0.72f;
                else if (nom.Contains("_pan_")) esc = Vector3.one * 0.72f;
                else continue;
                // El factor, dado en ejes de mundo, se pasa a los ejes locales del objeto.
                if (t.GetComponentsInChildren<Renderer>(true).Length == 0) continue;
                var antes = CajaVista(t.gameObject);
                // These are the world axes as seen in the object's local axes. Their absolute
                // components move each world factor onto the local axis it lies along; after a 90°
                // turn about Y, the world X factor lands on local Z.
                Vector3 rx = t.InverseTransformDirection(Vector3.right);
                Vector3 ry = t.InverseTransformDirection(Vector3.up);
                Vector3 rz = t.InverseTransformDirection(Vector3.forward);
                Vector3 after = new Vector3(
                    Mathf.Abs(rx.x) * esc.x + Mathf.Abs(ry.x) * esc.y + Mathf.Abs(rz.x) * esc.z,
                    Mathf.Abs(rx.y) * esc.x + Mathf.Abs(ry.y) * esc.y + Mathf.Abs(rz.y) * esc.z,
                    Mathf.Abs(rx.z) * esc.x + Mathf.Abs(ry.z) * esc.y + Mathf.Abs(rz.z) * esc.z);
                t.localScale = Vector3.Scale(t.localScale, after);
                // Se apoya donde se apoyaba: centrada en su huella, con la base en el mismo plano.
                var despues = CajaVista(t.gameObject);
                // The object is shifted so its footprint centre and its base height match the box
                // measured before scaling.
                t.position += new Vector3(antes.center.x - despues.center.x, antes.min.y - despues.min.y,
                                          antes.center.z - despues.center.z);
                // The box is measured again only for the log, which shows sizes in centimetres.
                despues = CajaVista(t.gameObject);
                log.Append(nom + " " + (antes.size*100).ToString("0") + " -> " + (despues.size*100).ToString("0") + " cm · ");
            }
        }
        Debug.Log("[Remate] tamaños reales: " + log);
    }

    private IEnumerator FotoDesde(string nombre, Vector3 ojo, Vector3 mira)
    {
        // Test mode only.
        if (!Prueba.Activa || !Jugador.I) yield break;
        Jugador j = Jugador.I;
        var cc = j.GetComponent<CharacterController>();
        // The position, rotation and controller state are saved and restored afterwards.
        bool en = cc && cc.enabled; Vector3 p0 = j.transform.position; Quaternion r0 = j.transform.rotation;
        if (cc) cc.enabled = false;            // el punto de la foto puede estar pegado a la pared: no choca la cápsula
        j.enabled = false;                     // y el jugador no se mueve mientras se hace la foto
        // For 12 frames the body is held so the eye is at `ojo` looking at `mira`, and the notice
        // is given on frame 8.
        for (int i = 0; i < 12; i++)
        {
            j.camara.localPosition = new Vector3(0, j.alturaOjos, 0);   // la altura de ojos del jugador
            j.transform.position = ojo - Vector3.up * j.alturaOjos;
            j.MirarHacia(mira);
            if (i == 8) Prueba.Aviso = nombre;
            yield return null;
        }
        j.transform.SetPositionAndRotation(p0, r0);
        Physics.SyncTransforms();
        j.enabled = true;
        if (cc) cc.enabled = en;
    }

    // Foto de la prueba: mira hacia un punto, si se pide desde unos metros (donde no choque) y a otra
    // altura de ojos, y avisa a la prueba.
    private IEnumerator FotoPrueba(string nombre, Vector3? mira = null, float lejos = 0f, float altura = 0f)
    {
        if (!Prueba.Activa || !Jugador.I) yield break;
        Jugador j = Jugador.I;
        if (mira.HasValue)
        {
            if (lejos > 0f)
            {
                // The camera backs away `lejos` metres from the target, along the horizontal line
                // towards the player. If the player is within 0.1 m of the target, it backs away
                // behind the player's facing instead.
                Vector3 aj = j.transform.position - mira.Value; aj.y = 0;
                if (aj.sqrMagnitude < 0.01f) aj = -j.transform.forward;
                Vector3 siguePlanta = new Vector3(mira.Value.x, j.transform.position.y, mira.Value.z) + aj.normalized * lejos;
                var cc = j.GetComponent<CharacterController>();
                bool en = cc && cc.enabled;
                if (cc) cc.enabled = false;
                // The player moves only if the capsule fits there; otherwise the photo is taken
                // from where the player stands.
                if (!Physics.CheckCapsule(siguePlanta + Vector3.up * 0.4f, siguePlanta + Vector3.up * 1.45f, 0.27f, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                    j.transform.position = siguePlanta;
                Physics.SyncTransforms();
                if (cc) cc.enabled = en;
            }
            if (altura > 0f)
                j.camara.localPosition = new Vector3(0, altura, 0);
            j.MirarHacia(mira.Value);
        }
        else j.MirarHacia(j.camara.position + j.transform.forward * 3f);
        yield return null;
        yield return null;
        // Two frames and 0.25 s of real time, unaffected by the time scale, pass before the
        // notice, followed by three more frames.
        yield return new WaitForSecondsRealtime(0.25f);
        Prueba.Aviso = nombre;
        yield return null; yield return null; yield return null;
        // A camera height changed for the photo is put back to eye height.
        if (altura > 0f) j.camara.localPosition = new Vector3(0, j.alturaOjos, 0);
    }

    // La compra sobre la mesa, en su caja de verdad y apoyada en el tablero, cada producto en un
    // sitio.
    private void ColocarCompras()
    {
        var cab = GameObject.Find("Cabana");
        var mesa = Buscar("Mesa_cocina");
        if (!cab || !mesa) return;
        Bounds mb = CajaVista(mesa.gameObject);
        var sb = new StringBuilder();
        // `fx` and `fz` run from -1 to 1 across the free half-range of the tabletop.
        void En(string nombre, float fx, float fz)
        {
            var t = cab.transform.Find(nombre);
            if (!t) return;
            // The object's active state is restored after it is measured.
            bool act = t.gameObject.activeSelf; t.gameObject.SetActive(true);   // medida siempre desde activo: si estaba oculto la caja vale 0
            Bounds b = CajaVista(t.gameObject);
            // The free range is the table's half-size minus the item's half-size minus 2 cm, kept
            // at 0 or more. With the fallback table's 0.565 m half-width and a 0.05 m item, `ex` =
            // 0.495, so `fx` = -0.95 puts the item 0.47 m left of centre.
            float ex = Mathf.Max(0, mb.extents.x - b.extents.x - 0.02f);
            float ez = Mathf.Max(0, mb.extents.z - b.extents.z - 0.02f);
            // Items sit 1 mm above the tabletop.
            Vector3 dest = new Vector3(mb.center.x + fx * ex, mb.max.y + 0.001f, mb.center.z + fz * ez);
            t.position += dest - new Vector3(b.center.x, b.min.y, b.center.z);    // la base en el tablero, centrada
            t.gameObject.SetActive(act);
            sb.Append(nombre + " en (" + dest.x.ToString("0.00") + ", " + dest.z.ToString("0.00") + ") · ");
        }
        En("Compra_pan",         -0.95f, 0.9f);
        En("Compra_pilas",       -0.9f, -0.75f);
        En("Compra_bote_cafe",    0.85f, -0.8f);
        En("Compra_lata_alubias", 0.95f, 0.75f);
        Physics.SyncTransforms();
        Debug.Log("[Compra] sobre la mesa (tablero a " + mb.max.y.ToString("0.00") + " m): " + sb);
    }

    /// <summary>
    /// Maps (x, y, z) to local (-x, z, -y), so BC(1, 2) gives (-1, 0, -2). That point is taken
    /// through `cabCasa` when it exists and returned as is otherwise.
    /// </summary>
    private Vector3 BC(float x, float y, float z=0) { return cabCasa ? cabCasa.TransformPoint(new Vector3(-x, z, -y)) : new Vector3(-x, z, -y); }
}
