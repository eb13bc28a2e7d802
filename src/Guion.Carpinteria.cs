using UnityEngine;

/// <summary>
/// Detalle de la cabaña: carpintería de los huecos (marcos de puerta, molduras de ventana,
/// vigas de madera vista, trampilla del techo, umbrales y remate de la chimenea), canalones
/// con sus bajantes y la escalera nueva de bajada al sótano.
/// </summary>
public partial class Guion : MonoBehaviour
{
    // ===================== CARPINTERÍA =====================

    /// Marcos de puerta (madera más oscura que el muro), molduras de ventana, vigas vistas
    /// bajo el techo, bisagras de las puertas, la trampilla del techo, los umbrales y el
    /// remate de la chimenea.
    void Carpinteria()
    {
        Material marco = MatDe("Marco_madera", new Color(0.20f, 0.14f, 0.10f), 0.15f);
        Material viga = MatDe("Viga_atico", new Color(0.20f, 0.14f, 0.10f), 0.15f);
        Material bisagra = MatColor("Bisagra", new Color(0.09f, 0.08f, 0.07f),
            0.45f, 0.8f);

        // --- Marcos de puerta: jambas, dintel y cornisa. ---
        // Tipos del hueco: (eje, posición, a, b, altoBajo, signo, semigrosor) = eje del muro, su posición,
        // los bordes a lo largo del muro, el alto del hueco, hacia qué lado abre la puerta
        // (su marco va al otro lado; 0, a los dos) y el semigrosor del muro.
        (char, float, float, float, float, int, float)[] huecos =
        {
            ('x', 0.125f, 4.2f, 5.2f, 2.15f, +1, 0.125f),
            ('y', 11.875f, 6.0f, 7.0f, 2.15f, -1, 0.125f),
            ('x', 6.0f, 4.4f, 5.3f, 2.10f, 0, 0.125f),
            ('y', 6.0f, 1.3f, 2.2f, 2.10f, 0, 0.125f),
            ('y', 6.0f, 4.3f, 5.2f, 2.10f, 0, 0.125f),
            ('x', 3.5f, 8.6f, 9.5f, 2.10f, 0, 0.125f),
        };
        for (int i = 0; i < huecos.Length; i++)
        {
            foreach (int s in new[] { -1, +1 })
            {   // s: por qué lado del muro se mira (el marco es igual a uno y otro)
                // With a nonzero signo, only the side s equal to it gets a frame. With 0, both
                // faces do.
                if (huecos[i].Item6 != 0 && huecos[i].Item6 != s) continue;
                // c0 is the wall face on side s: the axis position plus or minus the half
                // thickness. The cornice projects 30 mm out from it.
                float c0 = huecos[i].Item2 + s * huecos[i].Item7, c1 = c0 + s * 0.016f;
                // Un listón del marco: de a0 a a1 a lo largo del muro y de z0 a z1 de alto, de la cara del
                // muro (c0) a 16 mm fuera (c1).
                void Liston(string n, float a0, float a1, float z0, float z1)
                {
                    if (huecos[i].Item1 == 'x') CajaB(n, a0, c0, z0, a1, c1, z1, marco, 0.004f, 1f, false);
                    else CajaB(n, c0, a0, z0, c1, a1, z1, marco, 0.004f, 1f, false);
                }
                // The jambs overlap the opening by 5 mm, and the lintel runs 25 mm past the outer
                // edge of each jamb.
                Liston("Jamba", huecos[i].Item3 - 0.075f, huecos[i].Item3 + 0.005f,
                   0f, huecos[i].Item5 + 0.005f);
                Liston("Jamba", huecos[i].Item4 - 0.005f, huecos[i].Item4 + 0.075f,
                   0f, huecos[i].Item5 + 0.005f);
                Liston("Dintel", huecos[i].Item3 - 0.075f - 0.025f, huecos[i].Item4 + 0.075f + 0.025f,
                   huecos[i].Item5, huecos[i].Item5 + 0.075f + 0.020f);
                // On 'x' walls the face coordinate is passed second and the run along the wall
                // first. On 'y' walls this is reversed.
                if (huecos[i].Item1 == 'x')
                    CajaB("Cornisa", huecos[i].Item3 - 0.075f - 0.040f, c0,
                          huecos[i].Item5 + 0.075f + 0.020f, huecos[i].Item4 + 0.075f + 0.040f,
                          c0 + s * 0.030f, huecos[i].Item5 + 0.075f + 0.045f, marco, 0.006f, 1f, false);
                else
                    CajaB("Cornisa", c0, huecos[i].Item3 - 0.075f - 0.040f,
                          huecos[i].Item5 + 0.075f + 0.020f, c0 + s * 0.030f,
                          huecos[i].Item4 + 0.075f + 0.040f, huecos[i].Item5 + 0.075f + 0.045f,
                          marco, 0.006f, 1f, false);
            }
        }

        // --- Ventanas: marco macizo y repisa alrededor del hueco, como las puertas. ---
        // (eje, posición del muro, a, b, altoBajo, alto, lado hacia el que sale el marco)
        (char, float, float, float, float, float, int)[] ventanas =
        {
            ('x', 0.125f, 1.0f, 2.6f, 0.9f, 2.1f, +1),
            ('x', 0.125f, 8.0f, 9.0f, 1.0f, 2.0f, +1),
            ('x', 8.875f, 2.0f, 3.0f, 1.2f, 2.0f, -1),
            ('x', 8.875f, 8.0f, 9.6f, 1.0f, 2.0f, -1),
            ('y', 0.125f, 6.9f, 8.1f, 1.0f, 2.0f, +1),
            ('y', 11.875f, 1.2f, 2.4f, 1.0f, 2.0f, -1),
        };
        for (int i = 0; i < ventanas.Length; i++)
        {
            // The window wall is 0.25 thick, so c0 is the face half of that out on the frame's
            // side.
            float c0 = ventanas[i].Item2 + ventanas[i].Item7 * 0.25f / 2f, c1 = c0 + ventanas[i].Item7 * 0.016f;
            float anc = 0.06f;       // ancho del marco
            // Una moldura de la ventana, como el listón de las puertas; vuelo la saca aún más del muro.
            void Moldura(string n, float a0, float a1, float z0, float z1, float vuelo = 0f)
            {
                float c2 = c1 + ventanas[i].Item7 * vuelo;
                if (ventanas[i].Item1 == 'x') CajaB(n, a0, c0, z0, a1, c2, z1, marco, 0.003f, 1f, false);
                else CajaB(n, c0, a0, z0, c2, a1, z1, marco, 0.003f, 1f, false);
            }
            Moldura("Tapajuntas", ventanas[i].Item3 - anc, ventanas[i].Item3 + 0.004f,
               ventanas[i].Item5 - 0.010f, ventanas[i].Item6 + 0.004f);
            Moldura("Tapajuntas", ventanas[i].Item4 - 0.004f, ventanas[i].Item4 + anc,
               ventanas[i].Item5 - 0.010f, ventanas[i].Item6 + 0.004f);
            Moldura("Tapajuntas", ventanas[i].Item3 - anc - 0.020f, ventanas[i].Item4 + anc + 0.020f,
               ventanas[i].Item6, ventanas[i].Item6 + anc + 0.012f);   // borde SUPERIOR
            // The sill runs 35 mm past the frame on each side and hangs from 35 to 5 mm below the
            // opening.
            Moldura("Repisa_ventana", ventanas[i].Item3 - anc - 0.035f, ventanas[i].Item4 + anc + 0.035f,
               ventanas[i].Item5 - 0.035f, ventanas[i].Item5 - 0.005f, 0.012f);  // alféizar, volado
            Moldura("Faldon_ventana", ventanas[i].Item3 - anc, ventanas[i].Item4 + anc,
               ventanas[i].Item5 - 0.100f, ventanas[i].Item5 - 0.035f);           // bajo la repisa
        }
        // --- Vigas de madera vista a lo largo de los ejes de los muros, cortadas en los huecos de puerta ---
        float EJ_FACHADA = 0.250f;
        // Una viga junto a la cara de un muro (pos, en el eje del muro), 12 cm hacia lado, de desde a hasta y a la
        // altura de las transversales; cortes son pares de bordes (los huecos de puerta) donde no hay viga.
        void VigaEje(char eje, float pos, int lado, float desde, float hasta, float[] cortes)
        {
            void Tramo(float a, float b)
            {
                if (b - a < 0.05f) return;
                if (eje == 'x') CajaB("Viga_muro", a, pos, 2.670f, b, pos + lado * 0.12f, 2.805f, viga, 0.012f, 1f, false);
                else CajaB("Viga_muro", pos, a, 2.670f, pos + lado * 0.12f, b, 2.805f, viga, 0.012f, 1f, false);
            }
            float ini = desde;
            for (int k = 0; k + 1 < cortes.Length; k += 2)
            {
                Tramo(ini, Mathf.Min(cortes[k], hasta));
                ini = Mathf.Max(ini, cortes[k + 1]);
            }
            Tramo(ini, hasta);
        }
        float EJ_HABITACION_TRASTERO = 5.875f, EJ_COCINA_BANO = 6.125f, EJ_PORCHE_CUARTO = 11.75f, EJ_COCINA_PASILLO= 8.75f;
        // The gap pairs repeat the a and b edges of the door openings in huecos. Moving a door
        // means changing both tables.
        VigaEje('x', EJ_FACHADA, 1, EJ_FACHADA, EJ_HABITACION_TRASTERO, new[] { 4.2f, 5.2f });
        VigaEje('x', EJ_HABITACION_TRASTERO, -1, EJ_FACHADA, EJ_HABITACION_TRASTERO, new[] { 4.4f, 5.3f });
        VigaEje('y', EJ_FACHADA, 1, EJ_FACHADA, 1.8249999f, new float[] { });
        VigaEje('y', EJ_FACHADA, 1, 4.1749997f, EJ_HABITACION_TRASTERO, new float[] { });
        VigaEje('y', EJ_HABITACION_TRASTERO, -1, EJ_FACHADA, EJ_HABITACION_TRASTERO, new[] { 1.3f, 2.2f, 4.3f, 5.2f });
        VigaEje('x', EJ_COCINA_BANO, 1, EJ_FACHADA, EJ_HABITACION_TRASTERO, new[] { 4.4f, 5.3f });
        VigaEje('x', EJ_COCINA_PASILLO, -1, EJ_FACHADA, EJ_HABITACION_TRASTERO, new float[] { });
        VigaEje('y', EJ_FACHADA, 1, EJ_COCINA_BANO, EJ_COCINA_PASILLO, new float[] { });
        VigaEje('y', EJ_HABITACION_TRASTERO, -1, EJ_COCINA_BANO, EJ_COCINA_PASILLO, new float[] { });
        VigaEje('x', 3.625f, 1, EJ_COCINA_BANO, EJ_PORCHE_CUARTO, new[] { 8.6f, 9.5f });
        VigaEje('x', EJ_COCINA_PASILLO, -1, 10.25f, EJ_PORCHE_CUARTO, new float[] { });
        VigaEje('y', EJ_COCINA_BANO, 1, 3.625f, 7.7f, new[] { 4.3f, 5.2f });
        VigaEje('y', EJ_PORCHE_CUARTO, -1, 3.625f, EJ_COCINA_PASILLO, new[] { 6.0f, 7.0f });
        VigaEje('x', EJ_FACHADA, 1, EJ_COCINA_BANO, 8.4f, new float[] { });
        VigaEje('x', 3.375f, -1, EJ_COCINA_BANO, 11.5f, new[] { 8.6f, 9.5f });
        VigaEje('y', EJ_COCINA_BANO, 1, EJ_FACHADA, 3.375f, new[] { 1.3f, 2.2f });
        // vigas transversales bajo el techo, a la misma altura en todas las salas
        foreach (float zv in new[] { 1.0f, 2.05f, 4.05f, 5.1f })
            CajaB("Viga_vista", EJ_FACHADA, zv - 0.06f, 2.670f, EJ_HABITACION_TRASTERO, zv + 0.06f, 2.805f, viga, 0.012f, 1f, false);
        foreach (float zv in new[] { 6.8f, 8.0f })
            CajaB("Viga_vista", EJ_FACHADA, zv - 0.06f, 2.670f, EJ_HABITACION_TRASTERO, zv + 0.06f, 2.805f, viga, 0.012f, 1f, false);
        foreach (float xv in new[] { 4.6f, 6.1f, 7.6f })
            CajaB("Viga_vista", EJ_COCINA_BANO, xv - 0.06f, 2.670f, EJ_PORCHE_CUARTO, xv + 0.06f, 2.805f, viga, 0.012f, 1f, false);

        // --- bisagras de las puertas de la cabaña ---
        foreach (Puerta p in Object.FindObjectsByType<Puerta>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // FindObjectsInactive.Include also finds disabled doors. The check keeps only doors
            // under the cabin.
            if (!p.transform.IsChildOf(cabT)) continue;
            Bounds bb = Caja(p.gameObject);
            foreach (float yb in new[] { 0.22f, 1.78f })
            {   // separadas, no a los cantos
                GameObject b = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                // The hinge is decoration only, so its collider is removed. Destroy takes effect
                // at the end of the frame.
                b.name = "Bisagra"; Destroy(b.GetComponent<Collider>());
                b.transform.SetParent(raizDetalle);
                // Hinge heights are measured from the bottom of the door bounds, at the door's
                // pivot in plan.
                b.transform.position = new Vector3(p.transform.position.x, bb.min.y + yb,
                                                   p.transform.position.z);
                b.transform.localScale = new Vector3(0.018f, 0.050f, 0.018f);
                b.GetComponent<Renderer>().sharedMaterial = bisagra;
            }
        }

        // --- trampilla del techo con cordel y pomo, umbrales y remate de la chimenea ---
        {
            Material mn = MatColor("Ranura", new Color(0.015f, 0.012f, 0.010f));
            // The dark slot fills exactly the inside of the four frame bars, from 7.388 to 8.312
            // and from 1.388 to 2.212.
            CajaB("Trampilla_ranura", 7.388f, 1.388f, 2.776f, 8.312f, 2.212f, 2.784f, mn, 0f, 1f, false);
            CajaB("Trampilla_marco", 7.33f, 1.33f, 2.75f, 7.388f, 2.27f, 2.79f, marco, 0.006f, 1f, false);
            CajaB("Trampilla_marco", 8.312f, 1.33f, 2.75f, 8.370f, 2.27f, 2.79f, marco, 0.006f, 1f, false);
            CajaB("Trampilla_marco", 7.33f, 1.33f, 2.75f, 8.370f, 1.388f, 2.79f, marco, 0.006f, 1f, false);
            CajaB("Trampilla_marco", 7.33f, 2.212f, 2.75f, 8.370f, 2.27f, 2.79f, marco, 0.006f, 1f, false);
            /* bisagras de la trampilla */
            foreach (float y in new float[] { 1.550f, 2.050f })
                CajaB("Trampilla_bisagra", 7.37f, y - 0.04f, 2.744f, 7.45f, y + 0.04f, 2.754f, bisagra, 0.002f, 1f, false);
            /* travesaños de la tapa */
            foreach (float yh in new float[] { 7.56f, 8.14f })
                CajaB("Trampilla_travesano", yh - 0.04f, 1.43f, 2.735f, yh + 0.04f, 2.17f, 2.76f, marco, 0.005f, 1f, false);
            Vector3 cabo = B(8.200f, 1.800f, 2.75f);
            // TuboEntre and PiezaTorno take points local to raizDetalle, so the world points are
            // converted first.
            TuboEntre(raizDetalle, "Trampilla_cordel", raizDetalle.InverseTransformPoint(cabo),
                      raizDetalle.InverseTransformPoint(cabo + Vector3.down * 0.42f), 0.004f,
                      MatColor("Cordel", new Color(0.55f, 0.48f, 0.36f), 0.05f, 0f));
            PiezaTorno(raizDetalle, "Trampilla_pomo", raizDetalle.InverseTransformPoint(cabo + Vector3.down * 0.47f),
                       new[] { new Vector2(0f, 0f), new Vector2(0.014f, 0.008f),
                               new Vector2(0.017f, 0.025f), new Vector2(0.012f, 0.045f),
                               new Vector2(0f, 0.050f) }, marco, false);

            CajaB("Umbral", 4.180f, -0.03f, -0.03f, 5.220f, 0.28f, 0.009f, marco, 0.004f, 1f, false);
            CajaB("Umbral", 11.72f, 5.98f, -0.03f, 12.03f, 7.02f, 0.009f, marco, 0.004f, 1f, false);
            /* remate de piedra en lo alto de la chimenea */
            Material piedra = MatDe("Piedra_chimenea", new Color(0.30f, 0.30f, 0.28f), 0.15f);
            CajaB("Chimenea_remate", -0.78f, 2.34f, 7.20f, 0.31f, 3.66f, 7.30f, piedra, 0.02f, 1.5f, false);
            CajaB("Chimenea_remate", -0.66f, 2.50f, 7.30f, 0.19f, 3.50f, 7.42f, piedra, 0.02f, 1.5f, false);
        }
    }

    /// <summary>
    /// Estira un modelo por su eje mayor hasta medir largo (el resto de ejes a escala grueso),
    /// lo orienta en planta según dir si no es vertical y lo centra en centro. Devuelve su caja final.
    /// </summary>
    static Bounds Tender(GameObject g, Vector3 centro, Vector3 dir, float largo, float grueso = 1f)
    {
        // Bounds are measured with no position, rotation or scale, so the longest axis is the
        // model's own.
        g.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        g.transform.localScale = Vector3.one;
        Bounds b0 = Caja(g);
        bool verticalOriginal = b0.size.y > b0.size.x && b0.size.y > b0.size.z;
        Vector3 escala = Vector3.one * grueso;
        if (verticalOriginal)
        {
            // The 0.01 floor keeps a flat model from dividing by zero. For example, a 0.5 m model
            // stretched to largo 2 gets a scale of 4 on that axis.
            escala.y = largo / Mathf.Max(0.01f, b0.size.y);
            g.transform.localScale = escala;
        }
        else
        {
            bool ejeX = b0.size.x >= b0.size.z;
            if (ejeX) escala.x = largo / Mathf.Max(0.01f, b0.size.x);
            else escala.z = largo / Mathf.Max(0.01f, b0.size.z);
            g.transform.localScale = escala;
            // Only the horizontal part of dir is used, so the piece stays level.
            g.transform.rotation = Quaternion.FromToRotation(
                ejeX ? Vector3.right : Vector3.forward, new Vector3(dir.x, 0f, dir.z).normalized);
        }
        Bounds b = Caja(g);
        // Centring is done after scaling and rotating, because both move the bounds centre. The
        // box is measured again because the object has moved since.
        g.transform.position += centro - b.center;
        return Caja(g);
    }

    /// <summary>
    /// Canalones bajo el alero de los tejados: tramos del modelo extra a lo largo del borde bajo
    /// de cada tejado y dos bajantes por cara hasta el suelo.
    /// </summary>
    void Canalones()
    {
        // Without the segment model the whole step is skipped, and the Canalones root is never
        // created.
        if (!Resources.Load<GameObject>("Extras/canalon_tramo"))
            return;
        Transform raiz = new GameObject("Canalones").transform; raiz.SetParent(raizDetalle, false);
        Material mc = MatExtra("canalon", false, 0.55f);
        mc.SetFloat("_Metallic", 0.55f);   // chapa galvanizada algo mate
        foreach ((string tejNombre, float salida) in new (string, float)[] { ("Tejado_norte", 1f), ("Porche_tejado", -1f) })
        {
            Transform tej = Buscar(tejNombre);
            if (!tej) continue;
            Renderer rTej = tej.GetComponent<Renderer>();
            if (!rTej) continue;
            Bounds b = rTej.bounds;
            // sin cabaña, la dirección hacia fuera se toma en mundo
            Vector3 hacia = (cabT ? cabT.TransformDirection(new Vector3(0f, 0f, -salida)) : new Vector3(0f, 0f, -salida)).normalized;
            // A horizontal direction along the roof edge, perpendicular to the outward one.
            Vector3 eaves = Vector3.Cross(Vector3.up, hacia);
            // The roof bounds measured along that edge direction. Absolute components keep it
            // positive whichever way the cabin faces.
            float largoLinea = Mathf.Abs(Vector3.Dot(b.size, new Vector3(Mathf.Abs(eaves.x), 0f, Mathf.Abs(eaves.z))));
            // The guide point is the roof centre pushed out to the edge of its bounds and set just
            // above the lowest point.
            Vector3 guia = b.center + hacia * Mathf.Abs(Vector3.Dot(b.extents, new Vector3(Mathf.Abs(hacia.x), 0f, Mathf.Abs(hacia.z))));
            guia.y = b.min.y + 0.02f;
            // Each segment is at most 1.5 m long. For example, a 7 m edge gives 5 segments of 1.4
            // m, and the extra 1% of length hides the joints.
            int tramos = Mathf.CeilToInt(largoLinea / 1.5f);
            float largoTramo = largoLinea / tramos;
            for (int i = 0; i < tramos; i++)
            {
                GameObject seg = ModeloExtra("canalon_tramo", "canalon", raiz, false);
                // A missing segment model stops all remaining roofs, not just this one.
                if (!seg) return;
                Tender(seg, guia + eaves * (-largoLinea * 0.5f + largoTramo * (i + 0.5f)) + hacia * 0.07f,
                    eaves, largoTramo * 1.01f, EXTRA_SUSTO);
            }
            // dos bajantes por cara; solo se coloca si el canalón queda realmente por encima del suelo.
            foreach (int ladoBajante in new[] { -1, 1 })
            {
                // Downpipes sit 0.2 m in from each end. The ground is sampled a further 0.2 m
                // outward.
                Vector3 bajante = guia + eaves * (ladoBajante * (largoLinea * 0.5f - 0.2f)) + hacia * 0.07f;
                Vector3 suelo = AlSuelo(bajante + hacia * 0.2f);
                float altura = bajante.y - 0.04f - suelo.y;
                // Pipes shorter than 0.5 m are skipped. A missing downpipe model drops the rest of
                // this face's pipes.
                if (altura < 0.5f) continue;
                GameObject tub = ModeloExtra("canalon_bajante", "canalon", raiz, false);
                if (!tub) break;
                Tender(tub, new Vector3(bajante.x, suelo.y + altura * 0.5f, bajante.z), Vector3.up, altura, 0.55f);
            }
        }
    }

    /// <summary>Escalera nueva de bajada al sótano: parte el suelo Suelo_a en dos tramos, oculta
    /// Suelo_d y la escalera antigua, aparta los objetos del paso y monta huellas, tabicas, rellano,
    /// cierres, rampas de colisión, barandas y un pasamanos de pared.</summary>
    void EscaleraNueva()
    {
        Transform rampa = Buscar("Suelo_a");
        if (!rampa) return;
        MeshFilter mfSuelo = rampa.GetComponent<MeshFilter>();
        MeshRenderer mrSuelo = rampa.GetComponent<MeshRenderer>();
        if (!mfSuelo || !mrSuelo) return;
        Material mPorche = MatDe("Madera_porche", new Color(0.30f, 0.22f, 0.15f), 0.15f);
        Material marcoOscuro = MatDe("Marco_madera", new Color(0.20f, 0.14f, 0.10f), 0.15f);
        Material nariz = MatDe("Tablones_dentro", new Color(0.30f, 0.24f, 0.18f), 0.15f);
        Transform raiz = new GameObject("Escalera_nueva").transform;
        void Rampa(Vector3 a, Vector3 b, float ancho)
        {
            GameObject go = new GameObject("Escalera_rampa_nueva"); go.transform.SetParent(raiz);
            Vector3 d = (b - a).normalized, up = Vector3.up, ex = Vector3.Cross(up, d).normalized;
            Vector3 nrm = Vector3.Cross(d, ex).normalized;
            // The box is 0.12 thick and shifted down by half of that along the slope normal, so
            // its top face lies exactly on the line from a to b. a and b must not be vertically
            // aligned, or the cross product with up has no length.
            go.transform.SetPositionAndRotation((a + b) * 0.5f - nrm * 0.06f, Quaternion.LookRotation(d, nrm));
            go.AddComponent<BoxCollider>().size = new Vector3(ancho, 0.12f, (b - a).magnitude);
        }
        void Baranda(float ax, float ay, float bx, float by)
        {
            Vector3 a = B(ax, ay, 0f), b = B(bx, by, 0f);
            Vector3 d = b - a;
            float len = d.magnitude;
            Quaternion q = Quaternion.LookRotation(d.normalized, Vector3.up);
            Vector3 medio = (a + b) * 0.5f;
            Pieza(raiz, "Pasamanos", medio + Vector3.up * 0.92f,
                new Vector3(0.07f, 0.045f, len + 0.06f), marcoOscuro, 0.012f, q);
            Pieza(raiz, "Barandal_bajo", medio + Vector3.up * 0.10f, new Vector3(0.04f, 0.04f, len), marcoOscuro, 0.008f, q);
            // Balusters are spaced about every 0.13 m, with at least one. For example, a 1.8 m run
            // gets 14.
            int n = Mathf.Max(1, Mathf.RoundToInt(len / 0.13f));
            for (int i = 0; i < n; i++)
                Pieza(raiz, "Balaustre", a + d * ((i + 0.5f) / n) + Vector3.up * 0.50f,
                    new Vector3(0.026f, 0.78f, 0.026f), marcoOscuro, 0.004f, q);
            foreach (Vector3 p in new[] { a, b })
                Pieza(raiz, "Poste_baranda", p + Vector3.up * 0.49f,
                    new Vector3(0.08f, 0.98f, 0.08f), marcoOscuro, 0.010f, q);
            GameObject cb = new GameObject("Baranda_col"); cb.transform.SetParent(raiz);
            cb.transform.SetPositionAndRotation(medio + Vector3.up * 0.50f, q);
            // One collider covers the whole railing up to 1 m, in place of colliders on each
            // piece.
            cb.AddComponent<BoxCollider>().size = new Vector3(0.08f, 1.00f, len + 0.08f);
        }
        raiz.SetParent(raizDetalle, false);
        // Suelo_a se rehace en dos tramos recortados de su propia malla, dejando libre el hueco
        // de la escalera; cada tramo lleva su colisión.
        int partesEsc = 0;
        foreach ((float ax, float bx, float ay, float by) in new[] {
            (0.25f, 8.4f, 0.25f, 8.75f),
            (8.4f, 10.2f, 1.6f, 8.75f) })
        {
            Vector3 P0 = B(ax, ay, 0f), P1 = B(bx, by, 0f);
            Vector3 P0l = rampa.InverseTransformPoint(P0), P1l = rampa.InverseTransformPoint(P1);
            Bounds cajaL = new Bounds((P0l + P1l) * 0.5f,
                new Vector3(Mathf.Abs(P1l.x - P0l.x), Mathf.Abs(P1l.y - P0l.y), Mathf.Abs(P1l.z - P0l.z)));
            Vector3 cLoc = cajaL.center, tam = cajaL.size;
            // Both corners lie at height 0, so one local axis has no size. That axis takes the
            // full extent of the original mesh instead, so the crop keeps the whole floor
            // thickness.
            for (int di = 0; di < 3; di++) if (tam[di] < 0.001f)
            { cLoc[di] = mfSuelo.sharedMesh.bounds.center[di]; tam[di] = mfSuelo.sharedMesh.bounds.size[di]; }
            cajaL = new Bounds(cLoc, tam);
            Mesh mTramo = Malla.CajaComo(mfSuelo.sharedMesh, cajaL, Vector3.zero);
            GameObject tramo = new GameObject("Suelo_a_" + (partesEsc++));
            tramo.transform.SetParent(rampa.parent, false);
            tramo.transform.SetPositionAndRotation(rampa.position, rampa.rotation);
            tramo.transform.localScale = rampa.localScale;
            // The fallback box is placed at the crop centre and its collider has no offset. The
            // cropped mesh keeps rampa's local coordinates, so its collider needs center cLoc. tam
            // is in rampa's local units, and the copied localScale makes it the right world size.
            if (!mTramo) { mTramo = Malla.Caja(tam, 0f, 2f); tramo.transform.position = rampa.TransformPoint(cLoc);
                tramo.AddComponent<BoxCollider>().size = tam; }
            else { BoxCollider tc = tramo.AddComponent<BoxCollider>(); tc.center = cLoc; tc.size = tam; }
            tramo.AddComponent<MeshFilter>().sharedMesh = mTramo;
            MeshRenderer tr = tramo.AddComponent<MeshRenderer>();
            tr.sharedMaterials = mrSuelo.sharedMaterials;
            tr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        }
        // The floor is hidden, not destroyed, so its mesh stays available to the crops above.
        mrSuelo.enabled = false;       // lo sustituyen los tramos nuevos
        foreach (Collider cSuelo in rampa.GetComponents<Collider>())
            cSuelo.enabled = false;    // el suelo plano entero no debe tapar el hueco de la escalera
        Transform sinSuelo = Buscar("Suelo_d");
        if (sinSuelo)
        {
            foreach (Renderer r in sinSuelo.GetComponents<Renderer>()) r.enabled = false;
            foreach (Collider c in sinSuelo.GetComponents<Collider>()) c.enabled = false;
        }
        // This matches "Escalera_" followed by a digit, up to 11 characters, plus
        // "Escalera_rampa". The new pieces ("Escalera_nueva", "Escalera_rampa_nueva") do not
        // match.
        foreach (Transform t in cabT.GetComponentsInChildren<Transform>(true))
            if ((t.name.StartsWith("Escalera_") && t.name.Length <= 11 && char.IsDigit(t.name[9])) || t.name == "Escalera_rampa")
            {
                foreach (Renderer r in t.GetComponents<Renderer>()) r.enabled = false;
                foreach (Collider c in t.GetComponents<Collider>()) c.enabled = false;
            }
        // La circulación nueva cruza la caja de herramientas y el farol: se desplazan a un sitio libre.
        foreach ((string nomT, float destX, float destZ) in new[] {
            ("Caja_herramientas", 7.750f, 0.62f),
            ("Farol_pasillo", 7.000f, 0.50f) })
        {
            Transform t = Buscar(nomT); if (!t) continue;
            // Only the plan position changes and the height is kept. The object is moved so its
            // bounds centre, not its pivot, lands on the target.
            Bounds b = Caja(t.gameObject); Vector3 d = B(destX, destZ, 0f);
            t.position += new Vector3(d.x - b.center.x, 0f, d.z - b.center.z);
        }
        /* la alfombra se recoloca junto a la salida y su lado mayor se lleva a 1.75 m,
         * escalando el objeto por ese eje */
        Transform alf = Buscar("Alfombra_pasillo");
        if (alf)
        {
            Bounds b = Caja(alf.gameObject); Vector3 d = B(7.25f, 2.000f, 0f);
            alf.position += new Vector3(d.x - b.center.x, 0f, d.z - b.center.z);
            Vector3 e = alf.localScale;
            // r brings the longer side to 1.75 m. For example, 2.5 m becomes 0.7. The sizes come
            // from world bounds, so the right local axis is picked only while the rug's local x
            // and z line up with world x and z.
            float r = 1.75f / Mathf.Max(0.1f, Mathf.Max(b.size.x, b.size.z));
            alf.localScale = new Vector3(e.x * (b.size.x > b.size.z ? r : 1f), e.y,
                                         e.z * (b.size.x > b.size.z ? 1f : r));
        }

        // primer tramo: seis huellas con su tabica
        for (int k = 1; k <= 6; k++)
        {
            // Each step goes 0.2 down and 0.3 along x. The treads are 0.04 thick, so each riser
            // fills the 0.16 below a tread. Six steps reach -1.2, and the landing at zRe = -1.4
            // takes the seventh drop.
            float zc = -0.200f * k, xc = 8.400f + 0.300f * (k - 1);
            CajaB("Huella", xc - 0.025f, 0.25f, zc - 0.040f, xc + 0.300f, 1.6f, zc, mPorche, 0.008f, 2f, false, raiz);
            CajaB("Tabica", xc + 0.300f - 0.02f, 0.250f, zc - 0.200f,
                            xc + 0.300f, 1.6f, zc - 0.040f, nariz, 0.002f, 2f, false, raiz);
        }
        CajaB("Tabica", 8.400f - 0.02f, 0.250f, -0.200f,
                        8.400f, 1.6f, -0.020f, nariz, 0.002f, 2f, false, raiz);
        const float zRe = -1.4f;
        CajaB("Rellano", 10.175f, 0.25f, zRe - 0.05f, 11.750f, 1.6f, zRe,
            mPorche, 0.008f, 2f, false, raiz);
        // segundo tramo, tras el rellano
        for (int k = 1; k <= 5; k++)
        {
            // The second flight turns onto y and starts at the landing's far edge, 1.6. Five steps
            // reach zRe - 1.0 = -2.4, and the closing riser at 372 covers the last 0.2 down to
            // -2.6.
            float zc = zRe - 0.200f * k, yc = 1.600f + 0.300f * (k - 1);
            CajaB("Huella", 10.200f, yc - 0.025f, zc - 0.040f, 11.750f, yc + 0.300f, zc, mPorche, 0.008f, 2f, false, raiz);
            CajaB("Tabica", 10.200f, yc - 0.02f, zc, 11.750f, yc,
                            zc + 0.200f - 0.040f, nariz, 0.002f, 2f, false, raiz);
        }
        CajaB("Tabica", 10.200f, 3.080f, -2.600f, 11.750f, 3.100f, -2.440f, nariz, 0.002f, 2f, false, raiz);
        // cierres de la caja de la escalera, con colisión
        CajaB("Cierre_escalera", 8.400f, 1.600f, -2.6f, 10.180f, 1.650f, -0.020f, nariz, 0.004f, 2f, true, raiz);
        CajaB("Cierre_escalera", 10.150f, 1.600f, -2.6f, 10.200f, 3.100f, -0.020f, nariz, 0.004f, 2f, true, raiz);
        CajaB("Cierre_escalera", 8.3500f, 0.250f, -2.600f, 8.400f, 1.650f, -0.200f, nariz, 0.004f, 2f, true, raiz);
        // rampa de colisión del primer tramo, hasta el rellano
        Rampa(B(8.4f, 0.925f, 0f), B(10.500f, 0.925f, zRe), 1.35f);
        // rampa de colisión del segundo tramo, desde el rellano
        Rampa(B(10.975f, 1.60f, zRe), B(10.975f, 3.400f, -2.600f), 1.55f);
        // colisión del rellano
        GameObject coR = new GameObject("Rellano_col"); coR.transform.SetParent(raiz);
        // Lowered by half its 0.12 thickness so its top sits at zRe. The 1.55 × 1.35 size covers x
        // 10.2–11.75 and y 0.25–1.6, the same area as the landing.
        coR.transform.position = B(10.975f, 0.925f, zRe - 0.06f); coR.transform.rotation = cabT.rotation;
        coR.AddComponent<BoxCollider>().size = new Vector3(1.55f, 0.12f, 1.35f);
        Baranda(8.44f, 1.64f, 10.240f, 1.64f);
        Baranda(10.240f, 1.64f, 10.240f, 3.16f);
        Baranda(10.240f, 3.16f, 11.500f, 3.16f);
        /* pasamanos de pared a lo largo del primer tramo, con tres soportes */
        Vector3 p1 = B(8.5f, 0.31f, 0.88f);
        // The rail drops 1.2 over 1.8 m, parallel to the first flight, and keeps the same 0.88
        // offset at both ends.
        Vector3 p2 = B(10.3f, 0.31f, zRe + 0.20f + 0.88f);
        Vector3 pv = p2 - p1;
        Pieza(raiz, "Pasamanos_pared", (p1 + p2) * 0.5f, new Vector3(0.045f, 0.045f, pv.magnitude), marcoOscuro, 0.014f,
              Quaternion.LookRotation(pv.normalized, Vector3.up));
        // Supports are placed at 10%, 50% and 90% along the rail.
        for (int i = 0; i < 3; i++)
            Pieza(raiz, "Soporte_pasamanos", p1 + pv * (0.1f + 0.4f * i) + cabT.TransformDirection(new Vector3(0, 0, 0.03f)) + Vector3.down * 0.03f,
                  new Vector3(0.02f, 0.06f, 0.07f), MatColor("Bisagra", new Color(0.09f, 0.08f, 0.07f), 0.45f, 0.8f), 0.004f, cabT.rotation);
        Debug.Log("[Detalle] escalera nueva del sótano montada");
    }
}
