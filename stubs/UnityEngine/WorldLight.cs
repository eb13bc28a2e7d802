// Stand-in for Unity (not Unity): Light and Camera keep what is set; the camera projects points for real.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum CameraType { Game = 1 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.80208f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float shadowNearPlane { get; set; } = 0.2f;
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
        public Texture cookie { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool allowDynamicResolution { get; set; }
        public CameraType cameraType { get; set; } = CameraType.Game;
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // la primera cámara activa y habilitada con la etiqueta MainCamera
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            depth = other.depth; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask; allowHDR = other.allowHDR; allowMSAA = other.allowMSAA;
            allowDynamicResolution = other.allowDynamicResolution; cameraType = other.cameraType;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
            gameObject.layer = other.gameObject.layer;
        }

        // punto en el espacio de la cámara (sin escala), z hacia delante
        Vector3 Local(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - transform.position);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Local(position);
            float th = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + 0.5f * l.x / (l.z * th * aspect), 0.5f + 0.5f * l.y / (l.z * th), l.z);
        }

        // ¿toca la caja el tronco de visión? (prueba de los seis planos con las ocho esquinas)
        internal bool Ve(Bounds b)
        {
            float ty = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), tx = ty * aspect;
            var k = new Vector3[8];
            for (int i = 0; i < 8; i++)
                k[i] = Local(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
            for (int plano = 0; plano < 6; plano++)
            {
                bool fuera = true;
                foreach (var p in k)
                {
                    float d = plano switch
                    {
                        0 => p.z - nearClipPlane, 1 => farClipPlane - p.z,
                        2 => p.z * tx - p.x, 3 => p.z * tx + p.x,
                        4 => p.z * ty - p.y, _ => p.z * ty + p.y,
                    };
                    if (d >= 0) { fuera = false; break; }
                }
                if (fuera) return false;
            }
            return true;
        }
    }
}
