/*
 * Runs the kitchen dinner sequence. Cocinar2 is the driving coroutine: take the can, pour the
 * beans into the pot, move the pot to the burner, switch it on, boil, serve onto the plate, then
 * sit and eat. If the pot, the burner or cocinaT is missing, it hands off to Cocinar instead.
 * Volcar animates tipping an object over a target and reports pour progress from 0 to 1 to a
 * callback that grows or shrinks the bean piles. Hervir and Comer are timed loops that drive
 * Narrador's progress bar. The shared fields contenidoOlla, contenidoPlato, cucharaGO, hervor and
 * vaporOlla carry state between Hervir, ApagarFogon and Comer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public partial class Guion : MonoBehaviour
{
    // ---------------- Cenar: alubias en la olla, olla al fogón, plato, cena ----------------

    System.Collections.IEnumerator Volcar(GameObject que, Vector3 sobre, Vector3 dejar,
        Color trozos, float tamTrozo, float seg, Action<float> alCaer, string sonido = null)
    {
        // lado is the horizontal direction across the camera view, so the tilt is seen side-on. If
        // the camera looks almost straight up or down, the cross product collapses and world right
        // is used instead.
        var j = Jugador.I;
        Bounds b = Caja(que);
        Vector3 lado = Vector3.Cross(Vector3.up, j.camara.forward).normalized;
        if (lado.sqrMagnitude < 0.1f) lado = Vector3.right;
        // El objeto entero sale de la encimera por el canto, centrado en el sitio destino
        Vector3 p0 = sobre + Vector3.up * (b.extents.y + 0.12f) - lado * (b.extents.y * 0.9f + 0.05f);
        Quaternion r0 = que.transform.rotation;
        // c is the offset from the transform pivot to the bounds centre, so the next line puts the
        // visual centre, not the pivot, at p0.
        Vector3 c = b.center - que.transform.position;
        que.transform.position = p0 - c;
        Visible(que, true);
        if (sonido != null) Sonar(sonido, EXTRA_SUSTO);   // ruido al descubrirlo, algo de antesala

        // eje is horizontal and perpendicular to lado, so rotating around it tips the object
        // toward or away from lado.
        Vector3 eje = Vector3.Cross(Vector3.up, lado);
        float t = 0;
        while (t < 1)
        {
            que.transform.rotation = Quaternion.AngleAxis(Mathf.SmoothStep(0, 112, t), eje) * r0;
            que.transform.position += p0 - Caja(que).center;
            yield return null;
            t += Time.deltaTime / 0.45f;
        }
        // The particle source sits on the lado side of the tipped object, slightly below its
        // centre.
        Vector3 chorro = Caja(que).center + lado * (b.extents.y * 0.85f) + Vector3.down * 0.02f;
        var ps = Trocitos(chorro, trozos, tamTrozo, 46, 0.02f);
        t = 0;
        while (t < seg)
        {
            // Progress stays at 0 for the first 0.3 s and then rises linearly to 1 at seg. For
            // example, with seg = 1.5 and t = 0.9, the value is 0.6 / 1.2 = 0.5. The angle wobbles
            // ±3 degrees around 112 while pouring.
            alCaer?.Invoke(Mathf.Clamp01((t - 0.3f) / (seg - 0.3f)));
            que.transform.rotation = Quaternion.AngleAxis(112 + Mathf.Sin(t * 9) * 3, eje) * r0;
            yield return null;
            t += Time.deltaTime;
        }
        // Emission stops at once, but destruction waits one second so particles already in the air
        // can finish falling. The extra call with 1 makes the pile end at full size, because the
        // loop can exit before progress reaches 1.
        var em = ps.emission; em.rateOverTime = 0; Destroy(ps.gameObject, 1f);
        alCaer?.Invoke(1f);

        t = 0;
        while (t < 1)
        {
            que.transform.rotation = Quaternion.AngleAxis(Mathf.SmoothStep(112, 0, t), eje) * r0;
            yield return null;
            t += Time.deltaTime / 0.35f;
        }
        que.transform.rotation = r0;

        Bounds fin = Caja(que);
        Vector3 a0 = que.transform.position;
        Vector3 a1 = que.transform.position + (dejar - new Vector3(fin.center.x, fin.min.y, fin.center.z));
        t = 0;
        while (t < 1)
        {
            que.transform.position = Vector3.Lerp(a0, a1, Mathf.SmoothStep(0, 1, t));
            yield return null;
            t += Time.deltaTime / 0.30f;
        }
        que.transform.position = a1;
    }

    // Encima de un objeto, sin atravesarlo, según su geometría real.
    void SobreSitio(GameObject g, Vector3 sitio)
    {
        Bounds b = Caja(g);
        // Moves the object so the bottom centre of its bounds sits on sitio, whatever the model's
        // pivot.
        g.transform.position += new Vector3(sitio.x - b.center.x, sitio.y - b.min.y, sitio.z - b.center.z);
    }

    // Quita la tapa de obra y la deja al lado de la olla (si trae una malla propia)
    void QuitarTapa(Interactuable olla)
    {
        // Searches all children, including inactive ones, for the first whose name contains "lid"
        // in any letter case. The pot itself is skipped, and the break stops after one lid.
        foreach (var t in olla.GetComponentsInChildren<Transform>(true))
            if (t != olla.transform && t.name.ToLowerInvariant().Contains("lid"))
            {
                // The pot is measured while the lid is still attached. Reparenting keeps world
                // position, then the lid is pushed sideways along cocinaT.right by both
                // half-widths plus 0.05 and dropped so its bottom matches the pot's bottom.
                Bounds ob = Caja(olla.gameObject);
                t.SetParent(olla.transform.parent, true);
                Bounds tb = Caja(t.gameObject);
                Vector3 lado = cocinaT ? cocinaT.right : Vector3.right;
                t.position += new Vector3(lado.x * (ob.extents.x + tb.extents.x + 0.05f), ob.min.y - tb.min.y,
                    lado.z * (ob.extents.x + tb.extents.x + 0.05f));
                break;
            }
    }

    // Donde hay sitio en la encimera del seno
    Vector3 SitioEncimera(float lateral, float fondo = 0f)
    {
        // Without cocinaT the point falls back to senoFondo itself. Otherwise derecha is the flat
        // direction from senoFondo toward the stove, and the result is 0.168 above senoFondo,
        // moved lateral along derecha and fondo along the stove's forward.
        if (!cocinaT) return senoFondo;
        Vector3 derecha = (cocinaT.position - senoFondo); derecha.y = 0; derecha.Normalize();
        Vector3 frente = cocinaT.forward;
        return new Vector3(senoFondo.x, senoFondo.y + 0.168f, senoFondo.z) + derecha * lateral + frente * fondo;
    }

    void PrepararCocina()
    {
        // Skips when there is no kitchen or when the can copy already exists.
        if (!cocinaT || lataAlubias) return;
        // Takes the first transform, including inactive ones, named Producto_alubias with a mesh
        // in its children. A copy is instantiated so the original stays in place.
        var lataO = FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .FirstOrDefault(t => t.name.StartsWith("Producto_alubias") && t.GetComponentInChildren<MeshRenderer>(true));
        if (lataO)
        {
            lataAlubias = Instantiate(lataO.gameObject);
            lataAlubias.name = "Lata_alubias_cabana";
            lataAlubias.SetActive(true);
            foreach (var c in lataAlubias.GetComponentsInChildren<Collider>(true)) Destroy(c);        // fuera los interactuables de la galería
            foreach (var i in lataAlubias.GetComponentsInChildren<Interactuable>(true)) Destroy(i);
            // Every renderer is enabled, so the copy shows even if the original was hidden.
            foreach (var r in lataAlubias.GetComponentsInChildren<Renderer>(true)) r.enabled = true;
            Transform tabla = Buscar("Tabla_cortar");
            // The can goes on the top centre of Tabla_cortar when that exists, otherwise on the
            // counter 0.55 along SitioEncimera's side direction.
            Vector3 sitioLata = tabla ? new Vector3(Caja(tabla.gameObject).center.x, Caja(tabla.gameObject).max.y, Caja(tabla.gameObject).center.z)
                : SitioEncimera(0.55f);                                               // en la encimera del seno
            SobreSitio(lataAlubias, sitioLata);
        }

        // Plato y vaso, torneados
        Material esmalte = MatColor("Plato_esmalte", new Color(0.83f, 0.83f, 0.79f), 0.6f, 0f);
        Material borde = MatColor("Plato_borde", new Color(0.08f, 0.1f, 0.2f), 0.5f, 0f);
        platoGO = PiezaTorno(null, "Plato", Vector3.zero, new[] {
            new Vector2(0, .004f), new Vector2(.055f, .004f), new Vector2(.075f, .012f),
            new Vector2(.108f, .030f), new Vector2(.112f, .030f), new Vector2(.078f, .008f),
            new Vector2(.055f, .000f), new Vector2(0, .000f) }, esmalte);
        // The rim is created as a child of the plate, so it follows the plate when moved.
        PiezaTorno(platoGO.transform, "Plato_borde", Vector3.zero, new[] {
            new Vector2(.1075f, .0298f), new Vector2(.1135f, .0308f), new Vector2(.1075f, .0312f) }, borde);

        Material cristal = MatLitTransparente(null, new Color(.8f, .88f, .9f, .28f));
        cristal.SetFloat("_Smoothness", 0.95f);
        vasoGO = PiezaTorno(null, "Vaso", Vector3.zero, new[] {
            new Vector2(0, .003f), new Vector2(.028f, .003f), new Vector2(.034f, .100f),
            new Vector2(.036f, .100f), new Vector2(.030f, .0f), new Vector2(0, .0f) }, cristal);
        Material agua = MatLitTransparente(null, new Color(.55f, .7f, .78f, .5f));
        PiezaTorno(vasoGO.transform, "Vaso_agua", Vector3.zero, new[] {
            new Vector2(0, .004f), new Vector2(.0275f, .004f), new Vector2(.0315f, .070f), new Vector2(0, .070f) }, agua);

        // Plate and glass stay hidden until Cocinar2 shows them before serving.
        platoGO.SetActive(false);
        vasoGO.SetActive(false);
    }

    GameObject SillaDeCenar(Vector3 lejosDe)
    {
        // lejos starts at -1 so the first matching chair always qualifies; with no match the
        // result is null. Only active objects with a Renderer count, and squared distances are
        // compared.
        GameObject mejor = null; float lejos = -1;
        foreach (var t in FindObjectsByType<Transform>(FindObjectsSortMode.None))
        {
            if (t.name.StartsWith("Silla_cocina") && t.GetComponentInChildren<Renderer>())
            {
                float d = (Caja(t.gameObject).center - lejosDe).sqrMagnitude;
                if (d > lejos) { lejos = d; mejor = t.gameObject; }
            }
        }
        return mejor;                                                  // la que está más lejos del punto dado
    }

    IEnumerator Hervir(Interactuable olla, float seg, string es, string en, bool remover)
    {
        // Steam and boiling sound are placed 2 cm above the top centre of the pot.
        Bounds bo = Caja(olla.gameObject);
        Vector3 arriba = new Vector3(bo.center.x, bo.max.y + 0.02f, bo.center.z);
        var vapor = Vapor(arriba, 0f, 0.16f, 0.14f);
        var a = S("hervir");
        // The looping 3D sound starts at volume 0 and is faded in by the loop below.
        if (a) { hervor = new GameObject("Hervor").AddComponent<AudioSource>(); hervor.transform.position = arriba; hervor.clip = a; hervor.loop = true; hervor.spatialBlend = 1; hervor.minDistance = 0.7f; hervor.maxDistance = 8; hervor.volume = 0; hervor.Play(); }
        if (remover && !cucharaGO) cucharaGO = ModeloExtra("cuchara", "cuchara");
        if (remover && cucharaGO) cucharaGO.SetActive(true);
        Tareas.I.Nueva(es, en);
        float volEf = Mathf.Clamp01(PlayerPrefs.GetFloat("vol_efectos", 1f));
        for (float t = 0; t < seg; t += Time.deltaTime)
        {
            // Timings inside the loop: the burner glow reaches full at 2.5 s. Steam rate goes from
            // 0 at 1.2 s to 11 at 1.2 + seg/2, which is 5.45 s when seg is 8.5. Sound rises from
            // 0.8 s to 3.0 s up to half the effects volume.
            float k = t / seg;
            Narrador.I.Barra(es, en, k);
            FogonEncendido(Mathf.Clamp01(t / 2.5f));                  // el fogón se va poniendo rojo
            var em = vapor.emission; em.rateOverTime = Mathf.Lerp(0, 11, Mathf.Clamp01((t - 1.2f) / (seg * 0.5f)));
            if (hervor) hervor.volume = Mathf.Clamp01((t - 0.8f) / 2.2f) * 0.5f * volEf;
            if (remover && cucharaGO)
            {
                float ang = t * 2.2f;                                 // removiendo en círculo
                // The bowl of the spoon circles at 2.2 rad/s, at 35% of the pot's half-extents and
                // mid-height. The handle end stays 14 cm above the pot top, on the opposite side
                // of the circle.
                Vector3 palaEn = new Vector3(bo.center.x + Mathf.Cos(ang) * bo.extents.x * 0.35f, bo.min.y + bo.size.y * 0.5f, bo.center.z + Mathf.Sin(ang) * bo.extents.z * 0.35f);
                PonerCuchara(palaEn, arriba + new Vector3(-Mathf.Cos(ang) * 0.05f, 0.14f, -Mathf.Sin(ang) * 0.05f));
            }
            // The contents turn at 14 degrees per second while boiling.
            if (contenidoOlla) contenidoOlla.localRotation = Quaternion.Euler(0, t * 14, 0);
            yield return null;
        }
        Narrador.I.Barra(es, en, -1); Tareas.I.Hecha(es);
        // Steam is left at rate 3 and stored in vaporOlla. The burner and hervor stay on until
        // ApagarFogon.
        var em2 = vapor.emission; em2.rateOverTime = 3; vaporOlla = vapor;
        if (cucharaGO) cucharaGO.SetActive(false);
        // El fogón sigue encendido y el vapor, más flojo, hasta que se apague el fogón
    }

    void PonerCuchara(Vector3 pala, Vector3 mango)
    {
        if (!cucharaGO) return;
        Transform T = cucharaGO.transform;
        // Rotation is reset before measuring, so the longest bounds axis is the model's own axis;
        // that axis is taken as the handle. CucharaSentido multiplies it to choose which end
        // points toward mango.
        T.rotation = Quaternion.identity;
        T.localScale = Vector3.one * 0.72f;             // el cucharón del modelo copaba la olla de vista
        Bounds b = Caja(cucharaGO);
        Vector3 eje = b.size.x >= b.size.y && b.size.x >= b.size.z ? Vector3.right
            : (b.size.y >= b.size.z ? Vector3.up : Vector3.forward);     // el mango es lo largo del modelo
        T.rotation = Quaternion.FromToRotation(eje * CucharaSentido, (mango - pala).normalized);
        // Bounds are measured again after rotating, and the bounds centre is moved to the midpoint
        // between pala and mango.
        b = Caja(cucharaGO);
        T.position += (pala + mango) * 0.5f - b.center;   // cucharón en pala, agarre en mango
    }

    void ApagarFogon()
    {
        FogonEncendido(0f);
        // Each part is checked before being destroyed and then nulled, so repeated calls do
        // nothing more.
        if (vaporOlla) { Destroy(vaporOlla.gameObject, .1f); vaporOlla = null; }
        if (hervor) { Destroy(hervor.gameObject); hervor = null; }
    }

    IEnumerator Cocinar2()
    {
        Jugador j = Jugador.I;
        objetos.TryGetValue("cena", out Interactuable olla);
        objetos.TryGetValue("fuego_olla", out Interactuable fogon);
        if (!olla || !fogon || !cocinaT) { yield return Cocinar(); yield break; }
        PrepararCocina();
        // The pot's original table pose is kept. The rotation is restored before serving.
        Vector3 sitioMesa = olla.transform.position; Quaternion giroMesa = olla.transform.rotation;
        Bounds bo = Caja(olla.gameObject); float yMesa = bo.min.y;
        var zOlla = ZonaViva("Olla_coger", bo.center, bo.size + new Vector3(0.3f, 0.3f, 0.3f), olla.transform);

        // Hueco de silla y medidas de la mesa antes de tocar nada, para situar plato y vaso
        GameObject silla = SillaDeCenar(bo.center);
        Transform mesa = Buscar("Mesa_cocina");
        // Without Mesa_cocina, a 1.1 × 0.8 × 0.7 box around the pot stands in for the table. The
        // plate starts at the table centre, at the height of the pot's base.
        Bounds bm = mesa ? Caja(mesa.gameObject) : new Bounds(bo.center, new Vector3(1.1f, .8f, .7f));
        Vector3 sitioPlato = new Vector3(bm.center.x, yMesa, bm.center.z);
        if (silla)
        {
            // The chair direction snaps to the dominant horizontal axis, and the plate moves
            // toward that edge, stopping 0.2 short. For a chair offset (0.8, 0.3) with extents.x =
            // 0.55, the plate moves 0.35 along +x.
            Vector3 hacia = Caja(silla).center - bm.center; hacia.y = 0;
            bool ancho = Mathf.Abs(hacia.x) > Mathf.Abs(hacia.z);
            hacia = ancho ? new Vector3(Mathf.Sign(hacia.x), 0, 0) : new Vector3(0, 0, Mathf.Sign(hacia.z));
            sitioPlato += hacia * ((ancho ? bm.extents.x : bm.extents.z) - 0.2f);   // justo delante de la silla
        }

        D("Tengo que calentar las alubias.", "I need to heat up the beans.");

        // The can step only happens when PrepararCocina found and copied a can.
        if (lataAlubias)
        {
            Bounds bl = Caja(lataAlubias);
            var zLata = ZonaViva("Lata_coger", bl.center, bl.size + new Vector3(0.25f, 0.2f, 0.25f), null, "lata_alubias",
                "Coger la lata de alubias", "Take the can of beans");
            yield return Tarea("Coge la lata de alubias (encimera de la cocina)", "Grab the can of beans (kitchen counter)", "lata_alubias");
            Destroy(zLata.gameObject);
            Sostener(0.13f, lataAlubias.transform);
            Visible(lataAlubias, false);
        }

        // The pot is re-measured after the lid is removed, so later placement uses the lidless
        // pot.
        QuitarTapa(olla); bo = Caja(olla.gameObject);
        olla.accionES = "Echar las alubias en la olla"; olla.accionEN = "Pour the beans into the pot"; olla.activo = true;
        yield return Tarea("Echa las alubias en la olla (mesa de la cocina)", "Pour the beans into the pot (kitchen table)", "cena");
        olla.activo = false;
        Soltar();
        j.Bloqueado = true;
        // The pile radius is 74% of the smaller horizontal half-extent, placed at 28% of the pot's
        // height.
        float radio = Mathf.Min(bo.extents.x, bo.extents.z) * 0.74f;
        Color ladrillo = new Color(0.36f, 0.13f, 0.07f);
        contenidoOlla = Monton(olla.transform, new Vector3(bo.center.x, bo.min.y + bo.size.y * 0.28f, bo.center.z),
            radio, 0.03f, ladrillo, 26, 0.016f, new Color(0.50f, 0.20f, 0.10f));
        // The full scale is saved and then zeroed. Volcar's callback grows it from 20% to 100% as
        // the pour progresses.
        Vector3 escOlla = contenidoOlla.localScale; contenidoOlla.localScale = Vector3.zero;
        if (lataAlubias)
        {
            // The can is poured over the pot top, then set down to the camera's right by the pot
            // half-width plus 0.12.
            yield return Volcar(lataAlubias, new Vector3(bo.center.x, bo.max.y, bo.center.z),
                new Vector3(bo.center.x, yMesa, bo.center.z) + j.camara.right * (bo.extents.x + 0.12f),
                new Color(0.45f, 0.17f, 0.08f), 0.014f, 1.5f,
                e => contenidoOlla.localScale = escOlla * Mathf.Lerp(0.2f, 1f, e), "lata_abrir");
        }
        else { Sonar("lata_abrir", EXTRA_SUSTO); contenidoOlla.localScale = escOlla; yield return new WaitForSeconds(EXTRA_SUSTO); }
        j.Bloqueado = false;

        olla.id = "olla_coger"; objetos["olla_coger"] = olla;
        olla.accionES = "Coger la olla"; olla.accionEN = "Pick up the pot"; olla.activo = true;
        yield return Tarea("Coge la olla", "Pick up the pot", "olla_coger");
        Sostener(0.30f, olla.transform);
        Visible(olla.gameObject, false);
        olla.activo = false;

        fogon.accionES = "Poner la olla en el fogón"; fogon.accionEN = "Put the pot on the burner"; fogon.activo = true;
        yield return Tarea("Pon la olla en el fogón (cocina eléctrica)", "Put the pot on the burner (electric stove)", "fuego_olla");
        fogon.activo = false;
        Soltar();
        Visible(olla.gameObject, true);
        // The pot is set 6 mm above sitioFogon.
        SobreSitio(olla.gameObject, sitioFogon + Vector3.up * 0.006f);
        Sonar("golpe_seco", 0.2f);

        // The knob zone sits 0.22 in front of the burner and 0.06 below it.
        var boton = ZonaViva("Fogon_mando", sitioFogon + cocinaT.forward * .22f + Vector3.down * .06f,
            new Vector3(0.55f, 0.22f, 0.3f), null, "fogon_mando", "Girar el mando del fogón", "Turn the burner knob");
        yield return Tarea("Enciende el fogón", "Turn on the burner", "fogon_mando");
        Destroy(boton.gameObject); Sonar("linterna_clic", 0.7f);

        yield return Hervir(olla, 8.5f, "Calentando las alubias", "Heating the beans", true);
        olla.id = "olla_lista"; objetos["olla_lista"] = olla;
        olla.accionES = "Coger la olla"; olla.accionEN = "Take the pot"; olla.activo = true;
        yield return Tarea("Coge la olla del fogón", "Take the pot off the burner", "olla_lista");
        // The burner is switched off only once the pot has been taken.
        ApagarFogon(); Sonar("linterna_clic", 0.5f);
        Sostener(0.30f, olla.transform);
        Visible(olla.gameObject, false);
        olla.activo = false;

        // Plato y vaso sobre la mesa de la cocina, en el sitio que calculamos antes (frente a la silla)
        platoGO.SetActive(true); SobreSitio(platoGO, sitioPlato);
        vasoGO.SetActive(true);
        // alPlato points from the table centre to the plate, defaulting to forward when both
        // coincide. The glass goes 0.19 to the side and 0.06 back toward the centre.
        Vector3 alPlato = sitioPlato - bm.center; alPlato.y = 0;
        if (alPlato == Vector3.zero) alPlato = Vector3.forward;
        alPlato.Normalize();
        SobreSitio(vasoGO,
            sitioPlato + Vector3.Cross(Vector3.up, alPlato) * 0.19f
                - alPlato * 0.06f);

        // Servir las alubias en el plato
        var zps = ZonaViva("Plato_servir", sitioPlato + Vector3.up * 0.06f, new Vector3(0.45f, 0.3f, 0.45f), null, "servir",
            "Servir las alubias", "Serve the beans");
        yield return Tarea("Sirve las alubias en el plato (mesa de la cocina)", "Serve the beans onto the plate (kitchen table)", "servir");
        Destroy(zps.gameObject); Soltar(); j.Bloqueado = true;

        contenidoPlato = Monton(platoGO.transform, sitioPlato + Vector3.up * 0.008f,
            0.074f, 0.034f, new Color(0.42f, 0.16f, 0.08f), 46, 0.017f, new Color(0.6f, 0.26f, 0.13f));
        Vector3 escPlato = contenidoPlato.localScale; contenidoPlato.localScale = Vector3.zero;
        // The table rotation is restored so Volcar starts tipping from an upright pot.
        olla.transform.rotation = giroMesa;
        yield return Volcar(olla.gameObject, sitioPlato + Vector3.up * 0.05f,
            new Vector3(sitioMesa.x, yMesa, sitioMesa.z) + (Caja(olla.gameObject).center - olla.transform.position - Vector3.up * (Caja(olla.gameObject).center.y - Caja(olla.gameObject).min.y)) * 0f,
            new Color(0.45f, 0.17f, 0.08f), 0.014f, 1.3f,
            e => { contenidoPlato.localScale = escPlato * Mathf.Lerp(0.2f, 1f, e); if (contenidoOlla) contenidoOlla.localScale = escOlla * (1 - e); });
        // The pour callback has already shrunk the pot contents to zero, so the object is removed.
        if (contenidoOlla) { Destroy(contenidoOlla.gameObject); contenidoOlla = null; }
        // A short-lived steam puff over the plate is destroyed after 14 s.
        Destroy(Vapor(sitioPlato + Vector3.up * 0.05f, 3f, 0.09f, 0.1f).gameObject, 14f);
        j.Bloqueado = false;

        olla.activo = false; olla.id = "cena"; objetos["cena"] = olla;

        if (silla)
        {
            Bounds bs = Caja(silla);
            var zs = ZonaViva("Silla_cenar", bs.center, bs.size + new Vector3(0.4f, 0.3f, 0.4f), null, "sentarse_cena",
                "Sentarse a cenar", "Sit down to eat");
            yield return Tarea("Siéntate a cenar", "Sit down and eat", "sentarse_cena");
            Destroy(zs.gameObject); j.Bloqueado = true;

            var cc = j.GetComponent<CharacterController>();
            cc.enabled = false;
            Vector3 p0 = j.transform.position; Quaternion r0 = j.transform.rotation;
            Vector3 c0 = j.camara.localPosition; Quaternion cr0 = j.camara.localRotation;
            Vector3 hacia = sitioPlato - bs.center; hacia.y = 0;
            // The screen fades to black over 0.4 s, and the player is seated at the chair base,
            // facing the plate, while the screen is black.
            yield return Fundido.I.A(1f, .4f);
            j.transform.SetPositionAndRotation(new Vector3(bs.center.x, bs.min.y, bs.center.z), Quaternion.LookRotation(hacia.normalized));
            j.camara.localPosition = new Vector3(0, 1.17f, 0.12f);
            j.camara.localRotation = Quaternion.Euler(38, 0, 0);
            j.Sentar(true, 38);
            yield return Fundido.I.A(0, .5f);
            if (Prueba.Activa) Prueba.Aviso = "cena_0";

            yield return Comer(sitioPlato, escPlato, 11f);

            yield return Callar();
            yield return Fundido.I.A(1, .4f);
            j.Sentar(false, 0);
            j.transform.SetPositionAndRotation(p0, r0);
            j.camara.localPosition = c0; j.camara.localRotation = cr0;
            Physics.SyncTransforms();
            cc.enabled = true;
            j.Bloqueado = false;
            yield return Fundido.I.A(0, .5f);
        }
        olla.activo = false;
    }

    IEnumerator Comer(Vector3 plato, Vector3 escLleno, float seg)
    {
        Tareas.I.Nueva("Cenando", "Eating");
        if (!cucharaGO) cucharaGO = ModeloExtra("cuchara", "cuchara");
        Transform cam = Jugador.I.camara;
        // Six bites share seg equally; with 11 s each bite lasts about 1.83 s.
        int bocados = 6; float porBocado = seg / bocados;
        if (cucharaGO) cucharaGO.SetActive(true);
        for (int i = 0; i < bocados; i++)
        {
            // Bite spots are 2.1 rad apart on a 2.5 cm circle around the plate.
            Vector3 enPlato = plato + Vector3.up * 0.035f + new Vector3(Mathf.Cos(i * 2.1f), 0, Mathf.Sin(i * 2.1f)) * 0.025f;
            for (float t = 0; t < porBocado; t += Time.deltaTime)
            {
                float k = t / porBocado;
                Narrador.I.Barra("Cenando", "Eating", (i + k) / bocados);
                Vector3 boca = cam.position + cam.forward * 0.16f - cam.up * 0.20f + cam.right * 0.06f;
                Vector3 frente = cam.position + cam.right * 0.24f - cam.up * 0.30f + cam.forward * 0.12f;
                // d is 1 at the mouth and 0 at the plate. It falls to the plate by k = 0.30, rests
                // until 0.45, rises back by 0.8, then holds. At k = 0.625, d is smoothstep(0.5) =
                // 0.5.
                float d = k < 0.30f ? 1 - Mathf.SmoothStep(0, 1, k / .3f) : (k < 0.45f ? 0 : (k < 0.8f ? Mathf.SmoothStep(0, 1, (k - .45f) / .35f) : 1));
                // An arc adds up to 4 cm of lift halfway along the path. The handle points 0.26
                // toward the frente point beside the camera.
                Vector3 pos = Vector3.Lerp(enPlato, boca, d) + Vector3.up * Mathf.Sin(d * Mathf.PI) * 0.04f;
                PonerCuchara(pos, pos + (frente - pos).normalized * 0.26f);
                if (Prueba.Activa && i == 3 && k > .38f && k < .42f) Prueba.Aviso = "cena_1";
                yield return null;
            }
            Sonar("cuchara", UnityEngine.Random.Range(0.3f, 0.45f));
            // After each bite the pile shrinks linearly toward 12% of full; after three of six
            // bites it is at 0.56.
            if (contenidoPlato) contenidoPlato.localScale = escLleno * Mathf.Lerp(1f, 0.12f, (i + 1f) / bocados);
        }
        if (contenidoPlato) { Destroy(contenidoPlato.gameObject); contenidoPlato = null; }
        if (cucharaGO)
        {
            // Once eating ends, the spoon is left lying on the plate, turned 40 degrees.
            cucharaGO.transform.rotation = Quaternion.Euler(0, 40, 0);
            SobreSitio(cucharaGO, plato + Vector3.up * 0.012f);
        }
        if (Prueba.Activa) Prueba.Aviso = "cena_2";
        Narrador.I.Barra("Cenando", "Eating", -1);
        Tareas.I.Hecha("Cenando");
    }
}
