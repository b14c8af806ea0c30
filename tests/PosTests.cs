/*
 * Covers the point-of-sale flow: creating and editing services with bonus and discount rules,
 * downloading the service template and bulk-loading services, searching, paging and filtering the
 * product and service sale lists, and building a cart whose totals include IVA and an extra
 * discount. It also turns the cart into vouchers and quotations and checks that a voucher reserves
 * stock and cannot be edited later. Many steps only assign a search field's text, and the helpers
 * Codigos and Servicios advance one frame before reading rows so that those changes are applied. A
 * separate class unit-tests Paginacion on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelDataReader;
using UnityEngine;
using Xunit;

public class PosTests : Prueba
{
    List<string> Codigos()
    {
        EngineHost.Frame();
        return Filas<FilaProductoVenta>(escena.PosProductos).Select(f => f.CodInterno.text).OrderBy(c => c).ToList();
    }

    List<FilaServicioVenta> Servicios()
    {
        EngineHost.Frame();
        return Filas<FilaServicioVenta>(escena.PosServicios);
    }

    /// <summary>
    /// Single throws unless exactly one row has that code, so this also checks that codes are
    /// unique in the list.
    /// </summary>
    FilaProductoVenta Producto(string codigo) => Filas<FilaProductoVenta>(escena.PosProductos).Single(f => f.CodInterno.text == codigo);

    void Poner(object o, string campo, string valor) => Campo<Campo>(o, campo).SetInput(valor);

    [Fact]
    public void Servicio_CreaConBonificacionModificaYQuitaDescuento()
    {
        VistaServicio v = escena.Servicio;
        escena.Abrir(v);
        v.FormularioAltaServicio();
        Poner(v, "DescripcionServicio_field", "Limpieza de motor");
        Poner(v, "PrecioNeto_field", "20000");
        Poner(v, "BonificacionPorcentaje_field", "5");
        Poner(v, "BonificacionValor_field", "500");
        Poner(v, "HH_field", "90");
        // Index 1 picks the first real category of the dropdown list.
        Campo<DropdownControllerWithSearch>(v, "CategoriaDropdown").lista.value = 1;
        v.AltaServicio();
        // Validation stops on the missing name even though every other field is filled.
        Assert.Equal("Revisar los siguientes valores: Debe ingresar un nombre para el servicio.", escena.UltimoMensaje);
        Poner(v, "NombreServicio_field", "Lavado de motor");
        // The total bonus adds the percentage and the fixed value: 5% of 20000 = 1000, plus 500 =
        // 1500, shown with a dot thousands separator.
        Assert.Equal("1.500", Texto(v, "BonificacionTotalText"));
        v.AltaServicio();
        Assert.Equal("Servicio guardado con éxito", escena.UltimoMensaje);

        escena.Abrir(escena.PosServicios);
        // 90 minutes is shown as "1 Hora 30 min".
        Assert.Equal("1 Hora 30 min", Servicios().Single(f => f.Nombre.text == "Lavado de motor").HH.text);
        Assert.Equal(1500m, Datos.servicios.Single(s => s.Nombre == "Lavado de motor").BonificacionTotal);
        FilaServicioVenta aceite = Servicios().Single(f => f.Nombre.text == "Cambio de aceite"), scanner = Servicios().Single(f => f.Nombre.text == "Diagnóstico scanner");
        // Selecting a sale row opens the service view filled with that service, including its code
        // and branch.
        aceite.Seleccionar();
        Assert.True(v.gameObject.activeInHierarchy);
        Assert.Equal("1", Texto(v, "CodServicio"));
        Assert.Equal("Temuco Centro", Texto(v, "NombreSucursal"));
        List<FilaDescuentoProducto> descuentos = Filas<FilaDescuentoProducto>(v);
        Assert.Equal(new[] { "Aniversario", "Cliente frecuente" }, descuentos.Select(d => d.Descuento.text));
        // Each discount row shows the service price after that discount.
        Assert.Equal("13500", descuentos[0].ValorConDescuento.text);
        // Removing a discount takes effect after a frame, leaving only the other one.
        descuentos[0].Quitar();
        EngineHost.Frame();
        Assert.Equal("Cliente frecuente", Filas<FilaDescuentoProducto>(v).Single().Descuento.text);

        // The inputs accept a dot thousands separator for the price and a comma for decimals in
        // the percentage.
        Poner(v, "PrecioNeto_field", "45.000");
        Poner(v, "BonificacionPorcentaje_field", "12,5");
        Poner(v, "BonificacionValor_field", "0");
        v.ModificarServicio();
        escena.Api.ObtenerServicios(1);
        aceite.Seleccionar();
        // After reloading, the percentage comes back in the same comma format it was typed in.
        Assert.Equal("12,5", Campo<Campo>(v, "BonificacionPorcentaje_field").GetInput());
        v.ModificarServicio();
        escena.Api.ObtenerServicios(1);
        Assert.Equal(45000m, Datos.ObtenerServicioPorId(1).Precio);
        Assert.Equal(12.5f, Datos.ObtenerServicioPorId(1).BonificacionPorcentaje);
        // 12.5% of 45000 = 5625, plus a fixed bonus of 0.
        Assert.Equal(5625m, Datos.ObtenerServicioPorId(1).BonificacionTotal);

        scanner.Seleccionar();
        // Selecting another service replaces every field, so its bonus total shows "0" and not the
        // previous service's value.
        Assert.Equal(("2", "Diagnóstico scanner", "0"), (Texto(v, "CodServicio"), Campo<Campo>(v, "NombreServicio_field").GetInput(), Texto(v, "BonificacionTotalText")));
    }

    [Fact]
    public void TiposServicio_PlantillaYCargaMasiva()
    {
        Assert.Equal(new[] { "Mantención", "Diagnóstico", "Alineación y balanceo" }, Datos.tiposServicios.Select(t => t.TipoServicioNombre));
        // A unique temp path keeps runs from colliding, and the variable directs where the
        // template is saved, as the success message shows.
        string ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        Environment.SetEnvironmentVariable("SFB_SAVE_PATH", ruta);
        var columnas = new List<string>();
        try
        {
            escena.Api.DescargarPlantillaServicios();
            Assert.Equal("Plantilla descargada exitosamente en: " + ruta, escena.UltimoMensaje);
            // ExcelDataReader needs the code-pages encoding provider registered on .NET Core
            // before it can open a workbook.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            using (FileStream archivo = File.OpenRead(ruta))
            using (IExcelDataReader hoja = ExcelReaderFactory.CreateReader(archivo))
            {
                // Only the first row is read, which holds the column headers.
                hoja.Read();
                for (int i = 0; i < hoja.FieldCount; i++) columnas.Add(hoja.GetString(i));
            }
        }
        finally
        {
            // The variable is cleared and the file deleted even if a check inside the try fails.
            Environment.SetEnvironmentVariable("SFB_SAVE_PATH", null);
            File.Delete(ruta);
        }
        Assert.Equal(new[] { "Nombre", "Descripcion", "Precio", "IdTipoServicio", "Minutos", "BonificacionPorcentaje", "BonificacionValor" }, columnas);

        Servicio rotacion = new Servicio { Nombre = "Rotación de neumáticos", Descripcion = "Rotación de las 4 ruedas", Precio = 8000, IdTipoServicio = 3, Minutos = 20, IdSucursal = 1 };
        // One row has a type Id that does not exist, so the server answers 400.
        escena.Api.CargaMasivaServicios(new List<Servicio> { rotacion, new Servicio { Nombre = "Sin tipo", IdTipoServicio = 99, IdSucursal = 1 } });
        Assert.Equal("Error en la carga masiva de servicios: HTTP/1.1 400 Bad Request", escena.UltimoMensaje);
        escena.Abrir(escena.PosServicios);
        // The list still has the three seeded services, so the valid row in the failed batch was
        // not stored either.
        Assert.Equal(3, Servicios().Count);
        escena.Api.CargaMasivaServicios(new List<Servicio> { rotacion });
        Assert.Equal("Carga masiva de servicios exitosa.", escena.UltimoMensaje);
        escena.PosServicios.SolicitarListaDeServicios();
        FilaServicioVenta fila = Servicios().Single(f => f.Nombre.text == "Rotación de neumáticos");
        // The category column shows the type name for IdTipoServicio 3.
        Assert.Equal("Alineación y balanceo", fila.Categoria.text);
        fila.Seleccionar();
        // A service loaded without bonus fields shows a total bonus of "0".
        Assert.Equal("0", Texto(escena.Servicio, "BonificacionTotalText"));
    }

    [Fact]
    public void ProductosVenta_ListaBuscaYFiltraPorCategoria()
    {
        escena.Abrir(escena.PosProductos);
        Assert.Equal(8, Codigos().Count);
        FilaProductoVenta filtro = Producto("FIL-001");
        // The stock column shows branch stock, 20 + 6 = 26, with the main location and a formatted
        // price.
        Assert.Equal(("26", "Bodega Central", "8.990"), (filtro.Stock.text, filtro.Ubicacion.text, filtro.Precio.text));
        // Desde la última página, la búsqueda vuelve a la primera
        PorPagina(escena.PosProductos, 3);
        escena.PosProductos.ActualizarListaProductos();
        Click(escena.PosProductos, "botonPaginaSiguiente");
        Click(escena.PosProductos, "botonPaginaSiguiente");
        escena.PosProductos.searchInputField.text = "bosch";
        Assert.Equal(new[] { "BOB-001", "FIL-003" }, Codigos());
        // The search leaves 2 results, which fit on page 1 of 1.
        Assert.Equal(("1", "1", "2"), (Texto(escena.PosProductos, "paginaActualText"), Texto(escena.PosProductos, "TotalPaginasText"), Texto(escena.PosProductos, "totalElementosText")));
        // The general search also matches the origin text.
        escena.PosProductos.searchInputField.text = "japón";
        Assert.Equal(new[] { "BUJ-001" }, Codigos());
        escena.PosProductos.searchInputField.text = "";
        // The search text is cleared first so that only the category filter applies.
        escena.PosProductos.FiltroCategorias.value = 2;
        Assert.Equal(new[] { "BOB-001", "BUJ-001" }, Codigos());
    }

    // Mismo MatchesWildcard que ProductosHandler: comienza por, termina en, exacto entre comillas, contiene
    [Fact]
    public void ProductosVenta_BusquedaPorCodigoConComodines()
    {
        escena.Abrir(escena.PosProductos);
        var codigo = escena.PosProductos.searchCodigo;
        codigo.text = "fil*";
        Assert.Equal(new[] { "FIL-001", "FIL-002", "FIL-003" }, Codigos());
        codigo.text = "*2"; // FIL-001 por su referencia MANN-W712
        Assert.Equal(new[] { "ACE-002", "FIL-001", "FIL-002", "FIL-003" }, Codigos());
        codigo.text = "\"";
        Assert.Empty(Codigos());
        // A quoted value must equal a whole field, so "\"5w30\"" finds nothing while the plain
        // text matches by substring.
        codigo.text = "\"5w30\"";
        Assert.Empty(Codigos());
        codigo.text = "5w30";
        Assert.Equal(new[] { "ACE-001" }, Codigos());
    }

    [Fact]
    public void ServiciosVenta_ListaBuscaYFiltraPorTipo()
    {
        escena.Abrir(escena.PosServicios);
        FilaServicioVenta diagnostico = Servicios().Single(f => f.Nombre.text == "Diagnóstico scanner");
        // A service under an hour shows only minutes, "45 min".
        Assert.Equal(("Diagnóstico", "25.000", "45 min"), (diagnostico.Categoria.text, diagnostico.Precio.text, diagnostico.HH.text));
        Assert.Equal(3, Servicios().Count);
        escena.PosServicios.searchInputField.text = "\"";
        Assert.Empty(Servicios());
        // The text search ignores case.
        escena.PosServicios.searchInputField.text = "ACEITE";
        Assert.Equal("Cambio de aceite", Servicios().Single().Nombre.text);
        escena.PosServicios.searchInputField.text = "";
        // The type filter is applied by calling EjecutarBusqueda, with the text search empty.
        escena.PosServicios.FiltroCategorias.value = 3;
        escena.PosServicios.EjecutarBusqueda();
        Assert.Equal("Alineación", Servicios().Single().Nombre.text);
        escena.PosServicios.LimpiarFiltros();
        Assert.Equal(3, Servicios().Count);
    }

    [Fact]
    public void Carro_TotalesConIvaDescuentoAdicionalYStock()
    {
        escena.Abrir(escena.Vouchers);
        // The fourth unit is refused, so only 3 units of BOB-001 are available here.
        for (int i = 0; i < 4; i++) Producto("BOB-001").Agregar();
        Assert.Equal("No hay stock suficiente del producto en la ubicacion seleccionada.", escena.UltimoMensaje);
        Producto("AMO-001").Agregar();
        PosHandler pos = escena.Pos;
        Assert.Equal(3, Datos.CarroActual.Items[0].Cantidad);
        // NETO is TOTAL divided by 1.19, 168960 / 1.19 = 141983.19, and IVA is the remainder,
        // 26976.81.
        Assert.Equal((168960m, 141983.19m, 26976.81m), (pos.TOTAL, pos.NETO, pos.IVA));
        pos.descuentoAdicional = 10;
        // The extra discount is a percentage applied when the list is recomputed: 10% of 168960 =
        // 16896, leaving 152064, whose net is 152064 / 1.19 = 127784.87.
        pos.ObtenerListaActual();
        Assert.Equal((152064m, 16896m, 127784.87m), (pos.TOTAL, pos.TOTAL_DESCUENTOS, pos.NETO));

        // The extra discount is reset so that the service totals below start from 168960.
        pos.descuentoAdicional = 0;
        FilaServicioVenta alineacion = Servicios().Single(f => f.Nombre.text == "Alineación");
        // Adding the same service twice stacks on one item with quantity 2, of type 2 and code 3,
        // and raises the total by 40000.
        alineacion.Agregar();
        alineacion.Agregar();
        Item servicio = Datos.CarroActual.Items.Last();
        Assert.Equal((2, 3, "Alineación", 2, 208960m), (servicio.IdTipoItem, servicio.Codigo.Value, servicio.Descripcion, servicio.Cantidad, pos.TOTAL));

        // El voucher reserva el stock: la lista del POS se actualiza y el carro ya no acepta lo que no queda.
        escena.Documento.gameObject.SetActive(true);
        escena.Documento.FormularioAltaVoucher();
        Escribir(escena.DocumentoConsulta, "Contenido", "12345678-5");
        Click(escena.DocumentoConsulta, "BotonConsulta");
        escena.Documento.GenerarVoucher();
        // The voucher number is kept to find its row after the cart is emptied.
        string numero = Datos.documentoConsultado.NumeroDocumento.ToString();
        escena.Vouchers.VaciarVoucher();
        EngineHost.Frame();
        // The 3 units sold are reserved, so BOB-001 shows 0 and can no longer be added.
        Assert.Equal("0", Producto("BOB-001").Stock.text);
        Producto("BOB-001").Agregar();
        Assert.Empty(Datos.CarroActual.Items);

        // The row is matched by both number and RUT because numbers repeat across documents.
        Filas<FilaVoucher>(escena.Vouchers).Single(f => f.Numero.text == numero && f.RutCliente.text == "12345678-5").Seleccionar();
        Servicios().Single(f => f.Nombre.text == "Alineación").Agregar();
        Assert.Equal("El voucher cargado no se puede modificar.", escena.UltimoMensaje);
    }

    [Fact]
    public void Cotizacion_RutInvalidoYLuegoCreada()
    {
        escena.Abrir(escena.Vouchers);
        Producto("FIL-002").Agregar();
        VistaDocumento doc = escena.Documento;
        doc.gameObject.SetActive(true);
        doc.FormularioCotizacion();
        Assert.Equal("COTIZACION", Texto(doc, "TituloText"));
        // The check digit does not match the number, so the RUT is rejected before anything is
        // saved.
        Poner(doc, "Rut_field", "12345678-9");
        Poner(doc, "NombreRazonSocial_field", "Cliente de paso");
        Poner(doc, "telefono_principal_field", "+56911110000");
        doc.GenerarCotizacion();
        Assert.Equal("Revisar los siguientes valores :  Rut no válido.", escena.UltimoMensaje);
        Escribir(escena.DocumentoConsulta, "Contenido", "15678432-K");
        Click(escena.DocumentoConsulta, "BotonConsulta");
        doc.GenerarCotizacion();
        // A successful quotation closes the form, and it does not show up in the voucher list.
        Assert.False(doc.gameObject.activeSelf);
        EngineHost.Frame();
        Assert.DoesNotContain(Filas<FilaVoucher>(escena.Vouchers), f => f.Total.text == "7.990");

        escena.Cotizaciones.gameObject.SetActive(true);
        escena.Cotizaciones.SolicitarCotizaciones();
        EngineHost.Frame();
        // The quotation appears as number 2 under the name of the client found by RUT, with the
        // price of FIL-002.
        Assert.Contains(Filas<FilaVoucher>(escena.Cotizaciones), f => f.Numero.text == "2" && f.NombreCliente.text == "María González Rojas" && f.Total.text == "7.990");
    }

    [Fact]
    public void Cotizacion_SeCargaEnCarroYPasaAVoucher()
    {
        escena.Abrir(escena.Vouchers);
        CotizacionesHandler cotizaciones = escena.Cotizaciones;
        cotizaciones.gameObject.SetActive(true);
        cotizaciones.SolicitarCotizaciones();
        // Selecting the single seeded quotation loads its items and discounts into the cart.
        Filas<FilaVoucher>(cotizaciones).Single().Seleccionar();
        Assert.Equal("N. Documento : 1", Texto(cotizaciones, "NumeroDocumentoText"));
        Assert.Equal("Cliente : María González Rojas", Texto(cotizaciones, "NombreCliente_Text"));
        Assert.Equal((93980m, 4000m), (escena.Pos.TOTAL, escena.Pos.TOTAL_DESCUENTOS));
        Assert.True(cotizaciones.BotonVoucher.activeSelf);

        escena.Documento.gameObject.SetActive(true);
        escena.Documento.FormularioAltaVoucher();
        Escribir(escena.DocumentoConsulta, "Contenido", "15678432-K");
        Click(escena.DocumentoConsulta, "BotonConsulta");
        escena.Documento.GenerarVoucher();
        // The voucher made from the quotation gets Id 3 and document type 5.
        Assert.Equal((3, 5), (Datos.documentoConsultado.Id, Datos.documentoConsultado.IdTipoDocumento));
        EngineHost.Frame();
        Assert.Contains(Filas<FilaVoucher>(escena.Vouchers), f => f.Numero.text == "3" && f.Total.text == "93.980");
        cotizaciones.SolicitarCotizaciones();
        EngineHost.Frame();
        // After becoming a voucher, the quotation is gone from the quotation list.
        Assert.Empty(Filas<FilaVoucher>(cotizaciones));
        Assert.Equal("0 Cotizaciones encontrados.", Texto(cotizaciones, "TituloText"));
    }

    [Fact]
    public void Vouchers_CajaFiltrosNavegacionYSemana()
    {
        escena.Abrir(escena.Vouchers);
        VoucherHandler v = escena.Vouchers;
        // The voucher view shows the current cash register.
        Assert.Equal("CAJA : Caja 1", Texto(v, "CajaActual_Text"));
        List<FilaVoucher> Lista()
        {
            EngineHost.Frame();
            return Filas<FilaVoucher>(v);
        }
        // Each row is flattened to "number RUT total" so that a whole filtered list is compared in
        // one assertion.
        string[] Vistas() => Lista().Select(f => f.Numero.text + " " + f.RutCliente.text + " " + f.Total.text).ToArray();
        // La lista es la del día; el día 1 el seed se junta en hoy y la lista trae también los documentos anteriores
        bool dia1 = DateTime.Today.Day == 1;

        // Filtering by RUT works from the digits alone and runs when Return is pressed.
        v.searchNRut.text = "77234567";
        EngineHost.Press(KeyCode.Return);
        Assert.Equal(dia1 ? new[] { "2 77234567-4 65.980", "1 77234567-4 25.000" } : new[] { "2 77234567-4 65.980" }, Vistas());
        v.searchNRut.text = "";
        v.searchNombre.text = "juan";
        v.AplicarFiltrosVoucher();
        Assert.Equal(dia1 ? new[] { "1 12345678-5 23.990", "1 12345678-5 13.960" } : new[] { "1 12345678-5 23.990" }, Vistas());
        v.searchNombre.text = "";
        v.searchNDocumento.text = "2";
        v.AplicarFiltrosVoucher();
        // Document numbers repeat across clients, so number 2 matches two vouchers.
        Assert.Equal(new[] { "2 77234567-4 65.980", "2 15678432-K 20.000" }, Vistas());

        v.LimpiarFiltrosVoucher();
        // After clearing, the rows follow the order of Datos.documentos, so the first row is the
        // first document.
        Lista()[0].Seleccionar();
        Assert.Equal(Datos.documentos[0].Id, Datos.documentoConsultado.Id);
        // PageDown moves to the next voucher, and CargarVoucherAnterior moves back.
        EngineHost.Press(KeyCode.PageDown);
        EngineHost.Frame();
        Assert.Equal(Datos.documentos[1].Id, Datos.documentoConsultado.Id);
        Assert.Equal(Datos.documentos[1].NumeroDocumento.ToString(), Texto(v, "NumeroDocumentoText"));
        v.CargarVoucherAnterior();
        Assert.Equal(Datos.documentos[0].Id, Datos.documentoConsultado.Id);

        v.SolicitarVoucherSemana();
        Assert.Equal(6, Lista().Count); // ventas: sin la cotización ni la factura de compra
        // The seeded quotation, with its total of 93.980, is not in the weekly sales list.
        Assert.DoesNotContain(Lista(), f => f.Total.text == "93.980");
        // The lookup by number replaces the list with only the two documents numbered 2.
        escena.Api.ObtenerDocumentosPorNumero(1, 2);
        Assert.Equal(2, Lista().Count(f => f.Numero.text == "2"));
        Assert.Equal(2, Lista().Count);
    }
}

public class PaginacionTests
{
    [Fact]
    public void Paginacion_PaginasYLimites()
    {
        // 25 items at 10 per page give 3 pages, counted from 1.
        Paginacion p = new Paginacion(25, 10);
        Assert.Equal(3, p.TotalPaginas);
        // Going back from the first page stays on it.
        p.PaginaAnterior();
        Assert.True(p.EsPrimeraPagina());
        Assert.Equal((0, 10), (p.ObtenerIndiceInicio(), p.ObtenerIndiceFinal()));
        // Extra Next calls stop at the last page.
        for (int i = 0; i < 4; i++) p.SiguientePagina();
        Assert.Equal(3, p.PaginaActual);
        Assert.True(p.EsUltimaPagina());
        // The end index is capped at the item count, 25, not 30.
        Assert.Equal((20, 25), (p.ObtenerIndiceInicio(), p.ObtenerIndiceFinal()));
        // Page 4 is out of range and is refused, while page 2 starts at index 10.
        Assert.False(p.IrAPagina(4));
        Assert.True(p.IrAPagina(2));
        Assert.False(p.EsUltimaPagina());
        Assert.Equal(10, p.ObtenerIndiceInicio());
    }
}
