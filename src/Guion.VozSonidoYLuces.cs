using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using TMPro;

public partial class Guion : MonoBehaviour
{
    // Lee después de la última frase, no tras un tiempo fijo: «Buena señal.» entraba entero y no se oía.
    // Con tope: si el audio falla y Narrador.Hablando se queda atascado, que no cuelgue el guion.
    IEnumerator TrasCallar(Action a)
    {
        // Time.time is scaled time, so the 8 s cap does not advance while time is stopped.
        float t0 = Time.time;
        while (Narrador.I.Hablando && Time.time - t0 < 8f) yield return null;
        a();
    }

    IEnumerator CerrarCortinas()
    {
        if (Cortinas.Total == 0) yield break;
        // This must run before the count check, or curtains left half open would not be counted.
        Cortinas.ActivarAbiertas();   // las que estaban a medias también cuentan
        if (Cortinas.Cerradas >= Cortinas.Total) yield break;   // ya estaban bien
        var es = $"Cierra las cortinas del dormitorio ({Cortinas.Total} ventanas)";
        var en = $"Close the bedroom curtains ({Cortinas.Total} windows)";
        Tareas.I.Nueva(es, en);
        Cortinas.TareaActiva = true;
        while (Cortinas.Cerradas < Cortinas.Total) yield return null;
        Cortinas.TareaActiva = false;
        Tareas.I.Hecha(es);
    }

    IEnumerator Dormir()
    {
        var j = Jugador.I; j.Bloqueado = true;
        var cam = j.camara; var p0 = cam.localPosition; var r0 = cam.localRotation;
        var viento = S("viento_noche") ?? S("viento_bosque");
        if (viento != null) AudioSource.PlayClipAtPoint(viento, j.transform.position, 0.5f);

        // Tumbado en la cama, cara al techo. Todo basado en la caja de la cama.
        if (objetos.TryGetValue("cama", out var camaI) && camaI)
        {
            var bc = new Bounds(); bool ini = false;
            foreach (var c in camaI.GetComponentsInChildren<Collider>())
            {
                if (!ini) { bc = c.bounds; ini = true; } else bc.Encapsulate(c.bounds);
            }
            if (!ini) bc = Caja(camaI.gameObject);
            // The long side is the bed's axis. For example, 1.4 × 2.1 with 2.1 on z gives z. A tie
            // also picks z.
            bool zPasa = bc.size.z >= bc.size.x;
            Vector3 eje = zPasa ? Vector3.forward : Vector3.right;
            float mitad = zPasa ? bc.extents.z : bc.extents.x;
            // Both rays start 0.4 above the bed's centre, along the long axis. A miss counts as 9,
            // beyond the 4 m reach, so a side with a wall hit always beats an open side.
            float dA = Physics.Raycast(bc.center + Vector3.up * 0.4f, eje, out var hA, 4f, ~0, QueryTriggerInteraction.Ignore) ? hA.distance : 9f;
            float dB = Physics.Raycast(bc.center + Vector3.up * 0.4f, -eje, out var hB, 4f, ~0, QueryTriggerInteraction.Ignore) ? hB.distance : 9f;
            // La cabecera va por la almohada si hay una dentro de la caja de la cama y apartada del centro.
            Vector3 cabFm = dA < dB ? eje : -eje;
            Transform pilla = null;
            foreach (var t in FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t.name == "Almohada") { pilla = t; break; }
            // Expand grows the size, so each horizontal side moves out by half of EXTRA_SUSTO. The
            // height is irrelevant, because the test below uses the bed's centre height.
            var cajaCama = bc; cajaCama.Expand(new Vector3(EXTRA_SUSTO, 4f, EXTRA_SUSTO));
            // The pillow must sit at least 0.15 m from the centre along the long axis. A pillow in
            // the middle gives no direction.
            if (pilla && cajaCama.Contains(new Vector3(pilla.position.x, bc.center.y, pilla.position.z))
                      && Mathf.Abs(Vector3.Dot(pilla.position - bc.center, eje)) > 0.15f)
            {
                cabFm = Vector3.Dot(pilla.position - bc.center, eje) > 0 ? eje : -eje;
                Debug.Log($"[Dormir] cabecera por la almohada: {cabFm} (el rayo antiguo decía {((dA < dB) ? eje : -eje)})");
            }
            else
            {
                // Sin almohada en la caja: la cabecera va hacia el lado con la pared más cerca.
                var llena = GameObject.Find("Casa_llena_1811");
                cabFm = DistDoblada(eje, camaI, bc, llena) < DistDoblada(-eje, camaI, bc, llena) ? eje : -eje;
                Debug.Log($"[Dormir] cabecera por la pared: {cabFm}");
            }
            var cab = cabFm;
            Vector3 pie = -cabFm;

            // Altura del colchón: el primer impacto de arriba abajo que no sea del jugador, acotado a la caja.
            float suelo = bc.center.y;
            // RaycastAll returns hits in no set order, so they are sorted to take the nearest one
            // that isn't the player.
            foreach (var hG in Physics.RaycastAll(new Vector3(bc.center.x, bc.max.y + 0.6f, bc.center.z),
                                   Vector3.down, 2f, ~0, QueryTriggerInteraction.Ignore)
                                 .OrderBy(h => h.distance))
                if (!hG.collider.GetComponentInParent<Jugador>()) { suelo = hG.point.y; break; }
            // The mattress is kept between 0.3 and 0.75 above the bottom of the box. With the box
            // bottom at 0, a hit at 0.9 becomes 0.75.
            suelo = Mathf.Clamp(suelo, bc.min.y + 0.3f, bc.min.y + 0.75f);

            // The head sits 0.2 above the mattress and 0.38 in from the head end. With mitad 1.0,
            // that is 0.62 from the centre.
            Vector3 cabeza = new Vector3(bc.center.x, suelo + 0.2f, bc.center.z) + cab * (mitad - 0.38f);
            Vector3 lat = Vector3.Cross(Vector3.up, pie);
            // Se sienta por el lado de la cama donde está el jugador.
            if (Vector3.Dot((j.transform.position - bc.center), lat) < 0) lat = -lat;
            // The seat is 0.62 above the mattress, 0.12 in from the side edge and a quarter of
            // mitad toward the head.
            Vector3 sentado = new Vector3(bc.center.x, suelo + 0.62f, bc.center.z) + lat * ((zPasa ? bc.extents.x : bc.extents.z) - 0.12f) + cab * (mitad * 0.25f);

            // The up vector is the head direction, so the top of the view points at the headboard
            // while lying down.
            var mirTecho = Quaternion.LookRotation(Vector3.up * 0.95f + pie * 0.3f, cab);
            var haciaCuarto = Quaternion.LookRotation(Vector3.up * 0.45f + pie * 0.75f + lat * 0.45f, Vector3.up);
            var pa = cam.position; var ra = cam.rotation;
            // El asiento: a un lado de la cama, mirando hacia fuera. Primero se sienta y solo después se tumba.
            var mirSent = Quaternion.LookRotation((lat * 0.9f + Vector3.down * 0.25f).normalized, Vector3.up);

            // The camera is moved directly, so the controller stays off until the bed sequence
            // ends.
            var cc = j.GetComponent<CharacterController>(); cc.enabled = false;
            if (Prueba.Activa) Prueba.Aviso = "dormir_0";
            // Fase 1: sentarse al borde.
            for (float t = 0; t < 1f; t += Time.deltaTime / 0.9f)
            {
                float u = Mathf.SmoothStep(0, 1, t);
                cam.position = Vector3.Lerp(pa, sentado, u);
                cam.rotation = Quaternion.Slerp(ra, mirSent, u);
                yield return null;
            }
            yield return new WaitForSeconds(0.35f);
            if (Prueba.Activa) Prueba.Aviso = "dormir_1";
            // Fase 2: tumbarse.
            for (float t = 0; t < 1f; t += Time.deltaTime / 1.5f)
            {
                float u = Mathf.SmoothStep(0, 1, t);
                // Adds a small arc that peaks 5 cm higher halfway through lying down.
                cam.position = Vector3.Lerp(sentado, cabeza, u) + Vector3.up * (Mathf.Sin(u * Mathf.PI) * 0.05f);
                cam.rotation = Quaternion.Slerp(mirSent, mirTecho, u);
                yield return null;
            }
            if (Prueba.Activa) Prueba.Aviso = "dormir_2";
            // Escucha: mirada al techo y se va girando hacia la habitación.
            for (float t = 0; t < 2.6f; t += Time.deltaTime)
            {
                float u = Mathf.SmoothStep(0, 1, t / 2.6f);
                // A breathing sway of 8 mm.
                cam.position = cabeza + Vector3.up * (Mathf.Sin(t * 1.6f) * 0.008f);
                // It only turns 40% of the way toward the room.
                cam.rotation = Quaternion.Slerp(mirTecho, haciaCuarto, u * 0.4f);
                yield return null;
            }
            yield return Fundido.I.A(0.85f, 0.7f);
            yield return Fundido.I.A(0.2f, 0.6f);
            yield return Fundido.I.A(1f, 2.2f);
            yield return new WaitForSeconds(1.2f);
            // The controller is restored only after the camera is back in place.
            cam.localPosition = p0; cam.localRotation = Quaternion.identity; cc.enabled = true;
            yield break;
        }

        // The fade is not awaited, so it runs alongside the 4 s sink.
        StartCoroutine(Fundido.I.A(1f, 4f));
        for (float t = 0; t < 1f; t += Time.deltaTime / 4f)
        {
            float u = Mathf.SmoothStep(0, 1, t);
            cam.localPosition = Vector3.Lerp(p0, p0 + new Vector3(0, -0.9f, 0), u);
            cam.localRotation = Quaternion.Slerp(r0, Quaternion.Euler(-55, 0, 0), u);
            yield return null;
        }
        yield return new WaitForSeconds(1.5f);
        cam.localPosition = p0; cam.localRotation = Quaternion.identity;
    }

    IEnumerator Llegar(string es, string en, Transform sitio, float radio)
    {
        Tareas.I.Nueva(es, en);
        PruebaSitio = sitio;
        while (sitio && Distancia(sitio) > radio) yield return null;
        PruebaSitio = null;
        Tareas.I.Hecha(es);
    }

    // Lo que hay de la cama a la pared por dir, con dos rayos desde el centro de la cama (a 0.4 y a 1.2 de
    // alto) y sumados: un rayo solo se cuela por un hueco. No cuentan la cama, los muebles de la casa llena,
    // el jugador ni los disparadores; un rayo sin pared vale 9, como en Dormir.
    float DistDoblada(Vector3 dir, Interactuable cama, Bounds bc, GameObject llena)
    {
        float suma = 0f;
        foreach (float alto in new[] { 0.4f, 1.2f })
        {
            float d = 9f;
            foreach (var h in Physics.RaycastAll(bc.center + Vector3.up * alto, dir, 4f, ~0, QueryTriggerInteraction.Ignore)
                                 .OrderBy(q => q.distance))
            {
                Transform t = h.collider.transform;
                if (t.IsChildOf(cama.transform) || (llena && t.IsChildOf(llena.transform)) || h.collider.GetComponentInParent<Jugador>()) continue;
                d = h.distance; break;
            }
            suma += d;
        }
        return suma;
    }

    float Distancia(Transform t)
    {
        var d = t.position - Jugador.I.transform.position; d.y = 0;
        return d.magnitude;
    }

    void D(string es, string en, float dur = 0)
    {
        Narrador.I.Decir(es, en, Voz(Slug(en)), dur);
    }

    // Voz pregrabada: en español primero la carpeta Voces_ES y, si no está, la de Voces.
    public static AudioClip Voz(string slug)
    {
        if (!Idioma.Ingles) { var e = Resources.Load<AudioClip>("Voces_ES/" + slug); if (e != null) return e; }
        return Resources.Load<AudioClip>("Voces/" + slug);
    }

    // El archivo sale de la frase en inglés, así que debe ser el mismo en todos los idiomas:
    // minúsculas, solo letras y cifras, separado por guiones bajos y cortado a 48 caracteres.
    public static string Slug(string en)
    {
        var b = new System.Text.StringBuilder(); bool sep = false;
        foreach (char c in en.ToLowerInvariant())
        {
            // For example, "Close the door!" becomes "close_the_door". Leading and trailing
            // separators never add an underscore.
            if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
            { if (sep && b.Length > 0) b.Append('_'); b.Append(c); sep = false; }
            else sep = true;
            // The loop stops as soon as 48 characters are reached, so the slug is never longer
            // than 48.
            if (b.Length >= 48) break;
        }
        return b.ToString();
    }

    IEnumerator Callar()
    {
        while (Narrador.I.Hablando) yield return null;
    }

    // Hueso de la cabeza si es un humanoide; si no, un hijo llamado como la cabeza.
    static Transform Cabeza(GameObject g)
    {
        if (!g) return null;
        var anim = g.GetComponentInChildren<Animator>();
        if (anim && anim.isHuman) { var h = anim.GetBoneTransform(HumanBodyBones.Head); if (h) return h; }
        foreach (var t in g.GetComponentsInChildren<Transform>())
        {
            var n = t.name.ToLowerInvariant();
            if (n == "head" || n.EndsWith(":head") || n == "cabeza") return t;
        }
        // Sin hueso de cabeza: punto fijo a la altura de los ojos (1,6 m sobre el origen del modelo).
        var spot = g.transform.Find("Foco_cabeza");
        if (!spot)
        {
            spot = new GameObject("Foco_cabeza").transform;
            spot.SetParent(g.transform, false);
            spot.localPosition = Vector3.up * 1.6f;
        }
        return spot;
    }

    void Enfocar(GameObject quien)
    {
        if (Jugador.I) Jugador.I.Foco = Cabeza(quien);
    }

    void Desenfocar() { if (Jugador.I) Jugador.I.Foco = null; }

    IEnumerator Responder(params (string es, string en)[] ops)
    {
        yield return Callar();
        yield return Narrador.I.Elegir(ops.Select(o => o.es).ToArray(), ops.Select(o => o.en).ToArray());
        // A negative Elegido picks the first option. ops must hold at least one entry.
        eleccion = Mathf.Max(0, Narrador.I.Elegido);
        D(ops[eleccion].es, ops[eleccion].en);
    }

    static AudioClip S(string n) => Resources.Load<AudioClip>("Sonidos/" + n);

    void Sonar(AudioClip c, float v = 1)
    {
        if (!c || !efectos) return;
        efectos.PlayOneShot(c, v);
        // Los sustos suenan reforzados y la lluvia se afloja para que se oigan.
        if (SONIDOS_SUSTO.Contains(c.name))
        {
            // The clip plays twice: once at v, and once more scaled by EXTRA_SUSTO.
            efectos.PlayOneShot(c, v * EXTRA_SUSTO);
            if (Lluvia.I) Lluvia.I.Aflojar(0.35f, 1.6f, 3f);   // que el susto no se lo coma el aguacero
        }
    }

    void Sonar(string n, float v = 1)
    {
        // El estado del botón sale aquí: los timbres los llaman el guion, la cinemática y el Diario
        // por igual, y este es el único sitio por donde pasan a la vez.
        if (n == "telefono_marcar" || n == "telefono_suena") Narrador.Telefono = true;
        else if (n == "telefono_colgar" || n == "telefono_comunica") Narrador.Telefono = false;
        Sonar(S(n), v);
    }

    // Sonido en el espacio (ascensor, golpes de la puerta…), como el pitido del coche.
    void SonarEn(string n, Vector3 p, float v = 1)
    {
        var c = S(n); if (!c) return;
        // This is a throwaway object, destroyed 0.2 s after the clip ends.
        var o = new GameObject("Sonido_" + n) { transform = { position = p } };
        var a = o.AddComponent<AudioSource>();
        a.clip = c; a.spatialBlend = 1; a.volume = v;
        a.minDistance = 2;
        a.maxDistance = 40;
        a.rolloffMode = AudioRolloffMode.Logarithmic;
        if (SONIDOS_SUSTO.Contains(n))
        {
            // Los sustos se oyen de más lejos, con un refuerzo sin espacializar y la lluvia aflojada.
            a.minDistance = 7; a.maxDistance = 55;
            // A non-spatial copy at 30% volume, so the scare is heard wherever the listener is.
            if (efectos) efectos.PlayOneShot(c, v * 0.3f);
            if (Lluvia.I) Lluvia.I.Aflojar(0.35f, 1.6f, 3f);
        }
        a.Play();
        Destroy(o, c.length + 0.2f);
    }

    void Ambiente(string n, float v = 0.5f)
    {
        if (!ambiente) return;
        AudioClip c = string.IsNullOrEmpty(n) ? null : S(n);
        // The chained assignment also publishes the ratio to Lluvia.Amb. The default pref 0.7
        // gives 1, and 0.35 gives 0.5, so v = 0.5 plays at 0.25. Anything above 0.7 clamps to 1.
        v *= Lluvia.Amb = Mathf.Clamp01(PlayerPrefs.GetFloat("vol_ambiente", 0.7f) / 0.7f);
        // The same clip that is already playing only gets its volume changed, so it never
        // restarts. An empty name gives a null clip and stops the source.
        if (ambiente.clip == c && ambiente.isPlaying) { ambiente.volume = v; return; }
        ambiente.clip = c; ambiente.volume = v; ambiente.loop = true;
        if (c) ambiente.Play(); else ambiente.Stop();
    }

    void Glitch(float v)
    {
        if (vhs) vhs.SetFloat("_Glitch", v);
    }

    IEnumerator Tiron(float fuerza = 1, float seg = 0.35f)
    {
        for (float t = 0; t < seg; t += Time.deltaTime)
        {
            Glitch(fuerza * (1 - t / seg) * UnityEngine.Random.Range(0.6f, 1f));
            yield return null;
        }
        Glitch(0);
    }

    // Objetos que cambian de sitio según el capítulo: la mecedora gira y la foto de la cómoda queda tumbada.
    void CambiosDeSitio(int cap)
    {
        Transform T(string n) => Buscar(n);
        var mecedora = T("Mecedora");
        // The Movido marker makes each change happen only once per object, however often this
        // runs.
        if (mecedora && cap >= 2 && !mecedora.GetComponent<Movido>())
        {
            mecedora.gameObject.AddComponent<Movido>();
            mecedora.RotateAround(Caja(mecedora.gameObject).center, Vector3.up, 38f);
        }
        var foto = T("Foto_comoda");
        if (foto && cap >= 4 && !foto.GetComponent<Movido>())
        {
            foto.gameObject.AddComponent<Movido>();
            var antes = Caja(foto.gameObject);
            // The photo tips 88° about its bottom edge. It is then lifted so its new lowest point
            // sits 4 mm above the old one.
            foto.RotateAround(new Vector3(antes.center.x, antes.min.y, antes.center.z), foto.right, 88f);
            var despues = Caja(foto.gameObject);
            foto.position += Vector3.up * (antes.min.y - despues.min.y + 0.004f);
        }
    }

    IEnumerator AvisoRifle(Vector3 donde)
    {
        // Solo cuenta si lo tiene delante y cerca.
        const string es = "El rifle... Estaba sobre la chimenea.", en = "The rifle... It was above the fireplace.";
        var j = Jugador.I;
        while (true)
        {
            var d = donde - j.camara.position;
            // It only fires within 4.5 m and 30° of the view. There is no timeout, so it waits
            // indefinitely.
            if (d.magnitude < 4.5f && Vector3.Angle(j.camara.forward, d) < 30f) break;
            yield return null;
        }
        D(es, en);
    }

    IEnumerator SilencioAntes(float seg)
    {
        // Baja el ambiente, espera en silencio y lo vuelve a subir.
        float v0 = ambiente ? ambiente.volume : 0;
        SonidoAmbiente.Mudo = true;
        // Fades out over 1.2 s. It fades back over 3 s to the volume read at the start.
        for (float t = 0; t < 1.2f; t += Time.deltaTime) { if (ambiente) ambiente.volume = Mathf.Lerp(v0, 0, t / 1.2f); yield return null; }
        yield return new WaitForSeconds(seg);
        SonidoAmbiente.Mudo = false;
        for (float t = 0; t < 3; t += Time.deltaTime) { if (ambiente) ambiente.volume = Mathf.Lerp(0, v0, t / 3); yield return null; }
    }

    void TroncosHogar(bool on)
    {
        var m = GameObject.Find("Morillos");
        if (!m) return;                       // la prefab no existe en todos los cortes
        foreach (var r in m.GetComponentsInChildren<Renderer>(true))
            if (r.name.StartsWith("Tronco")) r.enabled = on;   // solo los leños; la cesta y las piñas se quedan
    }

    void Apagon()   // se apagan las velas; el fuego, si sigue encendido, queda en rescoldo
    {
        Llamas(false);
        // 1.2 is the embers level; Fuego(true) uses 6.
        if (luzFuego && luzFuego.enabled) FuegoFuerza(1.2f);
    }

    // Intensidad del fuego sirviéndose del parpadeo, que multiplica sobre su propia base: asignarle
    // luzFuego.intensity suelto lo pisaba el parpadeo.
    void FuegoFuerza(float i)
    {
        if (!luzFuego) return;
        var p = luzFuego.GetComponent<Parpadeo>();
        if (p != null) p.Base = i; else luzFuego.intensity = i;
    }

    static bool EsLlama(Light b)
    { var p = b.GetComponent<Parpadeo>(); return p != null && p.llama; }

    void Luces(bool on)
    {
        lucesEncendidas = on;
        if (Reflejos.I) Reflejos.I.Refrescar();
        // Flame lights are left to Llamas(), so lamps and candles switch independently.
        foreach (var b in bombillas) if (b && !EsLlama(b))
        {
            b.enabled = on;
            // Y la parte visible de la lámpara, encendida o apagada.
            var v = b.GetComponentInChildren<LamparaVis>();
            if (v != null) v.Poner(on);
        }
    }

    void Llamas(bool on)   // velas y demás luces de llama
    {
        if (Reflejos.I) Reflejos.I.Refrescar();
        foreach (var b in bombillas) if (b && EsLlama(b))
        {
            b.enabled = on;
            var v = b.GetComponentInChildren<LamparaVis>();
            if (v != null) v.Poner(on);
        }
    }

    void Fuego(bool on)
    {
        if (luzFuego) { luzFuego.enabled = on; if (on) FuegoFuerza(6f); }
        if (on) TroncosHogar(true);   // que se vean los leños, no solo las llamas
        else Llamas(false);   // las velas son del fuego: si la chimenea se apaga, fuera
        if (llamas) { if (on) llamas.Play(); else llamas.Stop(); }
        // An already playing crackle is not restarted.
        if (fuegoAudio) { if (on && !fuegoAudio.isPlaying) fuegoAudio.Play(); else if (!on) fuegoAudio.Stop(); }
    }

    // Coloca al jugador en el sitio, con el CharacterController apagado mientras se mueve.
    void Poner(Transform t)
    {
        if (!t) return;
        var j = Jugador.I;
        var cc = j.GetComponent<CharacterController>(); cc.enabled = false;
        // Only the yaw is kept; pitch and roll are dropped.
        j.transform.SetPositionAndRotation(new Vector3(t.position.x, t.position.y, t.position.z), Quaternion.Euler(0, t.eulerAngles.y, 0));
        // Syncs the new transform to physics before the controller is re-enabled at it.
        Physics.SyncTransforms();
        cc.enabled = true;
    }

    void LateUpdate()
    {
        // Falls back to the tripod camera when there is no main camera.
        var cm = Camera.main; if (!cm && camaraTripode && camaraTripode.enabled) cm = camaraTripode;
        if (!cm) return;
        var p = cm.transform.position;
        bool abajo = p.y < -0.6f;
        bool cubierto = abajo || Physics.Raycast(p + Vector3.up * 0.2f, Vector3.up, 6f, ~0, QueryTriggerInteraction.Ignore);
        bool fuera = !abajo && p.y > 3f && cubierto;
        bool dentro = coche && coche.Conduciendo;
        bool solar = luna && luna.enabled;
        // The car wins over everything. Otherwise below -0.6 comes first, then high and covered,
        // then covered, then open. For example: under a roof, moon on, lamps on gives 0.36.
        float objetivo = dentro ? 0.7f : abajo ? (lucesEncendidas ? 0.16f : 0.11f)
            : fuera ? (solar ? 0.26f : 1.2f)
            : cubierto ? (solar ? (lucesEncendidas ? 0.36f : 0.16f) : 1.45f) : (solar ? 1.0f : 1.15f);
        // This moves at 0.8 per second, so going from 0.16 to 1.0 takes about 1.05 s.
        factorAmb = Mathf.MoveTowards(factorAmb, objetivo, Time.deltaTime * 0.8f);
        // PruebaLuz vale 1 salvo en las capturas de prueba.
        RenderSettings.ambientLight = ambienteFuera * factorAmb * PruebaLuz;
        SeguirLucesAtico();   // van con el jugador para que el encendido se vea hasta arriba
        // La sonda ambiental sigue al color ambiente.
        var h = default(UnityEngine.Rendering.SphericalHarmonicsL2);
        h.AddAmbientLight(RenderSettings.ambientLight);
        RenderSettings.ambientProbe = h;
        // Sin luna, algo más de exposición; más aún bajo techo.
        if (ajusteColor)
        {
            float obj = luna && luna.enabled ? expBase : expBase + (abajo ? 0.1f : cubierto ? 0.25f : 0.1f);
            ajusteColor.postExposure.value = Mathf.MoveTowards(ajusteColor.postExposure.value, obj, Time.deltaTime * 0.7f);
        }
    }

    void Cielo()
    {
        // Niebla siempre: el horizonte se funde con el fondo.
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        // Sin skybox: las cámaras borran con el color de la niebla.
        RenderSettings.skybox = null;
        // Camera.main may be null and is skipped.
        foreach (var c in new[] { Camera.main, camaraTripode })
        {
            if (!c) continue;
            c.clearFlags = CameraClearFlags.SolidColor;
            c.backgroundColor = RenderSettings.fogColor;
            c.farClipPlane = 170;
        }
    }

    void CieloColores(Color h, Color m, Color c, Light astro, Color astroCol,
        float estrellas, float nubes, float niebla)
    {
        if (Reflejos.I) Reflejos.I.Refrescar();
        if (!CieloCupula.I) return;
        // The direction toward the light is the opposite of its forward. Without a light, a fixed
        // direction is used.
        var dir = astro ? -astro.transform.forward : new Vector3(0.3f, 0.2f, 1f);
        CieloCupula.I.Poner(h, m, c, dir, astroCol, estrellas, nubes);
        RenderSettings.fogColor = h * niebla;
        foreach (var cam in new[] { Camera.main, camaraTripode })
            if (cam) cam.backgroundColor = h;
    }

    void LucesVentana(Color c, float i)
    {
        // The list is filled on the first call only, including inactive lights. Lights created
        // later are not included.
        if (lucesVentana == null)
            lucesVentana = FindObjectsByType<Light>(FindObjectsInactive.Include)
                .Where(l => l.name == "Luz_ventana").ToArray();
        foreach (var l in lucesVentana)
            if (l) { l.color = c; l.intensity = i; l.enabled = i > 0.01f; }
    }

    void Atardecer()   // sol bajo y anaranjado, ventanas encendidas
    {
        Escenario("Dia");
        if (sol) { sol.enabled = true; sol.color = new Color(1.0f, 0.62f, 0.38f); sol.intensity = 1.5f;
            sol.transform.rotation = Quaternion.Euler(16, 215, 0); sol.shadowStrength = 0.5f; }
        LuzPasillo(false);
        if (luna) luna.enabled = false;
        RenderSettings.ambientLight = new Color(0.52f, 0.42f, 0.44f);
        LucesVentana(new Color(1f, 0.7f, 0.5f), 2.6f);
        RenderSettings.fogColor = new Color(0.32f, 0.24f, 0.22f);
        RenderSettings.fogDensity = 0.025f;
        Ambiente("viento_bosque", 0.35f);
        // LateUpdate rebuilds ambientLight from ambienteFuera times factorAmb every frame. The
        // colour set above only lasts if it is stored here, after being assigned.
        ambienteFuera = RenderSettings.ambientLight;
        Cielo();
        // Cielo anaranjado con el sol bajo.
        CieloColores(new Color(0.95f, 0.47f, 0.24f), new Color(0.48f, 0.26f, 0.42f),
            new Color(0.09f, 0.09f, 0.22f), sol, new Color(1f, 0.55f, 0.28f), 0f, 0.6f, 0.45f);
    }
}
