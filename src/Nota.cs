using UnityEngine;

/// <summary>
/// Nota o libro con un texto largo que se lee en una ventana. Al usarla queda marcada como leída
/// y la acción se completa al cerrar la ventana.
/// Ajustes: añade un componente Nota. Rellena “textoES”/“textoEN”. Pon nombres ES/EN.
/// </summary>
public class Nota : Interactuable
{
    [TextArea(4, 12)] public string textoES;
    [TextArea(4, 12)] public string textoEN;

    public bool leida;

    // Asegura que cada nota tenga un hitbox interactuable sin cambiar su forma a simple vista.
    private void Start()
    {
        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider == null || GetComponent<MeshFilter>() == null) return;

        Vector3 s = transform.lossyScale;
        // A zero axis would divide by zero below.
        if (s.x == 0 || s.y == 0 || s.z == 0) return;

        Vector3 minimoHitbox = new Vector3(0.350f, 0.200f, 0.400f);
        // Minimum world size over scale gives local size: at scale 0.5, x is at least 0.35 / 0.5 =
        // 0.7.
        collider.size = new Vector3(
            Mathf.Max(collider.size.x, minimoHitbox.x / Mathf.Abs(s.x)),
            Mathf.Max(collider.size.y, minimoHitbox.y / Mathf.Abs(s.y)),
            Mathf.Max(collider.size.z, minimoHitbox.z / Mathf.Abs(s.z)));
        // Keeps the box bottom at local y -0.5 as it grows upward.
        collider.center = new Vector3(collider.center.x, collider.size.y * 0.5f - 0.5f, collider.center.z);
        collider.isTrigger = true;
    }

    void Reset()
    {
        accionES = "Leer";
        accionEN = "Read";
    }

    public override void Usar()
    {
        leida = true;
        string texto = Idioma.Ingles ? textoEN : textoES;
        // base.Usar runs only when the window closes.
        LectorNotas.I.Abrir(texto, () => base.Usar());
    }
}
