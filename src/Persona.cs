using UnityEngine;

/// <summary>
/// Bulto del modelo. Dos cosas, cada una por lo suyo:
///
/// <b>Mirar a Ti</b>: cuando está cerca y por delante, el cuello y la cabeza giran
/// hacia la cámara, con un tope de giro; con <see cref="soloMirar"/> el cuerpo entero
/// se vuelve además hacia Ti, dentro de un margen.
///
/// <b>Hablar</b>: mientras el narrador dice una línea que empieza por uno de los
/// <see cref="prefijos"/>, la cabeza cabecea con el volumen de la voz.
/// </summary>
[DefaultExecutionOrder(50)]
public class Persona : MonoBehaviour
{
    /// <summary>Prefijos de las líneas que dice este personaje.</summary>
    public string[] prefijos;
    /// <summary>
    /// yaw0 is taken once, on the first soloMirar frame. The body turn is an offset from it.
    /// </summary>
    float yaw0, yawAct;
    bool hayYaw = false;
    public bool soloMirar = false;
    Quaternion reposoCabeza, reposoCuello;
    bool hayReposo = false, hayFrente = false;
    Vector3 frenteLocal = Vector3.forward;
    Quaternion giroSuave = Quaternion.identity;

    Transform cabeza, cuello, pecho;
    float peso = 0;
    float habla;
    float semilla;

    void Start()
    {
        semilla = Random.value * 50f;
        // Matching is case-insensitive and takes plain or ":"-prefixed rig names. If several
        // match, the last one found wins.
        foreach (var t in GetComponentsInChildren<Transform>(true))
        {
            string n = t.name.ToLowerInvariant();
            if (n == "head" || n.EndsWith(":head")) cabeza = t;
            else if (n == "neck" || n.EndsWith(":neck")) cuello = t;
            else if (n == "spine" || n.EndsWith(":spine2") || n == "spine2") pecho = t;
        }
        // La cara: un marcador «headfront» bajo el modelo; su dirección desde la
        // cabeza es el frente de esta.
        foreach (var t in transform.GetComponentsInChildren<Transform>(true))
            if (t.name.ToLowerInvariant() == "headfront" && cabeza)
            {
                // Kept in head-local space, so the face direction follows the animated head.
                frenteLocal = cabeza.InverseTransformDirection(t.position - cabeza.position).normalized;
                hayFrente = true;
                break;
            }
    }

    bool Hablando()
    {
        string n = Narrador.I ? Narrador.I.ActualES : null;
        if (string.IsNullOrEmpty(n) || prefijos == null) return false;
        // Any matching prefix counts. An empty prefix matches every line.
        foreach (string p in prefijos) if (n.StartsWith(p)) return true;
        return false;
    }

    /// <summary>
    /// This runs in LateUpdate, after animation, so every rotation below is layered on top of the
    /// animated pose.
    /// </summary>
    void LateUpdate()
    {
        // El cuerpo (si lo tiene); es independiente de si hay cabeza.
        var pie = GetComponent<DePie>() ?? GetComponentInParent<DePie>() ?? GetComponentInChildren<DePie>();
        if (pie) pie.Aplicar();

        if (!cabeza || !Jugador.I) return;
        float t = Time.time + semilla;
        if (soloMirar)
        {
            // The rest pose is captured once, on the first frame. Later animation of head and neck
            // is overridden by it.
            if (!hayReposo)
            {
                hayReposo = true;
                reposoCabeza = cabeza.localRotation;
                if (cuello) reposoCuello = cuello.localRotation;
                // Without a headfront marker, the body's forward at that moment is taken as the
                // face.
                if (!hayFrente) frenteLocal = cabeza.InverseTransformDirection(transform.forward).normalized;
            }
            cabeza.localRotation = reposoCabeza;            // fija por encima de lo que la animación meta debajo
            if (cuello) cuello.localRotation = reposoCuello;
        }

        // ¿le han venido a ver? El giro del cuerpo entero.
        if (soloMirar)
        {
            if (!hayYaw) { hayYaw = true; yaw0 = transform.eulerAngles.y; }
            Vector3 hacia = Jugador.I.camara.position - transform.position;
            hacia.y = 0f;
            float dest = 0f;
            // Only between 0.2 m (0.04 is 0.2 squared) and 7 m, measured flat. Otherwise the body
            // returns to yaw0.
            if (hacia.magnitude < 7f && hacia.sqrMagnitude > 0.04f)
                dest = Mathf.Clamp(Mathf.DeltaAngle(yaw0, Quaternion.LookRotation(hacia.normalized, Vector3.up).eulerAngles.y), -65f, 65f);
            // At 75°/s, the full 65° takes under a second.
            yawAct = Mathf.MoveTowardsAngle(yawAct, dest, 75f * Time.deltaTime);
            transform.rotation = Quaternion.Euler(0f, yaw0 + yawAct, 0f);
        }

        if (pecho && !soloMirar)
            pecho.rotation = Quaternion.AngleAxis(Mathf.Sin(t * 1.5f) * 1.3f, pecho.right) * pecho.rotation;

        // La cabeza, a Ti: cuello y cabeza se reparten el giro. frente es la dirección
        // de la cara.
        Vector3 aMi = Jugador.I.camara.position - cabeza.position;
        Vector3 frente = cabeza.TransformDirection(frenteLocal);
        bool detectado = aMi.magnitude < 7f &&
            Vector3.Angle(transform.forward, new Vector3(aMi.x, 0, aMi.z)) < (soloMirar ? 125f : 110f);
        // Full weight fades in or out over about 0.67 s.
        peso = Mathf.MoveTowards(peso, detectado ? 1f : 0f, Time.deltaTime * 1.5f);
        Quaternion giroConc = Quaternion.FromToRotation(frente, aMi.normalized);
        giroConc.ToAngleAxis(out float g, out Vector3 ej);
        // ToAngleAxis gives 0..360. This maps it to a signed angle so the clamp works both ways.
        if (g > 180f) g -= 360f;
        float tope = soloMirar ? 80f : 60f;
        giroConc = Quaternion.AngleAxis(Mathf.Clamp(g, -tope, tope), ej);
        giroSuave = Quaternion.Slerp(giroSuave, Quaternion.Slerp(Quaternion.identity, giroConc, peso), Time.deltaTime * 3f);
        // The neck takes 35 % of the turn and the head the other 65 %. Without a neck, the head
        // takes all of it.
        if (cuello) cuello.rotation = Quaternion.Slerp(Quaternion.identity, giroSuave, 0.35f) * cuello.rotation;
        cabeza.rotation = Quaternion.Slerp(Quaternion.identity, giroSuave, cuello ? 0.65f : 1f) * cabeza.rotation;

        float objetivo = !soloMirar && Hablando()
            ? Mathf.Clamp01(0.25f + (Narrador.I ? Narrador.I.Volumen : 0f) * 6f) : 0f;
        habla = Mathf.Lerp(habla, objetivo, Time.deltaTime * 10f);
        // Below 0.01 the nodding is skipped entirely.
        if (habla > 0.01f)
        {
            float cab = (Mathf.PerlinNoise(t * 2.2f, 0) - .5f) * 7f * habla + Mathf.Sin(t * 7f) * 1.2f * habla;
            float lad = (Mathf.PerlinNoise(0, t * 0.7f) - .5f) * 5f * habla;
            cabeza.rotation = Quaternion.AngleAxis(cab, cabeza.right)
                * Quaternion.AngleAxis(lad, cabeza.TransformDirection(frenteLocal)) * cabeza.rotation;
        }
    }
}
