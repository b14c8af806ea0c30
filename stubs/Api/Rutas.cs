// Stand-in for the shop's backend: every route the client calls, by controller (verb, path, body, answer).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace Api
{
    public static class Rutas
    {
        public static void Mapear(WebApplication app, Store s)
        {
            var d = s.D;
            void G(string r, Func<object> f) => app.MapGet("/api/" + r, () => Backend.Ok(s, f));
            void P<T>(string r, Func<T, object> f) => app.MapPost("/api/" + r, ([FromBody] T b) => Backend.Ok(s, () => f(b ?? throw new Falla("Solicitud sin cuerpo"))));
            void C(string r, Func<Consulta, object> f) => P(r, f);

            // Documento: pagos y reportes
            C("Documento/ObtenerTotalesRecaudadosPorDiaYCaja", q => s.Totales(q.IdSucursal, q.Mes, q.Anio, q.IdCaja));
            C("Documento/ObtenerTotalesRecaudadosPorDia", q => s.Totales(q.IdSucursal, q.Mes, q.Anio, 0));
            C("Documento/ObtenerPagosPorCajaYDia", q => s.PagosDia(q.IdCaja, q.Fecha));
            C("Documento/ObtenerPagoPorIdDocumento", q => s.Buscar(d.Pagos, p => p.id_documento == s.Doc(q.IdDocumento).Id, "El documento no tiene pago registrado"));
            P<DocReq>("Documento/RegistrarPagoYActualizarDocumento", s.Pagar);

            // Documento: documentos y stock por documento
            C("Documento/ObtenerDocumentosPorTipoYSucursal", q => s.Docs(q.IdSucursal, x => x.IdTipoDocumento == q.IdTipoDocumento));
            C("Documento/ObtenerDocumentosPorNumero", q => s.Docs(q.IdSucursal, x => x.NumeroDocumento == q.NumeroDocumento));
            C("Documento/ObtenerDocumentosDiaActual", q => s.Docs(q.IdSucursal, x => Store.Venta(x) && x.FechaEmision.Date == DateTime.Today));
            C("Documento/ObtenerDocumentosSemanaActual", q => s.Docs(q.IdSucursal, x => Store.Venta(x) && x.FechaEmision.Date > DateTime.Today.AddDays(-7)));
            C("Documento/ObtenerFacturasPorProductoYSucursal", q => s.Docs(q.IdSucursal, x => x.IdTipoDocumento is 7 or 8 && x.ListaItem.Items.Any(i => i.Codigo == q.IdProducto)));
            P<DocReq>("Documento/CrearOModificarDocumento", r => s.GuardarDocumento(r, false));
            P<DocReq>("Documento/CrearOModificarFacturaCompra", r => s.GuardarDocumento(r, true));
            C("Documento/AumentarStockPorDocumento", q => s.StockPorDocumento(q.IdDocumento, true));
            C("Documento/ActualizarStockPorDocumento", q => s.StockPorDocumento(q.IdDocumento, false));

            // Órdenes de trabajo y vehículos
            C("OrdenDeTrabajo/ObtenerOTPorId", q => s.Ot(q.IdOrdenTrabajo));
            P<Orden>("OrdenDeTrabajo/CrearOModificarOrdenDeTrabajo", s.GuardarOrden);
            C("OrdenDeTrabajo/ObtenerOrdenesDeTrabajoDiaActual", q => s.Ordenes(q.IdSucursal, 1));
            C("OrdenDeTrabajo/ObtenerOrdenesDeTrabajoSemanaActual", q => s.Ordenes(q.IdSucursal, 7));
            C("OrdenDeTrabajo/ObtenerOTsPorSucursal", q => s.Ordenes(q.IdSucursal, 0));
            C("OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo", q => s.Ot(q.IdOrdenTrabajo).OperadoresServicios);
            C("OrdenDeTrabajo/ObtenerServiciosPorOperador", q => s.ServiciosOperador(q.IdOperario));
            P<Vehiculo>("Vehiculo/AltaOModificarVehiculo", v => Backend.Msj(s.GuardarVehiculo(v), "Vehículo guardado con éxito"));
            C("Vehiculo/TraerVehiculoPorPatente", q => s.Buscar(d.Vehiculos, v => string.Equals(v.Patente, q.Patente?.Trim(), StringComparison.OrdinalIgnoreCase), "Vehículo no encontrado"));
            C("Vehiculo/TraerVehiculoPorId", q => s.Buscar(d.Vehiculos, v => v.Id == q.IdVehiculo, "Vehículo no encontrado"));

            // Servicios
            C("Servicio/TraerServicios", q => s.DeSuc(d.Servicios, q.IdSucursal, x => x.IdSucursal));
            G("Servicio/TraerTiposServicio", () => d.TiposServicio);
            P<TipoServicio>("Servicio/AltaOModificarTipoServicio", t => s.Guardar(d.TiposServicio, Store.Pide(t, t.TipoServicioNombre), "Tipo de servicio no encontrado"));
            P<Servicio>("Servicio/AltaOModificarServicio", x => Backend.Msj(s.GuardarServicio(x), "Servicio guardado con éxito"));
            app.MapGet("/api/Servicio/GenerarPlantillaCargaMasivaServicios", () => Results.File(Backend.Plantilla(),
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "PlantillaCargaMasivaServicios.xlsx"));
            // Carga masiva: todas las filas o ninguna; una carga fallida responde con estado de error
            app.MapPost("/api/Servicio/CargaMasivaServicios", ([FromBody] List<Servicio> l) =>
            {
                try { return Results.Ok(Backend.Ok(s, () => s.CargarServicios(l ?? new List<Servicio>()))); }
                catch (Falla e) { return Results.BadRequest(new Respuesta(false, e.Message, e.Message, null)); }
            });

            // Categorías, marcas, orígenes, medidas
            G("Categoria/ListarCategorias", () => d.Categorias);
            P<Categoria>("Categoria/AltaOModificarCategoria", c => s.Guardar(d.Categorias, Store.Pide(c, c.Nombre), "Categoría no encontrada", "Subcategorias"));
            P<Subcategoria>("Categoria/AltaOModificarSubcategoria", s.GuardarSub);
            G("Marca/ListarMarcas", () => d.Marcas);
            G("Origen/ListarOrigenes", () => d.Origenes);
            G("Medida/ListarMedidas", () => d.Medidas);

            // Clientes, personas, colaboradores, sucursales y cajas
            G("Cliente/ListarClientes", () => d.Clientes);
            C("Cliente/ConsultaCliente", q => Backend.Msj(s.Buscar(d.Clientes, c => Store.Igual(c.id_rut, q.Rut), "Cliente no encontrado"), "Cliente encontrado"));
            C("Cliente/DatosEmpresa", q => Backend.Msj(s.DatosEmpresa(q.Rut), "Empresa encontrada"));
            C("Cliente/DatosPersona", q => Backend.Msj(s.DatosPersona(q.Rut), "Persona encontrada"));
            P<JsonObject>("Cliente/AltaOModificarClienteEmpresa", b => Backend.Msj(s.AltaCliente(b, true), "Cliente guardado con éxito"));
            P<JsonObject>("Cliente/AltaOModificarClientePersona", b => Backend.Msj(s.AltaCliente(b, false), "Cliente guardado con éxito"));
            C("Persona/ConsultaPersona", q => s.Persona(q.Rut));
            G("Colaborador/ListarCargos", () => d.Cargos);
            G("Colaborador/ListarColaboradores", s.Colaboradores);
            G("Sucursal/ListarSucursales", () => d.Sucursales);
            C("Caja/TraerCajasPorSucursal", q => s.DeSuc(d.Cajas, q.IdSucursal, c => c.IdSucursal));

            // Stock, productos, proveedores y negocios
            G("Stock/TraerTodasLasUbicacionesStock", () => d.Ubicaciones);
            G("Stock/TraerTodosLosUltimosStock", s.Ultimos);
            C("Stock/ObtenerUltimoStockPorProducto", q => s.Ultimos().Where(x => x.IdProducto == s.Prod(q.IdProducto).Id).ToList());
            P<List<Stock>>("Stock/ActualizarStockMultiple", s.Aplicar);
            P<Mover>("Stock/MoverStock", m => s.Mover(m.IdUbicacionStockOrigen, m.IdUbicacionStockDestino, new List<Mover> { m }));
            P<Mover>("Stock/MoverStockMultiple", m => s.Mover(m.IdUbicacionStockOrigen, m.IdUbicacionStockDestino, m.Productos));
            G("Producto/ListarTodosLosProductos", () => d.Productos);
            C("Producto/ListarProductosNegocio", q => s.ProductosNegocio(q.IdSucursal));
            G("Proveedor/TraerProveedores", () => d.Proveedores);
            C("Negocio/ObtenerUltimosNegocios", q => s.UltimosNegocios(q.IdSucursal, q.IdProductos));
            P<List<Negocio>>("Negocio/CargarNegocioFactura", s.CargarNegocios);

            // Descuentos
            C("Descuento/ObtenerDescuentosProductosPorSucursal", q => s.DeSuc(d.Descuentos, q.IdSucursal, x => x.IdSucursal).Where(x => x.Estado && x.IdProducto > 0));
            C("Descuento/ObtenerDescuentosServiciosPorSucursal", q => s.DeSuc(d.Descuentos, q.IdSucursal, x => x.IdSucursal).Where(x => x.Estado && x.IdServicio > 0));
            C("Descuento/ObtenerDescuentosActivosPorServicioYSucursal", q => s.DeSuc(d.Descuentos, q.IdSucursal, x => x.IdSucursal).Where(x => x.Estado && x.IdServicio == q.IdServicio));
            C("Descuento/DarBajaDescuento", q =>
            {
                var descuento = s.Buscar(d.Descuentos, x => x.IdDescuento == q.IdDescuento, "Descuento no encontrado");
                descuento.Estado = false;
                descuento.FechaModificacion = DateTime.Now;
                return Backend.Msj(descuento, "Descuento dado de baja");
            });

            // Retiros
            C("Retiro/TraerRetirosPorCajaYDia", q => s.Retiros(0, s.CajaDe(q.IdCaja).Id, f => f.Date == q.Fecha.Date));
            C("Retiro/TraerRetirosPorMes", q => s.RetirosMes(q, 0));
            C("Retiro/TraerRetirosPorMesYCaja", q => s.RetirosMes(q, q.IdCaja));
        }
    }
}
