using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// Bruma de noche y rayos de luz en las ventanas:
///  - Una nube de partículas pegada al suelo alrededor de la cámara, cuando hay luna y se
///    está fuera de casa (o en el menú). Toma el color de la niebla.
///  - Por cada ventana, una cuña de láminas cruzadas que sale en la dirección de su luz y se
///    desvanece hacia fuera. Se ve cerca de la ventana, con la luz encendida y sin luna.
public class LuzCine : MonoBehaviour
{
	public Guion guion;
	public Texture2D mancha;          // la textura de la nube de bruma
	public Light[] ventanas;          // luces de ventana
	readonly List<(Light luz, MeshRenderer mr, Material mat)> rayos = new List<(Light, MeshRenderer, Material)>();
	/// <summary>
	/// Built once and shared by every window beam.
	/// </summary>
	static Texture2D rayoTex;

	static Texture2D RayoTex()
	{
		if (rayoTex) return rayoTex;
		rayoTex = new Texture2D(64, 64, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, name = "Rayo" };
		for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
		{
			float fx = (x + .5f) / 64f, fy = (y + .5f) / 64f;
			// más claro junto a la ventana y en el centro, con bordes suaves
			float a = Mathf.Pow(1 - fx, 1.6f) * Mathf.Pow(Mathf.Sin(fy * Mathf.PI), 2) * Mathf.SmoothStep(0, 1, fx * 12);
			rayoTex.SetPixel(x, y, new Color(1, 1, 1, a));
		}
		rayoTex.Apply();
		return rayoTex;
	}

	Material mBruma;
	ParticleSystem bruma;
	float alfaBruma;

	void Start()
	{
		// --- Bruma de noche: nube de partículas en un velo que rueda por el suelo.
		GameObject bo = new GameObject("Bruma_noche");
		bo.transform.SetParent(transform, true);
		bruma = bo.AddComponent<ParticleSystem>();
		// Starts stopped and empty. LateUpdate plays it only when the mist should show.
		bruma.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		var main = bruma.main;
		main.loop = true;
		main.startLifetime = new ParticleSystem.MinMaxCurve(16, 26);
		main.startSpeed = 0f;
		main.startSize = new ParticleSystem.MinMaxCurve(7, 12);
		main.startRotation = new ParticleSystem.MinMaxCurve(0, 6.28f);
		// In world space, puffs stay put while the emitter follows the camera.
		main.simulationSpace = ParticleSystemSimulationSpace.World;
		main.maxParticles = 30;
		main.startColor = Color.white;
		// Prewarm fills the cloud at once. At 1.4/s with 16–26 s lifetimes the steady count is
		// about 29, just under the 30 cap.
		main.playOnAwake = false; main.prewarm = true;
		var shape = bruma.shape;
		shape.shapeType = ParticleSystemShapeType.Box;
		shape.scale = new Vector3(46, 0.6f, 46);          // el velo alrededor de la cámara
		var em = bruma.emission;
		em.rateOverTime = 1.4f;
		var vel = bruma.velocityOverLifetime;              // el manto se mece con el viento
		vel.enabled = true;
		vel.space = ParticleSystemSimulationSpace.World;
		vel.x = new ParticleSystem.MinMaxCurve(0.08f, 0.30f);
		vel.y = new ParticleSystem.MinMaxCurve(0f, 0f);
		vel.z = new ParticleSystem.MinMaxCurve(-0.12f, 0.12f);
		var col = bruma.colorOverLifetime;
		col.enabled = true;
		Gradient g = new Gradient();
		g.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
			new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, .3f), new GradientAlphaKey(1, .7f), new GradientAlphaKey(0, 1) });
		col.color = g;
		var pr = bo.GetComponent<ParticleSystemRenderer>();
		var sh = Shader.Find("Universal Render Pipeline/Particles/Unlit");
		mBruma = new Material(sh ? sh : Shader.Find("Sprites/Default")) { name = "Bruma" };
		// Blend 5/10 are SrcAlpha/OneMinusSrcAlpha, with no depth writes, for alpha-blended
		// transparency.
		mBruma.SetFloat("_Surface", 1); mBruma.SetFloat("_Blend", 0);   // alfa
		mBruma.SetFloat("_SrcBlend", 5); mBruma.SetFloat("_DstBlend", 10); mBruma.SetFloat("_ZWrite", 0);
		mBruma.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
		mBruma.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent + 50;
		mBruma.SetTexture("_BaseMap", mancha);
		mBruma.mainTexture = mancha;                       // por si el shader usa _MainTex
		// Invisible until LateUpdate sets the fog-based colour.
		mBruma.SetColor("_BaseColor", new Color(1, 1, 1, 0));
		pr.sharedMaterial = mBruma;
		pr.shadowCastingMode = ShadowCastingMode.Off;
		// maxParticleSize is a screen fraction. 3 lets nearby puffs fill the view.
		pr.minParticleSize = 0f; pr.maxParticleSize = 3f; pr.sortingFudge = 50f;

		// --- Rayos de ventana: cuña de cinco láminas cruzadas, una por ventana.
		if (ventanas != null) foreach (var l in ventanas)
		{
			if (!l) continue;
			// The beam direction is flattened. Lights pointing nearly straight up or down get no
			// beam.
			Vector3 f = l.transform.forward; f.y = 0;
			if (f.sqrMagnitude < .01f) continue;
			f.Normalize();
			// Adding 0.62 down tilts the beam about 32° below horizontal.
			Vector3 dir = (f + Vector3.down * 0.62f).normalized;      // luna alta: caen abriéndose
			Vector3 side = Vector3.Cross(Vector3.up, f);
			GameObject ro = new GameObject("Rayo_ventana");
			ro.transform.SetParent(transform, true);
			// With no rotation and unit scale, world-axis offsets can be used directly as
			// vertices.
			ro.transform.position = l.transform.position;             // vértices con la orientación del mundo
			ro.transform.rotation = Quaternion.identity;
			ro.transform.localScale = Vector3.one;

			var vs = new List<Vector3>(); var cs = new List<Color>(); var uv = new List<Vector2>(); var ts = new List<int>();
			void Lamina(Vector3 a, Vector3 b)
			{
				int i0 = vs.Count;
				vs.Add(a); vs.Add(b);                          // borde de la ventana
				// The outer edge is 35% wider than the window edge and lies 2.6 m along dir.
				vs.Add(b * 1.35f + dir * 2.6f);                // borde exterior, más abierto
				vs.Add(a * 1.35f + dir * 2.6f);
				for (int i = 0; i < 4; i++) cs.Add(Color.white);
				uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
				ts.AddRange(new[] { i0, i0 + 1, i0 + 2, i0, i0 + 2, i0 + 3 });
			}
			// Three upright sheets at -0.22, 0 and 0.22 m, each 0.72 m tall, plus two flat ones at
			// ±0.162 m, each 0.8 m wide. They cross so the beam reads from any side.
			foreach (float s in new[] { -.55f, 0f, .55f }) Lamina(side * .4f * s - Vector3.up * .36f, side * .4f * s + Vector3.up * .36f);
			foreach (float s in new[] { -.45f, .45f }) Lamina(-side * .4f + Vector3.up * .36f * s, side * .4f + Vector3.up * .36f * s);

			Mesh mesh = new Mesh { name = "Rayo_ventana" };
			mesh.SetVertices(vs); mesh.SetColors(cs); mesh.SetUVs(0, uv); mesh.SetTriangles(ts, 0);
			mesh.RecalculateBounds();
			ro.AddComponent<MeshFilter>().sharedMesh = mesh;
			var mr = ro.AddComponent<MeshRenderer>();
			Material m = Guion.MatAditivo(RayoTex(), new Color(1, 1, 1, 0));
			mr.sharedMaterial = m;
			mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
			// Hidden until LateUpdate decides it should show.
			mr.enabled = false;
			rayos.Add((l, mr, m));
		}
	}

	void LateUpdate()
	{
		if (!guion) return;
		Camera cam = Camera.main;
		bool luna = guion.luna && guion.luna.enabled;       // hay luna encendida
		bool fuera = cam && Jugador.I && !Menu.EnMenu && !guion.EstaDentro() && cam.transform.position.y > -0.5f
			&& !(guion.coche && guion.coche.Conduciendo);

		// Bruma: alrededor de la cámara, fuera de casa o en el menú. Nada conduciendo.
		bool viendo = luna && (fuera || Menu.EnMenu);
		if (viendo && cam)
		{
			Vector3 src = cam.transform.position;
			if (Physics.Raycast(src + Vector3.up * 2, Vector3.down, out RaycastHit bajo, 12f, ~0, QueryTriggerInteraction.Ignore)) src.y = bajo.point.y;
			else src.y -= 1.5f;                            // sin suelo debajo: algo más bajo que la cámara
			bruma.transform.position = src + Vector3.up * 0.7f;
			if (!bruma.isPlaying) bruma.Play();
		}
		else if (bruma.isPlaying && alfaBruma <= 0.001f) bruma.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		// A full fade takes about 2.9 s of scaled time.
		alfaBruma = Mathf.MoveTowards(alfaBruma, viendo ? 1f : 0f, Time.deltaTime * 0.35f);
		Color fc = RenderSettings.fogColor;                // el color de la niebla manda
		// Fog colour ×3.2, with a floor so the mist still shows under black fog. Peak alpha is
		// 0.085.
		mBruma.SetColor("_BaseColor", new Color(Mathf.Max(.09f, fc.r * 3.2f), Mathf.Max(.105f, fc.g * 3.2f), Mathf.Max(.135f, fc.b * 3.2f), .085f * alfaBruma));

		// Rayos: con la luz encendida, sin luna y con la cámara a menos de 12 m de la ventana.
		foreach (var (luz, mr, mat) in rayos)
		{
			if (!luz) continue;
			// Full strength at intensity 6 or more. Intensity 3 gives k=0.5 and alpha 0.025.
			float k = luz.enabled && !luna ? Mathf.Clamp01(luz.intensity / 6f) : 0f;
			// 144 = 12², compared against squared distance.
			bool ver = k > .02f && cam && (cam.transform.position - luz.transform.position).sqrMagnitude < 144f;
			// The renderer is only switched when visibility changes.
			if (mr.enabled != ver) mr.enabled = ver;
			if (ver) mat.SetColor("_BaseColor", new Color(luz.color.r, luz.color.g, luz.color.b, 0.05f * k));
		}
	}
}
