using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

// Teclas configurables: cada acción tiene una tecla por defecto. Desde
// Ajustes se puede cambiar cada una; se guarda en PlayerPrefs y la usan
// todas las pantallas.
public static class Teclas
{
    // Qué hace cada tecla. El orden coincide con DEF, ES y EN.
    public enum A
    {
        /// <summary>
        /// The order here indexes DEF, ES and EN, so a new action needs an entry at the same
        /// position in all three; member names also form the PlayerPrefs keys, so renaming one
        /// loses that saved binding.
        /// </summary>
        Adelante, Atras, Izquierda, Derecha, Usar, Linterna,
        Acercar, Camara,
        // Agacharse manteniendo la tecla, o alternando con otra tecla.
        Agacharse, AgacharFijo, Correr, Respirar,

        // Grabar la pista que se tenga delante.
        Pista,

        // Mostrar la lista de tareas pendientes.
        Tareas,
    }

    // Teclas por defecto, en el orden de A.
    static readonly Key[] DEF = { Key.W, Key.S, Key.A, Key.D, Key.E, Key.F, Key.Q, Key.C,
        Key.LeftCtrl, Key.C, Key.LeftShift, Key.Space, Key.R, Key.Tab };

    // Nombres de cada acción en los dos idiomas.
    public static readonly string[] ES = { "ADELANTE", "ATRÁS", "IZQUIERDA", "DERECHA", "USAR / COGER",
        "LINTERNA", "ACERCAR LO QUE LLEVAS", "CÁMARA", "AGACHARSE (mantener)", "AGACHARSE (alternar)", "CORRER", "AGUANTAR LA RESPIRACIÓN", "GRABAR PISTA", "LISTA DE TAREAS" };
    public static readonly string[] EN = { "FORWARD", "BACK", "LEFT", "RIGHT", "USE / PICK UP",
        "FLASHLIGHT", "LOOK CLOSER", "CAMERA", "CROUCH (hold)", "CROUCH (toggle)", "RUN", "HOLD BREATH", "RECORD CLUE", "TASK LIST" };

    public static int Total => DEF.Length;
    public static string N(A a) => Nombre(De(a), Idioma.Ingles);

    // Caché: el teclado se consulta cada fotograma y no conviene leer
    // PlayerPrefs siempre; se relee al cambiar o al restablecer.
    static readonly Key[] cache = new Key[DEF.Length];
    static bool cargado;
    /// <summary>
    /// Reads every binding from "tecla_" plus the action name, falling back to DEF; the Key enum is
    /// stored as its int value.
    /// </summary>
    static void Cargar()
    {
        for (int i = 0; i < DEF.Length; i++)
            cache[i] = (Key)PlayerPrefs.GetInt("tecla_" + ((A)i).ToString(), (int)DEF[i]);
        cargado = true;
    }
    public static Key De(A a)
    {
        if (!cargado) Cargar();
        return cache[(int)a];
    }

    public static void Poner(A a, Key k)
    {
        PlayerPrefs.SetInt("tecla_" + a.ToString(), (int)k);
        PlayerPrefs.Save();
        // Only invalidates the cache; the next De reloads all bindings.
        cargado = false;
    }

    public static void Restablecer()
    {
        // Deleting the saved keys lets every action fall back to DEF on the next load.
        for (int i = 0; i < DEF.Length; i++) PlayerPrefs.DeleteKey("tecla_" + ((A)i).ToString());
        PlayerPrefs.Save();
        cargado = false;
    }

    static KeyControl Control(A a)
    {
        var kb = Keyboard.current;
        var k = De(a);
        // No keyboard or an unbound action gives null, and then Mantiene and Pulsa report false.
        if (kb == null || k == Key.None) return null;
        // The indexer can throw for a key the current keyboard lacks; that is treated as unbound.
        try { return kb[k]; } catch { return null; }
    }
    public static bool Mantiene(A a) { var c = Control(a); return c != null && c.isPressed; }
    public static bool Pulsa(A a) { var c = Control(a); return c != null && c.wasPressedThisFrame; }

    public static string Nombre(Key k, bool en)
    {
        switch (k)
        {
            case Key.Space: return en ? "SPACE" : "ESPACIO";
            case Key.LeftShift: return en ? "LEFT SHIFT" : "MAYÚS IZQ.";
            case Key.RightShift: return en ? "RIGHT SHIFT" : "MAYÚS DCHA.";
            case Key.LeftCtrl: return en ? "LEFT CTRL" : "CTRL IZQ.";
            case Key.RightCtrl: return en ? "RIGHT CTRL" : "CTRL DCHO.";
            case Key.LeftAlt: return "ALT";
            case Key.Tab: return "TAB";
            case Key.None: return "—";
            default:
                var kb = Keyboard.current;
                string d = null;
                try { if (kb != null) d = kb[k].displayName; } catch { }
                // Falls back to the enum name when the layout gives no display name; invariant
                // upper case keeps it independent of the system culture.
                return string.IsNullOrEmpty(d) ? k.ToString().ToUpperInvariant() : d.ToUpperInvariant();
        }
    }

    // Dos acciones con la misma tecla se llevarían la misma pulsación.
    // La cámara y el agacharse alternar comparten tecla (la C) de origen,
    // así que ese par no cuenta como choque.
    static bool Esperado(A a, A otra)
    {
        return (a == A.Camara && otra == A.AgacharFijo) || (a == A.AgacharFijo && otra == A.Camara);
    }

    /// <summary>
    /// A clash is any other action with the same key, except the Camara/AgacharFijo pair; an
    /// unbound action never clashes.
    /// </summary>
    public static bool Choca(A a)
    {
        var k = De(a);
        if (k == Key.None) return false;
        for (int i = 0; i < DEF.Length; i++)
        {
            var otra = (A)i;
            if (otra != a && De(otra) == k && !Esperado(a, otra)) return true;
        }
        return false;
    }
}
