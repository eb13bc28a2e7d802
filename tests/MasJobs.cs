/*
 * Further xUnit facts that play through later moments of the game: driving the pickup, recording a
 * clue with the VHS camera and hiding under the bed. Each scene is built from plain cubes and
 * empty points. Two further tests call the PuntoGuardado and Prueba rules directly. Capitulo
 * stores a played chapter before start-up so the title offers CONTINUAR, runs the map callback and
 * presses Enter, while the pickup test starts a new tape instead. The map callbacks reach the
 * script through G, so they need the Guion object to exist once Arrancar returns.
 */
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Coche, cámara VHS con sus pistas, escondite con la respiración; y las reglas del punto guardado y de Prueba.</summary>
public class MasJobs : ConJuego
{
    // Lo que pondría el mapa: cajas con su malla y su colisionador, y puntos vacíos.
    static GameObject Caja(string nombre, Vector3 pos, Vector3 tam)
    {
        // A primitive cube, so it carries a mesh and a collider, and tam scales both.
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = nombre; g.transform.position = pos; g.transform.localScale = tam;
        return g;
    }
    static Transform Punto(string nombre, Transform padre, Vector3 pos)
    {
        // An empty marker. SetParent with false keeps pos as a local position, and with a null
        // padre the point stays at the root, where pos is a world position.
        var t = new GameObject(nombre).transform;
        t.SetParent(padre, false); t.localPosition = pos;
        return t;
    }
    /// <summary>
    /// Looks the script object up again on every read.
    /// </summary>
    static Guion G => Object.FindAnyObjectByType<Guion>();

    // Capítulo ya jugado (la preferencia que deja el guion), arranque, el mapa y CONTINUAR lo empieza.
    static void Capitulo(int cap, System.Action mapa)
    {
        // Saved before Arrancar so that start-up finds a played chapter and the title offers
        // CONTINUAR.
        PlayerPrefs.SetInt("capitulo", cap); PlayerPrefs.Save();
        Arrancar();
        Caja("Suelo", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));
        mapa();
        Assert.True(Esperar("CONTINUAR"), Pantalla());
        Pulsar(Key.Enter);
    }

    [Fact]
    public void LaCamionetaSeConduceYSeBajaJuntoALaCabana()
    {
        Arrancar();
        Caja("Suelo", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
        var coche = new GameObject("Camioneta").AddComponent<Coche>();
        coche.transform.position = new Vector3(4, 0, 0);
        // An empty headlight array gives the car no lights to switch.
        coche.faros = new Light[0];
        Caja("Carroceria", new Vector3(4, 1, 0), new Vector3(2, 1.4f, 4.5f)).transform.SetParent(coche.transform, true);
        coche.asiento = Punto("Asiento", coche.transform, new Vector3(-0.4f, 1.5f, 0.3f));
        coche.puertaBajar = Punto("Puerta_bajar", coche.transform, new Vector3(-1.8f, 0, 0.3f));
        // The parking point has no parent, so (4, 0, 25) is a world position 25 m ahead of the
        // pickup's start at z 0.
        coche.aparcamiento = Punto("Aparcamiento", null, new Vector3(4, 0, 25));
        G.coche = coche;
        Assert.True(Esperar("NUEVA CINTA"), Pantalla());
        Pulsar(Key.Enter);
        // Con camioneta y sin gasolinera, el día 1 empieza al volante.
        Assert.True(Esperar("Conduce hasta la caba", 60), Pantalla());
        var cam = Jugador.I.camara;
        Assert.True(coche.Conduciendo && Jugador.I.Bloqueado);
        Assert.Same(coche.asiento, cam.parent);
        // Three seconds of W must carry the car past z 8 with its yaw still at 0. One second of D
        // must then turn it to between 10 and 90 degrees.
        Host.Hold(Key.W, 3);
        Assert.True(coche.transform.position.z > 8f, coche.transform.position.ToString());
        Assert.Equal(0f, coche.transform.eulerAngles.y, 1);
        Host.Hold(Key.D, 1);
        Assert.InRange(coche.transform.eulerAngles.y, 10f, 90f);
        // S is held before E gets the player out. Leaving must unlock the player, move the camera
        // back under the player and place the player within 0.1 m of puertaBajar.
        Host.Hold(Key.S, 0.8f); Host.Wait(0.5f);
        Pulsar(Key.E);
        Assert.False(coche.Conduciendo);
        Assert.False(Jugador.I.Bloqueado);
        Assert.Same(Jugador.I.transform, cam.parent);
        Assert.True(Vector3.Distance(Jugador.I.transform.position, coche.puertaBajar.position) < 0.1f);
        // Aparcada junto a la cabaña: el guion sigue con la llave.
        Assert.True(Esperar("Busca la llave", 40), Pantalla());
    }

    [Fact]
    public void LaCamaraGrabaLaPistaDeLaTiendaYSeLevantaConSuTecla()
    {
        CamaraVHS vhs = null;
        Capitulo(5, () =>
        {
            G.puntoBayas = Punto("P_bayas", null, new Vector3(0, 0, 1));
            // The tent cube carries an Interactuable with the id "campamento".
            Caja("Tienda", new Vector3(0, 0.5f, 1.6f), new Vector3(1.2f, 1, 1)).AddComponent<Interactuable>().id = "campamento";
            vhs = new GameObject("Videocamara").AddComponent<CamaraVHS>();
            vhs.libre = true;
        });
        Assert.True(Esperar("Mira la tienda", 60), Pantalla());
        Host.Wait(1); Pulsar(Key.E);
        Assert.True(Esperar("Grabar con la c", 40), Pantalla());
        Assert.DoesNotContain("REC", Pantalla());
        // R starts recording, shown as REC. Once the clue is stored, REC disappears and ti_pistas
        // holds 1 << 3 = 8 as a bit mask.
        Pulsar(Key.R);
        Assert.Contains("REC", Pantalla());
        Assert.True(Esperar("Pista grabada (1 de 5)", 10), Pantalla());
        Assert.DoesNotContain("REC", Pantalla());
        Assert.Equal(1 << 3, PlayerPrefs.GetInt("ti_pistas", 0));
        Assert.Equal(1, Guion.PistasGrabadas);
        // Con la cámara ya en el bolsillo, su tecla la sube y la baja.
        Pulsar(Key.C);
        // C raises the camera and REC shows only while it is raised.
        Assert.True(vhs.Levantada);
        Assert.Contains("REC", Pantalla());
        Pulsar(Key.C);
        Assert.False(vhs.Levantada);
        Assert.DoesNotContain("REC", Pantalla());
    }

    [Fact]
    public void BajoLaCamaSeAguantaLaRespiracionHastaQuedarseSinAire()
    {
        Capitulo(7, () =>
        {
            Caja("Cama", new Vector3(0, 0.3f, 1.2f), new Vector3(1.2f, 0.6f, 2f)).AddComponent<Interactuable>().id = "cama";
            G.puntoPorche = Punto("P_porche", null, new Vector3(0, 0, 10));
        });
        Assert.True(Esperar("NO ABRIR", 60), Pantalla());
        // Digit2 is pressed after NO ABRIR appears, and the mouse delta of 450 that follows points
        // the view at the bed.
        Host.Wait(0.5f); Pulsar(Key.Digit2);
        Host.Wait(0.5f);
        Host.MouseState(Vector2.zero, new Vector2(0, -450), Vector2.zero, false, false);   // la vista a la cama
        Assert.True(Esperar("Esconderse debajo de la cama", 20), Pantalla());
        Pulsar(Key.E);
        Assert.True(Esperar("Mantén CLIC DERECHO o ESPACIO", 5), Pantalla());
        Assert.True(Interaccion.Escondido);
        // Hiding under the bed must bring the camera below 0.5 m.
        Assert.True(Jugador.I.camara.position.y < 0.5f, Jugador.I.camara.position.ToString());
        var s = Silencio.I;
        Host.Wait(3);
        float ruido = s.Ruido;
        // After 3 s of normal breathing, the noise is above 0.05 and Aire is still exactly 1.
        Assert.True(ruido > 0.05f && s.Aire == 1f);        // respirando, el ruido sube
        // Three seconds of holding Space must lower the noise and leave Aire between 0.5 and 0.65.
        // A further 4.5 s leaves 0.05–0.2 of air and a noise spike above 0.4.
        Host.Hold(Key.Space, 3);
        Assert.True(s.Ruido < ruido);
        Assert.InRange(s.Aire, 0.5f, 0.65f);
        Assert.DoesNotContain("Mantén CLIC", Pantalla());
        Host.Hold(Key.Space, 4.5f);                         // sin aire: la bocanada delata y no deja aguantar
        Assert.True(s.Ruido > 0.4f, s.Ruido.ToString());
        Assert.InRange(s.Aire, 0.05f, 0.2f);
        Host.Wait(2);                                        // al soltar, el aire vuelve
        Assert.True(s.Aire > 0.5f);
        Assert.Contains("AIRE", Pantalla());
    }

    [Fact]
    public void ElPuntoGuardadoSoloAvanzaYNoGuardaAlRebobinarNiEnPrueba()
    {
        Arrancar();
        try
        {
            // Chapter 5 with two tasks gives (5, 2). Resetting Hechas to 0 and adding one task
            // keeps N at 2, because N only grows.
            PuntoGuardado.EmpiezaCapitulo(5);
            PuntoGuardado.TareaHecha(); PuntoGuardado.TareaHecha();
            Assert.Equal((5, 2), (PuntoGuardado.Cap, PuntoGuardado.N));
            PuntoGuardado.Hechas = 0; PuntoGuardado.TareaHecha();      // por detrás del punto: no lo retrasa
            Assert.Equal(2, PuntoGuardado.N);
            // With Objetivo at 9 a rewind is running and N is not written, but Hechas still counts
            // to 3. Once Objetivo is -1, the next task makes Hechas 4 and N jumps to 4.
            PuntoGuardado.Objetivo = 9; PuntoGuardado.TareaHecha(); PuntoGuardado.TareaHecha();
            Assert.Equal(2, PuntoGuardado.N);                          // rebobinando no se guarda
            PuntoGuardado.Objetivo = -1; PuntoGuardado.TareaHecha();
            Assert.Equal(4, PuntoGuardado.N);
            // While Prueba is active, TareaHecha, EmpiezaCapitulo and Borrar all leave the point
            // at (5, 4).
            Prueba.Activa = true;                                      // el recorrido automático no toca el punto
            PuntoGuardado.TareaHecha(); PuntoGuardado.EmpiezaCapitulo(6); PuntoGuardado.Borrar();
            Assert.Equal((5, 4), (PuntoGuardado.Cap, PuntoGuardado.N));
            Prueba.Activa = false;
            // Borrar resets the point to (-1, 0), and a task done after that writes no ti_cp_n
            // key.
            PuntoGuardado.Borrar();
            Assert.Equal((-1, 0), (PuntoGuardado.Cap, PuntoGuardado.N));
            PuntoGuardado.TareaHecha();
            Assert.False(PlayerPrefs.HasKey("ti_cp_n"));
        }
        finally { Prueba.Activa = false; }
    }

    [Fact]
    public void UnaPulsacionDePruebaValeUnaVezDelFotogramaSiguienteAlTercero()
    {
        Arrancar();
        try
        {
            Prueba.Activa = true;
            // A queued press cannot be read in the frame it was queued. From the next frame P
            // returns true once, and only up to the third frame after.
            Prueba.Pulsar("Q");
            Assert.False(Prueba.P("Q"));                               // el mismo fotograma: aún no
            Host.Frame();
            Assert.True(Prueba.P("Q"));
            Assert.False(Prueba.P("Q"));                               // una sola vez
            Prueba.Pulsar("Q"); Host.Wait(3 / 60f);
            Assert.True(Prueba.P("Q"));                                // f+3: aún vale
            Prueba.Pulsar("Q"); Host.Frame(); Prueba.Pulsar("Q"); Host.Wait(3 / 60f);
            Assert.False(Prueba.P("Q"));                               // f+4: caducada; la repetida no la renovó
            Assert.Equal("-", Prueba.Pendiente("Q"));
            Prueba.Mantener("Q", true); Host.Frame();
            Assert.True(Prueba.M("Q"));
            Prueba.Mantener("Q", false);
            Assert.False(Prueba.M("Q"));
            Prueba.Activa = false;
            Prueba.Pulsar("Q"); Prueba.Mantener("Q", true); Host.Frame();
            Assert.False(Prueba.P("Q") || Prueba.M("Q"));              // apagada no lee nada
            // Reactivating with no frame in between still finds the press that was queued while
            // Prueba was off.
            Prueba.Activa = true;
            Assert.True(Prueba.P("Q"));                                // ni la gasta
        }
        finally { Prueba.Limpiar(); Prueba.Activa = false; }
    }
}
