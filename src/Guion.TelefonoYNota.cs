/*
 * Places three props in the loaded scene by measuring renderer bounds and casting rays, then adds
 * the state fields this partial class shares with its other parts. The wall phone is turned, stood
 * upright and moved flush against whichever side the casts choose. A paper note with a nail is
 * built in front of the `caseta` bounds and given a readable `Nota`. The object found as
 * "Mecedora" is turned and moved, and an overlapping "Hacha_chimenea" is pushed aside. Each method
 * returns early and changes nothing when an object it needs is missing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// The first enabled, active mesh under the phone becomes the body `bw`. The first mesh failing
    /// that test becomes the reference `cn`. Inactive children count too, because of the `true`
    /// argument.
    /// </summary>
    private void TelefonoDerecho() {
        Transform tel = Buscar("Telefono_pared");
        if (!tel) return;
        Transform bw = null, cn = null;
        foreach (MeshFilter mf in tel.GetComponentsInChildren<MeshFilter>(true)) {
            Renderer rd = mf.GetComponent<Renderer>();
            if (rd && rd.enabled && mf.gameObject.activeInHierarchy) {
                if (!bw) bw = mf.transform;
            } else if (!cn) cn = mf.transform;
        }
        if (!bw) return;
        MeshFilter wf = bw.GetComponent<MeshFilter>();
        Bounds wb = bw.GetComponent<Renderer>().bounds;
        // Cuánto hueco hay en cada dirección hasta el primer obstáculo
        float Hueco(Vector3 h) {
            // Starts 0.7 m out along `h` and casts 1.4 m back through the centre, so both sides
            // are covered. It returns the distance to the first hit not belonging to the phone, or
            // 0 on no hit.
            foreach (RaycastHit r in Physics.RaycastAll(wb.center + h * 0.7f, -h, 1.4f, -1, QueryTriggerInteraction.Ignore)
                         .OrderBy(x => x.distance))
                if (!r.collider.transform.IsChildOf(tel)) return r.distance;
            return 0f;
        }
        Vector3 atras = Vector3.right;
        // The reference mesh's thinner horizontal size chooses whether x or z is tested. Its
        // centre then stands in for the body's, keeping the body's size, so the casts and the
        // final centring aim at its spot.
        if (cn) {
            Bounds cb0 = cn.GetComponent<Renderer>().bounds;
            atras = cb0.size.x <= cb0.size.z ? Vector3.right : Vector3.forward;
            wb = new Bounds(cb0.center, wb.size);
        }
        // Takes the direction whose cast runs farther before hitting. `paredPos` is that hit's
        // coordinate along it: for a centre at x=2 with a hit at 0.5, it is 2+0.7-0.5=2.2.
        Vector3 pared = Hueco(atras) >= Hueco(-atras) ? atras : -atras;
        float paredPos = Vector3.Dot(wb.center + pared * 0.7f, pared) - Mathf.Max(Hueco(pared), 0.01f);

        Bounds mb = wf.sharedMesh.bounds;
        int el = 0; float mejor = -1f;
        // Finds the local mesh axis that the current rotation points most nearly along world
        // vertical.
        for (int i = 0; i < 3; i++) {
            Vector3 u = Vector3.zero; u[i] = 1f;
            float v = Mathf.Abs(bw.TransformDirection(u).y);
            if (v > mejor) { mejor = v; el = i; }
        }
        int e1 = (el + 1) % 3, e2 = (el + 2) % 3;
        // Of the other two axes, the one with the smaller world-scaled mesh size is the depth:
        // sizes 0.2 and 0.08 pick the 0.08 axis.
        int fondo = mb.size[e1] * Mathf.Abs(bw.lossyScale[e1]) <= mb.size[e2] * Mathf.Abs(bw.lossyScale[e2]) ? e1 : e2;
        Vector3 fe = Vector3.zero; fe[fondo] = 1f;
        Vector3 dc = bw.TransformDirection(fe);
        dc.y = 0f;
        // The depth axis is flattened onto the ground; if almost nothing is left, the phone is
        // left untouched.
        if (dc.sqrMagnitude < 0.001f) return;               // fondo en vertical: a mano
        dc.Normalize();
        // Se GIRA el panel trasero hacia la pared, y después se endereza el eje vertical
        float girar = Vector3.SignedAngle(dc, pared, Vector3.up);
        if (PruebaTelefonoVuelta) girar += 180f;
        Vector3 pivote = bw.GetComponent<Renderer>().bounds.center;
        bw.RotateAround(pivote, Vector3.up, girar + PruebaGiroTelefono);
        Vector3 fd = Vector3.zero; fd[el] = 1f;
        Vector3 hueso = bw.TransformDirection(fd);
        // Flipping `hueso` to point upward keeps the straightening under 90°, so it never turns
        // the phone upside down.
        if (hueso.y < 0f) hueso = -hueso;                  // el signo es ruido
        bw.rotation = Quaternion.FromToRotation(hueso, Vector3.up) * bw.rotation;
        // Makes physics match the rotated phone before its bounds are read again.
        Physics.SyncTransforms();
        Bounds b2 = bw.GetComponent<Renderer>().bounds;
        // `paredAhora` is the bounds face on the negative `pared` side. The first term moves that
        // face to `paredPos` plus 3 mm: 2.2 against 2.15 gives 0.053. The last two terms recentre
        // the phone onto `wb` only across that axis.
        float paredAhora = Vector3.Dot(b2.center, pared) - Mathf.Abs(Vector3.Dot(b2.extents, pared));
        bw.position += pared * (paredPos - paredAhora + 0.003f)      // pegado a la pared
            + (new Vector3(wb.center.x, wb.center.y, wb.center.z) - b2.center)
            - pared * Vector3.Dot(wb.center - b2.center, pared);             // y centrado en su sitio
        Debug.Log($"[Tarde] teléfono: girado {girar:0}°, pared hacia {pared}, fondo {mb.size[fondo] * Mathf.Abs(bw.lossyScale[fondo]):0.00}");
    }
    private void NotaDeTom() {
        if (!caseta) return;
        Material mPapel = MatEscena("Papel") ?? MatColor("Papel_nota",
            new Color(0.78f, 0.74f, 0.62f), 0.05f, 0f);
        Bounds cb = default;
        bool mb = false;
        // The bounds cover every `caseta` renderer except those whose names start with the four
        // skipped prefixes; if none is left, the method returns.
        foreach (Renderer r in caseta.GetComponentsInChildren<Renderer>()) {
            if (r.name.StartsWith("Duke") || r.name.StartsWith("Saco") || r.name.StartsWith("Cuenco")
                || r.name.StartsWith("Pienso")) continue;
            if (!mb) { cb = r.bounds; mb = true; } else cb.Encapsulate(r.bounds);
        }
        if (!mb) return;
        Vector3 hacia = caseta.forward, izq = caseta.right;
        // The cast starts 0.6 m past the front face along `caseta.forward`, 0.38 m along its right
        // and 0.5 m above its bottom, and runs 1.5 m back. On a miss, a hit 0.6 m back with a
        // forward-facing normal is made up.
        Vector3 orig = cb.center + hacia * (Mathf.Abs(Vector3.Dot(cb.extents, hacia)) + 0.6f)
                     + izq * 0.38f;
        orig.y = cb.min.y + 0.5f;
        if (!Physics.Raycast(orig, -hacia, out RaycastHit impacto, 1.5f, -1, QueryTriggerInteraction.Ignore)) {
            impacto = new RaycastHit { point = orig - hacia * 0.6f, normal = hacia };
        }
        // El papel: un cubo plano a ras de la pared
        GameObject nota = GameObject.CreatePrimitive(PrimitiveType.Cube);
        nota.name = "Nota_Tom";
        // The cube's own collider is replaced by a trigger box in local units. Under this scale it
        // spans 0.24 × 0.28 m, a little larger than the 0.15 × 0.2 m paper.
        Destroy(nota.GetComponent<Collider>());
        nota.transform.SetParent(caseta, true);
        // The note sits 6 mm off the surface, with its forward axis pointing into it and a 4°
        // roll.
        nota.transform.position = impacto.point + impacto.normal * 0.006f;
        nota.transform.rotation = Quaternion.LookRotation(-impacto.normal, Vector3.up)
            * Quaternion.Euler(0f, 0f, -4f);   // un pelín torcida: la clava a mano
        nota.transform.localScale = new Vector3(0.15f, 0.2f, 0.004f);
        nota.GetComponent<Renderer>().sharedMaterial = mPapel;
        BoxCollider bc = nota.AddComponent<BoxCollider>();
        bc.size = new Vector3(1.6f, 1.4f, 0.4f);
        bc.isTrigger = true;
        // El clavo, arriba
        GameObject cl = PiezaTorno(nota.transform, "Clavo", Vector3.zero, new[] {
            new Vector2(0f, 0f), new Vector2(0.006f, 0f), new Vector2(0.004f, 0.004f), new Vector2(0f, 0.005f) },
            MatColor("Clavo", new Color(0.10f, 0.09f, 0.08f), 0.4f, 0.7f));
        // The nail is set 8.5 cm above the note centre and 1 mm out, with its up axis along the
        // surface normal.
        cl.transform.position = nota.transform.position + Vector3.up * 0.085f
            + impacto.normal * 0.001f;
        cl.transform.rotation = Quaternion.FromToRotation(Vector3.up, impacto.normal);
        // Sets the id, the two action labels and the two texts of the readable component.
        Nota nt = nota.AddComponent<Nota>();
        nt.id = "nota_tom";
        nt.accionES = "Leer"; nt.accionEN = "Read";
        nt.activo = true;
        nt.textoES = "Le he dado de comer cada día desde lo de Elías.\n\nNo sale de ahí ni a tiros."
            + " No le fuerces.\n\nAhora es tuyo, chaval.\n\n— Tom";
        nt.textoEN = "Been feeding him every day since Elias passed.\n\nHe won't come out of there."
            + " Don't push him.\n\nHe's yours now, kid.\n\n— Tom";
    }
    private void SalonDespejado() {
        Transform mz = Buscar("Mecedora"), tl = Buscar("Tele");
        if (!mz || !tl || !cabT) return;
        // `bm` is measured again after the yaw, because turning changes the box. The move then
        // sets only x and z, so the height is kept.
        Bounds bm = Caja(mz.gameObject), bt = Caja(tl.gameObject);
        Vector3 nuevoM = B(0.95f, 1.0f, 0f);
        Vector3 aTele = bt.center - bm.center; aTele.y = 0f;
        Vector3 aNuevo = B(3.4f, 3.0f, 0f) - nuevoM; aNuevo.y = 0f;
        // Turns about the bounds centre so the horizontal direction toward "Tele" becomes the
        // direction from `nuevoM` to the second `B` point.
        mz.RotateAround(bm.center, Vector3.up, Vector3.SignedAngle(aTele, aNuevo, Vector3.up));
        bm = Caja(mz.gameObject);
        mz.position += new Vector3(nuevoM.x - bm.center.x, 0f, nuevoM.z - bm.center.z);
        Physics.SyncTransforms();
        Transform ha = Buscar("Hacha_chimenea");
        if (ha) {
            Bounds bh = Caja(ha.gameObject);
            bm = Caja(mz.gameObject);
            // Runs only if the moved bounds overlap. The shift is 0.9 m along `cabT`'s local
            // negative x.
            if (bh.Intersects(bm)) ha.position += cabT.TransformDirection(new Vector3(0f, 0f, -1f)) * 0f
                + cabT.TransformDirection(new Vector3(-1f, 0f, 0f)) * 0.9f;
        }
    }

    private Vector3 fueraCasa = Vector3.back;
    private Vector3 ladoCaseta = Vector3.right;

    private readonly System.Collections.Generic.List<PistaViva> pistas = new System.Collections.Generic.List<PistaViva>();
    private readonly System.Collections.Generic.Dictionary<string, Interactuable> objetos
        = new System.Collections.Generic.Dictionary<string, Interactuable>();

    private readonly System.Collections.Generic.List<UnityEngine.Behaviour> sirenasApagadas = new System.Collections.Generic.List<UnityEngine.Behaviour>();

    private string tLinterna = "Apaga la linterna (F)";
    private UnityEngine.Color ambienteFuera = new Color(0.2f, 0.2f, 0.2f);
    private float factorAmb = 1f, expBase = 0.4f;

    private readonly System.Collections.Generic.List<Object> trastosMuerte = new System.Collections.Generic.List<Object>();

    public float giroAbuelo = 105f;

    private int cerillas = -1;

    /// <summary>
    /// Each entry holds a `Puerta`, a flag and two strings.
    /// </summary>
    private readonly System.Collections.Generic.List<System.ValueTuple<Puerta, bool, string, string>> porcheAntes
        = new System.Collections.Generic.List<System.ValueTuple<Puerta, bool, string, string>>();

    private readonly System.Collections.Generic.List<UnityEngine.Bounds> casaOcupado = new System.Collections.Generic.List<UnityEngine.Bounds>();

    private float casaTolerancia = 0.015f;

    private readonly System.Collections.Generic.List<Bounds> casaProhibido = new System.Collections.Generic.List<Bounds>();
    private readonly System.Collections.Generic.List<Bounds> casaSuelos = new System.Collections.Generic.List<Bounds>();
    private string casaUltimo = "";
    /// <summary>
    /// The fixed seed makes this generator give the same sequence on every run.
    /// </summary>
    private readonly System.Random casaRnd = new System.Random(1811);

    // --------------------------------- faroles de la noche ---------------------------------

    private float ultimaRecuperacionN4 = -999f;

    /// <summary>
    /// Each entry pairs a `Light` with two floats.
    /// </summary>
    private readonly System.Collections.Generic.List<System.ValueTuple<UnityEngine.Light, float, float>> farolesBajados
        = new System.Collections.Generic.List<System.ValueTuple<UnityEngine.Light, float, float>>();
    private readonly System.Collections.Generic.List<Ventanal> ventanales = new System.Collections.Generic.List<Ventanal>();

    private float tConducir = -1f;

    private readonly System.Collections.Generic.List<UnityEngine.AudioSource> pasosTejado = new System.Collections.Generic.List<UnityEngine.AudioSource>();
}
