using UnityEngine;

// IK analítica de un brazo: lleva la mano a un punto del espacio y dobla el codo en
// el plano que marca el polo.
public class BrazoIK : MonoBehaviour
{
    public Transform hombro, codo, mano;
    public Vector3 objetivo;
    public float peso;

    // Orientación de la mano: dirección local de su eje de la palma y hacia dónde
    // debe apuntar, con su fuerza (0 no la modifica).
    public Vector3 palmaLocal, palmaHacia;
    public float pesoPalma;

    // Polo del codo: hacia dónde apunta el codo al doblarse.
    public Vector3 polo = Vector3.down;

    // Objeto sujeto con la mano, colocado por delante de ella y vuelto respecto al ojo.
    public Transform sujeto;
    public Vector3 ojo;
    public float avanceSujeto = 0.12f, sepSujeto = 0.09f;

    private Quaternion manoBase;
    private bool manoTiene;
    /// <summary>
    /// Order matters: DePie, then the hand reset, arm IK, held object placement, and the palm twist
    /// last.
    /// </summary>
    void LateUpdate()
    {
        // Antes que el IK del brazo y el giro de la mano.
        var depie = GetComponentInChildren<DePie>();
        if (depie) depie.Aplicar();

        // La rotación propia se toma antes de ponerla: así es siempre la misma,
        // no la multiplicación encadenada anterior por anterior.
        bool conPalma = pesoPalma > 0f && palmaLocal != Vector3.zero
            && mano && codo;
        // Restoring the stored rotation each frame keeps the palm twist from stacking on last
        // frame's twist.
        if (manoTiene && mano) mano.localRotation = manoBase;
        if (!conPalma && manoTiene) manoTiene = false;
        if (peso > 0f && hombro && codo && mano)
        {
            var a0 = hombro.position; var b0 = codo.position; var c0 = mano.position;
            float L = (b0 - a0).magnitude, l = (c0 - b0).magnitude;
            // Zero-length bones would divide by zero in the cosine rule.
            if (L >= 1e-4f && l >= 1e-4f)
            {
                // Lerp clamps peso, so values above 1 act as 1.
                Vector3 t = Vector3.Lerp(c0, objetivo, peso);
                Vector3 d = t - a0;
                // Capped just under full reach so Acos stays defined and the arm never locks
                // straight. With L 0.3 and l 0.25 the cap is 0.5495.
                float dc = Mathf.Clamp(d.magnitude, 0.01f, (L + l) * 0.999f);
                Vector3 u = d.normalized;
                // Law of cosines: the shoulder angle between the reach direction and the upper
                // arm.
                float alfa = Mathf.Acos(Mathf.Clamp((L * L + dc * dc - l * l) / (2 * L * dc), -1, 1)) * Mathf.Rad2Deg;
                Vector3 plano = Vector3.ProjectOnPlane(polo, u);
                // A pole parallel to the reach has no usable projection, so the current upper-arm
                // direction is used instead.
                if (plano.sqrMagnitude < 1e-4f) plano = Vector3.ProjectOnPlane(b0 - a0, u);
                plano.Normalize();
                Vector3 codoPos = a0 + Quaternion.AngleAxis(alfa, Vector3.Cross(u, plano)) * u * L;
                hombro.rotation = Quaternion.FromToRotation(b0 - a0, codoPos - a0) * hombro.rotation;
                // Rotating the shoulder moved both joints, so they are read again.
                b0 = codo.position; c0 = mano.position;
                codo.rotation = Quaternion.FromToRotation(c0 - b0, t - b0) * codo.rotation;
            }
        }

        // El sujeto se coloca por delante de la mano, desplazado hacia el ojo, y gira
        // solo en horizontal, de espaldas a él.
        if (sujeto && mano && codo)
        {
            Vector3 eje = (mano.position - codo.position).normalized;
            Vector3 desde = (ojo - mano.position).normalized;
            // Along the forearm by avanceSujeto, then toward ojo by sepSujeto.
            sujeto.position = mano.position + eje * avanceSujeto + desde * sepSujeto;
            Vector3 mirar = ojo - sujeto.position;
            mirar.y = 0f;
            if (mirar.sqrMagnitude > 1e-4f)
                sujeto.rotation = Quaternion.LookRotation(-mirar.normalized, Vector3.up);
        }

        if (!conPalma) return;
        // Captured on the first frame the palm is active, and cleared again when it turns off.
        if (!manoTiene) { manoBase = mano.localRotation; manoTiene = true; }
        var eje0 = (mano.position - codo.position).normalized;
        var hacia = Vector3.ProjectOnPlane(mano.TransformDirection(palmaLocal), eje0);
        Vector3 objDir = Vector3.ProjectOnPlane(palmaHacia, eje0);
        if (hacia.sqrMagnitude > 1e-5f && objDir.sqrMagnitude > 1e-5f)
            mano.rotation = Quaternion.AngleAxis(Vector3.SignedAngle(hacia, objDir, eje0)
                * Mathf.Clamp01(pesoPalma), eje0) * mano.rotation;
    }
}
