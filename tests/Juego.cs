using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Arranca el juego como lo hace Main, cada prueba con sus preferencias en blanco.</summary>
public abstract class ConJuego : IDisposable
{
    readonly string dir;

    protected ConJuego()
    {
        dir = Path.Combine(Path.GetTempPath(), "juego-pruebas-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("STANDIN_DATA_PATH", dir);
        Host.Reset();
        // Lo estático que el juego no reinicia al arrancar (un proceso por partida): Prueba y las teclas leídas.
        Prueba.Limpiar(); Prueba.Activa = false;
        typeof(Teclas).GetField("cargado", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    public void Dispose() { Host.Reset(); try { Directory.Delete(dir, true); } catch (IOException) { } }

    protected static void Arrancar() => Host.Boot(Inicio.MontarEscena);
    /// <summary>Arranca y espera al menú principal.</summary>
    protected static void AlMenu() { Arrancar(); Assert.True(Esperar("NUEVA CINTA"), Pantalla()); }
    protected static void Pulsar(params Key[] teclas) { foreach (var k in teclas) Host.Press(k); }
    protected static string Pantalla() => string.Join("\n", Host.Screen());

    /// <summary>Deja correr el juego hasta que aparece el texto (o se acaba el tiempo).</summary>
    protected static bool Esperar(string texto, float segundos = 40f)
    {
        for (float t = 0; t < segundos; t += 0.5f)
        {
            if (Host.Screen().Any(s => s.Contains(texto))) return true;
            Host.Wait(0.5f);
        }
        return false;
    }
}

public class MenuPruebas : ConJuego
{
    [Fact]
    public void LaIntroLlevaAlMenuPrincipal()
    {
        var log = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (c, s, t) => log.Add(c);
        Arrancar();
        Host.Wait(1f);
        Assert.False(Menu.EnMenu);
        Assert.Contains(log, l => l.StartsWith("[Intro]"));
        Assert.True(Esperar("NUEVA CINTA"), Pantalla());
        Assert.True(Menu.EnMenu);
        Assert.Contains("OPCIONES", Pantalla());
    }
}
