/*
 * Adds procedural detail to the car. MotorV8 hides the loose engine meshes and assembles a V8 on
 * top of the widest "Cube" block. AranazosCapo builds a scratch texture and drapes four strips
 * onto the bonnet by raycasting against a temporary collider. GuanteraDeVerdad opens a glovebox in
 * the dashboard, and AbrirTapaGuantera swings its lid. All of them need coche set first and return
 * early when what they look for is missing. AbrirTapaGuantera does nothing until GuanteraDeVerdad
 * has filled tapaGuantera, and GuanteraDeVerdad also sets notaGuanteraVis and guanteraLocal and
 * resizes the collider it finds under "guantera" in objetos.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

// --- DÍA 3: el remate del coche ---
// El motor se construye como un V8: bloque, cárter, campana, culatas con sus
// tapas, colectores y escapes, bujías, admisión, carburador con filtro,
// distribuidor con sus cables (unos llegan a las bujías, otros están rotos y
// enseñan el cobre), poleas, alternador, correas, ventilador, radiador,
// batería, depósito del limpia, bomba de freno, varilla del aceite y el mazo
// de cables. El capó lleva sus arañazos, la guantera tiene paredes y una tapa
// que se abre, y los retrovisores se esconden.
public partial class Guion : MonoBehaviour
{
    // Se apagan las piezas sueltas del motor del coche y, sobre el bloque más
    // ancho, se monta el V8 pieza a pieza.
    void MotorV8()
    {
        if (!coche) return;
        Transform raiz = coche.transform;
        // Searches inactive objects too and takes the first transform named exactly "Motor".
        Transform motor = coche.GetComponentsInChildren<Transform>(true)
            .FirstOrDefault(t => t.name == "Motor");
        if (!motor) return;

        Renderer bloque = null;
        float areaMayor = 0f;
        // Every renderer not named Cube* has its whole GameObject deactivated, so anything
        // parented under it disappears as well. Among the Cube* renderers, the one with the
        // largest x*z footprint wins. For example, a 0.5×0.8 box (0.40) beats a 0.6×0.6 box
        // (0.36). Because the comparison is strict, a tie keeps the earlier renderer.
        foreach (var r in motor.GetComponentsInChildren<Renderer>(true))
        {
            if (!r.name.StartsWith("Cube"))
            {
                r.gameObject.SetActive(false);
                continue;
            }
            Bounds cr = CajaEn(raiz, r);
            float area = cr.size.x * cr.size.z;
            if (area > areaMayor)
            {
                areaMayor = area;
                bloque = r;
            }
        }
        // With no Cube* renderer nothing is built, but the non-Cube parts stay hidden.
        if (!bloque) return;

        Bounds caja = CajaEn(raiz, bloque);
        // The frame sits at the top-centre of the chosen block's box. Every offset below is
        // relative to it, with y measured up from that top.
        Transform v8 = Marco("V8", motor, raiz, new Vector3(caja.center.x, caja.max.y, caja.center.z));

        Material mBloque = MatColor("V8_bloque", new Color(0.36f, 0.11f, 0.06f), 0.22f, 0.25f);
        Material mAlu = MatColor("V8_alu", new Color(0.42f, 0.42f, 0.4f), 0.32f, 0.85f);
        Material mNegro = MatColor("V8_negro", new Color(0.035f, 0.035f, 0.04f), 0.3f, 0.3f);
        Material mGoma = MatColor("V8_goma", new Color(0.022f, 0.022f, 0.022f), 0.12f, 0f);
        Material mOxido = MatColor("V8_oxido", new Color(0.24f, 0.12f, 0.07f), 0.05f, 0.4f);
        Material mCromo = MatColor("V8_cromo", new Color(0.55f, 0.55f, 0.53f), 0.62f, 1f);
        Material mCobre = MatColor("V8_cobre", new Color(0.75f, 0.42f, 0.2f), 0.55f, 1f);
        Material mRojo = MatColor("V8_cable_rojo", new Color(0.42f, 0.04f, 0.035f), 0.25f, 0f);
        Material mPlastico = MatColor("V8_plastico", new Color(0.62f, 0.62f, 0.56f), 0.35f, 0f);
        Material mLaton = MatColor("V8_laton", new Color(0.36f, 0.29f, 0.14f), 0.4f, 0.8f);
        Material mAmarillo = MatColor("V8_amarillo", new Color(0.7f, 0.55f, 0.08f), 0.3f, 0f);

        // Bloque, cárter y campana.
        PiezaLocal(v8, "v8_bloque", new Vector3(0f, 0.13f, 0f), new Vector3(0.4f, 0.22f, 0.6f), mBloque, 0.02f, 1f);
        PiezaLocal(v8, "v8_carter", new Vector3(0f, 0.035f, -0.02f), new Vector3(0.26f, 0.07f, 0.5f), mNegro, 0.02f, 1f);
        PiezaLocal(v8, "v8_campana", new Vector3(0f, 0.14f, -0.36f), new Vector3(0.34f, 0.26f, 0.14f), mAlu, 0.05f, 1f);

        // Las dos bancadas de la V: culata, tapa, colector, escape, tapón y bujías.
        foreach (int lado in new[] { -1, 1 })
        {
            Girada(PiezaLocal(v8, "v8_culata", new Vector3(lado * 0.165f, 0.265f, 0f),
                new Vector3(0.17f, 0.1f, 0.56f), mBloque, 0.012f, 1f), 0f, 0f, -lado * 38f);
            Girada(PiezaLocal(v8, "v8_tapa", new Vector3(lado * 0.207f, 0.322f, 0f),
                new Vector3(0.125f, 0.05f, 0.52f), mCromo, 0.02f, 1f), 0f, 0f, -lado * 38f);
            Girada(PiezaLocal(v8, "v8_colector", new Vector3(lado * 0.275f, 0.19f, 0f),
                new Vector3(0.07f, 0.075f, 0.5f), mOxido, 0.025f, 1f), 0f, 0f, -lado * 20f);
            TuboEntre(v8, "v8_escape", new Vector3(lado * 0.28f, 0.17f, -0.22f),
                new Vector3(lado * 0.24f, 0f, -0.42f), 0.03f, mOxido);
            TuboEntre(v8, "v8_tapon", new Vector3(lado * 0.225f, 0.345f, lado * 0.14f),
                new Vector3(lado * 0.245f, 0.372f, lado * 0.14f), 0.022f, mNegro);
            // Four plugs per bank sit at z = -0.2, -0.067, 0.066 and 0.199 (step 0.133), the same
            // zb values the plug wires use below.
            for (int c = 0; c < 4; c++)
                TuboEntre(v8, "v8_bujia", new Vector3(lado * 0.255f, 0.262f, -0.2f + c * 0.133f),
                    new Vector3(lado * 0.285f, 0.285f, -0.2f + c * 0.133f), 0.008f, mPlastico);
        }

        // Admisión, carburador y su filtro.
        PiezaLocal(v8, "v8_admision", new Vector3(0f, 0.3f, 0f), new Vector3(0.17f, 0.06f, 0.4f), mAlu, 0.015f, 1f);
        PiezaLocal(v8, "v8_carburador", new Vector3(0f, 0.355f, 0.02f), new Vector3(0.11f, 0.06f, 0.13f), mAlu, 0.012f, 1f);
        PiezaTorno(v8, "v8_filtro", new Vector3(0f, 0.385f, 0.02f), new[]
        {
            new Vector2(0f, 0f), new Vector2(0.165f, 0f), new Vector2(0.176f, 0.012f),
            new Vector2(0.176f, 0.058f), new Vector2(0.165f, 0.07f), new Vector2(0.05f, 0.076f),
            new Vector2(0f, 0.076f)
        }, mNegro, false);
        PiezaTorno(v8, "v8_filtro_tuerca", new Vector3(0f, 0.461f, 0.02f), new[]
        {
            new Vector2(0f, 0f), new Vector2(0.012f, 0f), new Vector2(0.012f, 0.012f), new Vector2(0f, 0.014f)
        }, mCromo, false);

        // Distribuidor con su tapa de baquelita.
        Vector3 dist = new Vector3(0f, 0.29f, -0.25f);
        // The cap starts at +0.07, exactly where the distributor body tube ends.
        TuboEntre(v8, "v8_distribuidor", dist, dist + Vector3.up * 0.07f, 0.036f, mNegro);
        PiezaTorno(v8, "v8_tapa_dist", dist + Vector3.up * 0.07f, new[]
        {
            new Vector2(0f, 0f), new Vector2(0.04f, 0f), new Vector2(0.04f, 0.02f),
            new Vector2(0.022f, 0.04f), new Vector2(0f, 0.042f)
        }, MatColor("V8_baquelita", new Color(0.2f, 0.07f, 0.04f), 0.45f, 0f), false);

        // Cables de bujía: los de un lado llegan; los del otro están rotos y enseñan el cobre.
        for (int n = 0; n < 4; n++)
        {
            // Each n makes three pieces. An intact wire leaves the cap's +x side and ends at
            // (0.285, 0.285, zb), the outer end of the matching right-bank plug. A short stub
            // leaves the cap's -x side. A third wire hangs from the left-bank plug at x = -0.285.
            float zb = -0.2f + n * 0.133f;
            Vector3 sale = dist + new Vector3(0.018f, 0.105f, -0.012f + n * 0.008f);
            CableEn(v8, "v8_cable", 0.0048f, mNegro, new[]
            {
                sale, sale + new Vector3(0.05f, 0.03f, 0.03f), new Vector3(0.15f, 0.405f, zb - 0.03f),
                new Vector3(0.262f, 0.335f, zb), new Vector3(0.285f, 0.285f, zb)
            });

            Vector3 saleRoto = dist + new Vector3(-0.018f, 0.105f, -0.012f + n * 0.008f);
            // The stub grows with n. For n = 0 its tip is saleRoto + (-0.035, 0.022, 0.02); for n
            // = 3 it is saleRoto + (-0.065, 0.022, 0.056).
            Vector3 punta = saleRoto + new Vector3(-0.035f - 0.01f * n, 0.022f, 0.02f + 0.012f * n);
            CableEn(v8, "v8_cable_roto", 0.0048f, mNegro, new[] { saleRoto, punta });
            // The copper continues 0.012 past the stub's tip along the stub's own direction, so it
            // lines up with the cut wire.
            TuboEntre(v8, "v8_cobre", punta, punta + (punta - saleRoto).normalized * 0.012f, 0.0022f, mCobre);

            Vector3 bujia = new Vector3(-0.285f, 0.285f, zb);
            // The loose end alternates x between -0.34 and -0.352 and drops y from 0.15 to 0.09.
            // It spreads z from zb-0.045 to zb+0.045, so the four dangling wires fan out instead
            // of overlapping.
            Vector3 suelto = new Vector3(-0.34f - 0.012f * (n % 2), 0.15f - 0.02f * n, zb + 0.03f * (n - 1.5f));
            CableEn(v8, "v8_cable_roto", 0.0048f, mNegro, new[]
            {
                bujia, new Vector3(-0.31f, 0.3f, zb), new Vector3(-0.335f, 0.24f, zb + 0.01f), suelto
            });
            TuboEntre(v8, "v8_cobre", suelto, suelto + new Vector3(-0.004f, -0.012f, 0.003f), 0.0022f, mCobre);
        }
        CableEn(v8, "v8_cable_roto", 0.0048f, mNegro, new[]
        {
            new Vector3(-0.1f, 0.462f, 0.1f), new Vector3(0.02f, 0.466f, 0.06f),
            new Vector3(0.12f, 0.462f, -0.04f), new Vector3(0.19f, 0.42f, -0.1f)
        });

        // Poleas, alternador y correas.
        TuboEntre(v8, "v8_polea", new Vector3(0f, 0.1f, 0.3f), new Vector3(0f, 0.1f, 0.345f), 0.08f, mNegro);
        TuboEntre(v8, "v8_polea", new Vector3(0f, 0.24f, 0.3f), new Vector3(0f, 0.24f, 0.345f), 0.062f, mNegro);
        TuboEntre(v8, "v8_alternador", new Vector3(-0.2f, 0.31f, 0.19f), new Vector3(-0.2f, 0.31f, 0.315f), 0.055f, mAlu);
        TuboEntre(v8, "v8_polea", new Vector3(-0.2f, 0.31f, 0.315f), new Vector3(-0.2f, 0.31f, 0.345f), 0.036f, mNegro);
        // Each belt runs between two pulley rims. The first starts at x 0.079 on the 0.08-radius
        // crank pulley and ends at x 0.061 on the 0.062-radius upper pulley. All belts sit at z
        // 0.332, inside the 0.3–0.345 pulley width.
        foreach (var (desde, hasta) in new[]
        {
            (new Vector3(0.079f, 0.1f, 0.332f), new Vector3(0.061f, 0.25f, 0.332f)),
            (new Vector3(0f, 0.302f, 0.332f), new Vector3(-0.19f, 0.346f, 0.332f)),
            (new Vector3(-0.236f, 0.3f, 0.332f), new Vector3(-0.07f, 0.065f, 0.332f))
        })
            Girada(TuboEntre(v8, "v8_correa", desde, hasta, 0.006f, mGoma), 0f, 0f, 0f);

        // Ventilador.
        TuboEntre(v8, "v8_buje", new Vector3(0f, 0.24f, 0.345f), new Vector3(0f, 0.24f, 0.39f), 0.03f, mAlu);
        // Four 0.33-long boards turned about z by 0, 45, 90 and 135 degrees cross at the hub and
        // give eight blade ends. The 18-degree turn about y gives them pitch.
        for (int a = 0; a < 4; a++)
            Girada(PiezaLocal(v8, "v8_aspa", new Vector3(0f, 0.24f, 0.385f),
                new Vector3(0.33f, 0.07f, 0.004f), mAlu, 0.001f, 1f), 0f, 18f, a * 45f);

        // Radiador y manguitos.
        PiezaLocal(v8, "v8_radiador", new Vector3(0f, 0.23f, 0.47f), new Vector3(0.64f, 0.4f, 0.04f), mNegro, 0.006f, 1f);
        PiezaLocal(v8, "v8_radiador_deposito", new Vector3(0f, 0.445f, 0.47f), new Vector3(0.64f, 0.045f, 0.06f), mLaton, 0.015f, 1f);
        TuboEntre(v8, "v8_tapon_radiador", new Vector3(0.18f, 0.465f, 0.47f), new Vector3(0.18f, 0.482f, 0.47f), 0.025f, mCromo);
        CableEn(v8, "v8_manguito", 0.02f, mGoma, new[]
        {
            new Vector3(0.12f, 0.43f, 0.44f), new Vector3(0.12f, 0.42f, 0.33f),
            new Vector3(0.07f, 0.35f, 0.24f), new Vector3(0.04f, 0.31f, 0.2f)
        });
        CableEn(v8, "v8_manguito", 0.018f, mGoma, new[]
        {
            new Vector3(-0.2f, 0.06f, 0.45f), new Vector3(-0.16f, 0.06f, 0.36f), new Vector3(-0.07f, 0.12f, 0.31f)
        });

        // Batería con su tapa, bornes y cables.
        PiezaLocal(v8, "v8_bateria", new Vector3(0.52f, 0.1f, 0.33f), new Vector3(0.25f, 0.19f, 0.17f), mNegro, 0.012f, 1f);
        PiezaLocal(v8, "v8_bateria_tapa", new Vector3(0.52f, 0.2f, 0.33f), new Vector3(0.24f, 0.012f, 0.16f),
            MatColor("V8_bateria_tapa", new Color(0.5f, 0.42f, 0.1f), 0.3f, 0f), 0.004f, 1f);
        // The terminal posts land at x 0.44 and 0.6. The red cable starts above the +1 post at x
        // 0.6.
        foreach (int polo in new[] { -1, 1 })
            TuboEntre(v8, "v8_borne", new Vector3(0.52f + polo * 0.08f, 0.205f, 0.38f),
                new Vector3(0.52f + polo * 0.08f, 0.228f, 0.38f), 0.011f, mAlu);
        CableEn(v8, "v8_cable", 0.008f, mRojo, new[]
        {
            new Vector3(0.6f, 0.225f, 0.38f), new Vector3(0.6f, 0.24f, 0.3f),
            new Vector3(0.5f, 0.16f, 0.1f), new Vector3(0.3f, 0.07f, -0.1f)
        });
        CableEn(v8, "v8_cable_roto", 0.008f, mNegro, new[]
        {
            new Vector3(0.36f, 0.05f, 0.3f), new Vector3(0.4f, 0.12f, 0.36f), new Vector3(0.41f, 0.2f, 0.4f)
        });
        // Starts at the last point of the broken battery wire, so the copper pokes out of its end.
        TuboEntre(v8, "v8_cobre", new Vector3(0.41f, 0.2f, 0.4f), new Vector3(0.412f, 0.218f, 0.405f), 0.004f, mCobre);

        // Depósito del limpia, bomba de freno y servo.
        PiezaLocal(v8, "v8_limpia", new Vector3(-0.54f, 0.11f, 0.32f), new Vector3(0.13f, 0.19f, 0.11f), mPlastico, 0.02f, 1f);
        TuboEntre(v8, "v8_limpia_tapon", new Vector3(-0.54f, 0.205f, 0.32f), new Vector3(-0.54f, 0.222f, 0.32f), 0.022f, mNegro);
        PiezaLocal(v8, "v8_bomba_freno", new Vector3(-0.42f, 0.33f, -0.4f), new Vector3(0.09f, 0.07f, 0.16f), mOxido, 0.012f, 1f);
        TuboEntre(v8, "v8_servo", new Vector3(-0.42f, 0.33f, -0.5f), new Vector3(-0.42f, 0.33f, -0.46f), 0.11f, mNegro);

        // Varilla del aceite con su asa.
        TuboEntre(v8, "v8_varilla", new Vector3(0.2f, 0.08f, 0.22f), new Vector3(0.3f, 0.36f, 0.26f), 0.003f, mAlu);
        TuboEntre(v8, "v8_varilla_asa", new Vector3(0.297f, 0.352f, 0.259f), new Vector3(0.304f, 0.372f, 0.262f), 0.008f, mAmarillo);

        // Mazo de cables por los dos lados del vano.
        CableEn(v8, "v8_mazo", 0.011f, mNegro, new[]
        {
            new Vector3(-0.62f, 0.34f, -0.5f), new Vector3(-0.63f, 0.33f, -0.2f),
            new Vector3(-0.63f, 0.31f, 0.15f), new Vector3(-0.58f, 0.24f, 0.42f)
        });
        CableEn(v8, "v8_mazo", 0.011f, mNegro, new[]
        {
            new Vector3(0.62f, 0.34f, -0.5f), new Vector3(0.63f, 0.33f, -0.1f), new Vector3(0.62f, 0.25f, 0.2f)
        });
        CableEn(v8, "v8_cable_roto", 0.006f, mRojo, new[]
        {
            new Vector3(-0.63f, 0.32f, 0f), new Vector3(-0.55f, 0.26f, 0.03f), new Vector3(-0.46f, 0.12f, 0.02f)
        });
        // Same idea for the red harness wire: the copper begins at that wire's last point.
        TuboEntre(v8, "v8_cobre", new Vector3(-0.46f, 0.12f, 0.02f), new Vector3(-0.452f, 0.105f, 0.02f), 0.003f, mCobre);

        // Includes inactive renderers, so shadows are off for every piece under the V8 frame.
        foreach (var r in v8.GetComponentsInChildren<Renderer>(true))
            r.shadowCastingMode = ShadowCastingMode.Off;
        // Runs only after every part exists, so the call with capoAbierto also reaches the new
        // pieces.
        MotorVisible(capoAbierto);
    }

    // Arañazos sobre el capó: una textura de surco y cuatro tiras de malla que
    // siguen la superficie del capó (se proyectan con un colisionador temporal).
    void AranazosCapo()
    {
        if (!coche) return;
        Transform raiz = coche.transform;
        // Takes the first transform, active or not, whose name begins with "Capo_meshy".
        Transform capo = coche.GetComponentsInChildren<Transform>(true)
            .FirstOrDefault(t => t.name.StartsWith("Capo_meshy"));
        if (!capo) return;

        var mf = capo.GetComponent<MeshFilter>();
        // Checked before building a MeshCollider from this mesh, because the strips are placed by
        // raycasting against that collider.
        if (!mf || !mf.sharedMesh || !mf.sharedMesh.isReadable)
        {
            Debug.LogWarning("[Remate] el capó no se puede leer: sin arañazos");
            return;
        }
        // The collider is temporary and destroyed once the strips are built. SyncTransforms makes
        // its pose current so raycasts in this same frame hit it where the bonnet is.
        var col = capo.gameObject.AddComponent<MeshCollider>();
        col.sharedMesh = mf.sharedMesh;
        Physics.SyncTransforms();
        // The code uses this box in the car root's space: its centre and max.y are fed to
        // raiz.TransformPoint below.
        Bounds caja = CajaEn(raiz, capo.GetComponent<Renderer>());

        // A 256×32 groove texture with mipmaps. x runs along the scratch and y across it; clamping
        // stops the ends from wrapping into each other.
        var tex = new Texture2D(256, 32, TextureFormat.RGBA32, true) { name = "Aranazo" };
        tex.wrapMode = TextureWrapMode.Clamp;
        var px = new Color32[256 * 32];
        // The fixed seed gives the same grain on every run.
        var rnd = new System.Random(7);
        for (int x = 0; x < 256; x++)
        {
            float u = x / 255f;
            // The width follows a sine over u, raised to 0.55 to fatten it, and is modulated by
            // noise. For example, at x = 128 with noise 0.5: sin(0.577π) ≈ 0.971, ^0.55 ≈ 0.984,
            // ×0.77 ≈ 0.76. Clamp01(u*1.15) reaches 1 near u ≈ 0.87 (column 222), where the sine
            // is zero, so the groove has tapered away before the right edge.
            float ancho = Mathf.Pow(Mathf.Sin(Mathf.Clamp01(u * 1.15f) * Mathf.PI), 0.55f)
                * (0.62f + 0.3f * Mathf.PerlinNoise(u * 9f, 0.3f));
            // The groove's centre line wanders ±0.08 around the middle of the 32 rows.
            float centro = 0.5f + (Mathf.PerlinNoise(u * 5f, 2f) - 0.5f) * 0.16f;
            for (int y = 0; y < 32; y++)
            {
                // d is the distance from the centre line divided by the half-width. With ancho
                // 0.76, d reaches 1 about 0.38 of the height (~12 rows) from the centre. The 0.02
                // floor keeps the divisor from reaching zero at the tapered ends.
                float d = Mathf.Abs(y / 31f - centro) / (0.5f * Mathf.Max(0.02f, ancho));
                float ruido = (float)rnd.NextDouble();
                // d < 0.45 gives the bright scraped core, 0.45–1 a dark brown rim, and d ≥ 1 alpha
                // 0, which the 0.5 cutoff below discards.
                Color c = d < 0.45f
                    ? new Color(0.5f + ruido * 0.14f, 0.5f + ruido * 0.14f, 0.49f + ruido * 0.14f)
                    : new Color(0.16f + ruido * 0.05f, 0.09f + ruido * 0.03f, 0.05f);
                c.a = d < 1f ? 1f : 0f;
                px[y * 256 + x] = c;
            }
        }
        tex.SetPixels32(px);
        tex.Apply();

        Material mat = MatColor("Aranazo_capo", Color.white, 0.5f, 0.55f);
        mat.SetTexture("_BaseMap", tex);
        mat.mainTexture = tex;
        mat.SetFloat("_AlphaClip", 1f);
        mat.SetFloat("_Cutoff", 0.5f);
        mat.EnableKeyword("_ALPHATEST_ON");
        // _Cull 0 disables back-face culling so a strip shows from either side. Queue 2450 is
        // Unity's AlphaTest queue.
        mat.SetFloat("_Cull", 0f);
        mat.renderQueue = 2450;

        // dir points diagonally in the root's XZ plane; lat is perpendicular to it in that plane
        // (their dot product is zero).
        Vector3 dir = new Vector3(0.42f, 0f, 1f).normalized;
        Vector3 lat = new Vector3(dir.z, 0f, -dir.x);
        Vector3 origen = new Vector3(caja.center.x - 0.18f, 0f, caja.center.z + 0.02f);
        int hechos = 0;
        for (int s = 0; s < 4; s++)
        {
            // The four strips have lengths 0.43, 0.48, 0.47 and 0.42 and half-widths 0.017 or
            // 0.015. They are spaced 0.052 apart across lat (offsets -0.078 to 0.078) and centred
            // on origen along dir. Odd strips are shifted 0.03 forward.
            float largo = 0.5f - 0.05f * Mathf.Abs(s - 1.4f);
            float medio = 0.017f - 0.002f * (s % 2);
            Vector3 inicio = origen + lat * (s - 1.5f) * 0.052f - dir * largo * 0.5f + dir * (s % 2) * 0.03f;

            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normales = new List<Vector3>();
            var tris = new List<int>();
            bool entera = true;
            // Thirteen samples along the strip, each adding two vertices, so 26 vertices and 24
            // triangles per strip.
            for (int i = 0; i <= 12; i++)
            {
                Vector3 p = inicio + dir * largo * i / 12f;
                // The ray starts 0.6 above the box top and goes along -raiz.up for up to 2, so it
                // can reach 1.4 below the top.
                Vector3 desde = raiz.TransformPoint(new Vector3(p.x, caja.max.y + 0.6f, p.z));
                if (!col.Raycast(new Ray(desde, -raiz.up), out RaycastHit hit, 2f))
                {
                    // One missed sample drops the whole strip (the continue below), so hechos
                    // counts only complete strips.
                    entera = false;
                    break;
                }
                Vector3 normal = hit.normal;
                // Lifted 0.0022 along the surface normal so the strip sits just above the bonnet
                // instead of coinciding with it.
                Vector3 punto = hit.point + normal * 0.0022f;
                Vector3 lado = raiz.TransformDirection(lat);
                foreach (int sg in new[] { -1, 1 })
                {
                    // Converted into the bonnet's local space, because the strip object is
                    // parented to the bonnet with an identity local transform. Across the strip,
                    // UV v is 0 or 1; along it, u = i/12.
                    verts.Add(capo.InverseTransformPoint(punto + lado * sg * medio));
                    uvs.Add(new Vector2(i / 12f, sg >= 0 ? 1f : 0f));
                    normales.Add(capo.InverseTransformDirection(normal));
                }
                if (i > 0)
                {
                    // Sample i owns vertices 2i (side -1) and 2i+1 (side +1). These two triangles
                    // close the quad back to sample i-1. For i = 1 they are (0, 2, 1) and (1, 2,
                    // 3).
                    int v = i * 2;
                    tris.AddRange(new[] { v - 2, v, v - 1, v - 1, v, v + 1 });
                }
            }
            if (!entera) continue;

            var malla = new Mesh { name = "Aranazo" };
            malla.SetVertices(verts);
            malla.SetUVs(0, uvs);
            malla.SetNormals(normales);
            malla.SetTriangles(tris, 0);
            malla.RecalculateBounds();
            malla.RecalculateTangents();
            var go = new GameObject("Aranazo_capo");
            go.transform.SetParent(capo, false);
            go.AddComponent<MeshFilter>().sharedMesh = malla;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            hechos++;
        }
        // Removes the temporary collider; the strips keep their own meshes.
        Destroy(col);
        Debug.Log("[Remate] arañazos en el capó: " + hechos);
    }

    // La guantera con paredes: el salpicadero se parte alrededor del hueco, se
    // le pone fondo y suelo, una tapa con botón, la nota y un mapa. Los
    // retrovisores se esconden y el colisionador de la guantera se ajusta al hueco.
    void GuanteraDeVerdad()
    {
        // Needs both the car and its interior.
        if (!coche || !coche.interior) return;
        Transform raiz = coche.transform;
        Transform salp = coche.interior.GetComponentsInChildren<Transform>(true)
            .FirstOrDefault(t => t.name == "Salpicadero");
        if (!salp) return;

        Renderer rSalp = salp.GetComponent<Renderer>();
        Bounds caja = CajaEn(raiz, rSalp);
        Material mSalp = rSalp.sharedMaterial;
        // The original dashboard is hidden, not removed; the boxes below stand in for it around
        // the hole.
        rSalp.enabled = false;

        // The opening spans 0.38 in x (center + 0.27 to center + 0.65) and 0.16 in y around the
        // box centre, on the front face, min z.
        float frente = caja.min.z;
        float izq = caja.center.x + 0.27f;
        float der = caja.center.x + 0.65f;
        float abajo = caja.center.y - 0.085f;
        float arriba = caja.center.y + 0.075f;
        Transform marco = Marco("Guantera", coche.interior.transform, raiz, Vector3.zero);

        // Turns min/max extents into the centre and size PiezaLocal takes. The values come from
        // caja and are passed unchanged as local positions under marco.
        void Caja2(string nombre, float ax, float bx, float ay, float by, float az, float bz, Material m)
        {
            PiezaLocal(marco, nombre, new Vector3((ax + bx) / 2f, (ay + by) / 2f, (az + bz) / 2f),
                new Vector3(bx - ax, by - ay, bz - az), m, 0.006f, 1f);
        }

        Material mFondo = MatColor("Guantera_fondo", new Color(0.012f, 0.012f, 0.012f), 0.05f, 0f);
        // The four pieces around the hole reuse the dashboard's material. The left and right
        // pieces run full height, while the top and bottom pieces cover only the opening's width.
        Caja2("Salp_izq", caja.min.x, izq, caja.min.y, caja.max.y, caja.min.z, caja.max.z, mSalp);
        Caja2("Salp_der", der, caja.max.x, caja.min.y, caja.max.y, caja.min.z, caja.max.z, mSalp);
        Caja2("Salp_arriba", izq, der, arriba, caja.max.y, caja.min.z, caja.max.z, mSalp);
        Caja2("Salp_abajo", izq, der, caja.min.y, abajo, caja.min.z, caja.max.z, mSalp);
        // The back wall starts 0.2 behind the front face, so the cavity is 0.2 deep. The floor is
        // a 0.008-thick slab spanning the cavity's depth.
        Caja2("Salp_fondo", izq, der, abajo, arriba, frente + 0.2f, caja.max.z, mFondo);
        Caja2("Guantera_suelo", izq, der, abajo - 0.004f, abajo + 0.004f, frente + 0.01f, frente + 0.2f, mFondo);

        // La tapa gira sobre su borde inferior.
        tapaGuantera = new GameObject("Guantera_tapa").transform;
        tapaGuantera.SetParent(marco, false);
        tapaGuantera.localPosition = new Vector3((izq + der) / 2f, abajo, frente);
        PiezaLocal(tapaGuantera, "Tapa", new Vector3(0f, (arriba - abajo) / 2f, -0.004f),
            new Vector3(der - izq - 0.006f, arriba - abajo - 0.006f, 0.014f),
            MatColor("Guantera_tapa", new Color(0.05f, 0.048f, 0.045f), 0.28f, 0f), 0.005f, 1f);
        Material mCromo = MatColor("Guantera_cromo", new Color(0.55f, 0.55f, 0.52f), 0.7f, 1f);
        // The button sits at 78% of the lid height and sticks out in front along -z, so it moves
        // with the lid.
        TuboEntre(tapaGuantera, "Boton", new Vector3(0f, (arriba - abajo) * 0.78f, -0.011f),
            new Vector3(0f, (arriba - abajo) * 0.78f, -0.02f), 0.011f, mCromo);

        // Stored in notaGuanteraVis. It is centred 0.008 above abajo and 0.004 thick, so it rests
        // just on the floor, whose top is at abajo + 0.004.
        notaGuanteraVis = PiezaLocal(marco, "Nota_guantera_papel",
            new Vector3((izq + der) / 2f + 0.03f, abajo + 0.008f, frente + 0.09f),
            new Vector3(0.15f, 0.004f, 0.11f),
            MatColor("Papel_guantera", new Color(0.78f, 0.74f, 0.62f), 0.1f, 0f), 0.001f, 1f);
        notaGuanteraVis.transform.localRotation = Quaternion.Euler(0f, 14f, 0f);
        PiezaLocal(marco, "Guantera_mapa", new Vector3((izq + der) / 2f - 0.09f, abajo + 0.014f, frente + 0.12f),
            new Vector3(0.1f, 0.02f, 0.13f),
            MatColor("Guantera_mapa", new Color(0.25f, 0.3f, 0.36f), 0.2f, 0f), 0.004f, 1f);

        // Only the renderers are disabled; the Retrovisor* objects stay active.
        foreach (var t in coche.GetComponentsInChildren<Transform>(true))
        {
            if (!t.name.StartsWith("Retrovisor")) continue;
            foreach (var r in t.GetComponentsInChildren<Renderer>(true))
                r.enabled = false;
        }

        // The centre of the opening on the dashboard's front face, in the same space as caja.
        guanteraLocal = new Vector3((izq + der) / 2f, (abajo + arriba) / 2f, frente);
        if (objetos.TryGetValue("guantera", out var guantera) && guantera)
        {
            if (guantera.GetComponent<BoxCollider>() is BoxCollider bc)
            {
                Transform tg = guantera.transform;
                Vector3 escala = tg.lossyScale;
                // The collider centre is pushed 0.08 into the cavity and mapped from root space
                // through world space into the glovebox object's local space.
                bc.center = tg.InverseTransformPoint(raiz.TransformPoint(guanteraLocal + new Vector3(0f, 0f, 0.08f)));
                // The sizes are world metres divided by the object's scale. For example, scale x =
                // 2 gives a local 0.19, which is 0.38 in the world, the opening's width. The 0.001
                // floor avoids dividing by a zero scale.
                bc.size = new Vector3(
                    0.38f / Mathf.Max(0.001f, Mathf.Abs(escala.x)),
                    0.2f / Mathf.Max(0.001f, Mathf.Abs(escala.y)),
                    0.26f / Mathf.Max(0.001f, Mathf.Abs(escala.z)));
            }
        }
    }

    IEnumerator AbrirTapaGuantera()
    {
        if (!tapaGuantera) yield break;
        // The sound is requested once, before the lid starts moving.
        Sonar("cajon", EXTRA_SUSTO);
        // t advances by deltaTime/0.45, so the swing lasts about 0.45 s of game time (about 27
        // frames at 60 fps). SmoothStep eases it in and out up to 86 degrees about the hinge.
        for (float t = 0f; t < 1f; t += Time.deltaTime / 0.45f)
        {
            tapaGuantera.localRotation = Quaternion.Euler(-Mathf.SmoothStep(0f, 86f, t), 0f, 0f);
            yield return null;
        }
        // The loop stops as soon as t passes 1 without drawing that last pose, so this sets the
        // exact final angle.
        tapaGuantera.localRotation = Quaternion.Euler(-86f, 0f, 0f);
    }
}
