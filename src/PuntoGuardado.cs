using UnityEngine;

/// <summary>
/// "Rebobinar" desde un punto del capítulo.
///
/// Se guarda el capítulo y cuántas tareas se llevan hechas en él, para poder
/// volver hasta ahí sin repetir lo hecho. Una sola posición, la última. Valen
/// las tareas, no los minutos.
/// </summary>
public static class PuntoGuardado
{
    /// <summary>
    /// Objetivo -1 means no rewind is pending. Zero also counts as not rewinding.
    /// </summary>
    public static bool Rebobinando => Objetivo > 0;

    /// <summary>El capítulo guardado, o <c>-1</c> si todavía no hay nada.</summary>
    public static int Cap => PlayerPrefs.GetInt("ti_cp_cap", -1);
    public static int N   => PlayerPrefs.GetInt("ti_cp_n", 0);

    public static int Hechas;

    /// <summary>
    /// Statics are reset when play starts, so nothing carries over from an earlier session in the
    /// editor.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reiniciar() { Objetivo = -1; Hechas = 0; capActual = -1; }

    /// <summary>Al comenzar un capítulo. Si hay un rebobinado pendiente y no hay
    /// ya un <see cref="PruebaAuto"/> en la escena, se empieza a rebobinar; si
    /// no, se guarda el comienzo del capítulo.</summary>
    public static void EmpiezaCapitulo(int cap)
    {
        Hechas = 0; capActual = cap;
        if (Rebobinando)
        {
            // If a PruebaAuto is already in the scene, the pending rewind is dropped and the
            // chapter start is saved as usual.
            if (Object.FindAnyObjectByType<PruebaAuto>() != null) Objetivo = -1;
            else { PruebaAuto.EmpezarRebobinado(Objetivo); return; }
        }
        // While Prueba is active, the saved point is never touched.
        if (Prueba.Activa) return;
        PlayerPrefs.SetInt("ti_cp_cap", cap);
        PlayerPrefs.SetInt("ti_cp_n", 0);
        PlayerPrefs.Save();
    }

    static int capActual = -1;

    public static void TareaHecha()
    {
        Hechas++;
        // Tasks are still counted while rewinding, during Prueba, or before any chapter has
        // started, but they are not saved.
        if (Rebobinando || Prueba.Activa || capActual < 0) return;
        // Solo avanza el punto, nunca lo retrasa.
        if (Cap == capActual && Hechas > N)
        {
            PlayerPrefs.SetInt("ti_cp_n", Hechas);
            PlayerPrefs.Save();
        }
    }

    public static void Borrar()
    {
        if (Prueba.Activa) return;
        PlayerPrefs.DeleteKey("ti_cp_cap"); PlayerPrefs.DeleteKey("ti_cp_n");
        PlayerPrefs.Save();
    }

    public static int Objetivo = -1;
}
