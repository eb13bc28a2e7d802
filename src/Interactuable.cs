using UnityEngine;
using UnityEngine.Events;

/// Interacción genérica: utilizable (puertas, cajones, luces, palancas).
public class Interactuable : MonoBehaviour
{
    public string id;
    public string accionES = "Usar";
    public string accionEN = "Use";
    /// La casa guiada va abriendo las cosas poco a poco: nada funciona hasta que su turno llega
    /// (el rincón de la tienda, la trampilla del sótano).
    public bool activo = true;

    /// <summary>
    /// Read on every call, so a language change shows up at once.
    /// </summary>
    public string Accion => Idioma.Ingles ? accionEN : accionES;
    public UnityEvent alUsar;

    /// <summary>
    /// Static, so these are shared by every interactable: the last id used and the total use count.
    /// </summary>
    public static string UltimoId;
    public static int Usos;
    public event System.Action<Interactuable> Usado;

    public virtual void Usar()
    {
        // Order: static record, then the inspector UnityEvent, then the C# event.
        UltimoId = id; Usos++;
        Debug.Log($"[Interacción] usado «{id}» ({name})");
        alUsar?.Invoke();
        Usado?.Invoke(this);
    }
}
