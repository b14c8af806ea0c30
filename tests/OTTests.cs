/*
 * Checks work orders, vehicles and operators, mostly by calling ApiController directly and reading
 * the results it leaves in Datos (ordenesConsultadas, ordenConsultada, operadoresConsultados,
 * VehiculoConsultado). The order test first goes through the client-lookup UI to get a client and
 * then feeds that client into a new order. Later queries overwrite the same Datos fields, so each
 * assertion reads whatever the call just before it loaded.
 */
using System;
using System.Linq;
using Xunit;

public class OTTests : Prueba
{
    [Fact]
    public void OrdenesDeTrabajo_ClienteListasAltaYConsulta()
    {
        escena.Abrir(escena.ClienteOT);
        // With no order loaded the state reads -1. Asking for the client before any lookup returns
        // null and reports that the RUT is empty.
        Assert.Equal(-1, escena.OT.IdEstadoOT());
        Assert.Null(escena.ClienteOT.GetCliente());
        Assert.Contains("Rut no puede ser vacío", escena.UltimoMensaje);
        Escribir(escena.OTConsulta, "Contenido", "12345678-5");
        Click(escena.OTConsulta, "BotonConsulta");
        ClienteGenerico cliente = escena.ClienteOT.GetCliente();
        // The lookup by RUT loads the client, and its type is compared as the integer value of the
        // enum.
        Assert.Equal(("Juan Pérez Soto", (int)tipo_cliente.Particular), (cliente.NombreCliente, cliente.TipoCliente));

        ApiController api = escena.Api;
        api.ObtenerOrdenesDiaActual(1);
        // Only one seeded order, number 1, falls on the current day.
        Assert.Equal(1, Datos.ordenesConsultadas.Single().NumeroOrden);
        api.CrearOModificarOrdenDeTrabajo(new AltaOrdenDeTrabajoViewModel
        {
            IdCliente = 1, RutCliente = cliente.RutCliente, IdTipoCliente = cliente.TipoCliente, IdVehiculo = 1, IdEstadoOT = (int)estado_ot.LISTO,
            IdSupervisor = 1, IdSucursal = 1, Comentario = "Ruido en frenos", FechaEntrada = DateTime.Now, TiempoEstimado = 45,
            Carro = new ListaItem { Items = { new Item { IdTipoItem = 2, Codigo = 2, Descripcion = "Diagnóstico scanner", Cantidad = 1, PrecioUnitario = 25000 } } },
            OperadoresServicios = { new OperadorServicio { IdServicio = 2, IdOperador = 3, ValorServicio = 25000 } }
        });
        Assert.Equal("Orden de trabajo Guardada.", escena.UltimoMensaje);
        // Saving loads the new order back into Datos, numbered 2, with the client's RUT.
        Assert.Equal((2, "12345678-5"), (Datos.ordenConsultada.NumeroOrden, Datos.ordenConsultada.RutCliente));
        Click(escena.OTConsulta, "BotonConsulta");
        // Looking up again once an order is loaded locks both the client type and the RUT input.
        Assert.False(escena.ClienteOT.TipoCliente.interactable);
        Assert.False(Campo<TMPro.TMP_InputField>(escena.OTConsulta, "Contenido").interactable);
        api.ObtenerOperadoresPorOrdenDeTrabajo(Datos.ordenConsultada.Id);
        Assert.Equal("Diagnóstico scanner", Datos.operadoresConsultados.Single().NombreServicio);
        api.ObtenerServiciosPorOperador(3);
        // The operator's services are appended after the earlier query, so the new service is the
        // last entry.
        Assert.Equal("Diagnóstico scanner", Datos.operadoresConsultados.Last().NombreServicio);
        api.ObtenerOrdenesSemanaActual(1);
        Assert.Equal(2, Datos.ordenesConsultadas.Count);
        api.ObtenerTodasLasOrdenes(1);
        // With the new order, both the week and the full listings hold orders 1 and 2.
        Assert.Equal(new[] { 1, 2 }, Datos.ordenesConsultadas.Select(o => o.NumeroOrden));
        api.ObtenerOTPorId(1);
        Assert.Equal("Mantención de 85.000 km", Datos.ordenConsultada.Comentario);
        // Loading order 1 by Id also sets the state that the OT view reports.
        Assert.Equal(1, escena.OT.IdEstadoOT());
    }

    [Fact]
    public void Vehiculo_PorPatenteDesconocidaYAlta()
    {
        ApiController api = escena.Api;
        // The plate lookup accepts lowercase input.
        api.ObtenerVehiculoPorPatente("abcd12");
        Assert.Equal(("Toyota", "Yaris"), (Datos.VehiculoConsultado.Marca, Datos.VehiculoConsultado.Modelo));
        api.ObtenerVehiculoPorPatente("ZZZZ99");
        Assert.Equal("Patente no encontrada", escena.UltimoMensaje);
        api.AltaVehiculo(new Vehiculo { Patente = "GHJK34", Marca = "Kia", Modelo = "Rio", Year = 2020, Kilometraje = 30000 });
        Assert.Equal("Vehículo guardado con éxito", escena.UltimoMensaje);
        api.ObtenerVehiculoPorPatente("GHJK34");
        // The newly added vehicle gets Id 2 and can be found by its plate right away.
        Assert.Equal((2, "Rio"), (Datos.VehiculoConsultado.Id, Datos.VehiculoConsultado.Modelo));
    }

    [Fact]
    public void Operadores_PorOrdenYPorOperador()
    {
        escena.Api.ObtenerOperadoresPorOrdenDeTrabajo(1);
        Assert.Equal(new[] { "Cambio de aceite", "Alineación" }, Datos.operadoresConsultados.Select(o => o.NombreServicio));
        escena.Api.ObtenerServiciosPorOperador(3);
        // Operator 3's services add up to 35000.
        Assert.Equal(35000m, Datos.operadoresConsultados.Sum(o => o.ValorServicio));
        escena.Api.ObtenerOperadoresPorOrdenDeTrabajo(99);
        Assert.Equal("Sin Operadores ingresado en esta OT", escena.UltimoMensaje);
    }
}
