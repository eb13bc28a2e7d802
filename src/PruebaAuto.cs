using UnityEngine;

/// <summary>
/// Juega solo el capítulo a través de <see cref="Prueba"/>: va a lo que el guion espera
/// (el objeto de <see cref="Guion.PruebaId"/> o el sitio de <see cref="Guion.PruebaSitio"/>) y lo usa,
/// elige, cierra notas y visor, tira, levanta la cámara y conduce hasta la cabaña.
/// Al continuar desde un punto guardado rebobina así hasta llevar hechas las tareas guardadas;
/// entonces se quita y el mando vuelve al jugador.
/// </summary>
public class PruebaAuto : MonoBehaviour
{
    LetreroRebobinar letrero;
    Guion guion;
    float sigE;        // una E cada medio segundo: otra seguida volvería a cerrar la puerta recién abierta
    bool conduzco;

    public static void EmpezarRebobinado(int objetivo)
    {
        PuntoGuardado.Objetivo = objetivo;
        Prueba.Limpiar(); Prueba.Activa = true;
        Guion.EfectoRebobinar(true);
        new GameObject("PruebaAuto").AddComponent<PruebaAuto>().letrero = LetreroRebobinar.Poner();
    }

    void Update()
    {
        // Hecho lo guardado (o el rebobinado se dejó): se acabó.
        if (!PuntoGuardado.Rebobinando || PuntoGuardado.Hechas >= PuntoGuardado.Objetivo) { Destroy(gameObject); return; }
        var j = Jugador.I;
        if (!guion) guion = FindFirstObjectByType<Guion>();
        if (!j || !guion || Menu.Pausado || Menu.EnMenu) return;

        if (Narrador.I && Narrador.I.Eligiendo) Prueba.Elegir = 0;
        if (LectorNotas.Abierto || (Visor.I && Visor.I.Mirando)) PulsarE();
        // Solo los leen el generador, los forcejeos, el hacha y la tarea de levantar la cámara.
        Prueba.Pulsar("clic"); Prueba.Pulsar("C");
        if (Guion.EsperandoPista && Guion.PistaCerca) Prueba.Pulsar("R");

        // La camioneta: si nadie más la lleva, hasta la cabaña, y allí se baja.
        Coche c = FindFirstObjectByType<Coche>();
        if (c && c.Conduciendo && c.aparcamiento && (conduzco || (!c.JuntoACabana && !Prueba.M("W") && !Prueba.M("S"))))
        {
            conduzco = true;
            bool lejos = !c.JuntoACabana;
            float lado = Vector3.SignedAngle(c.transform.forward, Vector3.ProjectOnPlane(c.aparcamiento.position - c.transform.position, Vector3.up), Vector3.up);
            Prueba.Mantener("W", lejos); Prueba.Mantener("D", lejos && lado > 12f); Prueba.Mantener("A", lejos && lado < -12f);
            if (!lejos && c.PuedeBajar) PulsarE();
        }
        else conduzco = false;

        if (j.Bloqueado) return;
        var o = guion.Obj(Guion.PruebaId);
        if (o && o.activo && o.enabled) Usar(j, o);
        else if (Guion.PruebaSitio) { if (Vector3.ProjectOnPlane(j.transform.position - Guion.PruebaSitio.position, Vector3.up).magnitude > 0.5f) Ir(j, Guion.PruebaSitio.position); }
        // Lejos de la cabaña, con la camioneta abierta, toca volver a ella.
        else if (c && c.puedeSubir && !c.Conduciendo && !c.JuntoACabana && c.zonaSubir && c.zonaSubir.activo) Usar(j, c.zonaSubir);
    }

    void PulsarE() { if (Time.time > sigE) { Prueba.Pulsar("E"); sigE = Time.time + 0.5f; } }

    // A 0,8 m del borde del objeto, en el suelo de su altura, mirándolo; la E cuando Interaccion lo tiene apuntado.
    void Usar(Jugador j, Interactuable o)
    {
        var col = o.GetComponentInChildren<Collider>();
        Vector3 centro = col ? col.bounds.center : o.transform.position;
        Vector3 borde = col ? col.ClosestPoint(j.camara.position) : centro;
        Vector3 d = j.camara.position - borde; float alto = j.camara.position.y - centro.y; d.y = 0f;
        if (d.magnitude > 1.3f || Mathf.Abs(alto) > 1.6f)
        {
            Vector3 p = borde + (d.sqrMagnitude > 0.01f ? d.normalized : -j.transform.forward) * 0.8f;
            p.y = centro.y;
            p.y = Physics.Raycast(p, Vector3.down, out var h, 4f, ~0, QueryTriggerInteraction.Ignore) ? h.point.y : centro.y - 1f;
            Ir(j, p);
        }
        j.MirarHacia(centro);
        if (Interaccion.Actual == o) PulsarE();
    }

    // Como hace el guion: sin el controlador mientras se mueve, para que no deshaga el salto.
    static void Ir(Jugador j, Vector3 pies)
    {
        var cc = j.GetComponent<CharacterController>();
        if (cc) cc.enabled = false;
        j.transform.position = pies;
        Physics.SyncTransforms();
        if (cc) cc.enabled = true;
    }

    void OnDestroy()
    {
        // Fuera el letrero y el efecto; Prueba limpia y apagada, sin rebobinado pendiente: el mando es del jugador.
        if (letrero) Destroy(letrero.gameObject);
        Guion.EfectoRebobinar(false);
        Prueba.Limpiar(); Prueba.Activa = false;
        PuntoGuardado.Objetivo = -1;
    }
}
