using TMPro;
using UnityEngine;
using System.Collections;

// Una cinta coleccionable: al usarla muestra su texto del archivo y
// reproduce su grabación. Oírla entera cuenta para el logro de las cintas.
public class CintaElias : Coleccionable
{
    AudioSource voz;
    Coroutine sonando;
    bool entera;            // la oyó del tirón, sin saltarla

    public override void Usar()
    {
        var dato = Archivo.De(id);
        if (dato == null || !Visor.I || Visor.I.Mirando) return;
        // This is checked before Apuntar so a new tape counts itself once. With 3 found, it shows
        // 4/N.
        bool nueva = !Archivo.Tiene(id);
        string texto = (Idioma.Ingles ? dato.en : dato.es)
                     + "\n\n<alpha=#77>" + (Idioma.Ingles ? "Archive " : "Archivo ")
                     + (Archivo.Encontrados + (nueva ? 1 : 0)) + "/" + Archivo.Datos.Length;
        // The tape is recorded as found only after the viewer accepts it.
        if (!Visor.I.Mostrar(this, texto, Dejar)) return;       // el visor no la ha aceptado
        Archivo.Apuntar(id);
        if (sonando != null) StopCoroutine(sonando);
        sonando = StartCoroutine(Sonar(dato));
    }

    IEnumerator Sonar(Archivo.C d)
    {
        // su propio AudioSource, sin posición en el espacio
        if (!voz) { voz = gameObject.AddComponent<AudioSource>(); voz.spatialBlend = 0; voz.playOnAwake = false; }
        // el mismo volumen que la voz del narrador
        voz.volume = Narrador.I && Narrador.I.voz ? Narrador.I.voz.volume : 1f;
        entera = false;
        var clic = Resources.Load<AudioClip>("Sonidos/cassette_play");
        if (clic) voz.PlayOneShot(clic, 0.8f);
        yield return new WaitForSeconds(1.1f);
        var clip = Guion.Voz(d.voz);
        if (!clip) yield break;
        voz.clip = clip;
        voz.Play();
        // Una cinta es una reproducción entera: no se da por oída hasta que acaba de verdad.
        // `t` solo crece cuando la voz suena; si se para sin pausa, se abandona.
        float t = 0f, espera = 0f;
        // The 0.15 s margin covers the last frames, which may end after isPlaying turns false.
        while (t < clip.length - 0.15f)
        {
            if (voz.isPlaying && !AudioListener.pause && !Menu.Pausado)
            {
                // Unscaled time ignores time scale. Taking the maximum with voz.time lets a jump
                // ahead count.
                t = Mathf.Max(t + Time.unscaledDeltaTime, voz.time);
                espera = 0f;
            }
            else if (!AudioListener.pause && !Menu.Pausado)
            {
                // Playback that stops after 80% of the clip counts as finished.
                if (t > clip.length * 0.8f) break;         // cola de silencios: casi entera, basta
                espera += Time.unscaledDeltaTime;
                if (espera > 1.5f) yield break;    // se ha parado y no vuelve
            }
            yield return null;
        }
        entera = true;
        // IDs ending in "1" pass 1 and all others pass 2.
        Logros.Marca("cintas", id.EndsWith("1") ? 1 : 2, 3, "cintas");
        if (clic) voz.PlayOneShot(clic, 0.5f);
    }

    // cerrarla o desactivarla corta la grabación
    void Dejar() { if (sonando != null) StopCoroutine(sonando); sonando = null; if (voz) voz.Stop(); }
    /// <summary>
    /// Disabling the object also stops playback.
    /// </summary>
    void OnDisable() { Dejar(); }
}
