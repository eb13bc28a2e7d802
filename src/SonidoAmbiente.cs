using UnityEngine;

/// <summary>
/// Un sonido de ambiente que arranca en un punto al azar del bucle y se calla
/// en el menú o con <see cref="Mudo"/>.
/// </summary>
public class SonidoAmbiente : MonoBehaviour
{
    public static bool Mudo;
    AudioSource a;
    void Start()
    {
        a = GetComponent<AudioSource>();
        // A random start keeps copies of the same sound out of step. It stays below 95% of the
        // length.
        if (a && a.clip) a.time = Random.Range(0f, a.clip.length * 0.95f);
    }
    void Update()
    {
        // This is set every frame, so it follows the menu and Mudo.
        if (a) a.mute = Menu.EnMenu || Mudo;
    }
}
