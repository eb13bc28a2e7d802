using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;

// Directora de la noche: construye la casa, la noche y el primer relato.
public partial class Guion : MonoBehaviour
{
    IEnumerator VerGrabacion() // la cinta de 1994: el abuelo en el bosque
    {
        Jugador j = Jugador.I; j.Bloqueado = true;
        CamaraVHS cm = CamVHS();
        // por si acaso no hubiera cinta: un barrido inventado desde el trípode
        var P = new List<Vector3>(); var R = new List<Quaternion>(); var F = new List<float>();
        // A recorded path is used only when it has more than 60 samples; otherwise 300 samples are
        // made up around the tripod, or around the player if there is none.
        if (cm && cm.posiciones.Count > 60) { P.AddRange(cm.posiciones); R.AddRange(cm.giros); F.AddRange(cm.fovs); }
        else
        {
            Vector3 ancla = camaraTripode ? camaraTripode.transform.position : j.transform.position;
            Quaternion giro = camaraTripode ? camaraTripode.transform.rotation : j.transform.rotation;
            for (int i = 0; i < 300; i++)
            {
                // The yaw eases from -28 to 26 degrees, with a double SmoothStep slowing both
                // ends, plus two layers of Perlin wobble.
                float tt = i / 299f, ang = Mathf.Lerp(-28, 26, Mathf.SmoothStep(0, 1, Mathf.SmoothStep(0, 1, tt))) + (Mathf.PerlinNoise(i * .018f, 3.1f) - .5f) * 5 + (Mathf.PerlinNoise(i * .11f, 7.7f) - .5f) * .8f;
                float gy = (Mathf.PerlinNoise(5.3f, i * .016f) - .5f) * 3.5f + Mathf.Sin(i * .05f * 6.2832f / 4) * .35f + (Mathf.PerlinNoise(i * .12f, 1.9f) - .5f) * EXTRA_SUSTO;
                float gz = (Mathf.PerlinNoise(i * .014f, 9.4f) - .5f) * 3f;
                Vector3 des = new Vector3((Mathf.PerlinNoise(i * .02f, 4.4f) - .5f) * .06f, Mathf.Sin(i * .05f * 6.2832f / 4) * .012f, 0);
                P.Add(ancla + giro * des); R.Add(giro * Quaternion.Euler(gy, ang, gz)); F.Add(55);
            }
        }
        // en qué fotograma está el abuelo y en qué punto del bosque
        int k = Mathf.Clamp(Mathf.RoundToInt(P.Count * .55f), 5, P.Count - 5);
        Vector3 p = Vector3.zero; bool donde = false;
        var arboles = new List<Vector3>();
        GameObject bos = GameObject.Find("Bosque");
        if (bos) foreach (Transform a in bos.transform) if (a.name.StartsWith("Pino")) arboles.Add(a.position);
        // Frames are tried alternately after and before k, spreading outwards: n = 0, 1, 2, 3
        // gives k, k - 3, k + 6, k - 9, clamped to stay 5 frames inside the path.
        for (int n = 0; n < 60 && !donde; n++) // de cerca a lejos de aquel momento del camino
        {
            // más adelante en el camino, hacia donde mira la cámara
            int m = Mathf.Clamp(k + (n % 2 == 0 ? 1 : -1) * n * 3, 5, P.Count - 5);
            Vector3 hacia = R[m] * Vector3.forward; hacia.y = 0; if (hacia.sqrMagnitude < .01f) continue; hacia.Normalize();
            for (float d = 28; d >= 14 && !donde; d -= 2)
            {
                // The lateral offset (n % 3) - 1 moves the probe 3 m left, none or 3 m right; the
                // ray starts 60 m up and reaches 80 m below the guess.
                Vector3 t = P[m] + hacia * d + Vector3.Cross(Vector3.up, hacia) * ((n % 3) - 1) * 3 + Vector3.up * 60;
                if (!Physics.Raycast(t, Vector3.down, out RaycastHit g, 140, ~0, QueryTriggerInteraction.Ignore)) continue;
                if (BajoTechoEn(g.point)) continue;
                // el suelo recortado (las cuevas) no vale para estar el abuelo de pie
                Bounds sb = g.collider.bounds;
                // Colliders other than terrain that are under 40 m across in both x and z are
                // refused.
                if (!(g.collider is TerrainCollider) && sb.size.x < 40 && sb.size.z < 40) continue;
                if (Physics.CheckCapsule(g.point + Vector3.up * .5f, g.point + Vector3.up * 2.3f, EXTRA_SUSTO, ~0, QueryTriggerInteraction.Ignore)) continue;
                // a más de nueve metros del recorrido de la cámara
                bool cerca = false;
                // 81 is 9 m squared, measured flat against every sample of the path, not just
                // frame m.
                foreach (Vector3 a in P) { Vector3 q = a - g.point; q.y = 0; if (q.sqrMagnitude < 81) { cerca = true; break; } }
                if (cerca) continue;
                // The ground must lie within 3 m of the camera height minus 1.5 m.
                if (Mathf.Abs(g.point.y - (P[m].y - 1.5f)) > 3f) continue; // no encaramado a una roca
                if (Physics.Linecast(P[m], g.point + Vector3.up * 1.5f, out _, ~0, QueryTriggerInteraction.Ignore)) continue;
                // que nada se cruce entre la cámara y el cuerpo
                bool tronco = false;
                foreach (float a in new float[] { 1.5f, 1f })
                {
                    // The sweep is shortened by EXTRA_SUSTO so that it ends before the body's own
                    // spot and only things in between count.
                    Vector3 d1 = g.point + Vector3.up * a - P[m]; float lon = d1.magnitude - EXTRA_SUSTO;
                    if (Physics.SphereCast(P[m], .45f, d1.normalized, out _, lon, ~0, QueryTriggerInteraction.Ignore)) { tronco = true; break; }
                }
                if (tronco) continue;
                if (Obstruido(P[m], g.point)) continue;
                p = g.point; k = m; donde = true; break;
            }
        }
        // Without a tripod camera nothing is shown, and the player has to be unlocked before
        // leaving.
        if (!camaraTripode) { j.Bloqueado = false; yield break; }
        Sonar(sonidoRebobinar ? sonidoRebobinar : S("cinta_rebobinar"), 1f);
        yield return Fundido.I.A(1f, .5f);
        Camera jc = j.camara.GetComponent<Camera>(); var tc = camaraTripode;
        // The tripod's pose and field of view are kept so that they can be put back after the
        // tape.
        Vector3 jp = tc.transform.position; Quaternion jg = tc.transform.rotation; float jf = tc.fieldOfView;
        AjustarTripode(); jc.enabled = false; tc.enabled = true;
        // en 1994 era de tarde
        Atardecer();
        Lluvia.I.Poner(.2f, false);
        if (sol) { sol.intensity = 2.6f; sol.transform.rotation = Quaternion.Euler(18, 200, 0); }
        ambienteFuera = new Color(.8f, .68f, .62f); RenderSettings.fogDensity = .007f;
        if (imitador && donde) // el abuelo, quieto donde se encontró sitio
        {
            imitador.SetActive(true);
            if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("quieto", 0); }
            imitador.transform.position = p;
            Silueta(imitador, true);
            luzAbueloCinta = new GameObject("Luz_abuelo_cinta").AddComponent<Light>();
            luzAbueloCinta.type = LightType.Point;
            luzAbueloCinta.color = new Color(.7f, .75f, .85f); luzAbueloCinta.intensity = 2.6f;
            luzAbueloCinta.range = 6; luzAbueloCinta.shadows = LightShadows.None;
            Vector3 hacia = P[k] - p; hacia.y = 0;
            luzAbueloCinta.transform.position = p + hacia.normalized * 1.6f + Vector3.up * 1.4f;
            hacia = P[k] - p; hacia.y = 0;
            // mirando hacia la cámara
            imitador.transform.rotation = Quaternion.LookRotation(hacia.normalized, Vector3.up);
        }
        Cinta.Modo = 2; cinta.Poner(new System.DateTime(1994, 11, 11, 18, 21, 0)); if (cm) cm.EfectoCinta(1, 0);
        if (vhs) { vhs.SetFloat("_Exposicion", 2.1f); vhs.SetFloat("_Grano", .012f); vhs.SetFloat("_Contraste", 1.35f); }
        Debug.Log("[Cinta] abuelo colocado=" + donde + " en " + p + " (fotograma " + k + " de " + P.Count + ", " + arboles.Count + " árboles comprobados)");
        if (imitador)
        {
            var ds = new System.Text.StringBuilder("[Cinta] imitador activo=" + imitador.activeInHierarchy + " pos=" + imitador.transform.position + " formas=" + (imit ? imit.formas.Length : -1));
            foreach (var r in imitador.GetComponentsInChildren<Renderer>(true))
                ds.Append(" | " + r.name + " en=" + r.enabled + " act=" + r.gameObject.activeInHierarchy + " c=" + r.bounds.center + " t=" + r.bounds.size);
            Debug.Log(ds.ToString());
        }
        Mirar(0);
        // una foto fija: se queda quieto
        if (imitador && donde) foreach (var an in imitador.GetComponentsInChildren<Animator>()) { an.Update(0); an.speed = 0; }
        if (vhs) vhs.SetFloat("_Cinta", 1);
        // Each path sample is 0.05 s of tape, so the 300 made-up samples play for 15 s; t / .05
        // below turns seconds into a fractional frame index.
        float ts = P.Count * .05f; Cinta.Duracion = ts; Cinta.Progreso = 0; Cinta.Reloj = 0;
        yield return Fundido.I.A(0, .4f);
        // reproduce la grabación tal cual
        for (float t = 0; t < ts; t += Time.deltaTime) { Mirar(t / .05f); Ojos(t / .05f); yield return null; }
        if (donde)
        {
            Cinta.Modo = 4;
            yield return new WaitForSeconds(.9f);
            // rebobina hasta un poco antes del abuelo
            Sonar(sonidoRebobinar ? sonidoRebobinar : S("cinta_rebobinar"), 1f); Cinta.Modo = 3;
            // Restarts 70 frames, 3.5 s, before the figure, or at the first frame when k is
            // smaller.
            int par = Mathf.Max(0, k - 70);
            if (vhs) vhs.SetFloat("_Rebobinar", 1);
            // Rewinds at five times speed, about 100 frames a second; from frame 299 back to a par
            // of 95 takes roughly 2 s.
            for (float t = P.Count - 1; t > par; t -= Time.deltaTime / .05f * 5)
            { Mirar(t); Ojos(t); Glitch(UnityEngine.Random.value < .15f ? .35f : .08f); yield return null; }
            Mirar(par); Ojos(par); if (vhs) vhs.SetFloat("_Rebobinar", 0);
            Glitch(.5f); yield return new WaitForSeconds(.08f);
            Glitch(0); Cinta.Modo = 4;
            yield return new WaitForSeconds(.5f);
            // y avanza despacio hasta el abuelo
            Cinta.Modo = 2;
            // Creeps forward at 0.8 times speed.
            for (float t = par; t < k; t += Time.deltaTime / .05f * .8f) { Mirar(t); Ojos(t); yield return null; }
            Mirar(k); Ojos(k);
            Cinta.Modo = 4;
            Sonar("estatica", .15f);
            yield return new WaitForSeconds(.7f);
            // se vuelve despacio hacia el abuelo
            Quaternion A = tc.transform.rotation; float fe = tc.fieldOfView;
            Vector3 mira = p + Vector3.up * 1.45f;
            Quaternion D = donde ? Quaternion.LookRotation(mira - tc.transform.position) : A;
            for (float t = 0; t < 3.2f; t += Time.deltaTime)
            {
                // Over 3.2 s the turn and the zoom down to a field of view of 9 share one
                // double-eased curve.
                float u = Mathf.SmoothStep(0, 1, Mathf.SmoothStep(0, 1, t / 3.2f));
                tc.transform.rotation = Quaternion.Slerp(A, D, u) * Quaternion.Euler(Mathf.Sin(t * 31) * .04f, 0, 0);
                // y cierra el zoom sobre él
                tc.fieldOfView = Mathf.Lerp(fe, 9, u);
                Glitch(.03f + u * .1f + (UnityEngine.Random.value < .03f ? .25f : 0)); yield return null;
            }
            // y un rato mirándolo, ya de cerca
            for (float t = 0; t < 2.4f; t += Time.deltaTime)
            { Glitch(.12f + Mathf.PerlinNoise(t * 7, 0) * .1f); yield return null; }
            // sigue la grabación sin dejar de mirarlo
            Cinta.Modo = 2; Glitch(0); float prim = k, casa = Mathf.Min(P.Count - 1, k + 36);
            // Plays on for at most 36 frames (1.8 s), never past the last frame; Mirar is not
            // called, so the camera stays turned towards the figure.
            for (float t = prim; t < casa; t += Time.deltaTime / .05f)
            {
                float segs = (t - prim) * .05f;
                tc.transform.rotation = D * Quaternion.Euler((Mathf.PerlinNoise(segs * .9f, 1.3f) - .5f) * .5f, (Mathf.PerlinNoise(2.7f, segs * .9f) - .5f) * .5f, 0);
                tc.fieldOfView = 9;
                Ojos(t);
                Glitch(.04f); yield return null;
            }
            Glitch(.8f); yield return new WaitForSeconds(.15f);
        }
        yield return Fundido.I.A(1, .1f);
        Glitch(0);
        if (vhs) { vhs.SetFloat("_Exposicion", 1.25f); vhs.SetFloat("_Grano", .018f); vhs.SetFloat("_Contraste", 1.08f); }
        if (luzAbueloCinta) Destroy(luzAbueloCinta.gameObject);
        if (cm) cm.EfectoCinta(0, 0); Cinta.Modo = 0; Cinta.Progreso = -1; Cinta.Reloj = -1; if (vhs) vhs.SetFloat("_Cinta", 0); tc.enabled = false; tc.transform.SetPositionAndRotation(jp, jg); tc.fieldOfView = jf; jc.enabled = true;
        if (imitador) { foreach (var an in imitador.GetComponentsInChildren<Animator>(true)) an.speed = 1; Silueta(imitador, false); imitador.SetActive(false); }
        Noche(); Lluvia.I.Poner(EXTRA_SUSTO, true);
        yield return new WaitForSeconds(.8f);
        yield return Fundido.I.A(0, .8f);
        // The player is released only after the fade back in.
        j.Bloqueado = false;

        // ¿Algún pino del bosque se cruza entre la cámara y el sitio? Se mira en planta, con los
        // troncos a menos de 1,1 m de la línea y entre 1 m de la cámara y el sitio.
        bool Obstruido(Vector3 desde, Vector3 hasta)
        {
            Vector3 linea = hasta - desde; linea.y = 0;
            float largo = linea.magnitude; if (largo < .01f) return false;
            linea /= largo;
            foreach (Vector3 pino in arboles)
            {
                Vector3 q = pino - desde; q.y = 0;
                float avance = Vector3.Dot(q, linea);
                if (avance <= 1 || avance >= largo) continue;
                if ((q - linea * avance).magnitude < 1.1f) return true;
            }
            return false;
        }
        // La cámara de la cinta en el fotograma f (con decimales, entre dos muestras): sitio, giro y
        // zoom grabados; y la barra y el reloj del vídeo en ese punto.
        void Mirar(float f)
        {
            int i0 = Mathf.Clamp(Mathf.FloorToInt(f), 0, P.Count - 1), i1 = Mathf.Min(i0 + 1, P.Count - 1);
            float u = Mathf.Clamp01(f - i0);
            tc.transform.SetPositionAndRotation(Vector3.Lerp(P[i0], P[i1], u), Quaternion.Slerp(R[i0], R[i1], u));
            tc.fieldOfView = Mathf.Lerp(F[i0], F[i1], u);
            Cinta.Progreso = Mathf.Clamp01(f / (P.Count - 1)); Cinta.Reloj = Mathf.Max(0, f) * .05f;
        }
        // Los ojos del abuelo siguen a la cámara: en el fotograma f está vuelto hacia donde ella estaba.
        void Ojos(float f)
        {
            if (!imitador || !donde) return;
            int i0 = Mathf.Clamp(Mathf.FloorToInt(f), 0, P.Count - 1), i1 = Mathf.Min(i0 + 1, P.Count - 1);
            Vector3 h = Vector3.Lerp(P[i0], P[i1], Mathf.Clamp01(f - i0)) - p; h.y = 0;
            if (h.sqrMagnitude > .01f) imitador.transform.rotation = Quaternion.LookRotation(h.normalized, Vector3.up);
        }
    }

    IEnumerator VolverConPasos() // de vuelta a la cabaña, con pasos detrás
    {
        if (!puntoPorche) yield break;
        Tareas.I.Nueva("Vuelve a la cabaña (F: linterna)", "Go back to the cabin (F: flashlight)");
        Jugador j = Jugador.I; var cc = j.GetComponent<CharacterController>();
        // Pasos de una persona andando por detrás de donde estás tú, más lentos que los tuyos.
        AudioClip pasos = S("pasos_hojas"); float tpaso = 0; GameObject sp = new GameObject("Pasos_detras");
        AudioSource fuentePasos = sp.AddComponent<AudioSource>(); fuentePasos.spatialBlend = 1; fuentePasos.maxDistance = 25;
        // Without a back door d stays at zero, but the loop reads it only when baja exists.
        Puerta baja = Trasera(); Vector3 d = baja ? Caja(baja.gameObject).center : Vector3.zero;
        Bounds casaV = CasaB(); casaV.Expand(new Vector3(7, 40, 7));
        Bounds cb = CasaB();
        Vector3 ejeP = Eje(puntoPorche.position - cb.center);
        float medioP = Mathf.Abs(Vector3.Dot(cb.extents, ejeP));
        if (Prueba.Activa) Debug.Log("[Vuelta] casa " + CasaB().min.ToString("0.0") + "-" + CasaB().max.ToString("0.0") + " trasera " + d.ToString("0.0") + " (pivote " + (baja ? baja.transform.position.ToString("0.0") : "-") + ")");
        float t0 = Time.time;
        // Ends near the porch (2.2 m), inside the house, within 2.4 m of the back door when there
        // is one, or on passing the front.
        while (Distancia(puntoPorche) > 2.2f && !DentroCasa() &&
               !(baja && DistanciaTrasera(d) < 2.4f) && !PasaFachada())
        {
            float vel = new Vector2(cc.velocity.x, cc.velocity.z).magnitude;
            // Follows 5 m behind when 40 m or more from the porch, closing in to 2.5 m at the
            // porch; at 20 m it is 3.75 m.
            sp.transform.position = j.transform.position - j.transform.forward * Mathf.Lerp(5f, 2.5f, 1f - Distancia(puntoPorche) / 40f) + Vector3.up * .2f;
            // Sounds only while moving faster than 0.3 m/s on the flat, every 0.36 s when running
            // or 0.52 s when walking, pitched slightly low.
            if (vel > .3f && Time.time > tpaso && pasos) { fuentePasos.pitch = Random.Range(.85f, .95f); fuentePasos.PlayOneShot(pasos, .9f); tpaso = Time.time + (j.Corriendo ? .36f : .52f); }
            yield return null;
        }
        Destroy(sp.gameObject);
        Debug.Log("[Vuelta] de vuelta a los " + (Time.time - t0).ToString("0.0") + " s en " + j.transform.position.ToString("0.0") + " (porche " + Distancia(puntoPorche).ToString("0.0") + " m, dentro " + DentroCasa() + ", bajo techo " + BajoTecho() + ")");
        // La tarea de volver se da por hecha.
        Tareas.I.Hecha("Vuelve a la cabaña (F: linterna)");

        // Distancia en planta del jugador a la puerta de atrás.
        float DistanciaTrasera(Vector3 puerta) { Vector3 v = puerta - j.transform.position; v.y = 0; return v.magnitude; }
        // ¿Ha pasado ya la fachada del porche? Delante de ella y cerca de la casa (en casaV).
        bool PasaFachada() => casaV.Contains(j.transform.position) && Vector3.Dot(j.transform.position - cb.center, ejeP) > medioP;
    }
}
