// El arranque: lee la sesión de escena.json, arma la escena y corre frames hasta que se cierre (Enter o fin de la entrada).
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // Las máquinas de la tienda corren en español de Chile, y Unity toma la cultura del sistema.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-CL");
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
        string archivo = Path.Combine(AppContext.BaseDirectory, "escena.json");
        Sesion sesion = JsonConvert.DeserializeObject<Sesion>(File.ReadAllText(archivo));
        Escena escena = Escena.Construir(sesion);
        if (DataManager.Instance.sucursalActual == null)
        {
            Console.WriteLine("No se pudo cargar la sesión: ¿está corriendo la API en 127.0.0.1:5080?");
            return;
        }
        Console.WriteLine("Sesión: " + DataManager.Instance.Credenciales?.nombre + " (" + DataManager.Instance.Credenciales?.cargo + "), sucursal " + DataManager.Instance.sucursalActual.Nombre);
        escena.Abrir(escena.Vouchers);
        Console.WriteLine("Punto de venta abierto. Enter para salir.");
        Thread entrada = new Thread(() => Console.In.ReadLine()) { IsBackground = true };
        entrada.Start();
        while (entrada.IsAlive)
        {
            EngineHost.Frame();
            Thread.Sleep(33);
        }
    }
}
