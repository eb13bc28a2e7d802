using System.IO;
using UnityEngine;

// Graba una toma de un susto, fotograma a fotograma en PNG y con una pista
// WAV aparte. La grabación empieza poco antes de lanzar el susto y termina
// pasado un rato.
public class GrabadoraSusto : MonoBehaviour
{
    string tipo;
    string dir;
    int frame;
    float t;
    bool lanzado;
    bool grabando;
    Unity.Collections.NativeArray<float> buf;
    System.IO.FileStream wav;
    int muestras;
    /// <summary>
    /// Times in seconds counted from the first LateUpdate. By default, recording starts 1.5 s
    /// before the scare and runs 21.5 s.
    /// </summary>
    float EMPIEZA = 10.5f, SUSTO = 12f, TERMINA = 32f;
    int canales;

    // Solo funciona en el editor y solo si existe Library/TI_video_actual.
    // Ese fichero lleva el tipo de susto y, opcionalmente, la carpeta de
    // salida, separados por "|". Se borra al leerlo. Sin él, en una partida
    // normal no hace nada.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Arrancar()
    {
        string orden = Path.Combine(Directory.GetCurrentDirectory(), "Library", "TI_video_actual");
        if (!Application.isEditor || !File.Exists(orden)) return;
        string[] l = File.ReadAllText(orden).Split('|');
        // The file is removed once read, so the next play session does not record again.
        File.Delete(orden);
        string tipoV = l[0].Trim();
        if (string.IsNullOrEmpty(tipoV)) return;
        Debug.Log("[Video] la grabadora arranca: " + tipoV);
        Guion.ForzarCapitulo = 7;
        var go = new GameObject("GrabadoraSusto");
        DontDestroyOnLoad(go);
        var gr = go.AddComponent<GrabadoraSusto>();
        gr.tipo = tipoV;
        // A second field, if present, replaces the default output folder.
        gr.dir = l.Length > 1 ? l[1].Trim() : Path.Combine(Application.persistentDataPath, "video");
    }

    void Start()
    {
        // With "cinta", recording starts 0.3 s before the scare and lasts until second 50.
        if (tipo == "cinta") { EMPIEZA = 11.7f; SUSTO = 12f; TERMINA = 50f; }
        Directory.CreateDirectory(dir);
        foreach (var f in Directory.GetFiles(dir, "f*.png")) File.Delete(f);  // tomas anteriores fuera
        foreach (var f in Directory.GetFiles(dir, "audio*.wav")) try { File.Delete(f); } catch {}
        // A fixed capture rate makes deltaTime 1/30 s whatever the real speed, so each frame is
        // one PNG. By default 21.5 s gives 645 frames.
        Time.captureFramerate = 30;
        AudioSpeakerMode cm = UnityEngine.AudioSettings.speakerMode;
        // Any speaker mode other than mono is recorded as two channels.
        canales = (cm == AudioSpeakerMode.Mono) ? 1 : 2;
    }

    void LateUpdate()
    {
        // Si el juego está parado sin estar en pausa, se reanuda.
        if (Time.timeScale == 0 && !Menu.Pausado) Time.timeScale = 1f;
        t += Time.deltaTime;
        if (Time.frameCount % 90 == 0)
            Debug.Log(string.Format("[Video] t={0:0.0} escala={1} dt={2:0.000} fotogramas={3} dir={4}",
                                    t, Time.timeScale, Time.deltaTime, frame, dir));
        if (!lanzado && t >= SUSTO)
        {
            lanzado = true;
            var g = FindFirstObjectByType<Guion>();
            if (g) g.ProbarSusto(tipo);
            Debug.Log("[Video] susto lanzado");
        }
        if (!grabando && t >= EMPIEZA)
        {
            grabando = true;
            // El audio se captura con AudioRenderer.
            UnityEngine.AudioRenderer.Start();
            // Pista WAV aparte; la cabecera se rellena al terminar. Si algo
            // falla, se graba sin sonido.
            try {
                wav = new System.IO.FileStream(System.IO.Path.Combine(dir,
                    "audio_" + System.DateTime.Now.Ticks + ".wav"), System.IO.FileMode.Create);
                // 44 zero bytes reserve room for the header written at the end.
                wav.Write(new byte[44], 0, 44);
            } catch (System.Exception e) { Debug.LogWarning("[Video] sin sonido: " + e.Message); wav = null; }
        }
        if (grabando)
        {
            ScreenCapture.CaptureScreenshot(Path.Combine(dir, string.Format("f{0:0000}.png", frame)));
            frame++;
            // The count is per channel, so it is multiplied by the channels; 48000 Hz at 30 fps in
            // stereo gives 3200 floats.
            int muestrasF = UnityEngine.AudioRenderer.GetSampleCountForCaptureFrame() * canales;
            if (muestrasF > 0)
            {
                buf = new Unity.Collections.NativeArray<float>(muestrasF, Unity.Collections.Allocator.Temp);
                if (UnityEngine.AudioRenderer.Render(buf))
                {
                    byte[] bytes = new byte[muestrasF * 2];
                    for (int i = 0; i < muestrasF; i++)
                    { short s = (short)Mathf.Clamp(buf[i] * 32767f, -32768, 32767);
                      bytes[i * 2] = (byte)s; bytes[i * 2 + 1] = (byte)(s >> 8); }
                    // muestras counts single-channel samples, so the data size is muestras * 2
                    // bytes.
                    if (wav != null) { wav.Write(bytes, 0, bytes.Length); muestras += muestrasF; }
                }
                buf.Dispose();
            }
        }
        if (grabando && t >= TERMINA)
        {
            grabando = false;
            UnityEngine.AudioRenderer.Stop();
            int rate = UnityEngine.AudioSettings.outputSampleRate;
            if (wav != null)
            {
                var bw = new System.IO.BinaryWriter(wav);
                wav.Seek(0, System.IO.SeekOrigin.Begin);
                bw.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size is the 36 header bytes after this field plus the data bytes.
                bw.Write(36 + muestras * 2);
                bw.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                bw.Write(16); bw.Write((short)1); bw.Write((short)canales);
                // The byte rate is rate * channels * 2; 48000 Hz stereo gives 192000.
                bw.Write(rate); bw.Write(rate * canales * 2);
                bw.Write((short)(canales * 2)); bw.Write((short)16);
                bw.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                bw.Write(muestras * 2);
                bw.Flush(); wav.Close();
            }
            // A capture rate of 0 returns the game to real time.
            Time.captureFramerate = 0;
            File.WriteAllText(System.IO.Path.Combine(dir, "FIN.txt"), frame + " fotogramas");
            Debug.Log("[Video] toma terminada: " + frame);
            enabled = false;
        }
    }
}
