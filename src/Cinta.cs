using TMPro;
using UnityEngine;

// El visor de la cinta de vídeo: el letrero REC que parpadea y la fecha
// casera de la grabación del 11-11-94, en la esquina — el reloj del VHS,
// no el reloj real.
public class Cinta : MonoBehaviour
{
    public TMP_Text rec, fecha;
    public System.DateTime inicio = new System.DateTime(1994, 11, 11, 18, 42, 0);
    public float minutosPorSegundo = 0.5f;
    float t;
    //   0 fuera · 1 cámara viva · 2 reproduciendo · 3 rebobinando · 4 en pausa
    public static int Modo;
    public static float Progreso = -1f;     // 0..1: dónde va la repetición
    public static float Reloj = -1f;        // segundos del vídeo para la fecha; < 0 usa el reloj propio
    public static float Duracion;           // en segundos

    // La barra de progreso bajo el visor: franja, parte hecha, bola y tiempo.
    UnityEngine.UI.Image barraFondo, barraHecho, barraBola;
    TMPro.TMP_Text barraTiempo;
    Vector2 fechaPos0; bool fechaPos;

    // Cambia la fecha de arranque y reinicia el reloj del VHS.
    public void Poner(System.DateTime d) { inicio = d; t = 0f; }

    // La franja se construye por código la primera vez que hace falta.
    void Barra(bool ver)
    {
        // Formats seconds as m:ss, so 125.4 becomes "2:05". Negative values show as 0:00.
        string T(float x) { int s = Mathf.Max(0, Mathf.RoundToInt(x)); return (s / 60) + ":" + (s % 60).ToString("00"); }
        // The bar is built once, the first time it must be shown and rec exists.
        if (!barraFondo & ver && rec)
        {
            Transform padre = rec.canvas ? rec.canvas.transform : rec.transform.parent;
            System.Type[] RT = { typeof(RectTransform) };
            UnityEngine.UI.Image Img(string n, Color c)
            {
                var o = new GameObject(n, RT);
                o.transform.SetParent(padre, false);
                var i = o.AddComponent<UnityEngine.UI.Image>();
                i.color = c; i.raycastTarget = false;
                return i;
            }
            barraFondo = Img("Barra_video", new Color(1, 1, 1, .28f));
            var bf = barraFondo.rectTransform;
            bf.anchorMin = new Vector2(0, 0); bf.anchorMax = new Vector2(1, 0);
            bf.pivot = new Vector2(.5f, 0f); bf.offsetMin = new Vector2(40, 34); bf.offsetMax = new Vector2(-40, 41);
            barraHecho = Img("Barra_hecho", new Color(.93f, .12f, .12f, 1f));
            var bh = barraHecho.rectTransform;
            bh.SetParent(bf, false);
            bh.anchorMin = Vector2.zero; bh.anchorMax = new Vector2(0, 1);
            bh.pivot = new Vector2(0, .5f); bh.offsetMin = bh.offsetMax = Vector2.zero;
            barraBola = Img("Barra_bola", new Color(.93f, .12f, .12f, 1f));
            var bb = barraBola.rectTransform;
            bb.SetParent(bf, false);
            bb.anchorMin = bb.anchorMax = new Vector2(0, 0.5f);
            bb.sizeDelta = new Vector2(17f, 17f);
            bb.localRotation = Quaternion.Euler(0, 0, 45);   // en rombo
            barraTiempo = Instantiate(fecha, padre);               // copia del rótulo de la fecha, encima de la franja
            barraTiempo.name = "Barra_tiempo";
            barraTiempo.alignment = TextAlignmentOptions.BottomRight;
            var tt = barraTiempo.rectTransform;
            tt.pivot = new Vector2(0, 0); tt.anchorMin = tt.anchorMax = new Vector2(0, 0);
            tt.anchoredPosition = new Vector2(40, 52);
            tt.sizeDelta = new Vector2(500, 50);
            barraTiempo.fontSize = 30;
        }
        if (!barraFondo) return;
        barraFondo.gameObject.SetActive(ver); barraTiempo.gameObject.SetActive(ver);
        // La fecha sube para no pisar la franja. Se mide una vez.
        if (fecha)
        {
            // The original position is stored once so that repeated calls don't keep adding the 40
            // px offset.
            if (!fechaPos) { fechaPos0 = fecha.rectTransform.anchoredPosition; fechaPos = true; }
            fecha.rectTransform.anchoredPosition = fechaPos0 + (ver ? new Vector2(0, 40f) : Vector2.zero);
        }
        if (!ver) return;
        float x = Mathf.Clamp01(Progreso);
        ((RectTransform)barraHecho.transform).anchorMax = new Vector2(x, 1f);
        ((RectTransform)barraBola.transform).anchorMin = ((RectTransform)barraBola.transform).anchorMax = new Vector2(x, 0.5f);
        barraTiempo.text = T(x * Duracion) + " / " + T(Duracion);
    }

    void Update()
    {
        t += Time.deltaTime;
        bool ver = Modo > 0;
        if (rec) rec.enabled = ver;
        if (fecha) fecha.enabled = ver;
        // The bar shows only in modes 2 to 4 with progress set. A Progreso of -1 hides it.
        Barra(ver && Modo >= 2 && Progreso >= 0f);
        if (!ver) return;
        // PAUSE is visible 0.6 s of every second. The REC dot shows 0.7 s of every 1.2 s.
        bool par = Mathf.Repeat(Time.time, 1f) < .6f;
        if (rec) rec.text =
              Modo == 2 ? "PLAY  >"
            : Modo == 3 ? "<<  REW"
            : Modo == 4 ? (par ? "PAUSE  II" : "")
            : ((Mathf.Repeat(Time.time, 1.2f) < .7f ? "<color=#ff2a2a>●</color> " : "   ") + "REC");
        // At 0.5 minutes per second, 60 s advances the date by 30 minutes, so 18:42 becomes PM
        // 7:12.
        var d = inicio.AddMinutes((Reloj >= 0f ? Reloj : t) * minutosPorSegundo);
        string[] mes = { "ENE", "FEB", "MAR", "ABR", "MAY", "JUN", "JUL", "AGO", "SEP", "OCT", "NOV", "DIC" };
        string[] mesIng = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
        string M = (Idioma.Ingles ? mesIng : mes)[d.Month - 1];
        // Hour 0 shows as AM 12 and hour 12 as PM 12.
        if (fecha) fecha.text = (d.Hour < 12 ? "AM " : "PM ") + (d.Hour % 12 == 0 ? 12 : d.Hour % 12)
                              + ":" + d.Minute.ToString("00") + "\n" + M + ". " + d.Day.ToString("00") + " " + d.Year;
    }
}
