/*
 * Builds decorative set dressing for the scene. MontarAmbiente creates the raizAmb root and then
 * runs a fixed list of dressing steps. Each step is wrapped so that an exception only logs a
 * warning and the later steps still run. The steps resize and turn the pines with a seeded random,
 * scatter copied rocks, hang a porch lantern and add its spot light to bombillas, tint walls
 * through property blocks, and add kitchen and basement props. Clon is the shared copier: it
 * strips behaviour from the copy and drops it so its base sits on a point. Everything created here
 * is parented to raizAmb, so raizAmb must exist before any step runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.XR;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Parent of every object the dressing creates. It is null until MontarAmbiente assigns it, and
    /// Clon, Grupo, the lantern and the pipes all attach to it.
    /// </summary>
    private Transform raizAmb;

    static Mesh mallaEsfera;

    GameObject lataAlubias, platoGO, vasoGO;
    /// <summary>
    /// CocinaVivida reuses escurridor when it is already set and only builds a new rack when it is
    /// null.
    /// </summary>
    GameObject cucharaGO, escurridor;
    Transform contenidoOlla, contenidoPlato;
    private AudioSource hervor;
    private ParticleSystem vaporOlla;
    public static float CucharaSentido = 3f;
    /// <summary>
    /// SotanoTubos does nothing while this is null.
    /// </summary>
    Transform cabT;
    Transform raizDetalle;
    static readonly Dictionary<string, Material> matsExtra = new Dictionary<string, Material>();
    /// <summary>
    /// When true, MontarAmbiente returns before creating raizAmb, so none of the dressing is built.
    /// </summary>
    public static bool SinDetalle = false;
    static readonly string[] noBisel = { "Muro_hastial_n", "Muro_hastial_s", "Tejado_caballete", "Chimenea",
        "Tabique_caseta", "Tabique_ducha", "Calefon", "Pileta", "Bombillita", "Cristal_caseta", "Cristal_ducha" };
    public const int TOTAL_PISTAS = 5;
    GameObject[] menuTapan;
    Camera camMenu, menuCamJ;
    Light luzMenu;
    Vector3 menuOjo, menuMira;
    bool menuVivo;
    Transform[] menuPinos;
    Quaternion[] menuPinosRot;
    Transform caseta, casetaDucha;
    GameObject cuencoLleno, sacoGO, rolloGO, gorroPorche;
    Renderer vahoR;
    Light luzDucha;
    DukeVivo dukeVivo;
    Material espejoMat;
    Vector3 duchaDentro, espejoPos;
    public static bool DukeMuerto;
    TMP_Text avisoGrabar;
    bool grabandoPista;
    public static bool PistaCerca;
    TMP_Text rotulo;
    bool capoAbierto;
    Coroutine prepCoche, prepEscopeta;
    const string T_COCHE = "Opcional: arregla la camioneta (cinta aislante: caja de herramientas, junto a la bajada al sótano)";
    const string T_ESCOPETA = "Opcional: coge la escopeta del abuelo (encima de la chimenea)";
    public static Vector3 EscPos, EscRot;
    public static float EscLargo, EscLuz;
    static readonly string[] FINAL_ES = { "La carretera", "La escopeta", "La cinta", "El agente" };
    static readonly string[] FINAL_EN = { "The Road", "The Shotgun", "The Tape", "The Officer" };
    bool figuraFuera;
    Light luzFigura;
    public static float CintaLuzCara, CintaDistancia;
    public static Vector2 CintaBorde;

    [Header("Escena")]
    public Light sol, luna;
    /// <summary>
    /// FarolPorche appends the porch spot light to this array when the array is not null.
    /// </summary>
    public Light[] bombillas;
    public Light luzFuego;
    public ParticleSystem llamas;
    public Camera camaraTripode;
    public GameObject imitador, policia;
    public Transform puntoVentana;
    public Transform inicio;
    public Coche coche;
    public Cinta cinta;
    public AudioSource ambiente, efectos;
    public AudioClip sonidoGenerador, sonidoFuego, sonidoLlave, sonidoTelefono, sonidoRebobinar;
    public Material vhs;

    [Header("Puntos (los pone Montar juego)")]
    public Transform puntoDespertar, puntoSalon, puntoPasillo, puntoAtico, puntoPorche, puntoBayas;
    public Transform[] puntosTejado, cortesCarretera;
    public GameObject barroVentana, tablasPorche, notaAtico, notaPuerta, luzAtico, huellas;
    public GameObject[] tablasVentanas;
    public Light linternaPolicia;
    public GameObject llaveObjeto, cochePolicia;

    [Header("Pruebas")]
    [Tooltip("0 prólogo · 2 día 2 · 3 noche 2 · 4 día 3 · 5 noche 3 · 6 día 4 · 7 noche 4")]
    public int empezarEn;
    /// <summary>True mientras espera que digas la pista que la empresa manda</summary>
    public static bool EsperandoPista;
    /// <summary>Capítulo elegido en el menú (-1 si no se eligió)</summary>
    public static int ForzarCapitulo = -1;
    /// <summary>PRUEBAS: intensidad de la luz del Sol y la Luna en esta noche. 1 déjala tal como la deja el ciclo</summary>
    public static float PruebaLuz = 1f;
    public static string PruebaId = "";
    public static Transform PruebaSitio;
    string ultimoUsado = "";
    Personaje imit;
    /// <summary>
    /// FarolPorche needs this door for its bounds and skips the lantern without it.
    /// </summary>
    Puerta puertaEntrada;
    Generador generador;
    AudioSource fuegoAudio, tension;
    int eleccion = 0;
    static readonly HashSet<string> SONIDOS_SUSTO = new HashSet<string> { "aparecer", "susto", "huida" };
    const float EXTRA_SUSTO = 0.6f;
    bool lucesEncendidas;
    const bool NARRADOR_MAYOR = false;
    UnityEngine.Rendering.Universal.ColorAdjustments ajusteColor;
    Light[] lucesVentana;
    public const int CAP_NOCHE1 = 8;
    bool muerteEnCurso;
    Animator[] animsMuerte;
    float[] velAnimsMuerte;
    List<Renderer> ocultosMuerte;
    BrazoIK ikMuerte;
    EstirarCabeza estiraMuerte;
    GarraDedos garraMuerte;
    Camera camMuerte;
    float fovMuerte, velPuertaMuerte;
    Vector3 lpMuerte;
    static Material matSangre;
    bool caraRotaOn;
    Bounds casaB;
    bool casaHecha;
    Light luzAbueloCinta;
    bool avisoLinterna;
    bool linternaHecha;
    bool trampillaAguanta;
    Light luzLinternaCache;
    GameObject manoCristal;
    bool rechazoArandanos;
    public static float TeleAncho = 4.67f;
    public static float TeleAlto = 0.62f;
    public static float TeleLado = 0.52f;
    public static float TeleY = 0.13f;
    public static float TeleFondo = -0.2f;
    bool camaraGrabando;
    GameObject franjas;
    GameObject enMano;
    static readonly Vector3 HACHA_POS = new Vector3(0.26f, -0.17f, 0.45f);
    static readonly Vector3 HACHA_ROT = new Vector3(0f, -30f, 0f);
    bool linternaMuerta;
    int reintentosN4;
    bool cajaCerillasEnMano;
    Light luzPasilloDia, luzPorcheDia, luzCocinaDia;
    public static float AnchoVano = 1.62f;
    bool capoMoviendo, capoEscucha;
    Vector3? bisagraLocal;
    bool avisoCorteFin;
    Vector3[] pinosCache;
    public static float PruebaResp = -1f;
    bool figuraPropia;
    Light luzSusto;
    bool hayNieblaAntes;
    Color nieblaAntes;
    AudioSource pasosPorche;
    public static bool FiguraSeVaAlMirar;
    bool figuraSinMirada, fotoSusto, fotoSusto2;
    static TMP_FontAsset letraSub;
    Transform raizRemate;
    Transform tapaGuantera;
    GameObject notaGuanteraVis;
    Vector3 guanteraLocal;
    GameObject bolsaCompra, lataMesa;
    bool compraPendiente;
    Transform raizCasa, cabCasa;
    int casaSi, casaNo;
    public static bool CasaDetalleLog;
    public static bool CasaLlenaActiva = true;
    static readonly (string, string)[] texCasa = { ("Casa_entablado", "Casa_entablado_08"),
        ("Casa_teja_redonda_roja", "Casa_teja_09"), ("Casa_adoquin_rojo", "Casa_adoquin_10"),
        ("Casa_tepe", "Casa_tepe_11"), ("Casa_hierro_forjado", "Casa_hierro_12"),
        ("Casa_cristal_emplomado", "Casa_cristal_emplomado_13"),
        ("Casa_ladrillo_viejo", "Casa_ladrillo_16"),
        ("Casa_entablado_acero_04", "EntarimadoFuerte03"),
        ("Casa_madera_ventana_05", "MaderaWindow01"),
        ("Casa_madera_ventana_espejo_06", "MaderaWindowSpejo02"),
        ("Casa_madera_espejo_33", "MaderaSimpleSpejo33"),
        ("Casa_madera_blanco_32", "MaderaSimpleWhite32"),
        ("Casa_madera_blanco_acero_02", "MaderaFuerteSimple01"),
        ("BlackCracked", "BlackCracked07") };
    static Dictionary<string, Vector2> casaMetal = new Dictionary<string, Vector2>();
    static readonly Dictionary<string, Material> matsCasa = new Dictionary<string, Material>();
    public static float RemateMecDist = 0.3f, RemateMecBaja = 0.33f;
    int recuperacionesN4;
    Light luzAticoRendija, luzAticoViga;
    public static float AticoRendija = 36f, AticoViga = 36f;
    public static float CintaPinoMin = 0.4f, CintaAsoma = 0.07f, CintaCono = 1.7f;
    public static Vector3 DiscoHacia = new Vector3(1f, 0f, 0.3f);
    public static float DiscoDer = 0.22f, DiscoSube = 1.4f, DiscoTam = 0.9f, DiscoSale = 0.22f;
    GameObject martilloPorche, trapoMano;
    bool tieneTrapo;
    float sospecha, sigGiro, finGiro;
    bool pilladoFuera;
    Quaternion rotPorche;
    TMP_Text hudSigilo;
    bool avisoSigilo, logAgachado;
    bool pomoAtrasN4;
    static readonly Dictionary<Texture, FilterMode> filtros = new Dictionary<Texture, FilterMode>();
    public static int Retro = 2;
    public static string UltimoZFight = "";
    GameObject camisaBasura;
    Light luzCabina;
    static bool introHecha;
    public static float PruebaCristal = 0.12f;
    GameObject llaveMancha;

    /// <summary>
    /// CocinaVivida requires this transform: its right and forward axes orient the plates and the
    /// towel.
    /// </summary>
    Transform cocinaT;
    Vector3 sitioFogon;
    Material matFogon;
    Vector3 grifoBoca;
    Vector3 senoFondo;
    public static float PruebaGiroCocina = 0f;
    public static float PruebaGiroTelefono = 1f;
    public static bool PruebaTelefonoVuelta = false;

    GameObject Clon(string nombre, Vector3 sitio, float yaw = 0f, float escala = 1f, bool choca = false, Material mat = null)
    {
        // A name that is not found gives null, and callers must check for it; FarolPorche uses
        // this to fall back to another lamp.
        var t = Buscar(nombre);
        if (!t) return null;
        // worldPositionStays is true, so the copy keeps the source's world pose before it is
        // moved.
        var copia = Instantiate(t.gameObject, raizAmb, true);
        copia.name = nombre + "_copia";
        copia.SetActive(true);

        // que solo sea ir y verlo: nada que se rompa ni dé luz de más
        foreach (var x in copia.GetComponentsInChildren<MonoBehaviour>(true))
            Destroy(x);
        foreach (var l in copia.GetComponentsInChildren<Light>(true)) Destroy(l);
        foreach (var a in copia.GetComponentsInChildren<AudioSource>(true)) Destroy(a);
        // With choca false every collider goes; with choca true only triggers go and solid
        // colliders stay.
        foreach (var c in copia.GetComponentsInChildren<Collider>(true))
            if (!choca || c.isTrigger) Destroy(c);
        foreach (var r in copia.GetComponentsInChildren<Renderer>(true))
        {
            // Renderers are forced on because the source may have them disabled.
            r.enabled = true;
            // A given mat replaces every material slot of every renderer.
            if (mat)
            {
                var ms = r.sharedMaterials;
                for (int i = 0; i < ms.Length; i++) ms[i] = mat;
                r.sharedMaterials = ms;
            }
        }
        copia.transform.localScale *= escala;
        // The yaw is multiplied on the left, so it turns the copy about world up on top of its
        // existing rotation.
        copia.transform.rotation = Quaternion.Euler(0f, yaw, 0f) * copia.transform.rotation;

        var b = Caja(copia);
        // The copy is shifted so its bounds' horizontal centre lands on sitio and its bottom on
        // sitio.y. For example, bounds centred at (2, _, 5) with min.y 0.4 and sitio (1, 0, 1)
        // move the copy by (-1, -0.4, -4).
        copia.transform.position += new Vector3(sitio.x - b.center.x,
            sitio.y - b.min.y, sitio.z - b.center.z);

        if (choca && copia.GetComponentsInChildren<Collider>().Length == 0)
        {
            b = Caja(copia);
            // When a solid copy reports no collider, a box matching its world bounds is added. The
            // bounds are converted to local space for the collider.
            var cho = copia.AddComponent<BoxCollider>();
            cho.center = copia.transform.InverseTransformPoint(b.center);
            var s = copia.transform.InverseTransformVector(b.size);
            // InverseTransformVector can give negative components under rotation or mirroring, so
            // each axis is made positive.
            cho.size = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }
        return copia;
    }

    /// <summary>
    /// Lowers an existing object by baja world units. A missing name is ignored.
    /// </summary>
    void Asentar(string nombre, float baja)
    {
        var t = Buscar(nombre);
        if (t) t.position += Vector3.down * baja;
    }

    // ---------------------------------------------------------------- ambiente
    void MontarAmbiente()
    {
        // P runs one step and turns any exception into a warning, so one failing step does not
        // stop the rest.
        void P(string que, Action a) { try { a(); } catch (Exception e) { Debug.LogWarning("[Ambiente] " + que + ": " + e); } }
        if (SinDetalle) return;
        raizAmb = new GameObject("Ambiente_1711").transform;
        P("asentar", () => { Asentar("Coleccionable_col_periodico2", 0.30f); Asentar("Aceitera", 0.062f); });
        P("bosque", BosqueVariado);
        P("porche", FarolPorche);
        P("tonos", TonosMadera);
        P("cocina", CocinaVivida);
        P("sótano", SotanoTubos);
        P("ático", AticoLleno);
        P("tienda", TiendaVivida);
        // Updates the physics transforms now, so colliders moved above are current for queries
        // made in the same frame.
        Physics.SyncTransforms();
    }

    void BosqueVariado()
    {
        // El montador planta los pinos mirando hacia el mismo lado y con el mismo tamaño,
        // y por eso el claro se repite tanto: aquí se les cambia el tamaño y la postura.
        var bosque = GameObject.Find("Bosque");
        if (!bosque) return;
        // The fixed seed gives the same forest every run. Each rnd call shifts every later result,
        // so adding or removing a draw changes all the pines and rocks that follow.
        var rnd = new System.Random(17);
        var c = CasaB();
        int n = 0;
        foreach (Transform h in bosque.transform)
        {
            if (!h.name.StartsWith("Pino")) continue;
            // Horizontal distance from the centre of the house bounds. Y is zeroed so height does
            // not count.
            var v = h.position - c.center;
            v.y = 0f;
            float d = v.magnitude;
            // Pines within 16 units get a factor between 0.78 and 1.08, and farther ones between
            // 0.78 and 1.33. For example, d = 10 with a draw of 0.5 gives 0.78 + 0.15 = 0.93.
            float f = 0.78f + (float)rnd.NextDouble() * (d < 16f ? 0.30f : 0.55f);
            // Height uses f alone. Width and depth each get an extra independent 0.92 to 1.08
            // jitter so the trunks are not all equally round.
            h.localScale = new Vector3(h.localScale.x * (f * (0.92f + (float)rnd.NextDouble() * 0.16f)),
                h.localScale.y * f,
                h.localScale.z * (f * (0.92f + (float)rnd.NextDouble() * 0.16f)));
            h.Rotate(Vector3.up, (float)rnd.NextDouble() * 360f, Space.Self);
            n++;
        }
        // Rocas: se cogen del mismo montón, al azar y de tamaños distintos.
        var rocas = bosque.transform.Cast<Transform>()
            .Where(h => h.name.StartsWith("Rocas") || h.name.StartsWith("Roca"))
            .SelectMany(h => h.GetComponentsInChildren<MeshFilter>(true))
            .Where(m => m.GetComponent<MeshRenderer>()).Take(40).ToArray();
        void Grupo(Vector3 centro, int cuantas, float radio, float tamMin, float tamMax)
        {
            for (int i = 0; i < cuantas; i++)
            {
                // Each new rock copies the mesh and materials of a random pool entry, not the
                // whole object.
                var fuente = rocas[rnd.Next(rocas.Length)];
                var g = new GameObject("Roca_claro");
                g.transform.SetParent(raizAmb, true);
                g.AddComponent<MeshFilter>().sharedMesh = fuente.sharedMesh;
                g.AddComponent<MeshRenderer>().sharedMaterials = fuente.GetComponent<MeshRenderer>().sharedMaterials;
                g.transform.rotation = Quaternion.Euler(0f, (float)rnd.NextDouble() * 360f, 0f) * fuente.transform.rotation;
                // The source's world scale becomes the new object's scale, because it has no
                // parent scale of its own under raizAmb.
                g.transform.localScale = fuente.transform.lossyScale;
                var b0 = g.GetComponent<Renderer>().bounds;
                float tam = Mathf.Lerp(tamMin, tamMax, (float)rnd.NextDouble());
                // Rescales so the larger horizontal side equals tam, with 0.05 as a floor against
                // near-zero bounds. A source 2 wide with tam 0.5 gives f = 0.25.
                float f = tam / Mathf.Max(0.05f, Mathf.Max(b0.size.x, b0.size.z));
                g.transform.localScale *= f;
                float an = (float)rnd.NextDouble() * 6.28f;
                // The square root spreads the points evenly over the disc's area instead of
                // bunching them at the centre.
                float r = radio * Mathf.Sqrt((float)rnd.NextDouble());
                var sitio = AlSuelo(centro + new Vector3(Mathf.Cos(an) * r, 2f, Mathf.Sin(an) * r));
                b0 = g.GetComponent<Renderer>().bounds;
                // The rock is sunk by 22% of its height so it looks set into the ground.
                g.transform.position += new Vector3(sitio.x - b0.center.x, sitio.y - b0.min.y - b0.size.y * 0.22f, sitio.z - b0.center.z);
                // Only rocks larger than 0.7 get a collider, shrunk to 80% of the box.
                if (tam > 0.7f) g.AddComponent<BoxCollider>().size *= 0.8f;
            }
        }
        // This return must come before any Grupo call: with an empty pool, rnd.Next(0) gives 0 and
        // rocas[0] would throw.
        if (rocas.Length == 0) return;
        // a los dos lados del agua
        var arr = Buscar("P_arroyo");
        if (arr)
        {
            // Forward is flattened to the ground plane, and der is perpendicular to it, across the
            // stream.
            var fw = arr.forward; fw.y = 0f; fw.Normalize();
            var der = Vector3.Cross(Vector3.up, fw);
            var o = arr.position + fw * 1.6f;
            // Each set of groups is placed once with lado -1 and once with lado 1, mirroring them
            // on both banks.
            foreach (int lado in new[] { -1, 1 })
            {
                Grupo(o + der * lado * 2.2f - fw * 1.2f, 4, 0.9f, 0.3f, 0.75f);
                Grupo(o + der * lado * 2.6f + fw * 1.3f, 4, 0.9f, 0.25f, 0.7f);
                Grupo(o + der * lado * 6f, 5, 1.6f, 0.3f, 1.1f);
            }
        }
        if (puntoBayas)
        {
            Grupo(puntoBayas.position + new Vector3(3.2f, 0f, -2.2f), 3, 0.8f, 0.5f, 1.2f);
            Grupo(puntoBayas.position + new Vector3(-3.4f, 0f, -1.5f), 2, 0.6f, 0.4f, 0.9f);
        }
        if (puntoPorche)
        {
            // hAfuera comes from the porch's offset from the house centre and serves as the
            // outward direction for these groups.
            var hAfuera = Eje(puntoPorche.position - c.center);
            var der = Vector3.Cross(Vector3.up, hAfuera);
            Grupo(puntoPorche.position + hAfuera * 9f + der * 9f, 3, 1.2f, 0.5f, 1.2f);
            Grupo(puntoPorche.position + hAfuera * 7f - der * 10f, 3, 1.2f, 0.4f, 1.1f);
            Grupo(c.center - hAfuera * 9.5f + der * 9f, 3, 1.3f, 0.5f, 1.3f);
        }
        Debug.Log("[Ambiente] bosque: " + n + " pinos de tamaños distintos y rocas en el claro");
    }

    void FarolPorche()
    {
        // Both the door and the porch point are needed to place the lantern.
        if (!puertaEntrada || !puntoPorche) return;
        var b = Caja(puertaEntrada.gameObject);
        var hAfuera = Eje(puntoPorche.position - CasaB().center);
        var der = Vector3.Cross(Vector3.up, hAfuera);
        // Junto al quicio y un paso por fuera
        var cuelga = b.center + der * (Mathf.Abs(Vector3.Dot(b.extents, der)) + 0.42f) + hAfuera * 0.32f;
        cuelga.y = b.min.y + 1.72f;
        var hierro = MatColor("Farol_hierro", new Color(0.06f, 0.055f, 0.05f), 0.4f, 0.7f);
        // The plate's thin side is set by whether der has an x component, so the plate lies flat
        // against the wall.
        Pieza(raizAmb, "Farol_placa", cuelga - hAfuera * 0.2f + Vector3.up * 0.2f,
            der.x != 0f ? new Vector3(0.1f, 0.16f, 0.02f) : new Vector3(0.02f, 0.16f, 0.1f),
            hierro, 0.004f);
        TuboEntre(raizAmb, "Farol_brazo", raizAmb.InverseTransformPoint(cuelga - hAfuera * 0.2f + Vector3.up * 0.24f),
            raizAmb.InverseTransformPoint(cuelga + Vector3.up * 0.3f), 0.009f, hierro);
        // The chain runs down from 0.3 to 0.2 above the hanging point.
        TuboEntre(raizAmb, "Farol_cadena", raizAmb.InverseTransformPoint(cuelga + Vector3.up * 0.3f),
            raizAmb.InverseTransformPoint(cuelga + Vector3.up * 0.2f), 0.004f, hierro);
        // The hallway lamp is copied at 0.62 scale and turned 20°. If it is missing, the bedside
        // lamp is copied unscaled instead.
        var farol = Clon("Farol_pasillo", cuelga, 20f, 0.62f);
        if (!farol)
        {
            farol = Clon("Farol_mesita", cuelga);
        }
        if (farol)
        {
            var fb = Caja(farol);
            // Lifts the lamp so its top meets the chain's lower end, 0.20 above the hanging point.
            farol.transform.position += Vector3.up * (cuelga.y + 0.20f - fb.max.y);
        }

        // La luz, un poco por delante del farol
        var luz = new GameObject("Luz_farol_porche").AddComponent<Light>();
        luz.transform.SetParent(raizAmb, true);
        luz.transform.position = cuelga + hAfuera * 0.12f;
        // Aims outward and downward at 45°.
        luz.transform.rotation = Quaternion.LookRotation(hAfuera + Vector3.down);
        luz.type = LightType.Spot;
        luz.color = new Color(1f, 0.66f, 0.36f);
        luz.range = 5.5f;
        luz.intensity = 2.2f;
        luz.shadows = LightShadows.Soft;
        // The light starts off. Adding it to bombillas includes it wherever that array is used.
        luz.enabled = false;
        luz.gameObject.AddComponent<Parpadeo>().Base = 2.2f;
        if (bombillas != null) bombillas = bombillas.Concat(new[] { luz }).ToArray();
    }

    void TonosMadera()
    {
        // Four brightness factors applied to wall panels.
        var pasillo = new float[] { 1.00f, 0.90f, 1.08f, 0.82f };
        int n = 0;
        // Inactive renderers are included. Only walls, partitions and shop walls pass the name
        // filter.
        foreach (var r in FindObjectsByType<MeshRenderer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (!r.name.StartsWith("Muro_") && !r.name.StartsWith("Tabique_") && !r.name.StartsWith("Tienda_muro")) continue;
            var viejas = r.sharedMaterials;
            // se reparten por el nombre, no al azar
            int baldosa = Mathf.Abs(r.name.GetHashCode()) % pasillo.Length;
            for (int i = 0; i < viejas.Length; i++)
            {
                // Slots that are empty or have no _BaseColor are left as they are.
                if (!viejas[i] || !viejas[i].HasProperty("_BaseColor")) continue;
                var c = viejas[i].GetColor("_BaseColor");
                // Each slot steps one factor further along. For example, baldosa 2 and slot 1 use
                // pasillo[3] = 0.82.
                float f = pasillo[(baldosa + i) % pasillo.Length];
                // A per-slot property block changes the colour for this renderer only, leaving the
                // shared material untouched.
                var bloque = new MaterialPropertyBlock();
                r.GetPropertyBlock(bloque, i);
                // Green and blue are scaled slightly lower than red, which warms the tone.
                bloque.SetColor("_BaseColor", new Color(c.r * f, c.g * f * 0.99f, c.b * f * 0.97f, c.a));
                r.SetPropertyBlock(bloque, i);
            }
            n++;
        }
        Debug.Log("[Ambiente] paños de pared con tono propio: " + n);
    }

    void CocinaVivida()
    {
        if (!cocinaT) return;
        if (!escurridor) escurridor = Escurridor(SitioEncimera(-0.52f, -0.02f));
        // The rack is reparented to raizAmb whether it was reused or newly built.
        escurridor.transform.SetParent(raizAmb, true);
        var esmalte = MatColor("Plato_esmalte", new Color(0.83f, 0.83f, 0.79f), 0.6f, 0f);
        var be = Caja(escurridor);
        // dos platos en el escurridor
        for (int i = 0; i < 2; i++)
        {
            var plato = PiezaTorno(escurridor.transform, "Plato_escurriendo", Vector3.zero,
                new[] { new Vector2(0f, 0.004f), new Vector2(0.055f, 0.004f), new Vector2(0.075f, 0.012f),
                        new Vector2(0.108f, 0.030f), new Vector2(0.112f, 0.030f), new Vector2(0.078f, 0.008f),
                        new Vector2(0.055f, 0f), new Vector2(0f, 0f) }, esmalte);
            // The plate's local forward points up, so it stands on edge facing along
            // cocinaT.right, tilted 10°.
            plato.transform.rotation = Quaternion.LookRotation(Vector3.up, cocinaT.right) * Quaternion.Euler(0f, 0f, 10f);
            var bp = Caja(plato);
            // Each plate is centred on the rack, 0.012 above its bottom, and moved 0.07 and then
            // 0.12 along cocinaT.right.
            plato.transform.position += new Vector3(be.center.x - bp.center.x, be.min.y + 0.012f - bp.min.y, be.center.z - bp.center.z)
                + cocinaT.right * (0.07f + i * 0.05f);
        }
        var pano = MatColor("Pano_cocina", new Color(0.55f, 0.16f, 0.13f), 0.08f, 0f);
        var allaTrapo = SitioEncimera(-1.05f, 0.27f);
        var mira = Quaternion.LookRotation(cocinaT.forward, Vector3.up);
        // The towel is two thin boxes: a flat piece on the counter and a hanging piece.
        Pieza(raizAmb, "Pano_arriba", allaTrapo + Vector3.up * 0.004f,
            new Vector3(0.30f, 0.006f, 0.12f), pano, 0.002f, mira);
        // The hanging piece sits 0.063 forward and 0.12 down from the flat piece, tilted 3° back,
        // so it looks draped over the edge.
        Pieza(raizAmb, "Pano_cae", allaTrapo + cocinaT.forward * 0.063f + Vector3.down * 0.12f,
            new Vector3(0.30f, 0.26f, 0.006f), pano, 0.002f,
            mira * Quaternion.Euler(-3f, 0f, 0f));
    }

    void SotanoTubos()
    {
        if (!cabT) return;
        // TuboEntre is given points local to raizAmb, so L converts B's results. Pieza and Clon
        // take the world points directly.
        Vector3 L(float x, float y, float z) { return raizAmb.InverseTransformPoint(B(x, y, z)); }
        var plomo = MatColor("Tubo_plomo", new Color(0.20f, 0.2f, 0.19f), 0.35f, 0.6f);
        var cobre = MatColor("Tubo_cobre", new Color(0.36f, 0.2f, 0.12f), 0.45f, 0.7f);
        // The lead pipe runs along and then drops, sharing the corner point at z -0.12 so the two
        // segments meet. The copper pipe runs alongside with a branch at x 9.
        TuboEntre(raizAmb, "Tubo_sotano", L(6.4f, 8.6f, -2.6f), L(6.4f, 8.6f, -0.12f), 0.028f, plomo);
        TuboEntre(raizAmb, "Tubo_sotano", L(6.4f, 8.6f, -0.12f), L(6.4f, 0.5f, -0.12f), 0.028f, plomo);
        TuboEntre(raizAmb, "Tubo_sotano", L(6.55f, 8.6f, -0.2f), L(11.6f, 8.6f, -0.2f), 0.02f, cobre);
        TuboEntre(raizAmb, "Tubo_sotano", L(9f, 8.6f, -0.2f), L(9f, 8.6f, -2f), 0.02f, cobre);
        // Clamps hold the lead downpipe at three heights.
        foreach (float yy in new[] { 7f, 4.5f, 2f })
            Pieza(raizAmb, "Tubo_abrazadera", B(6.4f, yy, -0.1f), new Vector3(0.09f, 0.03f, 0.03f), plomo, 0.004f);
        var sitioCarton = B(7.0f, 7.9f, -2.6f);
        // The lower carton keeps its solid collider. The one stacked 0.37 above gets none.
        Clon("Caja_carton", sitioCarton, 15f, 1.1f, true);
        Clon("Caja_carton", sitioCarton + new Vector3(0.05f, 0.37f, 0.02f), -20f, 0.9f);
        Clon("Lejia", B(7.7f, 8.2f, -2.6f), 40f, 1.3f);
    }
}
