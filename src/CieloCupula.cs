using UnityEngine;
using UnityEngine.Rendering;

// La cúpula del cielo. Su material pinta el cielo entero: gradiente de
// horizonte, medio y cenit, sol, estrellas y nubes.
// La cúpula SIGUE a la cámara de juego antes de cada render, así que el
// cielo queda siempre alrededor del jugador vaya donde vaya.
public class CieloCupula : MonoBehaviour
{
    public static CieloCupula I;
    public Material mat;
    void Awake() { I = this; }
    void OnEnable() { RenderPipelineManager.beginCameraRendering += Seguir; }
    void OnDisable() { RenderPipelineManager.beginCameraRendering -= Seguir; }
    void Seguir(ScriptableRenderContext ctx, Camera c)
    {
        // Only game cameras move the dome, so scene and preview cameras leave it in place. It runs
        // before each camera renders, after that frame's movement.
        if (c && c.cameraType == CameraType.Game) transform.position = c.transform.position;
    }
    public void Poner(Color horizonte, Color medio, Color cenit,
                      Vector3 solDir, Color solColor,
                      float estrellas, float nubes)
    {
        if (!mat) return;
        mat.SetColor("_Horizonte", horizonte);
        mat.SetColor("_Medio", medio);
        mat.SetColor("_Cenit", cenit);
        // The shader receives a unit direction.
        mat.SetVector("_SolDir", solDir.normalized);
        mat.SetColor("_SolColor", solColor);
        mat.SetFloat("_Estrellas", estrellas);
        mat.SetFloat("_Nubes", nubes);
    }
}
