using UnityEngine;

/// <summary>
/// Alarga una cabeza (escala <see cref="factor"/> a lo alto, y un poco a lo ancho) y, si hay eje, la inclina
/// y la ladea respecto a él.
/// </summary>
public class EstirarCabeza : MonoBehaviour
{
    public float factor = 1f;
    public float inclinar;     // grados sobre el eje X del eje
    public float ladear;       // grados sobre el eje Z del eje
    public Transform eje;      // sin él no se gira
    Vector3 base0;
    bool tiene;
    Quaternion relInicial;     // rotación inicial de la cabeza respecto al eje
    bool relTiene;

    void LateUpdate()
    {
        // Primero se coloca de pie.
        var dp = GetComponentInParent<DePie>();
        // The standing pose is applied first each frame, so the tilt and scale build on it.
        if (dp) dp.Aplicar();

        if (!tiene)
        {
            // The scale is captured once. Later changes to localScale are overwritten, not used as
            // a base.
            base0 = transform.localScale; tiene = true;
        }
        // The offset is recorded the first frame eje is set; it is not taken again if eje changes.
        if (eje && !relTiene) { relInicial = Quaternion.Inverse(eje.rotation) * transform.rotation; relTiene = true; }
        if ((inclinar != 0 || ladear != 0) && eje)
            transform.rotation = Quaternion.AngleAxis(ladear, eje.forward) * Quaternion.AngleAxis(inclinar, eje.right) * (eje.rotation * relInicial);
        // Width changes by 15% of the height change: factor 2 gives y × 2 and x, z × 1.15.
        transform.localScale = new Vector3(base0.x * (1f + (factor - 1f) * .15f), base0.y * factor, base0.z * (1f + (factor - 1f) * .15f));
    }
}
