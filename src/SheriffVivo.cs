using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// El sheriff vivo: respira, mira a Sebas y tiembla al hablar.
///
/// **Andando** solo se giran los antebrazos sobre su eje, cada uno hacia su lado.
///
/// **Parado** vuelve a su reposo; al hablar el pecho se mece, y si no tiene
/// <see cref="DePie"/> los brazos cuelgan hacia abajo, algo hacia fuera y hacia
/// delante, con un leve vaivén.
///
/// **La cabeza** se gira hacia la cámara del jugador cuando está cerca y por
/// delante, y el cuello la acompaña.
/// </summary>
public class SheriffVivo : MonoBehaviour
{
    /// <summary>Giro de los antebrazos, parado.</summary>
    public static float Giro = 78;

    /// <summary>Giro de los antebrazos al andar.</summary>
    public static float GiroAndar = -78;

    /// <summary>
    /// Statics are reset when play starts, so tweaks made in the editor do not last.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reiniciar() { Giro = 78; GiroAndar = -78; }

    public Guion guion;

    Transform cabeza, cuello, pecho, cadera;
    readonly List<Brazo> brazos = new List<Brazo>();
    Vector3 frenteLocal = Vector3.forward;
    float peso, semilla;
    Quaternion giroSuave = Quaternion.identity;
    readonly Dictionary<Transform, Quaternion> reposo = new Dictionary<Transform, Quaternion>();
    bool listo;

    class Brazo
    {
        public Transform hombro, brazo, ante, mano;
        public float lado;
    }

    /// <summary>
    /// Bones are found by exact name among active children, and any that are missing stay null. An
    /// arm is kept only if its arm, forearm and hand all exist. The current local rotations become
    /// the rest pose.
    /// </summary>
    void Preparar()
    {
        Transform B(string n) => GetComponentsInChildren<Transform>(false).FirstOrDefault(t => t.name == n);
        listo = true;
        // A random time offset keeps several sheriffs from swaying in step.
        semilla = Random.value * 40f;
        brazos.Clear(); reposo.Clear();
        cabeza = B("Head"); cuello = B("neck"); pecho = B("Spine"); cadera = B("Hips");
        foreach (var n in new[] { "Left", "Right" })
        {
            var b = new Brazo { hombro = B(n + "Shoulder"), brazo = B(n + "Arm"), ante = B(n + "ForeArm"), mano = B(n + "Hand") };
            if (b.brazo && b.ante && b.mano) brazos.Add(b);
        }
        var fr = B("headfront");
        // headfront gives the head's facing in head space. Without it, local forward is used.
        if (fr && cabeza) frenteLocal = cabeza.InverseTransformDirection(fr.position - cabeza.position).normalized;
        foreach (var t in new[] { cabeza, cuello, pecho, cadera }.Concat(brazos.SelectMany(b => new[] { b.hombro, b.brazo, b.ante, b.mano })))
            if (t) reposo[t] = t.localRotation;
    }

    /// <summary>
    /// Clearing listo makes the next still frame capture the rest pose again.
    /// </summary>
    void OnEnable() { listo = false; peso = 0; giroSuave = Quaternion.identity; }

    void LateUpdate()
    {
        // DePie aplica primero su postura.
        var dp = GetComponent<DePie>(); if (dp) dp.Aplicar();
        var pp = GetComponent<Personaje>();
        // Any clip other than "quieto" counts as walking.
        if (pp && pp.ClipActual != "quieto")
        {
            if (brazos.Count == 0) Preparar();
            // When he stops, Preparar runs again and captures the rest pose from that frame.
            listo = false;

            // Andando, cada antebrazo se gira sobre su eje hacia el lado del
            // cuerpo en que está.
            Vector3 dcd = transform.right;
            foreach (var b in brazos)
            {
                if (!b.ante || !b.mano) continue;
                // The side comes from which side of the chest the upper arm is on. Exactly zero is
                // treated as the right side.
                float l = Mathf.Sign(Vector3.Dot(b.brazo.position - (pecho ? pecho.position : transform.position), dcd));
                if (l == 0) l = 1;
                Vector3 eje = (b.mano.position - b.ante.position).normalized;
                b.ante.rotation = Quaternion.AngleAxis(GiroAndar * l, eje) * b.ante.rotation;
            }
            return;
        }
        if (!listo) Preparar();
        if (!cabeza) return;
        // Restoring the rest pose first keeps the rotations added below from piling up frame after
        // frame.
        foreach (var kv in reposo) if (kv.Key) kv.Key.localRotation = kv.Value;

        float t = Time.time + semilla;
        // He counts as talking when there is no guion, no luna, or luna is disabled.
        bool hablando = !guion || !guion.luna || !guion.luna.enabled;
        Vector3 arriba = transform.up, delante = transform.forward, dcha = transform.right;

        if (hablando && pecho) // al hablar, el pecho se mece
            pecho.rotation = Quaternion.AngleAxis(Mathf.Sin(t * 1.35f) * 0.6f, dcha) * pecho.rotation;

        if (!GetComponent<DePie>())
        {
            foreach (var b in brazos)
            {
                b.lado = Mathf.Sign(Vector3.Dot(b.brazo.position - (pecho ? pecho.position : transform.position), dcha));
                if (b.lado == 0) b.lado = 1;

                float puntual = hablando ? Mathf.Sin(t * 1.35f + 0.6f) * 0.012f : 0;
                float ondula = hablando ? Mathf.Sin(t * 0.47f + b.lado) * 0.02f : 0;
                // El brazo cuelga hacia abajo, algo hacia fuera y hacia delante;
                // el antebrazo, algo más hacia delante.
                Vector3 deseado = (-arriba + dcha * b.lado * (0.115f + puntual) + delante * (0.03f + ondula)).normalized;
                Vector3 actual = (b.ante.position - b.brazo.position).normalized;
                // The rest pose is restored every frame, so a weight of 0.5 holds the arm at a
                // fixed halfway pose. It does not slowly close the gap.
                b.brazo.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(actual, deseado), hablando ? 1 : 0.5f) * b.brazo.rotation;

                Vector3 dese2 = (-arriba + dcha * b.lado * 0.03f + delante * (0.24f + ondula * 1.5f)).normalized;
                Vector3 act2 = (b.mano.position - b.ante.position).normalized;
                b.ante.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(act2, dese2), hablando ? 1 : 0.25f) * b.ante.rotation;
                // An extra twist around the forearm, mirrored by side.
                b.ante.rotation = Quaternion.AngleAxis(Giro * b.lado, dese2) * b.ante.rotation;
            }
        }

        if (!Jugador.I) return;
        Vector3 hacia = Jugador.I.camara.position - cabeza.position;
        Vector3 dFrente = cabeza.TransformDirection(frenteLocal);
        // He notices the player within 9 m and within 100° of his forward direction, on the
        // horizontal.
        bool oye = hacia.magnitude < 9f && Vector3.Angle(delante, new Vector3(hacia.x, 0, hacia.z)) < 100f;
        // At 1.2 per second, a full turn toward or away from the player takes about 0.83 s.
        peso = Mathf.MoveTowards(peso, oye ? 1 : 0, Time.deltaTime * 1.2f);

        Quaternion cabezaDeseada = Quaternion.FromToRotation(dFrente, hacia.normalized);
        cabezaDeseada.ToAngleAxis(out float ang, out Vector3 ax);
        // ToAngleAxis gives 0 to 360 degrees. Turning values above 180 negative lets the clamp
        // keep ±55° on the short way round.
        if (ang > 180) ang -= 360;
        cabezaDeseada = Quaternion.AngleAxis(Mathf.Clamp(ang, -55f, 55f), ax);
        giroSuave = Quaternion.Slerp(giroSuave, Quaternion.Slerp(Quaternion.identity, cabezaDeseada, peso), Time.deltaTime * 2.4f);

        // The neck takes 35% of the turn and the head the rest.
        if (cuello) cuello.rotation = Quaternion.Slerp(Quaternion.identity, giroSuave, 0.35f) * cuello.rotation;
        // Con cuello delante la cabeza se lleva dos tercios: el resto viene del cuello.
        cabeza.rotation = Quaternion.Slerp(Quaternion.identity, giroSuave, cuello ? 0.65f : 1f) * cabeza.rotation;

        // Mientras habla el sheriff o un agente, la cabeza tiembla con el volumen.
        if (!hablando || !Narrador.I) return;
        string es = Narrador.I.ActualES;
        if (string.IsNullOrEmpty(es) || !(es.StartsWith("SHERIFF:") || es.StartsWith("AGENTE:"))) return;
        // A volume of 0.2 or more gives the full shake, so 0.1 gives half.
        float furia = Mathf.Clamp01(Narrador.I.Volumen * 5f);
        // Perlin noise minus 0.5 gives at most about ±1.6° at full shake.
        cabeza.rotation = Quaternion.AngleAxis((Mathf.PerlinNoise(t * 2f, 0) - 0.5f) * 3.2f * furia, cabeza.right) * cabeza.rotation;
    }
}
