using UnityEngine;

/// <summary>
/// Lo que nadie explica: el crujido, la casa que cruje, la rama, el búho.
///
/// Cada cosa rara tiene un máximo de veces por capítulo guardado, para que
/// siga siendo rara.
/// </summary>
public static class Raros
{
    /// <summary>La clave guardada de cada cosa, por capítulo.</summary>
    static string K(string clave) => "ti_raro_" + Menu.CapituloGuardado + "_" + clave;

    /// <summary>
    /// Si todavía toca: cada clave ocurre como mucho <paramref name="max"/>
    /// veces en el capítulo guardado.
    /// </summary>
    public static bool Permiso(string clave, int max)
    {
        // The count is kept per saved chapter, so reloading does not reset it. Switching
        // Menu.CapituloGuardado gives a fresh count.
        int usados = PlayerPrefs.GetInt(K(clave), 0);
        // A max of zero or less never allows the event.
        if (usados >= max) return false;
        PlayerPrefs.SetInt(K(clave), usados + 1);
        PlayerPrefs.Save();
        Debug.Log("[Raros] " + clave + " " + (usados + 1) + "/" + max + " (capítulo " + Menu.CapituloGuardado + ")");
        return true;
    }

    /// <summary>Al volver a empezar el juego, que lo de antes no cuente.</summary>
    public static void Olvidar()
    {
        // Only chapters 0 to 9 and the four keys listed below are cleared. Any other key passed to
        // Permiso keeps its count.
        for (int c = 0; c <= 9; c++)
            foreach (var k in claves)
                PlayerPrefs.DeleteKey("ti_raro_" + c + "_" + k);
    }

    static readonly string[] claves = { "crujido", "casa_cruje", "rama", "buho" };
}
