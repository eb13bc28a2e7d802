/*
 * Keeps a cloud of floating dust motes in front of the main camera and plays occasional positional
 * creaks and wind gusts. Start builds the particle system as a child object, configures it and
 * loads the clips. Update then moves the emitter with the camera each frame, emits only while the
 * camera is inside the casa bounds, and dims the motes with the scene's ambient light. Creaks and
 * gusts run on separate timers and are played by Sonido on throwaway objects.
 */
using UnityEngine;

public class Ambiente : MonoBehaviour
{
    public Material motaMat;
    public Bounds casa; // zona cerrada de la casa
    ParticleSystem polvo;
    float sigCrujido, sigRacha;
    AudioClip[] crujidos;
    AudioClip racha;

    void Start()
    {
        var pol = new GameObject("Polvo_aire");
        pol.transform.SetParent(transform, false);
        polvo = pol.AddComponent<ParticleSystem>();
        // The new system is stopped and emptied here so it stays idle while being configured and
        // only starts at the Play() call below.
        polvo.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = polvo.main;
        main.loop = true;
        main.startLifetime = new ParticleSystem.MinMaxCurve(9f, 16f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.005f, 0.03f); // casi quietas, al aire
        main.startSize = new ParticleSystem.MinMaxCurve(0.004f, 0.011f);
        // World space lets the motes stay in place in the air while the emitter follows the
        // camera.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 500;
        main.gravityModifier = -0.002f; // flotan muy despacio
        main.startColor = new Color(0.85f, 0.8f, 0.7f, 0.3f);
        var shape = polvo.shape;
        shape.shapeType = ParticleSystemShapeType.Box;
        shape.scale = new Vector3(5f, 2.2f, 5f); // volumen en torno a la cámara
        var emis = polvo.emission;
        emis.rateOverTime = 0f; // hasta saber si se está DENTRO
        var noise = polvo.noise; // desplazamiento lento y continuo, no una línea recta
        noise.enabled = true;
        noise.strength = 0.04f;
        noise.frequency = 0.25f;
        noise.scrollSpeed = 0.05f;
        var ylife = polvo.colorOverLifetime;
        ylife.enabled = true; // nacen y mueren disueltas
        var g = new Gradient();
        // Alpha rises from 0 to 1 over the first quarter of each mote's life, holds, and falls
        // back to 0 over the last quarter.
        g.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.25f), new GradientAlphaKey(1f, 0.75f), new GradientAlphaKey(0f, 1f) });
        ylife.color = g;
        var rnd = pol.GetComponent<ParticleSystemRenderer>();
        rnd.sharedMaterial = motaMat;
        rnd.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        polvo.Play();

        crujidos = new AudioClip[] { Resources.Load<AudioClip>("Sonidos/crujido_1"),
            Resources.Load<AudioClip>("Sonidos/crujido_2"), Resources.Load<AudioClip>("Sonidos/crujido_3") };
        racha = Resources.Load<AudioClip>("Sonidos/racha_viento");
        if (!racha) racha = Resources.Load<AudioClip>("Sonidos/viento_noche");
        // The first creak comes 90 to 200 s after start and the first gust at 40 s; Update
        // reschedules both after that.
        sigCrujido = Time.time + Random.Range(90f, 200f);
        sigRacha = Time.time + 40f;
    }

    void Update()
    {
        Camera cam = Camera.main;
        if (!cam || !polvo) return;
        Vector3 p = cam.transform.position;
        bool dentro = casa.Contains(p);
        // The box emitter is centred 1.5 m ahead of the camera, so the dust fills the view rather
        // than surrounding the head.
        polvo.transform.position = p + cam.transform.forward * 1.5f;
        float luz = RenderSettings.ambientLight.grayscale + RenderSettings.ambientIntensity * 0.1f;
        var main = polvo.main;
        // Alpha is clamped to 0.06–0.32: ambient grayscale 0.1 with intensity 1 gives luz 0.2, and
        // 0.2 × 1.6 = 0.32 is the top; very dark scenes bottom out at 0.06.
        main.startColor = new Color(0.85f, 0.8f, 0.7f, Mathf.Clamp(luz * 1.6f, 0.06f, 0.32f));
        var emis = polvo.emission;
        emis.rateOverTime = dentro ? 30f : 0f;

        if (dentro && Time.time > sigCrujido)
        {
            // The timer is reset before the clip and permission checks, so a missing clip or a
            // refusal still waits a full 150 to 320 s.
            sigCrujido = Time.time + Random.Range(150f, 320f);
            AudioClip c = crujidos[Random.Range(0, crujidos.Length)];
            if (c && Raros.Permiso("crujido", 2))
            {
                Vector3 dir = Random.onUnitSphere;
                // Keeps the creak at or above ear height and flattens its vertical spread to 40%.
                dir.y = Mathf.Abs(dir.y) * 0.4f;
                Sonido(c, p + dir.normalized * Random.Range(3f, 6f), Random.Range(0.25f, 0.5f), Random.Range(0.85f, 1.1f));
            }
        }
        if (Time.time > sigRacha && racha)
        {
            sigRacha = Time.time + Random.Range(35f, 80f);
            Vector3 dir = Random.onUnitSphere;
            dir.y = 0.2f;
            // Gusts also play outside, where they are louder (0.4) than inside (0.22).
            Sonido(racha, p + dir.normalized * 4f, dentro ? 0.22f : 0.4f, Random.Range(0.9f, 1.1f));
        }
    }

    static void Sonido(AudioClip c, Vector3 pos, float vol, float tono)
    {
        var go = new GameObject("Amb_" + c.name);
        go.transform.position = pos;
        var a = go.AddComponent<AudioSource>();
        a.clip = c;
        a.volume = vol;
        a.pitch = tono;
        a.spatialBlend = 1f;
        a.minDistance = 2f;
        a.maxDistance = 25f;
        a.Play();
        // Playback time scales with 1/pitch: a 2 s clip at pitch 0.8 lasts 2.5 s, so the object is
        // destroyed after 2.7 s.
        Destroy(go, c.length / tono + 0.2f);
    }
}
