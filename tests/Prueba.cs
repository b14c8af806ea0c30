/*
 * Base class for the xUnit tests: its constructor resets the engine host, starts the replacement
 * backend on a free loopback port and builds the scene with a session pointing at that URL, and
 * Dispose resets the host again before stopping and disposing the backend. The reflection helpers
 * read and write UI fields by name, including private ones, so tests can drive screens much as
 * user input would. Parallel runs are disabled for the assembly because tests share the static
 * engine host, the DataManager instance and the process-wide current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Cada prueba arranca la API de reemplazo (datos frescos de seed.json) y arma la escena como lo hace el programa.
public abstract class Prueba : IDisposable
{
    protected readonly WebApplication api;
    protected readonly Escena escena;
    protected DataManager Datos => DataManager.Instance;

    protected Prueba()
    {
        // The es-CL culture groups thousands with a dot, which produces the amounts the tests
        // compare as text, such as "20.000".
        CultureInfo.CurrentCulture = new CultureInfo("es-CL");
        EngineHost.Reset();
        string url = "http://127.0.0.1:" + PuertoLibre();
        api = Api.Backend.Construir(new[] { "--urls", url });
        api.StartAsync().GetAwaiter().GetResult();
        escena = Escena.Construir(new Sesion { idSucursal = 1, idColaborador = 1, rutCasaMatriz = "76123456-0", urlApi = url });
    }

    static int PuertoLibre()
    {
        // Binding to port 0 lets the operating system choose an unused loopback port; the listener
        // is stopped before the backend is built so the backend can bind that same port.
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int puerto = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return puerto;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        api.StopAsync().GetAwaiter().GetResult();
        api.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    protected static List<T> Filas<T>(Component pantalla) where T : Component
    {
        return pantalla.gameObject.GetComponentsInChildren<T>().ToList();
    }

    protected static T Campo<T>(object o, string nombre)
    {
        // The loop walks up the base types because GetField with these flags does not return
        // private fields declared on a base class.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(nombre, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (f != null) return (T)f.GetValue(o);
        }
        // If no class in the chain declares the field, the exception carries only the field name.
        throw new ArgumentException(nombre);
    }

    // Cambia el tamaño de página que el inspector fija en una pantalla con paginación
    protected static void PorPagina(Component pantalla, int elementos) =>
        pantalla.GetType().GetField("elementosPorPagina", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pantalla, elementos);

    protected static string Texto(object o, string nombre) => Campo<TMP_Text>(o, nombre).text;

    protected static void Escribir(object o, string nombre, string texto) => Campo<TMP_InputField>(o, nombre).text = texto;

    /// <summary>
    /// The click is asserted rather than ignored, so a disabled or missing button fails the test at
    /// this point.
    /// </summary>
    protected static void Click(object o, string nombre) => Assert.True(EngineHost.Click(Campo<UnityEngine.UI.Button>(o, nombre)));

    // Un oyente como los de la escena: se agrega inactivo, recibe el evento y se registra al activarse
    protected static T Oyente<T>(ScriptableObject evento) where T : MonoBehaviour
    {
        // The object starts inactive so the Event field is already set when SetActive(true) runs
        // the listener's activation.
        GameObject objeto = new GameObject("Oyente");
        objeto.SetActive(false);
        T oyente = objeto.AddComponent<T>();
        typeof(T).GetField("Event").SetValue(oyente, evento);
        objeto.SetActive(true);
        return oyente;
    }
}
