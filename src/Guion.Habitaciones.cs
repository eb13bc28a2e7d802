/*
 * Fills the rooms of a house scene with props. Each room method builds a list of wall spots for
 * one rectangle with JuntoPared and then places pieces one by one with PonerJunto, PonerCasa or
 * EncimaCasa, each given a preferred point made with BC. Order matters: pieces placed on top of or
 * beside another piece take the object returned by an earlier call, and fall back to a fixed point
 * when that call returned nothing. Shared state is raizCasa as parent, the casaOcupado list of
 * occupied boxes and the casaSi counter. The attic hides tinted copies before placing
 * sheet-covered furniture and shows them again if no sheet fits.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Guion : MonoBehaviour {
    // ---------------------- casa -----------------------
    // Salón: los libros que quedan encima de la estantería se quitan, y junto a
    // las paredes van perchero, botas, cajas, periódicos y cesta.
    void CasaSalon() {
        // With no shelf found, every active Libros_arriba is hidden. With a shelf, only those
        // whose box centre lies inside the shelf's x and z extents plus EXTRA_SUSTO are hidden;
        // height is not compared.
        Transform estanteria = Buscar("Estanteria");
        // ToArray takes a snapshot before anything is deactivated, and FindObjectsInactive.Exclude
        // skips pieces that are already hidden.
        foreach (Transform libros in FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(u => u.name == "Libros_arriba").ToArray()) {
            if (!estanteria) {
                libros.gameObject.SetActive(false);
            } else {
                Bounds be = Caja(estanteria.gameObject);
                Bounds bl = Caja(libros.gameObject);
                if (Mathf.Abs(bl.center.x - be.center.x) < be.extents.x + EXTRA_SUSTO && Mathf.Abs(bl.center.z - be.center.z) < be.extents.z + EXTRA_SUSTO) {
                    libros.gameObject.SetActive(false);
                    Debug.Log("[Casa] Libros_arriba de la estantería del salón, quitado");
                }
            }
        }
        // The preferred points passed below lie on this rectangle's edges. For example, BC(2.9,
        // 0.25, 0) is on the z = 0.25 side.
        List<SitioPared> sitios = JuntoPared(0.25f, 0.25f, 5.95f, 5.95f, 0f, 0.25f, null, 0.3f);
        Transform perchero = Perchero(sitios, BC(2.9f, 0.25f, 0f), new string[] { "abrigo1" });
        // The boots aim for the coat rack's actual position when the rack was placed. Otherwise
        // they aim for the same point the rack was asked for.
        PonerJunto(sitios, "botas", 0f, 1f, false, perchero ? perchero.position : BC(2.9f, 0.25f, 0f), null, 0.03f, 99f);
        GameObject caja = PonerJunto(sitios, "caja_carton", 0f, 1f, false, BC(1.6f, 0.25f, 0f), null, 0.03f, 99f);
        // A second box is stacked on the first. The books go on that top box, or on the first box
        // when stacking fails.
        GameObject encima = EncimaCasa(caja, "caja_carton", -14f, 0.88f, null, null);
        EncimaCasa(encima ? encima : caja, "libros", 80f, 0.9f, null, null);
        GameObject caja2 = PonerJunto(sitios, "caja_carton", 90f, 1.05f, false, BC(0.4f, 5.6f, 0f), null, 0.03f, 99f);
        // The radio's yaw is 180° plus the box's own yaw, so it is turned relative to the box. If
        // the radio is not placed, a folded blanket is tried on the same box.
        if (!EncimaCasa(caja2, "radio", 180f + (caja2 ? caja2.transform.eulerAngles.y : 0f), 0.5f, null, null))
            EncimaCasa(caja2, "manta_doblada", 20f, 1f, null, null);
        PonerJunto(sitios, "periodicos", 0f, 1f, false, BC(0.3f, 1.4f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "periodicos_bajo", 0f, 1f, false, BC(5.95f, 2.2f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "cesta", 0f, 1f, false, BC(1.2f, 5.95f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "manta_doblada2", 0f, 1f, false, BC(0.25f, 4.6f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "taburete_plegable", 20f, 1f, false, BC(5.95f, 4f, 0f), null, 0.03f, 99f);
    }

    void CasaDormitorio() {
        List<SitioPared> sitios = JuntoPared(0.25f, 6.05f, 5.95f, 8.75f, 0f, 0.25f, null, 0.3f);
        PonerJunto(sitios, "botas", 0f, 1f, false, BC(5.95f, 7.5f, 0f), null, 0.03f, 99f);
        GameObject caja = PonerJunto(sitios, "caja_carton", 0f, 1f, false, BC(5.6f, 8.75f, 0f), null, 0.03f, 99f);
        EncimaCasa(caja, "manta_doblada2", 12f, 1f, null, null);
        // A null preferred point is passed here.
        PonerJunto(sitios, "periodicos_bajo", 0f, 1f, false, null, null, 0.03f, 99f);
        PonerJunto(sitios, "cesta", 0f, 1f, false, BC(0.25f, 7.6f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "banqueta", 0f, 1f, false, BC(2.4f, 8.75f, 0f), null, 0.03f, 99f);
    }

    void CasaCocina() {
        List<SitioPared> sitios = JuntoPared(6.05f, 3.55f, 11.75f, 8.75f, 0f, 0.25f, null, 0.3f);
        PonerJunto(sitios, "escoba", 0f, 1f, false, BC(11.75f, 3.55f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "recogedor", 90f, 1f, false, BC(11.75f, 3.55f, 0f), null, 0.03f, 99f);
        GameObject cubo = PonerJunto(sitios, "cubo_madera", 0f, 1f, false, BC(6.05f, 6.6f, 0f), null, 0.03f, 99f);
        // The rag aims for the bucket's position when the bucket was placed.
        PonerJunto(sitios, "trapo", 0f, 0.8f, false, cubo ? cubo.transform.position : BC(6.05f, 6.6f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "bolsa", 0f, 0.85f, false, BC(6.05f, 3.9f, 0f), null, 0.03f, 99f);
        GameObject caja = PonerJunto(sitios, "caja_carton", 0f, 1f, false, BC(8f, 3.55f, 0f), null, 0.03f, 99f);
        // The yaw follows the box's yaw plus 8°, so the newspapers sit slightly askew on it.
        EncimaCasa(caja, "periodicos_bajo", (caja ? caja.transform.eulerAngles.y : 0f) + 8f, 0.7f, null, null);
        PonerJunto(sitios, "periodicos", 0f, 1f, false, BC(6.05f, 7.8f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "botellas", 0f, 1f, false, BC(11.75f, 8.75f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "ratonera", 90f, 1f, false, null, null, 0.03f, 99f);
        PonerJunto(sitios, "jarra_metal", 0f, 1f, false, BC(6.05f, 8.2f, 0f), null, 0.03f, 99f);
        // Menaje sobre la encimera: el primer hueco libre de la fila
        foreach ((string pieza, float giro) in new[] { ("tetera", 200f), ("taza", 120f), ("jarra", 160f) }) {
            // Each piece tries counter points at z 8.42 and height 0.95 in this order and stops at
            // the first success. The next piece starts again from 10.4, so it gets whichever point
            // is still free.
            foreach (float x in new float[] { 10.4f, 10.65f, 10.9f, 11.15f, 11.4f, 10.2f }) {
                if (PonerCasa(pieza, BC(x, 8.42f, 0.95f), giro, 1f, null, 0.75f, false, null, 0.03f, true))
                    break;
            }
        }
    }

    void CasaPasillo() {
        List<SitioPared> sitios = JuntoPared(6.05f, 0.25f, 8.35f, 3.45f, 0f, 0.25f, null, 0.3f);
        // A second strip is added with a mask in which only the second entry is true, so the two
        // lists are simply concatenated.
        sitios.AddRange(JuntoPared(6.05f, 2.2f, 10.1f, 3.45f, 0f, 0.25f, new bool[] { false, true, false, false }, 0.3f));
        Transform perchero = Perchero(sitios, BC(7f, 0.25f, 0f), new string[] { "abrigo1", "abrigo2" });
        PonerJunto(sitios, "botas", 0f, 1f, false, perchero ? perchero.position : BC(7f, 0.25f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "caja_carton", 0f, 1f, false, BC(9.8f, 3.45f, 0f), null, 0.03f, 99f);
        PonerJunto(sitios, "cesta", 0f, 1f, false, BC(6.05f, 0.4f, 0f), null, 0.03f, 99f);
    }

    void CasaSotano() {
        // The basement uses the same xz range as the rooms above but with a floor level of −2.6.
        List<SitioPared> sitios = JuntoPared(6.05f, 0.25f, 11.75f, 8.75f, -2.6f, 0.25f, null, 0.3f);
        // The workbench goes first so it can choose among all the spots. It removes the spots it
        // uses before the other pieces are placed.
        BancoTrabajo(sitios);
        GameObject estante = PonerJunto(sitios, "estante", 0f, 1f, true, BC(7.95f, 8.75f, -2.6f), null, 0.03f, 99f);
        // The shelf is filled only when it was actually placed.
        if (estante)
            LlenarEstante(estante);
        PonerJunto(sitios, "caja_madera", 90f, 1f, true, BC(11.75f, 7f, -2.6f), null, 0.03f, 99f);
        GameObject cajaLarga = PonerJunto(sitios, "caja_larga", 90f, 1f, true, BC(9.3f, 0.25f, -2.6f), null, 0.03f, 99f);
        EncimaCasa(cajaLarga, "caja_plastico", 15f, 1f, null, null);
        PonerJunto(sitios, "caja_plastico", 0f, 1f, false, BC(6.05f, 6f, -2.6f), null, 0.03f, 99f);
        PonerJunto(sitios, "saco_cemento", 90f, 1f, false, BC(6.05f, 3.3f, -2.6f), null, 0.03f, 99f);
        PonerJunto(sitios, "saco_cemento", 90f, 0.95f, false, null, null, 0.03f, 99f);
        PonerJunto(sitios, "neumatico", 0f, 1f, false, BC(6.05f, 2f, -2.6f), Quaternion.Euler(90f, 0f, 0f), 0.03f, 99f);
        PonerJunto(sitios, "bidon_metal", 0f, 1f, false, BC(9.9f, 8.75f, -2.6f), null, 0.03f, 99f);
        PonerJunto(sitios, "arcon_herramientas", 0f, 1f, true, BC(8.4f, 8.75f, -2.6f), null, 0.03f, 99f);
        PonerJunto(sitios, "ratonera", 30f, 1f, false, null, null, 0.03f, 99f);
        PonerJunto(sitios, "ratonera", -60f, 1f, false, null, null, 0.03f, 99f);
        PonerJunto(sitios, "botellas", 0f, 1f, false, BC(11.75f, 8.75f, -2.6f), null, 0.03f, 99f);
        PonerJunto(sitios, "escoba", 0f, 1f, false, BC(6.05f, 0.25f, -2.6f), null, 0.03f, 99f);
        PonerJunto(sitios, "cubo_madera", 0f, 1f, false, null, null, 0.03f, 99f);
    }

    // Banco de trabajo del sótano: tablero, patas, travesaños, balda y trasera,
    // en el primer sitio de pared (los más cercanos a los dos rincones buenos)
    // donde no estorba y el suelo está a su altura.
    void BancoTrabajo(List<SitioPared> sitios) {
        Material madera = MatDe("Madera_porche", new Color(0.3f, 0.22f, 0.15f), 0.15f);
        Material marco = MatDe("Marco_madera", new Color(0.2f, 0.14f, 0.1f), 0.15f);
        int intentos = 0;
        // Candidates are sorted by squared distance to the nearer of the two corner points.
        // ToArray snapshots the order because sitios is edited with RemoveAll once a spot
        // succeeds.
        foreach (SitioPared sitio in sitios.OrderBy(s => Mathf.Min((s.p - BC(6.05f, 5.95f, -2.6f)).sqrMagnitude, (s.p - BC(11.75f, 7f, -2.6f)).sqrMagnitude)).ToArray()) {
            // At most 90 spots are tried.
            if (++intentos > 90)
                break;
            // The bench faces along the wall normal with its centre 0.34 m out. Its back panel at
            // local z −0.298 therefore ends up about 0.04 m in front of the spot point.
            Quaternion rot = Quaternion.LookRotation(sitio.n, Vector3.up);
            Vector3 pos = sitio.p + sitio.n * 0.34f;
            GameObject banco = new GameObject("Banco_trabajo");
            banco.transform.SetParent(raizCasa, false);
            banco.transform.SetPositionAndRotation(pos, rot);
            Transform t = banco.transform;
            // Three planks at z −0.205, 0 and 0.205, each 0.048 thick and centred at 0.856, put
            // the top surface at 0.88. SobreTablero uses that same height.
            for (int i = 0; i < 3; i++)
                PiezaLocal(t, "Banco_tablon", new Vector3(0f, 0.856f, -0.20500001f + i * 0.205f), new Vector3(1.4f, 0.048f, 0.198f), madera, 0.008f, 1f);
            // The legs sit at ±0.62, ±0.24. At 0.832 tall and centred at 0.416 they run from the
            // floor to exactly the underside of the planks (0.856 − 0.024).
            foreach (int sx in new int[] { -1, 1 })
                foreach (int sz in new int[] { -1, 1 })
                    PiezaLocal(t, "Banco_pata", new Vector3(sx * 0.62f, 0.416f, sz * 0.24000001f), new Vector3(0.075f, 0.832f, 0.075f), marco, 0.01f, 1f);
            foreach (int sx in new int[] { -1, 1 })
                PiezaLocal(t, "Banco_travesano", new Vector3(sx * 0.62f, 0.2f, 0f), new Vector3(0.05f, 0.07f, 0.48000002f), marco, 0.008f, 1f);
            // Four shelf slats sit at z −0.19, −0.065, 0.06 and 0.185, with their top surface at
            // 0.266.
            for (int i = 0; i < 4; i++)
                PiezaLocal(t, "Banco_balda", new Vector3(0f, 0.255f, -0.19f + i * 0.125f), new Vector3(1.24f, 0.022f, 0.115f), madera, 0.005f, 1f);
            PiezaLocal(t, "Banco_faldon", new Vector3(0f, 0.78999996f, 0.27f), new Vector3(1.3f, 0.09f, 0.022f), marco, 0.006f, 1f);
            PiezaLocal(t, "Banco_trasera", new Vector3(0f, 1.21f, -0.298f), new Vector3(1.4f, 0.62f, 0.024f), madera, 0.006f, 1f);

            // A null result means nothing is in the way. Otherwise the result is a reason text
            // that gets logged.
            string motivo = EstorbaCasa(banco, 0.015f, true);
            if (motivo == null) {
                RaycastHit hit;
                // The ray starts 0.3 m above the bench origin and goes 1 m down, across all layers
                // and ignoring triggers. The floor counts only if it is hit within 0.03 m of the
                // origin's height.
                if (!Physics.Raycast(pos + Vector3.up * 0.3f, Vector3.down, out hit, 1f, -1, QueryTriggerInteraction.Ignore) || Mathf.Abs(hit.point.y - pos.y) > 0.03f)
                    motivo = "suelo a otra altura";
            }
            if (motivo != null) {
                // Only the first six rejections are logged unless CasaDetalleLog is set.
                if (intentos <= 6 || CasaDetalleLog)
                    Debug.Log("[Casa] banco de trabajo NO en " + pos.ToString("F2") + ": " + motivo);
                // Destroy is deferred to the end of the frame, so deactivating first removes the
                // rejected bench from the scene right away, before the next attempt is checked.
                banco.SetActive(false);
                Destroy(banco);
                continue;
            }

            // The colliders are added only after the spot is accepted. The body box spans from the
            // floor to the tabletop (0.88 high, centred at 0.44), and a second box matches the
            // back panel.
            BoxCollider cuerpo = banco.AddComponent<BoxCollider>();
            cuerpo.center = new Vector3(0f, 0.44f, 0f);
            cuerpo.size = new Vector3(1.4f, 0.88f, 0.62f);
            BoxCollider trasera = banco.AddComponent<BoxCollider>();
            trasera.center = new Vector3(0f, 1.21f, -0.298f);
            trasera.size = new Vector3(1.4f, 0.62f, 0.024f);
            casaSi++;
            // The transforms are synced so that later physics checks by other pieces see the
            // bench's colliders.
            Physics.SyncTransforms();
            // Spots within 1.1 m of the bench are dropped so later pieces do not aim at it.
            sitios.RemoveAll(s => Vector3.Distance(s.p, pos) < 1.1f);
            Debug.Log("[Casa] banco de trabajo en " + pos.ToString("F2"));

            // Herramientas sobre el tablero (a 0.88 m, en coordenadas del banco)
            Vector3 SobreTablero(float lx, float lz) => t.TransformPoint(new Vector3(lx, 0.88f, lz));
            // Tool yaws are offsets from the bench's yaw, so the layout turns with the bench.
            float giro = rot.eulerAngles.y;
            PonerCasa("tornillo_banco", SobreTablero(0.53999996f, 0.11f), giro + 90f, 1f, null, 0.3f, false, null, 0.03f, false);
            PonerCasa("cepillo", SobreTablero(-0.35f, 0.08f), giro + 15f, 1f, null, 0.3f, false, null, 0.03f, false);
            PonerCasa("serrucho", SobreTablero(0.05f, -0.08f), giro + 80f, 1f, Quaternion.Euler(0f, 0f, 90f), 0.3f, false, null, 0.03f, false);
            PonerCasa("llave_grifa", SobreTablero(0.32f, 0.12f), giro - 20f, 1f, Quaternion.Euler(90f, 0f, 0f), 0.3f, false, null, 0.03f, false);
            PonerCasa("berbiqui", SobreTablero(-0.56f, -0.12f), giro + 60f, 1f, Quaternion.Euler(0f, 0f, 90f), 0.3f, false, null, 0.03f, false);
            // Height 0.266 is the top of the shelf slats (0.255 + 0.011), so this box sits on the
            // lower shelf.
            PonerCasa("caja_plastico", t.TransformPoint(new Vector3(-0.35f, 0.266f, 0.02f)), giro + 90f, 0.9f, null, 0.3f, false, null, 0.03f, false);
            // The bench's box is recorded in casaOcupado, the list of occupied boxes that the
            // attic code also edits.
            casaOcupado.Add(Caja(banco));
            return;
        }
        // This is reached when every candidate was rejected or the 90-attempt cap was hit.
        Debug.Log("[Casa] banco de trabajo: SIN SITIO");
    }

    // Ático: las copias teñidas de sillón y mesilla se quitan y en su lugar van
    // muebles bajo sábanas; luego cajas, maleta y periódicos.
    void CasaAtico() {
        // The attic floor height defaults to 2.88. When Techo_a exists, the top of its box is used
        // instead.
        float ya = 2.88f;
        Transform techo = Buscar("Techo_a");
        if (techo)
            ya = Caja(techo.gameObject).max.y;

        List<GameObject> copias = new List<GameObject>();
        foreach (string nombre in new string[] { "Sillon_copia", "Mesilla_copia" }) {
            foreach (Transform m in FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(u => u.name == nombre)) {
                Bounds b = Caja(m.gameObject);
                // Any occupied box that overlaps the copy is removed from casaOcupado, freeing
                // that space for the sheets.
                casaOcupado.RemoveAll(o => o.Intersects(b));
                m.gameObject.SetActive(false);
                copias.Add(m.gameObject);
            }
        }
        // The transforms are synced so that the hidden copies no longer affect the placement
        // checks that follow.
        Physics.SyncTransforms();

        List<Vector3> sitios = new List<Vector3>();
        // This builds 7 × 13 = 91 candidate points, ordered with middle rows and preferred columns
        // first.
        foreach (float z in new float[] { 4.5f, 4f, 5f, 3.5f, 5.5f, 6f, 3f })
            foreach (float x in new float[] { 3.6f, 2.4f, 4.8f, 1.3f, 6f, 10.6f, 9.4f, 11.2f, 3f, 1.9f, 4.2f, 5.4f, 10f })
                sitios.Add(SitioAtico(x, z));

        int puestos = 0;
        foreach (string sabana in new string[] { "sabana_sillon", "sabana_grupo", "sabana_aparador", "sabana_alta" }) {
            foreach (Vector3 v in sitios.ToArray()) {
                // The yaw changes with each sheet placed: 10°, 77°, 144°, 211° for puestos 0 to 3,
                // since 67·puestos is taken mod 360 before adding 10.
                GameObject go = PonerCasa(sabana, v, puestos * 67 % 360 + 10f, 1f, null, 0.5f, true, null, 0.03f, true);
                if (go) {
                    puestos++;
                    Bounds bg = Caja(go);
                    // Candidates whose horizontal distance to the placed piece's centre is less
                    // than its box half-diagonal are removed. Copying the centre's y makes only x
                    // and z count.
                    sitios.RemoveAll(s => Vector3.Distance(new Vector3(s.x, bg.center.y, s.z), bg.center) < bg.extents.magnitude);
                    break;
                }
            }
        }
        Debug.Log("[Casa] ático: " + puestos + " muebles bajo sábanas (" + copias.Count + " copias teñidas quitadas)");
        // When no sheet fits, the tinted copies are shown again. Their boxes, removed from
        // casaOcupado earlier, are not added back.
        if (puestos == 0)
            foreach (GameObject copia in copias)
                copia.SetActive(true);

        // EnAtico draws on the same sitios list as the sheets, so each success also removes the
        // nearby points for later pieces.
        EnAtico("caja_militar", 1f, true);
        EnAtico("maleta", 1f, false);
        GameObject caja = EnAtico("caja_carton", 1f, false);
        EncimaCasa(caja, "caja_carton", (caja ? caja.transform.eulerAngles.y : 0f) - 10f, 0.85f, null, null);
        EnAtico("periodicos", 1f, false);
        EnAtico("caja_carton", 1.1f, false);

        // This local function uses ya, which is already final by the time the grid is built.
        Vector3 SitioAtico(float sx, float sz) {
            Vector3 v = BC(sx, sz, 0f);
            v.y = ya;
            return v;
        }

        // Returns the first piece placed from the remaining candidates, or null if none fits. All
        // pieces use yaw 0 and a clearance of 0.5.
        GameObject EnAtico(string pieza, float escala, bool fijo) {
            foreach (Vector3 v in sitios.ToArray()) {
                GameObject go = PonerCasa(pieza, v, 0f, escala, null, 0.5f, fijo, null, 0.03f, true);
                if (go) {
                    Bounds bg = Caja(go);
                    sitios.RemoveAll(s => Vector3.Distance(new Vector3(s.x, bg.center.y, s.z), bg.center) < bg.extents.magnitude);
                    return go;
                }
            }
            return null;
        }
    }
}
