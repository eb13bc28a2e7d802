using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pulsaciones sintéticas para los tests automáticos: anotan una pulsación y el juego
/// la lee unos fotogramas después. Solo gobierna el recorrido automático (Activa);
/// nunca toca las entradas reales del usuario.
/// </summary>
public static class Prueba
{
    public static bool Activa;
    /// <summary>Cartel sobre el mapa en vez de encender los nodos (para no verlos detrás).</summary>
    public static string Aviso;
    /// <summary>
    /// Key name mapped to the frame in which the press was requested.
    /// </summary>
    static readonly Dictionary<string, int> pulsar = new Dictionary<string, int>();   // tecla -> fotograma en que se pidió
    static readonly HashSet<string> mantener = new HashSet<string>();
    public static int Elegir = -1;          // respuesta de un Choices

    public static void Pulsar(string k)
    {
        // Si aún no se ha atendido, no se machaca: cada pulsación vale un uso.
        if (!pulsar.ContainsKey(k)) pulsar[k] = Time.frameCount;
    }
    public static bool P(string k)
    {
        // While inactive, pending presses are neither read nor removed.
        if (!Activa || !pulsar.TryGetValue(k, out int f)) return false;
        // A press is readable only from frame f+1 to f+3; later it is dropped unread.
        if (Time.frameCount - f > 3) { pulsar.Remove(k); return false; }   // caducada
        if (Time.frameCount <= f) return false;   // pedida en este fotograma: se atiende en el siguiente
        pulsar.Remove(k); return true;
    }
    /// <summary>
    /// Held until Mantener(k, false) or Limpiar.
    /// </summary>
    public static bool M(string k) => Activa && mantener.Contains(k);
    public static void Mantener(string k, bool on) { if (on) mantener.Add(k); else mantener.Remove(k); }
    /// <summary>
    /// Returns the requested frame, or "-" when nothing is pending.
    /// </summary>
    public static string Pendiente(string k) => pulsar.TryGetValue(k, out int f) ? f.ToString() : "-";
    public static void Limpiar() { pulsar.Clear(); mantener.Clear(); Elegir = -1; }
}
