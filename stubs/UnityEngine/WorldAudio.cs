// Stand-in for Unity (not Unity): audio without sound. An AudioSource plays its clip for the clip's
// length over unscaled time (pitch changes the rate; the listener's pause holds it), filters keep values.
using System;
using Unity.Collections;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1 }
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2 }

    public sealed class AudioClip : Object
    {
        internal int frecuencia = 44100, canales = 1, muestras;

        // hueco en blanco para el sonido que falta (Resources.Load)
        internal AudioClip(string name, float length = 1f) { this.name = name; muestras = (int)Math.Round(length * frecuencia); }

        public float length => (float)muestras / frecuencia;
        public int samples => muestras;
        public int channels => canales;
        public bool GetData(float[] data, int offsetSamples) { Array.Clear(data); return true; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool sonando;
        float reloj0, pos0, pendiente, tono = 1f;
        bool sinPausa;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public int priority { get; set; } = 128;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get => sinPausa; set { Fijar(); sinPausa = value; reloj0 = Reloj; } }
        public float pitch { get => tono; set { Fijar(); tono = value; } }

        internal override void AfterClone()
        {
            sonando = false; pendiente = 0f;
            if (playOnAwake && clip && gameObject.activeInHierarchy) Play();
        }

        float Reloj => sinPausa ? Time.unscaledTime : AudioListener.Reloj;
        // segundos del clip ya sonados (negativo mientras espera un PlayDelayed)
        float Posicion => sonando ? pos0 + (Reloj - reloj0) * Mathf.Abs(tono) : pendiente;
        void Fijar() { if (sonando) { pos0 = Posicion; reloj0 = Reloj; } }

        public bool isPlaying => sonando && clip && (loop || Posicion < clip.length);

        public float time
        {
            get
            {
                if (!sonando) return pendiente;
                if (!isPlaying || clip.length <= 0f) return 0f;
                float p = Mathf.Max(0f, Posicion);
                return loop ? p % clip.length : p;
            }
            set { if (isPlaying) { pos0 = value; reloj0 = Reloj; } else { sonando = false; pendiente = value; } }
        }
        public int timeSamples => clip ? (int)(time * clip.frecuencia) : 0;

        public void Play()
        {
            if (!clip) return;
            pos0 = pendiente; pendiente = 0f; reloj0 = Reloj; sonando = true;
        }
        public void PlayDelayed(float delay) { Play(); if (sonando) pos0 -= delay * Mathf.Abs(tono); }
        public void Stop() { sonando = false; pendiente = 0f; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples);
    }

    public sealed class AudioListener : Behaviour
    {
        static bool pausa;
        static float pausado, desde;
        public static float volume { get; set; } = 1f;
        public static bool pause
        {
            get => pausa;
            set
            {
                if (value == pausa) return;
                if (value) desde = Time.unscaledTime; else pausado += Time.unscaledTime - desde;
                pausa = value;
            }
        }
        // tiempo sin escalar que no cuenta lo que el oyente estuvo en pausa
        internal static void Reset() { pausa = false; pausado = desde = 0f; volume = 1f; }
        internal static float Reloj => (pausa ? desde : Time.unscaledTime) - pausado;
    }

    public sealed class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }
    public sealed class AudioHighPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }
    public sealed class AudioDistortionFilter : Behaviour { public float distortionLevel { get; set; } = 0.5f; }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
        public static AudioSpeakerMode speakerMode => AudioSpeakerMode.Stereo;
    }

    // Captura del audio mezclado: aquí la mezcla es silencio.
    public static class AudioRenderer
    {
        public static bool Start() => true;
        public static bool Stop() => true;
        public static int GetSampleCountForCaptureFrame() => AudioSettings.outputSampleRate / (Time.captureFramerate > 0 ? Time.captureFramerate : 60);
        public static bool Render(NativeArray<float> buffer) => true;
    }

    public static class Microphone
    {
        public static string[] devices => new string[0];
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) => null;
        public static void End(string deviceName) { }
        public static int GetPosition(string deviceName) => 0;
    }
}
