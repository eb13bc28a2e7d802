/*
 * Simulates rain that follows the main camera, using a world-space particle box of streaked drops
 * and three looping sources (outside, roof, car) that are faded and low-pass filtered by where the
 * camera is. Poner sets a target intensity that LateUpdate approaches. Each frame, LateUpdate
 * tests for a roof, the Interiores boxes and surrounding walls, picks a zone, and eases volumes
 * and cutoff toward that zone's values. In a storm it starts Rayo, which flashes a light and then
 * plays thunder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>Lluvia: gotas alrededor de la cámara y sonido según dónde esté el jugador (fuera, a cubierto, dentro, sótano, ático o en la camioneta), con relámpagos y truenos si hay tormenta.</summary>
public class Lluvia : MonoBehaviour
{
    public static Lluvia I;
    /// <summary>
    /// This list is static and is never cleared here; any point inside one of these boxes counts as
    /// indoors, even without a roof hit.
    /// </summary>
    public static readonly List<Bounds> Interiores = new List<Bounds>();   // recintos donde no llueve
    public float Intensidad => intensidad;
    static public float Amb = 1f;                  // volumen de los sonidos de ambiente (de las preferencias)
    ParticleSystem ps;                            // las gotas
    AudioSource fuera, tejado, coche, trueno;
    Light relampago;
    float intensidad, objetivo;
    bool tormenta;
    float sigRayo;
    Coche camioneta;
    bool dentroAntes;
    float aflojaHasta;
    float corte = 22000f;
    string zona = "fuera";
    float afloja = 1f, aflojaA = 1f;

    void Awake()
    {
        I = this;
        var go = new GameObject("Gotas");
        go.transform.SetParent(transform, false); ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var m = ps.main; m.loop = true; m.startLifetime = 1.4f; m.startSpeed = 0; m.startSize = .018f; m.maxParticles = 6000; m.simulationSpace = ParticleSystemSimulationSpace.World;
        m.startColor = new Color(.75f, .8f, .85f, .35f); m.playOnAwake = false;
        var v = ps.velocityOverLifetime; v.enabled = true; v.space = ParticleSystemSimulationSpace.World;
        v.x = new ParticleSystem.MinMaxCurve(-.6f, -.3f); v.y = new ParticleSystem.MinMaxCurve(-14, -11); v.z = new ParticleSystem.MinMaxCurve(.1f, .4f);
        // The emitter box is 26 m square and sits 11 m above the camera; with vertical speeds of
        // 11–14 m/s and a 1.4 s lifetime, drops fall roughly 15–20 m before dying.
        var s = ps.shape; s.shapeType = ParticleSystemShapeType.Box; s.scale = new Vector3(26, .1f, 26); s.position = new Vector3(0, 11, 0);   // caja sobre la cámara
        var em = ps.emission; em.rateOverTime = 0f;
        var col = ps.collision; col.enabled = false; col.type = ParticleSystemCollisionType.World; col.mode = ParticleSystemCollisionMode.Collision3D; col.quality = ParticleSystemCollisionQuality.Low; col.lifetimeLoss = 1f; col.radiusScale = .5f; col.collidesWith = ~0;
        var vm = go.GetComponent<ParticleSystemRenderer>(); vm.renderMode = ParticleSystemRenderMode.Stretch; vm.velocityScale = .045f; vm.lengthScale = 1;   // las gotas se ven estiradas cayendo
        var sh = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        if (sh)
        {
            var mat = new Material(sh);
            // Blend values 5 and 10 are SrcAlpha and OneMinusSrcAlpha, with depth writes off,
            // which gives ordinary transparent blending; if the shader isn't found, the renderer
            // keeps its default material.
            mat.SetFloat("_Surface", 1); mat.SetFloat("_Blend", 0); mat.SetFloat("_SrcBlend", 5); mat.SetFloat("_DstBlend", 10); mat.SetFloat("_ZWrite", 0);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT"); mat.renderQueue = 3000;
            mat.SetColor("_BaseColor", new Color(.8f, .85f, .9f, .35f));
            vm.sharedMaterial = mat;
        }
        fuera = Fuente("lluvia_fuera");
        tejado = Fuente("lluvia_tejado");
        coche = Fuente("lluvia_coche");
        trueno = gameObject.AddComponent<AudioSource>(); trueno.playOnAwake = false;
        trueno.clip = Resources.Load<AudioClip>("Sonidos/trueno");
        relampago = new GameObject("Relampago").AddComponent<Light>();
        relampago.transform.SetParent(transform, false);
        relampago.type = LightType.Directional; relampago.transform.rotation = Quaternion.Euler(55, 30, 0);
        relampago.color = new Color(.75f, .82f, 1f); relampago.intensity = 0; relampago.shadows = LightShadows.None;
        relampago.enabled = false;
    }

    AudioSource Fuente(string n)
    {
        var go = new GameObject("Lluvia_" + n);
        go.transform.SetParent(transform, false);
        var a = go.AddComponent<AudioSource>();
        a.clip = Resources.Load<AudioClip>("Sonidos/" + n);
        a.loop = true; a.volume = 0; a.playOnAwake = false;
        go.AddComponent<AudioLowPassFilter>().cutoffFrequency = 22000;
        return a;
    }

    public string Diag()
    {
        return string.Format("zona={0} fuera={1:0.00} tejado={2:0.00} coche={3:0.00} corte={4:0} Hz gotas={5}", zona, fuera.volume, tejado.volume, coche.volume, corte, ps.particleCount);
    }

    static bool EnInterior(Vector3 p)
    {
        foreach (var b in Interiores) if (b.Contains(p)) return true;
        return false;
    }

    /// <summary>Paredes en al menos 5 de 8 direcciones a menos de 15 m.</summary>
    static bool Encerrado(Vector3 p)
    {
        int n = 0;
        for (int i = 0; i < 8; i++)
        {
            Vector3 dir = Quaternion.Euler(0, i * 45f, 0) * Vector3.forward;
            if (Physics.Raycast(p, dir, 15f, ~0, QueryTriggerInteraction.Ignore)) n++;
        }
        return n >= 5;
    }

    /// <summary>
    /// For seg seconds the volume multiplier afloja heads toward cuanto at 0.6/s, then back to 1 at
    /// 0.14/s; e.g. Aflojar(0.3, 5, …) starting from 1 reaches 0.3 after about 1.2 s and recovers
    /// about 5 s after the window ends.
    /// </summary>
    public void Aflojar(float cuanto, float seg, float vuelta)
    {
        aflojaA = cuanto;
        aflojaHasta = Time.time + seg;
    }

    public void Poner(float i, bool conTormenta = false)
    {
        // LateUpdate eases the intensity toward this target at 0.25/s, so going from 0 to 1 takes
        // 4 s; every call also pushes the next lightning 8–20 s out.
        objetivo = Mathf.Clamp01(i);
        tormenta = conTormenta;
        sigRayo = Time.time + Random.Range(8f, 20f);
        if (objetivo > 0)
        {
            if (!ps.isPlaying) ps.Play();
            foreach (var a in new[] { fuera, tejado, coche })
                if (a.clip && !a.isPlaying) a.Play();
        }
    }

    void LateUpdate()
    {
        var cam = Camera.main;
        if (!cam) return;
        if (!camioneta) camioneta = Object.FindFirstObjectByType<Coche>();
        intensidad = Mathf.MoveTowards(intensidad, objetivo, Time.deltaTime * 0.25f);
        transform.position = cam.transform.position;
        var em = ps.emission;
        if (intensidad <= 0.001f && objetivo <= 0 && ps.isPlaying) ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        bool enCoche = camioneta && camioneta.Conduciendo;
        // Roof test: anything within 6 m straight up from just above the camera; it is skipped
        // while driving, because the car has its own zone.
        bool cubierto = !enCoche && Physics.Raycast(cam.transform.position + Vector3.up * 0.3f, Vector3.up, 6f, ~0, QueryTriggerInteraction.Ignore);   // techo encima
        // The saved preference is scaled so that its default of 0.7 maps to 1; e.g. 0.35 gives
        // 0.5, and anything from 0.7 up clamps to 1.
        Amb = Mathf.Clamp01(PlayerPrefs.GetFloat("vol_ambiente", 0.7f) / 0.7f);
        // SmoothStep clamps the stretched Perlin value to 0–1, so the swell factor stays between
        // 0.45 and 1.
        float ola = Mathf.Lerp(0.45f, 1f, Mathf.SmoothStep(0, 1, Mathf.PerlinNoise(Time.time * 0.035f, 4.2f) * 1.3f - 0.15f));   // la lluvia sube y baja sola
        afloja = Mathf.MoveTowards(afloja, Time.time < aflojaHasta ? aflojaA : 1f, Time.deltaTime * (Time.time < aflojaHasta ? 0.6f : 0.14f));
        // At full intensity, with swell, Amb and afloja all at 1, this is 0.5, so outdoors the
        // outside source targets 0.75×0.5 = 0.375.
        float vol = intensidad * 0.5f * ola * Amb * afloja;
        em.rateOverTime = cubierto || enCoche ? 0f : 2600f * intensidad;
        // Drops are cleared only on the frame that cover begins, so drops in flight vanish once
        // when going under a roof or into the car.
        if ((cubierto || enCoche) && ps.particleCount > 0 && !dentroAntes) ps.Clear();
        dentroAntes = cubierto || enCoche;
        Vector3 pos = cam.transform.position;
        // Emission above used only the roof ray; here, being inside an Interiores box, or under a
        // roof with walls on at least 5 of 8 sides, upgrades the zone to indoors and marks it as
        // covered.
        bool dentro = EnInterior(pos) || cubierto && Encerrado(pos + Vector3.up * 0.1f);
        if (dentro) cubierto = true;
        bool sotano = dentro && pos.y < -0.6f;
        bool atico = dentro && pos.y > 3f;
        zona = enCoche ? "camioneta" : !cubierto ? "fuera" : !dentro ? "a cubierto" : sotano ? "sótano" : atico ? "ático" : "dentro";
        float volFuera = enCoche ? 0.1f : !cubierto ? 0.75f : !dentro ? 0.35f : sotano ? 0.02f : atico ? 0.1f : 0.07f;
        float volTejado = enCoche ? 0f : !cubierto ? 0f : !dentro ? 0.3f : sotano ? 0.05f : atico ? 0.45f : 0.16f;
        float corteObj = enCoche ? 1400f : !cubierto ? 7500f : !dentro ? 3500f : sotano ? 500f : atico ? 2200f : 1100f;
        Hacia(fuera, volFuera * vol);
        Hacia(tejado, volTejado * vol);
        Hacia(coche, enCoche ? 0.7f * vol : 0f);
        // Exponential easing at rate 4/s closes about 63% of the gap to the target cutoff in each
        // quarter second.
        corte = Mathf.Lerp(corte, corteObj, 1 - Mathf.Exp(-Time.deltaTime * 4f));
        var filtroFuera = fuera.GetComponent<AudioLowPassFilter>();
        if (filtroFuera) filtroFuera.cutoffFrequency = corte;
        var filtroTejado = tejado.GetComponent<AudioLowPassFilter>();
        if (filtroTejado) filtroTejado.cutoffFrequency = sotano ? 700f : atico ? 9000f : 4500f;
        if (tormenta && intensidad > 0.5f && Time.time > sigRayo)
        {
            sigRayo = Time.time + Random.Range(25f, 55f);
            // Rayo receives the covered flag, which dims both the flash and the thunder under a
            // roof; later strikes follow every 25–55 s.
            StartCoroutine(Rayo(cubierto));
        }
    }

    void Hacia(AudioSource a, float vol)
    {
        if (a) a.volume = Mathf.MoveTowards(a.volume, vol, Time.deltaTime * 1.6f);
    }

    IEnumerator Rayo(bool dentro)
    {
        relampago.enabled = true;
        float pico = dentro ? 0.6f : 1.6f;
        foreach (var (luz, dura) in new[] { (pico, 0.06f), (0f, 0.08f), (pico * 0.7f, 0.12f), (0f, 0f) })
        {
            relampago.intensity = luz;
            yield return new WaitForSeconds(dura);
        }
        relampago.enabled = false;
        // Thunder follows the flash by 1.2–3.5 s, with a slightly randomised pitch.
        yield return new WaitForSeconds(Random.Range(1.2f, 3.5f));   // el trueno llega después
        if (trueno && trueno.clip)
        {
            trueno.pitch = Random.Range(0.85f, 1.05f);
            trueno.PlayOneShot(trueno.clip, dentro ? 0.6f : 0.9f);
        }
    }
}
