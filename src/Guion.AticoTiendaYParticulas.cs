/*
 * Fills an attic and a gas-station shop with props, and provides helpers for text labels, particle
 * effects, a fabric mound and a running tap. AticoLleno and TiendaVivida each return early when
 * their anchor objects are missing. They place clones and generated pieces at positions taken from
 * the bounds of existing scene objects, most of them under raizAmb. The particle helpers each add
 * a ParticleSystem, stop and clear it, set its modules and then call Play. Esfera keeps one sphere
 * mesh in the static mallaEsfera, which Trocitos and Monton share.
 */
using System;
using System.Linq;
using UnityEngine;

public partial class Guion : MonoBehaviour
{
    void AticoLleno()
    {
        // Builds nothing unless cabT is set; Unity's bool conversion also treats a destroyed
        // object as unset.
        if (!cabT) return;
        // Attic floor height: 2.88 by default, or the top of Techo_a's bounds when found. Every qd
        // point is measured from this value.
        float ya = 2.88f; var techo = Buscar("Techo_a"); if (techo) ya = Caja(techo.gameObject).max.y;
        // Sheet material, passed only to the covered armchair and bedside table.
        Material sab = MatColor("Sabana_atico", new Color(0.62f, .6f, .54f), .06f, 0f);
        // Un punto del ático: (x, y) en planta de la cabaña y h de altura sobre su suelo, que es lo alto del techo de abajo.
        Vector3 qd(float x, float y, float h) { Vector3 v = B(x, y, 0f); v.y = ya + h; return v; }
        // Cajas y maletas amontonadas
        Clon("Caja_carton", qd(2.2f, 7.4f, 0f), 10, 1.2f, true);
        // Stacked clones reuse the plan position of the clone below, with h set to that clone's
        // height. For carton boxes this is about 0.336 per unit of scale: 1.2 gives 0.4 and 1.25
        // gives 0.42. Rescaling a lower box therefore means adjusting the h of the one above.
        Clon("Caja_carton", qd(2.25f, 7.42f, 0.4f), -25, 1.0f, false);
        Clon("Caja_carton", qd(2.9f, 7.6f, 0f), 50, 1.1f, true);
        Clon("Caja_carton", qd(2.6f, 7.45f, 0.78f), 5, 0.8f, false);
        Clon("Caja_carton", qd(4.6f, 1.3f, 0f), -12, 1.25f, true);
        Clon("Caja_carton", qd(4.62f, 1.28f, 0.42f), 30, 1.05f, false);
        Clon("Caja_carton", qd(5.4f, 1.2f, 0f), 70, 1f, true);
        Clon("Maleta", qd(1.4f, 4.2f, 0f), 80, 1.0f, true);
        Clon("Maleta", qd(1.45f, 4.25f, 0.535f), 95, 0.85f, false);
        Clon("Barril_cocina", qd(11f, 6.9f, 0f), 0, 0.9f, true);
        Clon("Caja_tele", qd(10.6f, 5.6f, 0f), 20, 1.2f, true);
        Clon("Caja_tele", qd(10.65f, 5.62f, 0.42f), -15, 1f, false);
        Clon("Caja_herramientas", qd(10.2f, 6.7f, 0f), 60, 1f, false);

        // Otra alacena: cajas, cesta de mantas, sillón y mesilla tapados con sábanas
        Clon("Caja_tele", qd(9.6f, 7.9f, 0f), 5, 1.3f, true);
        Clon("Cesta_mantas", qd(8.9f, 7.8f, 0f), 0, 1.1f, false);
        Clon("Sillon", qd(3.9f, 7.3f, 0f), 150, 1f, true, sab);
        Clon("Mesilla", qd(6.2f, 7.7f, 0f), 10, 1.15f, true, sab);

        // En el suelo: mecedora y taburete
        Clon("Mecedora", qd(2.4f, 1.6f, 0f), 200, 1f, true);
        Clon("Taburete", qd(6.6f, 1.1f, 0f), 0, 1f, true);

        // Contra la pared: foto y cuadro
        Clon("Foto_1", qd(3.45f, 7.15f, 0.02f), 0, 1f, false);
        Clon("Cuadro_cocina", qd(5.05f, 1.75f, 0.02f), 90, 1.1f, false);
        // Encima de las cosas
        Clon("Farol_mesita", qd(5.4f, 1.2f, 0.297f), 0, 1f, false);
        Clon("Botellas", qd(10.6f, 5.6f, 0.78f), 0, 0.9f, false);
        Clon("Libros_arriba", qd(9.6f, 7.9f, 0.46f), 30, 0.7f, false);

        Clon("Cubo", qd(11.2f, 2.9f, 0f), 0, 1f, false);

        // Telarañas en las esquinas y el techo (textura procedural: radios + espirales, alpha)
        Texture2D tela = new Texture2D(128, 128, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp };
        Color32[] px = new Color32[128 * 128];
        for (int y = 0; y < 128; y++)
            for (int x = 0; x < 128; x++)
            {
                // u and v run from 0 to 1 starting at texel (0,0), so r measures distance from
                // that corner. The web radiates from the corner, and ang stays between 0 and π/2.
                float u = x / 127f, v2 = y / 127f, r = Mathf.Sqrt(u * u + v2 * v2);
                float ang = Mathf.Atan2(v2, u);
                // Spokes appear where 9·ang is close to a multiple of π, which gives one every
                // 20°: at 0°, 20°, 40°, 60° and 80°.
                float radios = Mathf.Abs(Mathf.Sin(ang * 9f)) < 0.07f ? 1f : 0f;
                // Rings appear where r·26 is close to a multiple of π, about every 0.12 in r. The
                // spoke sine makes them wobble, and their strength is 0.8.
                float espiral = Mathf.Abs(Mathf.Sin(r * 26f + Mathf.Sin(ang * 9f) * 0.6f)) < 0.08f ? 0.8f : 0f;
                // Strand alpha fades with distance. At r=0 it is 1·1·0.5 plus a haze of 0.04; at
                // r=0.5 it is 0.65·0.5=0.325. Past r=1.15 strands vanish, and the haze ends at
                // r=0.5.
                float a = Mathf.Max(radios, espiral) * Mathf.Clamp01(1.15f - r) * 0.5f + Mathf.Clamp01(0.5f - r) * 0.08f;
                px[y * 128 + x] = new Color(0.85f, 0.85f, 0.82f, a);
            }
        tela.SetPixels32(px);
        // Apply(true) uploads the pixels and rebuilds the mipmap chain from them.
        tela.Apply(true);
        Material telaM = MatTransparente(tela, new Color(0.55f, 0.55f, 0.52f, 0.5f));
        (float, float, float, float)[] cielo = {
            (0.4f, 0.6f, 1.0f, 0f), (11.6f, 0.6f, 1.0f, 90f), (0.4f, 8.4f, 1.0f, 270f), (11.6f, 8.4f, 1.0f, 180f),
            (6f, 4.5f, 2.3f, 45f), (3f, 4.5f, 2.3f, 200f), (9f, 4.5f, 2.3f, 120f)
        };
        // Each tuple holds plan x, plan y, height above the attic floor, and yaw in degrees. The
        // four corner webs sit at h 1.0, and three along the middle sit at 2.3.
        foreach (var t in cielo)
        {
            var tq = GameObject.CreatePrimitive(PrimitiveType.Quad); tq.name = "Telarana";
            // The collider is removed so webs never block movement or raycasts. Parenting keeps
            // the world pose.
            Destroy(tq.GetComponent<Collider>()); tq.transform.SetParent(raizAmb, true);
            tq.transform.position = qd(t.Item1, t.Item2, t.Item3);
            // Both rotations turn about Y, so the quad stays upright with a total yaw of Item4+45;
            // for example, 90 becomes 135.
            tq.transform.rotation = Quaternion.Euler(0, t.Item4, 0) * Quaternion.Euler(0, 45f, 0);
            tq.transform.localScale = Vector3.one * 0.9f;
            // All webs share one material and cast no shadows.
            var mr = tq.GetComponent<MeshRenderer>(); mr.sharedMaterial = telaM; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
    /// <summary>
    /// Requires Gasolinera, a Puerta under it and a renderer matching Tienda_suelo; everything
    /// below is placed relative to those objects.
    /// </summary>
    void TiendaVivida()
    {
        GameObject gas = GameObject.Find("Gasolinera"); if (!gas) return;
        Transform gT = gas.transform;
        // Returns the first renderer under Gasolinera, inactive ones included, whose name starts
        // with n (an exact match also passes StartsWith). Returns null if none matches. When
        // several match, the order of GetComponentsInChildren decides which is returned.
        Renderer R(string n)
        {
            foreach (Renderer r in gT.GetComponentsInChildren<Renderer>(true))
                if (r.name == n || r.name.StartsWith(n)) return r;
            return null;
        }
        Puerta puerta = gT.GetComponentsInChildren<Puerta>(true).FirstOrDefault();
        // acera is optional; only puerta and suelo are required.
        Renderer suelo = R("Tienda_suelo"), acera = R("Acera_tienda"); if (!puerta || !suelo) return;
        Bounds tb = suelo.bounds, pb = Caja(puerta.gameObject);
        // hacia runs from the shop floor's centre toward the door; lado is the horizontal
        // direction at right angles to it.
        Vector3 hacia = Eje(pb.center - tb.center), lado = Vector3.Cross(Vector3.up, hacia);
        // Without a sidewalk renderer, ground height falls back to the top of the shop floor.
        float baseY = tb.max.y, sueloY = acera ? acera.bounds.max.y : baseY;
        Material metal = MatColor("Cartel_blanco2", new Color(.86f, .84f, .78f), .2f, 0f);
        Material rojo = MatColor("Cartel_rojo2", new Color(.5f, .08f, .06f), .3f, 0f);
        Material negro = MatColor("Cartel_negro2", new Color(.05f, .05f, .05f), .3f, 0f);
        // A rotation whose forward is -hacia, shared by the OPEN and hours labels.
        Quaternion hacia_ = Quaternion.LookRotation(-hacia, Vector3.up);
        // Cartel OPEN colgado junto a la puerta
        float bx = Mathf.Abs(Vector3.Dot(pb.extents, lado)) + 0.75f;
        // The sign sits 0.035 back along -hacia, at a fixed height of 1.55 above the shop floor.
        Vector3 p0 = pb.center + lado * bx - hacia * 0.035f; p0.y = baseY + 1.55f;
        // Cordel finísimo: desde los lados del cartel hasta un punto de arriba
        foreach (int s in new[] { -1, 1 })
            TuboEntre(raizAmb, "Cartel_open_cordel", raizAmb.InverseTransformPoint(p0 + lado * (s * .15f) + Vector3.up * .1f),
                raizAmb.InverseTransformPoint(p0 + Vector3.up * .42f), .002f, negro);
        // The thin axis is chosen by whether lado has an x component: z when it does, x otherwise.
        // The cords above are two tubes running from 0.15 either side of the sign up to one point
        // 0.42 above it, given in raizAmb's local space.
        Pieza(raizAmb, "Cartel_open", p0, lado.x != 0 ? new Vector3(.36f, .2f, .012f) : new Vector3(.012f, .2f, .36f), rojo, .004f);
        // The text sits 0.008 toward hacia, just outside the 0.012-thick board (half depth 0.006).
        QTxt(raizAmb, "OPEN", p0 + hacia * .008f, hacia_, 1.05f, new Color(0.95f, 0.92f, 0.85f), 2f);
        // Horario en la puerta
        Vector3 ph = pb.center + hacia * .045f + Vector3.up * .25f;
        // The hours card is built in world space and then reparented to the door, keeping its
        // world pose.
        Pieza(raizAmb, "Horario", ph, lado.x != 0 ? new Vector3(.21f, .29f, .003f) : new Vector3(.003f, .29f, .21f), metal, .001f).transform.SetParent(puerta.transform, true);
        // Offset 0.004 in front of the 0.003 card; the label is also parented to the door.
        QTxt(puerta.transform, "HOURS\n<size=70%>MON - SAT   6 AM - 9 PM\nSUNDAY   8 AM - 6 PM</size>", ph + hacia * .004f, hacia_, .22f, new Color(.1f, .1f, .1f), .2f);

        // Cartel de precios junto a la isleta y bolardos en sus extremos
        Renderer iz = R("Isleta");
        if (iz)
        {
            // The price sign is placed 9.5 along hacia and 6 along lado from the centre of the
            // first Isleta renderer, with its base 0.15 below ground.
            Bounds ib = iz.bounds; Vector3 csp = ib.center + hacia * 9.5f + lado * 6f; csp.y = sueloY - .15f;
            Quaternion fr = Quaternion.LookRotation(hacia);
            // Two 3-high posts sit 0.85 either side and are centred 1.5 up, so they span csp.y to
            // csp.y+3.
            foreach (int s in new[] { -1, 1 }) Pieza(raizAmb, "Precios_poste", csp + lado * (s * .85f) + Vector3.up * 1.5f, new Vector3(.1f, 3f, .1f), metal, .01f, fr, 1f, true);
            // The board covers 1.725 to 2.975 above csp, and the red stripe at 2.86 overlaps its
            // top.
            Pieza(raizAmb, "Precios_tablero", csp + Vector3.up * 2.35f, new Vector3(2f, 1.25f, .08f), metal, .02f, fr);
            Pieza(raizAmb, "Precios_franja", csp + Vector3.up * 2.86f, new Vector3(2.02f, .24f, .1f), rojo, .02f, fr);
            foreach (int s in new[] { -1, 1 })
            {
                // Both faces get labels. For each s, the text faces -hacia·s and sits just outside
                // the board: 0.055 beyond the stripe's half depth of 0.05, and 0.045 beyond the
                // board's half depth of 0.04.
                Quaternion f2 = Quaternion.LookRotation(-hacia * s);
                QTxt(raizAmb, "PINE HOLLOW GAS", csp + Vector3.up * 2.86f + hacia * s * .055f, f2, 1.5f, new Color(0.95f, 0.92f, 0.85f), 2f);
                QTxt(raizAmb, "REGULAR   1.09<size=55%> 9/10</size>\nUNLEADED  1.17<size=55%> 9/10</size>\nDIESEL    1.12<size=55%> 9/10</size>",
                    csp + Vector3.up * 2.28f + hacia * s * .045f, f2, 1.75f, new Color(.08f, .08f, .08f), 2f);
            }
            // Bolardos a ras de los extremos del lado largo de cada isleta
            Material bol = MatColor("Bolardo", new Color(0.62f, 0.50f, 0.10f), 0.35f, 0f);
            // Bollards go on every renderer whose name starts with Isleta, not only on iz.
            foreach (Renderer r in gT.GetComponentsInChildren<Renderer>(true))
                if (r.name.StartsWith("Isleta"))
                {
                    // The long axis is whichever world axis, z or x, is longer in the axis-aligned
                    // bounds.
                    Bounds b = r.bounds; bool alLargo = b.size.z > b.size.x;
                    Vector3 ejeLar = alLargo ? Vector3.forward : Vector3.right;
                    foreach (int s in new[] { -1, 1 })
                    {
                        // Each bollard sits 0.14 in from each end. With extents.z of 2, the
                        // offsets are ±1.86, and the base is 0.02 below the island top.
                        Vector3 p = b.center + ejeLar * (s * ((alLargo ? b.extents.z : b.extents.x) - .14f)); p.y = b.max.y - .02f;
                        // The lathe profile has radius 0.07 up to 0.86, narrows to 0.05 at 0.92
                        // and closes at 0.94. The piece is built at the origin and then moved to
                        // p.
                        GameObject bObj = PiezaTorno(raizAmb, "Bolardo", Vector3.zero, new Vector2[] { new Vector2(.07f, 0), new Vector2(.07f, .86f), new Vector2(.05f, .92f), new Vector2(0, .94f) }, bol, false);
                        bObj.transform.position = p;
                        // Bolardo con colisión
                        CapsuleCollider cc = bObj.AddComponent<CapsuleCollider>(); cc.radius = .08f; cc.height = .95f; cc.center = new Vector3(0, .47f, 0);
                    }
                }
        }

        // Estantería extra: copia del estante de la tienda, con cajas si las hay
        Transform est = gT.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name.StartsWith("Estante_tienda_2"));
        // Carton boxes in this method are placed only when Buscar finds Caja_carton.
        Transform cajaM = Buscar("Caja_carton");
        if (est)
        {
            // p2 is the shelf's footprint centre at its base, shifted 2.6 along lado toward the
            // side holding the shop floor's centre. Mathf.Sign returns 1 for zero, so a centred
            // shelf moves along +lado.
            Bounds eb = Caja(est.gameObject); Vector3 p2 = new Vector3(eb.center.x, eb.min.y, eb.center.z) + lado * Mathf.Sign(Vector3.Dot(tb.center - eb.center, lado)) * 2.6f;
            GameObject copia = Instantiate(est.gameObject, raizAmb, true); copia.name = "Estante_extra";
            // The copy keeps its world pose and is then shifted horizontally so its bounds centre
            // lands on p2. Its height stays the same.
            Bounds cb = Caja(copia); copia.transform.position += new Vector3(p2.x - cb.center.x, 0f, p2.z - cb.center.z);
            // Each tuple gives shelf height, offset along lado and scale; the yaw is t·90, so
            // t=-0.25 gives -22.5°.
            if (cajaM)
                foreach ((float h, float t, float a) in new[] { (.136f, -.25f, .7f), (.136f, .2f, .62f), (.642f, -.1f, .75f), (1.148f, .22f, .6f), (1.148f, -.25f, .66f) })
                    Clon("Caja_carton", new Vector3(p2.x, eb.min.y + h, p2.z) + lado * t, t * 90f, a, false);
        }
        // Delante del mostrador: cajas de reparto, una encima y otra al lado
        if (cajaM)
        {
            Renderer ms = R("Mostrador_lado");
            if (ms)
            {
                // c0 is the counter's footprint centre at shop-floor height, moved 1.6 along
                // -hacia.
                Bounds mb = ms.bounds; Vector3 c0 = new Vector3(mb.center.x, baseY, mb.center.z) - hacia * 1.6f;
                Clon("Caja_carton", c0, 12, 1.25f, true);
                // 0.42 is the top of the box below, scaled 1.25, as in the attic stacks.
                Clon("Caja_carton", c0 + Vector3.up * .42f, -18f, 1.05f, false);
                Clon("Caja_carton", c0 + lado * .62f, 40f, 1.1f, true);
            }
        }
    }

    // Un rótulo de letras sueltas (sin papel): en pos y con giro rot en el mundo, colgado de padre sin moverse,
    // de tamaño de letra tam, color c y ancho de caja ancho; se lee mirando hacia su +Z. La letra es la primera de la escena.
    void QTxt(Transform padre, string texto, Vector3 pos, Quaternion rot, float tam, Color c, float ancho)
    {
        // The font comes from the first TMP_Text in the scene, inactive ones included, whose font
        // is set. This is a scene-wide search on every call; if nothing is found, TextMeshPro's
        // default font stays.
        TMPro.TMP_FontAsset f = FindObjectsByType<TMPro.TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Select(x => x.font).FirstOrDefault(x => x);
        TMPro.TextMeshPro t = new GameObject("Rotulo").AddComponent<TMPro.TextMeshPro>();
        t.transform.SetPositionAndRotation(pos, rot);
        // Parenting after the pose is set, with worldPositionStays true, keeps pos and rot.
        if (padre) t.transform.SetParent(padre, true);
        if (f) t.font = f;
        t.text = texto; t.fontSize = tam; t.color = c;
        t.alignment = TMPro.TextAlignmentOptions.Center;
        // The box is ancho wide and half the font size tall; OPEN with tam 1.05 gets 2 × 0.525.
        t.rectTransform.sizeDelta = new Vector2(ancho, tam * 0.5f);
    }

    /// <summary>
    /// Creates a primitive sphere only once, keeps its shared mesh in the static field, and
    /// destroys the temporary object.
    /// </summary>
    static Mesh Esfera()
    {
        if (!mallaEsfera) { GameObject t = GameObject.CreatePrimitive(PrimitiveType.Sphere); mallaEsfera = t.GetComponent<MeshFilter>().sharedMesh; Destroy(t); }
        return mallaEsfera;
    }
    /// <summary>
    /// Each call makes a new material and a new Mancha texture. If the URP particle shader is not
    /// found, it falls back to Sprites/Default.
    /// </summary>
    static Material MatParticula(Color c)
    {
        var sh = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        var m = new Material(sh ? sh : Shader.Find("Sprites/Default")) { name = "Particula" };
        // These properties set up transparent alpha blending: SrcAlpha, OneMinusSrcAlpha.
        m.SetFloat("_Surface", 1); m.SetFloat("_Blend", 0); m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha); m.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        // No depth writes and no culling; queue 3050 draws after the standard transparent queue of
        // 3000.
        m.SetFloat("_ZWrite", 0); m.SetFloat("_Cull", 0); m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT"); m.renderQueue = 3050; m.SetColor("_BaseColor", c);
        Texture2D t = Mancha(64, 1.4f); m.SetTexture("_BaseMap", t); m.mainTexture = t;
        return m;
    }
    ParticleSystem Vapor(Vector3 pos, float tasa, float tam, float alfa = .14f)
    {
        // Euler(-90,0,0) turns the emitter's forward (+Z) upward, so the cone releases steam
        // upward.
        GameObject g = new GameObject("Vapor"); g.transform.SetPositionAndRotation(pos, Quaternion.Euler(-90, 0, 0));
        // AddComponent starts the system playing; stopping and clearing first lets duration and
        // the other main settings be changed.
        var ps = g.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); var m = ps.main;
        // Start size is random between 60% and 100% of tam.
        m.loop = true; m.duration = 5; m.startLifetime = 2.3f; m.startSpeed = .16f; m.startSize = new ParticleSystem.MinMaxCurve(tam * .6f, tam);
        // World simulation keeps released puffs in place if the emitter moves. With a 2.3 s
        // lifetime, about tasa·2.3 particles are alive, so any tasa above about 34.8 hits the cap
        // of 80.
        m.startColor = new Color(.93f, .94f, .95f, alfa); m.simulationSpace = ParticleSystemSimulationSpace.World; m.maxParticles = 80; m.startRotation = new ParticleSystem.MinMaxCurve(0, 6.28f);
        var em = ps.emission; em.rateOverTime = tasa; var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Cone; sh.angle = 10f; sh.radius = .045f;
        // Alpha rises from 0 to full at a quarter of each particle's life and then fades to 0; it
        // is multiplied by the start alpha alfa.
        var col = ps.colorOverLifetime; col.enabled = true; col.color = new Gradient { colorKeys = new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) }, alphaKeys = new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, .25f), new GradientAlphaKey(0, 1) } };
        // Size grows linearly from 0.5× to 1.9× over each particle's life.
        var so = ps.sizeOverLifetime; so.enabled = true; so.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, .5f, 1, 1.9f));
        var pr = g.GetComponent<ParticleSystemRenderer>(); pr.sharedMaterial = MatParticula(Color.white); pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        ps.Play(); return ps;
    }
    // Pedacitos esféricos que saltan y caen
    ParticleSystem Trocitos(Vector3 pos, Color c, float tam, float tasa, float abre = .02f)
    {
        // Euler(90,0,0) lays the Circle shape's plane flat, so chips spray sideways from a ring of
        // radius abre and gravity pulls them down.
        GameObject g = new GameObject("Trocitos"); g.transform.SetPositionAndRotation(pos, Quaternion.Euler(90, 0, 0));
        var ps = g.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); var m = ps.main;
        m.loop = true; m.startLifetime = .55f; m.startSpeed = new ParticleSystem.MinMaxCurve(.1f, .35f);
        // Separate axis sizes with a shorter Y make flattened chips.
        m.startSize3D = true; m.startSizeX = new ParticleSystem.MinMaxCurve(tam * .8f, tam * 1.2f); m.startSizeY = new ParticleSystem.MinMaxCurve(tam * .6f, tam * .9f); m.startSizeZ = new ParticleSystem.MinMaxCurve(tam * .8f, tam * 1.1f);
        m.gravityModifier = 1f; m.simulationSpace = ParticleSystemSimulationSpace.World; m.maxParticles = 120; m.startRotation3D = true; m.startRotationX = new ParticleSystem.MinMaxCurve(0, 6.28f); m.startRotationY = new ParticleSystem.MinMaxCurve(0, 6.28f);
        var em = ps.emission; em.rateOverTime = tasa;
        var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Circle; sh.radius = abre;
        // Mesh mode draws each particle with the cached sphere from Esfera.
        var pr = g.GetComponent<ParticleSystemRenderer>(); pr.renderMode = ParticleSystemRenderMode.Mesh; pr.mesh = Esfera();
        pr.sharedMaterial = MatColor("Trocito", c, .25f, 0f); pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        ps.Play(); return ps;
    }
    // Montón de trapos/ropa: cúpula de torno con piezas esféricas repartidas por encima
    Transform Monton(Transform padre, Vector3 centroMundo, float radio, float alto, Color c, int piezas, float tamPieza, Color? c2 = null)
    {
        // The group is positioned in the world first, and parenting keeps that position.
        Transform G = new GameObject("Monton").transform; G.position = centroMundo; if (padre) G.SetParent(padre, true);
        Material m = MatColor("Monton", c, .22f, 0f), m2 = MatColor("Monton_pieza", c2 ?? c * 1.15f, .3f, 0f);
        GameObject cp = new GameObject("Cupula"); cp.transform.SetParent(G, false);
        // The inverse of G's lossy scale cancels any parent scaling, so radio and alto stay in
        // world units; a parent scale of 2 gives 0.5.
        Vector3 es = G.lossyScale; cp.transform.localScale = new Vector3(1 / es.x, 1 / es.y, 1 / es.z);
        // The profile runs from radio at the base, narrows, and closes at height alto; 20 is
        // passed to Torno.
        cp.AddComponent<MeshFilter>().sharedMesh = Torno(new[] { new Vector2(radio, 0f), new Vector2(radio * .93f, alto * .35f), new Vector2(radio * .7f, alto * .75f), new Vector2(radio * .35f, alto * .95f), new Vector2(0f, alto) }, 20);
        cp.AddComponent<MeshRenderer>().sharedMaterial = m;
        // The seed depends only on piezas, so the same count gives the same layout every run; for
        // example, 10 gives seed 73.
        System.Random rnd = new System.Random(piezas * 7 + 3);
        for (int i = 0; i < piezas; i++)
        {
            // The square root spreads pieces evenly over the disc's area, out to 0.92 of radio.
            float ang = (float)rnd.NextDouble() * 6.283f, rad = Mathf.Sqrt((float)rnd.NextDouble()) * radio * .92f;
            // Height follows a parabola: 0.9·alto at the centre and about 0.138·alto at the outer
            // limit.
            float h = alto * (1f - (rad / radio) * (rad / radio)) * .9f;
            GameObject p = new GameObject("Pieza"); p.transform.SetParent(cp.transform, false);
            p.transform.localPosition = new Vector3(Mathf.Cos(ang) * rad, h + tamPieza * .15f, Mathf.Sin(ang) * rad);
            p.transform.localRotation = Quaternion.Euler((float)rnd.NextDouble() * 360f, (float)rnd.NextDouble() * 360f, 0);
            p.transform.localScale = new Vector3(tamPieza * 1.25f, tamPieza * .8f, tamPieza);
            p.AddComponent<MeshFilter>().sharedMesh = Esfera();
            // Pieces 0, 3, 6 and every third after use the dome material; the rest use m2.
            var mr = p.AddComponent<MeshRenderer>(); mr.sharedMaterial = (i % 3 == 0 ? m : m2); mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        return G;
    }
    // Grifo abierto: cilindro de agua fina cayendo + salpicadura + sonido de ducha
    GameObject Chorro(Vector3 desde, Vector3 hasta)
    {
        GameObject G = new GameObject("Chorro_grifo");
        Material agua = MatLitTransparente(null, new Color(0.75f, 0.85f, 0.9f, 0.42f)); agua.SetFloat("_Smoothness", .92f);
        GameObject linea = GameObject.CreatePrimitive(PrimitiveType.Cylinder); Destroy(linea.GetComponent<Collider>()); linea.transform.SetParent(G.transform, false);
        // The cylinder primitive is 2 units tall along Y. It is placed at the midpoint and turned
        // so Y points from desde to hasta.
        linea.transform.position = (desde + hasta) * .5f; linea.transform.rotation = Quaternion.FromToRotation(Vector3.up, (hasta - desde).normalized);
        // A 1-unit fall gives a Y scale of 0.5, with a diameter of 0.011.
        linea.transform.localScale = new Vector3(.011f, (hasta - desde).magnitude * .5f, .011f);
        Renderer r = linea.GetComponent<Renderer>(); r.sharedMaterial = agua; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // salpicadura donde cae el agua: abierta, que cae y desaparece
        GameObject sal = new GameObject("Salpica"); sal.transform.SetParent(G.transform, false);
        // The splash starts 1 cm above hasta and points up; gravity of 1.2 pulls the drops back
        // down.
        sal.transform.SetPositionAndRotation(hasta + Vector3.up * .01f, Quaternion.Euler(-90, 0, 0));
        ParticleSystem ps = sal.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var m = ps.main; m.loop = true; m.startLifetime = .35f; m.startSpeed = new ParticleSystem.MinMaxCurve(.3f, .7f);
        m.startSize = new ParticleSystem.MinMaxCurve(.008f, .02f); m.startColor = new Color(.9f, .95f, 1f, .5f);
        m.gravityModifier = 1.2f; m.maxParticles = 60;
        // At 45 per second with a 0.35 s lifetime, about 16 drops are alive, well under the cap of
        // 60.
        var em = ps.emission; em.rateOverTime = 45f;
        var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Cone; sh.angle = 55f; sh.radius = .01f;
        var pr = sal.GetComponent<ParticleSystemRenderer>(); pr.sharedMaterial = MatParticula(Color.white); pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        ps.Play();
        // Volume is 0.22 times the saved vol_efectos setting, clamped to 0 to 1, which defaults to
        // 1.
        AudioSource au = G.AddComponent<AudioSource>(); au.clip = S("ducha"); au.loop = true; au.volume = .22f * Mathf.Clamp01(PlayerPrefs.GetFloat("vol_efectos", 1f)); au.pitch = 1.25f;
        // Fully 3D sound fades between 0.8 and 9. Play is called only when a clip was found.
        au.spatialBlend = 1f; au.minDistance = .8f; au.maxDistance = 9f; G.transform.position = Vector3.zero; if (au.clip) au.Play();
        return G;
    }
}
