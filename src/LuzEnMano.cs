using UnityEngine;

/// Enciende esta luz solo mientras la luz llamada "Linterna" exista y esté encendida.
public class LuzEnMano : MonoBehaviour
{
	Light l;
	Light lin;
	float sig;

	void Start() { l = GetComponent<Light>(); }

	void Update()
	{
		// Searches only while no linterna is held or it was destroyed, on unscaled time so it runs
		// during pause.
		if (!lin && Time.unscaledTime > sig)
		{
			sig = Time.unscaledTime + 1f;                 // re-busca a 1s por si se construye despacio
			foreach (var s in Object.FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None))
				if (s.name == "Linterna") { lin = s; break; }
		}
		// Without a linterna this light stays off.
		if (l) l.enabled = lin && lin.isActiveAndEnabled; // sigue a la linterna
	}
}
