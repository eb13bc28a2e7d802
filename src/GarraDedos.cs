using UnityEngine;

// Cierre de los dedos sobre una bola. La garra recorre los huesos de la mano:
// los hijos que solo llevan Transform, dedo a dedo y falange a falange. Para
// cada hueso calcula el eje y el ángulo con los que su punta llega a la bola.
// Después los pliega según "cierre".
public class GarraDedos : MonoBehaviour
{
    public float gradosNudillo = 70f, gradosMedio = 95f, gradosPunta = 75f;
    // Distancia de la muñeca al nacimiento de los dedos; se mide en Preparar.
    public float LargoPalma { get; private set; } = 0.10f;
    [Range(0f, 1f)] public float cierre;  // 0 reposo y 1 plegada hasta el tope
    public float extra;  // grados que se pliegan de más, escalados por el cierre
    // Invierte la dirección de la palma que devuelve PalmaLocal.
    public bool invertirPalma;

    /// <summary>
    /// h, base0, eje, padre, nivel and tope are parallel arrays indexed by bone.
    /// </summary>
    Transform mano;                         // la muñeca, raíz del montón
    Transform[] h;
    Quaternion[] base0;
    Vector3[] eje;                          // eje de giro de cada hueso, en su espacio local
    int[] padre;                            // padre de cada hueso, -1 los de la raíz
    int[] nivel;                            // 0 nudillo, 1 medio, 2 punta de cada dedo
    float[] tope;                           // fracción máxima de pliegue de cada hueso, 0 si no se dobla
    bool listo;

    // Recoge los dedos que cuelgan de la mano con todas sus falanges. Las
    // cadenas de un solo hueso se descartan.
    public void Preparar(Transform laMano)
    {
        Soltar(false);
        mano = laMano;
        var vivos = new System.Collections.Generic.List<Transform>();
        var padres = new System.Collections.Generic.List<int>();
        var niveles = new System.Collections.Generic.List<int>();
        float largoPalma = 0f;
        for (int i = 0; i < mano.childCount; i++)
        {
            Transform dedo = mano.GetChild(i);
            if (!EsHueso(dedo)) continue;
            int desde = vivos.Count;
            // Recoger adds each bone before its children, so a parent always has a lower index
            // than its children. Punta and the limit pass in Agarrar rely on that order.
            Recoger(dedo, -1, 0, vivos, padres, niveles);
            if (vivos.Count - desde < 2)
            {
                // All three lists are trimmed together so their indices stay aligned.
                vivos.RemoveRange(desde, vivos.Count - desde);  // huesos sueltos, sin falanges
                padres.RemoveRange(desde, padres.Count - desde);
                niveles.RemoveRange(desde, niveles.Count - desde);
            }
            else largoPalma = Mathf.Max(largoPalma, (dedo.position - mano.position).magnitude);
        }
        h = vivos.ToArray();
        padre = padres.ToArray();
        nivel = niveles.ToArray();
        int n = h.Length;
        base0 = new Quaternion[n];
        eje = new Vector3[n];
        tope = new float[n];
        for (int i = 0; i < n; i++) base0[i] = h[i].localRotation;
        // If no finger is found, the previous length is kept (0.10 at start).
        if (largoPalma > 0.001f) LargoPalma = largoPalma;
        cierre = 0f;
        extra = 0f;
        // Nothing bends until Agarrar has computed the axes and limits.
        listo = false;
    }

    // Un hueso es un objeto que no lleva más componente que su Transform.
    static bool EsHueso(Transform t) => t.GetComponents<Component>().Length == 1;

    static void Recoger(Transform t, int p, int niv, System.Collections.Generic.List<Transform> hs,
                        System.Collections.Generic.List<int> ps, System.Collections.Generic.List<int> ns)
    {
        int yo = hs.Count;
        hs.Add(t); ps.Add(p); ns.Add(niv);
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (EsHueso(c)) Recoger(c, yo, niv + 1, hs, ps, ns);
        }
    }

    // La punta de un hueso: la media de las posiciones de sus hijos.
    bool Punta(int i, out Vector3 p)
    {
        p = Vector3.zero;
        int n = 0;
        // Children come after their parent, so the search starts at i + 1.
        for (int j = i + 1; j < h.Length; j++)
            if (padre[j] == i) { p += h[j].position; n++; }
        if (n == 0) return false;
        p /= n;
        return true;
    }

    /// <summary>
    /// Levels deeper than 2 use the tip angle.
    /// </summary>
    float Grados(int i) => nivel[i] == 0 ? gradosNudillo : nivel[i] == 1 ? gradosMedio : gradosPunta;

    void Reposo()
    {
        if (h == null) return;
        for (int i = 0; i < h.Length; i++)
            if (h[i]) h[i].localRotation = base0[i];
    }

    // Dirección de la palma en el espacio de la mano. Se toma la media de lo
    // que se desvía cada falange (sin los nudillos) de la dirección de su
    // hueso padre. Devuelve cero si no se puede medir.
    public Vector3 PalmaLocal()
    {
        if (h == null || !mano) return Vector3.zero;
        Vector3 suma = Vector3.zero;
        int n = 0;
        for (int i = 0; i < h.Length; i++)
        {
            if (nivel[i] == 0 || !Punta(i, out Vector3 punta)) continue;
            Vector3 hueso = h[i].position - h[i].parent.position;
            Vector3 dedo = punta - h[i].position;
            if (hueso.sqrMagnitude < 1e-8f || dedo.sqrMagnitude < 1e-8f) continue;
            hueso.Normalize();
            dedo.Normalize();
            // Only the part of the finger direction at right angles to the bone is kept, that is,
            // the sideways bend.
            suma += dedo - hueso * Vector3.Dot(dedo, hueso);
            n++;
        }
        if (n == 0) return Vector3.zero;
        suma /= n;
        // Bends that nearly cancel out give no usable direction.
        if (suma.magnitude < 0.05f) return Vector3.zero;
        Vector3 local = mano.InverseTransformDirection(suma.normalized);
        return invertirPalma ? -local : local;
    }

    // Calcula, para una bola de centro y radio dados, el eje de giro de cada
    // hueso hacia la bola y cuánto puede plegarse antes de tocarla. Después
    // vuelve al reposo. El pliegue lo aplica LateUpdate según "cierre".
    public void Agarrar(Vector3 centro, float radio)
    {
        if (h == null || h.Length == 0) return;
        Reposo();
        // Fingers may sink up to a tenth of the radius into the ball.
        float alcance = radio * 0.9f;
        for (int i = 0; i < h.Length; i++)
        {
            // A bone without children is measured along the line from its parent to itself.
            Vector3 dir = Punta(i, out Vector3 punta) ? punta - h[i].position : h[i].position - h[i].parent.position;
            eje[i] = Vector3.zero;
            if (dir.sqrMagnitude < 1e-8f) continue;
            dir.Normalize();
            Vector3 haciaBola = centro - h[i].position;
            // Projecting onto the plane at right angles to the bone, the cross product gives the
            // axis that turns the bone toward the ball.
            haciaBola -= dir * Vector3.Dot(haciaBola, dir);
            if (haciaBola.sqrMagnitude < 1e-8f) continue;
            // The axis is stored in the bone's local space because it is applied after base0 in
            // local rotation.
            eje[i] = Quaternion.Inverse(h[i].rotation) * Vector3.Cross(dir, haciaBola.normalized).normalized;
        }
        // Los padres van antes que sus hijos, así que cada hueso se mide con su
        // padre ya plegado hasta el tope.
        for (int i = 0; i < h.Length; i++)
        {
            tope[i] = 0f;
            if (eje[i] == Vector3.zero) continue;
            if (!Punta(i, out _))
            {
                // Las puntas sin hijos siguen a su padre.
                tope[i] = padre[i] >= 0 ? tope[padre[i]] * 0.6f : 0f;
                continue;
            }
            float lo = 0f, hi = 1f;
            // Eight halvings give 1/256 of the bone's angle; for 95 degrees that is about 0.37
            // degrees.
            for (int k = 0; k < 8; k++)
            {
                float medio = (lo + hi) * 0.5f;
                h[i].localRotation = base0[i] * Quaternion.AngleAxis(Grados(i) * medio, eje[i]);
                Punta(i, out Vector3 punta);
                Vector3 mitad = (h[i].position + punta) * 0.5f;
                // Both the tip and the midpoint of the bone must stay outside the reach.
                if ((punta - centro).magnitude >= alcance && (mitad - centro).magnitude >= alcance) lo = medio;
                else hi = medio;
            }
            // Each bone with an axis bends at least 15 percent, even if it already touches the
            // ball.
            tope[i] = Mathf.Max(lo, 0.15f);
            // The bone is left at its limit so its children are measured against the folded
            // parent.
            h[i].localRotation = base0[i] * Quaternion.AngleAxis(Grados(i) * tope[i], eje[i]);
        }
        Reposo();
        listo = true;
    }

    void LateUpdate()
    {
        if (!listo) return;
        float c = Mathf.Clamp01(cierre);
        for (int i = 0; i < h.Length; i++)
            if (h[i] && tope[i] > 0f)
                h[i].localRotation = base0[i] * Quaternion.AngleAxis(Grados(i) * tope[i] * c + extra * c, eje[i]);
    }

    // Devuelve los dedos al reposo y, si se pide, quita el componente.
    public void Soltar(bool destruir = true)
    {
        Reposo();
        listo = false;
        cierre = 0f;
        extra = 0f;
        if (destruir) Destroy(this);
    }
}
