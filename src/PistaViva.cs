using UnityEngine;

/// <summary>Pista sin grabar: el sitio que se graba con la cámara VHS estando a menos de «radio» de su centro y mirándolo.</summary>
public class PistaViva
{
    public int n;            // número de la pista (su bit en la preferencia «pistas»)
    public Vector3 centro;
    public float radio;
}
