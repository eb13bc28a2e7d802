using UnityEngine;

// El pestillo visible de una puerta: se corre cuando la puerta está
// cerrada con el cerrojo echado y vuelve cuando no lo está.
public class CerrojoVis : MonoBehaviour
{
    public Puerta puerta;
    public Transform pasador;
    public float sentido = 1f;      // la otra hoja gira el pestillo al revés
    float k;
    void Update()
    {
        if (!puerta || !pasador) return;
        // The bolt counts as thrown only when the door is locked and its message is exactly this
        // text. Other locked doors leave it retracted.
        bool echado = puerta.cerradaConLlave && puerta.mensajeCerradaES == "Tiene el cerrojo echado.";
        k = Mathf.MoveTowards(k, echado ? 1f : 0f, Time.deltaTime * 6f);
        // As k goes from 0 to 1, the bolt slides from -0.02 to 0.035, mirrored by sentido.
        pasador.localPosition = new Vector3(sentido * (k * 0.055f - 0.02f), 0f, 0f);
    }
}
