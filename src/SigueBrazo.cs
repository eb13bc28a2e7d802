using UnityEngine;

/// <summary>
/// Una pieza estirada entre dos huesos, por el último tramo que va del codo a la
/// mano. Lleva encima las gotas.
/// </summary>
public class SigueBrazo : MonoBehaviour
{
    public Transform codo, mano, gotas;
    public float grosor = 0.04f, tramo = 0.5f;

    void LateUpdate()
    {
        if (!codo || !mano) return;
        // a sits tramo of the way back from the hand. With tramo 0.5 it is the middle of the
        // forearm.
        Vector3 a = Vector3.Lerp(codo.position, mano.position, 1 - tramo), b = mano.position, c = b - a;
        float d = c.magnitude;
        // Under 1 cm the piece is not moved, which avoids dividing by a length near zero.
        if (d < 0.01f) return;
        transform.SetPositionAndRotation((a + b) * 0.5f, Quaternion.FromToRotation(Vector3.up, c / d));
        // For a mesh two units tall on Y, this spans a to b plus half the thickness.
        transform.localScale = new Vector3(grosor, d * 0.5f + grosor * 0.5f, grosor);
        if (gotas) gotas.position = Vector3.Lerp(a, b, 0.4f);
    }
}
