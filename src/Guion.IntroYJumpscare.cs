/*
 * Builds three full-screen sequences as coroutines, each creating its own UI or scene objects,
 * animating them and destroying them at the end. GraciasBeta shows a black overlay with thank-you
 * lines and counts of endings and achievements. It waits for a key, a click, test mode or a
 * 60-second limit. IntroBrateVo runs a logo animation at most once per introHecha, cutting one
 * texture into a cube part and a name part, and fades out early on input. Jumpscare places the
 * imitador in front of the player camera and runs one of three lead-ins before a scream phase that
 * narrows the field of view. It ends on a black screen with the camera's view values restored.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// El guion de la partida: la intro de marca, la pantalla de la beta y los sustos.

public partial class Guion : MonoBehaviour
{
    // Pantalla de agradecimiento de la beta, con los finales y los logros encontrados.
    private IEnumerator GraciasBeta()
    {
        // The language is read once here, so every line of this screen uses the language it opened
        // with.
        bool en = Idioma.Ingles;
        GameObject go = new GameObject("Gracias_beta", typeof(Canvas), typeof(CanvasScaler));
        Canvas c = go.GetComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sorting order 950 draws this overlay above canvases with a lower order; the intro canvas
        // uses the same value.
        c.sortingOrder = 950;
        CanvasScaler cs = go.GetComponent<CanvasScaler>();
        cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        cs.referenceResolution = new Vector2(1920f, 1080f);
        // Scaling against a 1920x1080 reference, weighting width and height equally, keeps the
        // fixed y positions given to Linea (from 150 down to -260) in the same layout at other
        // resolutions.
        cs.matchWidthOrHeight = 0.5f;

        GameObject neg = new GameObject("f", typeof(RectTransform), typeof(Image));
        neg.transform.SetParent(go.transform, false);
        Image ni = neg.GetComponent<Image>();
        ni.color = Color.black;
        RectTransform nr = ni.rectTransform;
        // Anchors at 0 and 1 with zero offsets stretch the black image over the whole canvas,
        // hiding the scene behind the text.
        nr.anchorMin = Vector2.zero; nr.anchorMax = Vector2.one; nr.offsetMin = nr.offsetMax = Vector2.zero;

        TMP_FontAsset vt = null;
        // Every loaded TMP_Text, inactive ones included, is searched for a font whose name
        // contains "vt323", and the first match is reused; with no match vt stays null and Linea
        // keeps the default font.
        foreach (TMP_Text tt in Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (tt.font && tt.font.name.ToLower().Contains("vt323")) { vt = tt.font; break; }

        // Each line is placed by its y offset from the screen centre, so the title at 150 sits on
        // top and the prompt at -260 at the bottom.
        Linea(en ? "THANK YOU FOR PLAYING THE BETA" : "GRACIAS POR PROBAR LA BETA", 72, 150f, 1f);
        Linea(en ? "The Inheritance is still being made. Your playthrough helps." : "The Inheritance todavía se está haciendo. Tu partida ayuda.", 34, 70f, 0.7f);
        // Endings are counted out of a fixed 4, while achievements use Logros.Lista.Length as the
        // total; e.g. 2 endings and 5 of 12 achievements read "ENDINGS FOUND  2/4
        // ACHIEVEMENTS  5/12".
        Linea((en ? "ENDINGS FOUND  " : "FINALES ENCONTRADOS  ") + FinalesVistos + "/4        " + (en ? "ACHIEVEMENTS  " : "LOGROS  ") + Logros.Conseguidos + "/" + Logros.Lista.Length, 40, -20f, 0.95f);
        // With FinalesVistos at 4 or more the line congratulates; otherwise it states how many
        // remain, e.g. 1 found gives "There are 3 endings left".
        string resto = FinalesVistos >= 4 ? (en ? "You found every ending." : "Has encontrado todos los finales.")
            : (en ? "There are " + (4 - FinalesVistos) + " endings left. Rewind the tape in CHAPTERS." : "Te quedan " + (4 - FinalesVistos) + " finales. Rebobina la cinta en CAPÍTULOS.");
        Linea(resto, 32, -90f, EXTRA_SUSTO);
        // Only the prompt is kept in a variable, because the wait loop pulses its alpha.
        TMP_Text tip = Linea(en ? "press any key" : "pulsa cualquier tecla", 28, -260f, 0.45f);

        // Local function capturing go, so every line is a child of the overlay and is destroyed
        // with it. Text is centred in a 1700x60 box with wrapping off, so a longer string runs
        // past the box instead of breaking.
        TMP_Text Linea(string texto, int tam, float y, float espera)
        {
            GameObject o = new GameObject("línea", typeof(RectTransform), typeof(TextMeshProUGUI));
            o.transform.SetParent(go.transform, false);
            TextMeshProUGUI tx = o.GetComponent<TextMeshProUGUI>();
            tx.text = texto; tx.fontSize = tam; tx.color = Color.white;
            tx.alignment = TextAlignmentOptions.Center; tx.characterSpacing = -3; tx.textWrappingMode = TextWrappingModes.NoWrap;
            if (vt) tx.font = vt;
            RectTransform r = tx.rectTransform;
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            r.pivot = new Vector2(0.5f, 0.5f); r.anchoredPosition = new Vector2(0f, y);
            r.sizeDelta = new Vector2(1700f, 60f);
            return tx;
        }

        // Unscaled time keeps the screen counting and pulsing even when Time.timeScale is zero.
        float t0 = Time.unscaledTime;
        while (true)
        {
            float t = Time.unscaledTime - t0;
            // The prompt stays invisible for 1.5 s, then its alpha swings between 0.05 and 0.45
            // (0.25 ± 0.20) with sin(3t), one cycle about every 2.1 s.
            tip.alpha = t > 1.5f ? 0.25f + 0.20f * Mathf.Sin(t * 3f) : 0f;
            Keyboard k = Keyboard.current; Mouse m = Mouse.current;
            // Input only counts once the prompt is visible after 1.5 s; Keyboard.current or
            // Mouse.current is null when no such device is present, hence the checks.
            if (t > 1.5f && ((k != null && k.anyKey.wasPressedThisFrame) || (m != null && m.leftButton.wasPressedThisFrame))) break;
            // In test mode the screen closes itself after 2 s, and in any mode after 60 s, so the
            // coroutine never waits without limit.
            if (Prueba.Activa && t > 2f) break;
            if (t > 60f) break;
            yield return null;
        }
        // Destroying the root canvas removes the black image and every line with it.
        Destroy(go);
    }

    // La intro de marca al arrancar: el cubo cae y rebota, aparece el nombre con su raya y todo se funde.
    private IEnumerator IntroBrateVo()
    {
        // Both assets are loaded before the guard: a missing logo skips the intro entirely, while
        // missing music only leaves it silent.
        Texture2D logo = Resources.Load<Texture2D>("Extras/oc_logo");
        AudioClip musica = Resources.Load<AudioClip>("Extras/oc_intro");
        // introHecha is set before any yield, so the intro plays at most once and a second start
        // of this coroutine exits straight away.
        if (introHecha || !logo || Prueba.Activa) yield break;
        introHecha = true;

        GameObject go = new GameObject("Intro_BrateVo", typeof(Canvas), typeof(CanvasScaler));
        Canvas c = go.GetComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = 950;
        CanvasScaler cs = go.GetComponent<CanvasScaler>();
        cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        cs.referenceResolution = new Vector2(1920f, 1080f);
        cs.matchWidthOrHeight = 0.5f;
        // The CanvasGroup lets the final fade lower the alpha of every child at once.
        CanvasGroup grupo = go.AddComponent<CanvasGroup>();

        GameObject fondo = new GameObject("fondo", typeof(RectTransform), typeof(Image));
        Image nf = fondo.GetComponent<Image>();
        nf.transform.SetParent(go.transform, false);
        nf.color = Color.black;
        nf.raycastTarget = false;
        nf.rectTransform.anchorMin = Vector2.zero;
        nf.rectTransform.anchorMax = Vector2.one;
        nf.rectTransform.offsetMin = nf.rectTransform.offsetMax = Vector2.zero;

        // The logo is drawn 760 units wide, and its height keeps the texture's aspect ratio; e.g.
        // a 1000x400 texture gives alto = 304.
        float alto = 760f * logo.height / logo.width;
        // The texture is split at 43% of its width; the left slice animates as the cube and the
        // right slice as the name, and side by side they rebuild the whole logo.
        RawImage cubo = Parte("cubo", 0f, 0.43f);
        RawImage nombre = Parte("nombre", 0.43f, 1f);
        nombre.GetComponent<RawImage>().color = new Color(1f, 1f, 1f, 0f); // el nombre empieza apagado

        Image raya = new GameObject("raya", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        raya.transform.SetParent(go.transform, false);
        raya.color = new Color(1f, 0.55f, 0.12f, 1f);  // el naranja del nombre
        raya.raycastTarget = false;
        raya.rectTransform.pivot = new Vector2(0f, 0.5f);
        // With the pivot on its left edge and x at -380, the bar starts at the logo's left edge
        // and grows rightwards; y is the logo centre (30) minus half its height minus 34, just
        // below it.
        raya.rectTransform.anchoredPosition = new Vector2(-380f, 30f - alto * 0.5f - 34f);  // bajo el logo
        // Zero width hides the bar until the loop widens it.
        raya.rectTransform.sizeDelta = new Vector2(0f, 5f);

        // la música de la intro
        AudioSource fxIntro = null;
        if (musica)
        {
            fxIntro = go.AddComponent<AudioSource>();
            fxIntro.spatialBlend = 0f;
            // ignoreListenerPause keeps the music playing even while AudioListener.pause is set;
            // the source lives on go, so it is destroyed with the intro.
            fxIntro.ignoreListenerPause = true;
            fxIntro.PlayOneShot(musica, 0.9f);
        }

        Debug.Log($"[Intro] logo de BrateVo");

        string[] arg = System.Environment.GetCommandLineArgs();
        int i = System.Array.IndexOf(arg, "-ti_demo");
        // When the command line holds "-ti_demo" followed by another argument, that argument is
        // combined as a folder with the file name and FotoIntro is started with the path; without
        // a following argument nothing starts.
        if (i >= 0 && i + 1 < arg.Length) StartCoroutine(FotoIntro(System.IO.Path.Combine(arg[i + 1], "00_intro_bratevo.png")));

        // The cube's rest position from Parte is kept so the bounce is applied as an offset from
        // it.
        Vector2 baseCubo = cubo.rectTransform.anchoredPosition;
        float t1 = 0f;
        bool toque = false;
        // The animation lasts up to 3.2 s of unscaled time and ends early on a key or a left or
        // right click after the first 0.25 s.
        while (t1 < 3.2f && !toque)
        {
            t1 += Time.unscaledDeltaTime;
            Keyboard k = Keyboard.current; Mouse m = Mouse.current;
            if (t1 > 0.25f && ((k != null && k.anyKey.wasPressedThisFrame)
                || (m != null && (m.leftButton.wasPressedThisFrame || m.rightButton.wasPressedThisFrame)))) toque = true;

            // el cubo cae desde arriba, y en el golpe se aplasta y rebota: una pelota de goma sobre el mármol
            float bajo = t1 / 0.55f;
            float y, estira;
            // The fall takes 0.55 s; squaring bajo starts slow and speeds up like gravity, e.g. at
            // t1 = 0.275 bajo is 0.5 and y = 620 - 620*0.25 = 465.
            if (bajo < 1f) { y = Mathf.Lerp(620f, 0f, bajo * bajo); estira = 1f; }
            else
            {
                float r = t1 - 0.55f;
                // After impact r counts from the landing: a first hop peaking at 70 units over
                // 0.36 s, then a smaller 22-unit hop whose sine has a 0.24 s half-period, until r
                // reaches EXTRA_SUSTO and the cube rests at 0.
                y = r < 0.36f ? Mathf.Sin(r / 0.36f * Mathf.PI) * 70f : r < EXTRA_SUSTO ? Mathf.Sin((r - 0.36f) / 0.24f * Mathf.PI) * 22f : 0f;
                estira = (bajo >= 1f && t1 - 0.55f < 0.08f) ? 0.9f : 1f; // aplasta al pisar y estira al despegar
            }
            cubo.rectTransform.anchoredPosition = baseCubo + new Vector2(0f, y);
            // Width is 2 - estira, so the 0.9 squash gives a 1.1 x 0.9 scale and the cube looks
            // flattened against the floor.
            cubo.rectTransform.localScale = new Vector3(2f - estira, estira, 1f);

            // el nombre aparece y la raya se extiende debajo
            float apare = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t1 - 1.0f) / 0.5f));
            RawImage nombreNi = nombre.GetComponent<RawImage>();
            // apare rises from 0 to 1 between t1 = 1.0 s and 1.5 s with SmoothStep easing, fading
            // the name in.
            nombreNi.color = new Color(1f, 1f, 1f, apare);
            // 163.4 is the x Parte gives the 0.43..1 slice (-380 + 760*0.715), so at apare 1 the
            // name lands where Parte put it; at apare 0 it starts 40 units to the left.
            nombre.GetComponent<RawImage>().rectTransform.anchoredPosition = new Vector2(163.40002f - (1f - apare) * 40f, 30f); // se desliza de dentro a su sitio
            // The bar starts growing at 1.4 s toward the full 760-unit logo width, taking
            // EXTRA_SUSTO seconds.
            raya.rectTransform.sizeDelta = new Vector2(760f * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t1 - 1.4f) / EXTRA_SUSTO)), 5f);
            yield return null;
        }

        // A skip fades in 0.25 s instead of 0.5 s; alpha and volume fall linearly together.
        float fundido = toque ? 0.25f : 0.5f, t3 = 0f;
        while (t3 < fundido)
        {
            grupo.alpha = 1f - t3 / fundido;
            // Lowering the source volume also fades the one-shot music, whose 0.9 scale multiplies
            // with it.
            if (fxIntro) fxIntro.volume = 1f - t3 / fundido;
            yield return null;
            t3 += Time.unscaledDeltaTime;
        }
        // Destroying go removes the logo parts, the bar and the audio source together, so the
        // music stops with the picture.
        Destroy(go);

        // Una parte del logo, de u0 a u1 a lo ancho de la textura, en su sitio dentro del logo entero
        // (760 de ancho, centrado y con su centro a 30 por encima del medio de la pantalla).
        RawImage Parte(string n, float u0, float u1)
        {
            // Each slice gets its share of the 760 width and its centre maps the midpoint of
            // u0..u1 onto -380..380; for the cube, 0..0.43 gives width 326.8 and x = -380 + 163.4
            // = -216.6, while uvRect crops the texture to the same slice.
            RawImage ri = new GameObject(n, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
            ri.transform.SetParent(go.transform, false);
            ri.texture = logo;
            ri.uvRect = new Rect(u0, 0f, u1 - u0, 1f);
            ri.raycastTarget = false;
            RectTransform r = ri.rectTransform;
            r.anchorMin = r.anchorMax = r.pivot = new Vector2(0.5f, 0.5f);
            r.sizeDelta = new Vector2(760f * (u1 - u0), alto);
            r.anchoredPosition = new Vector2(-380f + 760f * (u0 + u1) * 0.5f, 30f);
            return ri;
        }
    }

    // El susto: el imitador aparece delante de la cámara, grita y todo se funde a negro.
    // modo 0 es el clásico, modo 1 gira la cámara despacio hacia la cara y modo 2 hace subir la silueta.
    private IEnumerator Jumpscare(int modo)
    {
        // con la silueta, el susto es el de la trampilla
        if (imitador && modo == 2)
        {
            // With mode 2 and an imitador present, the whole scare is handed to SustoTrampilla and
            // none of the code below runs.
            yield return SustoTrampilla();
            yield break;
        }

        Jugador j = Jugador.I;
        Transform cam = j.camara;
        Camera cCam = cam.GetComponent<Camera>();
        // Field of view and local position are saved before anything changes, so the end of the
        // scare can restore them.
        float fovOriginal = cCam.fieldOfView;
        Vector3 posOriginal = cam.localPosition;
        // Without an imitador the scare stops here, having only read camera values and leaving
        // lights and sound untouched.
        if (!imitador) yield break;

        // Lights, flames, flashlight and the tension track are all cut before the figure appears;
        // nothing in this method turns them back on.
        Luces(false);
        Llamas(false);
        Light linterna = LuzLinterna();
        if (linterna) linterna.enabled = false;
        if (tension) tension.volume = 0f;
        Glitch(0.7f);
        yield return new WaitForSeconds(0.06f); // el golpe de glitch antes de que aparezca
        Glitch(0f);
        // Forward is flattened to the horizontal plane; if the camera looks almost straight up or
        // down the flat vector is near zero and the player's own forward is used instead.
        Vector3 frente = cam.forward; frente.y = 0f;
        if (frente.sqrMagnitude < 0.01f) frente = j.transform.forward;
        frente.Normalize();
        imitador.SetActive(true);
        if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("quieto", 0f); imit.Velocidad(1f); }
        SiluetaNegra(imitador, false);
        // The figure is set one metre ahead facing back at the camera, and one frame passes before
        // its head bone and renderer bounds are read.
        imitador.transform.SetPositionAndRotation(cam.position + frente * 1f, Quaternion.LookRotation(-frente, Vector3.up));
        yield return null;

        Transform hueso = Cabeza(imitador);
        // Cabeza's result is used only if its name contains "head"; otherwise hueso is null, the
        // face offset stays 0.17 and the head stretch below is skipped.
        if (!hueso || !hueso.name.ToLowerInvariant().Contains("head")) hueso = null;
        float subeCara = 0.17f;
        if (hueso)
        {
            // se mide hasta dónde llega lo que está visible y la cara se ancla un palmo por debajo
            float techo = float.MinValue;
            foreach (Renderer rd in imitador.GetComponentsInChildren<Renderer>())
                if (rd.enabled && rd.gameObject.activeInHierarchy) techo = Mathf.Max(techo, rd.bounds.max.y);
            // techo is the highest top of any visible renderer; subeCara is that height minus the
            // bone height minus 0.20, at least 0.05, e.g. top 1.85 and bone 1.55 give 0.10, and if
            // nothing rises above the bone 0.17 stays.
            if (techo > hueso.position.y) subeCara = Mathf.Max(0.05f, techo - hueso.position.y - 0.20f);
        }
        Vector3 encima = modo == 1 ? cam.position + Vector3.up * 0.5f + frente * 0.42f
            : modo == 2 ? cam.position + frente * 0.75f - Vector3.up * 1.0f
            : cam.position + frente * 0.75f - Vector3.up * 0.04f;
        // Moving the body by the gap between the target and the current face anchor puts the face
        // exactly on the target whatever the model's proportions.
        imitador.transform.position += encima - AnclaCara();
        CaraHacia(cam.position, AnclaCara, 0f);

        // A spot light parented to the camera, a little above and tilted 12° down, lights the
        // face, with no shadows and per-pixel rendering; mode 0 uses the stronger 1.7 intensity.
        Light luzCara = new GameObject("Luz_susto").AddComponent<Light>();
        luzCara.type = LightType.Spot;
        luzCara.color = new Color(0.72f, 0.80f, 1f);
        luzCara.intensity = modo == 0 ? 1.7f : 0.9f;
        luzCara.range = 3.5f;
        luzCara.spotAngle = 60f; luzCara.innerSpotAngle = 22f;
        luzCara.shadows = LightShadows.None;
        luzCara.renderMode = LightRenderMode.ForcePixel;
        luzCara.transform.SetParent(cam, false);
        luzCara.transform.localPosition = new Vector3(0.05f, 0.2f, 0f);
        luzCara.transform.localRotation = Quaternion.Euler(12f, 0f, 0f);

        EstirarCabeza rajar = null;
        if (hueso)
        {
            // The stretch component on the bone is reused if present, otherwise added; its axis
            // and tilt are set each scare, with a 38° tilt only in mode 1.
            rajar = hueso.GetComponent<EstirarCabeza>();
            if (!rajar) rajar = hueso.gameObject.AddComponent<EstirarCabeza>();
            rajar.eje = imitador.transform;
            rajar.inclinar = modo == 1 ? 38f : 0f;
        }

        if (modo == 1)
        {
            // SUSTO 1 — a oscuras, un crujido, y la cámara gira despacio hasta la cara
            luzCara.enabled = false;
            // The light is off, so the figure stays dark through this pause and the creak.
            yield return new WaitForSeconds(0.5f);
            SonarEn("crujido_2", cam.position + Vector3.up * 1f, 1f);
            yield return new WaitForSeconds(EXTRA_SUSTO);
            Quaternion giroCara = cam.rotation;
            // The camera slerps from its starting rotation to the face over 1.1 s of scaled time
            // with SmoothStep easing, and the light returns once t passes 0.55 s.
            for (float t = 0f; t < 1.1f; t += Time.deltaTime)
            {
                float p = Mathf.SmoothStep(0f, 1f, t / 1.1f);
                cam.rotation = Quaternion.Slerp(giroCara, Quaternion.LookRotation(AnclaCara() - cam.position), p);
                if (t > 0.55f) luzCara.enabled = true; // la luz vuelve a media vuelta
                yield return null;
            }
            giroCara = default;
        }
        else if (modo == 2)
        {
            // SUSTO 2 — la silueta sube de golpe y la cámara la sigue
            for (float t = 0f; t < 0.22f; t += Time.deltaTime)
            {
                imitador.transform.position += Vector3.up * (1f * Time.deltaTime / 0.22f);
                cam.rotation = Quaternion.Slerp(cam.rotation, Quaternion.LookRotation(AnclaCara() - cam.position), Time.deltaTime * 22f);
                yield return null;
            }
        }
        else
        {
            // SUSTO 0, el clásico — una pausa corta antes del grito
            yield return new WaitForSeconds(0.3f);
        }

        // el grito: la cámara se clava en la cara, se cierra el campo de visión y el glitch sube
        if (Prueba.Activa) Prueba.Aviso = $"susto_modo{modo}";
        // Both sounds start together as the scream phase begins; in test mode Prueba.Aviso records
        // which mode ran.
        Sonar("susto_grito", 1f);
        Sonar("golpe_grave", 1f);
        for (float t = 0f; t < 0.7f; t += Time.deltaTime)
        {
            // factor grows from 1 to 1.38 over the first 0.25 s and then holds.
            if (rajar) rajar.factor = 1f + 0.38f * Mathf.SmoothStep(0f, 1f, t / 0.25f);
            // Slerping by deltaTime*25 each frame chases the face rather than following a fixed
            // curve, so it keeps tracking as the head moves.
            cam.rotation = Quaternion.Slerp(cam.rotation, Quaternion.LookRotation(AnclaCara() - cam.position), Time.deltaTime * 25f);
            // The view narrows to 74% of the original within 0.12 s, e.g. 60 becomes 44.4.
            cCam.fieldOfView = Mathf.Lerp(fovOriginal, fovOriginal * 0.74f, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.12f)));
            // The shake is a fresh random offset of up to 0.012 units from the saved position each
            // frame, so it never drifts.
            cam.localPosition = posOriginal + Random.insideUnitSphere * 0.012f; // temblor de cámara
            // About 12% of frames flash a strong glitch; the rest keep a faint one.
            Glitch(Random.value < 0.12f ? 0.55f : 0.04f);
            yield return null;
        }
        for (float t = 0f; t < 0.16f; t += Time.deltaTime)
        {
            Vector3 delta = cam.position + cam.forward * 0.12f - AnclaCara();
            // Each frame closes the fraction deltaTime/time-left of the gap to a point 0.12 ahead
            // of the lens, so the face arrives as 0.16 s ends; Max(0.01) keeps the divisor above
            // zero.
            imitador.transform.position += delta * Mathf.Clamp01(Time.deltaTime / Mathf.Max(0.01f, 0.16f - t));
            cam.rotation = Quaternion.Slerp(cam.rotation, Quaternion.LookRotation(AnclaCara() - cam.position + cam.forward * 0.30f), Time.deltaTime * 30f);
            // The view keeps narrowing from 74% to 58% of the original, e.g. 60 to 34.8.
            cCam.fieldOfView = Mathf.Lerp(fovOriginal * 0.74f, fovOriginal * 0.58f, t / 0.16f);
            cam.localPosition = posOriginal + Random.insideUnitSphere * 0.03f;
            Glitch(0.9f);
            yield return null;
        }
        // The screen goes black at once, so restoring the view, position and rotation below
        // happens out of sight.
        Fundido.I.negro.alpha = 1f;
        Glitch(0f);
        caraRotaOn = false;
        if (rajar) { rajar.factor = 1f; rajar.inclinar = 0f; }
        Destroy(luzCara.gameObject);
        cCam.fieldOfView = fovOriginal;
        cam.localPosition = posOriginal;
        // ya en negro, se deja al imitador derecho
        imitador.transform.rotation = Quaternion.identity;
        // The 0.9 s wait holds the black screen before the coroutine returns to its caller.
        yield return new WaitForSeconds(0.9f);

        // AnclaCara is recomputed on every call from the head bone and subeCara, so each loop
        // above aims at where the face is in that frame.
        Vector3 AnclaCara() => CaraSobre(hueso, subeCara);
    }
}
