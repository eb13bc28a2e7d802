using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Camera = UnityEngine.Camera;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public partial class Guion : MonoBehaviour
{
    // Las frases del guion, repetidas con pausas como un eco a la espalda del jugador.
    IEnumerator EnsayaTuVoz()
    {
        string[] frases = { "A tent? Out here?", "Okay. Got them.", "Five minutes. In, grab a handful, and back.", "Okay. Got them." };
        float[] esperas = { 4f, 5.5f, 4.5f, 2.2f };
        Jugador j = Jugador.I;
        for (int i = 0; i < frases.Length; i++)
        {
            // Each wait counts from the start of the previous line, not its end, so lines begin at
            // 4, 9.5, 14 and 16.2 s. A clip longer than the next wait overlaps it.
            yield return new WaitForSeconds(esperas[i]);
            AudioClip voz = Voz(Slug(frases[i]));
            // A line with no clip is skipped, but its wait has already passed, so the later lines
            // keep their timing.
            if (!voz) continue;
            // Voz grave y lejana, colocada detrás del jugador y algo por encima.
            var eco = new GameObject("Eco_voz") { transform = { position = j.transform.position - j.transform.forward * 22 + Vector3.up * 1.5f } };
            var src = eco.AddComponent<AudioSource>();
            src.clip = voz; src.pitch = 0.84f;
            src.spatialBlend = 1f; src.rolloffMode = AudioRolloffMode.Linear; src.minDistance = 4f; src.maxDistance = 45f; src.volume = 0.9f;
            // The pitch of 0.84 stretches playback by 1/0.84, so a 2 s clip lasts about 2.38 s and
            // the echo object is destroyed 0.5 s after that; keep this divisor equal to the pitch.
            src.Play(); Destroy(eco, voz.length / 0.84f + 0.5f);
        }
    }
    // Sentarse: el jugador queda quieto en el asiento, con la cámara bajada y mirando hacia 'mirar', mientras corre 'mientras'. Fundido a negro en cada transición.
    IEnumerator Sentarse(GameObject asiento, Vector3 mirar, Func<IEnumerator> mientras)
    {
        Jugador j = Jugador.I; j.Bloqueado = true;
        var cc = j.GetComponent<CharacterController>();
        Vector3 p0 = j.transform.position; Quaternion r0 = j.transform.rotation; Vector3 c0 = j.camara.localPosition; Quaternion cr0 = j.camara.localRotation;
        // Height is dropped so the player only turns around the vertical axis. 'mirar' must sit
        // away from the seat centre horizontally, or the look direction has no length.
        Bounds bs = Caja(asiento); Vector3 hacia = mirar - bs.center; hacia.y = 0f;
        yield return Fundido.I.A(1f, 0.4f);
        // The CharacterController must be off while the transform is set directly, or it keeps its
        // own position and the move does not stick.
        cc.enabled = false;
        j.transform.SetPositionAndRotation(new Vector3(bs.center.x, bs.min.y, bs.center.z), Quaternion.LookRotation(hacia.normalized));
        j.camara.localPosition = new Vector3(0f, 1.12f, 0.05f); j.camara.localRotation = Quaternion.Euler(6f, 0f, 0f); // la cámara a la altura de los ojos, sentado
        j.Sentar(true, 6f);
        yield return Fundido.I.A(0f, 0.5f);
        // The player stays seated until 'mientras' finishes.
        yield return mientras();
        j.Sentar(false, 0f);
        j.transform.SetPositionAndRotation(p0, r0); j.camara.localPosition = c0; j.camara.localRotation = cr0;
        // The physics scene is synced to the restored pose before the controller is turned back
        // on, so it starts from the standing spot rather than the seat.
        Physics.SyncTransforms(); cc.enabled = true;
        j.Bloqueado = false;
    }
    // De qué lado quedan los mandos: el lado hacia el que se reparten los vértices del frente de la tele.
    static int TeleLadoMandos(List<Vector3> vs, Vector3 c, Vector3 hacia, Vector3 lat, float frenteD)
    {
        float suma = 0f;
        int n = 0;
        foreach (Vector3 v in vs)
        {
            Vector3 o = v - c;
            // Only vertices in the front slab count, those deeper than 97% of the half-depth. For
            // frenteD 0.2 the cut is 0.194.
            if (Vector3.Dot(o, hacia) > frenteD * 0.97f) { suma += Vector3.Dot(o, lat); n++; }
        }
        // With no front vertices, or a sum of zero or less, the controls count as being on the -1
        // side.
        return n > 0 && suma > 0f ? 1 : -1;
    }
    GameObject TeleNieve(bool on)
    {
        Transform tele = Buscar("Tele");
        if (!tele) return null;
        // Quitar la nieve que hubiera; 'on' falso es apagar la tele.
        Transform vieja = tele.Find("Nieve_tele");
        if (vieja) Destroy(vieja.gameObject);
        if (!on) return null;
        Bounds tb = Caja(tele.gameObject);
        // Without 'puntoSalon' the screen faces world +Z.
        Vector3 desdeNieve = puntoSalon ? puntoSalon.position : tb.center + Vector3.forward;
        Vector3 hacia = desdeNieve - tb.center; hacia.y = 0f;
        // Si el modelo trae una pieza 'Frente', ella decide hacia dónde mira la pantalla.
        Transform frente = tele.GetComponentsInChildren<Transform>(true).FirstOrDefault(h => h.name == "Frente");
        if (frente)
        {
            Vector3 t = frente.position - tb.center; t.y = 0f;
            // A 'Frente' within about 1 cm of the centre horizontally gives no usable direction,
            // so the seat direction is kept.
            if (t.sqrMagnitude > 1e-4f) hacia = t;
        }
        hacia.Normalize();
        Vector3 lat = Vector3.Cross(Vector3.up, hacia);
        var vs = new List<Vector3>();
        foreach (var m in tele.GetComponentsInChildren<MeshFilter>())
        {
            Renderer r = m.GetComponent<Renderer>();
            // Hidden renderers and meshes that can't be read add no vertices. If none are left,
            // 'lado' is -1.
            if (r && r.enabled && m.sharedMesh && m.sharedMesh.isReadable)
                foreach (Vector3 v in m.sharedMesh.vertices) vs.Add(m.transform.TransformPoint(v));
        }
        // Tamaño y sitio de la pantalla a escala del ancho del aparato; la pantalla se desplaza un poco hacia el lado contrario a los mandos.
        float k = Mathf.Abs(Vector3.Dot(tb.size, lat)) / 0.762f;
        float d = Mathf.Abs(Vector3.Dot(tb.extents, hacia));
        int lado = TeleLadoMandos(vs, tb.center, hacia, lat, d);
        float ancho = .53f * k, alto = .39f * k;
        // The screen sits 0.009k behind the front face, is shifted 0.028k away from the controls,
        // and is placed 0.5k above the base, not at the box centre.
        Vector3 centro = tb.center + lat * (-lado * .028f * k) + hacia * (d - .009f * k); centro.y = tb.min.y + .5f * k;
        Debug.Log($"[Tele] nieve {ancho:0.000} x {alto:0.000}, mandos al lado {lado}, k {k:0.000}, vértices {vs.Count}");
        // Una superficie luminosa limpia (escala 0..1 sobre la malla del plano) y, encima, luz propia tenue que ilumina la habitación.
        GameObject nieve = GameObject.CreatePrimitive(PrimitiveType.Quad); nieve.name = "Nieve_tele";
        // The screen gets no collider, so it adds nothing in front of the TV for physics or rays.
        Destroy(nieve.GetComponent<Collider>());
        nieve.transform.SetParent(tele, true);
        nieve.transform.position = centro;
        // Mira hacia el asiento para que se vea al mirar a la tele desde allí.
        nieve.transform.rotation = Quaternion.LookRotation(-hacia, Vector3.up);
        // Local scale is reset to read only the parent's world scale. Dividing by it then gives a
        // world size of exactly ancho x alto, whatever the TV's own scale.
        nieve.transform.localScale = Vector3.one;
        Vector3 escala = nieve.transform.lossyScale;
        nieve.transform.localScale = new Vector3(ancho / escala.x, alto / escala.y, 1f);
        // A black base leaves only the emission visible.
        Material mat = new Material(Shader.Find("Universal Render Pipeline/Lit")); mat.SetColor("_BaseColor", Color.black); mat.EnableKeyword("_EMISSION"); mat.SetColor("_EmissionColor", new Color(.75f, .8f, .9f) * .9f);
        nieve.GetComponent<Renderer>().sharedMaterial = mat;
        Light luz = new GameObject("Luz_tele").AddComponent<Light>(); luz.transform.SetParent(nieve.transform, false); luz.transform.localPosition = new Vector3(0, 0, -.4f); luz.type = LightType.Point;
        luz.range = 4.0f; luz.intensity = .9f; luz.color = new Color(.6f, .7f, 1f);
        luz.shadows = UnityEngine.LightShadows.Soft;
        var aud = nieve.AddComponent<AudioSource>(); aud.clip = S("radio_estatica"); aud.loop = true; aud.spatialBlend = 1f; aud.maxDistance = 10f; aud.volume = .35f;
        aud.Play();
        nieve.AddComponent<Nieve>().mat = mat;
        return nieve;
    }

    // Esperar en el sillón viendo la tele hasta que anochece.
    IEnumerator TiempoMuertoTele()
    {
        Transform sillon = Buscar("Sillon"), tele = Buscar("Tele");
        // Without the armchair or the TV, the scene only fades to black and ends.
        if (!sillon || !tele)
        { yield return Fundido.I.A(1f, 1.2f); yield break; }
        Bounds b = Caja(sillon.gameObject);
        var z = ZonaViva("Sillon_sentarse", b.center, b.size + new Vector3(0.4f, 0.3f, 0.4f), null, "sentarse_tele", "Sentarse", "Sit down");
        D("Pondré la tele hasta que anochezca.", "I'll watch TV till it gets dark.", 0f);
        yield return Tarea("Siéntate en el sillón del salón a esperar", "Sit in the living room armchair and wait", "sentarse_tele");
        Destroy(z.gameObject);
        yield return Sentarse(sillon.gameObject, Caja(tele.gameObject).center, Tele);
    }
    IEnumerator Tele()
    {
        TeleNieve(true);
        Sonar("linterna_clic", 0.4f);
        yield return new WaitForSeconds(3f);
        yield return Callar();
        yield return new WaitForSeconds(2f);
        yield return new WaitForSeconds(1.6f);
        // Setting alpha directly makes the cut to black instant, which hides the change to night.
        Fundido.I.negro.alpha = 1;
        TeleNieve(false); // se quita la nieve de la pantalla
        Noche();
        cinta.Poner(new DateTime(1994, 11, 12, 22, 5, 0));
        yield return Fundido.I.Titulo("Horas después", "Hours later");
        yield return Fundido.I.A(0f, 1.5f);
    }

    // Dejar la cámara grabando encima de la mesita del salón, mirando a la puerta, con una cinta nueva.
    IEnumerator DejarCamara()
    {
        Interactuable cam;
        if (!objetos.TryGetValue("camara", out cam) || !cam || !camaraTripode) yield break;
        D("Esta noche dejo la cámara grabando.", "I'm leaving the camera running tonight.", 0f);
        Bounds b = Caja(cam.gameObject);
        var z = ZonaViva("Dejar_camara", b.center, b.size + new Vector3(0.6f, 0.5f, 0.6f), null, "dejar_camara", "Dejar la cámara grabando", "Leave the camera recording");
        yield return Tarea("Deja la cámara grabando en la mesita del salón", "Leave the camera recording on the living room table", "dejar_camara");
        Destroy(z.gameObject);
        // Se muestran las piezas 'Nuevo_' de la cámara.
        foreach (var t in cam.GetComponentsInChildren<Transform>(true))
            if (t.name.StartsWith("Nuevo_"))
                foreach (var r in t.GetComponentsInChildren<Renderer>()) r.enabled = true;
        OrientarCamaraMesa(cam.transform);
        CamaraVHS cv = CamVHS(); cv.EnMano(false); cv.tiene = false;
        Sonar("camara_on", 0.7f);
        camaraGrabando = true;
    }

    // La cinta de anoche se ve en la tele del salón: desde el punto de la cámara, la puerta de entrada se abre sola.
    IEnumerator CintaDeAnoche()
    {
        // This only runs if the camera was left recording and the tripod camera, front door and TV
        // all exist.
        if (!camaraGrabando || !camaraTripode || !puertaEntrada || !objetos.ContainsKey("tele")) yield break;
        D("¿Qué grabó la cámara anoche?", "What did the camera catch last night?", 0f);
        Accion("tele", "Ver la cinta", "Watch the tape");
        yield return Tarea("Mira la cinta en la tele del salón", "Watch the tape on the living room TV", "tele");
        Jugador j = Jugador.I; j.Bloqueado = true;
        CamaraVHS cv = CamVHS();
        Sonar(sonidoRebobinar ? sonidoRebobinar : S("cinta_rebobinar"), 1f);
        yield return Fundido.I.A(1f, 0.5f);
        // La vista pasa a la cámara del trípode, colocada donde se dejó la cámara y mirando a la puerta.
        UnityEngine.Camera camP = j.camara.GetComponent<UnityEngine.Camera>();
        UnityEngine.Camera tc = camaraTripode;
        // The tripod camera's pose and field of view are kept here and restored after the tape.
        Vector3 tp = tc.transform.position; Quaternion tr = tc.transform.rotation; float tf = tc.fieldOfView;
        Interactuable ic; objetos.TryGetValue("camara", out ic);
        // Without the camera object, the view starts from the tripod's own position.
        Vector3 desde = ic ? Caja(ic.gameObject).center + Vector3.up * 0.12f : tp;
        Vector3 puertaC = Caja(puertaEntrada.gameObject).center;
        tc.transform.SetPositionAndRotation(desde, Quaternion.LookRotation(puertaC - desde));
        tc.fieldOfView = 58f; AjustarTripode(); // plano ancho que abarca la puerta entera
        camP.enabled = false; tc.enabled = true;
        // Casa a oscuras: luces y llamas apagadas, y también la luz del fuego.
        Noche(); Luces(false); Llamas(false);
        // The fire light is turned back on only if it was on before.
        bool fuegoAntes = luzFuego && luzFuego.enabled; if (luzFuego) luzFuego.enabled = false;
        Cinta.Modo = 2;
        cinta.Poner(new DateTime(1994, 11, 13, 3, 11, 48));
        cv.EfectoCinta(1f, 1f);
        // Un foco desde la cámara hacia la puerta, como la luz de la grabación nocturna.
        Light focoCinta = new GameObject("Foco_cinta").AddComponent<Light>(); focoCinta.type = LightType.Spot; focoCinta.spotAngle = 70f; focoCinta.innerSpotAngle = 30f;
        focoCinta.transform.SetPositionAndRotation(desde + Vector3.up * 0.3f, Quaternion.LookRotation(puertaC - desde));
        focoCinta.color = new Color(.62f, .72f, 1f); focoCinta.intensity = 24f; focoCinta.range = 10f;
        focoCinta.shadows = UnityEngine.LightShadows.None;
        yield return Fundido.I.A(0f, 0.4f);
        if (Prueba.Activa) Prueba.Aviso = "cinta_puerta_0";
        yield return new WaitForSeconds(6f);
        if (Prueba.Activa) Prueba.Aviso = "cinta_puerta_6s";
        // La puerta se abre sola, más rápido que una apertura normal, con su crujido.
        float vel = puertaEntrada.velocidad; puertaEntrada.velocidad = 9f;
        SonarEn("puerta_crujido", puertaC, 0.8f);
        puertaEntrada.AbrirDeGolpe(30f);
        // The door opens 6 s after the fade-in, and the glitch comes 7 s after that.
        yield return new WaitForSeconds(2.5f);
        if (Prueba.Activa) Prueba.Aviso = "cinta_puerta_abierta";
        yield return new WaitForSeconds(2f);
        yield return new WaitForSeconds(2.5f);
        Glitch(0.9f);
        yield return new WaitForSeconds(0.25f);
        yield return Fundido.I.A(1f, 0.1f);
        Glitch(0f);
        // The door is closed while the screen is black, so the house returns as it was.
        puertaEntrada.velocidad = vel; puertaEntrada.CerrarDeGolpe();
        // De vuelta: todo como estaba antes de ver la cinta.
        if (focoCinta) Destroy(focoCinta.gameObject);
        cv.EfectoCinta(0f, 0f);
        Cinta.Modo = 0;
        tc.enabled = false; tc.transform.SetPositionAndRotation(tp, tr); tc.fieldOfView = tf;
        camP.enabled = true; Dia(); Luces(true);
        if (fuegoAntes && luzFuego) luzFuego.enabled = true;
        yield return new WaitForSeconds(0.8f);
        yield return Fundido.I.A(0f, 0.8f);
        j.Bloqueado = false;
        D("Las tres y doce... La puerta. Yo eché el cerrojo.", "Three-twelve... The door. I bolted it.");
        yield return Callar();
    }

    // Mirar por la rendija de las tablas de la ventana: alguien en el porche, de cara a la puerta.
    IEnumerator MirarRendija()
    {
        Jugador j = Jugador.I;
        // Only the first board is used as the peephole.
        GameObject tabla = tablasVentanas != null && tablasVentanas.Length > 0 ? tablasVentanas[0] : null;
        if (!tabla || !puntoPorche) yield break;
        j.Bloqueado = true;
        yield return Fundido.I.A(1f, 0.25f);
        Bounds b = Caja(tabla);
        Vector3 fuera = puntoPorche.position - b.center; fuera.y = 0f; fuera.Normalize();
        Transform cam = j.camara; Vector3 cp = cam.position; Quaternion crot = cam.rotation;
        UnityEngine.Camera camC = cam.GetComponent<UnityEngine.Camera>();
        float fov = camC.fieldOfView;
        // The eye is put 5 cm from the board centre on the side away from the porch.
        cam.position = b.center - fuera * 0.05f;
        // The view aims 1.2 above the porch point.
        cam.rotation = Quaternion.LookRotation(puntoPorche.position + Vector3.up * (2 - .8f) - cam.position);
        camC.fieldOfView = 42f;
        // The bars are built once and later only shown or hidden.
        if (!franjas)
        {
            Transform canvas = Narrador.I.subtitulo.canvas.transform;
            franjas = new GameObject("Rendija_franjas", typeof(RectTransform));
            franjas.transform.SetParent(canvas, false);
            RectTransform rt = (RectTransform)franjas.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero;
            void Franja(float a, float c)
            {
                var g = new GameObject("Franja", typeof(RectTransform), typeof(Image));
                g.transform.SetParent(franjas.transform, false);
                var r = (RectTransform)g.transform;
                r.anchorMin = new Vector2(0, a); r.anchorMax = new Vector2(1, c); r.offsetMin = r.offsetMax = Vector2.zero;
                g.GetComponent<Image>().color = new Color(.01f, .008f, .006f, 1f);
            }
            // The two bars cover 0 to 43% and 57 to 100% of the screen height, which leaves a slit
            // of 14% in the middle.
            Franja(0f, .43f); Franja(.57f, 1f);
            // As the first child, the bars are drawn beneath the other canvas elements, such as
            // the subtitle.
            franjas.transform.SetSiblingIndex(0);
        }
        franjas.SetActive(true);
        if (imitador && puertaEntrada)
        {
            imitador.SetActive(true);
            if (imit)
            {
                imit.Forma(imit.formas.Length - 1);
                imit.Animar("quieto", 0f);
            }
            Vector3 dentro = Caja(puertaEntrada.gameObject).center - puntoPorche.position; dentro.y = 0f;
            // The figure stands 55% of the way from the porch point to the door, on level ground,
            // facing the door.
            imitador.transform.SetPositionAndRotation(puntoPorche.position + dentro * 0.55f, Quaternion.LookRotation(dentro.normalized, Vector3.up));
        }
        yield return Fundido.I.A(0f, 0.3f);
        yield return new WaitForSeconds(1.2f);
        D("Hay alguien en el porche. Mirando a la puerta.", "There's someone on the porch. Facing the door.");
        yield return new WaitForSeconds(3.5f);
        yield return Fundido.I.A(1f, 0.2f);
        if (imitador) imitador.SetActive(false);
        franjas.SetActive(false);
        cam.SetPositionAndRotation(cp, crot);
        camC.fieldOfView = fov;
        yield return Fundido.I.A(0f, 0.3f);
        j.Bloqueado = false;
    }

    static Transform Buscar(string n)
    {
        // This includes inactive objects and accepts an exact name or the name followed by a dot.
        // The search order is unsorted, so with several matches any one may be returned.
        foreach (Transform t in FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (t.name == n || t.name.StartsWith(n + ".")) return t;
        return null;
    }
    IEnumerator Repetir(string sonido, float seg, float min, float max, float vol)
    {
        float fin = Time.time + seg;
        // The first sound plays at once, then after random gaps. No new sound starts once 'seg'
        // has passed, but one may start just before.
        while (Time.time < fin) { Sonar(sonido, vol); yield return new WaitForSeconds(Random.Range(min, max)); }
    }
    IEnumerator Fregar()
    {
        Interactuable olla; objetos.TryGetValue("cena", out olla);
        Transform freg = Buscar("Fregadero");
        if (!olla || !freg) yield break;
        Jugador j = Jugador.I;
        Bounds bo = Caja(olla.gameObject); Vector3 co = bo.center;
        var zo = ZonaViva("Olla_fregar", co, bo.size + new Vector3(0.3f, 0.3f, 0.3f), null, "olla_fregar", "Coger la olla", "Pick up the pot");
        yield return Tarea("Coge la olla de la mesa", "Pick up the pot from the table", "olla_fregar");
        Destroy(zo.gameObject);
        Sostener(0.3f, olla.transform); Visible(olla.gameObject, false);
        Bounds bf = Caja(freg.gameObject); Vector3 cf = bf.center;
        var zf = ZonaViva("Fregadero_usar", cf + Vector3.up * 0.25f, bf.size + new Vector3(EXTRA_SUSTO, EXTRA_SUSTO, EXTRA_SUSTO), null, "fregar", "Fregar la olla", "Wash the pot");
        yield return Tarea("Friega la olla en el fregadero (cocina, bajo la ventana)", "Wash the pot in the sink (kitchen, under the window)", "fregar");
        Destroy(zf.gameObject); Soltar();
        yield return Arrimarse(cf + Vector3.up * 0.2f, 0.75f, true);
        Visible(olla.gameObject, true);
        // The pot's bounds are read again because it was hidden and held since the first reading.
        bo = Caja(olla.gameObject);
        // The pot is centred over the sink with its bottom 5 mm above the sink's top.
        olla.transform.position += new Vector3(cf.x - bo.center.x, bf.max.y - bo.min.y + 0.005f, cf.z - bo.center.z);
        olla.activo = false;
        j.Bloqueado = true;
        j.MirarHacia(cf);
        // This runs in parallel for the same 6 s as the progress bar, so the sound ends with it.
        StartCoroutine(Repetir("fregar_olla", 6f, 0.7f, 1.1f, 0.7f));
        yield return Barra("Fregando", "Washing up", 6f);
        j.Bloqueado = false;
        yield return Callar();
    }
    /// <summary>
    /// The first argument selects the holding mode: 0 is in the hand, 1 is in the arms, 2 is local.
    /// </summary>
    void Sostener(float tam, params Transform[] fuentes) => SostenerComo(0, tam, fuentes);   // en la mano
    void SostenerBrazada(float largo, params Transform[] fuentes) => SostenerComo(1, largo, fuentes);   // en brazos, a lo largo
    void SostenerLocal(float tam, params Transform[] fuentes) => SostenerComo(2, tam, fuentes);
}
