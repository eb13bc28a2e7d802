// Stand-in for Unity (not Unity): textures, shaders, materials, renderers and render settings.
// Nothing is drawn; every value set is kept, bounds are computed from the meshes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Nothing here draws: shaders take property lists from a fixed table, renderers copy a shared
    /// material the first time it is read through material or materials, visibility is tested
    /// against active cameras on each read, and screenshots are written as black PNG files.
    /// </summary>
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum SpriteMeshType { FullRect = 0 }
    public enum MaterialGlobalIlluminationFlags { None = 0, EmissiveIsBlack = 4 }
    public enum FogMode { ExponentialSquared = 3 }
    public enum LineAlignment { View = 0 }

    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        readonly TextureFormat formato;
        internal Color32[] px;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; formato = textureFormat; px = new Color32[width * height];
        }

        // hueco en blanco de 2x2 para el arte que falta (Resources.Load)
        internal Texture2D(string name) : this(2, 2, TextureFormat.RGBA32, false)
        {
            this.name = name;
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            else { x = Math.Clamp(x, 0, w - 1); y = Math.Clamp(y, 0, h - 1); }
            px[y * w + x] = Ajustar(color);
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < Math.Min(colors.Length, px.Length); i++) px[i] = Ajustar(colors[i]);
        }

        Color32 Ajustar(Color32 c) { if (formato == TextureFormat.RGB24) c.a = 255; return c; }

        /// <summary>
        /// Apply is empty in this stub, while in Unity it uploads the pixel changes to the GPU;
        /// here SetPixel and SetPixels32 take effect in px at once.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public sealed class Sprite : Object
    {
        internal Texture2D texture;
        internal Rect rect;
        internal Vector2 pivot;
        internal float pixelsPerUnit;
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        /// <summary>
        /// extrude and meshType are ignored in this stub, while Unity uses them to build the sprite
        /// mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
            => Create(texture, rect, pivot, pixelsPerUnit);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> porNombre = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, float> globales = new Dictionary<string, float>();
        const string Superficie = "_BaseMap,_BaseColor,_Cutoff,_Surface,_Blend,_AlphaClip,_SrcBlend,_DstBlend,_ZWrite,_Cull,_QueueOffset,_MainTex,_Color";
        static readonly Dictionary<string, string> propiedades = new Dictionary<string, string>
        {
            ["Universal Render Pipeline/Lit"] = Superficie + ",_Smoothness,_Metallic,_MetallicGlossMap,_SpecColor,_SpecGlossMap,_BumpMap,_BumpScale,_OcclusionMap,_OcclusionStrength,_EmissionColor,_EmissionMap,_ReceiveShadows,_WorkflowMode,_Parallax,_ParallaxMap",
            ["Universal Render Pipeline/Unlit"] = Superficie,
            ["Universal Render Pipeline/Particles/Unlit"] = Superficie + ",_EmissionColor,_EmissionMap,_ColorMode,_SoftParticlesEnabled",
            ["Sprites/Default"] = "_MainTex,_Color,_RendererColor,_Flip,_AlphaTex,_EnableExternalAlpha",
        };

        internal HashSet<string> props;   // null: sombreador sin tabla conocida
        internal int cola = 2000;
        internal string texturaPrincipal = "_MainTex";

        Shader() { }

        /// <summary>
        /// Find never gives null in this stub: an unknown name yields a new shader with no property
        /// table. Unity gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (porNombre.TryGetValue(name, out var s) && s) return s;   // Host.Reset destruye los assets
            s = new Shader { name = name };
            if (propiedades.TryGetValue(name, out var lista)) s.props = new HashSet<string>(lista.Split(','));
            if (name.StartsWith("Universal Render Pipeline/")) s.texturaPrincipal = "_BaseMap";
            if (name == "Sprites/Default") s.cola = 3000;
            return porNombre[name] = s;
        }

        public static void SetGlobalFloat(string name, float value) => globales[name] = value;
        /// <summary>
        /// Always true in this stub, while Unity reports whether the shader can run on the current
        /// hardware.
        /// </summary>
        public bool isSupported => true;
    }

    public class Material : Object
    {
        Dictionary<string, Color> colores = new Dictionary<string, Color>();
        Dictionary<string, float> numeros = new Dictionary<string, float>();
        Dictionary<string, Texture> texturas = new Dictionary<string, Texture>();
        Dictionary<string, Vector4> vectores = new Dictionary<string, Vector4>();
        Dictionary<string, Vector2> escalas = new Dictionary<string, Vector2>();
        Dictionary<string, string> etiquetas = new Dictionary<string, string>();
        Dictionary<string, bool> pasadas = new Dictionary<string, bool>();
        HashSet<string> claves = new HashSet<string>();
        int cola = -1;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; cola = source.cola;
            globalIlluminationFlags = source.globalIlluminationFlags;
            colores = new Dictionary<string, Color>(source.colores); numeros = new Dictionary<string, float>(source.numeros);
            texturas = new Dictionary<string, Texture>(source.texturas); vectores = new Dictionary<string, Vector4>(source.vectores);
            escalas = new Dictionary<string, Vector2>(source.escalas); etiquetas = new Dictionary<string, string>(source.etiquetas);
            pasadas = new Dictionary<string, bool>(source.pasadas); claves = new HashSet<string>(source.claves);
        }

        internal override void AfterClone()
        {
            colores = new Dictionary<string, Color>(colores); numeros = new Dictionary<string, float>(numeros);
            texturas = new Dictionary<string, Texture>(texturas); vectores = new Dictionary<string, Vector4>(vectores);
            escalas = new Dictionary<string, Vector2>(escalas); etiquetas = new Dictionary<string, string>(etiquetas);
            pasadas = new Dictionary<string, bool>(pasadas); claves = new HashSet<string>(claves);
        }

        public Shader shader { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public int renderQueue { get => cola >= 0 ? cola : shader ? shader.cola : 2000; set => cola = value; }
        string Principal => shader ? shader.texturaPrincipal : "_MainTex";
        public Texture mainTexture { get => GetTexture(Principal); set => SetTexture(Principal, value); }

        /// <summary>
        /// For a shader outside the table, this stub answers from the values set on this material.
        /// Unity checks only the properties the shader declares, so setting a value does not make
        /// one appear there.
        /// </summary>
        public bool HasProperty(string name)
        {
            if (shader && shader.props != null) return shader.props.Contains(name);
            return colores.ContainsKey(name) || numeros.ContainsKey(name) || texturas.ContainsKey(name) || vectores.ContainsKey(name);
        }

        public void SetColor(string name, Color value) => colores[name] = value;
        /// <summary>
        /// A colour that was never set gives fixed defaults in this stub: white for the base
        /// colours, black for emission, and otherwise all zeros. Unity returns the shader's own
        /// default.
        /// </summary>
        public Color GetColor(string name)
        {
            if (colores.TryGetValue(name, out var c)) return c;
            if (name == "_BaseColor" || name == "_Color") return Color.white;
            return name == "_EmissionColor" ? Color.black : default;
        }
        public void SetFloat(string name, float value) => numeros[name] = value;
        public void SetInt(string name, int value) => numeros[name] = value;
        public void SetVector(string name, Vector4 value) => vectores[name] = value;
        public void SetTexture(string name, Texture value) => texturas[name] = value;
        public Texture GetTexture(string name) => texturas.TryGetValue(name, out var t) ? t : null;
        public void SetTextureScale(string name, Vector2 value) => escalas[name] = value;
        public void EnableKeyword(string keyword) => claves.Add(keyword);
        public void SetOverrideTag(string tag, string val) => etiquetas[tag] = val;
        public void SetShaderPassEnabled(string passName, bool enabled) => pasadas[passName] = enabled;
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> valores = new Dictionary<string, object>();
        public MaterialPropertyBlock() { }
        public void SetColor(string name, Color value) => valores[name] = value;
        public void SetFloat(string name, float value) => valores[name] = value;
        public void SetVector(string name, Vector4 value) => valores[name] = value;
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        HashSet<Material> propias = new HashSet<Material>();          // copias hechas por .material/.materials
        Dictionary<int, Dictionary<string, object>> bloques = new Dictionary<int, Dictionary<string, object>>();

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        internal override void AfterClone()
        {
            mats = (Material[])mats.Clone();
            propias = new HashSet<Material>();
            var b = new Dictionary<int, Dictionary<string, object>>();
            foreach (var kv in bloques) b[kv.Key] = new Dictionary<string, object>(kv.Value);
            bloques = b;
        }

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set => mats = value == null ? new Material[0] : (Material[])value.Clone();
        }
        public Material material => mats.Length > 0 ? Propia(0) : null;
        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) Propia(i); return (Material[])mats.Clone(); }
            set => sharedMaterials = value;
        }

        Material Propia(int i)
        {
            // como Unity: la primera lectura copia el material compartido para este renderer
            if (mats[i] && !propias.Contains(mats[i]))
            {
                mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
                propias.Add(mats[i]);
            }
            return mats[i];
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) bloques.Remove(materialIndex);
            else bloques[materialIndex] = new Dictionary<string, object>(properties.valores);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => GetPropertyBlock(dest, -1);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            dest.valores = bloques.TryGetValue(materialIndex, out var b) ? new Dictionary<string, object>(b) : new Dictionary<string, object>();
        }

        internal virtual Mesh MallaLocal => GetComponent<MeshFilter>()?.sharedMesh;
        public Bounds localBounds { get { var m = MallaLocal; return m ? m.bounds : default; } }
        public virtual Bounds bounds
        {
            get { var m = MallaLocal; return m ? WorldGeom.Mundo(transform, m.bounds) : new Bounds(transform.position, Vector3.zero); }
        }

        /// <summary>
        /// In this stub the value is worked out on each read by testing the bounds against every
        /// active camera. Unity sets it from the cameras that actually rendered the renderer.
        /// </summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || forceRenderingOff || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (var c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.Ve(b)) return true;
                return false;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { get; set; }
        internal override Mesh MallaLocal => sharedMesh;
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] puntos = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public AnimationCurve widthCurve { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public int positionCount { get => puntos.Length; set => Array.Resize(ref puntos, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => puntos[index] = position;

        public override Bounds bounds
        {
            get
            {
                if (puntos.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 P(int i) => useWorldSpace ? puntos[i] : transform.TransformPoint(puntos[i]);
                var b = new Bounds(P(0), Vector3.zero);
                for (int i = 1; i < puntos.Length; i++) b.Encapsulate(P(i));
                return b;
            }
        }
    }

    public sealed class ReflectionProbe : Behaviour
    {
        static int renders;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public int RenderProbe() => ++renders;
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
    }

    public static class ScreenCapture
    {
        // No se dibuja nada: la captura es una imagen negra del tamaño de la pantalla.
        public static void CaptureScreenshot(string filename)
        {
            try
            {
                using var f = File.Create(Path.GetFullPath(filename));
                WorldPng.Escribir(f, Screen.width, Screen.height, null);
            }
            catch (Exception e) { Debug.LogError("Failed to store screen shot (" + filename + "): " + e.Message); }
        }
    }

    // Codificador PNG mínimo (RGBA de 8 bits, sin filtros) y CRC-32.
    internal static class WorldPng
    {
        static readonly uint[] tabla = CrearTabla();
        static uint[] CrearTabla()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        internal static uint Crc(byte[] datos, int desde, int cuantos, uint c = 0xFFFFFFFFu)
        {
            for (int i = desde; i < desde + cuantos; i++) c = tabla[(c ^ datos[i]) & 0xFF] ^ (c >> 8);
            return c;
        }

        // px == null: negro opaco. Las filas de la textura van de abajo arriba; las del PNG, al revés.
        internal static void Escribir(Stream s, int w, int h, Color32[] px)
        {
            s.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var cab = new byte[13];
            Be(cab, 0, (uint)w); Be(cab, 4, (uint)h); cab[8] = 8; cab[9] = 6;
            Trozo(s, "IHDR", cab);
            var z = new MemoryStream();
            using (var zl = new ZLibStream(z, CompressionLevel.Fastest, true))
            {
                var fila = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = px != null ? px[y * w + x] : new Color32(0, 0, 0, 255);
                        int o = 1 + x * 4;
                        fila[o] = c.r; fila[o + 1] = c.g; fila[o + 2] = c.b; fila[o + 3] = c.a;
                    }
                    zl.Write(fila);
                }
            }
            Trozo(s, "IDAT", z.ToArray());
            Trozo(s, "IEND", new byte[0]);
        }

        static void Be(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Trozo(Stream s, string tipo, byte[] datos)
        {
            var b = new byte[12 + datos.Length];
            Be(b, 0, (uint)datos.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)tipo[i];
            Buffer.BlockCopy(datos, 0, b, 8, datos.Length);
            Be(b, 8 + datos.Length, Crc(b, 4, 4 + datos.Length) ^ 0xFFFFFFFFu);
            s.Write(b);
        }
    }
}
