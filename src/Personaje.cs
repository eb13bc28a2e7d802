using UnityEngine;

/// <summary>
/// Un personaje con varias formas a la vista pero UNA animación que cuenta: solo la
/// forma en curso está activa, y la animación se le aplica a ella. Sirve para todo
/// aquel que gasta más de una figura.
/// Cambiar de forma empieza el clip de nuevo, desde el primer cuadro.
/// </summary>
public class Personaje : MonoBehaviour
{
    public Animator[] formas;
    public int Actual  { get; private set; }
    /// <summary>El clip que está sonando (lo sigue al cambiar de forma).</summary>
    public string ClipActual { get; private set; } = "quieto";
    /// <summary>
    /// Null when there are no forms or Actual is past the end.
    /// </summary>
    Animator Anim => formas != null && formas.Length > Actual ? formas[Actual] : null;

    void Awake() { Forma(Actual); }

    /// <summary>Saca la forma i (y guarda las demás), y le pone su animación.</summary>
    public void Forma(int i)
    {
        if (formas == null || formas.Length == 0) return;
        // An index out of range picks the first or last form.
        Actual = Mathf.Clamp(i, 0, formas.Length - 1);
        for (int f = 0; f < formas.Length; f++)
            if (formas[f]) formas[f].gameObject.SetActive(f == Actual);
        // Mix 0 restarts the current clip from frame 0 on the new form.
        Animar(ClipActual, 0f);
    }

    /// <summary>Cambia la animación de la forma en curso (corte seco, o mezcla de <paramref name="mezcla"/> segundos).</summary>
    public void Animar(string clip, float mezcla = 0.25f)
    {
        ClipActual = clip;     // se aplique o no: al volver a la forma ha de seguir igual
        var a = Anim;
        // An inactive form only records the clip; OnEnable plays it later.
        if (!a || !a.isActiveAndEnabled) return;
        int h = Animator.StringToHash(clip);
        if (!a.HasState(0, h)) { Debug.LogWarning(name + ": no tiene la animación «" + clip + "»"); return; }
        if (mezcla <= 0f) a.Play(h, 0, 0f); else a.CrossFadeInFixedTime(h, mezcla);
        // Update(0) poses the first frame before speed 0 freezes it. Other clips restore speed 1
        // only when frozen, so a speed set by Velocidad is kept.
        if (clip == "quieto") { a.Play(h, 0, 0f); a.Update(0f); a.speed = 0f; }   // la pose del primer cuadro, parada
        else if (a.speed == 0f) a.speed = 1f;
    }

    /// <summary>Velocidad de la animación en curso (0 la congela en su cuadro).</summary>
    public void Velocidad(float v) { var a = Anim; if (a) a.speed = v; }

    // Al volver a verse: se arranca la animación en curso (corte seco).
    void OnEnable() { Animar(ClipActual, 0f); }
}
