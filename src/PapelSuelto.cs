using UnityEngine;

/// <summary>
/// Papel suelto en una mesa: se recoge como cualquier coleccionable y, al usarlo,
/// se muestra su texto en el visor, en el idioma de la partida.
/// </summary>
public class PapelSuelto : Coleccionable
{
    public override void Usar()
    {
        // Ignored while there is no viewer or it is already showing something.
        if (!Visor.I || Visor.I.Mirando) return;
        Visor.I.Mostrar(this, Idioma.Ingles ? textoEN : textoES, null);
    }
}
