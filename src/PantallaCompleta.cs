using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Modo de pantalla del juego: a pantalla completa, el escritorio a su tamaño nativo
/// (ventana sin bordes); en ventana, ese mismo escritorio al 75 %. F11 o Alt+Enter
/// alternan el modo, que queda guardado para la próxima partida.
/// </summary>
public class PantallaCompleta : MonoBehaviour
{
    /// <summary>
    /// Stored as 1 or 0 under "ventana". A missing key reads as 0, so a first run starts
    /// fullscreen.
    /// </summary>
    public static bool Ventana => PlayerPrefs.GetInt("ventana", 0) == 1;

    /// <summary>Tras cargar la escena: el juego pasa al modo guardado (salvo con -ti_demo o -ti_ventana).</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Iniciar()
    {
        // In the editor the mode is left to the editor, and no toggle object is created.
        if (Application.isEditor) return;
        string[] args = System.Environment.GetCommandLineArgs();
        if (System.Array.IndexOf(args, "-ti_demo") >= 0 || System.Array.IndexOf(args, "-ti_ventana") >= 0)
            return;
        Aplicar(Ventana);
        var go = new GameObject("Pantalla");
        DontDestroyOnLoad(go);
        // Created only on this path, so builds started with -ti_demo or -ti_ventana have no F11 or
        // Alt+Enter toggle.
        go.AddComponent<PantallaCompleta>();
    }

    /// <summary>Guarda y aplica el modo de pantalla (menú, opciones y atajo).</summary>
    public static void Aplicar(bool ventana)
    {
        // Saved before the editor check, so the choice persists even in the editor.
        PlayerPrefs.SetInt("ventana", ventana ? 1 : 0);
        PlayerPrefs.Save();
        if (Application.isEditor) return;
        // 75 % de la resolución del escritorio al entrar en ventana; el escritorio a su
        // tamaño nativo, en ventana sin bordes, a pantalla completa.
        int W = Display.main.systemWidth, H = Display.main.systemHeight;          // tamaño del escritorio
        // A 1920x1080 desktop gives a 1440x810 window.
        if (ventana)
            Screen.SetResolution(Mathf.RoundToInt(W * 0.75f), Mathf.RoundToInt(H * 0.75f), FullScreenMode.Windowed);
        else
            Screen.SetResolution(W, H, FullScreenMode.FullScreenWindow);
    }

    void Update()
    {
        var k = Keyboard.current;
        if (k == null) return;
        // Al alternar, lo que toca es justo lo contrario de lo guardado.
        // Alt+Enter lo alterna también.
        bool alt = k.leftAltKey.isPressed || k.rightAltKey.isPressed;
        // Either Alt key with Enter counts.
        if (k.f11Key.wasPressedThisFrame || (alt && k.enterKey.wasPressedThisFrame))
            Aplicar(!Ventana);
    }
}
