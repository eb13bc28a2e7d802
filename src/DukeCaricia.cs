using UnityEngine;

/// <summary>El perro: se le puede acariciar cuando el guion lo permite, como mucho una vez cada 3,5 s.</summary>
public class DukeCaricia : Interactuable
{
    public Guion guion;
    float sig;

    void Update()
    {
        // Usable only while the script allows petting and the 3.5 s wait has passed.
        if (guion) activo = guion.PuedeAcariciar && Time.time > sig;
    }

    public override void Usar()
    {
        // Checked again here so two uses can never pet within 3.5 s.
        if (!guion || !guion.PuedeAcariciar || Time.time < sig) return;
        sig = Time.time + 3.5f;
        guion.AcariciarDuke();
    }
}
