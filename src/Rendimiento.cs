using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Lo mínimo para saber por qué una escena baja de fotogramas: a cuánto va, cuál
/// es el peor fotograma de los últimos cinco segundos, cuántos renderers se ven,
/// cuántas luces hay activas y cuánta memoria hay. Cada cinco segundos lo escribe
/// en la consola; con F3 se muestra abajo en la pantalla.
/// </summary>
public class Rendimiento : MonoBehaviour
{
    float t0, peor, suma; int n;
    bool ver;
    string texto = "";

    void Update()
    {
        // Unscaled time keeps pause and slow motion out of the figures.
        float dt = Time.unscaledDeltaTime;
        suma += dt; n++;
        if (dt > peor) peor = dt;

        if (Keyboard.current != null && Keyboard.current.f3Key.wasPressedThisFrame) ver = !ver;

        // Figures build up over five-second windows. t0 starts at 0, so the first report comes
        // after five seconds.
        if (Time.unscaledTime - t0 < 5f) return;

        int visibles = 0, luces = 0;
        // These searches go over the whole scene, so they run only once per window.
        foreach (var r in Object.FindObjectsByType<Renderer>()) if (r.isVisible) visibles++;
        foreach (var l in Object.FindObjectsByType<Light>()) if (l.enabled && l.gameObject.activeInHierarchy) luces++;

        // Average FPS is frames divided by time, so 300 frames in 5 s gives 60. Memory here is the
        // managed heap only, in whole MB.
        texto = string.Format("FPS medio {0:0}  ·  peor fotograma {1:0} ms  ·  renderers visibles {2}  ·  luces activas {3}  ·  memoria {4} MB",
            n / suma, peor * 1000f, visibles, luces, System.GC.GetTotalMemory(false) / (1024 * 1024));
        Debug.Log("[Rendimiento] " + texto);
        t0 = Time.unscaledTime; peor = 0; suma = 0; n = 0;
    }

    void OnGUI()
    {
        if (!ver) return;
        GUI.Label(new Rect(20, Screen.height - 40, 1400, 30), texto);
    }
}
