using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// Avisos de logro tipo videojuego: un cajetín que desliza por la esquina de arriba a la derecha
/// con el icono + título del logro, durante unos 4 segundos. Se encolan y salen de uno en uno;
/// se guardan mientras Logros.Retener (salvo en el menú), la pantalla de carga o los créditos.
/// En modo de prueba, el primer aviso mostrado queda anotado para la captura.
public class LogroAviso : MonoBehaviour
{
	static LogroAviso I;
	static readonly Queue<Logros.L> cola = new Queue<Logros.L>();

	RectTransform caja;
	CanvasGroup grupo;
	Image icono;
	TMP_Text titulo, nombre;
	AudioSource audioS;
	bool ocupado;
	float sig;

	/// <summary>
	/// Static fields can outlive a play session when domain reload is off. Clearing them here drops
	/// a destroyed instance and any notices still queued.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	static void Reiniciar() { I = null; cola.Clear(); }

	public static void Encolar(Logros.L l)
	{
		cola.Enqueue(l);
		// Unity's null check also catches a destroyed instance. The canvas is built on the first
		// notice and kept across scene loads, so the queue keeps draining.
		if (!I)
		{
			GameObject o = new GameObject("Logro_aviso", typeof(Canvas), typeof(CanvasScaler));
			Object.DontDestroyOnLoad(o);
			I = o.AddComponent<LogroAviso>();
		}
	}

	void Awake()
	{
		Canvas cv = GetComponent<Canvas>();
		cv.renderMode = RenderMode.ScreenSpaceOverlay;
		cv.sortingOrder = 950;                       // encima del resto de la interfaz
		CanvasScaler cs = GetComponent<CanvasScaler>();
		cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		cs.referenceResolution = new Vector2(1920, 1080);
		cs.matchWidthOrHeight = 0.5f;

		// Cajetín: esquina arriba-derecha, oscuro, con su raya naranja a la izquierda.
		GameObject cj = new GameObject("Caja", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
		cj.transform.SetParent(transform, false);
		caja = (RectTransform)cj.transform;
		// The pivot sits on the top-right anchor, so x is measured from the right edge: +120 is
		// off to the right and -48 is the resting spot.
		caja.anchorMin = caja.anchorMax = caja.pivot = new Vector2(1, 1);
		caja.sizeDelta = new Vector2(560, 96);
		cj.GetComponent<Image>().color = new Color(0.020f, 0.025f, 0.035f, 0.86f);
		cj.GetComponent<Image>().raycastTarget = false;
		grupo = cj.GetComponent<CanvasGroup>();
		grupo.alpha = 0f;
		grupo.blocksRaycasts = false;

		GameObject ray = new GameObject("Raya", typeof(RectTransform), typeof(Image));
		ray.transform.SetParent(caja, false);
		RectTransform rr = (RectTransform)ray.transform;
		rr.anchorMin = new Vector2(0, 0); rr.anchorMax = new Vector2(0, 1);
		rr.pivot = new Vector2(0, 0.5f); rr.sizeDelta = new Vector2(5, 0);
		rr.anchoredPosition = Vector2.zero;
		ray.GetComponent<Image>().color = new Color(1f, 0.55f, 0.12f, 1f);
		ray.GetComponent<Image>().raycastTarget = false;

		// Icono a la izquierda.
		GameObject io = new GameObject("Icono", typeof(RectTransform), typeof(Image));
		io.transform.SetParent(caja, false);
		icono = io.GetComponent<Image>();
		icono.raycastTarget = false;
		icono.preserveAspect = true;
		RectTransform ir = (RectTransform)icono.rectTransform;
		ir.anchorMin = ir.anchorMax = ir.pivot = new Vector2(0, 0.5f);
		ir.anchoredPosition = new Vector2(22, 0);
		ir.sizeDelta = new Vector2(68, 68);

		TMP_FontAsset fuente = Logros.Fuente();
		TMP_Text Tx(float tam, Vector2 pos, Color col)
		{
			GameObject o = new GameObject("Texto", typeof(RectTransform));
			o.transform.SetParent(caja, false);
			TextMeshProUGUI t = o.AddComponent<TextMeshProUGUI>();
			t.font = fuente;
			t.fontSize = tam;
			t.color = col;
			t.alignment = TextAlignmentOptions.Left;
			t.raycastTarget = false;
			t.textWrappingMode = TextWrappingModes.NoWrap;
			t.overflowMode = TextOverflowModes.Ellipsis;
			RectTransform r = t.rectTransform;
			r.anchorMin = r.anchorMax = r.pivot = new Vector2(0, 0.5f);
			r.anchoredPosition = pos;
			r.sizeDelta = new Vector2(440, 40);
			return t;
		}
		titulo = Tx(24, new Vector2(108, 22), new Color(1f, 0.55f, 0.12f));
		titulo.characterSpacing = 6;
		nombre = Tx(36, new Vector2(108, -14), new Color(0.93f, 0.92f, 0.87f));

		// Fuente de sonido para el "conseguido", sin espacializar y sonando aunque haya pausa.
		audioS = gameObject.AddComponent<AudioSource>();
		audioS.playOnAwake = false;
		audioS.spatialBlend = 0;
		audioS.ignoreListenerPause = true;
	}

	void Update()
	{
		// Everything runs on unscaled time, so notices still show and time out while the game is
		// paused.
		if (ocupado || cola.Count == 0 || Time.unscaledTime < sig) return;
		if (Logros.Retener && !Menu.EnMenu) return;
		if (PantallaCarga.Activa || Creditos.Rodando) return;   // los cartones/créditos mandan
		StartCoroutine(Mostrar(cola.Dequeue()));
	}

	IEnumerator Mostrar(Logros.L l)
	{
		ocupado = true;
		bool en = Idioma.Ingles;
		titulo.text = en ? "ACHIEVEMENT" : "LOGRO";
		nombre.text = en ? l.en : l.es;
		icono.sprite = Logros.Icono(l.icono);
		// With no sprite the image is disabled, so no blank square is drawn.
		icono.enabled = icono.sprite;
		AudioClip cl = Resources.Load<AudioClip>("Sonidos/tarea_hecha");
		if (cl) audioS.PlayOneShot(cl, 0.35f);
		if (Prueba.Activa) Debug.Log("[Logros] aviso en pantalla: " + l.id);

		float y = Menu.EnMenu ? -118f : -96f;   // fuera del marco del cartel principal del menú
		// Se cuela de lado y se planta.
		float t = 0;
		while (t < 1f)
		{
			// Ease-out k = 1-(1-t)². At t=0.5, k=0.75 and x = Lerp(120,-48,0.75) = -6.
			float k = 1 - (1 - t) * (1 - t);
			caja.anchoredPosition = new Vector2(Mathf.Lerp(120f, -48f, k), y);
			grupo.alpha = k;
			yield return null;
			// t advances after the yield, so the first frame is drawn at t=0. The slide lasts 0.35
			// s of real time.
			t += Time.unscaledDeltaTime / 0.35f;
		}
		// The loop can end just short of t=1, so the final pose is set exactly.
		caja.anchoredPosition = new Vector2(-48f, y); grupo.alpha = 1f;
		// En modo de prueba se anota el aviso ya plantado para la captura.
		if (Prueba.Activa && Prueba.Aviso == null) Prueba.Aviso = "logro_" + l.id;
		yield return new WaitForSecondsRealtime(4.2f);
		// Y se desvanece.
		t = 0;
		while (t < 1f)
		{
			grupo.alpha = 1 - t;
			yield return null;
			t += Time.unscaledDeltaTime / 0.6f;
		}
		// This leaves a 0.6 s gap before the next queued notice can start.
		grupo.alpha = 0f; sig = Time.unscaledTime + 0.6f; ocupado = false;
	}
}
