/*
 * Builds a lit, animated night view of the porch for the menu backdrop, and puts the dog kennel
 * and other extras into the level. FondoMenu(true) sets night, rain, fog, ambient light, a porch
 * lamp and a separate camera aimed at the porch, and it hides plants in the way. FondoMenu(false)
 * undoes those changes and gives control back to the player camera. While menuVivo is set,
 * FondoMenuMover animates the lamp, the camera and nearby pines as a function of t. MontarExtras
 * runs each builder separately, then switches off four named interactions, and HacerCaseta builds
 * the kennel beside the house on the side away from the key.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class Guion : MonoBehaviour
{
    // --------- FONDO DEL MENU ---------

    public bool FondoMenu(bool on)
    {
        // Returns the new value of menuVivo: true only once the backdrop is fully set up, and
        // false when there is no player or porch, and on every "off" call.
        var jugador = Jugador.I;
        if (!jugador || !puntoPorche)
            return false;
        var cc = jugador.GetComponent<CharacterController>();

        if (on)
        {
            var casa = CasaB();
            // hacia is the outward direction from the house centre to the porch, as returned by
            // Eje. cruza is perpendicular to both it and world up, so it runs along the front of
            // the house.
            var hacia = Eje(puntoPorche.position - casa.center);
            var cruza = Vector3.Cross(Vector3.up, hacia);
            Noche();
            // lluvia floja
            if (Lluvia.I)
                Lluvia.I.Poner(0.2f);
            Luces(true);
            Parpadeo.Inestable = 0.55f;
            RenderSettings.fogDensity = 0.03f;
            RenderSettings.fogColor = new Color(0.035f, 0.045f, 0.065f);
            if (luna)
                luna.intensity = 2.4f;
            ambienteFuera = new Color(0.22f, 0.26f, 0.36f);
            // color ambiente liso y la sonda ambiental con el mismo color
            RenderSettings.ambientLight = ambienteFuera;
            // A spherical-harmonics probe holding only this ambient term lights probe-lit objects
            // with the same flat colour as ambientLight, so the two sources agree.
            factorAmb = 1f;
            {
                var probe = new UnityEngine.Rendering.SphericalHarmonicsL2();
                probe.AddAmbientLight(ambienteFuera);
                RenderSettings.ambientProbe = probe;
            }

            // la luz del porche
            if (!luzMenu)
            {
                // The lamp is created once and reused; later calls only move it and switch it back
                // on, and the "off" path only disables it.
                luzMenu = new GameObject("Luz_menu").AddComponent<Light>();
                luzMenu.type = LightType.Point;
                luzMenu.color = new Color(1f, 0.62f, 0.32f);
                luzMenu.range = 16f;
                luzMenu.shadows = LightShadows.Soft;
            }
            // Two metres above the porch point and 0.9 m out from the house.
            luzMenu.transform.position = puntoPorche.position + Vector3.up * 2f + hacia * 0.9f;
            luzMenu.intensity = 14f;
            luzMenu.enabled = true;

            // la cámara mira al porche, un poco de lado
            menuOjo = AlSuelo(puntoPorche.position + hacia * 9.5f + cruza * 2.2f) + Vector3.up * 1.3f;
            // The eye sits 9.5 m out and 2.2 m to the side at 1.3 m above ground. The target is
            // shifted 7 m along cruza, so the view crosses the porch at an angle instead of facing
            // it square on.
            menuMira = new Vector3(casa.center.x, puntoPorche.position.y + 2f, casa.center.z) + cruza * 7f;

            // se esconden los pinos y arbustos que tapan la vista
            menuTapan = FindObjectsByType<Transform>(FindObjectsSortMode.None)
                .Where(t => (t.name.StartsWith("Pino") || t.name.StartsWith("Arbusto") || t.name.StartsWith("shrub"))
                    && t.gameObject.activeSelf
                    && Vector3.Cross((menuMira - menuOjo).normalized, t.position - menuOjo).magnitude < 4.5f
                    && Vector3.Dot((menuMira - menuOjo).normalized, t.position - menuOjo) > -3f
                    && Vector3.Dot((menuMira - menuOjo).normalized, t.position - menuOjo) < 10f)
                .Select(t => t.gameObject).ToArray();
            // The filter keeps pines and shrubs less than 4.5 m from the line of sight (a cross
            // product with the unit direction gives the perpendicular distance), from 3 m behind
            // the eye to 10 m ahead. The array is kept so the same objects can be reactivated
            // later.
            foreach (var p in menuTapan) p.SetActive(false);

            // una cámara propia con los ajustes de la del jugador
            var camJ = jugador.camara.GetComponent<Camera>();
            // The menu camera copies the player camera's settings and its URP post-processing,
            // antialiasing and volume mask, uses renderer 0, and is tagged MainCamera. Its depth
            // is set 5 above the player camera so it draws later.
            if (!camMenu)
            {
                camMenu = new GameObject("Camara_menu").AddComponent<Camera>();
                camMenu.CopyFrom(camJ);
                camMenu.gameObject.tag = "MainCamera";
                camMenu.depth = camJ.depth + 5f;
                camMenu.fieldOfView = 58f;
                var addJ = camJ.GetUniversalAdditionalCameraData();
                var addC = camMenu.GetUniversalAdditionalCameraData();
                addC.renderPostProcessing = addJ.renderPostProcessing;
                addC.antialiasing = addJ.antialiasing;
                addC.SetRenderer(0);
                addC.volumeLayerMask = addJ.volumeLayerMask;
                addC.renderShadows = true;
            }
            camMenu.transform.SetPositionAndRotation(menuOjo, Quaternion.LookRotation(menuMira - menuOjo));
            camMenu.enabled = true;
            // The player camera is turned off and remembered in menuCamJ so the "off" path can
            // turn it back on.
            camJ.enabled = false;
            menuCamJ = camJ;
            // Clears the black fade so the backdrop is visible; the "off" path sets it back to
            // opaque.
            if (Fundido.I)
                Fundido.I.negro.alpha = 0f;

            // el VHS más granulado y más claro
            if (vhs)
            {
                // Grain and exposure are raised for the menu; the "off" path sets them to 0.018
                // and 1.25.
                vhs.SetFloat("_Grano", 0.035f);
                vhs.SetFloat("_Exposicion", 2.1f);
            }

            // los pinos cercanos, para mecerlos
            menuPinos = FindObjectsByType<Transform>(FindObjectsSortMode.None)
                .Where(t => t.name.StartsWith("Pino") && t.GetComponentInChildren<Renderer>() && (t.position - menuOjo).magnitude < 45f)
                .Take(60).ToArray();
            // Keeps up to 60 pines with a renderer within 45 m of the eye, with their rotations in
            // a parallel array with the same index. Swaying multiplies this base rotation each
            // frame, so the motion never builds up and can be undone exactly.
            menuPinosRot = menuPinos.Select(t => t.localRotation).ToArray();

            var punto = FindAnyObjectByType<Interaccion>();
            // Hides the interaction dot behind the menu; the "off" path shows it again.
            if (punto && punto.punto) punto.punto.canvasRenderer.SetAlpha(0f);
            return menuVivo = true;
        }
        // Turning off when the menu is not live returns false without changing the scene, so a
        // second "off" call does nothing.
        if (!menuVivo)
            return false;
        menuVivo = false;
        // Pines go back to their stored base rotations before the menu state is dropped.
        if (menuPinos != null)
            for (var i = 0; i < menuPinos.Length; i++)
                if (menuPinos[i]) menuPinos[i].localRotation = menuPinosRot[i];
        if (Fundido.I)
            Fundido.I.negro.alpha = 1f;
        Luces(false);
        Parpadeo.Inestable = 0f;
        if (Lluvia.I)
            Lluvia.I.Poner(0f);
        Ambiente(null, 0.5f);
        if (luzMenu)
            luzMenu.enabled = false;
        if (vhs)
        {
            vhs.SetFloat("_Grano", 0.018f);
            vhs.SetFloat("_Exposicion", 1.25f);
        }
        if (menuTapan != null)
            foreach (var p in menuTapan)
                if (p) p.SetActive(true);
        var punto2 = FindAnyObjectByType<Interaccion>();
        if (punto2 && punto2.punto) punto2.punto.canvasRenderer.SetAlpha(1f);
        if (menuCamJ)
            menuCamJ.enabled = true;
        // The menu camera is destroyed rather than disabled, so the next FondoMenu(true) finds
        // camMenu null and builds a new one.
        if (camMenu)
            Destroy(camMenu.gameObject);
        return false;
    }

    public void FondoMenuMover(float t)
    {
        // Everything here is computed from t plus the values stored by FondoMenu, so any t can be
        // given. Nothing changes unless the menu is live.
        if (!menuVivo || !Jugador.I)
            return;
        // The lamp level is 14 times a slow Perlin factor between 0.82 and 1. It drops to 35%
        // whenever a slower Perlin sample is above 0.82. For example, a sample of 0.5 gives 14 ×
        // 0.91 = 12.74, or about 4.46 during a dip.
        var jugador = Jugador.I;
        // la luz del porche va y viene y a veces parpadea
        if (luzMenu)
            luzMenu.intensity = 14f * (0.82f + 0.18f * Mathf.PerlinNoise(t * 2.2f, 0.3f))
                * (Mathf.PerlinNoise(t * 0.6f, 7f) > 0.82f ? 0.35f : 1f);
        // la cámara nunca está quieta del todo: vibra un poco y gira suave a un lado y a otro
        var cabeceo = new Vector3(
            Mathf.Sin(t * 0.21f) * 0.35f,
            Mathf.Sin(t * 0.33f + 1f) * 0.06f,
            Mathf.Cos(t * 0.17f) * 0.25f
        );
        // The camera drifts up to 0.35, 0.06 and 0.25 m around menuOjo and its target wanders 0.5
        // m by 0.2 m, with a roll of up to 0.6°. Each pine then gets pitch and roll sines phased
        // by its index i, so no two pines move together.
        if (camMenu)
        {
            camMenu.transform.position = menuOjo + cabeceo;
            camMenu.transform.rotation = Quaternion.LookRotation(
                    menuMira + new Vector3(Mathf.Sin(t * 0.13f) * 0.5f, Mathf.Sin(t * 0.19f) * 0.2f, 0f)
                    - camMenu.transform.position
                )
                * Quaternion.Euler(0f, 0f, Mathf.Sin(t * 0.27f) * 0.6f);
        }
        // los pinos se mecen cada uno a su ritmo
        if (menuPinos != null)
            for (var i = 0; i < menuPinos.Length; i++)
                if (menuPinos[i])
                    menuPinos[i].localRotation = menuPinosRot[i]
                        * Quaternion.Euler(
                            Mathf.Sin(t * 0.9f + i * 1.7f) * 0.9f + Mathf.Sin(t * 2.3f + i) * 0.25f,
                            0f,
                            Mathf.Sin(t * 0.7f + i * 0.9f) * 0.8f);
    }

    // --------- EXTRAS ---------

    void MontarExtras()
    {
        // Every extra depends on the porch position and the player, so nothing is built without
        // them.
        if (!puntoPorche || !Jugador.I)
            return;
        // Each builder has its own try/catch, so an exception is logged as a warning and the
        // remaining builders still run. After that, four interactions are switched off by name and
        // the night ambience coroutine starts.
        try { HacerCaseta(); } catch (Exception e) { Debug.LogWarning("[Extras] caseta de Duke: " + e); }
        try { HacerDucha(); } catch (Exception e) { Debug.LogWarning("[Extras] ducha: " + e); }
        try { HacerRollo(); } catch (Exception e) { Debug.LogWarning("[Extras] cinta aislante: " + e); }
        // al último, que recorre lo que ya está puesto
        try { MejorarPrimitivas(); } catch (Exception e) { Debug.LogWarning("[Extras] primitivas: " + e); }

        // arrancan desactivadas
        foreach (var n in new[] { "pienso", "cuenco", "ducha", "cinta_aislante" })
            Activar(n, false);

        StartCoroutine(AmbienteNoche());
    }

    /// <summary>
    /// La caseta de Duke, junto a la casa en el lado contrario a la llave,
    /// con el cuenco, el saco de pienso y sus dos zonas.
    /// </summary>
    void HacerCaseta()
    {
        // fueraCasa is kept in a field as the outward direction from the house, and cruza runs
        // along the house front.
        var box = CasaB();
        fueraCasa = Eje(puntoPorche.position - box.center);
        var cruza = Vector3.Cross(Vector3.up, fueraCasa);
        // s is the side of the porch the key lies on, along cruza, or 1 when there is no key. The
        // kennel goes to the other side. For example, a key on the +cruza side gives s = 1 and
        // ladoCaseta = -cruza.
        var s = llaveObjeto ? Mathf.Sign(Vector3.Dot(llaveObjeto.transform.position - puntoPorche.position, cruza)) : 1f;
        if (s == 0f)
            s = 1f;
        ladoCaseta = cruza * -s;

        // Half-extents of the house box along each horizontal axis. For an axis-aligned cruza of
        // (1,0,0) and extents (5,3,4), medioAncho is 5.
        var medioAncho = Mathf.Abs(Vector3.Dot(box.extents, new Vector3(Mathf.Abs(cruza.x), 0, Mathf.Abs(cruza.z))));
        var medioFondo = Mathf.Abs(Vector3.Dot(box.extents, new Vector3(Mathf.Abs(fueraCasa.x), 0, Mathf.Abs(fueraCasa.z))));
        // The spot is 3.4 m beyond the house front and 0.6 m in from its side edge. With
        // medioFondo 4 and medioAncho 5, that is 7.4 m out and 4.4 m sideways from the centre.
        var donde = AlSuelo(box.center + fueraCasa * (medioFondo + 3.4f) + ladoCaseta * (medioAncho - 0.6f));
        Despejar(donde, 2.6f);

        var caseta = new GameObject("Caseta_Duke").transform;
        // The opening faces mostly outward, turned a quarter of the way toward the middle of the
        // house. The transform is kept in the caseta field.
        caseta.SetPositionAndRotation(donde, Quaternion.LookRotation(Vector3.Slerp(fueraCasa, -ladoCaseta, 0.25f), Vector3.up));
        this.caseta = caseta;

        // madera gastada
        var sueloC = MatDe("Tablas_viejas", new Color(0.32f, 0.24f, 0.17f), 0.15f);
        var tejadoC = MatDe("Tablillas_tejado", new Color(0.2f, 0.17f, 0.14f), 0.15f);
        var dentroC = MatColor("Caseta_dentro", new Color(0.02f, 0.018f, 0.015f), 0.05f);

        // The kennel is built in local space with the open front at +Z. Each wall has five board
        // courses at a 0.15 m pitch, centred from 0.145 to 0.745 m. Alternate side boards are 2 cm
        // longer to give a staggered edge.
        Tabla(caseta, "Suelo", new Vector3(0f, 0.04f, 0f), new Vector3(1.02f, 0.05f, 1.25f), sueloC);
        for (var i = 0; i < 5; i++)
        {
            var altura = 0.07f + 0.15f * i + 0.075f;
            foreach (var lado in new[] { -1f, 1f })
                Tabla(caseta, "Lado", new Vector3(lado * 0.495f, altura, 0f),
                    new Vector3(0.03f, 0.145f, 1.25f + (i % 2 == 0 ? 0.02f : 0f)), sueloC);
            Tabla(caseta, "Fondo", new Vector3(0f, altura, -0.61f), new Vector3(1.02f, 0.145f, 0.03f), sueloC);
        }
        // garita abierta por delante
        foreach (var lado in new[] { -1f, 1f })
            Tabla(caseta, "Jamba", new Vector3(lado * 0.4f, 0.445f, 0.61f), new Vector3(0.22f, 0.75f, 0.03f), sueloC);
        Tabla(caseta, "Dintel", new Vector3(0f, 0.76f, 0.61f), new Vector3(0.62f, 0.12f, 0.03f), sueloC);
        foreach (var f in new[] { 0.61f, -0.61f })
            for (var i = 0; i < 3; i++)
            {
                // Each gable is three boards that narrow upward, 0.8, 0.48 and 0.16 m wide, at
                // 0.865, 0.955 and 1.045 m, placed at both the front and the back.
                var an = 0.96f * (1f - (i + 0.5f) / 3f);
                Tabla(caseta, "Pico", new Vector3(0f, 0.865f + 0.09f * i, f), new Vector3(an, 0.09f, 0.03f), sueloC);
            }

        // tejado a dos aguas
        var lados = Mathf.Atan2(0.29f, 0.51f) * Mathf.Rad2Deg;
        // The roof pitch is atan2(0.29, 0.51), about 29.6°. Each panel is the slope length, about
        // 0.587 m, plus a 0.12 m overhang, and the two sides tilt opposite ways.
        var largo = Mathf.Sqrt(0.51f * 0.51f + 0.29f * 0.29f) + 0.12f;
        foreach (var lado in new[] { -1f, 1f })
            Tabla(caseta, "Tejado", new Vector3(lado * 0.51f * 0.5f, 0.98f, 0f),
                new Vector3(largo, 0.03f, 1.47f), tejadoC, new Vector3(0f, 0f, -lado * lados));

        // forro oscuro por dentro de la caseta
        var altoI = 0.75f;
        // A 6 mm dark lining covers the inside walls, back, floor, ceiling and the wall pieces on
        // either side of the opening, 0.75 m tall and centred at 0.445 m.
        var grosor = 0.006f;
        var yi = 0.07f + altoI / 2f;
        var medio = 0.96f / 2f;
        foreach (var lado in new[] { -1f, 1f })
            Tabla(caseta, "Forro", new Vector3(lado * (medio - grosor), yi, 0f), new Vector3(grosor, altoI, 1.19f), dentroC);
        Tabla(caseta, "Forro", new Vector3(0f, yi, -0.595f + grosor), new Vector3(0.96f, altoI, grosor), dentroC);
        Tabla(caseta, "Forro", new Vector3(0f, 0.068f, 0f), new Vector3(0.96f, grosor, 1.19f), dentroC);
        Tabla(caseta, "Forro", new Vector3(0f, 0.84f, 0f), new Vector3(0.96f, grosor, 1.19f), dentroC);
        foreach (var lado in new[] { -1f, 1f })
            Tabla(caseta, "Forro", new Vector3(lado * 0.4f, yi, 0.595f - grosor), new Vector3(0.22f, altoI, grosor), dentroC);

        // el letrero, con su nombre y todo, que se ve desde delante
        var letrero = Tabla(caseta, "Letrero", new Vector3(0f, 0.94f, 0.637f), new Vector3(0.34f, 0.1f, 0.012f),
            MatColor("Letrero_Duke", new Color(0.5f, 0.42f, 0.3f), 0.15f));
        // The sign text is only added if FuenteMano returns a font. It sits 8 mm in front of the
        // board and is turned 180° so it reads from the +Z front.
        var fuenteM = FuenteMano();
        if (fuenteM)
        {
            var n = new GameObject("Letrero_texto").AddComponent<TextMeshPro>();
            n.transform.SetParent(caseta, false);
            n.transform.localPosition = letrero.transform.localPosition + new Vector3(0f, 0f, 0.008f);
            n.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            n.font = fuenteM;
            n.text = "DUKE";
            n.fontSize = 0.62f;
            n.alignment = TextAlignmentOptions.Center;
            n.color = new Color(0.08f, 0.06f, 0.05f);
            n.rectTransform.sizeDelta = new Vector2(0.34f, 0.1f);
        }

        // Duke en persona
        var modDuke = Resources.Load<GameObject>("Extras/duke");
        // If the dog model cannot be loaded, only a warning is logged and the rest of the kennel
        // is still built.
        if (modDuke)
        {
            var duke = UnityEngine.Object.Instantiate(modDuke, caseta);
            duke.name = "Duke";
            duke.transform.localPosition = new Vector3(0.02f, 0.068f, 0.945f); // en la boca de la caseta, mirándote
            duke.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            duke.transform.localScale = Vector3.one;
            // Every renderer of the model gets one shared fur material. Skinned renderers keep
            // updating off screen so animated bounds are not culled.
            var pelo = MatColor("Duke_pelo", new Color(0.56f, 0.54f, 0.52f), 0.08f);
            var colorD = Resources.Load<Texture2D>("Extras/duke_color");
            if (colorD) { pelo.SetTexture("_BaseMap", colorD); pelo.mainTexture = colorD; }
            foreach (var r in duke.GetComponentsInChildren<Renderer>(true))
            {
                r.sharedMaterial = pelo;
                if (r is SkinnedMeshRenderer sk) sk.updateWhenOffscreen = true;
            }
            // fuera los colliders que traía el modelo
            foreach (var c in duke.GetComponentsInChildren<Collider>(true))
                Destroy(c);
            // The model's own colliders are removed and replaced by a single box in front of the
            // opening. DukeVivo is given the kennel transform.
            dukeVivo = duke.AddComponent<DukeVivo>();
            dukeVivo.Preparar(caseta);
            // una caja de colisión para el perro
            var buche = new GameObject("Duke_colision");
            buche.transform.SetParent(caseta, false);
            buche.transform.localPosition = new Vector3(0f, 0.30f, 0.745f);
            buche.AddComponent<BoxCollider>().size = new Vector3(0.62f, 0.6f, 0.34f);
        }
        else Debug.LogWarning("[Extras] falta Resources/Extras/duke (el perro no se ve)");

        // una caja de colisión que cubre la caseta entera
        var cabina = caseta.gameObject.AddComponent<BoxCollider>();
        // One box collider covers the whole kennel, slightly larger than the boards.
        cabina.center = new Vector3(0f, 0.55f, 0f);
        cabina.size = new Vector3(1.12f, 1.1f, 1.35f);

        // el cuenco, esmaltado; el saco, con su etiqueta
        var esmalte = MatColor("Cuenco_esmalte", new Color(0.5f, 0.56f, 0.62f), 0.45f, 0.1f);
        // With _Cull at 0, back faces are drawn too, so both sides of the thin lathe-made bowl
        // wall show.
        esmalte.SetFloat("_Cull", 0f);
        var cuenco = PiezaTorno(caseta, "Cuenco_Duke", new Vector3(0.6f, 0.005f, 1.045f),
            new[]
            {
                new Vector2(0f, 0f),
                new Vector2(0.105f, 0f), new Vector2(0.140f, 0.065f),
                new Vector2(0.148f, 0.070f), new Vector2(0.136f, 0.070f),
                new Vector2(0.125f, 0.062f), new Vector2(0.095f, 0.012f),
                new Vector2(0f, 0.012f),
            }, esmalte, true);
        PiezaTorno(cuenco.transform, "Cuenco_borde", Vector3.zero,
            new[] { new Vector2(0.139f, 0.0655f), new Vector2(0.1495f, 0.0715f), new Vector2(0.135f, 0.0715f) },
            MatColor("Cuenco_borde", new Color(0.05f, 0.06f, 0.09f), 0.4f), true)
            .GetComponent<Renderer>().sharedMaterial.SetFloat("_Cull", 0f);
        // After building, the bowl is snapped to the ground and lifted 4 mm.
        cuenco.transform.position = AlSuelo(cuenco.transform.position) + Vector3.up * 0.004f;

        // The food mound stays hidden until it is shown from elsewhere. The zone is given the key
        // "cuenco" with Spanish and English prompts, and is reparented while keeping its world
        // position.
        cuencoLleno = PiezaTorno(cuenco.transform, "Pienso", Vector3.zero,
            new[] { new Vector2(0.112f, 0.03f), new Vector2(0.09f, 0.044f), new Vector2(0.05f, 0.052f), new Vector2(0f, 0.054f) },
            MatColor("Pienso", new Color(0.33f, 0.2f, 0.1f), 0.05f), false);
        cuencoLleno.SetActive(false);
        ZonaViva("Cuenco_zona", cuenco.transform.position + Vector3.up * 0.15f,
                 new Vector3(0.7f, 0.6f, 0.7f), null, "cuenco",
                 "Llenar el cuenco", "Fill the bowl").transform.SetParent(caseta, true);

        var papel = MatColor("Saco_papel", new Color(0.62f, 0.5f, 0.33f), 0.1f);
        sacoGO = new GameObject("Saco_pienso");
        sacoGO.transform.SetParent(caseta, false);
        // The bag stands 0.71 m to the kennel's local left, 0.26 m beyond the 0.45 offset, and is
        // then snapped to the ground.
        sacoGO.transform.localPosition = new Vector3(-0.45f - 0.26f, 0f, 0.25f);
        sacoGO.transform.localRotation = Quaternion.Euler(0f, 20f, 0f);
        sacoGO.transform.position = AlSuelo(sacoGO.transform.position);

        var saco = Tabla(sacoGO.transform, "Saco", new Vector3(0f, 0.27f, 0f), new Vector3(0.36f, 0.52f, 0.15f), papel, new Vector3(-9f, 0f, 0f));
        // Passing null clears the renderer's property block, so the shared paper material is drawn
        // unchanged.
        saco.GetComponent<Renderer>().SetPropertyBlock(null);
        Tabla(sacoGO.transform, "Saco_boca", new Vector3(0f, 0.545f, -0.04f), new Vector3(0.37f, 0.05f, 0.05f), papel, new Vector3(-9f, 0f, 0f))
            .GetComponent<Renderer>().SetPropertyBlock(null);

        // la etiqueta del pienso, por delante y por detrás
        var etiqueta = Resources.Load<Texture2D>("Extras/pienso_etiqueta");
        // A Quad's visible face points along -Z, so the front label at +0.51 is turned 180°. The
        // back copy at -0.51 keeps the identity rotation. The label's collider is removed.
        if (etiqueta)
        {
            var carteles = GameObject.CreatePrimitive(PrimitiveType.Quad);
            carteles.name = "Saco_etiqueta";
            Destroy(carteles.GetComponent<Collider>());
            carteles.transform.SetParent(saco.transform, false);
            carteles.transform.localPosition = new Vector3(0f, 0f, 0.51f); // por la cara de delante, y por detrás aparte
            carteles.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            carteles.transform.localScale = new Vector3(0.96f, 0.94f, 1f);
            var matE = MatColor("Saco_etiqueta", Color.white, 0.12f);
            matE.SetTexture("_BaseMap", etiqueta);
            matE.mainTexture = etiqueta;
            carteles.GetComponent<Renderer>().sharedMaterial = matE;
            var detras = UnityEngine.Object.Instantiate(carteles, saco.transform);
            detras.name = "Saco_etiqueta_2";
            detras.transform.localPosition = new Vector3(0f, 0f, -0.51f);
            detras.transform.localRotation = Quaternion.identity;
        }

        // This zone uses the key "pienso", which MontarExtras switches off straight after
        // building.
        ZonaViva("Saco_zona", sacoGO.transform.position + Vector3.up * 0.3f,
                 new Vector3(0.7f, 0.8f, 0.6f), null, "pienso",
                 "Coger el pienso", "Take the dog food").transform.SetParent(caseta, true);

        Debug.Log("[Extras] caseta de Duke en " + donde);
    }
}
