/*
 * Fills a 96×72 point-filtered texture with random greys at most 25 times a second and feeds it to
 * the material's emission map; both are destroyed with the component.
 */
using UnityEngine;

public class Nieve : MonoBehaviour
{
    public Material mat;            // material propio de esta instancia (se destruye con ella)
    Texture2D t;
    Color32[] px;
    float sig;
    void Start()
    {
        t = new Texture2D(96, 72, TextureFormat.RGB24, false);
        t.filterMode = FilterMode.Point;
        px = new Color32[96 * 72];
        if (mat) mat.SetTexture("_EmissionMap", t);
    }
    void Update()
    {
        if (Time.time < sig || !t) return;
        sig = Time.time + 0.04f;
        for (int i = 0; i < px.Length; i++)
        {
            // Integer Range excludes the top, so each grey lies in 20…234.
            byte v = (byte)Random.Range(20, 235);
            px[i] = new Color32(v, v, v, 255);
        }
        t.SetPixels32(px);
        t.Apply(false);
    }
    void OnDestroy()
    {
        if (t) Destroy(t);
        if (mat) Destroy(mat);
    }
}
