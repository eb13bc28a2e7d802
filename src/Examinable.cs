using UnityEngine;

/// <summary>
/// Objeto que el jugador puede <b>examinar de cerca</b> en el <see cref="Visor"/>.
/// </summary>
public class Examinable : Interactuable
{
    [TextArea] public string textoES;
    [TextArea] public string textoEN;
    bool dicho;

    void Reset() { accionES = "Examinar"; accionEN = "Examine"; }

    public override void Usar()
    {
        // Does nothing while the viewer is already showing an object.
        if (Visor.I && !Visor.I.Mirando) Visor.I.Mostrar(this);
    }

    /// <summary>Lo que dice al examinarlo, una sola vez, con su voz y su subtítulo.</summary>
    public void Comentar()
    {
        // Speaks once per object, and never if there is no Spanish text. The voice is looked up
        // from the English text.
        if (dicho || !Narrador.I || string.IsNullOrEmpty(textoES)) return;
        dicho = true;
        Narrador.I.Decir(textoES, textoEN, Guion.Voz(Guion.Slug(textoEN)), 0f);
    }
}
