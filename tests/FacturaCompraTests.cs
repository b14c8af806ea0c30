/*
 * Exercises the purchase invoice screen and the screens around it through the scene from Prueba.
 * The steps covered are entering the issuer by RUT, filling rows, totals with discounts and IVA,
 * saving, paging through saved invoices, loading their stock, moving that stock out of TRANSITO,
 * setting sale prices from an invoice, and the per-product cost history. Helpers chain the steps a
 * user takes: Catalogo selects a product in Productos, which fills FacturasNegocio with that
 * product's invoices. VerFactura then opens one of those invoices in F, and CargarStock4512 loads
 * the stock of saved invoice 4512. Several tests expect invoices 4512, 4630 and 3870 to exist
 * already for FIL-001, FIL-002 and BOB-001.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FacturaCompraTests : Prueba
{
    FacturaHandler F => escena.Factura;

    FilaFactura Fila(int i) => Filas<FilaFactura>(F)[i];

    /// <summary>
    /// Fills a row in the order a user would: the product is looked up from its code before the
    /// quantity and unit price that make up the row value are entered.
    /// </summary>
    static void Llenar(FilaFactura f, string codigo, int cantidad, int precio)
    {
        f.CodInterno_Input.text = codigo;
        f.BuscarProductoYActualizar();
        f.UpdateCantidad(cantidad.ToString());
        f.UpdatePrecioUnitario(precio.ToString());
    }

    /// <summary>
    /// The lookup runs inside the click, and any coroutine it starts is run once the onClick
    /// dispatch ends (EngineHost.Activando). Callers therefore read the issuer's name with no
    /// Frame.
    /// </summary>
    void Emisor(string rut)
    {
        Escribir(escena.FacturaConsulta, "Contenido", rut);
        Click(escena.FacturaConsulta, "BotonConsulta");
    }

    string Valor(string campo) => Campo<Campo>(F, campo).GetInput();

    /// <summary>
    /// Saves a one-row invoice from issuer 78345678-8; only the navigation test uses it, to have a
    /// second saved invoice for FIL-001.
    /// </summary>
    void GuardarFactura(string numero, string codigo, int cantidad, int precio)
    {
        escena.Abrir(F);
        Emisor("78345678-8");
        Campo<Campo>(F, "NumeroFactura_field").SetInput(numero);
        Llenar(Fila(0), codigo, cantidad, precio);
        F.SubirFacturaDeCompra();
    }

    // Fila del catálogo en Productos -> historial de costos del producto
    void Catalogo(string codigo)
    {
        escena.Abrir(escena.Productos);
        Filas<FilaProducto>(escena.Productos).Single(f => f.CodInterno.text == codigo).Seleccionar();
    }

    // Historial de costos del producto -> "ver documento" de la factura con ese número
    void VerFactura(string codigo, string numero)
    {
        Catalogo(codigo);
        // VerDocumento loads that invoice into F, and the Frame lets any work queued by the load
        // finish before the test reads it.
        Filas<FilaFacturaProducto>(escena.FacturasNegocio).Single(f => f.NumeroFactura.text == numero).VerDocumento();
        EngineHost.Frame();
    }

    void CargarStock4512()
    {
        VerFactura("FIL-002", "4512");
        F.CargarStockDeFacturaDeCompra();
        EngineHost.Frame();
    }

    [Fact]
    public void FacturaCompra_IngresaEmisorFilaYGuarda()
    {
        Catalogo("FIL-001"); // facturas guardadas del producto
        escena.Abrir(F);
        Emisor("78345678-8");
        Assert.Equal("Repuestos Andes S.A.", Valor("NombreRazonSocial_field"));
        // The code is typed in lowercase and shown uppercased as BUJ-001 after the lookup. The row
        // value is 10 × 1.500 = 15.000, with dots as thousands separators.
        Llenar(Fila(0), "buj-001", 10, 1500);
        Assert.Equal("Bujía NGK BKR6E níquel", Fila(0).Descripcion_Input.text);
        Assert.Equal("15.000", Fila(0).Valor_Input.text);
        // PageDown en una factura nueva no carga una guardada encima
        EngineHost.Press(KeyCode.PageDown);
        EngineHost.Frame();
        Assert.Equal(("", "BUJ-001"), (Valor("NumeroFactura_field"), Fila(0).CodInterno_Input.text));

        F.SubirFacturaDeCompra();
        Assert.Equal("Revisar los siguientes valores :  Debe ingresar el Numero de la Factura.", escena.UltimoMensaje);
        Campo<Campo>(F, "NumeroFactura_field").SetInput("9001");
        F.SubirFacturaDeCompra();
        EngineHost.Frame();
        Assert.Equal(7, Datos.documentoConsultado.IdTipoDocumento);
        Assert.Equal(9001, Datos.documentoConsultado.NumeroDocumento);
        Assert.True(F.CargarStockButton.activeSelf);
        // 17.850 is the 15.000 net plus 19% IVA (2.850).
        Assert.Equal("17.850", Valor("Total_field"));
    }

    [Fact]
    public void FacturaCompra_TotalesDesdeLasFilasConDescuentos()
    {
        escena.Abrir(F);
        Llenar(Fila(0), "BUJ-001", 10, 1500);
        // Row 0: 15.000 less a 1.000 discount leaves 14.000.
        Fila(0).UpdateDescuento("1.000");
        F.AgregarFila();
        // The Frame gives the added row its Start before it is filled.
        EngineHost.Frame();
        Llenar(Fila(1), "FIL-003", 2, 5000);
        Fila(1).Descuento_Porcentaje_Input.text = "10";
        // Row 1: 2 × 5.000 = 10.000, less 10%, gives 9.000.
        Fila(1).UpdateDescuentoPorcentaje("10");
        Assert.Equal("9.000", Fila(1).Valor_Input.text);
        // The net is 14.000 + 9.000 = 23.000, the discounts 1.000 + 1.000 = 2.000, and IVA at 19%
        // of 23.000 is 4.370, for a total of 27.370.
        Assert.Equal(23000, F.NETO);
        Assert.Equal(new[] { "2.000", "23.000", "4.370", "27.370" },
            new[] { "Descuentos_field", "Neto_field", "IVA_field", "Total_field" }.Select(Valor));
    }

    [Fact]
    public void FacturaCompra_CargaStockDeLaFacturaGuardada()
    {
        escena.Abrir(F);
        // A fresh invoice that was never saved cannot load stock.
        F.CargarStockDeFacturaDeCompra();
        Assert.Equal("Revisar los siguientes valores :  La Factura debe estar guardada.", escena.UltimoMensaje);

        VerFactura("FIL-002", "4512");
        Assert.True(F.CargarStockButton.activeSelf);
        F.CargarStockDeFacturaDeCompra();
        EngineHost.Frame();
        Assert.Equal("Stock actualizado con éxito", escena.UltimoMensaje);
        Assert.Equal(8, Datos.documentoConsultado.IdTipoDocumento);
        Assert.True(F.CargarNegocioButton.activeSelf);
        // Once stock is loaded the issuer is locked: the RUT input is read-only, and Click refuses
        // the lookup button.
        Assert.False(Campo<TMPro.TMP_InputField>(escena.FacturaConsulta, "Contenido").interactable);
        Assert.False(EngineHost.Click(escena.FacturaConsulta.BotonConsulta));
        escena.Abrir(escena.PosProductos);
        Assert.Equal("17", Filas<FilaProductoVenta>(escena.PosProductos).Single(f => f.CodInterno.text == "FIL-002").Stock.text);
    }

    [Fact]
    public void FacturasGuardadas_SeleccionaAnteriorYSiguiente()
    {
        // Saving 9001 gives FIL-001 a second invoice after 4512 to page to.
        GuardarFactura("9001", "FIL-001", 30, 4100);
        VerFactura("FIL-001", "4512");
        Assert.Equal("4512", Valor("NumeroFactura_field"));
        Assert.Equal(new[] { "FIL-001", "FIL-002" }, Filas<FilaFactura>(F).Select(f => f.CodInterno_Input.text));
        // 4512 comes first, so its previous button is hidden; PageDown then moves to the next
        // saved invoice.
        Assert.False(Campo<GameObject>(F, "BotonAnteriorDocumento").activeSelf);

        EngineHost.Press(KeyCode.PageDown);
        EngineHost.Frame();
        Assert.Equal("9001", Valor("NumeroFactura_field"));
        Assert.Equal("30", Fila(0).Cantidad_Input.text);
        // 9001 is the last one, so its next button is hidden.
        Assert.False(Campo<GameObject>(F, "BotonSiguienteDocumento").activeSelf);
        F.CargarDocumentoAnterior();
        EngineHost.Frame();
        Assert.Equal("4512", Valor("NumeroFactura_field"));
    }

    [Fact]
    public void MoverStockFactura_SaleDeTransitoYLosItemsApuntanAlDestino()
    {
        // Loading 4512's stock leaves its units in TRANSITO, which the move form shows as the
        // origin.
        CargarStock4512();
        Assert.True(F.MoverStockButton.activeSelf);
        escena.Abrir(escena.Mover);
        MoverStock m = escena.Mover;
        m.FormularioMoverSotckPorDocumento();
        Assert.Equal("TRANSITO", Texto(m, "UbiacionOrigenFactura_Text"));
        Assert.Equal("Repuestos Andes S.A.", Texto(m, "Emisor_Text"));
        // Picking TRANSITO again as the destination, equal to the origin, is refused before
        // anything moves.
        InventarioTests.Elegir(Campo<DropdownControllerWithSearch>(m, "Destino_SucursalDropdown"), "Temuco");
        InventarioTests.Elegir(Campo<DropdownControllerWithSearch>(m, "Destino_UbicacionesDropdown"), "TRANSITO");
        m.IntentarMoverFacturaStock();
        Assert.Equal("Revisar los siguientes valores :  El Origen debe se diferente del Destino.", escena.UltimoMensaje);

        InventarioTests.Elegir(Campo<DropdownControllerWithSearch>(m, "Destino_UbicacionesDropdown"), "Bodega Central");
        m.IntentarMoverFacturaStock();
        VerFactura("FIL-002", "4512");
        Assert.All(Datos.documentoConsultado.ListaItem.Items, i => Assert.Equal(1, i.IdUbicacionStock));
        Assert.False(F.MoverStockButton.activeSelf);
        // Refreshes Datos' stock for that product before it is read: all 17 units sit under
        // location 1, where the items now point, and none remain under location 3.
        escena.Api.ObtenerUltimoStockPorProducto(2);
        Assert.Equal(17, Datos.ObtenerStockPorIdUbicacionStock(1).Cantidad);
        Assert.Equal(0, Datos.ObtenerStockPorIdUbicacionStock(3).Cantidad);
    }

    [Fact]
    public void Negocio_FijaPreciosDesdeLaFacturaYElPosLosMuestra()
    {
        CargarStock4512();
        escena.Abrir(escena.Negocio);
        // Un item por página: los precios de todas las páginas se validan y se suben
        PorPagina(escena.Negocio, 1);
        escena.Negocio.PopulateItemList();
        var filas = Filas<FilaNegocioFactura>(escena.Negocio);
        Assert.Equal("FIL-001", filas.Single().CodInterno_Text.text);
        // With one item per page, FIL-002 is on page 2.
        escena.Negocio.SiguientePagina();
        Assert.Equal("FIL-002", Filas<FilaNegocioFactura>(escena.Negocio).Single().CodInterno_Text.text);
        escena.Negocio.PaginaAnterior();
        Assert.Equal("8.990", filas[0].PrecioFinalActual_Text.text);
        Assert.Equal("4.500", filas[0].PrecioUnitarioAnterior_Text.text);

        // A final price below FIL-001's cost is refused, with a message that names the product.
        filas[0].precioFinal_Input.text = "4.000";
        escena.Negocio.CargarPreciosDeFacturaDeCompra();
        Assert.Contains("FIL-001 no puede ser menor a su costo total", escena.UltimoMensaje);

        escena.Negocio.margen_porcentaje_Input.text = "40";
        escena.Negocio.ApplyMargenToAll();
        escena.Negocio.CargarSugeridoComoPrecioFinalEnTodos();
        escena.Negocio.CargarPreciosDeFacturaDeCompra();
        Assert.Equal("Operación realizada con éxito", escena.UltimoMensaje);
        escena.Abrir(escena.PosProductos);
        var pos = Filas<FilaProductoVenta>(escena.PosProductos);
        // 7.497 fits a 4.500 cost: 4.500 × 1.40 = 6.300, plus 19% IVA, gives 7.497.
        Assert.Equal("7.497", pos.Single(f => f.CodInterno.text == "FIL-001").Precio.text);
        Assert.Equal("6.331", pos.Single(f => f.CodInterno.text == "FIL-002").Precio.text);
    }

    [Fact]
    public void FilaNegocio_CostosMargenSugeridoYNetoIvaDelPrecioFinal()
    {
        VerFactura("FIL-002", "4512");
        escena.Abrir(escena.Negocio);
        escena.Negocio.PopulateItemList();
        FilaNegocioFactura f = Filas<FilaNegocioFactura>(escena.Negocio)[0];
        // 5.090 fits a 4.500 base: 10% from SetFletePorcentaje (450), plus 50 from SetLeyRepValor,
        // plus 2% from SetCreditoPorcentaje (90).
        f.SetFletePorcentaje(10);
        f.SetLeyRepValor(50);
        f.SetCreditoPorcentaje(2);
        Assert.Equal("5.090", f.CostoTotal_Text.text);
        f.margen_Input.text = "20";
        f.variacionPorcentaje_Input.text = "-5";
        // 6.905 fits 5.090 × 1.20 for the margin × 1.19 for IVA × 0.95 for the −5% variation,
        // rounded.
        f.AutoCalcularValor();
        Assert.Equal("6.905", f.Sugerido_Text.text);
        f.precioFinal_Input.text = "11.900";
        // A given final price is split into net and IVA: 11.900 / 1.19 = 10.000, leaving 1.900 of
        // IVA, both shown with two decimals.
        f.AutoCalcularValor();
        Assert.Equal("10.000,00", f.Neto_Text.text);
        Assert.Equal("1.900,00", f.IVA_Text.text);
    }

    [Fact]
    public void HistorialCostos_FacturasDelProductoYCostoPromedioPonderado()
    {
        Catalogo("BUJ-001");
        // BUJ-001 has no saved purchase invoices.
        Assert.Equal("0 Facturas de Compra encontradas.", Texto(escena.FacturasNegocio, "facturasOutText"));

        Catalogo("BOB-001");
        var filas = Filas<FilaFacturaProducto>(escena.FacturasNegocio);
        // The loading panel is closed once the history has arrived.
        Assert.False(escena.FacturasNegocio.PanelCargaFactura.activeSelf);
        Assert.Equal(new[] { "4630", "3870" }, filas.Select(f => f.NumeroFactura.text));
        Assert.Equal(("Repuestos Andes S.A.", "19.000", "6"), (filas[1].Proveedor.text, filas[1].PrecioUnitario.text, filas[1].Cantidad.text));
        FacturasNegocioHandler h = escena.FacturasNegocio;
        // The figures fit 6 units at 19.000 from 3870 and 3 at 20.500 from 4630: 114.000 + 61.500
        // = 175.500, and 175.500 over 9 units is 19.500.
        Assert.Equal(new[] { "20.500", "19.500", "175.500" }, new[] { h.CostoUltimaFacturaText, h.CostoPromedioPonderadoText, h.ValorEnStockText }.Select(t => t.text));

        // Un producto sin facturas no muestra los costos ni las facturas del anterior
        Catalogo("BUJ-001");
        Assert.Equal(new[] { "0", "0" }, new[] { h.CostoUltimaFacturaText, h.CostoPromedioPonderadoText }.Select(t => t.text));
        // Paging on from an empty history must not bring back BOB-001's rows.
        h.SiguientePagina();
        EngineHost.Frame();
        Assert.Empty(Filas<FilaFacturaProducto>(h));
    }
}
