/*
 * Shows the calendar page's text in the viewer, in English or Spanish, and enlarges the player's
 * examination holder.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// Hoja del calendario colgada en la pared.
public class CalendarioPared : Examinable
{
    public override void Usar()
    {
        if (Visor.I == null || Visor.I.Mirando) return;
        string t = Idioma.Ingles
            ? "November 1994. Thursday the 17th, circled in pen: \"Dr. Hale 10:00\"."
            : "Noviembre de 1994. El jueves 17, rodeado a boli: «Dr. Hale 10:00».";
        // The camera's Examinando child is scaled to 1.7 only when Mostrar returns true.
        if (Visor.I.Mostrar(this, t, null) && Jugador.I)
        {
            var examinando = Jugador.I.camara.Find("Examinando");
            if (examinando) examinando.localScale = Vector3.one * 1.7f;
        }
    }
}
