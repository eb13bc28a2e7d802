using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Devuelve los huesos de un personaje a la pose de su definición (sacada de las bindposes de su
/// malla) mientras está quieto, y sobre ella BAJA LOS BRAZOS: la pose de reposo viene con los brazos en cruz.
/// Al andar deshace el giro que trae la cadera y, si se pide, baja también los brazos con un vaivén.
///
/// Huesos: se buscan por NOMBRE. Se recolocan ordenados por su profundidad en el árbol: el padre delante
/// del hijo.
///
/// Para recolocar huesos se guardan localRotation Y localPosition: con las dos, el cuerpo vuelve a estar
/// donde dice su posición y cada hueso pone su orientación encima.</summary>
[DefaultExecutionOrder(-50)]
public class DePie : MonoBehaviour
{
    public Personaje personaje; // de él salen el clip actual y la orientación
    Transform[] huesos;
    Vector3[] lp;
    Quaternion[] lr;
    bool listo, mal;
    Transform pecho; // para saber de qué lado está cada brazo
    public bool brazosAbajoAndando;
    public bool bajarBrazos = true;

    void Preparar()
    {
        listo = true;
        // The renderer with the most bones is taken as the skeleton.
        var malla = GetComponentsInChildren<SkinnedMeshRenderer>(true).OrderByDescending(s => s.bones.Length).FirstOrDefault();
        // Bone i pairs with bindpose i, so the two arrays must have the same length. A failure
        // sets mal for good, because listo is already true.
        if (!malla || !malla.sharedMesh || malla.bones.Length == 0
            || malla.sharedMesh.bindposes.Length != malla.bones.Length) { mal = true; return; }
        int n = malla.bones.Length;
        var bs = malla.bones;
        var bp = malla.sharedMesh.bindposes;
        // Parents come before children, because setting a parent's world pose afterwards would
        // move children that were already placed.
        var orden = Enumerable.Range(0, n).Where(i => bs[i]).OrderBy(i => Profundidad(bs[i])).ToArray();
        var origLP = bs.Select(b => b ? b.localPosition : Vector3.zero).ToArray();
        var origLR = bs.Select(b => b ? b.localRotation : Quaternion.identity).ToArray();
        var w2l = malla.transform.localToWorldMatrix;
        foreach (int i in orden)
        {
            // The mesh's local-to-world matrix times the inverse bindpose gives the bone's world
            // matrix in the rest pose. Column 3 is the position, column 2 is forward and column 1
            // is up.
            var d = w2l * bp[i].inverse;
            bs[i].SetPositionAndRotation(d.GetColumn(3), Quaternion.LookRotation(d.GetColumn(2), d.GetColumn(1)));
        }
        // The rest pose is read back as local values once every bone has been placed.
        huesos = orden.Select(i => bs[i]).ToArray();
        lp = huesos.Select(b => b.localPosition).ToArray();
        lr = huesos.Select(b => b.localRotation).ToArray();
        hips = huesos.FirstOrDefault(t => t.name == "Hips");
        // This is the hip rotation relative to the root in the rest pose. It is later removed so
        // that only the added turn is measured.
        if (hips) hipsBase = Quaternion.Inverse((personaje ? personaje.transform : transform).rotation) * hips.rotation;
        // Cada hueso vuelve a su sitio, con su ROTACIÓN de antes.
        for (int i = 0; i < bs.Length; i++) if (bs[i])
        {
            bs[i].localPosition = origLP[i];
            bs[i].localRotation = origLR[i];
        }
        // Del pecho para arriba: el brazo pasa por los hombros
        pecho = Hueso(n, "Spine02") ?? Hueso(n, "Spine01") ?? Hueso(n, "Spine");
        // Los brazos que hay
        foreach (string lado in new[] { "Left", "Right" })
        {
            var b = new Brazo { brazo = Hueso(n, lado + "Arm"), ante = Hueso(n, lado + "ForeArm"), mano = Hueso(n, lado + "Hand") };
            // An arm is only used if all three of its bones exist.
            if (b.brazo && b.ante && b.mano) bz.Add(b);
        }
        // vertices and boneWeights can only be read from a readable mesh. Otherwise dirMano stays
        // zero and the hand is never aimed.
        if (!malla.sharedMesh.isReadable)
        {
            Debug.LogWarning("[DePie] la malla de " + name + " no se puede leer: las manos se quedan como vengan");
        }
        else
        {
            var vs = malla.sharedMesh.vertices;
            var bw = malla.sharedMesh.boneWeights;
            foreach (var b in bz)
            {
                int k = System.Array.IndexOf(bs, b.mano);
                if (k < 0) continue;
                Vector3 suma = Vector3.zero; int cuenta = 0;
                for (int v = 0; v < bw.Length; v++)
                    if (bw[v].boneIndex0 == k && bw[v].weight0 > 0.5f)
                    {
                        // The bindpose takes the vertex into the hand's local space. Only vertices
                        // whose main influence is the hand, with a weight above 0.5, are counted.
                        suma += bp[k].MultiplyPoint3x4(vs[v]);
                        cuenta++;
                    }
                // More than 8 vertices and a non-zero sum are needed. Otherwise dirMano stays
                // zero.
                if (cuenta > 8 && suma.sqrMagnitude > 1e-10f) b.dirMano = (suma / cuenta).normalized;
            }
        }
    }

    class Brazo
    {
        public Transform brazo, ante, mano;
        public Vector3 dirMano; // vértices de la mano hacia la punta, en la pose de reposo
    }

    /// <summary>Resumen de las manos encontradas y su ángulo con el antebrazo, para depurar.</summary>
    public string Huesos()
    {
        if (!listo) Preparar();
        if (mal) return "sin esqueleto";
        var ultimo = new System.Text.StringBuilder();
        foreach (var m in bz)
            ultimo.Append(m.mano.name + " dir " + m.dirMano.ToString("0.00") + " ángulo con el antebrazo "
                          + (m.dirMano != Vector3.zero ? Vector3.Angle(m.mano.TransformDirection(m.dirMano), m.mano.position - m.ante.position).ToString("0") : "?") + "° · ");
        return ultimo.ToString();
    }

    /// <summary>
    /// Only the ordered bones are searched, by exact name. The result is null if there is no match.
    /// </summary>
    Transform Hueso(int n, string nombre) => huesos.FirstOrDefault(t => t.name == nombre);

    static int Profundidad(Transform t) { int p = 0; while (t.parent) { p++; t = t.parent; } return p; }

    Transform hips;
    Quaternion hipsBase;
    float giroSuave;
    bool hayGiro;

    void LateUpdate() => Aplicar();
    int hecho = -1;

    /// <summary>Se aplica una vez por frame, desde LateUpdate o desde quien lo llame antes.</summary>
    public void Aplicar()
    {
        // A second call in the same frame, or a call while the component is disabled, does
        // nothing.
        if (hecho == Time.frameCount || !isActiveAndEnabled) return;
        hecho = Time.frameCount;
        if (!listo) Preparar();
        if (mal) return;
        // With no personaje assigned, the rest-pose branch always runs.
        if (personaje && personaje.ClipActual != "quieto")
        {
            // Without a bone named exactly "Hips", walking leaves the pose untouched.
            if (!hips) return;
            var raiz = (personaje ? personaje.transform : transform);
            var giro = Quaternion.Inverse(raiz.rotation) * hips.rotation * Quaternion.Inverse(hipsBase) * Vector3.forward;
            // This is the yaw of the hip turn. A forward vector of (0.26, 0, 0.97) gives about
            // 15°.
            float gradosDelGiro = Mathf.Atan2(giro.x, giro.z) * Mathf.Rad2Deg;
            // The first walking frame takes the angle directly. After that it eases toward it at
            // 0.8·dt, about 1.3% of the gap per frame at 60 fps.
            if (!hayGiro) { hayGiro = true; giroSuave = gradosDelGiro; }
            else giroSuave = Mathf.LerpAngle(giroSuave, gradosDelGiro, Time.deltaTime * 0.8f);
            // Por debajo de los cuatro grados no se gira.
            if (Mathf.Abs(giroSuave) > 4)
                hips.RotateAround(hips.position, raiz.up, -giroSuave); // se gira por encima de las piernas, sin marcarlas
            if (brazosAbajoAndando && bajarBrazos)
            {
                // Brazos composes onto the current rotations, so the arms are reset to rest first
                // to give the same starting point every frame.
                foreach (var b in bz)
                    foreach (var h in new[] { b.brazo, b.ante, b.mano })
                    {
                        int i = System.Array.IndexOf(huesos, h); // i>=0: el hueso existe
                        if (i >= 0) h.localRotation = lr[i];
                    }
                if (!animPropio) animPropio = GetComponent<Animator>();
                // One full swing per loop of the clip. Without an Animator, 4.2 rad/s is about
                // 0.67 swings per second.
                float fase = animPropio && animPropio.isActiveAndEnabled
                    ? animPropio.GetCurrentAnimatorStateInfo(0).normalizedTime * Mathf.PI * 2f // el paso del clip
                    : Time.time * 4.2f; // sin Animator, a ritmo fijo
                Brazos(raiz, Mathf.Sin(fase) * braceo);
            }
            return;
        }
        // The next walk starts smoothing from scratch.
        hayGiro = false;
        for (int i = 0; i < huesos.Length; i++) if (huesos[i])
        {
            huesos[i].localPosition = lp[i];
            huesos[i].localRotation = lr[i];
        }
        if (!bajarBrazos) return;
        Brazos((personaje ? personaje.transform : transform), 0f);
    }

    /// <summary>Cuánto se bajan los brazos sobre la pose de reposo (0 a 1) y cuánto se giran las palmas, en grados.</summary>
    public float brazos = 1f, giroPalmas = -80f;
    public float braceo = 0.13f; // a lo que se le abren y cierran los brazos al andar
    static public float GiroPrueba = float.NaN; // para pruebas: si no es NaN, manda sobre giroPalmas
    Animator animPropio;

    void Brazos(Transform raiz, float vaiven)
    {
        var arriba = raiz.up;
        var delante = raiz.forward;
        var fuera = raiz.right;
        foreach (var b in bz)
        {
            // The side sign comes from the arm's position against the root's right axis. A value
            // of exactly 0 counts as the right side.
            float sentido = Mathf.Sign(Vector3.Dot(b.brazo.position - (pecho ? pecho.position : raiz.position), fuera));
            if (sentido == 0) sentido = 1;
            delante = raiz.forward * 1f;
            // Mostly downward, slightly outward and forward. The swing is multiplied by the side
            // sign so the two arms move in opposite directions.
            Vector3 deseo = (-arriba + fuera * sentido * 0.085f + raiz.forward * (0.015f + vaiven * sentido) // manos al frente
                             ).normalized;
            var faltaArr = Quaternion.FromToRotation((b.ante.position - b.brazo.position).normalized, deseo);
            // The upper arm goes first because the forearm's measured direction depends on it.
            // brazos at 0 leaves it unchanged and at 1 aims it fully.
            b.brazo.rotation = Quaternion.Slerp(Quaternion.identity, faltaArr, brazos) * b.brazo.rotation;
            float gp = float.IsNaN(GiroPrueba) ? giroPalmas : GiroPrueba;
            // The palm twist is split 0.55 / 0.45 between the upper arm and the forearm, together
            // the whole angle. At -80° that is 44° and 36°, mirrored per side.
            b.brazo.rotation = Quaternion.AngleAxis(-sentido * gp * 0.55f, deseo) * b.brazo.rotation;
            Vector3 antDeseo = (-arriba + fuera * sentido * 0.05f + delante * (0.03f + vaiven * sentido * 1.25f)).normalized;
            var faltaAnt = Quaternion.FromToRotation((b.mano.position - b.ante.position).normalized, antDeseo);
            b.ante.rotation = Quaternion.Slerp(Quaternion.identity, faltaAnt, brazos) * b.ante.rotation;
            b.ante.rotation = Quaternion.AngleAxis(-sentido * gp * 0.45f, antDeseo) * b.ante.rotation;
            if (b.dirMano != Vector3.zero)
            {
                var ahora = b.mano.TransformDirection(b.dirMano).normalized;
                // FromToRotation is the smallest turn that aligns the hand with the forearm, so
                // the hand's twist is kept.
                var falta = Quaternion.FromToRotation(ahora, (antDeseo + delante * 0.04f).normalized);
                b.mano.rotation = falta * b.mano.rotation; // que se pierda lo menos posible de la pose
            }
        }
    }

    readonly List<Brazo> bz = new List<Brazo>();
}
