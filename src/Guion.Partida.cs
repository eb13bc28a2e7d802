/*
 * Runs the whole first-day chapter as one coroutine, from the loading screen to the handoff into
 * the first night. Each step waits on the one before it. Optional scene objects are checked by key
 * in objetos or by GameObject.Find, so a missing car, gas station, fireplace logs or oil lamp
 * skips that part instead of stalling the sequence. The fields empezarEn, coche and
 * cajaCerillasEnMano are read here, and avisoCorteFin is set here for the parallel AvisoCorte
 * routine.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public partial class Guion
{
    IEnumerator Partida ()
    {
        // This test must come before the one below, because 8 also satisfies empezarEn >= 2 and
        // would otherwise take the generic skip path.
        if (empezarEn == 8) { yield return SaltarNoche1 (); yield break; }

        // Any value from 2 up, other than 8, hands off to Saltar; only values below 2 play the
        // chapter from the start.
        if (empezarEn >= 2) { yield return Saltar (); yield break; }
        ReiniciarExtras ();
        PuntoGuardado.EmpiezaCapitulo (0);
        var jugador = Jugador.I;
        // The player stays locked through the loading screen and both titles, and is only unlocked
        // in the branch below.
        jugador.Bloqueado = true;
        if (inicio && !coche) Poner (inicio);
        // Alpha is forced to 1 so the scene change underneath can't be seen before the title
        // cards.
        Fundido.I.negro.alpha = 1f;
        yield return PantallaCarga.Mostrar (
            "Día 1 · La llegada",
            "Day 1 · The arrival",
            "11-11-1994",
            "11-11-1994");

        yield return new WaitForSeconds (0.8f);
        yield return Fundido.I.Titulo (
            "Basado en el testimonio de Daniel Moreno.",
            "Based on the testimony of Daniel Moreno.",
            "Cedar Valley · noviembre de 1994",
            "Cedar Valley · November 1994", 4f);
        yield return new WaitForSeconds (1.2f);
        Ambiente ("viento_bosque", 0.18f);

        yield return Fundido.I.Titulo (
            "DÍA 1",
            "DAY 1",
            "La llegada",
            "The arrival", 3.5f);

        Atardecer ();
        Lluvia.I.Poner (0.3f, false);
        cinta.Poner (new System.DateTime (1994, 11, 11, 17, 48, 0));
        // The "pagar" entry decides whether the level has a gas station, and that one flag picks
        // the start position, the driving task text and whether Gasolinera runs.
        bool hayGasolinera = objetos.ContainsKey ("pagar");
        // With a car and a station, the player starts outside the car and cannot board it yet.
        // With only a car, they start inside it. With no car, they are simply unlocked.
        if (coche && hayGasolinera)
        {
            coche.puedeSubir = false;
            if (coche.puertaBajar) Poner (coche.puertaBajar);
            jugador.Bloqueado = false;
            MirarGasolinera ();
        }
        else if (coche) coche.Subir (jugador);
        else jugador.Bloqueado = false;

        yield return Fundido.I.A (0f, 3f);
        yield return new WaitForSeconds (2f);

        if (hayGasolinera) yield return Gasolinera ();

        if (coche)
        {
            string tareaConducir = hayGasolinera
                ? "Conduce hasta la cabaña (camino de tierra junto a la gasolinera)"
                : "Conduce hasta la cabaña";
            Tareas.I.Nueva (tareaConducir, hayGasolinera
                ? "Drive to the cabin (dirt road by the gas station)"
                : "Drive to the cabin");
            if (hayGasolinera)
            {
                D ("El camino de tierra, junto a la gasolinera.", "The dirt road by the gas station.", 0f);
                // AvisoCorte runs alongside the rest of this coroutine; the only link back is
                // avisoCorteFin, which is set once the car is parked.
                StartCoroutine (AvisoCorte ());
            }
            // The two waits pace the monologue, so parking is polled only after 21 seconds. A
            // player who parks sooner still waits out the remaining time.
            yield return new WaitForSeconds (9f);
            D ("Mamá dice que me tuvo en brazos cuando nací. Y luego... nada. Ni una carta.",
               "Mom says he held me when I was born. And then... nothing. Not a single letter.", 0f);
            yield return new WaitForSeconds (12f);
            while (!coche.Aparcado) yield return null;
            // Hecha receives the same string that was passed to Nueva, so the task is matched
            // whichever text variant was chosen.
            Tareas.I.Hecha (tareaConducir);
            avisoCorteFin = true;
            // Boarding is disabled again so the player can't drive away once at the cabin.
            coche.puedeSubir = false;
            yield return new WaitForSeconds (1.5f);
        }
        yield return DukeLlegada ();

        D ("La llave, bajo el tocón junto al porche.", "The key's under the stump by the porch.", 0f);
        yield return Tarea ("Busca la llave bajo el tocón", "Find the key under the stump", "llave");
        // An assigned clip takes priority; otherwise the sound is looked up by name.
        Sonar (sonidoLlave ? sonidoLlave : S ("llave"), 1f);
        if (llaveObjeto) llaveObjeto.SetActive (false);
        if (puertaEntrada) puertaEntrada.cerradaConLlave = false;
        yield return SacarCompra ();

        Tareas.I.Nueva ("Entra en la cabaña", "Go inside the cabin");
        while (!DentroCasa ()) yield return null;
        Tareas.I.Hecha ("Entra en la cabaña");
        D ("El generador... Mamá dijo que estaba abajo.", "The generator... Mom said it's in the basement.", 0f);
        yield return GuardarCompra ();

        yield return Tarea ("Enciende el generador del sótano", "Start the generator in the basement", "generador");
        Luces (true);
        yield return new WaitForSeconds (1.5f);

        D ("Necesito leña. Hace un frío horrible.", "I need firewood. It's freezing.", 0f);
        yield return Tarea ("Coge leña de la cesta, junto a la chimenea", "Grab firewood from the basket by the fireplace", "lena");
        Sonar ("coger_lena", 0.9f);
        // This collects up to four active objects named "Tronco_lena", in whatever order the
        // search returns them. Three are shown in the player's arms and all four are hidden. If
        // fewer exist, Take just returns fewer.
        var troncos = FindObjectsByType<Transform> (FindObjectsInactive.Exclude)
            .Where (x => x.name == "Tronco_lena")
            .Take (4)
            .ToArray ();
        SostenerBrazada (0.5f, troncos.Take (3).ToArray ());
        foreach (var tronco in troncos) tronco.gameObject.SetActive (false);

        // Without a "chimenea" entry, the whole log-placing step and its photos are skipped and
        // play goes straight to the matches.
        if (objetos.ContainsKey ("chimenea"))
        {
            Accion ("chimenea", "Poner la leña", "Put the firewood in");
            yield return Tarea ("Pon la leña en la chimenea", "Put the firewood in the fireplace", "chimenea");

            var morillosAntes = GameObject.Find ("Morillos");
            if (morillosAntes)
            {
                Vector3 centro = Caja (morillosAntes).center;
                // The view direction snaps to the dominant horizontal axis from the logs toward a
                // fixed point. For example, a centre of (-2,0,-1) gives (-4,0,-3.5); since |x| is
                // larger, the result is (-1,0,0).
                Vector3 dir = new Vector3 (-6f, 0f, -4.5f) - centro;
                dir = Mathf.Abs (dir.x) > Mathf.Abs (dir.z)
                    ? new Vector3 (Mathf.Sign (dir.x), 0f, 0f)
                    : new Vector3 (0f, 0f, Mathf.Sign (dir.z));
                // With dir (-1,0,0), Cross(up, dir) is (0,0,1), so the camera sits at centre +
                // (-1.25,0.35,0.35) and looks back at the centre.
                yield return FotoDesde ("lena_antes_chimenea_vacia",
                    centro + dir * 1.25f + Vector3.up * 0.35f + Vector3.Cross (Vector3.up, dir) * 0.35f, centro);
            }

            Sonar ("coger_lena", 0.8f);
            var morillosDejar = GameObject.Find ("Morillos");
            // If the Morillos object is absent, the logs are dropped one unit in front of the
            // camera.
            Vector3 destino = morillosDejar
                ? Caja (morillosDejar).center
                : Jugador.I.camara.position + Jugador.I.camara.forward;
            yield return DejarEn (destino, 0.45f);

            TroncosHogar (true);
            var morillosDespues = GameObject.Find ("Morillos");
            if (morillosDespues)
            {
                // The held logs are released before the after-shot, so they don't appear in the
                // photo.
                Soltar ();
                Vector3 centro = Caja (morillosDespues).center;
                Vector3 dir = new Vector3 (-6f, 0f, -4.5f) - centro;
                dir = Mathf.Abs (dir.x) > Mathf.Abs (dir.z)
                    ? new Vector3 (Mathf.Sign (dir.x), 0f, 0f)
                    : new Vector3 (0f, 0f, Mathf.Sign (dir.z));
                yield return FotoDesde ("lena_despues_colocada",
                    centro + dir * 1.25f + Vector3.up * 0.35f + Vector3.Cross (Vector3.up, dir) * 0.35f, centro);
            }
            Accion ("chimenea", "Encender la chimenea", "Light the fireplace");
        }

        // This runs on both paths, so nothing is still held when the matches are picked up.
        Soltar ();
        yield return CogerCerillas ();
        yield return FotoPrueba ("cerillas_en_la_mano", null, 0f, 0f);
        yield return EncenderConCerilla ("chimenea", "Enciende la chimenea", "Light the fireplace", true);
        Fuego (true);
        Sonar (sonidoFuego ? sonidoFuego : S ("encender_fuego"), 0.7f);
        if (Lluvia.I) Lluvia.I.Aflojar (0.5f, 2f, 4f);

        // The photo of the burning logs is taken only in test mode, after 1.5 seconds for the fire
        // to show.
        if (Prueba.Activa)
        {
            yield return new WaitForSeconds (1.5f);
            var morillosFuego = GameObject.Find ("Morillos");
            if (morillosFuego)
            {
                Vector3 centro = Caja (morillosFuego).center;
                Vector3 dir = new Vector3 (-6f, 0f, -4.5f) - centro;
                dir = Mathf.Abs (dir.x) > Mathf.Abs (dir.z)
                    ? new Vector3 (Mathf.Sign (dir.x), 0f, 0f)
                    : new Vector3 (0f, 0f, Mathf.Sign (dir.z));
                yield return FotoDesde ("lena_ardiendo",
                    centro + dir * 1.25f + Vector3.up * 0.35f + Vector3.Cross (Vector3.up, dir) * 0.35f, centro);
            }
        }

        if (objetos.ContainsKey ("quinque"))
        {
            yield return Callar ();
            yield return EncenderConCerilla ("quinque", "Enciende el quinqué de la mesa de la cocina", "Light the oil lamp on the kitchen table", false);
            // This extra match sound plays only when the counter has gone below zero after
            // lighting the lamp.
            if (cerillas < 0) Sonar ("cerilla", 0.8f);
            yield return new WaitForSeconds (EXTRA_SUSTO);
            Llamas (true);
        }

        // The flag is cleared together with Soltar so later steps don't treat the match box as
        // still held.
        if (cajaCerillasEnMano)
        {
            Soltar ();
            cajaCerillasEnMano = false;
        }
        yield return new WaitForSeconds (1f);

        yield return Cocinar2 ();
        yield return Fregar2 ();
        yield return Callar ();

        D ("Tengo que llamar a mamá.", "I need to call Mom.", 0f);
        yield return Tarea ("Llama a tu madre (teléfono de la pared, junto a la bajada al sótano)",
                            "Call your mom (wall phone, by the basement stairs)", "telefono");
        Sonar ("telefono_marcar", EXTRA_SUSTO);
        yield return new WaitForSeconds (2.5f);

        D ("Mamá, soy yo.", "Mom, it's me.", 0f);
        D ("MAMÁ: ¿Has llegado bien, cariño?", "MOM: Did you get there okay, honey?", 0f);
        // Each option is a Spanish/English pair. The choice is not used afterwards here, so both
        // answers lead to the same lines.
        yield return Responder (new (string, string)[]
        {
            ("Sí, mamá. Está todo lleno de polvo, pero bien.", "Yeah, mom. Everything's dusty, but fine."),
            ("Más o menos. Esto está en mitad de la nada.", "Kind of. This place is in the middle of nowhere."),
        });
        D ("MAMÁ: Graba la cabaña con la cámara, que quiero verla. Y no salgas de noche, ¿eh?",
           "MOM: Film the cabin with the camera, I want to see it. And don't go out at night, okay?", 0f);
        D ("Vacío la cabaña, la grabo y vuelvo.", "I'll clear it out, film it, come home.", 0f);
        D ("Te quiero. Adiós, mamá.", "Love you. Bye, mom.", 0f);
        yield return Callar ();
        Sonar ("telefono_colgar", EXTRA_SUSTO);

        // The camera has to be picked up before the cabin can be filmed, and Noche1 follows
        // directly, so this coroutine only ends once the first night does.
        yield return CogerCamara ();
        yield return GrabarCabana ();
        yield return Noche1 ();
    }
}
