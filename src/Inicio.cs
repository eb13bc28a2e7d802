using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// El arranque: lo que el reproductor de Unity haría al cargar la escena. Monta los objetos de la
/// escena que los scripts esperan y nunca crean (Guion, el jugador y su cámara, la interfaz) y se
/// los pasa al bucle del motor. Del mapa, la casa y los objetos no se monta nada.
/// </summary>
public static class Inicio
{
    static void Main() => StandIn.Host.Run(MontarEscena);

    /// <summary>La escena: se vuelve a montar en cada carga.</summary>
    public static void MontarEscena()
    {
        // El jugador, con su cámara, la interacción y la linterna en la mano.
        var jugador = new GameObject("Jugador").AddComponent<Jugador>();
        jugador.transform.position = new Vector3(0f, 1f, 0f);
        var cam = new GameObject("Camara");
        cam.tag = "MainCamera";
        cam.transform.SetParent(jugador.transform, false);
        cam.transform.localPosition = new Vector3(0f, jugador.alturaOjos - 1f, 0f);
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        jugador.camara = cam.transform;
        var linterna = new GameObject("Linterna").AddComponent<Light>();
        linterna.type = LightType.Spot;
        linterna.enabled = false;
        linterna.transform.SetParent(cam.transform, false);
        var interaccion = cam.AddComponent<Interaccion>();
        interaccion.linterna = linterna;

        // La interfaz: un lienzo sobre la pantalla.
        var lienzo = new GameObject("Interfaz", typeof(RectTransform)).AddComponent<Canvas>();
        lienzo.renderMode = RenderMode.ScreenSpaceOverlay;
        lienzo.gameObject.AddComponent<CanvasScaler>();
        Transform ui = lienzo.transform;
        interaccion.textoAccion = Texto(ui, "TextoAccion", 30, new Vector2(0.5f, 0.42f));

        var cinta = Hijo(ui, "Cinta").AddComponent<Cinta>();
        cinta.rec = Texto(cinta.transform, "Rec", 40, new Vector2(0.08f, 0.92f));
        cinta.fecha = Texto(cinta.transform, "Fecha", 36, new Vector2(0.85f, 0.08f));

        var tareas = Hijo(ui, "Tareas").AddComponent<Tareas>();
        tareas.lista = Texto(tareas.transform, "Lista", 26, new Vector2(0.15f, 0.8f));

        var narrador = Hijo(ui, "Narrador").AddComponent<Narrador>();
        narrador.subtitulo = Texto(narrador.transform, "Subtitulo", 34, new Vector2(0.5f, 0.12f));

        var lector = Hijo(ui, "LectorNotas").AddComponent<LectorNotas>();
        lector.grupo = lector.gameObject.AddComponent<CanvasGroup>();
        lector.texto = Texto(lector.transform, "Texto", 30, new Vector2(0.5f, 0.5f));
        lector.ayuda = Texto(lector.transform, "Ayuda", 24, new Vector2(0.5f, 0.2f));

        var fundido = Hijo(ui, "Fundido").AddComponent<Fundido>();
        var negro = Hijo(fundido.transform, "Negro");
        negro.AddComponent<Image>().color = Color.black;
        Estirar((RectTransform)negro.transform);
        fundido.negro = negro.AddComponent<CanvasGroup>();
        fundido.titulo = Texto(fundido.transform, "Titulo", 72, new Vector2(0.5f, 0.55f));
        fundido.subtitulo = Texto(fundido.transform, "Subtitulo", 40, new Vector2(0.5f, 0.45f));

        // El guion, con la cinta de vídeo y sin nada del mapa.
        var guion = new GameObject("Guion").AddComponent<Guion>();
        guion.cinta = cinta;
        guion.bombillas = new Light[0];
        guion.tablasVentanas = new GameObject[0];
        guion.puntosTejado = new Transform[0];
        guion.cortesCarretera = new Transform[0];
    }

    static GameObject Hijo(Transform padre, string nombre)
    {
        var g = new GameObject(nombre, typeof(RectTransform));
        g.transform.SetParent(padre, false);
        Estirar((RectTransform)g.transform);
        return g;
    }

    static void Estirar(RectTransform r)
    {
        r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
        r.offsetMin = r.offsetMax = Vector2.zero;
    }

    static TMP_Text Texto(Transform padre, string nombre, float tam, Vector2 ancla)
    {
        var t = new GameObject(nombre, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        t.transform.SetParent(padre, false);
        t.rectTransform.anchorMin = t.rectTransform.anchorMax = ancla;
        t.rectTransform.sizeDelta = new Vector2(1400, 200);
        t.fontSize = tam;
        t.alignment = TextAlignmentOptions.Center;
        return t;
    }
}
