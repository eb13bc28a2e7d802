/*
 * Builds the blood, gore and scare effects and plays the chase that ends in the player's death,
 * along with the cleanup that undoes them. Charco, BrazoEnsangrentado and CrearCorazon create
 * scene objects, and the arm reuses Sangre's particle setup. SalpicaduraPantalla and FlashRojo
 * place full-screen images on the canvas that holds Fundido's black fade. Persecucion stages the
 * imitador at the porch, chases the player and then hands off to Muerte. LimpiarMuerte and
 * LimpiarSustos put back every state that a death or a scare changed, and OnDisable runs both so
 * nothing stays half applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public partial class Guion:MonoBehaviour{
void LimpiarMuerte(){
// Each leftover object is removed. A component on this same GameObject is destroyed alone, because
// destroying its GameObject would destroy the script too.
foreach(var o in trastosMuerte){if(!o)continue;
if(o is GameObject go)Destroy(go);else if(o is Component c){if(c.gameObject==gameObject)Destroy(c);else Destroy(c.gameObject);}}
trastosMuerte.Clear();
// The list is emptied even when no death is running, but the restores below only apply once, while
// muerteEnCurso is set.
if(!muerteEnCurso)return;muerteEnCurso=false;
// Each animator gets back the speed saved at the same index in velAnimsMuerte, so the two arrays
// must stay the same length and order.
if(animsMuerte!=null)for(int i=0;i<animsMuerte.Length;i++)if(animsMuerte[i])animsMuerte[i].speed=velAnimsMuerte[i];animsMuerte=null;
if(ocultosMuerte!=null)foreach(var r in ocultosMuerte)if(r)r.enabled=true;ocultosMuerte=null;
if(garraMuerte)garraMuerte.Soltar(true);garraMuerte=null;
if(ikMuerte){ikMuerte.peso=0;ikMuerte.pesoPalma=0;ikMuerte.sujeto=null;}ikMuerte=null;
if(estiraMuerte){estiraMuerte.factor=1;estiraMuerte.inclinar=0;estiraMuerte.ladear=0;}estiraMuerte=null;
if(puertaEntrada)puertaEntrada.velocidad=velPuertaMuerte;
if(camMuerte){camMuerte.fieldOfView=fovMuerte;camMuerte.transform.localPosition=lpMuerte;}camMuerte=null;
Glitch(0);
}
void OnDisable(){LimpiarMuerte();LimpiarSustos();}
// Lo que un susto deja a medias se quita, como LimpiarMuerte con la muerte: la luz del relampago (con
// su resplandor), el color de la niebla, los pasos del porche, la figura del abuelo y la mano del cristal.
void LimpiarSustos(){
if(luzSusto)Destroy(luzSusto.gameObject);luzSusto=null;
NieblaComoAntes();
if(pasosPorche)Destroy(pasosPorche.gameObject);pasosPorche=null;
QuitarFigura();
if(manoCristal)manoCristal.SetActive(false);
// Both photo scare flags are cleared so either scare can trigger again.
fotoSusto=fotoSusto2=false;
}
// ---------- material de pegatinas ----------
static Material MatPegatina(Texture tex,Color c){
// Falls back to Sprites/Default when the URP unlit shader is missing. The texture is set both as
// _BaseMap and as mainTexture so that either shader picks it up.
var su=Shader.Find("Universal Render Pipeline/Unlit");var sh=su?su:Shader.Find("Sprites/Default");
var m=new Material(sh);m.SetTexture("_BaseMap",tex);m.mainTexture=tex;m.SetColor("_BaseColor",c);
// Transparent surface with alpha blending, no culling and no depth write, so the decal shows from
// both sides and never hides what lies behind it.
m.SetFloat("_Surface",1);m.SetFloat("_Blend",0);m.SetFloat("_Cull",0);m.SetFloat("_ZWrite",0);
m.SetInt("_SrcBlend",(int)UnityEngine.Rendering.BlendMode.SrcAlpha);
m.SetInt("_DstBlend",(int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
// Queue 3001 draws just after the default transparent queue of 3000.
m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");m.renderQueue=3001;return m;
}
GameObject Charco(Vector3 encima){  // mancha de sangre en el suelo
var tex=Resources.Load<Texture2D>("Charco_sangre");if(!tex)return null;
// Casts down from 0.2 above the point for 3 units on all layers, ignoring triggers. Every hit is
// collected so that the bodies of the imitador and the player can be skipped.
var hits=Physics.RaycastAll(encima+Vector3.up*0.2f,Vector3.down,3,~0,QueryTriggerInteraction.Ignore);
RaycastHit suelo=default;bool ok=false;float md=99;
foreach(var h in hits){if(imitador&&h.transform.IsChildOf(imitador.transform))continue;
if(Jugador.I&&h.transform.IsChildOf(Jugador.I.transform))continue;
// Keeps the nearest remaining hit. md starts at 99, above any possible ray distance, so the first
// valid hit always wins.
if(h.distance<md){md=h.distance;suelo=h;ok=true;}}
// Returns null when no floor was hit, the same as when the texture is missing.
if(!ok)return null;
var go=GameObject.CreatePrimitive(PrimitiveType.Quad);go.name="Charco_sangre";
Destroy(go.GetComponent<Collider>());
// Lifting the quad 0.006 along the normal keeps it from z-fighting with the floor. The random roll
// around the normal makes each stain look different.
go.transform.SetPositionAndRotation(suelo.point+suelo.normal*0.006f,
    Quaternion.LookRotation(-suelo.normal)*Quaternion.Euler(0,0,Random.Range(0f,360f)));
go.transform.localScale=Vector3.one*0.15f;
go.GetComponent<Renderer>().sharedMaterial=MatPegatina(tex,new Color(0.75f,0.7f,0.7f,1));
return go;
}
GameObject BrazoEnsangrentado(Transform codo,Transform mano){
if(!codo||!mano)return null;
var go=GameObject.CreatePrimitive(PrimitiveType.Capsule);go.name="Brazo_sangre";
Destroy(go.GetComponent<Collider>());       // sin colision
var m=new Material(Shader.Find("Universal Render Pipeline/Lit"));
m.SetColor("_BaseColor",new Color(0.42f,0.012f,0.01f));
m.SetFloat("_Smoothness",0.8f);m.SetFloat("_Metallic",0);
go.GetComponent<Renderer>().sharedMaterial=m;
// The capsule starts hidden. Its collider is destroyed so it never blocks anything.
go.GetComponent<Renderer>().enabled=false;
var sb=go.AddComponent<SigueBrazo>();sb.codo=codo;sb.mano=mano;sb.grosor=0.042f;sb.tramo=0.55f;
// A burst of 0 particles means the drip starts with no initial spray. The settings below turn the
// one-shot spurt into a slow, endless trickle of 45 drops a second.
var gotas=Sangre(mano.position,Vector3.down,0);
// The drops are parented with their world position kept, so they follow the arm. Because the
// system is looped, its destroy-on-stop action never ends it by itself.
gotas.transform.SetParent(go.transform,true);
{var mn=gotas.main;mn.loop=true;mn.startSpeed=new UnityEngine.ParticleSystem.MinMaxCurve(0.05f,0.4f);
    mn.startLifetime=new UnityEngine.ParticleSystem.MinMaxCurve(0.5f,1f);}
{var em=gotas.emission;em.rateOverTime=45;}
sb.gotas=gotas.transform;
return go;
}
GameObject CrearCorazon(){  // modelo del recurso "Corazon" o uno de respaldo hecho con primitivas
var prefab=Resources.Load<GameObject>("Corazon");
if(prefab){
    var go=Object.Instantiate(prefab);go.name="Corazon";
    var shl=Shader.Find("Universal Render Pipeline/Lit");
    Material Hacer(Color col,float liso){var m=new Material(shl);m.SetColor("_BaseColor",col);m.SetFloat("_Smoothness",liso);return m;}
    var rojoM=Hacer(new Color(0.2f,0.012f,0.014f),0.55f);
    var venaM=Hacer(new Color(0.08f,0.012f,0.05f),0.5f);
    var grasa=Hacer(new Color(0.32f,0.2f,0.07f),0.45f);
    foreach(var r in go.GetComponentsInChildren<Renderer>()){
        var ms=r.sharedMaterials;
        for(int i=0;i<ms.Length;i++){
            // An empty material slot gets an empty name and so gets the red flesh material. Names
            // containing "vena" take priority over "grasa".
            string n=ms[i]?ms[i].name.ToLowerInvariant():"";
            ms[i]=n.Contains("vena")?venaM:(n.Contains("grasa")?grasa:rojoM);
        }
        r.sharedMaterials=ms;
    }
    // Collider removal is deferred until the end of the frame, so the colliders still exist during
    // the frame the heart is returned.
    foreach(var cl in go.GetComponentsInChildren<Collider>())Destroy(cl);
    return go;
}
// --- modelo de respaldo: corazón en forma de pera, con vasos ---
var raiz=new GameObject("Corazon");
// The local function captures raiz, so every piece is parented to the fallback root with local
// coordinates.
void Pieza(PrimitiveType t,Vector3 pos,Vector3 esc,Vector3 rot,Material mat){
    var p=GameObject.CreatePrimitive(t);Destroy(p.GetComponent<Collider>());
    p.transform.SetParent(raiz.transform,false);p.transform.localPosition=pos;p.transform.localScale=esc;
    p.transform.localEulerAngles=rot;p.GetComponent<Renderer>().sharedMaterial=mat;}
var sh=Shader.Find("Universal Render Pipeline/Lit");
var rojo=new Material(sh);rojo.SetColor("_BaseColor",new Color(0.36f,0.03f,0.04f));rojo.SetFloat("_Smoothness",0.78f);
var vena=new Material(sh);vena.SetColor("_BaseColor",new Color(0.45f,0.12f,0.14f));vena.SetFloat("_Smoothness",0.6f);
// en vertical: cuerpo con la punta hacia abajo, vasos arriba
Pieza(PrimitiveType.Sphere,new Vector3(0,-0.015f,0),new Vector3(0.085f,0.11f,0.075f),new Vector3(0,0,18),rojo);         // ventrículos
Pieza(PrimitiveType.Sphere,new Vector3(0.012f,-0.05f,0),new Vector3(0.05f,0.06f,0.045f),new Vector3(0,0,25),rojo);        // punta
Pieza(PrimitiveType.Sphere,new Vector3(-0.028f,0.035f,0.008f),new Vector3(0.05f,0.048f,0.05f),Vector3.zero,rojo);          // aurícula izq.
Pieza(PrimitiveType.Sphere,new Vector3(0.026f,0.04f,-0.004f),new Vector3(0.045f,0.042f,0.045f),Vector3.zero,rojo);         // aurícula der.
Pieza(PrimitiveType.Capsule,new Vector3(0.006f,0.075f,0),new Vector3(0.024f,0.03f,0.024f),new Vector3(0,0,-12),vena);      // vena
Pieza(PrimitiveType.Capsule,new Vector3(-0.018f,0.07f,0.012f),new Vector3(0.018f,0.025f,0.018f),new Vector3(20,0,25),vena);
Pieza(PrimitiveType.Capsule,new Vector3(0.03f,0.065f,0.01f),new Vector3(0.012f,0.02f,0.012f),new Vector3(-15,0,-35),vena);
return raiz;
}
ParticleSystem Sangre(Vector3 pos,Vector3 dir,int cuantas){  // chorro de particulas de sangre
var go=new GameObject("Sangre");go.transform.SetPositionAndRotation(pos,Quaternion.LookRotation(dir));
// The new system is stopped and cleared first, because duration cannot be changed while it is
// playing.
var ps=go.AddComponent<ParticleSystem>();ps.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);
var main=ps.main;main.duration=1.5f;main.loop=false;main.playOnAwake=false;
main.startLifetime=new ParticleSystem.MinMaxCurve(0.4f,1.1f);main.startSpeed=new ParticleSystem.MinMaxCurve(1f,3.8f);
main.startSize=new ParticleSystem.MinMaxCurve(0.004f,0.018f);main.gravityModifier=1.7f;main.maxParticles=1200;
main.startColor=new ParticleSystem.MinMaxGradient(new Color(0.12f,0,0),new Color(0.3f,0.01f,0.01f));
// World space lets drops already emitted fall freely even if the emitter moves.
main.simulationSpace=ParticleSystemSimulationSpace.World;
main.stopAction=ParticleSystemStopAction.Destroy;
// cuantas particles fire at once, then 70 per second follow for the 1.5 s duration. With cuantas
// 40 that is 40 at once plus about 105 more.
var em=ps.emission;em.rateOverTime=70;em.SetBursts(new[]{new ParticleSystem.Burst(0f,(short)cuantas)});
var sh=ps.shape;sh.shapeType=ParticleSystemShapeType.Cone;sh.angle=30;sh.radius=0.04f;
var pr=go.GetComponent<ParticleSystemRenderer>();pr.renderMode=ParticleSystemRenderMode.Stretch;
pr.velocityScale=0.04f;pr.lengthScale=1.5f;
// matSangre is created once and shared by every spurt.
if(!matSangre){var msh=Shader.Find("Universal Render Pipeline/Particles/Unlit");
    matSangre=new Material(msh?msh:Shader.Find("Sprites/Default"));matSangre.SetColor("_BaseColor",Color.white);}
pr.sharedMaterial=matSangre;
ps.Play();return ps;
}
IEnumerator SalpicaduraPantalla(){  // sangre en la lente: textura fija
if(!Fundido.I||!Fundido.I.negro)yield break;
var cv=Fundido.I.negro.GetComponentInParent<Canvas>();
var tex=Resources.Load<Texture2D>("Sangre_pantalla");if(!cv||!tex)yield break;
var go=new GameObject("Salpicadura",typeof(RectTransform));
go.transform.SetParent(cv.transform,false);var rt=(RectTransform)go.transform;
rt.anchorMin=Vector2.zero;rt.anchorMax=Vector2.one;rt.offsetMin=rt.offsetMax=Vector2.zero;
var im=go.AddComponent<RawImage>();im.texture=tex;im.raycastTarget=false;
// A negative UV width mirrors the texture horizontally half of the time.
bool volteada=Random.value<0.5f;im.uvRect=new Rect(volteada?1:0,0,volteada?-1:1,1);
// Taking the black image's sibling index puts the splatter just before it in draw order, so a fade
// to black still covers the blood.
go.transform.SetSiblingIndex(Mathf.Max(0,Fundido.I.negro.transform.GetSiblingIndex()));
Trasto(go);
for(float t=0;t<4f&&go;t+=Time.deltaTime){   // se queda y se escurre hacia abajo
    rt.anchoredPosition=new Vector2(0,-t*4f);
    // At t=2, alpha is 1*Lerp(1,0.85,0.5)=0.925 and the image has slid 8 units down. It fades in
    // over 0.05 s and is not destroyed at the end of the loop.
    im.color=new Color(1,1,1,Mathf.Clamp01(t/0.05f)*Mathf.Lerp(1f,0.85f,t/4f));
    yield return null;}
}
IEnumerator FlashRojo(float seg){   // susto a pantalla: el rojo aparece y se va rapido
if(!Fundido.I||!Fundido.I.negro)yield break;
var cv=Fundido.I.negro.GetComponentInParent<Canvas>();
var tex=Resources.Load<Texture2D>("Vineta_roja");
if(!cv||!tex)yield break;
var go=new GameObject("Vineta_roja",typeof(RectTransform));
go.transform.SetParent(cv.transform,false);var rt=(RectTransform)go.transform;
rt.anchorMin=Vector2.zero;rt.anchorMax=Vector2.one;rt.offsetMin=rt.offsetMax=Vector2.zero;
var im=go.AddComponent<RawImage>();im.texture=tex;im.raycastTarget=false;
go.transform.SetSiblingIndex(Mathf.Max(0,Fundido.I.negro.transform.GetSiblingIndex()));
Trasto(go);
// If seg is 0 or less, the loop is skipped and the vignette is destroyed straight away.
for(float t=0;t<seg&&go;t+=Time.deltaTime){
    im.color=new Color(1,1,1,Mathf.Lerp(1f,0f,t/seg));yield return null;}
if(go)Destroy(go);
}
// ---------------- la muerte: el imitador te persigue y te mata ----------------
IEnumerator Persecucion(){
var jg=Jugador.I;
// The player is locked and the trapdoor and tasks are cleared before anything is shown.
jg.Bloqueado=true;
Activar("trampilla",false);Tareas.I.Limpiar();
// la puerta de casa se abre de golpe: susto
if(puertaEntrada){puertaEntrada.cerradaConLlave=false;puertaEntrada.AbrirDeGolpe(puertaEntrada.anguloAbierta);}
Sonar("puerta_golpe",1f);StartCoroutine(Tiron(1f,EXTRA_SUSTO));
// Without an imitador or a porch point, the player is unlocked and dies right away.
if(!imitador||!puntoPorche){jg.Bloqueado=false;     // fallback: si no hay imitador, te pillan igual
    yield return Muerte(true);yield break;}
imitador.SetActive(true);
if(imit){imit.Forma(imit.formas.Length-1);imit.Animar("quieto",0);}
var po=puntoPorche.position;imitador.transform.position=po;
// Flattening the direction keeps the figure upright while it faces the player.
var dir0=jg.transform.position-po;dir0.y=0;imitador.transform.rotation=Quaternion.LookRotation(dir0,Vector3.up);
Enfocar(imitador);
var lat=Latido();
// luz sobre él en el umbral
var luna=new GameObject("Luz_umbral").AddComponent<Light>();
luna.type=LightType.Point;luna.color=new Color(0.62f,0.7f,0.95f);luna.range=5f;luna.intensity=0;luna.shadows=LightShadows.None;
luna.transform.position=po+dir0.normalized*1.3f+Vector3.up*2.1f;
yield return new WaitForSeconds(0.35f);
Sonar("trueno",0.9f);
// Three quick intensity steps (7, 0.3, 5) over 0.22 s look like a lightning flash.
foreach(var (inten,dur)in new[]{(7f,0.07f),(0.3f,0.06f),(5f,0.09f)}){   // el rayo ilumina y vuelve a caer
    luna.intensity=inten;yield return new WaitForSeconds(dur);}
if(Prueba.Activa)Prueba.Aviso="persecucion_umbral";
for(float t=0;t<1.85f;t+=Time.deltaTime){      // se queda mirando despacio
    luna.intensity=Mathf.Lerp(1.6f,1.1f,t/1.85f);yield return null;}
if(imit)imit.Animar("enfadado",0.05f);                  // cara de enfadado
Sonar("susto_grito",0.9f);                              // y CORRE
StartCoroutine(Tiron(0.5f,0.35f));StartCoroutine(Tension(0.7f,0.5f));
yield return new WaitForSeconds(0.9f);
D("¡Corre! ¡CORRE!","Run. RUN!",0);
Desenfocar();jg.Bloqueado=false;
// The heartbeat from Latido is stopped and destroyed at the moment control returns.
if(lat){lat.Stop();Destroy(lat);}
StartCoroutine(ApagarLuz(luna,2.5f));
yield return new WaitForSeconds(0.7f);
if(imit){imit.Animar("andar",0.15f);imit.Velocidad(2.3f);}
SiluetaNegra(imitador,true);                            // lo unico que ves de el
var cc=imitador.GetComponent<CharacterController>();
if(!cc){cc=imitador.AddComponent<CharacterController>();cc.height=1.95f;cc.radius=0.35f;
    // A center at half the 1.95 height puts the capsule's bottom at the figure's feet.
    cc.center=new Vector3(0,0.975f,0);cc.stepOffset=0.4f;}
float t0=Time.time;const float vel=5.6f;
while(true){
    var hd=jg.transform.position-imitador.transform.position;hd.y=0;
    // Only horizontal distance counts, so a height difference cannot keep the chase going.
    if(hd.magnitude<1.4f)break;
    // After 7 s the figure is placed 1.2 behind the player, so the chase always ends.
    if(Time.time-t0>7f){imitador.transform.position=jg.transform.position-jg.transform.forward*1.2f;break;}
    imitador.transform.rotation=Quaternion.Slerp(imitador.transform.rotation,
        Quaternion.LookRotation(hd,Vector3.up),Time.deltaTime*8f);
    // The constant 9 downward keeps the controller pressed to the ground, which stops it floating
    // over slopes.
    cc.Move((hd.normalized*vel+Vector3.down*9f)*Time.deltaTime);
    // The chance per frame is deltaTime*2.5, about 0.042 at 60 fps, so about 2.5 thuds a second
    // whatever the frame rate.
    if(Random.value<Time.deltaTime*2.5f)SonarEn("golpe_seco",imitador.transform.position,0.35f);
    yield return null;}
// The controller is destroyed even if the imitador already had one before the chase.
Destroy(cc);SiluetaNegra(imitador,false);if(imit)imit.Velocidad(1f);
yield return Muerte(false,true);
}
IEnumerator SirenasAcercandose(float seg){   // sirenas lejanas que se van acercando
var clip=S("sirenas");if(!clip)yield break;
var go=new GameObject("Sirenas_lejos");
var a=go.AddComponent<AudioSource>();a.clip=clip;a.loop=true;a.spatialBlend=0;
// spatialBlend 0 makes the sound 2D. The low-pass filter opening from 500 Hz is what makes the
// sirens sound like they are coming closer.
var lp=go.AddComponent<AudioLowPassFilter>();   // lejos: apagado y casi inaudible; se abre al acercarse
lp.cutoffFrequency=500;
a.volume=0;a.Play();
float t=0;
while(t<seg&&a){float p=t/seg;
    // Volume rises with p squared, so it stays faint for longer. At p=0.5, the volume is 0.16 and
    // the cutoff is 2500 Hz.
    a.volume=Mathf.Lerp(0.03f,0.55f,p*p);lp.cutoffFrequency=Mathf.Lerp(500,4500,p);
    yield return null;t+=Time.deltaTime;}
// A 1.5 s fade-out follows. Both loops stop early if the source is destroyed.
t=0;while(t<1.5f&&a){a.volume=Mathf.Lerp(0.55f,0,t/1.5f);yield return null;t+=Time.deltaTime;}
if(go)Destroy(go);
}
}
