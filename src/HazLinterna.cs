using UnityEngine;

// El haz visible de la linterna: dos planos que giran con la cámara. Se tiñen
// según la intensidad de la luz y la densidad de la niebla. Mientras la
// linterna luce, suelta partículas de polvo. Se apaga en los menús y con la
// pantalla fundida a negro.
public class HazLinterna : MonoBehaviour
{
    public Light luz;
    public GameObject raiz;
    public Transform[] manchas;   // los dos planos del haz
    public Material mat;
    public ParticleSystem polvo;
    float nivel;

    void LateUpdate()
    {
        if (!luz || !raiz) return;
        bool en = luz.enabled && luz.gameObject.activeInHierarchy
               && !Menu.EnMenu && !(Fundido.I && Fundido.I.negro && Fundido.I.negro.alpha > 0.6f);
        // Intensity 27 or more gives the full level. The level moves at 6 per second, so it fades
        // in and out over about a sixth of a second.
        nivel = Mathf.MoveTowards(nivel, en ? Mathf.Clamp01(luz.intensity / 27f) : 0f, Time.deltaTime * 6f);
        bool ver = nivel > 0.01f;
        // The root is toggled only when its state changes.
        if (raiz.activeSelf != ver) raiz.SetActive(ver);
        if (ver)
        {
            // Cuanto más densa la niebla, más opaco se pinta el haz.
            float k = Mathf.InverseLerp(0.012f, 0.035f, RenderSettings.fogDensity);
            // Blanco cálido, casi transparente.
            mat.SetColor("_BaseColor", new Color(1f, 0.93f, 0.8f, nivel * Mathf.Lerp(0.004f, 0.012f, k)));
            // Los planos toman la rotación de la cámara.
            var cam = Camera.main;
            if (cam) foreach (var m in manchas) if (m) m.rotation = cam.transform.rotation;
        }
        if (polvo)
        {
            // The dust follows the on state directly, not the faded level, and is cleared when it
            // stops.
            if (en && !polvo.isPlaying) polvo.Play();
            else if (!en && polvo.isPlaying) polvo.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
}
