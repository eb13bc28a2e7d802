using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

// Guion de la partida: la cena, ajustes de muebles de la escena, la linterna,
// los cerrojos de las puertas, las huellas de barro y la radio de la cocina.
public partial class Guion : MonoBehaviour
{
    IEnumerator Cocinar()
    {
        objetos.TryGetValue("cena", out Interactuable olla);
        if (!olla) { yield return Tarea("Cena algo", "Eat something", "cena"); yield break; }
        // Sitio de la mesa de la cocina donde al final se deja la olla.
        Vector3 sitioMesa = olla.transform.position; Quaternion giroMesa = olla.transform.rotation;
        // 1) Echar las alubias en la olla
        ZonaViva("Olla_coger", Caja(olla.gameObject).center, Caja(olla.gameObject).size + new Vector3(0.3f, 0.3f, 0.3f), olla.transform);
        D("Tengo que calentar las alubias.", "I need to heat up the beans.");
        olla.accionES = "Echar las alubias en la olla"; olla.accionEN = "Pour the beans into the pot"; olla.activo = true;
        yield return Tarea("Echa las alubias en la olla (cocina)", "Pour the beans into the pot (kitchen)", "cena");
        Sonar("lata_abrir", 0.6f);
        if (lataMesa) lataMesa.SetActive(false);
        // 2) Fuego en la chimenea
        objetos.TryGetValue("fuego_olla", out Interactuable fuego);
        if (fuego)
        {
            // coger la olla de la mesa y dejarla en la lumbre
            olla.id = "olla_coger"; olla.accionES = "Coger la olla"; olla.accionEN = "Pick up the pot"; olla.activo = true;
            yield return Tarea("Coge la olla", "Pick up the pot", "olla_coger");
            Sostener(0.3f, olla.transform); Visible(olla.gameObject, false); olla.activo = false;
            fuego.accionES = "Poner la olla al fuego"; fuego.accionEN = "Put the pot on the fire"; fuego.activo = true;
            yield return Tarea("Pon la olla al fuego de la chimenea", "Put the pot over the fireplace", "fuego_olla");
            Soltar();
            olla.transform.position = fuego.transform.position; Visible(olla.gameObject, true);
            // The pot was just teleported and its solid colliders re-enabled. Without syncing, the
            // raycasts below would still see the old transforms.
            Physics.SyncTransforms();
            // apoyarla sobre lo que haya debajo
            Bounds b0 = Caja(olla.gameObject);
            // yApoyo starts 1 below the pot's base, so any surface hit by the rays counts. The
            // rays run from 0.5 above the centre and 2 down, and the pot's own colliders are
            // skipped. If nothing is hit, the pot sinks by 0.995.
            float yApoyo = b0.min.y - 1f;
            foreach (RaycastHit rayo in Physics.RaycastAll(b0.center + Vector3.up * 0.5f, Vector3.down, 2f, ~0, QueryTriggerInteraction.Ignore))
                if (!rayo.collider.transform.IsChildOf(olla.transform) && rayo.point.y > yApoyo) yApoyo = rayo.point.y;
            // Sits the base 5 mm above the highest hit. Example: base at 1.00 and hit at 0.80
            // moves the pot by -0.195.
            olla.transform.position += Vector3.up * (yApoyo - b0.min.y + 0.005f);
            Sonar("encender_fuego", 0.25f);
            yield return Barra("Calentando las alubias", "Heating the beans", 14f);
            // 3) coger la olla caliente y dejarla en la mesa de la cocina
            olla.id = "olla_lista"; olla.accionES = "Coger la olla"; olla.accionEN = "Take the pot"; olla.activo = true;
            yield return Tarea("Coge la olla del fuego", "Take the pot off the fire", "olla_lista");
            Sostener(0.3f, olla.transform); Visible(olla.gameObject, false); olla.activo = false;
            Interactuable mesa = ZonaViva("Mesa_dejar_olla", sitioMesa + Vector3.up * 0.10f, new Vector3(0.9f, 0.5f, 0.9f), null, "mesa_olla", "Dejar la olla", "Put the pot down");
            yield return Tarea("Deja la olla en la mesa de la cocina", "Put the pot on the kitchen table", "mesa_olla");
            Destroy(mesa.gameObject); Soltar();
            olla.transform.SetPositionAndRotation(sitioMesa, giroMesa); Visible(olla.gameObject, true);
        }
        // Reset to "cena" so later lookups and the no-chair branch use the original id.
        olla.activo = false;
        olla.id = "cena";
        // 4) Cena sentado en una silla de la cocina
        GameObject silla = null;
        // Takes the first "Silla_cocina*" found. The search order is unspecified.
        foreach (Transform tt in FindObjectsByType<Transform>(FindObjectsSortMode.None))
            if (tt.name.StartsWith("Silla_cocina")) { silla = tt.gameObject; break; }
        if (silla)
        {
            Bounds bs = Caja(silla);
            Interactuable mesa = ZonaViva("Silla_cenar", bs.center, bs.size + new Vector3(0.4f, 0.3f, 0.4f), null,
                "sentarse_cena", "Sentarse a cenar", "Sit down to eat");
            yield return Tarea("Siéntate a cenar", "Sit down and eat", "sentarse_cena");
            Destroy(mesa.gameObject);
            // Cena: fundido a negro, se le sienta mirando a la mesa y se vuelve a mostrar la escena
            Jugador j = Jugador.I; j.Bloqueado = true;
            // The CharacterController is turned off so the teleport is not overridden.
            CharacterController cc = j.GetComponent<CharacterController>(); cc.enabled = false;
            // Pose and camera are saved so they can be restored exactly after eating.
            Vector3 p0 = j.transform.position; Quaternion r0 = j.transform.rotation; Vector3 c0 = j.camara.localPosition; Quaternion cr0 = j.camara.localRotation;
            Vector3 hacia = sitioMesa - bs.center; hacia.y = 0f;
            yield return Fundido.I.A(1f, 0.4f);
            j.transform.SetPositionAndRotation(new Vector3(bs.center.x, bs.min.y, bs.center.z), Quaternion.LookRotation(hacia.normalized));
            j.camara.localPosition = new Vector3(0f, 1.15f, 0.1f); j.camara.localRotation = Quaternion.Euler(28f, 0f, 0f);
            j.Sentar(true, 28f);
            yield return Fundido.I.A(0f, 0.5f);
            StartCoroutine(SonidosComer(8f));
            yield return Barra("Cenando", "Eating", 8f);
            yield return Callar();
            yield return Fundido.I.A(1f, 0.4f);
            j.Sentar(false, 0f);
            j.transform.SetPositionAndRotation(p0, r0); j.camara.localPosition = c0; j.camara.localRotation = cr0;
            // Transforms are synced before the controller is re-enabled at the restored position.
            Physics.SyncTransforms(); cc.enabled = true; j.Bloqueado = false;
            yield return Fundido.I.A(0f, 0.5f);
        }
        else
        {
            olla.id = "comer"; olla.accionES = "Cenar"; olla.accionEN = "Eat"; olla.activo = true;
            yield return Tarea("Cena en la mesa de la cocina", "Eat at the kitchen table", "comer");
            yield return Barra("Cenando", "Eating", 6f);
        }
        olla.activo = false;
    }

    IEnumerator SonidosComer(float seg)
    {
        float fin = Time.time + seg;
        // A sound plays, then a wait of 0.9–1.8 s, until the end time.
        while (Time.time < fin) { Sonar("cuchara", Random.Range(0.25f, 0.45f)); yield return new WaitForSeconds(Random.Range(0.9f, 1.8f)); }
    }

    // Tarea que solo avanza con el tiempo real (barra que no se puede acelerar).
    IEnumerator Barra(string es, string en, float seg)
    {
        Tareas.I.Nueva(es, en);
        // Advances by frame time, so the length can't be shortened. The final call passes -1,
        // outside the 0–1 progress range.
        for (float t = 0f; t < seg; t += Time.deltaTime) { Narrador.I.Barra(es, en, t / seg); yield return null; }
        Narrador.I.Barra(es, en, -1f);
        Tareas.I.Hecha(es);
    }

    // --- Arbustos y matas de arándano: se oscurece el color de la hoja en los
    // materiales sin textura y en los que, con textura, son demasiado claros.
    void ColorMatas()
    {
        int n = 0;
        foreach (Renderer r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
        {
            bool mata = false;
            for (Transform t = r.transform; t != null; t = t.parent)
                if (t.name.StartsWith("Arbusto") || t.name.StartsWith("Mata_arandanos")) { mata = true; break; }
            if (!mata) continue;
            // materials returns per-renderer copies, so other renderers sharing a material keep it
            // unchanged.
            var mats = r.materials;
            foreach (Material m in mats)
            {
                if (!m || m.name.StartsWith("Arandano")) continue;     // las bayas se respetan
                bool sinTextura = !m.HasProperty("_BaseMap") || m.GetTexture("_BaseMap") == null;
                Color original = m.HasProperty("_BaseColor") ? m.GetColor("_BaseColor") : Color.white;
                // Textured leaves with grayscale at or below 0.6 are left unchanged.
                if (!sinTextura && original.grayscale <= 0.6f) continue;   // ya oscuros, se quedan
                if (m.HasProperty("_BaseColor"))
                    m.SetColor("_BaseColor", sinTextura ? new Color(0.13f, 0.20f, 0.10f) : new Color(0.42f, 0.50f, 0.38f));
                n++;
            }
            r.materials = mats;
        }
        Debug.Log("[Matas] materiales oscurecidos: " + n);
    }

    // Si un mueble cae medio dentro de otro, se desliza al hueco de suelo más
    // próximo, manteniendo su giro.
    void ApartarDe(string nombre, string otro)
    {
        GameObject g = GameObject.Find(nombre);
        if (!g) return;
        Transform otroT = null;
        // Only the first overlapping match is used. The piece itself, collectibles and objects
        // without renderers are ignored.
        foreach (Transform t in FindObjectsByType<Transform>(FindObjectsSortMode.None))
            if (t.name.StartsWith(otro) && t.GetComponentInChildren<Renderer>() && t != g.transform && !t.name.StartsWith("Coleccionable"))
                if (Caja(t.gameObject).Intersects(Caja(g))) { otroT = t; break; }
        if (!otroT) return;
        Physics.SyncTransforms();
        Bounds bo = Caja(otroT.gameObject), bm = Caja(g);
        // candidatos: tocando el objeto estorboso por todos los lados
        foreach (float frente in new[] { 0.15f, 0.25f, 0.35f })
            foreach (float ang in new[] { 0f, 180f, 90f, -90f, 45f, -45f, 135f, -135f })
            {
                Vector3 dir = Quaternion.Euler(0f, ang, 0f) * Vector3.right;
                // Puts the piece just clear of the obstacle. Example: extents 0.5 and 0.4 with
                // frente 0.15 gives 1.05 m from the obstacle centre. The smallest gap and the
                // straight sides are tried first.
                Vector3 p = new Vector3(bo.center.x, 0f, bo.center.z) + dir * (Mathf.Max(bo.extents.x, bo.extents.z) + Mathf.Max(bm.extents.x, bm.extents.z) + frente);
                if (!Physics.Raycast(new Vector3(p.x, bm.max.y + 0.4f, p.z), Vector3.down, out RaycastHit suelo, 1.2f, ~0, QueryTriggerInteraction.Ignore)) continue;
                // A spot needs flat floor (normal.y ≥ 0.85) within 8 cm of the piece's current
                // base, so it never climbs onto other furniture.
                if (suelo.normal.y < 0.85f || Mathf.Abs(suelo.point.y - bm.min.y) > 0.08f) continue;
                // Moves the bounds centre over the hit point and the base 3 mm above it. Rotation
                // is left as it is.
                g.transform.position += new Vector3(suelo.point.x - bm.center.x, suelo.point.y + 0.003f - bm.min.y, suelo.point.z - bm.center.z);
                Debug.Log("[Apartar] " + nombre + " fuera de " + otroT.name); return;
            }
    }

    // --- El sillón se coloca delante de la tele: se busca un hueco libre a un lado
    // de la tele (hacia el punto del salón) desde el que se vea la pantalla, y se
    // gira de cara a ella.
    void MoverSillon()
    {
        Transform sillon = Buscar("Sillon"), tele = Buscar("Tele");
        if (!sillon || !tele) return;
        Physics.SyncTransforms();
        Bounds cT = Caja(tele.gameObject), cS = Caja(sillon.gameObject);
        Vector3 haciaLado = (puntoSalon ? puntoSalon.position : cT.center + Vector3.forward) - cT.center;
        haciaLado.y = 0f;
        // el eje dominante hacia el punto del salón
        haciaLado = Mathf.Abs(haciaLado.x) > Mathf.Abs(haciaLado.z) ? new Vector3(Mathf.Sign(haciaLado.x), 0f, 0f) : new Vector3(0f, 0f, Mathf.Sign(haciaLado.z));
        // Cross(up, side) is the horizontal direction perpendicular to the side. The offsets d
        // slide along it.
        Vector3 haciaTele = Vector3.Cross(Vector3.up, haciaLado);       // desplazamiento lateral
        HashSet<Collider> propios = new HashSet<Collider>(sillon.GetComponentsInChildren<Collider>());
        float suelo = cS.min.y;
        float lado = Mathf.Max(cS.extents.x, cS.extents.z);
        // Distances are tried from the preferred 2.2 m outwards, offsets from the centre line
        // outwards. The first free spot with a clear view wins.
        foreach (float dist in new[] { 2.2f, 2.5f, 1.9f, 2.8f })
            foreach (float d in new[] { 0f, 0.4f, -0.4f, 0.8f, -0.8f })
            {
                Vector3 pivote = new Vector3(cT.center.x, suelo, cT.center.z) + haciaLado * dist + haciaTele * d;
                // que no choque con nada
                bool libre = true;
                // The box is lifted so its bottom is 0.1 above the floor, so the floor itself is
                // not counted. Example: extents.y 0.5 gives a box from 0.1 to 1.02. It is a square
                // of the chair's largest half-width, shrunk by 5%.
                foreach (Collider c in Physics.OverlapBox(pivote + Vector3.up * (cS.extents.y + 0.06f),
                    new Vector3(lado, cS.extents.y - 0.04f, lado) * 0.95f, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore))
                    if (!propios.Contains(c)) { libre = false; break; }
                if (!libre) continue;
                // que desde el asiento se vea la tele (sin nada en medio)
                Vector3 ojos = pivote + Vector3.up * 1.12f;
                bool ve = false;
                // The ray stops 0.3 short of the TV centre so the TV's far side is not reached.
                // Any hit that is neither the chair nor the TV sets the flag, and that spot is
                // rejected.
                foreach (RaycastHit h in Physics.RaycastAll(ojos, (cT.center - ojos).normalized, Vector3.Distance(ojos, cT.center) - 0.3f, ~0, QueryTriggerInteraction.Ignore))
                {
                    if (propios.Contains(h.collider) || h.collider.transform.IsChildOf(tele)) continue;
                    ve = true; break;
                }
                if (ve) continue;
                // encararlo hacia la tele y apoyarlo en el suelo
                Quaternion giro = Quaternion.FromToRotation(Vector3.ProjectOnPlane(sillon.forward, Vector3.up).normalized, -haciaLado);
                sillon.rotation = giro * sillon.rotation;
                // Bounds are recomputed after turning, because rotation changes the axis-aligned
                // box. The chair is then centred on the pivot with its base at the old floor
                // height.
                Bounds cR = Caja(sillon.gameObject);
                sillon.position += new Vector3(pivote.x - cR.center.x, suelo - cR.min.y, pivote.z - cR.center.z);
                Physics.SyncTransforms();
                Debug.Log("[Sillon] colocado delante de la tele a " + dist + " m");
                return;
            }
        Debug.Log("[Sillon] sin sitio libre delante de la tele: se queda donde estaba");
    }

    // Todos los cojines (objetos "Cojines*") se esconden enteros, con sus
    // colisiones: atravesaban el sillón.
    void QuitarMantaSillon()
    {
        foreach (Renderer r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
        {
            bool cojin = false;
            for (Transform t = r.transform; t != null; t = t.parent)
                if (t.name.StartsWith("Cojines")) { cojin = true; break; }
            if (!cojin) continue;
            r.enabled = false;
            // Only colliders on the renderer's own object are disabled.
            foreach (Collider c in r.GetComponents<Collider>()) c.enabled = false;
        }
        Debug.Log("[Cojines] escondidos (atravesaban el sillón)");
    }

    // La foto 3 se baja a una superficie plana junto a la base de la radio; si no
    // hay hueco, se deja a la altura de la base.
    void BajarFotoRadio()
    {
        GameObject foto = GameObject.Find("Coleccionable_col_foto3");
        Transform radio = Buscar("Radio");
        if (!foto || !radio) return;
        Bounds cR = Caja(radio.gameObject);
        Physics.SyncTransforms();
        // hueco libre alrededor de la base de la radio, proyectando hacia abajo
        foreach (float frente in new[] { 0.24f, 0.32f, 0.18f })
            foreach (float ang in new[] { 0f, 180f, 90f, -90f, 45f, -45f, 135f, -135f })
            {
                Vector3 dir = Quaternion.Euler(0f, ang, 0f) * Vector3.right;
                // Probe starts 0.35 above the radio's base, one radio half-width plus half of
                // frente out. Example: extents 0.1 and frente 0.24 gives 0.22 m.
                Vector3 punto = new Vector3(cR.center.x, cR.min.y + 0.35f, cR.center.z) + dir * (Mathf.Max(cR.extents.x, cR.extents.z) + frente * 0.5f);
                // una superficie plana horizontal a la altura de la base de la radio
                RaycastHit[] rs = Physics.RaycastAll(punto, Vector3.down, EXTRA_SUSTO, ~0, QueryTriggerInteraction.Ignore);
                foreach (RaycastHit h in rs)
                {
                    if (h.collider.transform.IsChildOf(radio)) continue;
                    // Only flat surfaces (normal.y ≥ 0.9) within 4 cm of the radio's base height
                    // count.
                    if (h.normal.y < 0.9f || Mathf.Abs(h.point.y - cR.min.y) > 0.04f) continue;
                    // sin otra superficie más alta en este punto
                    if (Physics.RaycastAll(punto, Vector3.down, EXTRA_SUSTO, ~0, QueryTriggerInteraction.Ignore).Any(o => o.point.y > h.point.y + 0.01f)) continue;
                    foto.transform.position = h.point + Vector3.up * 0.004f;   // casi apoyada, sin atravesar
                    Debug.Log("[Foto radio] bajada a " + h.point); return;
                }
            }
        // sin hueco libre: a la altura de la base de la radio
        foto.transform.position = new Vector3(foto.transform.position.x, cR.min.y + 0.004f, foto.transform.position.z);
        Debug.Log("[Foto radio] sin hueco libre: bajada a la base de la radio");
    }

    static Bounds Caja(GameObject g)
    {
        Renderer[] rs = g.GetComponentsInChildren<Renderer>();
        // Objects without renderers get a 0.3 m cube at their pivot.
        if (rs.Length == 0) return new Bounds(g.transform.position, Vector3.one * 0.3f);
        // Starts from the first renderer's bounds rather than an empty Bounds, which would pull in
        // the world origin.
        Bounds b = rs[0].bounds; foreach (Renderer r in rs) b.Encapsulate(r.bounds); return b;
    }
    void Visible(GameObject g, bool on)
    {
        foreach (Renderer r in g.GetComponentsInChildren<Renderer>()) r.enabled = on;
        // Triggers are left on, so trigger zones on the object, such as the pickup zone on the
        // pot, keep working while it is hidden.
        foreach (Collider c in g.GetComponentsInChildren<Collider>()) if (!c.isTrigger) c.enabled = on;
    }
    // Zona invisible (caja) en el mapa: si lleva id, pasa a ser Interactuable
    Interactuable ZonaViva(string n, Vector3 centro, Vector3 tam, Transform padre, string id = null, string es = null, string en = null)
    {
        GameObject g = new GameObject(n); g.transform.position = centro;
        // worldPositionStays keeps the zone at the given world centre.
        if (padre) g.transform.SetParent(padre, true);
        BoxCollider c = g.AddComponent<BoxCollider>(); c.isTrigger = true; c.size = tam;
        // Without an id the zone is a bare trigger and null is returned.
        if (id == null) return null;
        Interactuable io = g.AddComponent<Interactuable>();
        io.id = id; io.accionES = es; io.accionEN = en; io.activo = true;
        // Overwrites any earlier object with the same id.
        objetos[id] = io;
        io.Usado += x => ultimoUsado = x.id;
        return io;
    }

    // La linterna parpadea unas cuantas veces y se apaga del todo.
    IEnumerator LinternaMuere()
    {
        Light l = FindObjectsByType<Light>(FindObjectsInactive.Include).FirstOrDefault(x => x.name == "Linterna");
        if (!l) yield break;
        float i0 = l.intensity;
        // Nine dips of 5–60%, each back to 80%. This lasts about 1.2–4.3 s before going fully off.
        for (int k = 0; k < 9; k++)
        {
            l.intensity = i0 * Random.Range(0.05f, 0.6f); yield return new WaitForSeconds(Random.Range(0.05f, 0.18f));
            l.intensity = i0 * 0.8f; yield return new WaitForSeconds(Random.Range(0.08f, 0.3f));
        }
        Sonar("linterna_clic", 0.6f);
        l.intensity = 0f; linternaMuerta = true;
        Linterna ol = l.GetComponent<Linterna>();
        if (ol != null && ol.halo) ol.halo.intensity = 0f;
    }

    void LinternaViva(bool on)
    {
        Light l = FindObjectsByType<Light>(FindObjectsInactive.Include).FirstOrDefault(x => x.name == "Linterna");
        // false does nothing. Turning on always sets 38 and 2.5, not the earlier intensity.
        if (!l || !on) return;
        l.intensity = 38f; linternaMuerta = false;
        Linterna ol = l.GetComponent<Linterna>();
        if (ol != null && ol.halo) ol.halo.intensity = 2.5f;
    }

    Puerta Trasera()
    {
        objetos.TryGetValue("puerta_trasera", out Interactuable trasera);
        return trasera as Puerta;
    }

    void Echar(Puerta p)
    {
        if (!p) return;
        p.cerradaConLlave = true;
        p.mensajeCerradaES = "Tiene el cerrojo echado."; p.mensajeCerradaEN = "It's bolted.";
    }

    void QuitarCerrojos()
    {
        foreach (Puerta p in new[] { puertaEntrada, Trasera() })
            if (p && p.mensajeCerradaES == "Tiene el cerrojo echado.") p.cerradaConLlave = false;
    }

    // Al final: echar el cerrojo de la puerta de entrada y de la de atrás,
    // cerrando antes cada una si está abierta y volviendo a entrar si hace falta.
    IEnumerator CerrarPuertas()
    {
        // The whole sequence, front door included, depends on the back-door bolt being registered.
        if (!objetos.ContainsKey("cerrojo_trasera")) yield break;
        if (!DentroCasa())
        {
            Tareas.I.Nueva("Entra en la cabaña", "Go inside the cabin");
            while (!DentroCasa()) yield return null;
            Tareas.I.Hecha("Entra en la cabaña");
        }
        Puerta trasera = Trasera();
        foreach (var (p, id, es, en, ces, cen) in new[] {
            (puertaEntrada, "cerrojo", "Echa el cerrojo de la puerta de entrada", "Bolt the front door", "Cierra la puerta de entrada", "Close the front door"),
            (trasera, "cerrojo_trasera", "Echa el cerrojo de la puerta de atrás (cocina)", "Bolt the back door (kitchen)", "Cierra la puerta de atrás", "Close the back door") })
        {
            if (!p) continue;
            // cerrar la puerta si está abierta
            if (p.abierta)
            {
                Tareas.I.Nueva(ces, cen);
                while (p.abierta) yield return null;
                Tareas.I.Hecha(ces);
            }
            // Checked after closing, since the player may close the door from outside.
            if (!DentroCasa())
            {
                Tareas.I.Nueva("Entra en la cabaña", "Go inside the cabin");
                while (!DentroCasa()) yield return null;
                Tareas.I.Hecha("Entra en la cabaña");
            }
            // The door is made inactive while its bolt task runs, and re-enabled afterwards.
            p.activo = false;
            yield return Tarea(es, en, id);
            p.activo = true;
            Echar(p); Sonar("cerrojo", 1f);
        }
    }

    IEnumerator Visita()
    {
        if (!huellas || !objetos.ContainsKey("huellas_fin")) yield break;
        yield return new WaitForSeconds(1.2f);
        D("Barro. Son huellas.", "Mud. They're footprints.");
        D("Llegan hasta la cama.", "They come right up to the bed.");
        D("Alguien ha estado aquí. Mientras dormía.", "Someone was in here. While I was asleep.");
        yield return Callar();
        yield return Tarea("Sigue las huellas", "Follow the footprints", "huellas_fin");
        D("La puerta de atrás... abierta.", "The back door... it's open.");
        D("Eché el cerrojo. Lo sé.", "I bolted it. I know I did.");
        yield return Callar();
        Puerta trasera = Trasera();
        if (trasera && trasera.abierta) yield return Tarea("Cierra la puerta de atrás", "Close the back door", "puerta_trasera");
        D("El vagabundo... Tiene que ser él.", "The drifter... It has to be him.");
        yield return Callar();
        // Coger el cubo y el trapo; después el cubo se oculta.
        if (objetos.TryGetValue("cubo", out Interactuable cubo) && cubo)
        {
            yield return Tarea("Coge el cubo y el trapo (junto a la puerta de atrás)", "Take the bucket and rag (by the back door)", "cubo");
            foreach (Renderer rr in cubo.GetComponentsInChildren<Renderer>()) rr.enabled = false;
        }
        // Limpiar: cada mancha de barro ("huella_*") se friega usándola.
        List<string> barro = objetos.Keys.Where(k => k.StartsWith("huella_")).ToList();
        string esB = "Friega las huellas de barro", enB = "Scrub the muddy footprints";
        Tareas.I.Nueva(esB, enB);
        HashSet<string> pend = new HashSet<string>(barro);
        foreach (string id in barro) objetos[id].activo = true;
        // New uses are detected by the global counter changing. If two scrubs happen in one frame,
        // only the last id is seen.
        int usos0 = Interactuable.Usos;
        while (pend.Count > 0)
        {
            if (Interactuable.Usos != usos0)
            {
                usos0 = Interactuable.Usos;
                string id = Interactuable.UltimoId;
                // Remove fails for spots already scrubbed and for other ids, so those uses are
                // ignored. With no "huella_" entries the loop is skipped and the task ends at
                // once.
                if (id != null && pend.Remove(id) && objetos.TryGetValue(id, out Interactuable iu) && iu)
                {
                    iu.activo = false;            // ya no salen prompts de esta mancha
                    Sonar("fregar", 0.7f);
                    StartCoroutine(Borrar(iu.gameObject));
                }
            }
            yield return null;
        }
        Tareas.I.Hecha(esB);
        yield return Callar();
    }

    IEnumerator Borrar(GameObject g)
    {
        Renderer[] rs = g.GetComponentsInChildren<Renderer>();
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        for (float t = 0f; t < 1f; t += Time.deltaTime / 1.4f)
        {
            // _Cutoff rises from 0.35 to 1.01 over 1.4 s. Above 1 every alpha-clipped pixel is
            // discarded. The block is read first so other per-renderer values are kept.
            foreach (Renderer r in rs) { r.GetPropertyBlock(mpb); mpb.SetFloat("_Cutoff", Mathf.Lerp(0.35f, 1.01f, t)); r.SetPropertyBlock(mpb); }
            yield return null;
        }
        // Only renderers are hidden. Colliders on the mud spot stay.
        foreach (Renderer r in rs) r.enabled = false;
    }

    // Radio de la cocina: al encenderla suena estática y una noticia sobre
    // el hombre mayor desaparecido y los montes.
    IEnumerator Radio()
    {
        if (!objetos.TryGetValue("radio", out Interactuable ra) || !ra) yield break;
        D("La radio de la cocina... ¿Funcionará?", "The kitchen radio... Does it work?");
        yield return Callar();
        yield return Tarea("Enciende la radio (cocina)", "Turn on the radio (kitchen)", "radio");
        AudioSource src = ra.gameObject.AddComponent<AudioSource>();
        // The AudioSource is created here and fully 3D, heard up to 14 m.
        src.clip = S("radio_estatica"); src.loop = true; src.spatialBlend = 1f;
        src.minDistance = 1f; src.maxDistance = 14f; src.volume = 0.9f; src.Play();
        yield return new WaitForSeconds(2.2f);
        src.volume = 0.22f;     // estática de fondo bajo la voz
        D("RADIO: ...las nueve y media en KCVR, la radio de Cedar Valley.", "RADIO: ...nine thirty here on KCVR, Cedar Valley radio.");
        D("RADIO: La oficina del sheriff sigue buscando a Walter Hensley, de setenta y un años, desaparecido a finales de octubre cerca de Cold Creek.", "RADIO: The sheriff's office is still searching for Walter Hensley, seventy-one, missing since late October near Cold Creek.");
        D("RADIO: Es la tercera persona que desaparece en estos montes desde el verano.", "RADIO: He's the third person reported missing in these hills since the summer.");
        D("RADIO: Se pide a los vecinos que cierren puertas y ventanas por la noche y que avisen si ven a algún desconocido en sus fincas.", "RADIO: Residents are asked to lock doors and windows at night, and to report any strangers on their property.");
        D("RADIO: Y el tiempo: más lluvia esta noche, con heladas en las zonas altas.", "RADIO: And the weather: more rain tonight, with temperatures dropping below freezing up in the high country.");
        yield return Callar();
        src.volume = 0.9f;      // la estática vuelve a subir
        yield return new WaitForSeconds(1.2f);
        Sonar("linterna_clic", 0.5f);
        // Removing the source stops the static.
        Destroy(src);           // apaga el aparato
        yield return Callar();
    }
}
