using UnityEngine;

/// <summary>Objeto coleccionable (recorte, octavilla...): al cogerlo se lee y queda anotado en el Archivo.</summary>
public class Coleccionable : Interactuable
{
    public static int Total = 6;
    public Texture2D imagen;
    [TextArea(2, 8)] public string textoES, textoEN;

    /// <summary>
    /// Read from PlayerPrefs, so the count persists between sessions.
    /// </summary>
    public static int Encontrados => PlayerPrefs.GetInt("coleccionables", 0);

    void Reset() { accionES = "Mirar"; accionEN = "Look"; }

    public override void Usar()
    {
        // El recorte/cartel se abre en el visor; si no lo hay o se está mirando, en el lector.
        Archivo.Apuntar(id);
        string txt = (Idioma.Ingles ? textoEN : textoES) + "\n\n<alpha=#77>" + (Idioma.Ingles ? "Archive " : "Archivo ")
            + Archivo.Encontrados + "/" + Archivo.Datos.Length;
        // The viewer is used only when it exists, is not already showing something, and accepts.
        // Otherwise the note reader opens. base.Usar is handed over as a callback in both cases.
        if (Visor.I && !Visor.I.Mirando && Visor.I.Mostrar(this, txt, () => base.Usar())) return;
        LectorNotas.I.AbrirImagen(imagen, txt, () => base.Usar());
    }
}
