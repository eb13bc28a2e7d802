/*
 * A door that swings about its own up axis from the rotation it had in Awake. Usar toggles it open
 * or closed and updates the action labels, unless it is locked. AbrirDeGolpe only sets the target
 * angle, while CerrarDeGolpe snaps the door shut at once.
 */
using UnityEngine;

// Se abre y se cierra.
public class Puerta : Interactuable
{
    public bool abierta;
    public float anguloAbierta = -100;
    public float velocidad = 160;
    public AudioSource sonido;
    public AudioClip abrir, cerrar;
    public AudioClip cerrada;
    public string mensajeCerradaES = "Está cerrada con llave.";
    public string mensajeCerradaEN = "It's locked.";
    public bool cerradaConLlave;

    private Quaternion rotCerrada;
    private float angulo, objetivo;

    private void Awake()
    {
        rotCerrada = transform.localRotation;
        accionES = "Abrir"; accionEN = "Open";
    }

    public override void Usar()
    {
        if (cerradaConLlave)
        {
            if (sonido && cerrada) sonido.PlayOneShot(cerrada);
            Narrador.I?.Decir(mensajeCerradaES, mensajeCerradaEN, null, 2f);
            base.Usar();
            return;
        }
        abierta = !abierta;
        // With anguloAbierta -100 and velocidad 160, a full swing takes 100/160 = 0.625 seconds.
        objetivo = abierta ? anguloAbierta : 0;
        if (sonido) sonido.PlayOneShot(abierta ? abrir : cerrar);
        accionES = abierta ? "Cerrar" : "Abrir";
        accionEN = abierta ? "Close" : "Open";
        base.Usar();
    }

    public void AbrirDeGolpe(float ang)
    {
        abierta = true;
        // Keeps the swing direction of anguloAbierta. For example, ang 30 with -100 gives a target
        // of -30.
        objetivo = Mathf.Sign(anguloAbierta) * Mathf.Abs(ang);
        accionES = "Cerrar"; accionEN = "Close";
    }

    public void CerrarDeGolpe()
    {
        abierta = false; objetivo = 0; angulo = 0;
        transform.localRotation = rotCerrada;
        accionES = "Abrir"; accionEN = "Open";
    }

    private void Update()
    {
        angulo = Mathf.MoveTowards(angulo, objetivo, velocidad * Time.deltaTime);
        // Starting again from the closed rotation each frame keeps the turns from adding up.
        transform.localRotation = rotCerrada;
        transform.Rotate(Vector3.up, angulo, Space.Self);
    }
}
