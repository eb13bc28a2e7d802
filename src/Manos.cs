/*
 * Draws the player's hands in front of the camera, either as 3D arm models (Estilo 1) or as
 * painted camera-facing quads (Estilo 2), and repositions them every LateUpdate in the camera's
 * local space. Positions come from the field of view and aspect ratio, tints come from light
 * measured in the scene, and walking and turning add sway. Start builds the quads and subscribes
 * to Interaccion.AlUsar, so each use starts a reach, which `alcance` drives from 0 to 1. The
 * flashlight hand rises with `sube`, and a holding hand wraps the bounds of whatever sits under
 * the child "En_mano_pivote".
 */
using System.Linq;
using UnityEngine;

/// <summary>Guion 064: tus brazos. Dos opciones, eliges una en el menú:
///  1) BRAZOS: brazos en 3D; llegar = alargar la mano.
///  2) MANOS: las manos pintadas, como en juegos antiguos.
/// La linterna va en esa mano, y da luz de verdad.</summary>
[DefaultExecutionOrder(200)]
public class Manos : MonoBehaviour
{
    /// <summary>
    /// Set in Start and cleared in OnDestroy only by the same instance; while it is null, Probar
    /// does nothing.
    /// </summary>
    static Manos I;
    public static float SentidoLinterna = -1f;
    /// <summary>
    /// Roll in degrees added to the flashlight arm's rotation.
    /// </summary>
    public static float GiroBrazo = 10f;
    /// <summary>
    /// 1 shows the 3D arms and 2 the painted hands; any other value hides every hand, since each
    /// visibility test checks one of these two values.
    /// </summary>
    public static int Estilo = 2;

    /// <summary>Mientras dure la prueba, la mano se queda alargada (para enseñar a la cámara).</summary>
    public static void Probar(bool on) { if (I) { I.fija = on; I.zurda = (I.linterna && I.linterna.enabled) || (I.guion && I.guion.LlevaAlgo); I.alcance = on ? 0.35f : -1f; } }

    /// <summary>
    /// Optional; supplies LlevaAlgo, coche and sol, and each use is null-checked.
    /// </summary>
    public Guion guion;

    Transform tLin, tMano, lin3D, brazoLin, brazoMano, tSujeta, pivoteMano;
    Material mLin, mMano, mLin3D, mBrazoLin, mBrazoMano, mSujeta;
    Light linterna;
    Camera cam;

    /// <summary>
    /// alcance is -1 when idle and 0..1 during a reach; advancing it by dt/alcanceDur makes a reach
    /// last 0.55 s. sube is the flashlight raise, from 0 to 1. sigLuces and sigLinterna hold the
    /// times of the next scene scans.
    /// </summary>
    float sube, alcance = -1, alcanceDur = 0.55f, sigLuces, sigLinterna;
    /// <summary>
    /// zurda mirrors the reaching hand to the left side; fija freezes alcance in place; sinBrazos
    /// latches after an arm model fails to load, so loading is not retried.
    /// </summary>
    bool zurda, fija, sinBrazos;
    /// <summary>
    /// Fade of the holding hand, from 0 to 1.
    /// </summary>
    float sujeta;
    Vector3 ejeLin = Vector3.forward;
    Vector2 giroSuave;
    Quaternion rotAntes;
    /// <summary>
    /// Smoothed light level, starting at 0.2 so the first frames are not black.
    /// </summary>
    float fase, brillo = 0.2f;
    Light[] luces;
    /// <summary>
    /// Smoothed anchor of the holding hand on the plane 0.30 in front of the camera.
    /// </summary>
    Vector3 anclaSuave;
    float ladoSuave;

    /// <summary>
    /// Builds a colliderless quad parented to the camera with its own alpha-blended, double-sided
    /// unlit material that does not write depth. Queue 3400 draws it after ordinary transparent
    /// geometry. The shader falls back to Sprites/Default when the URP unlit shader is not found.
    /// </summary>
    Transform Quad(string n, Texture tex, out Material m)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
        go.name = n; Destroy(go.GetComponent<Collider>());
        go.transform.SetParent(transform, false);
        var sh = Shader.Find("Universal Render Pipeline/Unlit");
        m = new Material(sh ? sh : Shader.Find("Sprites/Default")) { name = "Mat_" + n };
        m.SetTexture("_BaseMap", tex); m.mainTexture = tex; m.SetColor("_BaseColor", Color.white);
        m.SetFloat("_Surface", 1); m.SetFloat("_Blend", 0); m.SetFloat("_Cull", 0); m.SetFloat("_ZWrite", 0);
        m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT"); m.renderQueue = 3400;
        var mr = go.GetComponent<MeshRenderer>();
        mr.sharedMaterial = m;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        // Starts hidden; only LateUpdate decides when to show it.
        go.SetActive(false);
        return go.transform;
    }

    void Start()
    {
        I = this; cam = GetComponent<Camera>();
        rotAntes = transform.rotation;
        var a = Resources.Load<Texture2D>("Arte/mano_linterna");
        var b = Resources.Load<Texture2D>("Arte/mano_abierta");
        if (a) tLin = Quad("Mano_linterna", a, out mLin);
        if (b) tMano = Quad("Mano_abierta", b, out mMano);
        // The open-hand texture feeds both the reaching quad and the holding quad, so both exist
        // or neither does.
        if (b) tSujeta = Quad("Mano_sujeta", b, out mSujeta);
        // Paired with the removal in OnDestroy so a destroyed component receives no further
        // events.
        Interaccion.AlUsar += Alcanzar;
    }
    void OnDestroy() { Interaccion.AlUsar -= Alcanzar; if (I == this) I = null; }

    void Alcanzar(Interactuable i)
    {
        // Without the open-hand texture no reach starts, even in Estilo 1 with arm models loaded.
        if (!tMano) return;
        // The reach moves to the left side when the right hand is busy with the lit flashlight, a
        // carried object or the VHS camera.
        zurda = (linterna && linterna.enabled) || (guion && guion.LlevaAlgo) || (CamaraVHS.I && CamaraVHS.I.enMano);
        // Resetting to 0 restarts a reach that is already under way.
        alcance = 0;
    }

    /// <summary>
    /// Any true condition hides all hands: no player or enabled camera, the menu is open, the fade
    /// is more than half black, the VHS camera is raised, a viewer or note is open, or the player
    /// is seated, focused or driving.
    /// </summary>
    bool Oculto()
    {
        var ju = Jugador.I;
        if (!ju || !cam || !cam.enabled || Menu.EnMenu) return true;
        if (Fundido.I && Fundido.I.negro && Fundido.I.negro.alpha > 0.5f) return true;
        if (CamaraVHS.I && CamaraVHS.I.Levantada) return true; // tiene la cámara a los ojos
        if (Visor.I && Visor.I.Mirando || LectorNotas.Abierto || ju.Sentado || ju.Foco) return true;
        // conduciendo el coche las manos se ocultan
        if (guion && guion.coche && guion.coche.Conduciendo) return true;
        return false;
    }

    // Cuánta luz le llega a la mano, medida sobre la propia escena.
    float Brillo()
    {
        // The light list is rebuilt at most every 2 s, or when it is missing. Directional lights,
        // the flashlight and its halo are excluded.
        if (Time.time > sigLuces || luces == null)
        {
            sigLuces = Time.time + 2f;
            luces = Object.FindObjectsByType<Light>(FindObjectsSortMode.None)
                .Where(l => l.type != LightType.Directional && l != linterna && l.name != "Linterna_halo").ToArray();
        }
        // La luz ambiente como suelo.
        float b = RenderSettings.ambientLight.maxColorComponent * 1.5f;
        Vector3 mano = transform.position;
        foreach (var l in luces)
        {
            if (!l || !l.enabled || !l.gameObject.activeInHierarchy) continue;
            float d = (l.transform.position - mano).magnitude;
            // Out-of-range lights add nothing, which also keeps f from going negative.
            if (d > l.range) continue;
            // Spot lights count only inside half their cone angle.
            if (l.type == LightType.Spot && Vector3.Angle(l.transform.forward, mano - l.transform.position) > l.spotAngle * 0.5f) continue;
            float f = 1f - d / l.range;
            // Falloff is quadratic and each light is capped at 0.5. For example, an intensity-4
            // light at half its range adds 4·0.05·0.25 = 0.05.
            b += Mathf.Min(0.5f, l.intensity * 0.05f * f * f);
        }
        var sol = guion ? guion.sol : null;
        // The ray runs from the camera toward the sun against all layers, ignoring triggers; an
        // unblocked ray adds 0.35.
        if (sol && sol.enabled && !Physics.Raycast(mano, -sol.transform.forward, 30f, ~0, QueryTriggerInteraction.Ignore)) b += 0.35f;
        if (linterna && linterna.enabled) b += 0.3f;
        // The minimum of 0.045 keeps the hands faintly visible in full darkness.
        return Mathf.Clamp(b, 0.045f, 1f);
    }

    void LateUpdate()
    {
        // Sin linterna asignada se busca en la escena cada dos segundos.
        if (!linterna && Time.unscaledTime > sigLinterna)
        {
            // The scan uses unscaled time and includes inactive objects, so a flashlight that is
            // switched off is still found; the first light named "Linterna" is taken.
            sigLinterna = Time.unscaledTime + 2f;
            linterna = Object.FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(x => x.name == "Linterna");
        }
        float dt = Time.deltaTime;
        bool oculto = Oculto();

        // giro/balanceo y "a cuatro patas" (strafe vertical al andar)
        var deltaRot = Quaternion.Inverse(rotAntes) * transform.rotation;
        rotAntes = transform.rotation;
        Vector3 gi = deltaRot.eulerAngles;
        // Converts this frame's rotation into degrees per 1/60 s, so turn lag does not depend on
        // frame rate; it is 0 when dt is near zero.
        float dt60 = dt > 0.00001f ? (1f / 60f) / dt : 0;
        // DeltaAngle maps 0..360 into -180..180, so a reading of 359 becomes -1. gx is yaw and gy0
        // is pitch.
        float gx = Mathf.DeltaAngle(0, gi.y) * dt60, gy0 = Mathf.DeltaAngle(0, gi.x) * dt60;
        giroSuave = Vector2.Lerp(giroSuave, new Vector2(Mathf.Clamp(gx, -6, 6), Mathf.Clamp(gy0, -6, 6)), dt * 10f);
        var ju = Jugador.I;
        var cc = ju ? ju.GetComponent<CharacterController>() : null;
        const float PASSO = 2.2f;                                // mismo ritmo que cabeza, rótulo y nombre
        float vel = cc ? new Vector2(cc.velocity.x, cc.velocity.z).magnitude : 0;
        // The phase advances at 2.2 rad/s when standing, plus 2.4 for each m/s of horizontal
        // speed.
        fase += dt * (PASSO + vel * 2.4f);
        // Amplitude runs from 0.004 when still to 0.018 at 3 m/s; at 1.5 m/s it is 0.011.
        float amp = 0.004f + Mathf.Clamp01(vel / 3f) * 0.014f;
        // The absolute cosine gives two vertical dips per sideways sway, and subtracting amp·0.5
        // centres them; turning pushes the hands opposite to the yaw.
        Vector3 bob = new Vector3(Mathf.Sin(fase) * amp, Mathf.Abs(Mathf.Cos(fase)) * amp * 0.8f - amp * 0.5f, 0)
                    + new Vector3(-giroSuave.x, giroSuave.y, 0) * 0.006f;

        brillo = Mathf.Lerp(brillo, Brillo(), dt * 4f);
        // Cool blue in the dark shifts to warm at brillo 0.625 and above; multiplying the colour
        // also scales alpha, so alpha is reset to 1.
        Color tint = Color.Lerp(new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.88f), Mathf.Clamp01(brillo * 1.6f)) * brillo;
        tint.a = 1f;

        bool conLinterna = linterna && linterna.enabled && !oculto && !(guion && guion.LlevaAlgo);
        // The flashlight hand rises in about 0.31 s and drops in about 0.22 s.
        sube = Mathf.MoveTowards(sube, conLinterna ? 1f : 0f, dt * (conLinterna ? 3.2f : 4.5f));
        // guion 071: los brazos (opción 1). Si no están las mallas, se quedan las manos.
        if (!brazoLin && !sinBrazos)
        {
            brazoLin = Brazo("brazo_linterna", out mBrazoLin);
            brazoMano = Brazo("brazo_mano", out mBrazoMano);
            // If either arm model is missing the attempt stops, but a loaded brazoLin is still
            // used.
            if (!brazoLin || !brazoMano) sinBrazos = true;
        }
        Color bta = tint * 0.62f; bta.a = 1f;

        if (brazoLin)
        {
            bool conB = sube > 0.01f && !oculto && linterna && Estilo == 1;
            if (brazoLin.gameObject.activeSelf != conB) brazoLin.gameObject.SetActive(conB);
            if (conB)
            {
                float cd = Mathf.SmoothStep(0, 1, sube);
                Vector3 from = new Vector3(0.31f, -0.245f - (1f - cd) * 0.4f, 0.52f) + bob * 1.2f;
                // Aims the arm at a point 7 m along the beam, expressed in camera space, so the
                // arm lines up with the light.
                Vector3 have = (transform.InverseTransformPoint(linterna.transform.position + linterna.transform.forward * 7f) - from).normalized;
                brazoLin.localPosition = from;
                // While the arm is lowered, (1 - cd) drops it 0.4 and tilts it up to 35°.
                brazoLin.localRotation = Quaternion.LookRotation(have, Vector3.up)
                                         * Quaternion.Euler((1f - cd) * 35f, 0f, GiroBrazo);
                mBrazoLin.SetColor("_BaseColor", bta);
            }
        }

        float aspX = cam ? cam.fieldOfView : 60f;
        // tx is the half-height of the view 0.30 in front of the camera and ty its half-width; for
        // a 60° view at 16:9, tx ≈ 0.173 and ty ≈ 0.308.
        float tx = 0.30f * Mathf.Tan(aspX * 0.5f * Mathf.Deg2Rad);
        float ty = tx * (cam ? cam.aspect : 1.78f);

        if (tLin)
        {
            bool conL = Estilo == 2 && sube > 0.01f && !oculto && linterna;
            if (tLin.gameObject.activeSelf != conL) tLin.gameObject.SetActive(conL);
            if (conL)
            {
                float c = Mathf.SmoothStep(0, 1, sube);
                float s = Mathf.Max(1.3f * tx, 0.62f * ty);
                tLin.localScale = new Vector3(s, s, 1);
                tLin.localRotation = Quaternion.Euler(0, 0, giroSuave.x * -0.5f);
                // Puts the quad's lower-right corner just past the screen's lower-right corner, by
                // 0.06·tx; while lowered it sinks by up to 1.3·tx.
                tLin.localPosition = new Vector3(ty + 0.06f * tx - s * 0.5f, -tx - 0.06f * tx + s * 0.5f - (1f - c) * 1.3f * tx, 0.3f) + bob * 0.6f;
                Color t2 = tint * 0.55f; t2.a = 1f;
                mLin.SetColor("_BaseColor", t2);
            }
        }
        if (brazoMano)
        {
            // El alcance lo lleva la rutina de llegar; la mano real copia su curva.
            if (alcance >= 0 && !fija) { alcance += dt / alcanceDur; if (alcance >= 1) alcance = -1; }
            bool conP = alcance >= 0 && !oculto && Estilo == 1;
            if (brazoMano.gameObject.activeSelf != conP) brazoMano.gameObject.SetActive(conP);
            if (conP)
            {
                // The curve eases in over 0 to 0.28, holds at 1 until 0.55, then eases out; at
                // 0.55 s that is about 0.15 s, 0.15 s and 0.25 s.
                float t = alcance < 0.28f ? Mathf.SmoothStep(0, 1, alcance / 0.28f) : alcance < 0.55f ? 1 : 1 - Mathf.SmoothStep(0, 1, (alcance - 0.55f) / 0.45f);
                // A half sine across the hold adds up to 22° of roll, peaking near 0.415, like a
                // press.
                float arco = alcance > 0.28f && alcance < 0.55f ? Mathf.Sin((alcance - 0.28f) / 0.27f * Mathf.PI) : 0;
                float s = zurda ? -1 : 1;
                // baja por su lado y cruza hacia el centro para pulsar
                Vector3 from = new Vector3(0.46f * s, -0.62f, 0.30f), to = new Vector3(0.23f * s, -0.21f, 0.50f);
                brazoMano.localPosition = Vector3.Lerp(from, to, t) + bob * 0.5f;
                // A negative x scale mirrors the mesh, so the right-side default uses -1.
                brazoMano.localScale = new Vector3(-s, 1, 1);
                brazoMano.localRotation = Quaternion.Euler(Mathf.Lerp(-46f, -34f, t), s * Mathf.Lerp(-30f, -20f, t), s * (-38f - arco * 22f));
                mBrazoMano.SetColor("_BaseColor", bta);
            }
        }
        // guion 069: con lo que llevas, la mano lo rodea por la base según su anchura;
        // lo que es demasiado ancho o está demasiado cerca no se sujeta.
        if (tSujeta)
        {
            Vector3 mn = Vector3.zero, mx = Vector3.zero;
            bool so = Estilo == 2 && !oculto && guion && guion.LlevaAlgo && !Acercar.Activo;
            // The holding hand needs a box narrower than 0.55 m whose near face is more than 0.12
            // m from the camera.
            if (so) so = CajaDeLoQueLlevas(out mn, out mx) && mx.x - mn.x < 0.55f && mn.z > 0.12f;
            // The hold fades in over 0.25 s and out over 0.125 s.
            sujeta = Mathf.MoveTowards(sujeta, so ? 1f : 0f, dt * (so ? 4f : 8f));
            bool conS = sujeta > 0.01f && Estilo == 2 && !oculto;
            if (tSujeta.gameObject.activeSelf != conS) tSujeta.gameObject.SetActive(conS);
            // While fading out, the last anchor is kept.
            if (so)
            {
                // Con lo que llevas, la mano lo rodea (da igual el caminar).
                Vector3 c = (mn + mx) * 0.5f;
                // The anchor sits at the box's right side, pushed out 0.04 for items up to 0.08 m
                // wide and tucked in 0.02 for items 0.3 m wide or more, just below the box's
                // centre; z is kept at 0.15 or more before it is used as a divisor.
                Vector3 p = new Vector3(mx.x + Mathf.Lerp(0.04f, -0.02f, Mathf.InverseLerp(0.08f, 0.3f, mx.x - mn.x)), c.y - (mx.y - mn.y) * 0.05f - 0.015f, Mathf.Max(0.15f, c.z));
                // Perspective projection onto the 0.30 plane; a point at z = 0.6 moves halfway
                // toward the centre.
                Vector3 deseo = new Vector3(p.x, p.y, 0) * (0.30f / p.z);
                // En una olla o una sartén el ancla se corrige unos píxeles de pantalla.
                deseo.x += 2f * ty * AjusteAgarrePx() / 1280f;
                // Se sigue suavizado para que el agarre no traquetee.
                anclaSuave = sujeta < 0.3f ? deseo : Vector3.Lerp(anclaSuave, deseo, dt * 14f);
            }
            if (conS)
            {
                // Sized so the drawing reaches past the right and bottom edges from the anchor,
                // with at least 1.5·ty.
                float largo = Mathf.Max(1.5f * ty, 2f * Mathf.Max(ty - anclaSuave.x, anclaSuave.y + tx) + 0.25f * tx);
                Vector3 punta = new Vector3(-0.012f * largo, -0.047f * largo, 0f);   // la punta del dibujo, en el ancla
                tSujeta.localScale = new Vector3(largo, largo, 1);
                tSujeta.localRotation = Quaternion.identity;
                // Slides in from the lower right as sujeta rises. Depths 0.300, 0.302 and 0.304
                // give each quad its own distance from the camera.
                tSujeta.localPosition = new Vector3(anclaSuave.x, anclaSuave.y, 0.302f) - punta
                    + new Vector3(0.6f, -0.8f, 0f) * tx * (1f - Mathf.SmoothStep(0f, 1f, sujeta));
                Color tt = tint * 0.6f; tt.a = 1f;
                mSujeta.SetColor("_BaseColor", tt);
            }
        }

        if (tMano)
        {
            // Advances the reach only when the arm is absent, so the reach advances once per frame
            // either way.
            if (!brazoMano && alcance >= 0 && !fija) { alcance += dt / alcanceDur; if (alcance >= 1) alcance = -1; }
            bool conM = Estilo == 2 && alcance >= 0 && !oculto;
            if (tMano.gameObject.activeSelf != conM) tMano.gameObject.SetActive(conM);
            if (conM)
            {
                float t = alcance < 0.28f ? Mathf.SmoothStep(0, 1, alcance / 0.28f) : alcance < 0.55f ? 1 : 1 - Mathf.SmoothStep(0, 1, (alcance - 0.55f) / 0.45f);
                float s = zurda ? -1 : 1;
                float m = Mathf.Max(1.6f * tx, 0.85f * ty);                // mitad visible; el resto se va por abajo
                tMano.localScale = new Vector3(m * s, m, 1);
                tMano.localRotation = Quaternion.identity;
                // At t = 0 the hand starts 0.9·tx toward its side and 1.0·tx lower.
                tMano.localPosition = new Vector3(s * (ty + 0.06f * tx - m * 0.5f + (1f - t) * 0.9f * tx),     // desde su lado, cruza al centro
                                                  -tx - 0.06f * tx + m * 0.5f - (1f - t) * 1.0f * tx, 0.304f) + bob * 0.3f;
                Color tt = tint * 0.6f; tt.a = 1f;
                mMano.SetColor("_BaseColor", tt);
            }
        }
    }

    /// <summary>
    /// Checks the pivot's direct children in order; the first active name containing "olla" returns
    /// 8 and the first containing "pan" returns 5.
    /// </summary>
    float AjusteAgarrePx()
    {
        if (!pivoteMano) return 0f;
        foreach (Transform ch in pivoteMano)
        {
            if (!ch.gameObject.activeInHierarchy) continue;
            string n = ch.name.ToLowerInvariant();
            if (n.Contains("olla")) return 8f;
            if (n.Contains("pan")) return 5f;
        }
        return 0f;
    }

    /// <summary>
    /// Builds a camera-space box around every enabled mesh under the pivot, which is found once
    /// among the direct children and then cached. The ±99 starting values are replaced by the first
    /// corner, and it returns false when no mesh counts.
    /// </summary>
    bool CajaDeLoQueLlevas(out Vector3 mn, out Vector3 mx)
    {
        mn = Vector3.one * 99; mx = Vector3.one * -99;
        if (!pivoteMano)
            foreach (Transform ch in transform) if (ch.name == "En_mano_pivote") { pivoteMano = ch; break; }
        if (!pivoteMano) return false;
        bool algo = false;
        foreach (var mf in pivoteMano.GetComponentsInChildren<MeshFilter>())
        {
            var r = mf.GetComponent<Renderer>();
            if (!r || !r.enabled || !mf.sharedMesh) continue;
            var bd = mf.sharedMesh.bounds;
            for (int i = 0; i < 8; i++)
            {
                // Bits 0, 1 and 2 of i pick the sign on x, y and z; i = 5 gives (+x, -y, +z).
                Vector3 w = bd.center + Vector3.Scale(bd.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                // Transforms each corner from mesh space through world space into camera space, so
                // rotated meshes still fit inside the box.
                Vector3 lv = transform.InverseTransformPoint(mf.transform.TransformPoint(w));
                mn = Vector3.Min(mn, lv); mx = Vector3.Max(mx, lv); algo = true;
            }
        }
        return algo;
    }

    Transform Brazo(string nombre, out Material m)
    {
        m = null;
        var go = Guion.ModeloExtra(nombre, null, transform, false);
        // Returns null when the model cannot be loaded, which makes LateUpdate set sinBrazos.
        if (!go) return null;
        var sh = Shader.Find("Universal Render Pipeline/Unlit");
        m = new Material(sh ? sh : Shader.Find("Sprites/Default")) { name = "Mat_" + nombre };
        var tex = Resources.Load<Texture2D>("Extras/" + nombre + "_color");
        if (tex) { m.SetTexture("_BaseMap", tex); m.mainTexture = tex; }

        // The wrapper root takes the per-frame pose while the model inside keeps its fixed 180°
        // turn.
        var raiz = new GameObject(nombre + "_raiz").transform;
        raiz.SetParent(transform, false);
        go.transform.SetParent(raiz, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.Euler(0, 180, 0);        // la muñeca mira hacia fuera
        foreach (var r in go.GetComponentsInChildren<MeshRenderer>())
        {
            var ms = r.sharedMaterials;
            // Every material slot gets the one material that LateUpdate tints.
            for (int i = 0; i < ms.Length; i++) ms[i] = m;
            r.sharedMaterials = ms;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            // Layer 2 is Unity's built-in Ignore Raycast layer.
            r.gameObject.layer = 2;
        }
        raiz.gameObject.SetActive(false);
        return raiz;
    }
}
