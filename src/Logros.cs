using System.Linq;
using UnityEngine;

/// Logros del juego, guardados en local (PlayerPrefs ti_logro_*).
/// Al conseguir uno se encola su aviso en pantalla (LogroAviso).
public static class Logros
{
	/// Mientras es true, los avisos se quedan en cola salvo en el menú.
	public static bool Retener;

	/// <summary>
	/// Resets the hold flag between play sessions when static fields persist.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	static void Reiniciar() { Retener = false; }

	public class L { public string id, es, en, dES, dEN; public bool oculto; public int icono; }
	/// icono: índice en el atlas 4x4 de Resources/Arte/logros_iconos.
	public static readonly L[] Lista = {
		new L { id = "fin0", es = "La carretera", en = "The Road", dES = "Final de la carretera.", dEN = "The road ending.", oculto = true, icono = 0 },
		new L { id = "fin1", es = "La escopeta", en = "The Shotgun", dES = "Final de la escopeta.", dEN = "The shotgun ending.", oculto = true, icono = 1 },
		new L { id = "fin2", es = "La cinta", en = "The Tape", dES = "El final secreto.", dEN = "The secret ending.", oculto = true, icono = 2 },
		new L { id = "fin3", es = "El agente", en = "The Officer", dES = "Final del agente.", dEN = "The officer ending.", oculto = true, icono = 3 },
		new L { id = "finales", es = "Todas las cintas", en = "Every Tape", dES = "Encuentra los cuatro finales.", dEN = "Find all four endings.", icono = 15 },
		new L { id = "pistas", es = "Alguien tendrá que creerte", en = "Someone Has to Believe You", dES = "Graba las cinco pruebas con la cámara.", dEN = "Film all five pieces of evidence.", icono = 6 },
		new L { id = "archivo", es = "El archivo de Elías", en = "Elias's Archive", dES = "Encuentra todas las fotos, recortes y cintas.", dEN = "Find every photo, clipping and tape.", icono = 7 },
		new L { id = "cintas", es = "La voz de Elías", en = "Elias's Voice", dES = "Escucha enteras las dos cintas del abuelo.", dEN = "Listen to both of grandpa's tapes to the end.", icono = 8 },
		new L { id = "duke", es = "Buen chico", en = "Good Boy", dES = "Acaricia a Duke y dale de comer los dos días.", dEN = "Pet Duke and feed him both days.", icono = 4 },
		new L { id = "amanecer", es = "Hasta que amanezca", en = "Until Sunrise", dES = "Supera la última noche sin morir ni una vez.", dEN = "Get through the last night without dying once.", icono = 14 },
		new L { id = "noeres", es = "No eres tú", en = "That's Not You", dES = "No le abriste la puerta.", dEN = "You didn't open the door.", oculto = true, icono = 10 },
		new L { id = "abrir", es = "Hace frío aquí fuera", en = "It's Cold Out Here", dES = "Le abriste la puerta.", dEN = "You opened the door.", oculto = true, icono = 9 },
		new L { id = "cristal", es = "Tras el cristal", en = "Behind the Glass", dES = "Graba una prueba de fuera desde dentro de casa.", dEN = "Film outdoor evidence from inside the house.", oculto = true, icono = 11 },
	};

	/// <summary>
	/// Only a stored 1 counts as unlocked.
	/// </summary>
	public static bool Tiene(string id) { return PlayerPrefs.GetInt("ti_logro_" + id, 0) == 1; }
	public static int Conseguidos { get { return Lista.Count(l => Tiene(l.id)); } }

	public static void Dar(string id)
	{
		L l = Lista.FirstOrDefault(x => x.id == id);
		// Unknown ids and owned achievements are ignored, so repeated calls never save or notify
		// twice.
		if (l == null || Tiene(id)) return;
		PlayerPrefs.SetInt("ti_logro_" + id, 1);
		// Saved at once so the unlock survives a crash or forced quit.
		PlayerPrefs.Save();
		Debug.Log("[Logros] conseguido «" + id + "» (" + Conseguidos + "/" + Lista.Length + ")");
		LogroAviso.Encolar(l);
	}

	/// Marca un bit guardado en PlayerPrefs. Cuando están todos los de `todos` → el logro.
	public static void Marca(string clave, int bit, int todos, string logro)
	{
		int m = PlayerPrefs.GetInt("ti_marca_" + clave, 0) | bit;
		PlayerPrefs.SetInt("ti_marca_" + clave, m);
		PlayerPrefs.Save();
		if ((m & todos) == todos) Dar(logro);
	}

	/// Al entrar en un final. sinMorir: da también el de superar la noche sin morir.
	public static void Final(int f, bool sinMorir)
	{
		Dar("fin" + f);
		if (sinMorir) Dar("amanecer");
		// This is checked on every ending, and Dar ignores repeats.
		if (Guion.FinalesVistos >= 4) Dar("finales");
	}

	/// Icono del logro, recortado del atlas de 4x4.
	public static Sprite Icono(int i)
	{
		// The cache is rebuilt if it was never filled or if its sprites were destroyed.
		if (iconos == null || iconos.Length == 0 || !iconos[0])
		{
			Texture2D t = Resources.Load<Texture2D>("Arte/logros_iconos");
			if (!t) return null;
			iconos = new Sprite[16];
			// Cell side is width/4 with a 4% inset on each side. For a 512 px atlas: s=128,
			// m=5.12, and the crop is 117.76 px.
			float s = t.width / 4f, m = s * 0.04f;
			for (int k = 0; k < 16; k++)
				iconos[k] = Sprite.Create(t, new Rect(k % 4 * s + m, t.height - (k / 4 + 1) * s + m, s - 2 * m, s - 2 * m), new Vector2(0.5f, 0.5f), 100);
		}
		// Out-of-range indices fall back to the nearest valid cell instead of throwing.
		return iconos[Mathf.Clamp(i, 0, 15)];
	}
	static Sprite[] iconos;

	/// La fuente VT323 si está cargada; si no, la de por defecto de TextMeshPro.
	public static TMPro.TMP_FontAsset Fuente()
	{
		// Also finds loaded font assets that are not in the scene. The name match ignores case.
		TMPro.TMP_FontAsset f = Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>()
			.FirstOrDefault(x => x && x.name.ToLowerInvariant().Contains("vt323"));
		return f ? f : TMPro.TMP_Settings.defaultFontAsset;
	}
}
